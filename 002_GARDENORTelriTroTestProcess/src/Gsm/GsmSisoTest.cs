/*
 * Runs an active GSM test for the two template ids listed on the class: it turns a device under
 * test on a turntable and antenna positioner and reads the meter through the IAnritsu8821cGsm or
 * ICmw500Gsm interface. A caller first runs TestCheck, which parses the template into activeModel,
 * connects the meter, builds TestSequences and loads path losses. Initialized then creates the
 * result folder and one .gtb file per enabled mode, and registers each file in DBObj. StartTest
 * runs Launch on a background thread, which sets up the switch and meter, walks TestSequences
 * through MoveToNextTestPoint, moves the positioner, reads the meter and collects each result into
 * trpRets or tisRets. Finish then calls EndTest, which writes and registers the files after a
 * normal end and removes them after a cancel or error, while EmergencyStop, Cancel, Suspend and
 * Resume act on the worker thread.
 */
using GARDENOR.TelriTro.Algorithm;
using GARDENOR.TelriTro.Algorithm.FileOperation;
using GARDENOR.TelriTro.Algorithm.GtbManage;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Base;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.TestProcess.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using GARDENOR.TelriTro.Algorithm.KeyValue;
using GARDENOR.TelriTro.Algorithm.KeyValue.ResultModel;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.Report.RoadDamage;
using ProcessStatus = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.Gsm
{
    /// <summary>
    /// The two ids in this attribute are the only template ids the switch statements below handle:
    /// 005004001 goes with the IAnritsu8821cGsm meter interface and 005002001 with ICmw500Gsm. Any
    /// other id falls to a default branch that fails or does nothing.
    /// </summary>
    [TID("005004001", "005002001")]
    public class GsmSisoTest : IDataAction, IDataBaseProcess, ITestCheck, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        /// <summary>
        /// string type for getting test data of trp
        /// </summary>
        public const string TrpValue = "trp";

        /// <summary>
        /// string type for getting test data of tis
        /// </summary>
        public const string TisValue = "tis";

        /// <summary>
        /// full path of the current result file
        /// </summary>
        private string fullPath;

        /// <summary>
        /// base folder of the current test results
        /// </summary>
        private string testBasePath;

        /// <summary>
        /// test worker thread
        /// </summary>
        private Thread testWorker;

        #region ITest 接口成员

        /// <summary>
        /// every frequency point pass rawdata event;
        /// external use method;
        /// </summary>
        public event Action<RawDataArgs> RawData;

        /// <summary>
        /// test exception event;
        /// external use method;
        /// </summary>
        public event Func<ExceptionArgs, ReturnInfo> TestException;

        /// <summary>
        /// test end event;
        /// external use method;
        /// </summary>
        public event Action<EndArgs> TestStatus;

        /// <summary>
        /// test error log save and log output;
        /// internal method;
        /// </summary>
        /// <param name="ErrorCode">error code</param>
        /// <param name="Inf">error description</param>
        /// <param name="ifCont">error is continue or not</param>
        public void TestErr(int ErrorCode,String Inf, bool ifCont=true)
        {
            // A call with exactly two arguments binds to the ReturnInfo overload below, because C#
            // prefers a candidate that needs no default argument, so this one runs only when
            // ifCont is passed explicitly; the handler's answer is dropped.
            LogHelper.Test(LogLevel.Error, Inf);
            TestException?.Invoke(new ExceptionArgs(TestID, Inf, ifCont, TestMode,ErrorCode));
        }

        /// <summary>
        /// test error log save and log output;
        /// internal use method;
        /// </summary>
        /// <param name="ErrorCode">error code</param>
        /// <param name="Inf">error description</param>
        public ReturnInfo TestErr(int ErrorCode, String Inf)
        {
            LogHelper.Test(LogLevel.Error, Inf);
            // Always reports the error as continuable and returns the handler's answer, or null
            // when nobody subscribed to TestException; Launch reads null or an OK answer as a
            // request to stop.
            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, TestMode, ErrorCode));
        }

        /// <summary>
        /// test error log save and log output;
        /// internal use method;
        /// </summary>
        /// <param name="msg">error description</param>
        /// <param name="isContinue">error is continue or not</param>
        private void OnTestException(string msg, bool isContinue, int errorcode)
        {
            // Unlike TestErr this does not log; Launch logs the full exception text itself before
            // calling it.
            TestException?.Invoke(new ExceptionArgs(TestID, msg, isContinue, TestMode,errorcode));
        }

        /// <summary>
        /// test rawdata report;
        /// internal use method;
        /// </summary>
        /// <param name="testPoint">current test position</param>
        /// <param name="real">data real</param>
        /// <param name="imag">data imagine</param>
        private void OnRawData(GsmSisoTestPoint testPoint, double real, double imag)
        {
            // Wraps one point as a single-entry list whose values hold real then imaginary, the
            // same order as the real and imaginary result columns.
            var ret = new List<TestResultData>()
            {
                new TestResultData()
                {
                    values = new List<double>()
                    {
                        real,
                        imag
                    },
                    freq = testPoint.Freq,
                    phiAngle=testPoint.PhiTarget,
                    thetaAngle=testPoint.ThetaTarget,
                    polar=testPoint.PolarTarget,
                }
            };

            // Elapsed time is sent as an empty TimeSpan, and the report id is trpRepotID for TRP
            // points and tisReportID otherwise, matching the ids given to the result records in
            // InitTestProcess.
            RawData?.Invoke(new RawDataArgs(ret, new TimeSpan(), testPoint.testType, TestID, testPoint.testType == EnumModeType.trp ? trpRepotID : tisReportID));
        }

        /// <summary>
        /// save rawdata report;
        /// internal use method;
        /// </summary>
        /// <param name="data">meta data</param>
        /// <returns>is success or not</returns>
        private ReturnInfo OnSaveRawData(ActiveResultModel data)
        {
            // Results are sorted by the direction string of the computed model, compared
            // case-sensitively with "TX" and "RX"; EndTest later writes these lists into the TRP
            // and TIS files.
            switch (data.direction)
            {
                case "TX":
                    trpRets.Add(data);
                    break;
                case "RX":
                    tisRets.Add(data);
                    break;
                default:
                    // Any other direction stores nothing; DataOutput returns this failure to
                    // Launch, which then measures the same test point again.
                    return new ReturnInfo(false, 0, "test type error");
            }

            return new ReturnInfo(true, 0);
        }

        #endregion

        #region IDataBaseProcess 接口成员

        /// <summary>
        /// delete the file that save data that was test make;
        /// external use method;
        /// </summary>
        public void DeleteTestFile()
        {
            // The test log is shut and every open .gtb service is closed before the folder is
            // deleted.
            LogHelper.ShutDownTestLog();
            //close gtb
            foreach(GtbService db in DBObj.Values)
            {
                if (db != null)
                {
                    db.Close();
                }
            }
            // A 2.5 second pause sits between closing the databases and deleting the folder.
            CommonFunction.DoBusyWait(2500);
            //delete file
            if (Directory.Exists(testBasePath))
            {
                // The recursive delete removes the TRP and TIS subfolders and the test log created
                // under testBasePath.
                System.IO.Directory.Delete(testBasePath, true);
            }
        }

        /// <summary>
        /// Writes results for a template whose patternResult is "Load": for each enabled frequency
        /// point of the matching direction it calls the seven-argument WirteResultData, which
        /// merges the measured power with the passive pattern, and then closes both the result and
        /// the passive databases.
        /// </summary>
        private void WirteLoadResultData(GtbService gtbService, List<ActiveResultModel> testResults, EnumModeType type)
        {
            //read passive report
            GtbService passiveGtbService = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport);
            int passiveFreq = 0;
            string passiveTemplate = null;
            // The passive report's metadata supplies freq_scale, the integer factor that turns a
            // frequency into a stored row key, and the template text; int.Parse throws if
            // freq_scale is not an integer.
            passiveGtbService.MetaSelect().ForEach(i => { if (i.name == "freq_scale") passiveFreq = int.Parse(i.value); if (i.name == "template") passiveTemplate = i.value; });
            TemplateParam passiveParam = YamlHelper.DeserializerParam<TemplateParam>(passiveTemplate);
            var techRbList = FreqChgHelper.FreqChg(passiveParam.modeFreq.frequency);

            GsmSisoBaseModel activeParam = null;
            // The cast chosen by id gives the typed model whose frequency point list is walked
            // below.
            switch (activeModel.id)
            {
                case "005004001":
                    activeParam = activeModel as GsmSisoAnritsu8821CDefalultModel;
                    break;
                case "005002001":
                    activeParam = activeModel as GsmSisoCMW500DefalultModel;
                    break;
            }
            List<double> actRbList = new List<double>();

            switch (type)
            {
                // TRP uses only enabled points whose direction is exactly "Tx", and TIS uses "Rx".
                // Each point passes its passive frequency and its rb frequency, so the passive
                // pattern at one frequency is written under the measured channel frequency.
                case EnumModeType.trp:
                    foreach (var freqPoint in activeParam.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!freqPoint.isEnabled) continue;
                        if (freqPoint.direction == "Tx")
                        {
                            WirteResultData(gtbService, passiveGtbService, (double)freqPoint.passive, passiveFreq, (double)freqPoint.rb, testResults, true);
                        }
                    }
                    break;
                case EnumModeType.tis:
                    foreach (var freqPoint in activeParam.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!freqPoint.isEnabled) continue;
                        if (freqPoint.direction == "Rx")
                        {
                            WirteResultData(gtbService, passiveGtbService, (double)freqPoint.passive, passiveFreq, (double)freqPoint.rb, testResults, false);
                        }
                    }
                    break;
            }
            // Both services are closed here, so the result file stored in DBObj is closed once
            // this method returns.
            gtbService?.Close();
            passiveGtbService?.Close();
        }

        /// <summary>
        /// Merges one measured frequency with the passive pattern and writes the merged grid plus
        /// the matching active records into gtbTestService; isTrp selects both the list to read
        /// from and the sign of the merge.
        /// </summary>
        private void WirteResultData(GtbService gtbTestService,GtbService gtbPassiveService, double passiveFreq,int passiveFreqScale, double rbFreq, List<ActiveResultModel> testResults, bool isTrp)
        {
            try
            {
                //result calc
                GtbDataModel act_data = GtbDataFactory.CreateInstance(activeModel.publicPart.keyActivePoints.passiveReport);

                //read passive data
                Dictionary<string, int> queryParam = new Dictionary<string, int>();
                // Passive rows are keyed by an integer frequency, which is passiveFreq times the
                // scale, rounded: 897.4 with scale 1000 gives 897399.99… before rounding, and the
                // key 897400 after it.
                queryParam.Add("freq", (int)Math.Round(passiveFreq * passiveFreqScale));
                List<string> queryColumn = new List<string>
                {
                    "real",
                    "imaginary"
                };
                // Only the real and imaginary columns at that frequency are loaded into the
                // passive model, and CalcTestValue builds the amplitude grid from them.
                act_data.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(queryParam, queryColumn);

                GridTestData testDataGrid;
                CalcTest.CalcTestValue(act_data, out testDataGrid);

                // powerRev is taken from the first collected result whose rbFreq matches rbFreq
                // under CommonFunction.Contrast.
                double trpPower = 0d;
                if (isTrp)
                    trpPower = trpRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                else
                    trpPower = tisRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;

                Dictionary<Tuple<double, Polar, double, double>, IQResult> dicData = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
                // Each grid entry becomes one merged value: TRP adds the pattern amplitude to
                // powerRev and TIS subtracts the amplitude from it. For example, powerRev 20 with
                // amplitude -3 gives 17 for TRP and 23 for TIS.
                foreach (var item in testDataGrid.resultSetAmplitude)
                {
                    if (isTrp)
                    {
                        var value = trpPower + item.Value;
                        IQResult result = new IQResult();
                        result.real = value;
                        // The key replaces the grid's own frequency with rbFreq and keeps
                        // polarization, theta and phi. Dictionary.Add throws on a repeated key,
                        // and the catch below turns that into the write error.
                        dicData.Add(new Tuple<double, Polar, double, double>(rbFreq, item.Key.Item2, item.Key.Item3, item.Key.Item4), result);
                    }
                    else
                    {
                        var value = trpPower - item.Value;
                        IQResult result = new IQResult();
                        result.real = value;
                        dicData.Add(new Tuple<double, Polar, double, double>(rbFreq, item.Key.Item2, item.Key.Item3, item.Key.Item4), result);
                    }
                }

                List<Result> results = new List<Result>();
                List<string> columnNames = new List<string>();
                columnNames.Add("real");
                columnNames.Add("imaginary");
                foreach (var item in dicData)
                {
                    // Entries with Polar.total are not written; only the other polarizations go
                    // into the result table.
                    if (item.Key.Item2 == Polar.total)
                        continue;
                    Result result = new Result();
                    result.columnValue = new List<double>();
                    result.freq = rbFreq;
                    result.polar = item.Key.Item2;
                    result.theta = item.Key.Item3;
                    result.phi = item.Key.Item4;
                    // Only real carries the merged value; imaginary is whatever a new IQResult
                    // holds, because the loop above never sets it.
                    result.columnValue.Add(item.Value.real);
                    result.columnValue.Add(item.Value.imaginary);
                    results.Add(result);
                }
                // The scale comes from the target file itself, unlike the two-argument
                // WirteResultData, which builds it from GlobalConfig.
                ResultScale resultScale = gtbTestService.SelectScale();
                gtbTestService.ResultsInsert(results, columnNames, resultScale);
                // Every collected record for this frequency is stored as an active result, not
                // just the one whose powerRev was used.
                if (isTrp)
                    gtbTestService.ResultActiveInsert(trpRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
                else
                    gtbTestService.ResultActiveInsert(tisRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
            }
            catch (Exception ex)
            {
                // The full exception is logged, but the exception thrown on carries only a fixed
                // message and goes on to the caller of EndTest.
                LogHelper.Test(LogLevel.Error, string.Format("Write result file error.{0}", ex), LogDisplay.RichTextBox);
                throw new Exception("Write result file error.");
            }
        }

        /// <summary>
        /// Replaces the path-loss table in each open result file with pathLosse from CheckFile. A
        /// null service or a failed insert returns failure at once and leaves the later files
        /// unchanged; an empty DBObj counts as success.
        /// </summary>
        private ReturnInfo OnWritePathloss()
        {
            //add pathlosss
            foreach (var gtb in DBObj.Values)
            {
                if (gtb == null) return new ReturnInfo(false, 0);
                // Existing rows are deleted first, so each file holds only the path losses of this
                // run.
                gtb.PathLossDelete();
                if (!gtb.PathLossInsert(pathLosse))
                {
                    return new ReturnInfo(false, 0);
                }
            }
            
            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// write test data to gtb;
        /// internal use method;
        /// </summary>
        /// <param name="gtbService">data base object</param>
        /// <param name="testResults">test data</param>
        public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
        {
            //write data
            List<Result> results = new List<Result>();
            // Used when patternResult is "None": each collected record is written as it is, with
            // its raw meter value in real and 0 in imaginary, at its rb frequency, angles and
            // polarization.
            List<string> columnNames = new List<string>();
            columnNames.Add("real");
            columnNames.Add("imaginary");
            for (int i = 0; i < testResults.Count; i++)
            {
                Result result = new Result();
                result.columnValue = new List<double>();
                result.freq = testResults[i].rbFreq;
                result.phi = testResults[i].phiAngle;
                result.theta = testResults[i].thetaAngle;
                result.polar = testResults[i].polar;
                result.columnValue.Add(testResults[i].meterRawData);
                result.columnValue.Add(0);
                results.Add(result);
            }
            // The scale comes from GlobalConfig, which holds the same values InitTestProcess
            // stored in the file metadata.
            ResultScale resultScale = new ResultScale()
            {
                result = GlobalConfig.ResultScale,
                theta = GlobalConfig.ThetaScale,
                phi = GlobalConfig.PhiScale,
                freq = GlobalConfig.FreqScale
            };
            gtbService.ResultsInsert(results, columnNames, resultScale);
            // The service is closed after writing, as WirteLoadResultData also does.
            gtbService?.Close();
        }

        #endregion

        #region ITestFunction 接口成员

        /// <summary>
        /// init file before test;
        /// external use method;
        /// </summary>
        /// <returns>init result</returns>
        public ReturnInfo InitTestProcess()
        {
            //get task info
            t_task_items taskItem = AppService.QueryTaskItembyId(TestID);

            // This time names the folder and files and fills the metadata. StartTest later sets
            // testStartTime again to the actual run start, and EndTest measures the duration from
            // that.
            testStartTime = DateTime.Now;

            //get new test result folder path
            String str = testStartTime.ToString("yyyyMMddHHmmss");
            // The task item links to a function-meter pair. The meter name and the function id and
            // name go into the metadata, and the function name also forms one level of the folder
            // path.
            t_func_meter_links funcMeterLink = AppService.QueryFuncMeterLink(taskItem.func_meter_id);
            t_meters meter = AppService.QueryMeter(funcMeterLink.meter_id);
            t_functions func = AppService.QueryFunction(funcMeterLink.function_id);
            // The folder is relative to the working directory, Result/<function name>/<template
            // id>_<yyyyMMddHHmmss>, and a TRP or TIS subfolder is added below it for each file.
            testBasePath = Path.Combine("Result", func.name, activeModel.id + "_" + str);


            #region create test reslut data model

            GtbGsmSisoMetaModel gmdata;

            switch (activeModel.id)
            {
                case "005002001":
                case "005004001":
                    gmdata = new GtbGsmSisoMetaModel();
                    gmdata.Instrument = meter.name;
                    gmdata.FunctionId = func.id;
                    gmdata.FunctionName = func.name;
                    // Start and end are both the start stamp, with a duration of 0, until EndTest
                    // calls MetaUpdate after a normal end.
                    gmdata.StartTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
                    gmdata.EndTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
                    gmdata.Duration = "0";
                    gmdata.Description = "";
                    gmdata.ResultScale = GlobalConfig.ResultScale;
                    gmdata.ThetaScale = GlobalConfig.ThetaScale;
                    gmdata.PhiScale = GlobalConfig.PhiScale;
                    gmdata.FreqScale = GlobalConfig.FreqScale;
                    gmdata.Template = templateContent;
                    gmdata.TemplateId = activeModel.id;
                    gmdata.TemplateTestType = activeModel.publicPart.testType;
                    gmdata.ModelName = GlobalConfig.DutModelName;
                    gmdata.ProjectName = GlobalConfig.DutProjectName;
                    gmdata.KeyValue = "";
                    // For a "Load" pattern the passive report's template text is copied into the
                    // metadata, and the using block closes the passive database right after.
                    if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        using (GtbService passiveGtbService = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport))
                        {
                            gmdata.ActiveRelevanceTemplate = passiveGtbService.MetaSelect().Find(p => p.name == "template").value;
                            gmdata.FileType = GtbFileType.activeRelevanceReport;
                        }
                    }
                    else
                    {
                        gmdata.FileType = GtbFileType.activeReport;
                    }
                    break;
                default:
                    // Ids other than the two known ones return success without creating any file,
                    // which leaves DBObj and dicTestResults empty.
                    return new ReturnInfo(true, 0);
            }

            #endregion

            #region generate result file

            // JudgmentDataBit on TestMode with 2 decides whether a TRP file is made and with 3
            // whether a TIS file is made; with both, two files are made in separate subfolders
            // under the trp and tis keys.
            if (CommonFunction.JudgmentDataBit((int)TestMode, 2))
            {
                t_test_results t_Results = new t_test_results
                {
                    id = trpRepotID,
                    name = activeModel.id + "_" + str + "_" + TrpValue.ToUpper() + ".gtb",
                    func_meter_id = taskItem.func_meter_id,
                    path = Path.Combine(testBasePath, TrpValue.ToUpper()),
                    state = 1,
                    create_time = testStartTime
                };
                // The record starts in state 1. EndTest sets it to 2 and inserts it into the app
                // database only after a normal end.
                dicTestResults[TrpValue] = t_Results;
                // ActiveTestTarget is set just before CreateFileInitGtb, which writes the metadata
                // into the new file at once, so each file gets its own target even though gmdata
                // is reused for TIS.
                gmdata.ActiveTestTarget = TrpValue.ToUpper();
                dicGtbMetaModel[TrpValue] = gmdata;
                CreateFileInitGtb("TRP", dicTestResults[TrpValue], dicGtbMetaModel[TrpValue]);
            }

            if (CommonFunction.JudgmentDataBit((int)TestMode, 3))
            {
                t_test_results t_Results = new t_test_results
                {
                    id = tisReportID,
                    name = activeModel.id + "_" + str + "_" + TisValue.ToUpper() + ".gtb",
                    func_meter_id = taskItem.func_meter_id,
                    path = Path.Combine(testBasePath, TisValue.ToUpper()),
                    state = 1,
                    create_time = testStartTime
                };

                dicTestResults[TisValue] = t_Results;
                gmdata.ActiveTestTarget = TisValue.ToUpper();
                dicGtbMetaModel[TisValue] = gmdata;
                CreateFileInitGtb("TIS", dicTestResults[TisValue], dicGtbMetaModel[TisValue]);
            }
            #endregion
            return new ReturnInfo(true, 0);
        }

        public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
        {
            //set result file path
            fullPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);

            //create file folder
            string parentPath = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(parentPath))
                Directory.CreateDirectory(parentPath);

            //create test log
            LogHelper.CreateTestLog(testBasePath);

            //create gtb file
            InitGtbFile(fullPath, gtbDataModel);

            // Any suffix other than "TRP" registers the file under the tis key; the service stays
            // open until EndTest's writers, DeleteTestFile or CancelTest close it.
            if (gtbSuffix == "TRP") DBObj[TrpValue] = new GtbService(fullPath);
            else DBObj[TisValue] = new GtbService(fullPath);
        }

        public void AttachPassiveResult(string relevaPath, string testResultsId)
        {
            // The passive report is copied into relevaPath under its own file name: for relevaPath
            // Result/F/X/TRP/passive and a report named p.gtb, the copy lands at <working
            // dir>/Result/F/X/TRP/passive/p.gtb.
            string relevaFilePath = activeModel.publicPart.keyActivePoints.passiveReport;

            //create file folder
            string parentPath = Path.Combine(relevaPath, Path.GetFileName(relevaFilePath));
            string transPath = Path.Combine(Environment.CurrentDirectory, parentPath);
            Directory.CreateDirectory(Path.GetDirectoryName(transPath));

            //trans file
            FileHelper.CopyFile(relevaFilePath, transPath);

            //create link file
            DateTime time;
            // The link takes the createTime of the app result whose name equals the copied file
            // name, if one exists and parses as a date; otherwise it takes testStartTime.
            if (!DateTime.TryParse(AppService.ResultTestsSelect().Find(o => o.name == Path.GetFileName(transPath))?.createTime, out time))
            {
                time = testStartTime;
            }
            // path is the relative folder of the copy, such as Result/F/X/TRP/passive, and
            // result_id ties the link to the TRP or TIS record that EndTest inserts just before.
            t_result_links t_Results = new t_result_links()
            {
                id = Guid.NewGuid().ToString("N"),
                name = Path.GetFileName(transPath),
                result_id = testResultsId,
                type = 4,
                path = Path.GetDirectoryName(parentPath),
                create_time = time
            };
            AppService.ResultLinksInsert(t_Results);
        }

        public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
        {
            // Each result file starts as a copy of Component/test.gtb from the working directory;
            // if the copy fails, no metadata is written and false is returned.
            if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath))
            {
                return false;
            }
            using (GtbService gtbService = new GtbService(gtbPath))
            {
                // FileType is set again here from isRelevance, replacing the value InitTestProcess
                // set from patternResult.
                gtbMetaModel.FileType = isRelevance ? GtbFileType.activeRelevanceReport : GtbFileType.activeReport;
                // The metadata copied with the template file is deleted before the new entries are
                // inserted.
                gtbService.MetaDeleteAll();
                gtbService.MetaInsert(gtbMetaModel.GetMeta());
            }
            return true;
        }

        /// <summary>
        /// create file before test;
        /// external use method;
        /// </summary>
        /// <returns>create result</returns>
        public ReturnInfo InitFile()
        {
            try
            {
                //get the test data generation path
                trpRepotID = Guid.NewGuid().ToString("N");
                tisReportID = Guid.NewGuid().ToString("N");
                return InitTestProcess();
            }
            catch (Exception e)
            {
                // Any exception thrown while creating files becomes a failed ReturnInfo that
                // carries its message.
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        /// <summary>
        /// check connect before test;
        /// external use method;
        /// </summary>
        /// <returns>check result</returns>
        public ReturnInfo CheckConnect()
        {
            // All configured devices must answer first. The meter tied to the template id is then
            // found and connected at the address configured for its device id, and a failure of
            // either lookup returns 903005.
            ReturnInfo ret = FactoryDevice.Factory.CheckAllDeviceConnect();
            if (!ret.isOK) return ret;

            var meter = FactoryDevice.Factory.GetMeterWithTemplateID(Template.GetTemplateID());
            if (meter == null) return new ReturnInfo(false, 903005, $"Not found meter where templateID = {Template.GetTemplateID()}");
            var address = CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == meter.GetDeviceID());
            if (address == null) return new ReturnInfo(false, 903005, $"Not found address where deviceID = {meter.GetDeviceID()}");
            var connectResult = meter.Connect(address.deviceInfo.Addr);
            return connectResult;

        }

        /// <summary>
        /// check file before test;
        /// external use method;
        /// </summary>
        /// <returns>check result</returns>        
        public ReturnInfo CheckFile()
        {
            try
            {
                List<double> freqList = new List<double>();
                // Each enabled point adds its rb frequency once per condition, and Distinct then
                // leaves one entry per frequency, so a point with no conditions adds nothing.
                foreach (var freqPoint in activeModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!freqPoint.isEnabled) continue;
                    foreach (var cond in freqPoint.conditions)
                    {
                        freqList.Add(freqPoint.rb.Value);
                    }
                }
                freqList = freqList.Distinct().ToList();

                double sysloss;
                // Path losses are looked up for these frequencies and the test mode, and the list
                // is kept in pathLosse for OnWritePathloss at the end of the test.
                ReturnInfo rt = VnaLoss.GetActiveFuzzyFreqLoss(activeModel.id, this.TestMode, freqList, out List<PathLoss> pathLosses, out sysloss);
                if (!rt.isOK) { return rt; }

                pathLosse = pathLosses;

                // high and low come from all points, enabled or not, and both must lie between the
                // first and the last pathLosse frequency. Points at 900 and 1800 with losses from
                // 800 to 1900 pass, while a point at 2000 fails with 300003.
                var high = activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).FirstOrDefault().rb;
                var low = activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).LastOrDefault().rb;
                if (low < pathLosse.First().freq || high > pathLosse.Last().freq)
                {
                    return new ReturnInfo(false, 300003);
                }

                return new ReturnInfo(true, 0);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        /// <summary>
        /// check hardware before test;
        /// external use method;
        /// </summary>
        /// <returns>check result</returns>
        public ReturnInfo CheckHardware()
        {
            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// check template before test;
        /// external use method;
        /// </summary>
        /// <returns>check result</returns>
        public ReturnInfo CheckTemplate()
        {
            // Building the sequence is the template check: it fails on an unknown id, on a missing
            // passive report for "Load", or when there are no test points.
            return CreateSequences();
        }

        #endregion

        #region ITestCheck 接口成员

        /// <summary>
        /// check all before test;
        /// external use method;
        /// </summary>
        /// <returns>check result</returns>
        public ReturnInfo TestCheck()
        {
            // CreateTemplate must come first because it sets activeModel, which every later step
            // reads, and the first failing step's result is returned as it is. CreateSequences
            // appends to TestSequences, so running this check twice on one instance doubles the
            // points.
            ReturnInfo retInfo = CreateTemplate(templateContent);
            if (!retInfo.isOK)
            {
                return retInfo;
            }
            retInfo = CheckConnect();
            if (!(retInfo.isOK))
            {
                return retInfo;
            }
            retInfo = CheckTemplate();
            if (!(retInfo.isOK))
            {
                return retInfo;
            }
            retInfo = CheckFile();
            if (!(retInfo.isOK))
            {
                return retInfo;
            }
            retInfo = CheckHardware();
            if (!(retInfo.isOK))
            {
                return retInfo;
            }
            return new ReturnInfo(true, 0);
        }

        #endregion

        #region ITestProcessCtrl 接口成员

        /// <summary>
        /// connect all device;
        /// external use method;
        /// </summary>
        /// <returns>connect result</returns>
        public ReturnInfo ConnectAll()
        {
            // This is CheckConnect plus a log line; IniLowerMachine calls it at the start of every
            // run.
            var retInfo = CheckConnect();
            if (!retInfo.isOK) return retInfo;

            LogHelper.Test(LogLevel.Info, "Complete ConnectAll");
            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// disconnect all device;
        /// external use method;
        /// </summary>
        /// <returns>disconnect result</returns>
        public ReturnInfo DisposeAll()
        {
            try
            {
                LogHelper.Test(LogLevel.Info, "Start DisposeAll");
                // Exceptions are not thrown on. They are reported through TestException as
                // non-continuable and returned as a failed ReturnInfo with the code from CodeList.
                var ret = FactoryDevice.Factory.DisposeAllDeviceConnect();
                LogHelper.Test(LogLevel.Info, "Complete DisposeAll");
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.Error, ex.ToString());
                TestException?.Invoke(new ExceptionArgs(TestID, ex.Message, false, TestMode, CodeList.GetFunctionErrorCode(ex)));
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        /// <summary>
        /// exe test method;
        /// internal use method;
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Launch()
        {
            try
            {
                //连线缆
                var retInfo = IniLowerMachine();
                // Each setup failure marks the run Error and calls Finish, so EndTest removes the
                // result files before this returns.
                if (!retInfo.isOK)
                {
                    Status = ProcessStatus.Error;
                    Finish();
                    return retInfo;
                }

                //设置参数
                retInfo = Init();
                if (!retInfo.isOK)
                {
                    Status = ProcessStatus.Error;
                    Finish();
                    return retInfo;
                }

                //test loop
                GsmSisoTestPoint testPoint = MoveToNextTestPoint() as GsmSisoTestPoint;
                // The loop ends when MoveToNextTestPoint returns null past the last point.
                // testPoint is replaced only after a success, so a failing point is tried again.
                while (testPoint != null)
                {
                    //MovingToTestingPoint
                    retInfo = PositioningMovement(testPoint);
                    if (!retInfo.isOK)
                    {
                        // This two-argument call binds to the TestErr overload that returns the
                        // handler's answer. Null (no handler) or an OK answer ends the run as
                        // Cancel; anything else waits one second and tries the same point again.
                        ReturnInfo choose = TestErr(retInfo.errorCode, "PositioningMovement:" + retInfo.message);
                        if (choose == null || choose.isOK)
                        {
                            Status = ProcessStatus.Cancel;
                            Finish();
                            return retInfo;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    //Data acquisition and output
                    retInfo = DataOutput(testPoint);
                    // DataOutput reports meter errors itself; any failure here measures the same
                    // point again after one second.
                    if (!retInfo.isOK)
                    {
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    //next test
                    testPoint = MoveToNextTestPoint() as GsmSisoTestPoint;
                    // A one-second wait follows each completed point.
                    CommonFunction.DoBusyWait(1000);
                }

                //结束
                Status = ProcessStatus.End;
                // A normal end reaches Finish with status End, so EndTest keeps the result files
                // and writes them.
                retInfo = Finish();
                return retInfo;
            }
            catch (ThreadAbortException)
            {
                // Thread.Abort from EmergencyStop or Cancel lands here; the run is marked Cancel
                // and Finish removes the files. The runtime raises ThreadAbortException again at
                // the end of this catch, and the finally in StartTest's worker then clears
                // isWorkerRun.
                LogHelper.Test(LogLevel.Info, "Manually cancel the test", LogDisplay.RichTextBox);
                Status = ProcessStatus.Cancel;
                Finish();
                return new ReturnInfo(true, 0);
            }
            catch (Exception ex)
            {
                // Any other exception is logged in full, reported as non-continuable, and ends the
                // run as Error.
                LogHelper.Test(LogLevel.Error, ex.ToString());
                OnTestException(ex.Message, false, CodeList.GetFunctionErrorCode(ex));
                Status = ProcessStatus.Error;
                Finish();
                return new ReturnInfo(false, CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        /// <summary>
        /// Reset all device params;
        /// external use method;
        /// </summary>
        /// <returns>reset result</returns>
        public ReturnInfo Finish()
        {
            // The status is captured first: EndTest acts on it, and Status is set back to it after
            // the event.
            TestStatus tmpstatus = Status;
            LogHelper.Test(LogLevel.Info, "Start Finish");
            // A failed positioner restart only logs a warning; the meter connections are still
            // released and the test is still ended.
            ReturnInfo retInfo = FactoryDevice.Factory.GetPositionController().Restart();
            if (!retInfo.isOK)
            {
                LogHelper.Test(LogLevel.Warn, "Reset:" + retInfo.message);
            }
            DisposeAll();
            ReturnInfo endRet = EndTest(tmpstatus);
            if (!endRet.isOK)
            {
                LogHelper.Test(LogLevel.Error, "EndTest:" + endRet.message);
            }

            // For each result file still on disk after EndTest, key values are computed through a
            // new GtbService; after a cancel or error the files are gone and this loop does
            // nothing.
            foreach (t_test_results testResult in dicTestResults.Values)
            {
                string resultPath = Path.Combine(Environment.CurrentDirectory, testResult.path, testResult.name);
                if (File.Exists(resultPath))
                {
                    List<IResultModel> results = new List<IResultModel>();
                    GtbDataModel data = GtbDataFactory.CreateInstance(resultPath);
                    using (GtbService db = new GtbService(resultPath))
                    {
                        KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(db, data, out results);
                    }
                }
            }

            // Listeners get the final status only after the files have been written or removed.
            TestStatus?.Invoke(new EndArgs(tmpstatus, TestMode, TestID));

            //test status change
            Status = tmpstatus;

            LogHelper.Test(LogLevel.Info, "Complete Finish");
            return endRet;
        }

        /// <summary>
        /// end test;
        /// internal use method;
        /// </summary>
        /// <param name="status">test result</param>
        /// <returns>end result</returns>
        private ReturnInfo EndTest(TestStatus status)
        {
            // The result starts as OK, and only a failed path-loss write turns it into a failure;
            // statuses other than End, Cancel and Error change no file.
            ReturnInfo endRet = new ReturnInfo(true);
            DateTime tempEndTime = DateTime.Now;

            switch (status)
            {
                case ProcessStatus.End:
                    // The duration is the difference of the converted stamps of testStartTime and
                    // the current time.
                    int st = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    int ed = TimeStampHelper.ConvertDateTimeInt(tempEndTime);
                    int dt = ed - st;
                    //meta
                    if (DBObj.ContainsKey(TrpValue))
                    {
                        // End time and duration are updated in each open file, with a code value
                        // chosen by isRelevance.
                        DBObj[TrpValue]?.MetaUpdate(st, ed, dt, isRelevance ? 0xA002 : 0xA001);
                    }
                    if (DBObj.ContainsKey(TisValue))
                    {
                        DBObj[TisValue]?.MetaUpdate(st, ed, dt, isRelevance ? 0xA002 : 0xA001);
                    }

                    //change test state and save insert
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                    {
                        // Records move to state 2 and go into the app database only here, so a
                        // cancelled run never gets a record. A relevance run also links a copy of
                        // the passive report from a passive subfolder.
                        dicTestResults[TrpValue].state = 2;
                        AppService.TestResultsInsert(dicTestResults[TrpValue]);
                        if (isRelevance)
                        {
                            AttachPassiveResult(Path.Combine(testBasePath, TrpValue.ToUpper(), "passive"), dicTestResults[TrpValue].id);
                        }
                    }
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                    {
                        dicTestResults[TisValue].state = 2;
                        AppService.TestResultsInsert(dicTestResults[TisValue]);
                        if (isRelevance)
                        {
                            AttachPassiveResult(Path.Combine(testBasePath, TisValue.ToUpper(), "passive"), dicTestResults[TisValue].id);
                        }
                    }

                    // Path losses are written before the result data because both result writers
                    // close the services in DBObj.
                    if (!OnWritePathloss().isOK)
                    {
                        endRet = new ReturnInfo(false, 0, "Write pathloss error");
                    }

                    // patternResult "Load" merges the measurements with the passive pattern,
                    // "None" writes raw meter values, and any other value writes no result rows.
                    if(activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null) WirteLoadResultData(DBObj[TrpValue], trpRets, EnumModeType.trp);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null) WirteLoadResultData(DBObj[TisValue], tisRets, EnumModeType.tis);

                    }
                    else if(activeModel.publicPart.keyActivePoints.patternResult == "None")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null) WirteResultData(DBObj[TrpValue], trpRets);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null) WirteResultData(DBObj[TisValue], tisRets);
                    }

                    break;
                case ProcessStatus.Cancel:
                case ProcessStatus.Error:
                    //delect file 
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null) CancelTest(dicTestResults[TrpValue], DBObj[TrpValue]);
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null) CancelTest(dicTestResults[TisValue], DBObj[TisValue]);

                    //remove file
                    if (Directory.Exists(testBasePath))
                        FileHelper.DeleteDirectory(testBasePath);

                    break;
            }

            // The test log is closed whichever status was passed.
            LogHelper.ShutDownTestLog();

            return endRet;
        }

        /// <summary>
        /// cancel test;
        /// internal use method;
        /// </summary>
        /// <param name="testResults">test result data</param>
        /// <param name="gtbService">test data db</param>
        public void CancelTest(t_test_results testResults, GtbService gtbService)
        {
            //step 1: ResultTests clear
            t_test_results tt = AppService.ResultTestsSelect().Find(p => p.id == testResults.id);
            // The folder removed is the parent of the record's subfolder: for the path
            // Result/F/X/TIS it is <working dir>/Result/F/X, which holds both the TRP and TIS
            // files.
            string removepath = Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, testResults.path));
            // App records go first, then the links with this result id, and then the log and the
            // database are closed before the folder is deleted.
            AppService.TestResultsDelect(testResults.id);

            //step 2:ResultLinks clear
            AppService.ResultLinksDelectWithResultID(testResults.id);

            //step 3:Gtb file remove
            LogHelper.ShutDownTestLog();
            gtbService.Close();
            if (Directory.Exists(removepath))
                FileHelper.DeleteDirectory(removepath);
        }

        #endregion

        #region 内部方法

        public ReturnInfo ConnectDUT(object para)
        {
            // Only id 005004001 can reconnect the device under test; any other id, 005002001
            // included, gets error 200000.
            switch (activeModel.id)
            {
                case "005004001":
                    LogHelper.Test(LogLevel.Debug, "Try to ConnectDUT");
                    var ret = FactoryDevice.Factory.GetAnritsu8821cGsmFunction().Reconnect();
                    if (ret.isOK) { LogHelper.Test(LogLevel.Debug, "ConnectDUT Success"); return new ReturnInfo(true); }
                    LogHelper.Test(LogLevel.Debug, "ConnectDUT Failing:" + ret.message);
                    ret.message = "ConnectDUT Failing:" + ret.message;
                    return ret;
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }

        public ReturnInfo DisconnectDUT()
        {
            // Switches on Template.GetTemplateID() instead of activeModel.id, and only 005004001
            // disposes the meter function.
            switch (Template.GetTemplateID())
            {
                case "005004001":
                    FactoryDevice.Factory.GetAnritsu8821cGsmFunction().Dispose();
                    return new ReturnInfo(true);
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }

        /// <summary>
        /// 初始化相关指令环境
        /// </summary>
        /// <returns></returns>
        public ReturnInfo InitGsmEnv()
        {
            // Each meter is set up for GSM from the template's public and private parts. A
            // nullable setting read with .Value throws InvalidOperationException when it is empty,
            // and int.Parse or double.Parse throw on bad text; Init catches these and reports
            // them.
            switch (activeModel.id)
            {
                case "005004001":
                    //meter idl phone
                    IAnritsu8821cGsm instrFunction = FactoryDevice.Factory.GetAnritsu8821cGsmFunction();
                    // The test system is switched and preset before any parameter is sent.
                    instrFunction.SwitchTestSystem("GSM");
                    instrFunction.PresetInstrumentGsm();

                    //set param
                    instrFunction.InitParam
                        (
                            activeModel.publicPart.inputLevelforConnect.value.Value,
                            activeModel.publicPart.outputLevelforConnect.Value,
                            activeModel.publicPart.inputLevelForTest.value.Value,
                            activeModel.publicPart.outputLevelForTest.Value,
                            activeModel.publicPart.minimumframesforSearch.Value,
                            activeModel.publicPart.maximumframesforSearch.Value,
                            activeModel.publicPart.initalSearchPower.Value,
                            activeModel.publicPart.searchStepSize.Value,
                            activeModel.publicPart.searchPrecision.Value,
                            activeModel.publicPart.berRiskThreshold.Value,
                            activeModel.publicPart.berThreshold.Value,
                            activeModel.publicPart.berTestTimeout.Value,
                            int.Parse(activeModel.publicPart.inputLevelSelfAdaptStep)
                        );
                    instrFunction.SetAuth(activeModel.publicPart.authentication);
                    instrFunction.SetKey(activeModel.publicPart.securityKey.value);
                    instrFunction.SetOffsetGsm(activeModel.publicPart.externalAttCTSIn.Value, activeModel.publicPart.externalAttCTSOut.Value);
                    // dlPort and ulPort are read through the 005004001 model type.
                    instrFunction.SetCommParaGsm
                    (
                        (activeModel as GsmSisoAnritsu8821CDefalultModel).publicPart.dlPort,
                        (activeModel as GsmSisoAnritsu8821CDefalultModel).publicPart.ulPort,
                        activeModel.privatePart.rbwFilter,
                        activeModel.privatePart.loopBackTest,
                        activeModel.privatePart.txLevelforConnecting,
                        activeModel.privatePart.callDrop
                    );
                    // The connection levels are applied last; DataOutput later sets the
                    // measurement environment for each point.
                    instrFunction.SetInputLevel(activeModel.publicPart.inputLevelforConnect.value.Value);
                    instrFunction.SetCTSTxPower(activeModel.publicPart.outputLevelforConnect.Value);
                    break;
                case "005002001":
                    ICmw500Gsm instrFunction1 = FactoryDevice.Factory.GetCmw500GsmFunction();
                    // The signal is turned off before any setting is changed and is turned on
                    // again only after all the settings below.
                    instrFunction1.TurnOffSignalGsm();

                    //set param
                    instrFunction1.InitParam
                        (
                            activeModel.publicPart.outputLevelforConnect.Value,
                            activeModel.publicPart.inputLevelforConnect.option,
                            activeModel.publicPart.inputLevelforConnect.value.HasValue ? activeModel.publicPart.inputLevelforConnect.value.Value : 0,
                            activeModel.publicPart.outputLevelForTest.Value,
                            activeModel.publicPart.inputLevelForTest.option,
                            activeModel.publicPart.inputLevelForTest.value.HasValue ? activeModel.publicPart.inputLevelForTest.value.Value : 0,
                            int.Parse(activeModel.publicPart.inputLevelSelfAdaptStep),
                            activeModel.publicPart.berThreshold.Value,
                            activeModel.publicPart.berRiskThreshold.Value,
                            activeModel.publicPart.berTestTimeout.Value,
                            activeModel.publicPart.minimumframesforSearch.Value,
                            activeModel.publicPart.maximumframesforSearch.Value,
                            activeModel.publicPart.initalSearchPower.Value,
                            activeModel.publicPart.searchStepSize.Value,
                            activeModel.publicPart.searchPrecision.Value,
                            activeModel.publicPart.powerMeasureTimeout.Value
                        );
                    // The ports are read through the 005002001 model type.
                    instrFunction1.SetPortGsm(
                        (activeModel as GsmSisoCMW500DefalultModel).publicPart.rfInputRX,
                        (activeModel as GsmSisoCMW500DefalultModel).publicPart.rfOutputTX
                        );
                    instrFunction1.SetBandGsm(activeModel.publicPart.band);
                    instrFunction1.SetBroadcastChannelGsm(activeModel.publicPart.broadcastChannel.Value);
                    // txLevelforConnecting is text and is parsed as a double here, while the
                    // 005004001 branch passes it to SetCommParaGsm as text.
                    instrFunction1.SetPMaxGsm(double.Parse(activeModel.privatePart.txLevelforConnecting));
                    instrFunction1.SetCommonParaGsm();
                    instrFunction1.SetOffsetGsm(activeModel.publicPart.externalAttCTSIn.Value, activeModel.publicPart.externalAttCTSOut.Value);
                    instrFunction1.SetENPModeGsm(activeModel.publicPart.inputLevelforConnect.option);
                    // An empty input level is sent as 0 to InitParam above, but here the ENP and
                    // input level calls are skipped instead.
                    if (activeModel.publicPart.inputLevelforConnect.value.HasValue)
                    {
                        instrFunction1.SetENPGsm(activeModel.publicPart.inputLevelforConnect.value.Value);
                        instrFunction1.SetInputLevelGsm(activeModel.publicPart.inputLevelforConnect.value.Value);
                    }
                    instrFunction1.SetCTSTxPowerGsm(activeModel.publicPart.outputLevelforConnect.Value);
                    instrFunction1.SetMeasEnvGsm();
                    instrFunction1.TurnOnSignalGsm();
                    break;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Init()
        {
            ReturnInfo retInfo = new ReturnInfo();
            // Setup repeats until it succeeds or the TestException handler chooses to stop: a null
            // answer (no handler) or an OK answer ends with failure, and a failed answer tries
            // again.
            while (true)
            {
                #region 初始化machineinfo

                try
                {
                    LogHelper.Test(LogLevel.Info, "Start IniMeter");

                    retInfo = InitGsmEnv();
                    if (!retInfo.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "IniLowerMachine:" + retInfo.message);
                        //判断是否点击了确定按钮
                        ReturnInfo ret = TestException?.Invoke(new ExceptionArgs(TestID, retInfo.message, true, TestMode, retInfo.errorCode));
                        if (ret == null) //未注册异常处理
                        {
                            LogHelper.Test(LogLevel.Error, "Test Error");
                            retInfo = new ReturnInfo(false, 0, "not exception procss");//测试结束
                            break;
                        }
                        else if (ret.isOK)//异常处理成功
                        {
                            retInfo = new ReturnInfo(false, 0, "manual cancel");
                            break;
                        }
                        else continue;
                    }
                    LogHelper.Test(LogLevel.Info, "Complete IniMeter");
                    LogHelper.Test(LogLevel.Info, "Start ResetPosition");
                    // This restart result is overwritten by the turntable reset on the next line,
                    // so only the reset is checked.
                    retInfo = FactoryDevice.Factory.GetPositionController().Restart();
                    // 测试开始先旋转转台到起始位置。
                    retInfo = FactoryDevice.Factory.GetTurntable().Reset();
                    // A reset failure is reported as non-continuable and ends setup with the
                    // reset's failure.
                    if (!retInfo.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "Reset:" + retInfo.message);
                        TestException?.Invoke(new ExceptionArgs(TestID, retInfo.message, false, TestMode, retInfo.errorCode));
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions get the same three-way choice, with code 200000, and keep the
                    // exception message.
                    ReturnInfo ret = TestException?.Invoke(new ExceptionArgs(TestID, ex.Message, true, TestMode, 200000));
                    if (ret == null) //未注册异常处理
                    {
                        LogHelper.Test(LogLevel.Error, "Test Error");
                        retInfo = new ReturnInfo(false, 0, ex.Message);//测试结束
                        break;
                    }
                    else if (ret.isOK)//异常处理成功
                    {
                        retInfo = new ReturnInfo(false, 0, ex.Message);
                        break;
                    }
                    else continue;
                }
                // On success the sequence index goes back to 0, so the run starts at the first
                // test point.
                TestPointPlace = 0;
                retInfo = new ReturnInfo(true);
                break;

                #endregion
            }

            return retInfo;
        }

        /// <summary>
        /// 初始化LowerMachine
        /// </summary>
        /// <returns></returns>
        public ReturnInfo IniLowerMachine()
        {
            LogHelper.Test(LogLevel.Info, "Start IniLowerMachine");
            ReturnInfo retInfo = ConnectAll();
            if (!retInfo.isOK)
            {
                LogHelper.Test(LogLevel.Error, "ConnectAll:" + retInfo.message);
                TestException?.Invoke(new ExceptionArgs(TestID, retInfo.message, true, TestMode, retInfo.errorCode));
                return retInfo;
            }
            // Only a mode equal to trp alone selects the TRP switch path; a combined mode such as
            // trp|tis from "TRP&TIS" selects TIS.
            if (TestMode == EnumModeType.trp)
                retInfo = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TRP, 0);
            else
                retInfo = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TIS, 0);
            if (!retInfo.isOK)
                return retInfo;
            LogHelper.Test(LogLevel.Info, "Complete ResetPosition");
            return new ReturnInfo(true);
        }

        private ReturnInfo PositioningMovement(GsmSisoTestPoint testPoint)
        {
            // Polarization is set on the link control before moving, and a failure here skips the
            // move.
            ReturnInfo retInfo = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            if (!retInfo.isOK)
                return retInfo;
            double cphi = 0;
            // A configured direction of 0 for this turntable keeps phi, and any other value
            // mirrors it: phi 90 becomes 270, and phi 0 becomes 360.
            if (int.Parse(CfgSetting.Setting.Equipment.controllers.FirstOrDefault(i => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID()).@extension.direction) == 0)
            {
                cphi = testPoint.PhiTarget;
            }
            else
            {
                cphi = 360 - testPoint.PhiTarget;
            }

            // The positioner gets the adjusted phi together with ThetaTarget, which
            // CreateSequences took from the antenna angle.
            return FactoryDevice.Factory.GetPositionController().PositioningMovement(cphi, testPoint.ThetaTarget);
        }

        private ReturnInfo DataOutput(GsmSisoTestPoint testPoint)
        {
            // The value starts as failure, so an unknown template id, which takes no switch
            // branch, ends the loop at the first check.
            ReturnInfo retInfo = new ReturnInfo(false);
            LogHelper.Test(LogLevel.Info, string.Format("Start {0} test", testPoint.testType));

            List<double> testdatalist = new List<double>(testPoint.measureCount);
            List<double> ReadOutDatalist = new List<double>();
            List<double> rssiList = new List<double>(testPoint.measureCount);
            double testdata = double.NaN;
            // measureCount is at least 1 because CreateSequences clamps it, and each pass sets the
            // channel and the measurement environment again before capturing one value.
            for (int i = 0; i < testPoint.measureCount; i++)
            {
                switch (activeModel.id)
                {
                    case "005002001":
                        ICmw500Gsm meterFun = FactoryDevice.Factory.GetCmw500GsmFunction();
                        meterFun.SetChannelGsm(testPoint.channel);
                        // TIS uses the BER timeout and TRP the power-measurement timeout; on
                        // 005004001, TRP also passes the repeat count.
                        if (testPoint.testType == EnumModeType.tis)
                        {
                            meterFun.SetTISEnvGsm(activeModel.publicPart.berTestTimeout.Value);
                        }
                        else if (testPoint.testType == EnumModeType.trp)
                        {
                            meterFun.SetTRPEnvGsm(activeModel.publicPart.powerMeasureTimeout.Value);
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "test type error");
                        }
                        retInfo = meterFun.DataCaptureGsm(testPoint.testType, out testdata);
                        break;
                    case "005004001":
                        IAnritsu8821cGsm meterFun1 = FactoryDevice.Factory.GetAnritsu8821cGsmFunction();
                        meterFun1.SetChannelGsm(testPoint.channel);
                        if (testPoint.testType == EnumModeType.tis)
                        {
                            meterFun1.SetTISEnvGsm(activeModel.publicPart.berTestTimeout.Value);
                        }
                        else if (testPoint.testType == EnumModeType.trp)
                        {
                            meterFun1.SetTRPEnvGsm(activeModel.publicPart.powerMeasureTimeout.Value,activeModel.publicPart.powerMeasureRepeat.Value);
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "test type error");
                        }
                        retInfo = meterFun1.DataCaptureGsm(testPoint.testType, out testdata);
                        break;
                }
                //test data sava
                ReadOutDatalist.Add(testdata);

                //cal log
                if (testPoint.testType == EnumModeType.tis)  testdata = testdata + activeModel.publicPart.externalAttCTSOut.Value;
                else testdata = testdata - activeModel.publicPart.externalAttCTSIn.Value;

                // The raw reading was kept and then corrected for the external attenuation of the
                // path in use: TIS adds externalAttCTSOut and TRP subtracts externalAttCTSIn. A
                // TRP reading of 10 with 3 gives 7, and a TIS reading of -100 with 5 gives -95. A
                // failed capture stops the loop.
                if (!retInfo.isOK)
                {
                    break;
                }
                // A successful capture that comes with a message is logged, but its value is still
                // used.
                if (!CommonFunction.IsNullOrWhiteSpace(retInfo.message))
                {
                    LogHelper.Test(LogLevel.Error, string.Format("MeterGetData({0}):{1} {{freq:{2},thetaTarger:{3}, phiTarger:{4}}}",
                        testPoint.testType,
                        retInfo.message,
                        testPoint.channel,
                        testPoint.ThetaTarget,
                        testPoint.PhiTarget));

                }

                testdatalist.Add(testdata);

                // For TIS with the "RSSI" strategy, one RSSI value is read and logged after each
                // capture.
                if( testPoint.testType == EnumModeType.tis && activeModel.publicPart.accelerateSearchStrategy == "RSSI")//rssi sample
                {
                    double rssi = double.NaN;
                    switch (activeModel.id)
                    {
                        case "005002001":
                            ICmw500Gsm meterFun = FactoryDevice.Factory.GetCmw500GsmFunction();
                            meterFun.ReadRPCIGsm(activeModel.publicPart.rssiTimeout.Value, activeModel.publicPart.rssiDelay.Value, out rssi);
                            break;
                        case "005004001":
                            IAnritsu8821cGsm meterFun1 = FactoryDevice.Factory.GetAnritsu8821cGsmFunction();
                            meterFun1.ReadRPCIGsm(activeModel.publicPart.rssiTimeout.Value, activeModel.publicPart.rssiDelay.Value, out rssi);
                            break;
                    }
                    LogHelper.Test(LogLevel.Info, string.Format("Rssi data:{0}", rssi));
                    rssiList.Add(rssi);
                }
            }

            // Any failed capture is reported through TestErr and returns a failure that makes
            // Launch measure this point again; no partial average is kept.
            if (!retInfo.isOK)
            {
                TestErr(retInfo.errorCode,string.Format("MeterGetData:{0} {{thetaTarger:{1}, phiTarger:{2}}}",
                    retInfo.message,
                    testPoint.ThetaTarget,
                    testPoint.PhiTarget));
                return new ReturnInfo(false, 0, "Continue");
            }
            LogHelper.Test(LogLevel.Info, string.Format("Complete reading {0} data", testPoint.testType));

            // The average of the corrected readings becomes a complex pair with phase 0.
            // testdatalist is not empty here, because each pass added a value or the method has
            // already returned.
            Utils.ChangeLogPhaseToComplex(out double real, out double imag, testdatalist.Average(), 0);

            // An invalid result returns failure without a report, which also makes Launch measure
            // the point again.
            if (CommonFunction.IsInvalidMeasuredResult(real))
                return new ReturnInfo(false, 0);

            //创建数据报告
            TestResultData testResultData = new TestResultData()
            {
                values = new List<double>()
                    {
                        real,
                        imag
                    },
                freq = testPoint.Freq,
                phiAngle = testPoint.PhiTarget,
                thetaAngle = testPoint.ThetaTarget,
                polar = testPoint.PolarTarget
            };
            // The template is parsed again to find the first frequency point whose rb equals this
            // point's frequency exactly, and its passive frequency goes into the active
            // calculation.
            double passiveFreq = 0;
            switch (activeModel.id)
            {
                case "005002001":
                    GsmSisoCMW500DefalultModel cmw500 = TemplateBase.CreatNewModel(templateContent) as GsmSisoCMW500DefalultModel;
                    Dictionary<string, int> queryParam = new Dictionary<string, int>();
                    var freq = cmw500.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq);
                    passiveFreq = freq.passive.Value;
                    break;
                case "005004001":
                    GsmSisoAnritsu8821CDefalultModel cmw5005 = TemplateBase.CreatNewModel(templateContent) as GsmSisoAnritsu8821CDefalultModel;
                    Dictionary<string, int> queryParam1 = new Dictionary<string, int>();
                    var freq1 = cmw5005.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq);
                    passiveFreq = freq1.passive.Value;
                    break;
            }
            ActiveResultModel pointData = ActiveResultCalc.CalcActiveResult(new ActiveCalcParam()
            {
                activeId = activeModel.id,
                passivePath = activeModel.publicPart.keyActivePoints.passiveReport,
                testValue = testResultData,
                type = testPoint.testType,
                passiveFreq = passiveFreq
            });

            // meterReading is the average of the uncorrected readings, and meterAtt is the
            // attenuation that was applied to them.
            pointData.meterReading = ReadOutDatalist.Average();
            pointData.meterAtt = testPoint.testType == EnumModeType.trp ? activeModel.publicPart.externalAttCTSIn.Value : activeModel.publicPart.externalAttCTSOut.Value;

            // The computed testResult is turned back into a complex pair with phase 0. imgae
            // receives the first (real) output and reall the second, which is the
            // real-then-imaginary order OnRawData takes.
            Utils.ChangeLogPhaseToComplex(out double imgae, out double reall, pointData.testResult, 0);
            testResultData.values.Clear();
            testResultData.values.Add(imgae);
            testResultData.values.Add(reall);
            // Listeners get the point before it is stored. If storing fails, Launch measures the
            // point again, so listeners can receive that point twice.
            OnRawData(testPoint, imgae, reall);

            //保存数据报告
            return OnSaveRawData(pointData);
        }

        /// <summary>
        /// Closes the meter's GSM parameters, powers the meter off and resets the positioner
        /// orientation, returning the first failure; ids other than the two known ones do nothing
        /// and succeed.
        /// </summary>
        private ReturnInfo LogoffModeIdl()
        {
            ReturnInfo ret;
            switch (activeModel.id)
            {
                case "005004001":
                    IAnritsu8821cGsm instrFunction2 = FactoryDevice.Factory.GetAnritsu8821cGsmFunction();
                    instrFunction2.CloseParaGsm();
                    ret = instrFunction2.PowerOffGsm();
                    if (!ret.isOK) return ret;
                    ret = FactoryDevice.Factory.GetPositionController().ResetOrientation();
                    if (!ret.isOK) return ret;
                    break;
                case "005002001":
                    ICmw500Gsm instrFunction1 = FactoryDevice.Factory.GetCmw500GsmFunction();
                    instrFunction1.CloseParaGsm();
                    ret = instrFunction1.PowerOffGsm();
                    if (!ret.isOK) return ret;
                    ret = FactoryDevice.Factory.GetPositionController().ResetOrientation();
                    if (!ret.isOK) return ret;
                    break;

            }

            return new ReturnInfo(true);
        }

        #endregion

        #region 属性

        /// <summary>
        /// test start time
        /// </summary>
        public DateTime testStartTime
        {
            get;
            private set;
        }

        /// <summary>
        /// test type
        /// </summary>
        public EnumModeType TestMode { get; private set; }

        /// <summary>
        /// test state
        /// </summary>
        public TestStatus Status { get; private set; }

        /// <summary>
        /// Ids of the TRP and TIS result records; InitFile makes new ones, and both are empty
        /// before that.
        /// </summary>
        private String trpRepotID = "";
        private String tisReportID = "";
        /// <summary>
        /// get test data path
        /// </summary>
        public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Open result databases keyed by TrpValue and TisValue; an entry exists only for the modes
        /// whose file InitTestProcess created.
        /// </summary>
        private Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();

        /// <summary>
        /// template interface
        /// </summary>
        public ITemplate Template => activeModel;
        /// <summary>
        /// Path losses found by CheckFile; null until that check has run.
        /// </summary>
        private List<PathLoss> pathLosse = null;
        /// <summary>
        /// Result records keyed like DBObj; EndTest and Finish find the files through them.
        /// </summary>
        private Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();
        /// <summary>
        /// Metadata per mode, as built by InitTestProcess.
        /// </summary>
        private Dictionary<string, GtbGsmSisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbGsmSisoMetaModel>();
        /// <summary>
        /// theta target list
        /// </summary>
        [Obsolete("Active tests do not use this attribute")]
        public List<double> ThetaList { get; private set; }
        /// <summary>
        /// phi target list
        /// </summary>
        [Obsolete("Active tests do not use this attribute")]
        public List<double> PhiList { get; private set; }
        #endregion

        #region 构造函数

        /// <summary>
        /// Index of the next point for MoveToNextTestPoint; Initialized and Init set it to 0.
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;

        /// <summary>
        /// Test points built by CreateSequences in template order: by frequency point, then by
        /// condition.
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();
        public List<string> meterNames = new List<string>();
        /// <summary>
        /// test task item id
        /// </summary>
        public String TestID { get; private set; } = string.Empty;
        /// <summary>
        /// is active relevance
        /// </summary>
        public bool isRelevance = false;

        /// <summary>
        /// template content
        /// </summary>
        private string templateContent = string.Empty;

        /// <summary>
        /// template object
        /// </summary>
        private GsmSisoBaseModel activeModel = null;

        /// <summary>
        /// Per-point results collected by OnSaveRawData during the run and written by EndTest.
        /// </summary>
        List<ActiveResultModel> trpRets = new List<ActiveResultModel>();
        List<ActiveResultModel> tisRets = new List<ActiveResultModel>();

        /// <summary>
        /// StartTest sets this before the worker starts, and the worker's finally clears it, so a
        /// second start is refused while a run is in progress.
        /// </summary>
        private bool isWorkerRun = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="testID"></param>
        /// <param name="content"></param>
        public GsmSisoTest(string testID, string content)
        {
            TestID = testID;
            templateContent = content;
        }

        #endregion

        #region 初始化

        public ReturnInfo Initialized()
        {
            // Files are created here, after TestCheck has parsed the template, and a failure
            // returns before the sequence index is reset.
            ReturnInfo retInfo = InitFile();
            if (!retInfo.isOK)
            {
                return retInfo;
            }
            TestPointPlace = 0;

            return new ReturnInfo(true);
        }

        [Obsolete("discard")]
        public ReturnInfo InitiAnewTest(string testID)
        {
            t_test_results tRes = AppService.TestResultsSelect(testID);
            // Requires an existing record, its .gtb file and a template meta entry before it calls
            // Initialized.
            if (tRes == null) return new ReturnInfo(false, 400004, "trans0099");

            String gtbpath = Path.Combine(Environment.CurrentDirectory, tRes.path, tRes.name);
            if (!File.Exists(gtbpath)) return new ReturnInfo(false, 400004, "trans0099");
            using (GtbService gtbService = new GtbService(gtbpath))
            {
                Meta tmp = gtbService.MetaSelect().FirstOrDefault(i => i.name == "template");
                if (tmp == null) return new ReturnInfo(false, 400004, "trans0099");

                return Initialized();
            }
        }
        #endregion

        #region test
        public ITestPoint MoveToNextTestPoint()
        {
            // Returns the point at TestPointPlace and then advances the index, or null once the
            // index has reached the count.
            if (TestSequences.Count > TestPointPlace)
            {
                return TestSequences[TestPointPlace++];
            }
            else
            {
                return null;
            }
        }

        public ReturnInfo CreateSequences()
        {
            if (activeModel == null) return new ReturnInfo(false, 0, "Template not initialization");

            try
            {
                switch (activeModel.id)
                {
                    case "005004001":
                    case "005002001":
                        EnumModeType testMode = 0;
                        // testType is split on '&' and each lowercased part is OR-ed into the
                        // mode, so "TRP&TIS" gives trp|tis.
                        string[] testModes = activeModel.publicPart.testType.Split('&');
                        foreach (string temp in testModes)
                        {
                            testMode |= Utils.CastEnumStrToLower<EnumModeType>(temp.ToLower());
                        }

                        TestMode = testMode;

                        // A "Load" pattern needs the passive report file to exist. isRelevance is
                        // then set, which selects relevance metadata and the attached passive copy
                        // later on.
                        if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                        {
                            if (!File.Exists(activeModel.publicPart.keyActivePoints.passiveReport))
                            {
                                return new ReturnInfo(false, 400004, "trans0099");
                            }
                            isRelevance = true;
                        }

                        if (activeModel.publicPart.keyActivePoints == null)
                        {
                            return new ReturnInfo(false, 300000);
                        }
                        // Tx and Rx points are counted separately: the n-th enabled Tx point takes
                        // channelSetup[n].txChNum and the n-th enabled Rx point
                        // channelSetup[n].rxChNum. For enabled points Tx, Rx, Tx, the entries used
                        // are 0, 0 and 1.
                        int cnt_tx = 0;
                        int cnt_rx = 0;
                        foreach (var p in activeModel.publicPart.keyActivePoints.freqPoints)
                        {
                            if (!p.isEnabled) continue;
                            var strch = p.direction == "Tx" ? activeModel.publicPart.channelSetup[cnt_tx].txChNum : activeModel.publicPart.channelSetup[cnt_rx].rxChNum;
                            // The counter for the point's direction advances only after its index
                            // has been used.
                            int cnt = p.direction == "Tx" ? cnt_tx++ : cnt_rx++;
                            // Each condition becomes one point, with the turntable angle as phi
                            // and the antenna angle as theta. Polarization "phi" in any case maps
                            // to Polar.phi, and anything else to Polar.theta.
                            foreach( var cond in p.conditions)
                            {
                                GsmSisoTestPoint testPoint = new GsmSisoTestPoint();
                                testPoint.channel = int.Parse(strch);
                                testPoint.Freq = p.rb.Value;
                                // A measureCount of 0 or less is clamped to 1.
                                testPoint.measureCount = activeModel.publicPart.keyActivePoints.measureCount > 0 ? activeModel.publicPart.keyActivePoints.measureCount : 1;
                                testPoint.PhiTarget = cond.turntableAngle.Value;
                                testPoint.ThetaTarget = cond.antennaAngle.Value;
                                testPoint.PolarTarget = cond.antennaPolarization.ToLower() == "phi" ? Polar.phi : Polar.theta;
                                // Direction "Tx" measures TRP, and any other value measures TIS.
                                testPoint.testType = p.direction == "Tx" ? EnumModeType.trp : EnumModeType.tis;
                                TestSequences.Add(testPoint);
                            }
                        }

                        // No enabled points, or enabled points without conditions, give error
                        // 300000.
                        if (TestSequences.Count == 0)
                        {
                            return new ReturnInfo(false, 300000);
                        }

                        return new ReturnInfo(true);
                    default:
                        LogHelper.DebugSys("Template Error");
                        return new ReturnInfo(false, 0, "template error in active createsequences");
                }
            }
            catch(Exception ex)
            {
                return new ReturnInfo(false, 0, "createsequences error in active:" + ex.Message);
            }
        }

        /// <summary>
        /// create template;
        /// external use method;
        /// </summary>
        /// <param name="content">template string content</param>
        /// <returns>create result</returns>
        public ReturnInfo CreateTemplate(string content)
        {
            // The content is kept even if parsing fails below, and it is parsed here first only to
            // read its id.
            templateContent = content;
            switch (TemplateBase.CreatNewModel(content).id)
            {
                case "005004001":
                    GsmSisoAnritsu8821CDefalultModel temp1 = GsmSisoAnritsu8821CDefalultModel.CreatNewModel(content);
                    activeModel = temp1;
                    activeModel.publicPart = temp1.publicPart;
                    break;
                case "005002001":
                    GsmSisoCMW500DefalultModel temp2 = GsmSisoCMW500DefalultModel.CreatNewModel(content);
                    activeModel = temp2;
                    activeModel.publicPart = temp2.publicPart;
                    break;
                default:
                    return new ReturnInfo(false, 0, "content is not active template content");
            }

            if (activeModel == null) return new ReturnInfo(false, 0, "content error");

            EnumModeType testMode = 0;
            string[] testModes = activeModel.publicPart.testType.Split('&');
            foreach (string temp in testModes)
            {
                testMode |= Utils.CastEnumStrToLower<EnumModeType>(temp.ToLower());
            }

            TestMode = testMode;

            // isRelevance is already set here, and nothing in this class resets it to false;
            // unlike CreateSequences, the missing-file error here carries code 0.
            if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
            {
                if (!File.Exists(activeModel.publicPart.keyActivePoints.passiveReport))
                {
                    return new ReturnInfo(false, 0, "trans0099");
                }
                isRelevance = true;
            }

            return new ReturnInfo(true);
        }

        #endregion

        #region ITestProcessCtrl 接口成员

        /// <summary>
        /// start test;
        /// external use method;
        /// </summary>
        /// <returns>start result</returns>
        public ReturnInfo StartTest()
        {
            try
            {
                // isWorkerRun refuses a second start while the worker is running.
                if (!isWorkerRun)
                {
                    // The start time is reset to the moment the run actually starts.
                    testStartTime = DateTime.Now;
                    // The finally clears isWorkerRun however Launch ends, including by abort.
                    testWorker = new Thread(() => { try { Launch(); } finally { isWorkerRun = false; } });
                    // As a background thread, the worker does not keep the process alive.
                    testWorker.IsBackground = true;
                    isWorkerRun = true;
                    testWorker.Start();
                    Status = ProcessStatus.Start;
                    LogHelper.Test(LogLevel.Info, "PrcessCtrl:StartTest");
                    TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                    return new ReturnInfo(true);
                }
                else
                {
                    return new ReturnInfo(false, 0, "Test was start");
                }
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        /// <summary>
        /// emergency top test;
        /// external use method;
        /// </summary>
        /// <returns>top result</returns>
        public ReturnInfo EmergencyStop()
        {
            if (testWorker == null) return new ReturnInfo(false);
            // Status becomes Paused before the abort; Launch's abort handler then sets Cancel and
            // runs Finish on the worker thread.
            Status = ProcessStatus.Paused;
            while (testWorker.IsAlive)
            {
                try
                {
                    // Abort is tried until it returns without throwing or the thread has ended. If
                    // it throws because the thread is suspended, the thread is resumed and the
                    // abort is tried again after 50 ms.
                    testWorker.Abort();
                }
                catch (ThreadAbortException)
                {
                    // ignored
                }
                catch (Exception)
                {
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        LogHelper.Test(LogLevel.Info, "PrcessCtrl:EmergencyStop");
                        testWorker?.Resume();
                    }
                    CommonFunction.DoBusyWait(50);
                    continue;
                }
                break;
            }
            // The event is raised as soon as the abort has been issued, without waiting for
            // Launch's own Finish.
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            return new ReturnInfo(true);
        }

        /// <summary>
        /// resume test;
        /// external use method;
        /// </summary>
        /// <returns>resume result</returns>
        public ReturnInfo Resume()
        {
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                Status = ProcessStatus.Start;
                // Thread.Resume throws on a thread that is not suspended, and that failure is
                // returned with its message.
                testWorker.Resume();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Resume");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        /// <summary>
        /// cancel test;
        /// external use method;
        /// </summary>
        /// <returns>cancel result</returns>
        public ReturnInfo Cancel()
        {
            if (testWorker == null) return new ReturnInfo(false);

            // There are at most 100 abort attempts, each failed one followed by 50 ms, so the loop
            // lasts about 5 seconds at most.
            int cnt_max = 100;
            while (testWorker.IsAlive && cnt_max-- > 0)
            {
                try
                {
                    testWorker.Abort();
                }
                catch (ThreadAbortException)
                {
                    // ignored
                }
                catch (Exception)
                {
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        testWorker?.Resume();
                    }
                    CommonFunction.DoBusyWait(50);
                    continue;
                }
                break;
            }

            // cnt_max is decremented after the loop test. Stopping by break, or because the thread
            // has ended, leaves it at 0 or more. Using up all tries ends with the test 0 > 0
            // failing and cnt_max at -1, so the cancel reports failure.
            if (cnt_max >= 0)
            {
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Cancel");
                // Only a successful cancel sets Status, and no TestStatus event is raised here.
                Status = ProcessStatus.Cancel;
            }
            return new ReturnInfo(cnt_max >= 0);
        }

        /// <summary>
        /// suspend test;
        /// external use method;
        /// </summary>
        /// <returns>suspend result</returns>
        public ReturnInfo Suspend()
        {
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                // Status becomes Pause before the thread is suspended, and the worker stops
                // wherever it is, even inside a meter call or a busy wait.
                Status = ProcessStatus.Pause;
                testWorker?.Suspend();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Suspend");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }
        #endregion
    }
}
