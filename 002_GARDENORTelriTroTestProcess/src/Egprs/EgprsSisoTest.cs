/*
 * Runs an EGPRS test that reads trp (transmit) and tis (receive) values from an Anritsu 8821C or
 * CMW500 meter at a list of turntable, antenna and polarisation positions, and stores them in GTB
 * result files. TestCheck parses the template into activeModel, sets TestMode, builds
 * TestSequences and loads path loss. Initialized then creates the result records and opens one GTB
 * handle per mode in DBObj. StartTest runs Launch on a background thread, which sets up the meter,
 * walks the points through MoveToNextTestPoint and collects per-point results in trpRets and
 * tisRets. Each exit path of Launch goes through Finish, whose EndTest either writes path loss,
 * metadata and results, or deletes records and files on cancel or error. Operator answers to
 * TestException decide whether a failed step is retried or the run is cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using GARDENOR.TelriTro.Base;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.Dao.Gtb;
using Newtonsoft.Json;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.KeyValue;
using GARDENOR.TelriTro.Algorithm.KeyValue.ResultModel;
using GARDENOR.TelriTro.TestProcess.Common;
using GARDENOR.TelriTro.Algorithm.GtbManage;
using GARDENOR.TelriTro.Algorithm.FileOperation;
using GARDENOR.TelriTro.Algorithm;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Algorithm.Report;
using GARDENOR.TelriTro.Algorithm.Report.RoadDamage;
using ProcessStatus = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.Egprs
{
    /// <summary>
    /// Egprs Siso测试
    /// </summary>
    [TID("007004001", "007002001")]
    public class EgprsSisoTest : IDataAction, IDataBaseProcess, ITestCheck, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        /// <summary>
        /// 发射数据标识
        /// </summary>
        public const string TrpValue = "trp";
        /// <summary>
        /// 接收数据标识
        /// </summary>
        public const string TisValue = "tis";
        /// <summary>
        /// 测试开始时间
        /// </summary>
        public DateTime testStartTime { get; private set; }
        /// <summary>
        /// trp、tis测试结果ID
        /// </summary>
        private string trpRepotID = "";
        /// <summary>
        /// Both IDs stay empty until InitFile replaces them with fresh GUIDs. Each one becomes the
        /// id of its t_test_results row and tags RawDataArgs, so pushed points reach the right
        /// report.
        /// </summary>
        private string tisReportID = "";
        /// <summary>
        /// 文件数据库路径
        /// </summary>
        public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();
        /// <summary>
        /// Open GTB handles keyed by TrpValue or TisValue. A key exists only for a mode whose file
        /// CreateFileInitGtb created, which is why EndTest checks ContainsKey before every use.
        /// </summary>
        private Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();
        /// <summary>
        /// Relative folder Result/&lt;function name&gt;/&lt;template id&gt;_&lt;start stamp&gt;. It
        /// holds the TRP and TIS subfolders, the test log and the copied passive reports, and it is
        /// deleted on cancel or error.
        /// </summary>
        private string testBasePath;
        /// <summary>
        /// Absolute path of the last GTB file created. Each CreateFileInitGtb call overwrites it,
        /// so after a run with both modes it names the TIS file.
        /// </summary>
        private string fullPath;
        /// <summary>
        /// Path-loss entries chosen by CheckFile for the enabled frequencies. OnWritePathloss
        /// writes this same list into every open GTB file when a test completes.
        /// </summary>
        private List<PathLoss> pathLosse = null;   //用于写入PathLoss表
        /// <summary>
        /// Index of the next entry that MoveToNextTestPoint hands out. It is -1 until Init or
        /// Initialized sets it to 0.
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;  //测试点序号从零开始
        /// <summary>
        /// Flag set built by OR-ing the '&amp;'-separated parts of the template test type, so a
        /// template that names both kinds carries both the trp and tis bits.
        /// </summary>
        public EnumModeType TestMode { get; private set; }
        public TestStatus Status { get; private set; }
        /// <summary>
        /// Result records keyed by TrpValue or TisValue and filled in InitTestProcess with state 1.
        /// EndTest later inserts them with state 2, or CancelTest deletes them.
        /// </summary>
        Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();
        /// <summary>
        /// Metadata for each new GTB file. Both keys can point at one shared object, because
        /// InitTestProcess uses a single instance for TRP and TIS.
        /// </summary>
        Dictionary<string, GtbEgprsSisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbEgprsSisoMetaModel>();
        /// <summary>
        /// Per-point results from OnSaveRawData, split by direction. EndTest reads them back,
        /// matching entries by rbFreq, when it writes the result tables.
        /// </summary>
        private List<ActiveResultModel> trpRets = new List<ActiveResultModel>();
        private List<ActiveResultModel> tisRets = new List<ActiveResultModel>();
        /// <summary>
        /// 所有的测试点
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();
        /// <summary>
        /// Worker thread that runs Launch. Suspend, Resume, Cancel and EmergencyStop all act on
        /// this thread and return a failure while it is null.
        /// </summary>
        private Thread testWorker;
        /// <summary>
        /// Stops StartTest from starting a second worker. The thread lambda's finally block clears
        /// it when Launch returns or is aborted.
        /// </summary>
        private bool isWorkerRun = false;

        /// <summary>
        /// Raised once for each successfully measured point, carrying its final real and imaginary
        /// values.
        /// </summary>
        public event Action<RawDataArgs> RawData;

        /// <summary>
        /// The handler's answer steers retries. A null answer or isOK true stops Init and the
        /// positioning step in Launch. In DataOutput only a non-null isOK true cancels, and any
        /// other answer retries the point.
        /// </summary>
        public event Func<ExceptionArgs, ReturnInfo> TestException;

        /// <summary>
        /// Fired with the current Status when the worker starts, is suspended or resumed, after
        /// EmergencyStop, and at the end of Finish.
        /// </summary>
        public event Action<EndArgs> TestStatus;

        /// <summary>
        /// Task item ID passed to the constructor. InitTestProcess uses it to look up the task,
        /// meter and function records.
        /// </summary>
        public string TestID { get; private set; } = string.Empty;
        /// <summary>
        /// True when the template's patternResult is "Load" and its passive report file exists. It
        /// selects the Relevance file type and makes EndTest copy and link the passive report.
        /// </summary>
        public bool isRelevance = false;
        /// <summary>
        /// Raw template text. It is kept so InitTestProcess can store it in GTB metadata and
        /// DataOutput can parse it again for each point.
        /// </summary>
        string templateContent = string.Empty;
        /// <summary>
        /// Parsed template of the concrete meter type, set by CreateTemplate. Most methods
        /// dereference it, so CreateTemplate has to run first.
        /// </summary>
        EgprsSisoBaseModel activeModel = null;
        /// <summary>
        /// meter名称
        /// </summary>
        public List<string> meterNames = new List<string>();
        /// <summary>
        /// Exposes the parsed template. It is null until CreateTemplate succeeds, and CheckConnect
        /// and DisconnectDUT read its ID through this property.
        /// </summary>
        public ITemplate Template { get => activeModel; }

        /// <summary>
        /// 活动测试不使用该属性
        /// 角度位置序列
        /// </summary>
        [System.Obsolete("Active tests do not use this attribute")]
        public List<double> ThetaList { get; private set; }
        /// <summary>
        /// 活动测试不使用该属性
        /// 方位序列
        /// </summary>
        [System.Obsolete("Active tests do not use this attribute")]
        public List<double> PhiList { get; private set; }

        /// <summary>
        /// Only stores the ID and the template text. Nothing is parsed until TestCheck calls
        /// CreateTemplate.
        /// </summary>
        public EgprsSisoTest(string testID, string content)
        {
            TestID = testID;
            templateContent = content;
        }

        /// <summary>
        /// Logs the error and raises TestException but discards the handler's answer. A
        /// two-argument call resolves to the overload below, because C# prefers the candidate that
        /// needs no default argument.
        /// </summary>
        public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
        {
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.WEB);
            TestException?.Invoke(new ExceptionArgs(TestID, Inf, ifCont, TestMode, ErrorCode));
        }
        /// <summary>
        /// Makes the same report but returns the handler's answer, or null when no handler is
        /// attached. Callers read null and isOK to choose between cancel and retry.
        /// </summary>
        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.WEB);
            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, TestMode, ErrorCode));
        }
        /// <summary>
        /// Raises TestException without logging. Launch uses it after it has already logged the
        /// full exception.
        /// </summary>
        private void OnTestException(string msg, bool isContinue, int errorcode)
        {
            TestException?.Invoke(new ExceptionArgs(TestID, msg, isContinue, TestMode, errorcode));
        }
        /// <summary>
        /// 推送一个测试点的数据给bs
        /// </summary>
        /// <param name="testPoint"></param>
        /// <param name="real"></param>
        /// <param name="imag"></param>
        private void OnRawData(EgprsSisoTestPoint testPoint, double real, double imag)
        {
            // Wraps one point as a single TestResultData whose values list holds [real, imag],
            // together with the point's frequency, angles and polarisation.
            List<TestResultData> rasData = new List<TestResultData>();
            TestResultData d = new TestResultData();
            d.values = new List<double>();
            d.freq = testPoint.Freq;
            d.phiAngle = testPoint.PhiTarget;
            d.thetaAngle = testPoint.ThetaTarget;
            d.polar = testPoint.PolarTarget;
            d.values.Add(real);
            d.values.Add(imag);
            rasData.Add(d);
            // The report ID is picked by test type: trp points get trpRepotID and every other type
            // gets tisReportID. The elapsed time is always passed as zero.
            RawData?.Invoke(new RawDataArgs(rasData, TimeSpan.FromMilliseconds(0), testPoint.testType, TestID,
                testPoint.testType == EnumModeType.trp ? trpRepotID : tisReportID));
        }
        private ReturnInfo OnSaveRawData(ActiveResultModel data)
        {
            // The direction must be exactly "TX" or "RX". Anything else returns a failure, which
            // Launch treats as a failed point and retries.
            switch (data.direction)
            {
                case "TX":
                    trpRets.Add(data);
                    break;
                case "RX":
                    tisRets.Add(data);
                    break;
                default:
                    return new ReturnInfo(false, 0, "test type error");
            }
            return new ReturnInfo(true, 0);
        }

        public void DeleteTestFile()
        {
            // Closes the test log and every GTB handle before removing the folder, because the
            // recursive delete includes those files.
            LogHelper.ShutDownTestLog();
            foreach (GtbService gtbService in DBObj.Values)
            {
                gtbService?.Close();
            }
            // Waits 2500 ms between closing the handles and the recursive delete of testBasePath.
            CommonFunction.DoBusyWait(2500);
            if (Directory.Exists(testBasePath))
            {
                Directory.Delete(testBasePath, true);
            }
        }
        /// <summary>
        /// Writes results when there is no passive report (pattern "None"). Each entry becomes one
        /// row whose real column is the raw meter value and whose imaginary column is 0.
        /// </summary>
        public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
        {
            List<Result> result = new List<Result>();
            List<string> column = new List<string> { "real", "imaginary" };
            for (int i = 0; i < testResults.Count; i++)
            {
                Result data = new Result();
                data.columnValue = new List<double>();
                data.freq = testResults[i].rbFreq;
                data.phi = testResults[i].phiAngle;
                data.theta = testResults[i].thetaAngle;
                data.polar = testResults[i].polar;
                data.columnValue.Add(testResults[i].meterRawData);
                data.columnValue.Add(0);
                result.Add(data);
            }
            // Scales come from GlobalConfig, the same values InitTestProcess wrote into the file
            // metadata.
            var scale = new ResultScale()
            {
                result = GlobalConfig.ResultScale,
                theta = GlobalConfig.ThetaScale,
                phi = GlobalConfig.PhiScale,
                freq = GlobalConfig.FreqScale,
            };

            // Inserts and then closes the handle, which cannot be used afterwards. That is why
            // EndTest writes path loss before calling this.
            gtbService.ResultsInsert(result, column, scale);
            gtbService?.Close();
        }

        /// <summary>
        /// Replaces the path-loss table of each open GTB file with pathLosse. It returns failure at
        /// the first null handle or failed insert; files handled earlier keep the new table and
        /// later ones are left as they were.
        /// </summary>
        private ReturnInfo OnWritePathloss()
        {
            foreach (var gtbService in DBObj.Values)
            {
                if (gtbService == null)
                    return new ReturnInfo(false, 0);
                gtbService.PathLossDelete();
                if (!gtbService.PathLossInsert(pathLosse))
                {
                    return new ReturnInfo(false, 0);
                }
            }
            return new ReturnInfo(true, 0);
        }
        /// <summary>
        /// 关联无源文件，按频点写入测试结果
        /// </summary>
        /// <param name="gtbService"></param>
        /// <param name="testResults"></param>
        /// <param name="type"></param>
        private void WirteLoadResultData(GtbService gtbService, List<ActiveResultModel> testResults, EnumModeType type)
        {
            // Opens the passive report named in the template and reads its freq_scale metadata
            // entry. passiveFreq stays 0 if that entry is absent.
            GtbService passiveService = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport);
            int passiveFreq = 0;
            passiveService.MetaSelect().ForEach(i =>
            {
                if (i.name == "freq_scale")
                    passiveFreq = int.Parse(i.value);
            });
            // Writes only enabled points whose direction matches the file: "Tx" points go into the
            // trp file and "Rx" points into the tis file, each with its passive frequency and its
            // rb frequency.
            foreach (var freqPoint in activeModel.publicPart.keyActivePoints.freqPoints)
            {
                if (!freqPoint.isEnabled)
                    continue;
                if (type == EnumModeType.trp && freqPoint.direction == "Tx")
                    WirteResultData(gtbService, passiveService, freqPoint.passive.Value, passiveFreq, freqPoint.rb.Value, testResults, true);
                else if (type == EnumModeType.tis && freqPoint.direction == "Rx")
                    WirteResultData(gtbService, passiveService, freqPoint.passive.Value, passiveFreq, freqPoint.rb.Value, testResults, false);
            }
            // Both handles are closed here, so EndTest makes no further writes to this result
            // file.
            gtbService?.Close();
            passiveService?.Close();
        }
        /// <summary>
        /// 获取无源文件数据关联写入Gtb
        /// </summary>
        /// <param name="gtbTestService"></param>
        /// <param name="gtbPassiveService"></param>
        /// <param name="passiveFreq"></param>
        /// <param name="passiveFreqScale"></param>
        /// <param name="rbFreq"></param>
        /// <param name="testResults"></param>
        /// <param name="isTrp"></param>

        private void WirteResultData(GtbService gtbTestService, GtbService gtbPassiveService, double passiveFreq, int passiveFreqScale, double rbFreq, List<ActiveResultModel> testResults, bool isTrp)
        {
            // Merges one frequency of the passive report with the active measurement. The passive
            // amplitudes are shifted by the measured powerRev for that rb frequency and stored as
            // rows of the active file, followed by the raw per-point records.
            try
            {
                //获取无源测试数据
                GtbDataModel gtbDataModel = GtbDataFactory.CreateInstance(activeModel.publicPart.keyActivePoints.passiveReport, false);
                Dictionary<string, int> dicFreq = new Dictionary<string, int>();
                // Passive rows are selected by an integer frequency key: the frequency is
                // multiplied by freq_scale and rounded. For example, 1.8 with scale 1000 selects
                // key 1800.
                dicFreq.Add("freq", (int)Math.Round(passiveFreq * passiveFreqScale));
                List<string> dicColumns = new List<string> { "real", "imaginary" };
                gtbDataModel.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(dicFreq, dicColumns);
                #region 测试结果替换
                // Turns the raw passive rows into per-position amplitudes in m.resultSetAmplitude.
                // Key items 2 to 4 are used below as polarisation, theta and phi.
                CalcTest.CalcTestValue(gtbDataModel, out GridTestData m);
                double absolute = 0.0d;
                if (isTrp)
                    absolute = trpRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                else
                    absolute = tisRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                Dictionary<Tuple<double, Polar, double, double>, IQResult> complex = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
                foreach (var item in m.resultSetAmplitude)
                {
                    // For trp the passive value is added to the offset; for tis it is subtracted.
                    // With powerRev 10 and a passive amplitude of -3, trp stores 7 and tis stores
                    // 13.
                    if (isTrp)
                    {
                        double point = absolute + item.Value;
                        // The key's frequency is replaced with rbFreq, so the rows are stored
                        // under the active frequency rather than the passive one.
                        complex.Add(new Tuple<double, Polar, double, double>(rbFreq, item.Key.Item2, item.Key.Item3, item.Key.Item4), new IQResult() { real = point });
                    }
                    else
                    {
                        double point = absolute - item.Value;
                        complex.Add(new Tuple<double, Polar, double, double>(rbFreq, item.Key.Item2, item.Key.Item3, item.Key.Item4), new IQResult() { real = point });
                    }
                }
                var dataResult = new List<Result>();
                var resultColumnNames = new List<string>() { "real", "imaginary" };
                foreach (var item in complex)
                {
                    // Rows for the total polarisation are skipped, so only phi and theta rows are
                    // inserted. The imaginary part keeps IQResult's default, because only real is
                    // assigned above.
                    if (item.Key.Item2 == Polar.total)
                        continue;
                    Result result1 = new Result();
                    result1.columnValue = new List<double>();
                    result1.freq = rbFreq;
                    result1.polar = item.Key.Item2;
                    result1.theta = item.Key.Item3;
                    result1.phi = item.Key.Item4;
                    result1.columnValue.Add(item.Value.real);
                    result1.columnValue.Add(item.Value.imaginary);
                    dataResult.Add(result1);
                }
                // Uses the scale stored in the test file itself, unlike the "None" path, which
                // uses GlobalConfig.
                var resultScale = gtbTestService.SelectScale();
                gtbTestService.ResultsInsert(dataResult, resultColumnNames, resultScale);
                // All raw records for this rb frequency are stored as well, so the file keeps both
                // the merged grid and the per-point meter data.
                if (isTrp)
                    gtbTestService.ResultActiveInsert(trpRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
                else
                    gtbTestService.ResultActiveInsert(tisRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
                #endregion
            }
            catch (Exception e)
            {
                // Logs the full exception to file and throws a generic one. On a completed run
                // this reaches Launch's general catch, which sets Status to error and calls Finish
                // again, so EndTest then deletes the records and the folder.
                LogHelper.Test(LogLevel.Error, $"Write result file error.{e}", LogDisplay.File);
                throw new Exception("Write result file error.");
            }
        }

        #region Check
        /// <summary>
        /// Checks in order: every device connection, a meter registered for the template ID, and an
        /// address for that meter in the equipment settings. Only then does it connect the meter at
        /// that address. Both lookup misses return code 903005.
        /// </summary>
        public ReturnInfo CheckConnect()
        {
            var devicCtrl = FactoryDevice.Factory.CheckAllDeviceConnect();
            if (!devicCtrl.isOK)
                return devicCtrl;
            //判断连接的仪表是否符合要求
            var dut = FactoryDevice.Factory.GetMeterWithTemplateID(Template.GetTemplateID());
            if (dut == null)
                return new ReturnInfo(false, 903005, "Not found meter where templateID = " + Template.GetTemplateID());
            var connectInfo = CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == dut.GetDeviceID());
            if (connectInfo == null)
                return new ReturnInfo(false, 903005, "Not found address where deviceID = " + dut.GetDeviceID());

            return dut.Connect(connectInfo.deviceInfo.Addr);
        }

        public ReturnInfo CheckFile()
        {

            // Collects the rb frequency of each enabled point once per condition, then removes
            // duplicates. For example, points at 900 and 1800 with three conditions each yield
            // [900, 1800].
            try
            {
                List<double> fileFreqs = new List<double>();
                //遍历所有频点
                foreach (var p in activeModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!p.isEnabled)
                        continue;
                    foreach (var c in p.conditions)
                    {
                        fileFreqs.Add(p.rb.Value);
                    }
                }
                fileFreqs = fileFreqs.Distinct().ToList();
                // Looks up path loss for those frequencies by template ID and TestMode, and keeps
                // the list for OnWritePathloss.
                ReturnInfo checkResult = VnaLoss.GetActiveFuzzyFreqLoss(activeModel.id, TestMode, fileFreqs, out List<PathLoss> pl, out double deviation);
                if (!checkResult.isOK)
                    return checkResult;
                pathLosse = pl;
                // The range check covers all freqPoints, disabled ones included. The lowest rb
                // (last after a descending sort) must not be below the first path-loss frequency,
                // and the highest not above the last. Points 900 and 1800 with path loss starting
                // at 1000 fail with code 300003.
                if (activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).LastOrDefault().rb < pathLosse.First().freq
                    || activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).FirstOrDefault().rb > pathLosse.Last().freq)
                    return new ReturnInfo(false, 300003);
                return new ReturnInfo(true, 0);
            }
            catch (Exception ex)
            {
                // Any exception, including one from First() on an empty path-loss list, becomes a
                // failure carrying its message.
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        /// <summary>
        /// No hardware check is made; this always succeeds.
        /// </summary>
        public ReturnInfo CheckHardware()
        {
            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// Template validation is the sequence build itself, so its failure codes come from
        /// CreateSequences.
        /// </summary>
        public ReturnInfo CheckTemplate()
        {
            return CreateSequences();
        }

        /// <summary>
        /// The order matters. CreateTemplate sets activeModel and TestMode, which CheckConnect
        /// (template ID), CheckTemplate (the sequence) and CheckFile (path loss by mode) all read.
        /// The first failure is returned unchanged.
        /// </summary>
        public ReturnInfo TestCheck()
        {
            var reg = CreateTemplate(templateContent);
            if (!reg.isOK)
            {
                return reg;
            }
            reg = CheckConnect();
            if (!reg.isOK)
            {
                return reg;
            }
            reg = CheckTemplate();
            if (!reg.isOK)
            {
                return reg;
            }
            reg = CheckFile();
            if (!reg.isOK)
            {
                return reg;
            }
            reg = CheckHardware();
            if (!reg.isOK)
            {
                return reg;
            }
            return new ReturnInfo(true, 0);
        }
        /// <summary>
        /// Only the meter is connected here, through CheckConnect; the other devices are only
        /// checked by the same call.
        /// </summary>
        public ReturnInfo ConnectAll()
        {
            //连接仪表
            var reg = CheckConnect();
            if (!reg.isOK)
                return reg;
            LogHelper.Test(LogLevel.Info, "Complete ConnectAll", LogDisplay.WEB);
            return new ReturnInfo(true, 0);
        }
        #endregion

        #region DB
        /// <summary>
        /// Closes all device connections. An exception is reported through TestException as not
        /// continuable and converted into a ReturnInfo with the derived error code, so Finish never
        /// sees it thrown.
        /// </summary>
        public ReturnInfo DisposeAll()
        {
            try
            {
                LogHelper.Test(LogLevel.Info, "Start DisposeAll", LogDisplay.WEB);
                var reg = FactoryDevice.Factory.DisposeAllDeviceConnect();
                LogHelper.Test(LogLevel.Info, "Complete DisposeAll", LogDisplay.WEB);
                return reg;
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.Error, ex.ToString(), LogDisplay.WEB);
                TestException?.Invoke(new ExceptionArgs(TestID, ex.Message, false, TestMode, CodeList.GetFunctionErrorCode(ex)));
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }
        /// <summary>
        /// Makes fresh 32-character hex IDs (GUID "N" format) for both reports on every call, even
        /// when only one mode runs, then creates the files.
        /// </summary>
        public ReturnInfo InitFile()
        {
            try
            {
                trpRepotID = Guid.NewGuid().ToString("N");
                tisReportID = Guid.NewGuid().ToString("N");
                return InitTestProcess();
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        /// <summary>
        /// 测试初始化操作
        /// 创建数据文件夹和GTB结果文件
        /// </summary>
        /// <returns></returns>
        public ReturnInfo InitTestProcess()
        {
            //创建基础测试信息
            var task = AppService.QueryTaskItembyId(TestID);
            // This time names the folder and files and fills the start and end metadata. StartTest
            // overwrites testStartTime, and EndTest computes the duration from whichever value is
            // current.
            testStartTime = DateTime.Now;
            var dataTimes = testStartTime.ToString("yyyyMMddHHmmss");
            var func = AppService.QueryFuncMeterLink(task.func_meter_id);
            var met = AppService.QueryMeter(func.meter_id);
            var fun = AppService.QueryFunction(func.function_id);
            // For example, function "F" with template 007004001 gives
            // Result/F/007004001_<yyyyMMddHHmmss>.
            testBasePath = Path.Combine("Result", fun.name, $"{activeModel.id}_{dataTimes}");
            //创建文件
            #region gtb文件
            GtbEgprsSisoMetaModel gtbMetaModel = new GtbEgprsSisoMetaModel();
            // Only the two supported template IDs create files. Any other ID returns success with
            // no files or records.
            switch (activeModel.id)
            {
                case "007004001":
                case "007002001":
                    gtbMetaModel.Instrument = met.name;
                    gtbMetaModel.FunctionId = fun.id;
                    gtbMetaModel.FunctionName = fun.name;
                    gtbMetaModel.StartTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
                    // End time equals the start time and duration is 0 until EndTest updates them
                    // through MetaUpdate on completion.
                    gtbMetaModel.EndTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();//测试阶段未知，设置为开始时间
                    gtbMetaModel.Duration = "0";//测试阶段未知，设置为0
                    gtbMetaModel.Description = "";//无
                    gtbMetaModel.ResultScale = GlobalConfig.ResultScale;
                    gtbMetaModel.ThetaScale = GlobalConfig.ThetaScale;
                    gtbMetaModel.PhiScale = GlobalConfig.PhiScale;
                    gtbMetaModel.FreqScale = GlobalConfig.FreqScale;
                    gtbMetaModel.Template = templateContent;
                    gtbMetaModel.TemplateId = activeModel.id;
                    gtbMetaModel.TemplateTestType = activeModel.publicPart.testType;
                    gtbMetaModel.ModelName = GlobalConfig.DutModelName;
                    gtbMetaModel.ProjectName = GlobalConfig.DutProjectName;
                    gtbMetaModel.KeyValue = "";//测试阶段未知，先置空。最后更改
                    // For "Load" the passive report's template metadata is copied in and the type
                    // is set to Relevance. InitGtbFile later sets FileType again from isRelevance,
                    // which CreateTemplate set under the same condition.
                    if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        using (var go = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport))
                        {
                            gtbMetaModel.ActiveRelevanceTemplate = go.MetaSelect().Find(p => p.name == "template").value;
                            gtbMetaModel.FileType = GtbFileType.Relevance;
                        }
                    }
                    else
                        gtbMetaModel.FileType = GtbFileType.Actvie;
                    break;
                default:
                    return new ReturnInfo(true, 0);
            }
            #endregion
            #region result数据记录
            // The check with argument 2 decides whether a TRP record and file are created, and the
            // one with argument 3 does the same for TIS. Both can hold in one run.
            if (CommonFunction.JudgmentDataBit((int)TestMode, 2))
            {
                t_test_results _OTestResultModle = new t_test_results
                {
                    id = trpRepotID,
                    name = $"{activeModel.id}_{dataTimes}_{TrpValue.ToUpper()}.gtb",
                    func_meter_id = task.func_meter_id,
                    path = Path.Combine(testBasePath, TrpValue.ToUpper()),
                    state = 1,
                    create_time = testStartTime
                };
                dicTestResults[TrpValue] = _OTestResultModle;
                // ActiveTestTarget is set on the shared object just before the file is written.
                // The TRP file therefore gets TRP even though the TIS branch overwrites the same
                // object afterwards.
                gtbMetaModel.ActiveTestTarget = TrpValue.ToUpper();
                dicGtbMetaModel[TrpValue] = gtbMetaModel;
                CreateFileInitGtb("TRP", dicTestResults[TrpValue], dicGtbMetaModel[TrpValue]);
            }
            if (CommonFunction.JudgmentDataBit((int)TestMode, 3))
            {
                // The TIS file lands in testBasePath/TIS/<template>_<stamp>_TIS.gtb, next to the
                // TRP subfolder.
                t_test_results _OTestResultModle = new t_test_results
                {
                    id = tisReportID,
                    name = $"{activeModel.id}_{dataTimes}_{TisValue.ToUpper()}.gtb",
                    func_meter_id = task.func_meter_id,
                    path = Path.Combine(testBasePath, TisValue.ToUpper()),
                    state = 1,
                    create_time = testStartTime
                };
                dicTestResults[TisValue] = _OTestResultModle;
                gtbMetaModel.ActiveTestTarget = TisValue.ToUpper();
                dicGtbMetaModel[TisValue] = gtbMetaModel;
                CreateFileInitGtb("TIS", dicTestResults[TisValue], dicGtbMetaModel[TisValue]);
            }
            #endregion
            return new ReturnInfo(true, 0);
        }
        /// <summary>
        /// 创建GTB文件并写入元数据
        /// </summary>
        /// <param name="testResults"></param>
        public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
        {
            // The full path is the working directory plus the record's path and name. The
            // directory is created if missing, which is where the TRP and TIS subfolders first
            // appear.
            fullPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            var directoryPath = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);
            // Starts the test log inside testBasePath on each call, before the GTB file is
            // created.
            LogHelper.CreateTestLog(testBasePath);
            InitGtbFile(fullPath, gtbDataModel);
            // Any suffix other than "TRP" registers the handle under TisValue.
            if (gtbSuffix == "TRP")
                DBObj[TrpValue] = new GtbService(fullPath);
            else
                DBObj[TisValue] = new GtbService(fullPath);
        }
        public void AttachPassiveResult(string relevaPath, string testResultsId)
        {
            // Copies the passive report into relevaPath under its own file name; EndTest passes
            // testBasePath/<TRP|TIS>/passive. It then records a link from the result ID to that
            // copy.
            var passivePath = activeModel.publicPart.keyActivePoints.passiveReport;
            var activePath = Path.Combine(relevaPath, Path.GetFileName(passivePath));
            var transPath = Path.Combine(Environment.CurrentDirectory, activePath);

            Directory.CreateDirectory(Path.GetDirectoryName(transPath));
            //拷贝文件到测试平台
            FileHelper.CopyFile(passivePath, transPath);
            // If a stored test has the same file name, its createTime is reused. If there is none,
            // or the time does not parse, the test start time is used.
            var alltest = AppService.ResultTestsSelect();
            var t = alltest.Find(o => o.name == Path.GetFileName(transPath));
            if (!DateTime.TryParse(t?.createTime, out DateTime creattime))
            {
                creattime = testStartTime;
            }
            //插入结果关联记录
            var result_link = new t_result_links()
            {
                id = Guid.NewGuid().ToString("N"),
                name = Path.GetFileName(transPath),
                result_id = testResultsId,
                type = 4,
                path = Path.GetDirectoryName(activePath),
                create_time = creattime
            };
            AppService.ResultLinksInsert(result_link);
        }

        /// <summary>
        /// Each result file starts as a copy of Component/test.gtb from the working directory. If
        /// the copy fails it returns false and writes no metadata.
        /// </summary>
        public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
        {
            if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath))
                return false;
            using (var meigtb = new GtbService(gtbPath))
            {
                // FileType is always taken from isRelevance here, overriding whatever the caller
                // set.
                gtbMetaModel.FileType = isRelevance ? GtbFileType.Relevance : GtbFileType.Actvie;
                // All template metadata is cleared first, so the file holds only this test's
                // entries.
                meigtb.MetaDeleteAll();
                meigtb.MetaInsert(gtbMetaModel.GetMeta());
            }
            return true;
        }
        #endregion
        #region 方法
        /// <summary>
        /// 建立工作序列
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CreateSequences()
        {
            // Needs CreateTemplate first; without activeModel no points can be built.
            if (activeModel == null)
            {
                return new ReturnInfo(false, 0, "Template not initialization");
            }
            try
            {
                EnumModeType type = 0;
                switch (activeModel.id)
                {
                    case "007002001":
                    case "007004001":
                        // TestMode is rebuilt from the test type, the same way CreateTemplate does
                        // it. For example, "TRP&TIS" lowercases to "trp" and "tis" and both flags
                        // are ORed.
                        string[] strs = activeModel.publicPart.testType.Split('&');
                        foreach (string str in strs)
                            type |= Utils.CastEnumStrToLower<EnumModeType>(str.ToLower());
                        break;
                    default:
                        LogHelper.DebugSys("Template Error", LogDisplay.WEB);
                        return new ReturnInfo(false, 0, "template error in active createsequences");
                }
                TestMode = type;
                // A "Load" template whose passive report file is missing fails with 400004 before
                // any points are built.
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

                // Tx and non-Tx points use separate indexes into channelSetup. Enabled points Tx,
                // Rx, Tx take channelSetup[0].txChNum, channelSetup[0].rxChNum and
                // channelSetup[1].txChNum. An index past the end throws, and the throw is reported
                // as a createsequences error.
                int ulTestIndex = 0, dlTestIndex = 0;
                //遍历激励测试点
                foreach (var freqPoint in activeModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!freqPoint.isEnabled)
                        continue;
                    string ch = freqPoint.direction == "Tx" ? activeModel.publicPart.channelSetup[ulTestIndex].txChNum : activeModel.publicPart.channelSetup[dlTestIndex].rxChNum;
                    if (freqPoint.direction == "Tx")
                        ulTestIndex++;
                    else
                        dlTestIndex++;
                    // Each condition becomes one test point with the same channel and rb
                    // frequency, differing only in turntable angle, antenna angle and
                    // polarisation.
                    foreach (var condition in freqPoint.conditions)
                    {
                        EgprsSisoTestPoint testPoint = new EgprsSisoTestPoint();
                        testPoint.channel = int.Parse(ch);
                        testPoint.Freq = freqPoint.rb.Value;
                        // A measureCount below 1 falls back to a single reading per point.
                        testPoint.measureCount = (activeModel.publicPart.keyActivePoints.measureCount > 0) ? activeModel.publicPart.keyActivePoints.measureCount : 1;
                        testPoint.PhiTarget = condition.turntableAngle.Value;
                        testPoint.ThetaTarget = condition.antennaAngle.Value;
                        // Polarisation "phi" in any letter case maps to phi; any other text maps
                        // to theta.
                        testPoint.PolarTarget = (condition.antennaPolarization.ToLower() == "phi" ? Polar.phi : Polar.theta);
                        // Any direction other than "Tx" is tested as tis.
                        testPoint.testType = (freqPoint.direction == "Tx") ? EnumModeType.trp : EnumModeType.tis;
                        TestSequences.Add(testPoint);
                    }
                }
                // If there are no enabled points, or no conditions, the list stays empty and the
                // build fails with 300000.
                if (TestSequences.Count == 0)
                {
                    return new ReturnInfo(false, 300000);
                }
                return new ReturnInfo(true, 0);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, "createsequences error in active:" + ex.Message);
            }
        }
        public ReturnInfo CreateTemplate(string content)
        {
            // The common base model supplies only the ID. The content is then parsed again into
            // the meter-specific model, so that model's extra public fields, such as its ports,
            // are available.
            templateContent = content;
            string id = TemplateBase.CreatNewModel(content).id;
            switch (id)
            {
                case "007004001":
                    var templateModel_8821c = EgprsSisoAnritsu8821CDefalultModel.CreatNewModel(content);
                    activeModel = templateModel_8821c;
                    activeModel.publicPart = templateModel_8821c.publicPart;
                    break;
                case "007002001":
                    var templateModel_cmw500 = EgprsSisoCMW500DefalultModel.CreatNewModel(content);
                    activeModel = templateModel_cmw500;
                    activeModel.publicPart = templateModel_cmw500.publicPart;
                    break;
                default:
                    return new ReturnInfo(false, 0, "content is not active template content");
            }
            if (activeModel == null)
                return new ReturnInfo(false, 0, "content error");
            EnumModeType _type = 0;
            string[] strs = activeModel.publicPart.testType.Split('&');
            foreach (string str in strs)
            {
                _type |= Utils.CastEnumStrToLower<EnumModeType>(str.ToLower());
            }
            TestMode = _type;
            // Sets isRelevance only for "Load" with an existing passive report. A missing file
            // returns trans0099 with code 0, whereas CreateSequences uses 400004.
            if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
            {
                if (!File.Exists(activeModel.publicPart.keyActivePoints.passiveReport))
                {
                    return new ReturnInfo(false, 0, "trans0099");
                }
                isRelevance = true;
            }
            return new ReturnInfo(true, 0);
        }
        #endregion

        #region 测试流程
        public ReturnInfo Launch()
        {
            try
            {
                // The switch and meter connection must succeed before meter setup. A failure in
                // either step marks the run as error and still goes through Finish, so devices are
                // released and partial files removed.
                var reg = IniLowerMachine();
                if (!reg.isOK)
                {
                    Status = ProcessStatus.error;
                    Finish();
                    return reg;
                }
                reg = Init();
                if (!reg.isOK)
                {
                    Status = ProcessStatus.error;
                    Finish();
                    return reg;
                }
                // Points are taken one at a time. The current point advances only after both
                // positioning and measurement succeed, so a failed step repeats the same point
                // after a 1000 ms wait.
                var testPoint = MoveToNextTestPoint() as EgprsSisoTestPoint;
                while (testPoint != null)
                {
                    if (!(reg = PositioningMovement(testPoint)).isOK)
                    {
                        // For positioning, a null or isOK answer cancels the run; any other answer
                        // waits and retries.
                        ReturnInfo choose = TestErr(reg.errorCode, "PositioningMovement:" + reg.message);
                        if (choose == null || choose.isOK)
                        {
                            Status = ProcessStatus.cancel;
                            Finish();
                            return reg;
                        }
                        CommonFunction.DoBusyWait(1000);
                    }
                    else if (!(reg = DataOutput(testPoint)).isOK)
                    {
                        // DataOutput returns "Manually cancel" only when the operator chose to
                        // stop. "Continue", invalid results and save failures all retry the point.
                        if (reg.message == "Manually cancel")
                        {
                            Status = ProcessStatus.cancel;
                            Finish();
                            return reg;
                        }
                        CommonFunction.DoBusyWait(1000);
                    }
                    else
                    {
                        testPoint = MoveToNextTestPoint() as EgprsSisoTestPoint;
                        CommonFunction.DoBusyWait(1000);
                    }
                }
                // Reached when MoveToNextTestPoint returns null, meaning every point has a result.
                Status = ProcessStatus.complete;
                return Finish();
            }
            catch (ThreadAbortException)
            {
                // An abort from Cancel or EmergencyStop lands here and always finishes as cancel,
                // even after EmergencyStop set emergencyStop. The runtime re-raises the abort
                // after this block unless it is reset, so this return value is not delivered.
                LogHelper.Test(LogLevel.Info, "Manually cancel the test", LogDisplay.File);
                Status = ProcessStatus.cancel;
                Finish();
                return new ReturnInfo(true, 0);
            }
            catch (Exception ex)
            {
                // Any other exception is logged, reported as not continuable, and finishes the run
                // as error.
                LogHelper.Test(LogLevel.Error, ex.ToString(), LogDisplay.WEB);
                OnTestException(ex.Message, false, CodeList.GetFunctionErrorCode(ex));
                Status = ProcessStatus.error;
                Finish();
                return new ReturnInfo(false, CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }
        public ReturnInfo Finish()
        {
            LogHelper.Test(LogLevel.Info, "Start Finish", LogDisplay.WEB);
            // The positioner is restarted while device connections are still open, before
            // DisposeAll closes them. A restart failure is only logged.
            var reg = FactoryDevice.Factory.GetPositionController().Restart(-1);
            if (!reg.isOK)
            {
                LogHelper.Test(LogLevel.Warn, "Reset:" + reg.message, LogDisplay.WEB);
            }
            DisposeAll();
            // EndTest saves or deletes results depending on Status, so Status has to be set before
            // Finish is called.
            ReturnInfo endRet = EndTest(Status);
            if (!endRet.isOK)
            {
                LogHelper.Test(LogLevel.Error, "EndTest:" + endRet.message, LogDisplay.WEB);
            }
            // Key values are computed for each result file still on disk. After a cancel or error
            // EndTest has removed the folder, so nothing is processed.
            foreach (var testResult in dicTestResults.Values)
            {
                string resultPath = Path.Combine(Environment.CurrentDirectory, testResult.path, testResult.name);
                if (!File.Exists(resultPath))
                    continue;
                GtbDataEgprsSiso gtbData = new GtbDataEgprsSiso(resultPath, false);
                using (GtbService gtbService = new GtbService(resultPath))
                {
                    KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtbService, gtbData, out List<IResultModel> keyValues);
                }
            }
            // The end status is published only after the files are final.
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            LogHelper.Test(LogLevel.Info, "Complete Finish", LogDisplay.WEB);
            return endRet;
        }
        /// <summary>
        /// 结束测试，根据测试状态保存或删除测试结果
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private ReturnInfo EndTest(TestStatus status)
        {
            ReturnInfo endRet = new ReturnInfo(true);
            DateTime endTime = DateTime.Now;
            switch (status)
            {
                case ProcessStatus.complete:
                    int startStamp = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    int endStamp = TimeStampHelper.ConvertDateTimeInt(endTime);
                    // The duration is the difference of the two TimeStampHelper stamps; for
                    // example, 1000 and 1600 give 600.
                    int duration = endStamp - startStamp;
                    int fileType = isRelevance ? (int)GtbFileType.Relevance : (int)GtbFileType.Actvie;
                    // The metadata update runs before the record insert and before the result
                    // writers close any handle.
                    if (DBObj.ContainsKey(TrpValue))
                        DBObj[TrpValue]?.MetaUpdate(startStamp, endStamp, duration, fileType);
                    if (DBObj.ContainsKey(TisValue))
                        DBObj[TisValue]?.MetaUpdate(startStamp, endStamp, duration, fileType);
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                    {
                        // State 2 marks the record complete on insert; it was 1 while the test
                        // ran.
                        dicTestResults[TrpValue].state = 2;
                        AppService.TestResultsInsert(dicTestResults[TrpValue]);
                        // For a relevance test, the passive report is copied into the result's
                        // passive subfolder and linked to the record.
                        if (isRelevance)
                            AttachPassiveResult(Path.Combine(testBasePath, TrpValue.ToUpper(), "passive"), dicTestResults[TrpValue].id);
                    }
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                    {
                        dicTestResults[TisValue].state = 2;
                        AppService.TestResultsInsert(dicTestResults[TisValue]);
                        if (isRelevance)
                            AttachPassiveResult(Path.Combine(testBasePath, TisValue.ToUpper(), "passive"), dicTestResults[TisValue].id);
                    }
                    // Path loss is written while every handle is still open, because the result
                    // writers below close theirs. A path-loss failure is reported in the return
                    // value, but result writing continues.
                    if (!OnWritePathloss().isOK)
                        endRet = new ReturnInfo(false, 0, "Write pathloss error");
                    // "Load" merges the results with the passive report and "None" writes raw
                    // meter values. Any other pattern writes no result rows.
                    if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteLoadResultData(DBObj[TrpValue], trpRets, EnumModeType.trp);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteLoadResultData(DBObj[TisValue], tisRets, EnumModeType.tis);
                    }
                    else if (activeModel.publicPart.keyActivePoints.patternResult == "None")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteResultData(DBObj[TrpValue], trpRets);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteResultData(DBObj[TisValue], tisRets);
                    }
                    break;
                case ProcessStatus.cancel:
                case ProcessStatus.error:
                    // Cancel and error remove the records, links and files for each created file.
                    // The final directory check deletes testBasePath if anything is left.
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                        CancelTest(dicTestResults[TrpValue], DBObj[TrpValue]);
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                        CancelTest(dicTestResults[TisValue], DBObj[TisValue]);
                    if (Directory.Exists(testBasePath))
                        FileHelper.DeleteDirectory(testBasePath);
                    break;
            }
            LogHelper.ShutDownTestLog();
            return endRet;
        }
        public void CancelTest(t_test_results testResults, GtbService gtbService)
        {
            // resultFolder is the parent of the record's path, which is testBasePath for both TRP
            // and TIS, so cancelling one result removes both subfolders.
            string resultFolder = Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, testResults.path));
            AppService.TestResultsDelect(testResults.id);
            AppService.ResultLinksDelectWithResultID(testResults.id);
            // The log and the GTB handle are closed before the folder is deleted, because both
            // files live inside it.
            LogHelper.ShutDownTestLog();
            gtbService.Close();
            if (Directory.Exists(resultFolder))
                FileHelper.DeleteDirectory(resultFolder);
        }
        public ReturnInfo ConnectDUT(object para)
        {
            // Only the Anritsu template supports reconnecting; the CMW500 template gets error
            // 200000.
            switch (activeModel.id)
            {
                case "007004001":
                    LogHelper.Test(LogLevel.Debug, "Try to ConnectDUT", LogDisplay.WEB);
                    var reg = FactoryDevice.Factory.GetAnritsu8821cEgprsFunction().Reconnect();
                    if (reg.isOK)
                    {
                        LogHelper.Test(LogLevel.Debug, "ConnectDUT Success", LogDisplay.WEB);
                        return new ReturnInfo(true, 0);
                    }
                    LogHelper.Test(LogLevel.Debug, "ConnectDUT Failing:" + reg.message, LogDisplay.WEB);
                    reg.message = "ConnectDUT Failing:" + reg.message;
                    return reg;
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }
        public ReturnInfo DisconnectDUT()
        {
            // Same template restriction as ConnectDUT, but keyed by Template.GetTemplateID().
            switch (Template.GetTemplateID())
            {
                case "007004001":
                    FactoryDevice.Factory.GetAnritsu8821cEgprsFunction().Dispose();
                    return new ReturnInfo(true, 0);
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }
        /// <summary>
        /// 根据不同的测试仪表初始化仪表
        ///     --设置测试波段
        ///     --设置线损
        ///     --设置通信参数和连接功率
        /// </summary>
        /// <returns></returns>
        public ReturnInfo InitEgrsEnv()
        {
            var pub = activeModel.publicPart;
            // Configures the meter from the template's public part; an unknown template ID does
            // nothing and still returns success. A missing nullable value throws from .Value, and
            // int.Parse rejects a non-integer self-adapt step. Init catches such exceptions and
            // asks whether to retry.
            switch (activeModel.id)
            {
                case "007004001":
                    var anritsu = FactoryDevice.Factory.GetAnritsu8821cEgprsFunction();
                    var anritsuModel = activeModel as EgprsSisoAnritsu8821CDefalultModel;
                    // Anritsu order: switch to EGPRS and preset; set test parameters,
                    // authentication and band; set cable offsets, ports and coding scheme; then
                    // set the connection input level and cell power.
                    anritsu.SwitchTestSystem("EGPRS");
                    anritsu.PresetInstrumentGsm();
                    anritsu.InitParam(pub.inputLevelforConnect.value.Value, pub.cellPowerforConnect.Value, pub.inputLevelForTest.value.Value, pub.cellPowerForTest.Value,
                        pub.minimumframesforSearch.Value, pub.maximumframesforSearch.Value, pub.initalSearchPower.Value, pub.searchStepSize.Value, pub.searchPrecision.Value,
                        pub.berRiskThreshold.Value, pub.berThreshold.Value, pub.berTestTimeout.Value, int.Parse(pub.inputLevelSelfAdaptStep));
                    anritsu.SetAuth(pub.authentication);
                    anritsu.SetKey(pub.securityKey.value);
                    anritsu.SetBandEgprs(pub.band);
                    anritsu.SetOffsetGsm(pub.externalAttCTSIn.Value, pub.externalAttCTSOut.Value);
                    anritsu.SetCommParaEgprs(anritsuModel.publicPart.dlPort, anritsuModel.publicPart.ulPort, pub.codingScheme,
                        new List<object> { pub.multislotConfigDown.Value, pub.multisoltConfigUp.Value });
                    anritsu.SetInputLevel(pub.inputLevelforConnect.value.Value);
                    anritsu.SetCTSTxPower(pub.cellPowerforConnect.Value);
                    break;
                case "007002001":
                    var cmw500 = FactoryDevice.Factory.GetCmw500EgprsFunction();
                    var cmw500Model = activeModel as EgprsSisoCMW500DefalultModel;
                    // On the CMW500, signalling is switched off first and switched back on only
                    // after every parameter, offset and power has been set.
                    cmw500.TurnOffSignalGsm();
                    // The input-level value is nullable here. 0 is passed when it is absent, and
                    // the explicit ENP and uplink level are set only when a value exists.
                    cmw500.InitParam(pub.cellPowerforConnect.Value, pub.inputLevelforConnect.option, pub.inputLevelforConnect.value ?? 0,
                        pub.cellPowerForTest.Value, pub.inputLevelForTest.option, pub.inputLevelForTest.value ?? 0, int.Parse(pub.inputLevelSelfAdaptStep),
                        pub.berThreshold.Value, pub.berRiskThreshold.Value, pub.berTestTimeout.Value, pub.minimumframesforSearch.Value, pub.maximumframesforSearch.Value,
                        pub.initalSearchPower.Value, pub.searchStepSize.Value, pub.searchPrecision.Value, pub.powerMeasureTimeout.Value);
                    cmw500.InitParamGprs(pub.multislotConfigDown.Value, pub.multisoltConfigUp.Value, pub.codingScheme);
                    cmw500.SetPortGsm(cmw500Model.publicPart.rfInputRX, cmw500Model.publicPart.rfOutputTX);
                    cmw500.SetBandGsm(pub.band);
                    cmw500.SetBroadcastChannelGsm(pub.broadcastChannel.Value);
                    // txLevelforConnecting comes from the private part as text and must parse as a
                    // double.
                    cmw500.SetPMaxGsm(double.Parse(activeModel.privatePart.txLevelforConnecting));
                    cmw500.SetCommonParaEgprs();
                    cmw500.SetOffsetGsm(pub.externalAttCTSIn.Value, pub.externalAttCTSOut.Value);
                    cmw500.SetENPModeGsm(pub.inputLevelforConnect.option);
                    if (pub.inputLevelforConnect.value.HasValue)
                    {
                        cmw500.SetENPGsm(pub.inputLevelforConnect.value.Value);
                        cmw500.SetUplinkLevelGprs(pub.inputLevelforConnect.value.Value);
                    }
                    cmw500.SetCTSTxPowerGsm(pub.cellPowerforConnect.Value);
                    cmw500.SetMeasParaGprs();
                    cmw500.TurnOnSignalGsm();
                    break;
            }
            return new ReturnInfo(true, 0);
        }
        public ReturnInfo Init()
        {
            // Loops until meter setup succeeds, the operator cancels, or no handler answers. A
            // failed setup or an exception followed by a non-OK answer starts over from
            // InitEgrsEnv.
            while (true)
            {
                try
                {
                    LogHelper.Test(LogLevel.Info, "Start IniMeter", LogDisplay.WEB);
                    var reg = InitEgrsEnv();
                    if (!reg.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "IniLowerMachine:" + reg.message, LogDisplay.WEB);
                        var answer = TestException?.Invoke(new ExceptionArgs(TestID, reg.message, true, TestMode, reg.errorCode));
                        if (answer == null)
                        {
                            LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.WEB);
                            return new ReturnInfo(false, 0, "not exception procss");
                        }
                        if (answer.isOK)
                            return new ReturnInfo(false, 0, "manual cancel");
                        continue;
                    }
                    LogHelper.Test(LogLevel.Info, "Complete IniMeter", LogDisplay.WEB);
                    LogHelper.Test(LogLevel.Info, "Start ResetPosition", LogDisplay.WEB);
                    // Once the meter is ready, the positioner is restarted and the turntable
                    // reset. A turntable failure is reported as not continuable and ends the run.
                    FactoryDevice.Factory.GetPositionController().Restart(-1);
                    reg = FactoryDevice.Factory.GetTurntable().Reset();
                    if (!reg.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "Reset:" + reg.message, LogDisplay.WEB);
                        TestException?.Invoke(new ExceptionArgs(TestID, reg.message, false, TestMode, reg.errorCode));
                        return reg;
                    }
                }
                catch (Exception ex)
                {
                    var answer = TestException?.Invoke(new ExceptionArgs(TestID, ex.Message, true, TestMode, 200000));
                    if (answer == null)
                    {
                        LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.WEB);
                        return new ReturnInfo(false, 0, ex.Message);
                    }
                    if (answer.isOK)
                        return new ReturnInfo(false, 0, ex.Message);
                    continue;
                }
                // Resets the point index so Launch starts with the first point.
                TestPointPlace = 0;
                return new ReturnInfo(true, 0);
            }
        }
        public ReturnInfo IniLowerMachine()
        {
            LogHelper.Test(LogLevel.Info, "Start IniLowerMachine", LogDisplay.WEB);
            // The meter connection comes first, then the switch link is chosen. TestMode equal to
            // trp alone selects the TRP link; any other value, including one with both flags set,
            // selects the TIS link.
            var reg = ConnectAll();
            if (!reg.isOK)
            {
                LogHelper.Test(LogLevel.Error, "ConnectAll:" + reg.message, LogDisplay.WEB);
                TestException?.Invoke(new ExceptionArgs(TestID, reg.message, true, TestMode, reg.errorCode));
                return reg;
            }
            //链接环境链路
            if (TestMode == EnumModeType.trp)
                reg = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.CTS_TRP, 0);
            else
                reg = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.CTS_TIS, 0);
            if (!reg.isOK)
                return reg;
            LogHelper.Test(LogLevel.Info, "Complete ResetPosition", LogDisplay.WEB);
            return new ReturnInfo(true, 0);
        }
        private ReturnInfo PositioningMovement(EgprsSisoTestPoint testPoint)
        {
            // Polarisation is set before the turntable and antenna move.
            var reg = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            if (!reg.isOK)
                return reg;
            double phi;
            // Turntable direction 0 uses the target phi as it is; any other direction mirrors it,
            // so 90 becomes 270.
            var turntableInfo = CfgSetting.Setting.Equipment.controllers.FirstOrDefault(i => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID());
            if (int.Parse(turntableInfo.extension.direction) == 0)
                phi = testPoint.PhiTarget;
            else
                phi = 360 - testPoint.PhiTarget;
            return FactoryDevice.Factory.GetPositionController().PositioningMovement(phi, testPoint.ThetaTarget);
        }
        /// <summary>
        /// 读取一个测试点的仪表数据，计算结果并保存
        /// </summary>
        /// <param name="testPoint"></param>
        /// <returns></returns>
        private ReturnInfo DataOutput(EgprsSisoTestPoint testPoint)
        {
            // Takes measureCount readings, applies the cable attenuation, averages them and
            // converts the average to complex. It then computes the final result against the
            // passive data, publishes it and stores it.
            double real = 0, imag = 0, resultReal = 0, resultImag = 0;
            ReturnInfo reg = new ReturnInfo(false, 0);
            LogHelper.Test(LogLevel.Info, $"Start {testPoint.testType} test", LogDisplay.WEB);
            List<double> values = new List<double>(testPoint.measureCount);
            List<double> readings = new List<double>();
            // reading is passed by ref and is not reset between iterations, so a capture that does
            // not write it leaves the previous value in place.
            double reading = double.NaN;
            for (int n = 0; n < testPoint.measureCount; n++)
            {
                switch (activeModel.id)
                {
                    case "007004001":
                        var anritsu = FactoryDevice.Factory.GetAnritsu8821cEgprsFunction();
                        // Channel and measurement environment are set before every capture: tis
                        // uses the BER timeout and trp the power measurement timeout.
                        anritsu.SetChannelEgprs(testPoint.channel);
                        if (testPoint.testType == EnumModeType.tis)
                            anritsu.SetTISEnvEgprs(activeModel.publicPart.berTestTimeout.Value);
                        else if (testPoint.testType == EnumModeType.trp)
                            anritsu.SetTRPEnvEgprs(activeModel.publicPart.powerMeasureTimeout.Value);
                        else
                            return new ReturnInfo(false, 0, "test type error");
                        reg = anritsu.DataCaptureGsm<double>(testPoint.testType, ref reading);
                        break;
                    case "007002001":
                        var cmw500 = FactoryDevice.Factory.GetCmw500EgprsFunction();
                        cmw500.SetChannelGsm(testPoint.channel);
                        if (testPoint.testType == EnumModeType.tis)
                            cmw500.SetTISEnvGprs(activeModel.publicPart.berTestTimeout.Value);
                        else if (testPoint.testType == EnumModeType.trp)
                            cmw500.SetTRPEnvGprs(activeModel.publicPart.powerMeasureTimeout.Value);
                        else
                            return new ReturnInfo(false, 0, "test type error");
                        reg = cmw500.DataCaptureGprs<double>(testPoint.testType, ref reading);
                        break;
                }
                // readings keeps the raw values for meterReading, and values keeps the corrected
                // ones. The raw value is added before reg is checked, so a failed capture still
                // appears in readings.
                readings.Add(reading);
                // Correction: trp subtracts the CTS input attenuation and tis adds the output
                // attenuation. A trp reading of -20 with 5 becomes -25; a tis reading of -100 with
                // 5 becomes -95.
                if (testPoint.testType != EnumModeType.trp)
                    reading += activeModel.publicPart.externalAttCTSOut.Value;
                else
                    reading -= activeModel.publicPart.externalAttCTSIn.Value;
                // The first failed capture stops the loop.
                if (!reg.isOK)
                    break;
                if (!CommonFunction.IsNullOrWhiteSpace(reg.message))
                    LogHelper.Test(LogLevel.Error, $"MeterGetData({testPoint.testType}):{reg.message} {{freq:{testPoint.channel},thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}", LogDisplay.WEB);
                values.Add(reading);
            }
            // On failure, a non-null isOK answer returns "Manually cancel" and any other answer
            // returns "Continue". Launch tells the two apart by message.
            if (!reg.isOK)
            {
                ReturnInfo choose = TestErr(reg.errorCode, $"MeterGetData:{reg.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                if (choose != null && choose.isOK)
                    return new ReturnInfo(false, 0, "Manually cancel");
                return new ReturnInfo(false, 0, "Continue");
            }
            LogHelper.Test(LogLevel.Info, $"Complete reading {testPoint.testType} data", LogDisplay.WEB);
            // The corrected readings are averaged, for example -25 and -23 give -24, and the
            // average is turned into real and imag with phase 0.
            Utils.ChangeLogPhaseToComplex(ref real, ref imag, values.Average(), 0);
            // An invalid value returns a plain failure, which Launch retries.
            if (CommonFunction.IsInvalidMeasuredResult(real))
                return new ReturnInfo(false, 0);
            TestResultData testValue = new TestResultData();
            testValue.values = new List<double>();
            testValue.freq = testPoint.Freq;
            testValue.values.Add(real);
            testValue.values.Add(imag);
            testValue.phiAngle = testPoint.PhiTarget;
            testValue.thetaAngle = testPoint.ThetaTarget;
            testValue.polar = testPoint.PolarTarget;
            double passiveFreq = 0;
            switch (activeModel.id)
            {
                case "007004001":
                    // The template text is parsed again to find the passive frequency of the
                    // freqPoint whose rb exactly equals the point's frequency.
                    var anritsuModel = TemplateBase.CreatNewModel(templateContent) as EgprsSisoAnritsu8821CDefalultModel;
                    passiveFreq = anritsuModel.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq).passive.Value;
                    break;
                case "007002001":
                    var cmw500Model = TemplateBase.CreatNewModel(templateContent) as EgprsSisoCMW500DefalultModel;
                    passiveFreq = cmw500Model.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq).passive.Value;
                    break;
            }
            // CalcActiveResult combines the averaged value with the passive report at that
            // frequency. Its testResult is converted to complex again and replaces the values
            // published to listeners.
            ActiveResultModel activeResult = ActiveResultCalc.CalcActiveResult(new ActiveCalcParam()
            {
                activeId = activeModel.id,
                passivePath = activeModel.publicPart.keyActivePoints.passiveReport,
                testValue = testValue,
                type = testPoint.testType,
                passiveFreq = passiveFreq
            });
            activeResult.meterReading = readings.Average();
            // meterAtt records whichever attenuation was applied: CTS input for trp, CTS output
            // for tis.
            activeResult.meterAtt = testPoint.testType == EnumModeType.trp ? activeModel.publicPart.externalAttCTSIn.Value : activeModel.publicPart.externalAttCTSOut.Value;
            Utils.ChangeLogPhaseToComplex(ref resultReal, ref resultImag, activeResult.testResult, 0);
            if (CommonFunction.IsInvalidMeasuredResult(resultReal))
                return new ReturnInfo(false, 0);
            testValue.values.Clear();
            testValue.values.Add(resultReal);
            testValue.values.Add(resultImag);
            // The point is published before it is stored, so listeners see it even if
            // OnSaveRawData rejects its direction.
            OnRawData(testPoint, resultReal, resultImag);
            return OnSaveRawData(activeResult);
        }
        #endregion

        #region 测试线程控制

        public ReturnInfo StartTest()
        {
            try
            {
                // Only one worker runs at a time. The flag is set before Start and cleared in the
                // lambda's finally, so a new test can start once Launch returns.
                if (!isWorkerRun)
                {
                    testStartTime = DateTime.Now;
                    // Runs as a background thread, so it does not keep the process alive.
                    testWorker = new Thread(() => { try { Launch(); } finally { isWorkerRun = false; } });
                    testWorker.IsBackground = true;
                    isWorkerRun = true;
                    testWorker.Start();
                    // Status is set to runing after Start, and TestStatus then announces it.
                    Status = ProcessStatus.runing;
                    LogHelper.Test(LogLevel.Info, $"PrcessCtrl:StartTest", LogDisplay.WEB);
                    TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                    return new ReturnInfo(true, 0);
                }
                return new ReturnInfo(false, 0, "Test was start");

            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }

        }
        public ReturnInfo EmergencyStop()
        {
            // Status becomes emergencyStop before the abort, but Launch's abort handler later sets
            // it to cancel.
            if (testWorker == null)
                return new ReturnInfo(false, 0);
            //突然终止
            Status = ProcessStatus.emergencyStop;
            //测试线程
            while (testWorker.IsAlive)
            {
                // Abort is retried until the worker dies, with no attempt limit, unlike Cancel. If
                // Abort throws, a suspended worker is resumed and the loop waits 50 ms before
                // trying again.
                try
                {
                    testWorker.Abort();
                    break;
                }
                catch (ThreadAbortException)
                {
                    // 线程已成功中止
                    break; // 退出循环
                }
                catch (Exception)
                {
                    // In .NET Framework, Thread.Abort on a suspended thread throws
                    // ThreadStateException, so the worker is resumed before the next attempt.
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        LogHelper.Test(LogLevel.Info, $"PrcessCtrl:EmergencyStop", LogDisplay.WEB);
                        testWorker?.Resume();
                    }

                    // 线程尚未中止，等待一段时间后重新尝试
                    CommonFunction.DoBusyWait(50);
                }
            }
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            return new ReturnInfo(true, 0);
        }
        public ReturnInfo Resume()
        {
            try
            {
                if (testWorker == null)
                    return new ReturnInfo(false, 0);

                // Sets runing and resumes the suspended worker. If the thread is not suspended,
                // Resume throws and the message is returned, with Status already changed.
                Status = ProcessStatus.runing;
                testWorker.Resume();
                LogHelper.Test(LogLevel.Info, $"PrcessCtrl:Resume", LogDisplay.WEB);
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true, 0);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }
        public ReturnInfo Cancel()
        {
            if (testWorker == null)
                return new ReturnInfo(false, 0);
            // Allows up to 100 attempts. tryCount is decremented only while the thread is alive,
            // so it ends at -1 after all attempts fail and the method reports failure. A worker
            // that has already finished keeps 100 and reports success.
            int tryCount = 100;
            while (testWorker.IsAlive && tryCount-- > 0)
            {
                try
                {
                    testWorker.Abort();
                    break;
                }
                catch (ThreadAbortException)
                {
                    // 线程已成功中止
                    break; // 退出循环
                }
                catch (Exception)
                {
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        testWorker?.Resume();
                    }

                    // 线程尚未中止，等待一段时间后重新尝试
                    CommonFunction.DoBusyWait(50);
                }
            }
            // Status cancel is set here as well as in Launch's abort handler.
            if (tryCount >= 0)
            {
                LogHelper.Test(LogLevel.Info, $"PrcessCtrl:Cancel", LogDisplay.WEB);
                Status = ProcessStatus.cancel;
            }
            return new ReturnInfo(tryCount >= 0, 0);
        }
        public ReturnInfo Suspend()
        {
            try
            {
                if (testWorker == null)
                    return new ReturnInfo(false, 0);
                // Status pause is set before Thread.Suspend, which stops the worker wherever it
                // is.
                Status = ProcessStatus.pause;
                testWorker?.Suspend();
                LogHelper.Test(LogLevel.Info, $"PrcessCtrl:Suspend", LogDisplay.WEB);
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true, 0);

            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }
        public ReturnInfo Initialized()
        {
            // Creates new report IDs, records and GTB files, then starts the point index at 0.
            // TestCheck has to have run so activeModel and TestMode are set.
            var reg = InitFile();
            if (!reg.isOK)
                return reg;
            TestPointPlace = 0;
            return new ReturnInfo(true, 0);
        }
        /// <summary>
        /// Always fails; continuing an earlier test is not supported here.
        /// </summary>
        [System.Obsolete("Active testing is not currently supported")]
        public ReturnInfo InitiContinueTest(string reportID, string testID)
        {
            //激励测试不实现该接口，在外部控制组装该方法
            return new ReturnInfo(false, 0, "Active testing is not currently supported");
        }
        [System.Obsolete("discard")]
        public ReturnInfo InitiAnewTest(string testID)
        {
            // Checks that the stored result and its file exist and that the file holds template
            // metadata. It then starts fresh through Initialized with new IDs and files; the old
            // file is only read.
            var testResults = AppService.TestResultsSelect(testID);
            if (testResults == null)
                return new ReturnInfo(false, 400004, "trans0099");
            //判断存储地址是否存在
            string dataFullFolder = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            if (!File.Exists(dataFullFolder))
                return new ReturnInfo(false, 400004, "trans0099");
            using (GtbService gtbService = new GtbService(dataFullFolder))
            {
                var check = gtbService.MetaSelect().FirstOrDefault(i => i.name == "template");
                //判断解析是否为空
                if (check == null)
                    return new ReturnInfo(false, 400004, "trans0099");
                return Initialized();
            }
        }
        public ITestPoint MoveToNextTestPoint()
        {
            // Returns the current point and advances. With 3 points, successive calls return items
            // 0, 1 and 2, then null, and TestPointPlace stays at 3.
            if (TestSequences.Count > TestPointPlace)
                return TestSequences[TestPointPlace++];
            return null;
        }


        #endregion
    }
}
