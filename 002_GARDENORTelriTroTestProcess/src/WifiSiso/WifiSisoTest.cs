/*
 * Runs an active over-the-air Wi-Fi SISO test for either an access-point or a station template. It
 * turns the template into measurement points, creates TRP and/or TIS result files with database
 * records, and then, on a worker thread, sets polarization, moves the positioner, connects the
 * device under test and reads the meter at each point. TestCheck builds apModel or staModel
 * through CreateTemplate, which also fixes wifiOperationMode and TestMode; CreateSequences fills
 * TestSequences, CheckFile loads path losses, and Initialized creates report IDs and files before
 * StartTest runs Launch. Each measured point is raised through RawData and kept in trpRets or
 * tisRets. Every exit of Launch passes through Finish, whose EndTest either writes metadata, path
 * loss, results and passive links, or deletes rows and folders on cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using GARDENOR.TelriTro.Algorithm;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.FileOperation;
using GARDENOR.TelriTro.Algorithm.GtbManage;
using GARDENOR.TelriTro.Algorithm.KeyValue;
using GARDENOR.TelriTro.Algorithm.KeyValue.ResultModel;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Algorithm.Report.RoadDamage;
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
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using static GARDENOR.TelriTro.HAL.LAL.DeviceControl.FactoryDevice;
using GARDENOR.TelriTro.TestProcess.Common;
using TestStatusType = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.WifiSiso
{
    /// <summary>
    /// The two IDs here are the only template IDs that CreateTemplate and CreateSequences accept;
    /// the first selects access-point mode and the second selects station mode.
    /// </summary>
    [TID("013002001", "014002001")]
    public class WifiSisoTest : IDataAction, IDataBaseProcess, ITestCheck, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        #region Public member
        /// <summary>
        /// Used as the dictionary key for every TRP entry in DBObj, dicTestResults and
        /// dicGtbMetaModel, and, upper-cased, as a folder and file suffix: "trp" becomes "TRP",
        /// giving
        /// Result/&lt;function&gt;/&lt;id&gt;_&lt;time&gt;/TRP/&lt;id&gt;_&lt;time&gt;_TRP.gtb.
        /// </summary>
        public const string TrpValue = "trp";

        /// <summary>
        /// TIS counterpart of TrpValue, with the same key and naming role; "tis" becomes the TIS
        /// folder and the _TIS.gtb suffix.
        /// </summary>
        public const string TisValue = "tis";

        /// <summary>
        /// Set by each CreateFileInitGtb call, so when both modes are enabled it holds the TIS file
        /// path, because that file is created second.
        /// </summary>
        private string fullPath;

        /// <summary>
        /// Root folder of one run, set in InitTestProcess to Result/&lt;function
        /// name&gt;/&lt;template id&gt;_&lt;timestamp&gt; relative to the working directory;
        /// DeleteTestFile and a cancelled EndTest remove it recursively.
        /// </summary>
        private string testBasePath;

        /// <summary>
        /// Background thread created by StartTest; Suspend, Resume, Cancel and EmergencyStop all
        /// act on it and return a failed ReturnInfo while it is still null.
        /// </summary>
        private Thread testWorker;

        /// <summary>
        /// Assigned in InitTestProcess for file names and metadata, then assigned again in
        /// StartTest, so the duration EndTest writes is measured from the moment the worker
        /// started.
        /// </summary>
        public DateTime testStartTime { get; private set; }
        /// <summary>
        /// 扫描测试记录保存路径
        /// </summary>
        public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// 执行测试的实例
        /// </summary>
        private readonly Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();
        /// <summary>
        /// 模板ID
        /// </summary>
        public string TestID { get; private set; } = string.Empty;
        /// <summary>
        /// 模板类型（接收，发射，TRP，TIS）
        /// </summary>
        public EnumModeType TestMode { get; private set; }
        /// <summary>
        /// 测试状态
        /// </summary>
        public TestStatus Status { get; private set; }

        [Obsolete("有源测试不使用该属性")]
        public List<double> ThetaList { get; private set; }

        [Obsolete("有源测试不使用该属性")]
        public List<double> PhiList { get; private set; }

        /// <summary>
        /// Starts at -1 and becomes 0 in Initialized or Init; MoveToNextTestPoint returns the item
        /// at this index and then increments it.
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;

        /// <summary>
        /// Filled by CreateSequences and consumed in order by Launch; the points appear grouped by
        /// direction, and within a group in freq-point then condition order.
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();

        public List<string> meterNames = new List<string>();

        /// <summary>
        /// Set only when patternResult is "Load" and the passive report file exists; EndTest then
        /// copies that report next to each result and records a link row.
        /// </summary>
        public bool isRelevance = false;

        /// <summary>
        /// Raw template text; CreateTemplate parses it and InitTestProcess stores it verbatim in
        /// each file's Template metadata.
        /// </summary>
        private string templateContent = string.Empty;

        /// <summary>
        /// Built by CreateTemplate only for the access-point template ID; it stays null in station
        /// mode.
        /// </summary>
        private WifiApRSCMW500DefalultModel apModel = null;

        /// <summary>
        /// Built by CreateTemplate only for the station template ID; it stays null in access-point
        /// mode.
        /// </summary>
        private WifiStaRSCMW500DefalultModel staModel = null;

        /// <summary>
        /// Keeps StartTest from creating a second worker; the worker's finally block clears it when
        /// Launch returns or is aborted.
        /// </summary>
        private bool isWorkerRun = false;

        /// <summary>
        /// Fresh 32-hex-digit GUID from InitFile, used as the TRP result row ID and as the report
        /// ID in RawData events for TRP points.
        /// </summary>
        private string trpRepotID = "";

        /// <summary>
        /// TIS counterpart of trpRepotID, produced by the same InitFile call.
        /// </summary>
        private string tisReportID = "";

        /// <summary>
        /// Path-loss table from CheckFile; OnWritePathloss writes it into every open result file
        /// after a completed run.
        /// </summary>
        List<PathLoss> pathLosse = null;

        /// <summary>
        /// Result-table rows kept in memory from InitTestProcess; they reach the database only when
        /// EndTest sees a completed run.
        /// </summary>
        Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();

        /// <summary>
        /// Metadata per mode; EndTest reads each FileType back when it updates the file's start,
        /// end and duration.
        /// </summary>
        Dictionary<string, GtbWifiSisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbWifiSisoMetaModel>();

        /// <summary>
        /// Every active result whose direction is "TX", appended by OnSaveRawData in measurement
        /// order and matched by rbFreq when results are written.
        /// </summary>
        List<ActiveResultModel> trpRets = new List<ActiveResultModel>();

        /// <summary>
        /// Every active result whose direction is "RX", filled and consumed the same way as
        /// trpRets.
        /// </summary>
        List<ActiveResultModel> tisRets = new List<ActiveResultModel>();
        /// <summary>
        /// ActivePoints
        /// </summary>
        private KeyActivePoints KeyActivePoints
        {
            // Reads the key points from whichever model wifiOperationMode selects, so it needs
            // CreateTemplate to have built that model first; before that the chosen model is null.
            get
            {
                if (wifiOperationMode == WifiOperationMode.AccessPoint)
                {
                    return apModel.publicPart.keyActivePoints;
                }
                else
                {
                    return staModel.publicPart.keyActivePoints;
                }
            }
        }

        /// <summary>
        /// Exposes the active model as ITemplate; CheckConnect and CheckFile use it to get the
        /// template ID, and it is null until CreateTemplate has run.
        /// </summary>
        public ITemplate Template
        {
            get
            {
                if (wifiOperationMode == WifiOperationMode.AccessPoint)
                {
                    return apModel;
                }
                else
                {
                    return staModel;
                }
            }
        }

        /// <summary>
        /// Only stores the ID and the raw content; nothing is parsed until CreateTemplate runs,
        /// usually through TestCheck.
        /// </summary>
        public WifiSisoTest(string testID, string content)
        {
            TestID = testID;
            templateContent = content;
        }


        #region TaskManagement
        /// <summary>
        /// Raised once per successfully measured point with a single complex value at that point's
        /// frequency, angles and polarization.
        /// </summary>
        public event Action<RawDataArgs> RawData;
        /// <summary>
        /// The subscriber's reply steers the run: in Init and DataOutput a null reply or isOK false
        /// leads to a retry or to stopping as coded at each site, and isOK true means cancel.
        /// </summary>
        public event Func<ExceptionArgs, ReturnInfo> TestException;
        /// <summary>
        /// Raised when the test starts, is suspended, resumed or emergency-stopped, and once more
        /// at the end of Finish with the final status.
        /// </summary>
        public event Action<EndArgs> TestStatus;

        /// <summary>
        /// 通知异常信息
        /// </summary>
        public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
        {
            // Logs locally and notifies subscribers with the caller's continue flag; this overload
            // throws away whatever the subscriber returns.
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.Local);
            TestException?.Invoke(new ExceptionArgs(this.TestID, Inf, ifCont, this.TestMode, ErrorCode));
        }

        /// <summary>
        /// A two-argument call binds to this overload rather than the one with the optional flag,
        /// because C# prefers a candidate that needs no default argument. It returns the
        /// subscriber's reply, or null when nobody is subscribed, and callers treat isOK true as a
        /// request to cancel.
        /// </summary>
        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.Local);
            return TestException?.Invoke(new ExceptionArgs(this.TestID, Inf, true, this.TestMode, ErrorCode));
        }

        /// <summary>
        /// Same notification as TestErr but without logging; Launch's general catch logs the
        /// exception itself before calling this.
        /// </summary>
        private void OnTestException(string msg, bool isContinue, int errorcode)
        {
            TestException?.Invoke(new ExceptionArgs(this.TestID, msg, isContinue, this.TestMode, errorcode));
        }

        /// <summary>
        /// Wraps one measured point as a one-element list with values [real, imag], so subscribers
        /// see the same shape for TRP and TIS.
        /// </summary>
        private void OnRawData(WifiSisoTestPoint testPoint, double real, double imag)
        {
            List<TestResultData> results = new List<TestResultData>();
            TestResultData result = new TestResultData();
            result.values = new List<double>();
            result.freq = testPoint.Freq;
            result.phiAngle = testPoint.PhiTarget;
            result.thetaAngle = testPoint.ThetaTarget;
            result.polar = testPoint.PolarTarget;
            result.values.Add(real);
            result.values.Add(imag);
            results.Add(result);
            // The elapsed time is always zero, and the report ID follows the point type: TRP
            // points carry trpRepotID, all others tisReportID.
            RawData?.Invoke(new RawDataArgs(results, new TimeSpan(0), testPoint.testType, TestID, testPoint.testType == EnumModeType.Trp ? trpRepotID : tisReportID));
        }

        /// <summary>
        /// Routes a computed result by its direction string; any other value yields a failed
        /// ReturnInfo, which makes Launch wait and measure the same point again.
        /// </summary>
        private ReturnInfo OnSaveRawData(ActiveResultModel data)
        {
            switch (data.direction)
            {
                case "TX":
                    trpRets.Add(data);
                    return new ReturnInfo(true);
                case "RX":
                    tisRets.Add(data);
                    return new ReturnInfo(true);
                default:
                    return new ReturnInfo(false, 0, "test type error");
            }
        }
        #endregion

        #endregion

        #region Private Member
        #region Member variable


        public void DeleteTestFile()
        {
            // Closes the test log and every open result file before deleting, so the folder
            // contents are no longer held open by this object.
            LogHelper.ShutDownTestLog();
            // 用字典给对象赋值，有些map试验的时候没有获取数据，service对象没有生成，在关闭的时候会报空指针，所以先要做一个null检查
            foreach (GtbService gtbService in DBObj.Values)
            {
                gtbService?.Close();
            }
            // Busy-waits 2.5 s between closing the files and deleting the run folder.
            CommonFunction.DoBusyWait(2500);
            if (Directory.Exists(testBasePath))
            {
                Directory.Delete(testBasePath, true);
            }
        }


        /// <summary>
        /// 加载测试
        /// </summary>
        /// <param name="gtbService">测试GTB操作对象</param>
        /// <param name="testResults">测试结果</param>
        /// <param name="type">上行还是下行</param>
        private void WirteLoadResultData(GtbService gtbService,List<ActiveResultModel> testResults, EnumModeType type)
        {
            // Builds "Load" results: it opens the passive report named in the template and, for
            // each enabled freq point matching the mode (Tx for TRP, Rx for TIS), combines the
            // passive pattern with the measured power through the private WirteResultData.
            GtbService gtbPassiveService = new GtbService(KeyActivePoints.passiveReport);
            int passiveFreq = 0;
            string passiveTemplate = null;
            // Scans the passive file's metadata rows; freq_scale becomes the integer frequency
            // multiplier and template the YAML text. If freq_scale is absent the scale stays 0,
            // and a non-integer value makes int.Parse throw.
            gtbPassiveService.MetaSelect().ForEach(i => { if (i.name == "freq_scale") passiveFreq = int.Parse(i.value); if (i.name == "template") passiveTemplate = i.value; });
            // The passive template is deserialized by YamlHelper into TemplateParam.
            TemplateParam templateParam = YamlHelper.DeserializerParam<TemplateParam>(passiveTemplate);
            List<double> sysFreqlist = FreqChgHelper.FreqChg(templateParam.modeFreq.frequency);
            List<double> channelNoList = new List<double>();
            switch (type)
            {
                // TRP only uses freq points whose direction is exactly "Tx"; each call passes that
                // point's passive frequency and its rb frequency.
                case EnumModeType.Trp:
                    for (int index = 0; index < KeyActivePoints.freqPoints.Count; index++)
                    {
                        FreqPoint freqPoint = KeyActivePoints.freqPoints[index];
                        if (!freqPoint.isEnabled)
                            continue;
                        if (freqPoint.direction == "Tx")
                        {
                            WirteResultData(gtbService,gtbPassiveService, freqPoint.passive.Value, passiveFreq, freqPoint.rb.Value, testResults, true);
                        }
                    }
                    break;
                // TIS mirrors the TRP loop but takes the points whose direction is exactly "Rx"
                // and asks for the subtraction form.
                case EnumModeType.Tis:
                    for (int index = 0; index < KeyActivePoints.freqPoints.Count; index++)
                    {
                        FreqPoint freqPoint = KeyActivePoints.freqPoints[index];
                        if (!freqPoint.isEnabled)
                            continue;
                        if (freqPoint.direction == "Rx")
                        {
                            WirteResultData(gtbService,gtbPassiveService, freqPoint.passive.Value, passiveFreq, freqPoint.rb.Value, testResults, false);
                        }
                    }
                    break;
            }
            // Closes the result-file service passed in, which is the DBObj entry, so the caller
            // must not use that service again afterwards.
            gtbService?.Close();
            gtbPassiveService?.Close();
        }

        /// <summary>
        /// 保存要加载的数据
        /// </summary>
        private void WirteResultData(GtbService gtbTestService,GtbService gtbPassiveService, double passiveFreq, int passiveFreqScale, double rbFreq, List<ActiveResultModel> testResults, bool isTrp)
        {
            // For one rb frequency: reads the passive amplitudes at the matching passive
            // frequency, adds them to the measured TRP power or subtracts them from the TIS power,
            // writes the resulting grid, and appends the raw active rows for that frequency.
            try
            {
                // Picks the passive report from staModel when apModel is null, otherwise from
                // apModel; because CreateTemplate builds only one of them, this matches
                // wifiOperationMode.
                GtbDataModel gdm = GtbDataFactory.CreateInstance(apModel == null ? staModel.publicPart.keyActivePoints.passiveReport : apModel.publicPart.keyActivePoints.passiveReport, false);
                Dictionary<string, int> extend = new Dictionary<string, int>();
                // The passive file keys rows by an integer frequency; for example, 2412.0 with a
                // scale of 1000 gives Math.Round(2412000.0) = 2412000.
                extend.Add("freq", (int)Math.Round(passiveFreq * passiveFreqScale));
                List<string> columns = new List<string> { "real", "imaginary" };
                // Fetches only the real and imaginary columns of the rows stored at that one
                // passive frequency.
                gdm.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(extend, columns);
                GridTestData gtd;
                // CalcTestValue turns the raw rows into resultSetAmplitude, keyed by (frequency,
                // polarization, theta, phi) as the loop below reads it.
                CalcTest.CalcTestValue(gdm, out gtd);
                double rbFreqValue = 0d;
                // Takes the first stored result whose rbFreq matches under
                // CommonFunction.Contrast; when nothing matches, Find returns null and reading
                // powerRev throws, which the catch below reports as the generic write error.
                if (isTrp)
                    rbFreqValue = trpRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                else
                    rbFreqValue = tisRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                // The key replaces the passive frequency with rbFreq, so the written grid is filed
                // under the active channel frequency while keeping the passive polarization and
                // angles.
                Dictionary<Tuple<double, Polar, double, double>, IQResult> resultSet = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
                foreach (KeyValuePair<Tuple<double, Polar, double, double>, double> kp in gtd.resultSetAmplitude)
                {
                    if (isTrp)
                    {
                        // TRP adds the pattern to the measured power: powerRev 10 and a pattern
                        // value of -3 give 7.
                        double amp = rbFreqValue + kp.Value;
                        resultSet.Add(new Tuple<double, Polar, double, double>(rbFreq, kp.Key.Item2, kp.Key.Item3, kp.Key.Item4), new IQResult { real = amp});

                    }
                    else
                    {
                        // TIS subtracts instead: powerRev 10 and a pattern value of -3 give 13.
                        double amp = rbFreqValue - kp.Value;
                        resultSet.Add(new Tuple<double, Polar, double, double>(rbFreq, kp.Key.Item2, kp.Key.Item3, kp.Key.Item4), new IQResult { real = amp });

                    }
                }
                var results = new List<Result>();
                List<string> headers = new List<string>();
                headers.Add("real");
                headers.Add("imaginary");
                foreach (var kp in resultSet)
                {
                    // Vertical-polarization entries are skipped, so only the other polarizations
                    // reach the file.
                    if (kp.Key.Item2 == Polar.Ver)
                    {
                        continue;
                    }
                    else
                    {
                        Result r = new Result();
                        r.columnValue = new List<double>();
                        r.freq = rbFreq;
                        r.polar = kp.Key.Item2;
                        r.theta = kp.Key.Item3;
                        r.phi = kp.Key.Item4;
                        r.columnValue.Add(kp.Value.real);
                        r.columnValue.Add(kp.Value.imaginary);
                        results.Add(r);
                    }
                }
                // Uses the scale already stored in the result file, whereas the public
                // WirteResultData uses the global scales.
                var ss = gtbTestService.SelectScale();
                gtbTestService.ResultsInsert(results, headers, ss);
                // Also stores every active result row for this rbFreq, not only the first one used
                // for powerRev.
                if (isTrp)
                    gtbTestService.ResultActiveInsert(trpRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
                else
                    gtbTestService.ResultActiveInsert(tisRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
            }
            catch (Exception e)
            {
                // The full exception goes to the external log, while the caller only gets the
                // generic message.
                LogHelper.Test(LogLevel.Error, string.Format("Write result file error.{0}", e), LogDisplay.External);
                throw new Exception("Write result file error.");
            }
        }

        /// <summary>
        /// Replaces the path-loss table in every open result file with pathLosse. It stops at the
        /// first null entry or failed insert, which leaves any remaining files unchanged.
        /// </summary>
        private ReturnInfo OnWritePathloss()
        {
            foreach (var gtbService in DBObj.Values)
            {
                if (gtbService is null) return new ReturnInfo(false);
                gtbService.PathLossDelete();
                if(!gtbService.PathLossInsert(pathLosse))
                {
                    return new ReturnInfo(false);
                }
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 保存数据（有源测试在获取数据后直接保存数据，不是在从pl读取到数据后再保存数据）
        /// </summary>
        public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
        {
            // Used for the "None" pattern: each active result becomes one row at its own rbFreq
            // and angles, with the meter raw value as real and 0 as imaginary.
            var results = new List<Result>();
            List<string> headers = new List<string>();
            headers.Add("real");
            headers.Add("imaginary");
            for (int i = 0; i < testResults.Count; i++)
            {
                Result r = new Result();
                r.columnValue = new List<double>();
                r.freq = testResults[i].rbFreq;
                r.phi = testResults[i].phiAngle;
                r.theta = testResults[i].thetaAngle;
                r.polar = testResults[i].polar;
                r.columnValue.Add(testResults[i].meterRawData);
                r.columnValue.Add(0);
                results.Add(r);
            }
            // Scales come from GlobalConfig, the same values InitTestProcess wrote into the file
            // metadata.
            var sss = new ResultScale { result = GlobalConfig.ResultScale, theta = GlobalConfig.ThetaScale, phi = GlobalConfig.PhiScale, freq = GlobalConfig.FreqScale };
            gtbService.ResultsInsert(results, headers, sss);
            // Closes the service afterwards, so EndTest calls this at most once per file.
            gtbService?.Close();
        }

        public ReturnInfo InitTestProcess()
        {
            // Reads the template ID and test type from the model for the current mode, then
            // creates one result file and in-memory record for each enabled mode; it must run
            // after CreateTemplate and after InitFile has produced the report IDs.
            string id;
            string testType;
            if (wifiOperationMode == WifiOperationMode.AccessPoint)
            {
                if (apModel == null) return new ReturnInfo(false, 0, "Template not initialization");
                id = apModel.id;
                testType = apModel.publicPart.testType;
            }
            else
            {
                if (staModel == null) return new ReturnInfo(false, 0, "Template not initialization");
                id = staModel.id;
                testType = staModel.publicPart.testType;
            }
            // Looks up the task by TestID to reach the function/meter link, which supplies both
            // the instrument name and the function used in the folder path.
            t_task_items ct = AppService.QueryTaskItembyId(TestID);
            testStartTime = DateTime.Now;
            // Fourteen-digit yyyyMMddHHmmss stamp shared by the folder name and both file names,
            // so TRP and TIS files of one run sort together.
            string timeFormat = testStartTime.ToString("yyyyMMddHHmmss");
            var funcMeterConfig = AppService.QueryFuncMeterLink(ct.func_meter_id);
            var meter = AppService.QueryMeter(funcMeterConfig.meter_id);
            var function = AppService.QueryFunction(funcMeterConfig.function_id);
            // Relative to the working directory; CreateFileInitGtb and AttachPassiveResult later
            // prepend Environment.CurrentDirectory.
            testBasePath = Path.Combine("Result", function.name, $"{id}_{timeFormat}");
            // A factory rather than one object, so TRP and TIS each receive their own metadata
            // instance. StartTime and EndTime both hold the start stamp, and Duration is "0",
            // until EndTest's MetaUpdate runs.
            Func<GtbWifiSisoMetaModel> createMetaModel = () => new GtbWifiSisoMetaModel
            {
                Instrument = meter.name,
                FunctionId = function.id,
                FunctionName = function.name,
                StartTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString(),
                EndTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString(),
                Duration = "0",
                Description = "",
                ResultScale = GlobalConfig.ResultScale,
                ThetaScale = GlobalConfig.ThetaScale,
                PhiScale = GlobalConfig.PhiScale,
                FreqScale = GlobalConfig.FreqScale,
                Template = templateContent,
                TemplateId = id,
                TemplateTestType = testType,
                ModelName = GlobalConfig.DutModelName,
                ProjectName = GlobalConfig.DutProjectName,
                OperationMode = wifiOperationMode.ToString(),
                KeyValue = ""
            };
            var testMetaModel = createMetaModel();
            // When CommonFunction.JudgmentDataBit reports bit 2 of TestMode, a TRP file is
            // created; bit 3 below does the same for TIS.
            if (CommonFunction.JudgmentDataBit((int)TestMode, 2))
            {
                // With a loaded pattern, the passive file's template metadata is copied into
                // ActiveRelevanceTemplate; Find returning null here would throw on .value.
                if (KeyActivePoints.patternResult == "Load")
                {
                    using (GtbService gtbService = new GtbService(KeyActivePoints.passiveReport))
                    {
                        //找到加载他的被动模板名称
                        testMetaModel.ActiveRelevanceTemplate = gtbService.MetaSelect().Find(p => p.name == "template").value;
                        testMetaModel.FileType = GtbFileType.TRP_LOADED;
                    }
                }
                else
                {
                    testMetaModel.FileType = GtbFileType.TRP_COMP;
                }
                // Station files add the value SetDataBit returns for bit 2 on zero to FileType,
                // which gives station runs a different file type from access-point runs.
                if (wifiOperationMode == WifiOperationMode.Station)
                {
                    testMetaModel.FileType = testMetaModel.FileType + CommonFunction.SetDataBit(0, true, 2);
                }

                // State 1 marks an unfinished run; the record stays in memory until EndTest sets
                // state 2 and inserts it.
                var testResultId = trpRepotID;
                var testResult = new t_test_results
                {
                    id = testResultId,
                    name = $"{id}_{timeFormat}_{TrpValue.ToUpper()}.gtb",
                    func_meter_id = ct.func_meter_id,
                    path = Path.Combine(testBasePath, TrpValue.ToUpper()),
                    state = 1,
                    create_time = testStartTime
                };
                dicTestResults[TrpValue] = testResult;
                testMetaModel.ActiveTestTarget = TrpValue.ToUpper();
                dicGtbMetaModel[TrpValue] = testMetaModel;
                CreateFileInitGtb("TRP", dicTestResults[TrpValue], dicGtbMetaModel[TrpValue]);
            }
            if (CommonFunction.JudgmentDataBit((int)TestMode, 3))
            {
                // A new metadata instance is built here so the TIS file does not share FileType or
                // ActiveTestTarget with the TRP one.
                testMetaModel = createMetaModel();
                if (KeyActivePoints.patternResult == "Load")
                {
                    using (GtbService gtbService = new GtbService(KeyActivePoints.passiveReport))
                    {
                        //找到加载他的被动模板名称
                        testMetaModel.ActiveRelevanceTemplate = gtbService.MetaSelect().Find(p => p.name == "template").value;
                        testMetaModel.FileType = GtbFileType.TIS_LOADED;
                    }
                }
                else
                {
                    testMetaModel.FileType = GtbFileType.TIS_COMP;
                }
                if(wifiOperationMode == WifiOperationMode.Station)
                {
                    testMetaModel.FileType = testMetaModel.FileType + CommonFunction.SetDataBit(0, true, 2);
                }

                var testResultId = tisReportID;
                var testResult = new t_test_results
                {
                    id = testResultId,
                    name = $"{id}_{timeFormat}_{TisValue.ToUpper()}.gtb",
                    func_meter_id = ct.func_meter_id,
                    path = Path.Combine(testBasePath, TisValue.ToUpper()),
                    state = 1,
                    create_time = testStartTime
                };
                dicTestResults[TisValue] = testResult;
                testMetaModel.ActiveTestTarget = TisValue.ToUpper();
                dicGtbMetaModel[TisValue] = testMetaModel;
                CreateFileInitGtb("TIS", dicTestResults[TisValue], dicGtbMetaModel[TisValue]);
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 创建gtb文件
        /// </summary>
        public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
        {
            // The absolute path is the working directory joined with the record's relative path
            // and file name; the folder is created when missing.
            fullPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            string dic = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(dic)) Directory.CreateDirectory(dic);
            // Creates the test log under the run folder; this happens once for each file created.
            LogHelper.CreateTestLog(testBasePath);
            InitGtbFile(fullPath, gtbDataModel);
            // Any suffix other than "TRP" is stored under the TIS key.
            if (gtbSuffix == "TRP")
                DBObj[TrpValue] = new GtbService(fullPath);
            else
                DBObj[TisValue] = new GtbService(fullPath);
        }

        /// <summary>
        /// 加挂被动结果文件
        /// </summary>
        public void AttachPassiveResult(string relevaPath, string testResultsId)
        {
            // Copies the passive report into <run>/<TRP|TIS>/passive under the working directory
            // and records a link row from the active result to that copy.
            string passiveReportFilePath = KeyActivePoints.passiveReport;
            string fileLocalPath = Path.Combine(relevaPath, Path.GetFileName(passiveReportFilePath));
            //加挂的路径
            string transPath = Path.Combine(Environment.CurrentDirectory, fileLocalPath);
            //创建被动文件夹
            Directory.CreateDirectory(Path.GetDirectoryName(transPath));
            //复制文件到指定目录
            FileHelper.CopyFile(passiveReportFilePath, transPath);
            // The link's time is the creation time of the result row with the same file name when
            // one exists and parses; otherwise it falls back to testStartTime.
            if (!DateTime.TryParse(AppService.ResultTestsSelect().Find(o => o.name == Path.GetFileName(transPath))?.createTime, out DateTime fileTime))
            {
                fileTime = testStartTime;
            }
            // The link path is the relative folder, without the working-directory prefix, matching
            // how result paths are stored.
            t_result_links result_Links = new t_result_links()
            {
                id = Guid.NewGuid().ToString("N"),
                name = Path.GetFileName(transPath),
                result_id = testResultsId,
                type = 11,
                path = Path.GetDirectoryName(fileLocalPath),
                create_time = fileTime
            };
            //插入数据库表
            AppService.ResultLinksInsert(result_Links);
        }

        public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
        {
            // Every result file starts as a copy of Component/test.gtb; if the copy fails, nothing
            // is opened and false is returned.
            if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath)) return false;
            using (var gtbService = new GtbService(gtbPath))
            {
                // All template metadata rows are removed before the run's metadata is inserted, so
                // only this run's values remain.
                gtbService.MetaDeleteAll();
                gtbService.MetaInsert(gtbMetaModel.GetMeta());
            }
            return true;
        }

        public ReturnInfo InitFile()
        {
            try
            {
                // New IDs on every call; "N" format gives 32 hex digits without hyphens.
                // Exceptions from file or database setup come back as a failed ReturnInfo carrying
                // the message.
                trpRepotID = Guid.NewGuid().ToString("N");
                tisReportID = Guid.NewGuid().ToString("N");
                return InitTestProcess();
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        public ReturnInfo Initialized()
        {
            ReturnInfo ret = InitFile();
            if (!ret.isOK)
            {
                return ret;
            }
            // Rewinds the cursor so that the first MoveToNextTestPoint returns the first sequence
            // item.
            TestPointPlace = 0;
            return new ReturnInfo(true);
        }

        public ITestPoint MoveToNextTestPoint()
        {
            // With three points the cursor goes 0, 1, 2 and returns each item; at 3 the check
            // fails and null ends Launch's loop.
            if (TestSequences.Count > TestPointPlace)
            {
                return TestSequences[TestPointPlace++];
            }
            return null;
        }

        public ReturnInfo CreateSequences()
        {
            // Turns each enabled freq point's conditions into test points. It needs CreateTemplate
            // to have built the model, and any parse or index failure is returned as a message
            // rather than thrown.
            string id;
            string testType;
            string outputTX;
            string inputRX;
            ChannelValue[] channelSetup = null;
            if (wifiOperationMode == WifiOperationMode.AccessPoint)
            {
                if (apModel == null) return new ReturnInfo(false, 0, "Template not initialization");
                id = apModel.id;
                testType = apModel.publicPart.testType;
                outputTX = apModel.publicPart.rfOutputTX;
                inputRX = apModel.publicPart.rfInputRX;
                channelSetup = apModel.publicPart.channelSetup;
            }
            else
            {
                if (staModel == null) return new ReturnInfo(false, 0, "Template not initialization");
                id = staModel.id;
                testType = staModel.publicPart.testType;
                outputTX = staModel.publicPart.rfOutputTX;
                inputRX = staModel.publicPart.rfInputRX;
                channelSetup = staModel.publicPart.channelSetup;
            }
            try
            {
                // The mode is rebuilt from testType by OR-ing each '&'-separated part, for example
                // "TRP&TIS" becomes trp | tis; the result matches what CreateTemplate set.
                EnumModeType mode = 0;
                switch (id)
                {
                    case "013002001":
                    case "014002001":
                        foreach (string type in testType.Split('&'))
                        {
                            mode |= Utils.CastEnumStrToLower<EnumModeType>(type.ToLower());
                        }
                        break;
                    default:
                        LogHelper.DebugSys("Template Error", LogDisplay.Local);
                        return new ReturnInfo(false, 0, "template error in active createsequences");
                }
                TestMode = mode;
                // A loaded pattern needs its passive report on disk; otherwise the sequence is
                // refused before any point is built.
                if (KeyActivePoints.patternResult == "Load")
                {
                    if (!File.Exists(KeyActivePoints.passiveReport))
                    {
                        return new ReturnInfo(false, 400004, "trans0099");
                    }
                    isRelevance = true;
                }
                if (KeyActivePoints == null)
                {
                    return new ReturnInfo(false, 300000);
                }
                // TX and RX points count channels separately: with enabled points Tx, Rx, Tx, the
                // Tx group uses channelSetup[0] and [1] and the Rx group uses channelSetup[0].
                int txIndex = -1;
                int rxIndex = -1;
                int channelIndex = 0;
                // GroupBy keeps the order in which each direction first appears, so all points of
                // the first direction come before any of the second.
                var directionGroups = KeyActivePoints.freqPoints.GroupBy(p => p.direction);
                foreach (var directionGroup in directionGroups)
                {
                    foreach (FreqPoint freqPoint in directionGroup)
                    {
                        if (!freqPoint.isEnabled)
                            continue;
                        // Only enabled points advance a counter, so disabled points use no
                        // channelSetup entry; more enabled points of one direction than entries
                        // makes the indexer throw.
                        if (freqPoint.direction == "Tx")
                            channelIndex = ++txIndex;
                        else
                            channelIndex = ++rxIndex;
                        // Both channel numbers come from the same entry and are parsed as
                        // integers; a non-numeric value ends the method through the catch.
                        string txChannel = channelSetup[channelIndex].txChNum;
                        string rxChannel = channelSetup[channelIndex].rxChNum;
                        foreach (PassivePointCondition condition in freqPoint.conditions)
                        {
                            WifiSisoTestPoint testPoint = new WifiSisoTestPoint();
                            testPoint.ulChannel = int.Parse(txChannel);
                            testPoint.dlChannel = int.Parse(rxChannel);
                            testPoint.Freq = freqPoint.rb.Value;
                            // In a combined run, RX points swap the two port names; the comparison
                            // is exact and case-sensitive, unlike the lowercased mode parsing
                            // above.
                            if (testType == "TRP&TIS" && freqPoint.direction == "Rx")
                            {
                                testPoint.inputRX = outputTX;
                                testPoint.outputTX = inputRX;
                            }
                            else
                            {
                                testPoint.inputRX = inputRX;
                                testPoint.outputTX = outputTX;
                            }
                            // A measureCount of zero or less becomes 1, so DataOutput always reads
                            // at least once.
                            testPoint.measureCount = KeyActivePoints.measureCount > 0 ? KeyActivePoints.measureCount : 1;
                            testPoint.PhiTarget = condition.turntableAngle.Value;
                            testPoint.ThetaTarget = condition.antennaAngle.Value;
                            // "phi" in any letter case means Phi polarization; every other value
                            // becomes Theta.
                            testPoint.PolarTarget = condition.antennaPolarization.ToLower() == "phi" ? Polar.Phi : Polar.Theta;
                            testPoint.testType = freqPoint.direction == "Tx" ? EnumModeType.Trp : EnumModeType.Tis;
                            TestSequences.Add(testPoint);
                        }
                    }
                }
                // An empty sequence, for instance when no freq point is enabled, fails with the
                // same code used for missing key points.
                if (TestSequences.Count == 0)
                {
                    return new ReturnInfo(false, 300000);
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, "createsequences error in active:" + ex.Message);
            }
        }

        public ReturnInfo CreateTemplate(string content)
        {
            // Content is stored again so later metadata reflects the text actually parsed here.
            templateContent = content;
            string testType;
            // The ID is read through the generic base model first, so the right concrete model can
            // be chosen.
            string id = TemplateBase.CreatNewModel(content).id;
            switch (id)
            {
                case "013002001":
                    // Access-point template: apModel is built and staModel is left as it was.
                    wifiOperationMode = WifiOperationMode.AccessPoint;
                    apModel = WifiApRSCMW500DefalultModel.CreatNewModel(content);
                    if (apModel == null) return new ReturnInfo(false, 0, "content error");
                    testType = apModel.publicPart.testType;
                    break;
                case "014002001":
                    // Station template: staModel is built and apModel is left as it was.
                    wifiOperationMode = WifiOperationMode.Station;
                    staModel = WifiStaRSCMW500DefalultModel.CreatNewModel(content);
                    if (staModel == null) return new ReturnInfo(false, 0, "content error");
                    testType = staModel.publicPart.testType;
                    break;
                default:
                    return new ReturnInfo(false, 0, "content is not active template content");
            }
            // Same '&' parsing as CreateSequences; for example, "TIS" alone sets only the tis
            // flag.
            EnumModeType mode = 0;
            foreach (string type in testType.Split('&'))
            {
                mode |= Utils.CastEnumStrToLower<EnumModeType>(type.ToLower());
            }
            TestMode = mode;
            // Same loaded-pattern file check as CreateSequences, but failing with code 0 rather
            // than 400004.
            if (KeyActivePoints.patternResult == "Load")
            {
                if (!File.Exists(KeyActivePoints.passiveReport))
                {
                    return new ReturnInfo(false, 0, "trans0099");
                }
                isRelevance = true;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 测试起始检查
        /// </summary>
        public ReturnInfo CheckConnect()
        {
            // All configured devices must connect before the meter for this template is looked up.
            ReturnInfo ret = FactoryDevice.Factory.CheckAllDeviceConnect();
            if (!ret.isOK) return ret;
            // The meter is chosen by template ID; when no meter is bound, a translated message key
            // is returned.
            IMeter meter = FactoryDevice.Factory.GetMeterWithTemplateID(this.Template.GetTemplateID());
            if (meter == null)
                return new ReturnInfo(false, 0, "trans0579");
            // The connection address comes from the configured equipment entry whose ID equals the
            // meter's device ID.
            var deviceInfo = CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == meter.GetDeviceID());
            if (deviceInfo == null)
                return new ReturnInfo(false, 903005, "Not found address where deviceID = " + meter.GetDeviceID());
            return meter.Connect(deviceInfo.deviceInfo.Addr, 0, null);
        }

        public ReturnInfo CheckFile()
        {
            try
            {
                // Gathers the rb frequency of each enabled freq point, once per condition;
                // Distinct then leaves one entry per frequency.
                List<double> freqs = new List<double>();
                foreach (var freqPoint in KeyActivePoints.freqPoints)
                {
                    if (!freqPoint.isEnabled)
                    {
                        continue;
                    }
                    //将被动的频率都加入，在计算line loss 的时候能包含所有的频率，后面也要能加头和尾上去
                    foreach (var passive in freqPoint.conditions)
                    {
                        freqs.Add(freqPoint.rb.Value);
                    }
                }
                // For example, two conditions at 2412 and one at 2437 give [2412, 2412, 2437],
                // which Distinct reduces to [2412, 2437].
                freqs = freqs.Distinct().ToList();
                ReturnInfo returnInfo = VnaLoss.GetActiveFuzzyFreqLoss(this.Template.GetTemplateID(), this.TestMode, freqs, out List<PathLoss> losses, out _);
                if (!returnInfo.isOK)
                {
                    return returnInfo;
                }
                pathLosse = losses;
                // Fails with 300003 when the highest rb of all freq points, enabled or not, is
                // below the first loss frequency, or the lowest rb is above the last.
                if (KeyActivePoints.freqPoints.OrderByDescending(p => p.rb).FirstOrDefault().rb < pathLosse.First().freq || KeyActivePoints.freqPoints.OrderByDescending(p => p.rb).LastOrDefault().rb > pathLosse.Last().freq)
                {
                    return new ReturnInfo(false, 300003);
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        public ReturnInfo CheckHardware()
        {
            // No hardware checks are performed; this step always succeeds.
            return new ReturnInfo(true);
        }

        public ReturnInfo CheckTemplate()
        {
            // Template checking means building the sequence, so TestSequences is filled as a side
            // effect of TestCheck.
            return this.CreateSequences();
        }

        public ReturnInfo TestCheck()
        {
            // The steps run in a fixed order and stop at the first failure; CreateTemplate must
            // come first because every later step reads the model it builds.
            ReturnInfo ret = CreateTemplate(templateContent);
            if (ret.isOK == false)
            {
                return ret;
            }

            ret = CheckConnect();
            if (ret.isOK == false)
            {
                return ret;
            }

            ret = CheckTemplate();
            if (ret.isOK == false)
            {
                return ret;
            }

            ret = CheckFile();
            if (ret.isOK == false)
            {
                return ret;
            }
            ret = CheckHardware();
            if (ret.isOK == false)
            {
                return ret;
            }
            return new ReturnInfo(true);
        }

        public ReturnInfo ConnectAll()
        {
            // Connection is the same check CheckConnect performs; only the logging differs.
            ReturnInfo ret = CheckConnect();
            if (ret.isOK == false)
                return ret;
            LogHelper.Test(LogLevel.Info, "Complete ConnectAll", LogDisplay.Local);
            return new ReturnInfo(true);
        }

        public ReturnInfo DisposeAll()
        {
            try
            {
                // Any exception from disposing devices is reported as non-continuable and returned
                // with the code CodeList derives from it.
                LogHelper.Test(LogLevel.Info, "Start DisposeAll", LogDisplay.Local);
                ReturnInfo ret = FactoryDevice.Factory.DisposeAllDeviceConnect();
                LogHelper.Test(LogLevel.Info, "Complete DisposeAll", LogDisplay.Local);
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.Error, ex.ToString(), LogDisplay.Local);
                // The continue flag is false here, unlike the retryable reports in Init.
                TestException?.Invoke(new ExceptionArgs(this.TestID, ex.Message, false, this.TestMode, CodeList.GetFunctionErrorCode(ex)));
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        public ReturnInfo Finish()
        {
            // The status is captured first so the value EndTest acts on and the final event agree,
            // even though the control methods may change Status meanwhile.
            TestStatus status = this.Status;
            LogHelper.Test(LogLevel.Info, "Start Finish", LogDisplay.Local);
            // A failed positioner restart is only logged as a warning; shutdown continues.
            ReturnInfo ret = FactoryDevice.Factory.GetPositionController().Restart();
            if (!ret.isOK)
            {
                LogHelper.Test(LogLevel.Warning, "Reset:" + ret.message, LogDisplay.Local);
            }
            // The signal is turned off before devices are disposed.
            TurnOFFSignal();
            DisposeAll();
            ReturnInfo endRet = EndTest(status);
            if (!endRet.isOK)
            {
                LogHelper.Test(LogLevel.Error, "EndTest:" + endRet.message, LogDisplay.Local);
            }
            // Key values are calculated for each result file still on disk; after a cancel,
            // EndTest has already deleted the files, so File.Exists skips them.
            foreach (t_test_results testResults in dicTestResults.Values)
            {
                string resultPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
                if (File.Exists(resultPath))
                {
                    List<IResultModel> bLists = new List<IResultModel>();
                    GtbDataModel gtbdm = GtbDataFactory.CreateInstance(resultPath, false);
                    using (GtbService gtbService = new GtbService(resultPath))
                    {
                        KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtbService, gtbdm, out bLists);
                    }
                }
            }
            // The final status event carries the status captured at the start of Finish.
            TestStatus?.Invoke(new EndArgs(status, this.TestMode, this.TestID));
            this.Status = status;
            LogHelper.Test(LogLevel.Info, "Complete Finish", LogDisplay.Local);
            return endRet;
        }

        private ReturnInfo EndTest(TestStatus status)
        {
            // Only Completed writes results and only Canceled or BadCaceled delete them; any other
            // status, such as EmergencyStop, just closes the test log.
            ReturnInfo endRet = new ReturnInfo(true);
            DateTime endTime = DateTime.Now;
            switch (status)
            {

                case TestStatusType.Completed:
                    // Duration is the difference of the two integer stamps from TimeStampHelper,
                    // written with each file's FileType.
                    int startTimeInt = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    int endTimeInt = TimeStampHelper.ConvertDateTimeInt(endTime);
                    int duration = endTimeInt - startTimeInt;
                    if (DBObj.ContainsKey(TrpValue))
                    {
                        DBObj[TrpValue]?.MetaUpdate(startTimeInt, endTimeInt, duration, (int)dicGtbMetaModel[TrpValue].FileType);
                    }
                    if (DBObj.ContainsKey(TisValue))
                    {
                        DBObj[TisValue]?.MetaUpdate(startTimeInt, endTimeInt, duration, (int)dicGtbMetaModel[TisValue].FileType);
                    }
                    // A record is inserted with state 2 only for modes whose file service exists,
                    // and a passive copy is attached when isRelevance is set.
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                    {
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
                    // A path-loss failure only marks the return value; the result data below is
                    // still written.
                    ReturnInfo pathlossRet = OnWritePathloss();
                    if (!pathlossRet.isOK)
                    {
                        endRet = new ReturnInfo(false, 0, "Write pathloss error");
                    }
                    // Loaded patterns combine passive and measured data; "None" writes the raw
                    // measurements; any other value writes no result rows.
                    if (KeyActivePoints.patternResult == "Load")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteLoadResultData(DBObj[TrpValue], trpRets, EnumModeType.Trp);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteLoadResultData(DBObj[TisValue], tisRets, EnumModeType.Tis);
                    }
                    else if(KeyActivePoints.patternResult == "None")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteResultData(DBObj[TrpValue], trpRets);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteResultData(DBObj[TisValue], tisRets);
                    }
                    break;
                // Both cancel statuses remove records, links and files for each open mode, then
                // the whole run folder if it still exists.
                case TestStatusType.Canceled:
                case TestStatusType.BadCaceled:
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                        CancelTest(dicTestResults[TrpValue], DBObj[TrpValue]);
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                        CancelTest(dicTestResults[TisValue], DBObj[TisValue]);
                    if (Directory.Exists(testBasePath))
                        FileHelper.DeleteDirectory(testBasePath);
                    break;
            }
            // The log is shut down on every path, including statuses that match no case above.
            LogHelper.ShutDownTestLog();
            return endRet;
        }


        public void CancelTest(t_test_results testResults, GtbService gtbService)
        {
            // Looks up the stored record by ID before the delete; the lookup result is not used
            // afterwards.
            t_test_results cacheResult = AppService.ResultTestsSelect().Find(p => p.id == testResults.id);
            // This is the parent of the mode's folder: for a record path of Result/F/id_t/TRP it
            // deletes Result/F/id_t, which also removes the other mode's folder.
            string fileDirect = Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, testResults.path));
            AppService.TestResultsDelect(testResults.id);
            AppService.ResultLinksDelectWithResultID(testResults.id);
            LogHelper.ShutDownTestLog();
            gtbService.Close();
            if (Directory.Exists(fileDirect))
                FileHelper.DeleteDirectory(fileDirect);
        }

        /// <summary>
        /// Set only by CreateTemplate; every accessor and step picks apModel or staModel by this
        /// value.
        /// </summary>
        public WifiOperationMode wifiOperationMode;

        private ReturnInfo InitCMW500Template()
        {
            // Turns the signal off, copies template settings into the LTE and Wi-Fi function
            // objects, sends a fixed sequence of set commands that stops at the first failure, and
            // finally turns the signal on.
            ReturnInfo ret;
            ICmw500Wifi cmw500 = FactoryDevice.Factory.GetCmw500WifiFunction();
            ICmw500Lte cmw500Lte = FactoryDevice.Factory.GetCmw500LteFunction();

            // The signal is turned off before any setting changes.
            TurnOFFSignal();

            if (wifiOperationMode == WifiOperationMode.Station)
            {
                cmw500Lte.EnpMode = staModel.publicPart.expectedTRPNominalPower.option;
                cmw500Lte.RxPort = staModel.publicPart.rfInputRX;
                cmw500Lte.TxPort = staModel.publicPart.rfOutputTX;
                // When the expected nominal power has no value, 15 is used here and in
                // WifiSetCommPara below.
                cmw500Lte.Enp = staModel.publicPart.expectedTRPNominalPower.value ?? 15;
                cmw500Lte.SetPowerForConnect(staModel.publicPart.txBurstPower.Value);
                cmw500Lte.SetPowerForTest(staModel.publicPart.cellPower.Value);
                cmw500.WifiSecurityMode = staModel.publicPart.securityMode;
                cmw500.WifiOtaBand = staModel.publicPart.wifiProtocol;
                cmw500.WifiBandWidth = int.Parse(staModel.publicPart.bandwidth);
                cmw500.WifiDataRateTisTag = Utils.CastEnumStr<WifiDataRate>(staModel.publicPart.tisDataRate, true);
                cmw500.WifiDataRateTrpTag = Utils.CastEnumStr<WifiDataRate>(staModel.publicPart.trpDataRate, true);
                cmw500.WifiOperationMode = wifiOperationMode;
                // "Ack" mode uses the ack interval and payload size; every other power mode is
                // treated as ping and also sets the packet type.
                if (staModel.publicPart.powerMode == "Ack")
                {
                    cmw500.WifiIsAck = true;
                    cmw500.WifiPacketsInterval = staModel.publicPart.ackPacketsInterval.Value;
                    cmw500.WifiPacketsPayloadSize = staModel.publicPart.ackPayloadSize.Value;
                }
                else
                {
                    cmw500.WifiIsAck = false;
                    cmw500.WifiPacketType = staModel.publicPart.pingPacketType;
                    cmw500.WifiPacketsInterval = staModel.publicPart.pingPacketsInterval.Value;
                    cmw500.WifiPacketsPayloadSize = staModel.publicPart.pingPayloadSize.Value;
                }
                cmw500.WifiEarlyDecide = staModel.publicPart.earlyDecision.Value;
                cmw500.WifiBlerRiskThreshold = staModel.publicPart.perRiskThreshold.Value;
                cmw500.WifiRateAutomatic = staModel.publicPart.rateAutomatic.Value;
                cmw500.WifiPERTestTimeout = staModel.publicPart.perTestTimeout.Value;
                cmw500.WifiBasicRateEnable = staModel.publicPart.basicrateEnable.Value;
                cmw500.WifiModulationFilterEnable = staModel.publicPart.modulationFilterEnable.Value;
                // Order of commands: ports, band, call power, external attenuation, optional
                // expected power, common parameters, measurement parameters.
                ret = cmw500.WifiSetPort(cmw500Lte.RxPort, cmw500Lte.TxPort, "");
                if (!ret.isOK)
                {
                    return ret;
                }
                // The flag is true only when TestMode is TRP alone; a combined TRP and TIS run
                // passes false.
                ret = cmw500.WifiSetBand(staModel.publicPart.wifiProtocol, TestMode == EnumModeType.Trp);
                if (!ret.isOK)
                {
                    return ret;
                }
                ret = cmw500.WifiSetCallPower(staModel.publicPart.txBurstPower.Value);
                if (!ret.isOK)
                {
                    return ret;
                }
                ret = cmw500.WifiSetExternalAtt(staModel.publicPart.externalAttCTSIn.Value, staModel.publicPart.externalAttCTSOut.Value);
                if (!ret.isOK)
                {
                    return ret;
                }
                // The expected-power command is only sent when the template gives a value, and in
                // station mode its failure stops setup.
                if(staModel.publicPart.expectedTRPNominalPower.value != null)
                {
                    ret = cmw500.WifiSetEnp(staModel.publicPart.expectedTRPNominalPower.value.Value);
                    if (!ret.isOK)
                    {
                        return ret;
                    }
                }
                // Station mode passes the template's password last digit and DHCP setting.
                ret = cmw500.WifiSetCommPara(staModel.publicPart.ssid, staModel.publicPart.expectedTRPNominalPower.value ?? 15, staModel.publicPart.externalAttCTSIn.Value, staModel.publicPart.externalAttCTSOut.Value, staModel.publicPart.packetGeneratorProtocol, staModel.publicPart.passLastDigit.Value, staModel.publicPart.dhcp);
                if (!ret.isOK)
                {
                    return ret;
                }
                ret = cmw500.WifiSetMeasPara(TestMode == EnumModeType.Trp);
                if (!ret.isOK)
                {
                    return ret;
                }
            }
            else
            {
                // The access-point branch mirrors the station branch but does not set a security
                // mode.
                cmw500Lte.EnpMode = apModel.publicPart.expectedTRPNominalPower.option;
                cmw500Lte.RxPort = apModel.publicPart.rfInputRX;
                cmw500Lte.TxPort = apModel.publicPart.rfOutputTX;
                cmw500Lte.Enp = apModel.publicPart.expectedTRPNominalPower.value ?? 15;
                cmw500Lte.SetPowerForConnect(apModel.publicPart.txBurstPower.Value);
                cmw500Lte.SetPowerForTest(apModel.publicPart.cellPower.Value);
                cmw500.WifiOtaBand = apModel.publicPart.wifiProtocol;
                cmw500.WifiBandWidth = int.Parse(apModel.publicPart.bandwidth);
                cmw500.WifiDataRateTisTag = Utils.CastEnumStr<WifiDataRate>(apModel.publicPart.tisDataRate, true);
                cmw500.WifiDataRateTrpTag = Utils.CastEnumStr<WifiDataRate>(apModel.publicPart.trpDataRate, true);
                cmw500.WifiOperationMode = wifiOperationMode;
                if (apModel.publicPart.powerMode == "Ack")
                {
                    cmw500.WifiIsAck = true;
                    cmw500.WifiPacketsInterval = apModel.publicPart.ackPacketsInterval.Value;
                    cmw500.WifiPacketsPayloadSize = apModel.publicPart.ackPayloadSize.Value;
                }
                else
                {
                    cmw500.WifiIsAck = false;
                    cmw500.WifiPacketType = apModel.publicPart.pingPacketType;
                    cmw500.WifiPacketsInterval = apModel.publicPart.pingPacketsInterval.Value;
                    cmw500.WifiPacketsPayloadSize = apModel.publicPart.pingPayloadSize.Value;
                }
                cmw500.WifiEarlyDecide = apModel.publicPart.earlyDecision.Value;
                cmw500.WifiBlerRiskThreshold = apModel.publicPart.perRiskThreshold.Value;
                cmw500.WifiRateAutomatic = apModel.publicPart.rateAutomatic.Value;
                cmw500.WifiPERTestTimeout = apModel.publicPart.perTestTimeout.Value;
                cmw500.WifiBasicRateEnable = apModel.publicPart.basicrateEnable.Value;
                cmw500.WifiModulationFilterEnable = apModel.publicPart.modulationFilterEnable.Value;
                ret = cmw500.WifiSetPort(cmw500Lte.RxPort, cmw500Lte.TxPort, "");
                if (!ret.isOK)
                {
                    return ret;
                }
                ret = cmw500.WifiSetBand(apModel.publicPart.wifiProtocol, TestMode == EnumModeType.Trp);
                if (!ret.isOK)
                {
                    return ret;
                }
                ret = cmw500.WifiSetCallPower(apModel.publicPart.txBurstPower.Value);
                if (!ret.isOK)
                {
                    return ret;
                }
                ret = cmw500.WifiSetExternalAtt(apModel.publicPart.externalAttCTSIn.Value, apModel.publicPart.externalAttCTSOut.Value);
                if (!ret.isOK)
                {
                    return ret;
                }
                // In access-point mode the result of the expected-power command is not checked.
                if (apModel.publicPart.expectedTRPNominalPower.value != null)
                {
                    cmw500.WifiSetEnp(apModel.publicPart.expectedTRPNominalPower.value.Value);
                }
                // Access-point mode passes 0 and "ON" where station mode passes the template's
                // password digit and DHCP setting.
                ret = cmw500.WifiSetCommPara(apModel.publicPart.ssid, apModel.publicPart.expectedTRPNominalPower.value ?? 15, apModel.publicPart.externalAttCTSIn.Value, apModel.publicPart.externalAttCTSOut.Value, apModel.publicPart.packetGeneratorProtocol, 0, "ON");
                if (!ret.isOK)
                {
                    return ret;
                }
                ret = cmw500.WifiSetMeasPara(TestMode == EnumModeType.Trp);
                if (!ret.isOK)
                {
                    return ret;
                }
            }
            // Setup succeeds only if turning the signal on succeeds.
            return TurnOnSignal();
        }

        public ReturnInfo TurnOnSignal()
        {
            // Turning the signal on and off goes straight to the Wi-Fi function object; Finish and
            // the meter setup rely on these two.
            LogHelper.Test(LogLevel.Debug, "Turn ON Signal", LogDisplay.Local);
            return FactoryDevice.Factory.GetCmw500WifiFunction().WifiTurnOnSignal();
        }

        public ReturnInfo TurnOFFSignal()
        {
            LogHelper.Test(LogLevel.Debug, "Turn OFF Signal", LogDisplay.Local);
            return FactoryDevice.Factory.GetCmw500WifiFunction().WifiTurnOffSignal();
        }

        public ReturnInfo ConnectDUT(WifiSisoTestPoint testPoint)
        {
            LogHelper.Test(LogLevel.Debug, "Try to ConnectDUT", LogDisplay.Local);
            // Sets the point's uplink channel with the template's primary-20 index, busy-waits (2
            // s for access point, 3 s for station), logs a prompt naming the SSID, then asks the
            // tester to reconnect.
            ICmw500Wifi cmw500 = FactoryDevice.Factory.GetCmw500WifiFunction();

            if (wifiOperationMode == WifiOperationMode.AccessPoint)
            {
                cmw500.WifiSetChannel(testPoint.ulChannel, int.Parse(apModel.publicPart.np20Index), 0);
                CommonFunction.DoBusyWait(2000);
                LogHelper.Test(LogLevel.Warning, $"please connect ap:'{apModel.publicPart.ssid}'", LogDisplay.Local);
            }
            else
            {
                FactoryDevice.Factory.GetCmw500WifiFunction().WifiSetChannel(testPoint.ulChannel, int.Parse(staModel.publicPart.np20Index), 0);
                CommonFunction.DoBusyWait(3000);
                LogHelper.Test(LogLevel.Warning, $"please set DUT ap:'{staModel.publicPart.ssid} , channel:'{testPoint.ulChannel}'", LogDisplay.Local);
            }
            // Success returns a new ReturnInfo, so any message from the reconnect is dropped; on
            // failure the connection-status text replaces the message.
            ReturnInfo ret = FactoryDevice.Factory.GetCmw500WifiFunction().WifiReconnect();
            if (ret.isOK == true)
            {
                LogHelper.Test(LogLevel.Debug, "ConnectDUT Success", LogDisplay.Local);
                return new ReturnInfo(true);//连接成功，在外面还是会读数
            }
            else
            {
                string Message = "";
                FactoryDevice.Factory.GetCmw500WifiFunction().WifiIsConnected(ref Message);
                LogHelper.Test(LogLevel.Debug, "ConnectDUT Failing:" + Message, LogDisplay.Local);
                ret.message = "ConnectDUT Failing:" + Message;
                return ret;
            }
        }

        /// <summary>
        /// 初始化测试环境
        /// </summary>
        public ReturnInfo Init()
        {
            // Retries meter setup until it succeeds or the exception subscriber decides: a null
            // reply stops with an error, isOK true cancels, anything else runs the loop again.
            ReturnInfo ret = new ReturnInfo(false);
            while (true)
            {
                try
                {
                    //初始化仪表
                    LogHelper.Test(LogLevel.Info, "Start IniMeter", LogDisplay.Local);
                    ret = InitCMW500Template();
                    if (!ret.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "IniLowerMachine:" + ret.message, LogDisplay.Local);
                        // The continue flag is true, so the subscriber may choose to retry.
                        ReturnInfo eret = TestException?.Invoke(new ExceptionArgs(this.TestID, ret.message, true, this.TestMode, ret.errorCode));
                        if (eret == null)
                        {
                            LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.Local);
                            ret = new ReturnInfo(false);
                            return new ReturnInfo(false, 0, "not exception procss");
                        }
                        else if (eret.isOK)
                        {
                            ret = new ReturnInfo(false, 0, "manual cancel");
                            return ret;
                        }
                        continue;
                    }
                    LogHelper.Test(LogLevel.Info, "Complete IniMeter", LogDisplay.Local);
                    LogHelper.Test(LogLevel.Info, "Start ResetPosition", LogDisplay.Local);
                    // The Restart result is overwritten by the turntable Reset result, so only
                    // Reset decides whether Init fails.
                    ret = FactoryDevice.Factory.GetPositionController().Restart();
                    ret = FactoryDevice.Factory.GetTurntable().Reset();
                    if (!ret.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "Reset:" + ret.message, LogDisplay.Local);
                        TestException?.Invoke(new ExceptionArgs(this.TestID, ret.message, false, this.TestMode, ret.errorCode));
                        return ret;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions follow the same reply rules as a failed meter setup, reported
                    // with code 200000.
                    ReturnInfo eret = TestException?.Invoke(new ExceptionArgs(this.TestID, e.Message, true, this.TestMode, 200000));
                    if (eret == null)
                    {
                        LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.Local);
                        return new ReturnInfo(false, 0, e.Message);
                    }
                    else if (eret.isOK)
                    {
                        return new ReturnInfo(false, 0, e.Message);
                    }
                    continue;
                }

                // The point cursor is rewound only after a successful pass.
                TestPointPlace = 0;
                return new ReturnInfo(true);
            }
        }
        /// <summary>
        /// 初始化下位机
        /// </summary>
        public ReturnInfo IniLowerMachine()
        {
            // Connects all devices, then sets the switch link: a TRP-only run uses TIS_SWITCH_4
            // and every other mode, combined runs included, uses TIS_SWITCH_2.
            LogHelper.Test(LogLevel.Info, "Start IniLowerMachine", LogDisplay.Local);
            ReturnInfo ret = ConnectAll();
            if (!ret.isOK)
            {
                LogHelper.Test(LogLevel.Error, "ConnectAll:" + ret.message, LogDisplay.Local);
                TestException?.Invoke(new ExceptionArgs(this.TestID, ret.message, true, this.TestMode, ret.errorCode));
                return ret;
            }

            if(TestMode == EnumModeType.Trp) ret = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TIS_SWITCH_4, 0);
            else ret = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TIS_SWITCH_2, 0);

            if (!ret.isOK) return ret;
            LogHelper.Test(LogLevel.Info, "Complete ResetPosition", LogDisplay.Local);
            return new ReturnInfo(true);
        }

        private ReturnInfo PositioningMovement(WifiSisoTestPoint testPoint)
        {
            // Polarization is set before the positioner moves.
            ReturnInfo ret = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            if (!ret.isOK) return ret;
            double phiTarget = 0;
            // The turntable's direction comes from the controller entry whose ID equals the
            // turntable's device ID; a missing entry or a non-integer direction throws.
            if (int.Parse(CfgSetting.Setting.Equipment.controllers.FirstOrDefault(i => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID()).extension.direction) == (int)MotionDirection.CLOCKWISE)
            {
                phiTarget = testPoint.PhiTarget;
            }
            else
            {
                // Counter-rotation mirrors the angle: a target of 90 becomes 270, and 0 becomes
                // 360.
                phiTarget = 360 - testPoint.PhiTarget;
            }
            return FactoryDevice.Factory.GetPositionController().PositioningMovement(phiTarget, testPoint.ThetaTarget);
        }
        private ReturnInfo DataOutput(WifiSisoTestPoint testPoint)
        {
            // Reads the meter measureCount times, corrects each reading for the external
            // attenuation, averages them, converts the average to an active result against the
            // passive report, raises RawData and stores the result.
            ReturnInfo ret = new ReturnInfo(false);
            LogHelper.Test(LogLevel.Info, $"Start reading {testPoint.testType} data", LogDisplay.Local);
            ICmw500Wifi cmw500Wifi = FactoryDevice.Factory.GetCmw500WifiFunction();

            // Search and statistics settings come from the model for the current mode; both models
            // expose the same fields.
            List<double> tempData = new List<double>(testPoint.measureCount);
            List<double> powerAvgList = new List<double>();
            int searchBeginFrames, searchEndFrames, searchGranularity;
            double searchInitPower, searchStep, searchAccuracy, perMaxThreshold, perMinThreshold;
            int externalAttCTSOut, externalAttCTSIn, np20Index, powerStatisticCount;
            if (wifiOperationMode == WifiOperationMode.AccessPoint)
            {
                searchBeginFrames = apModel.publicPart.maximumframesforSearch.Value;
                searchEndFrames = apModel.publicPart.minimumframesforSearch.Value;
                searchInitPower = apModel.publicPart.initalSearchPower.Value;
                searchStep = apModel.publicPart.searchStepSize.Value;
                searchAccuracy = apModel.publicPart.searchPrecision.Value;
                perMaxThreshold = apModel.publicPart.perRiskThreshold.Value;
                perMinThreshold = apModel.publicPart.perThreshold.Value;
                externalAttCTSOut = apModel.publicPart.externalAttCTSOut.Value;
                externalAttCTSIn = apModel.publicPart.externalAttCTSIn.Value;
                np20Index = int.Parse(apModel.publicPart.np20Index);
                powerStatisticCount = apModel.publicPart.powerStatisticCount.Value;
            }
            else
            {
                searchBeginFrames = staModel.publicPart.maximumframesforSearch.Value;
                searchEndFrames = staModel.publicPart.minimumframesforSearch.Value;
                searchInitPower = staModel.publicPart.initalSearchPower.Value;
                searchStep = staModel.publicPart.searchStepSize.Value;
                searchAccuracy = staModel.publicPart.searchPrecision.Value;
                perMaxThreshold = staModel.publicPart.perRiskThreshold.Value;
                perMinThreshold = staModel.publicPart.perThreshold.Value;
                externalAttCTSOut = staModel.publicPart.externalAttCTSOut.Value;
                externalAttCTSIn = staModel.publicPart.externalAttCTSIn.Value;
                np20Index = int.Parse(staModel.publicPart.np20Index);
                powerStatisticCount = staModel.publicPart.powerStatisticCount.Value;
            }

            // Each reading waits 1 s first; TIS uses the search-based read with the PER
            // thresholds, TRP the EIRP read with powerStatisticCount.
            for (int i = 0; i < testPoint.measureCount; i++)
            {
                double onceValue = double.NaN;
                // A point type other than TRP or TIS returns at once without reading.
                if(testPoint.testType == EnumModeType.Tis)
                {
                    CommonFunction.DoBusyWait(1000);
                    ret = cmw500Wifi.WifiReadEis(true, searchBeginFrames, searchEndFrames, searchInitPower, searchStep, searchAccuracy, perMaxThreshold, perMinThreshold, ref onceValue,(int)ERRCORRECT.N);
                }
                else if(testPoint.testType == EnumModeType.Trp)
                {
                    CommonFunction.DoBusyWait(1000);
                    ret = cmw500Wifi.WifiReadEirp(powerStatisticCount, ref onceValue, (int)ERRCORRECT.N);
                }
                else return new ReturnInfo(false, 0, "test type error");
                powerAvgList.Add(onceValue);
                // Correction by attenuation: a TRP reading of 12 with 3 out becomes 9, and a TIS
                // reading of -80 with 2 in becomes -78.
                onceValue = (testPoint.testType == EnumModeType.Trp) ? onceValue - externalAttCTSOut : onceValue + externalAttCTSIn;
                // The first failed read ends the loop; the corrected value from that read is not
                // added to tempData.
                if (!ret.isOK)
                {
                    break;
                }
                if (!string.IsNullOrWhiteSpace(ret.message))
                {
                    LogHelper.Test(LogLevel.Warning, $"MeterGetData({testPoint.testType}):{ret.message} {{ulchannel:{testPoint.ulChannel},dlchannel:{testPoint.dlChannel},thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}", LogDisplay.Local);
                }
                tempData.Add(onceValue);
            }
            // The subscriber's reply decides: isOK true returns "Manually cancel", which Launch
            // treats as cancel; a null reply or isOK false returns "Continue", and Launch measures
            // the point again.
            if (!ret.isOK)
            {
                ReturnInfo choose = TestErr(ret.errorCode, $"MeterGetData:{ret.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                if (choose != null && choose.isOK)
                    return new ReturnInfo(false, 0, "Manually cancel");
                return new ReturnInfo(false, 0, "Continue");
            }
            LogHelper.Test(LogLevel.Info, $"Complete reading {testPoint.testType} data", LogDisplay.Local);

            double realPart = 0, imagPart = 0;
            // The average of the corrected readings is converted to complex form with zero phase;
            // an invalid result makes Launch retry the point.
            Utils.ChangeLogPhaseToComplex(ref realPart, ref imagPart, tempData.Average(), 0);

            if (CommonFunction.IsInvalidMeasuredResult(realPart))
            {
                return new ReturnInfo(false);
            }

            TestResultData testResult = new TestResultData();
            testResult.values = new List<double>();
            testResult.freq = testPoint.Freq;
            testResult.values.Add(realPart);
            testResult.values.Add(imagPart);
            testResult.phiAngle = testPoint.PhiTarget;
            testResult.thetaAngle = testPoint.ThetaTarget;
            testResult.polar = testPoint.PolarTarget;

            Dictionary<string, int> extend = new Dictionary<string, int>();
            // Finds the freq point by exact equality with the point's frequency, which was copied
            // from rb.Value in CreateSequences; if several points share that rb, the first is
            // used.
            FreqPoint freqPoint = wifiOperationMode == WifiOperationMode.AccessPoint ? apModel.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == (testPoint.Freq)) : staModel.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == (testPoint.Freq));
            double sysfreq = freqPoint.passive.Value;

            // The result is calculated from the passive report at the freq point's passive
            // frequency, with the TRP or TIS type of this point.
            ActiveResultModel activeResult = ActiveResultCalc.CalcActiveResult(new ActiveCalcParam
            {
                activeId = wifiOperationMode == WifiOperationMode.AccessPoint? apModel.id : staModel.id,
                passivePath = wifiOperationMode == WifiOperationMode.AccessPoint ? apModel.publicPart.keyActivePoints.passiveReport : staModel.publicPart.keyActivePoints.passiveReport,
                testValue = testResult,
                type = testPoint.testType,
                passiveFreq = sysfreq
            });

            // The average and the attenuation are saved with the result so the raw reading can be
            // traced back.
            activeResult.meterReading = tempData.Average();
            activeResult.meterAtt = (testPoint.testType == EnumModeType.Trp) ? externalAttCTSOut : externalAttCTSIn;

            double realRealPart = 0, realImagPart = 0;
            // The calculated testResult is converted again, and this second complex value is what
            // RawData subscribers receive.
            Utils.ChangeLogPhaseToComplex(ref realRealPart, ref realImagPart, activeResult.testResult, 0);

            if (CommonFunction.IsInvalidMeasuredResult(realRealPart))
            {
                return new ReturnInfo(false);
            }

            testResult.values.Clear();
            testResult.values.Add(realRealPart);
            testResult.values.Add(realImagPart);
            // The event is raised before the result is stored, so a direction OnSaveRawData
            // rejects has already been published.
            OnRawData(testPoint, realRealPart, realImagPart);
            return OnSaveRawData(activeResult);
        }



        /// <summary>
        /// 新测试启动
        /// </summary>
        public ReturnInfo Launch()
        {
            // Worker body: lower-machine connection, meter and positioner setup, then the point
            // loop; each exit path calls Finish with a status chosen first.
            try
            {
                ReturnInfo ret = IniLowerMachine();
                if (!ret.isOK)
                {
                    Status = TestStatusType.BadCaceled;
                    Finish();
                    return ret;
                }
                ret = Init();
                if (!ret.isOK)
                {
                    Status = TestStatusType.BadCaceled;
                    Finish();
                    return ret;
                }
                // The cursor advances only after a point fully succeeds; each retry below reruns
                // positioning, connection and reading for the same point.
                WifiSisoTestPoint testPoint = this.MoveToNextTestPoint() as WifiSisoTestPoint;
                while (testPoint != null)
                {
                    // For a positioning failure, a null reply or isOK true cancels the run; any
                    // other reply waits 1 s and tries again.
                    if (!(ret = this.PositioningMovement(testPoint)).isOK)
                    {
                        ReturnInfo choose = TestErr(ret.errorCode, "PositioningMovement:" + ret.message);
                        if (choose == null || choose.isOK)
                        {
                            Status = TestStatusType.Canceled;
                            Finish();
                            return ret;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }
                    // For a connection failure, a reply with isOK false retries the point; isOK
                    // true cancels.
                    ReturnInfo connectRet = this.ConnectDUT(testPoint);
                    if (!connectRet.isOK)
                    {
                        if (!TestErr(connectRet.errorCode, connectRet.message).isOK)
                        {
                            LogHelper.Test(LogLevel.Info, "Try to connect dut", LogDisplay.Local);
                            continue;
                        }
                        Status = TestStatusType.Canceled;
                        LogHelper.Test(LogLevel.Info, "Manual canel test", LogDisplay.Local);
                        Finish();
                        return ret;
                    }
                    // Only the "Manually cancel" message cancels; every other read failure,
                    // including invalid values, waits 1 s and retries the same point.
                    if (!(ret = this.DataOutput(testPoint)).isOK)
                    {
                        if (ret.message == "Manually cancel")
                        {
                            Status = TestStatusType.Canceled;
                            Finish();
                            return ret;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    // After success there is a 1 s pause before the next point is positioned.
                    testPoint = this.MoveToNextTestPoint() as WifiSisoTestPoint;
                    CommonFunction.DoBusyWait(1000);
                }
                Status = TestStatusType.Completed;
                ret = Finish();
                return ret;
            }
            catch (ThreadAbortException)
            {
                // Cancel and EmergencyStop abort the thread; the handler runs Finish as a cancel,
                // and on .NET Framework the abort is raised again when the handler ends, after
                // which the worker's finally clears isWorkerRun.
                LogHelper.Test(LogLevel.Info, "Manually cancel the test", LogDisplay.External);
                Status = TestStatusType.Canceled;
                Finish();
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                LogHelper.Test(LogLevel.Error, e.ToString(), LogDisplay.Local);
                OnTestException(e.Message, false, CodeList.GetFunctionErrorCode(e));
                Status = TestStatusType.BadCaceled;
                Finish();
                return new ReturnInfo(false, CodeList.GetFunctionErrorCode(e), e.Message);
            }
        }

        public ReturnInfo StartTest()
        {
            try
            {
                // A second call while the worker runs returns "Test was start" and does nothing
                // else.
                if (!isWorkerRun)
                {
                    testStartTime = DateTime.Now;
                    // The finally block clears the flag however Launch ends, aborts included, so a
                    // later StartTest is allowed.
                    testWorker = new Thread(() => { try { Launch(); } finally { isWorkerRun = false; } });
                    testWorker.IsBackground = true;
                    // The flag is set before the thread starts, so a call arriving between Start
                    // and the status change is still refused.
                    isWorkerRun = true;
                    testWorker.Start();
                    Status = TestStatusType.Running;
                    LogHelper.Test(LogLevel.Info, "PrcessCtrl:StartTest", LogDisplay.Local);
                    TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                    return new ReturnInfo(true);
                }
                return new ReturnInfo(false, 0, "Test was start");
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        public ReturnInfo EmergencyStop()
        {
            // Sets EmergencyStop, then repeatedly aborts the worker until one call goes through;
            // when Abort throws and the worker is suspended, it is resumed and retried 50 ms
            // later.
            if (testWorker == null) return new ReturnInfo(false);
            Status = TestStatusType.EmergencyStop;
            while (testWorker.IsAlive)
            {
                try
                {
                    testWorker.Abort();
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        LogHelper.Test(LogLevel.Info, "PrcessCtrl:EmergencyStop", LogDisplay.Local);
                        testWorker?.Resume();
                    }
                }
                CommonFunction.DoBusyWait(50);
            }
            // The event reports EmergencyStop, although the aborted Launch afterwards runs Finish
            // with Canceled.
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            return new ReturnInfo(true);
        }

        public ReturnInfo Resume()
        {
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                Status = TestStatusType.Running;
                testWorker.Resume();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Resume", LogDisplay.Local);
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        public ReturnInfo Cancel()
        {
            // Tries Abort up to 100 times, 50 ms apart, resuming a suspended worker between tries;
            // if the first Abort succeeds, the counter stops at 99 and success is reported.
            if (testWorker == null) return new ReturnInfo(false);
            int retryCount = 100;
            while (testWorker.IsAlive && retryCount-- > 0)
            {
                try
                {
                    testWorker.Abort();
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        testWorker?.Resume();
                    }
                }
                CommonFunction.DoBusyWait(50);
            }
            // Status becomes Canceled only when the counter did not end at zero; a worker that had
            // already stopped leaves it at 100.
            if (retryCount != 0)
            {
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Cancel", LogDisplay.Local);
                Status = TestStatusType.Canceled;
            }
            return new ReturnInfo(retryCount != 0);
        }

        public ReturnInfo Suspend()
        {
            try
            {
                // Status is set before the thread is suspended, so if Suspend throws, Status stays
                // Suspended and the error message is returned.
                if (testWorker == null) return new ReturnInfo(false);
                Status = TestStatusType.Suspended;
                testWorker?.Suspend();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Suspend", LogDisplay.Local);
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        #endregion

        #endregion
    }
}
