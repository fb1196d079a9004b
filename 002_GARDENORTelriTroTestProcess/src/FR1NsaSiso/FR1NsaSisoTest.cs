/*
 * Runs one FR1 NSA SISO active test as a process that the host drives through its interface
 * methods. TestCheck parses the template, connects the meter, builds the point list and loads path
 * loss. Initialized then creates the GTB result files and resets the point cursor. StartTest runs
 * Launch on a background thread, which positions, attaches, configures and reads each point and
 * keeps the computed results in trpRets or tisRets by direction. Finish writes the metadata,
 * database records, path loss and result rows, or deletes the run on cancel or error. Errors go to
 * the TestException handler: an isOK answer means stop, and anything else means retry.
 */
using GARDENOR.TelriTro.Base;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.TestProcess.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Controllers = GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.TestProcess.FR1NsaSiso
{
    /// <summary>
    /// FR1-NSA-SISO 测试过程类
    /// </summary>
    [TID("009013001")]
    public class FR1NsaSisoTest : IDataAction, IDataBaseProcess, ITestCheck, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        #region 字段

        /// <summary>
        /// TRP 测试项
        /// </summary>
        public const string TrpValue = "trp";

        /// <summary>
        /// TIS 测试项
        /// </summary>
        public const string TisValue = "tis";

        /// <summary>
        /// trp 报告记录列表，用于数据计算以及dkv
        /// </summary>
        private List<ActiveResultModel> trpRets = new List<ActiveResultModel>();

        /// <summary>
        /// tis 报告记录列表，用于数据计算以及dkv
        /// </summary>
        private List<ActiveResultModel> tisRets = new List<ActiveResultModel>();

        /// <summary>
        /// 数据库对象dictionary，分trp和tis分别保存
        /// </summary>
        private Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();

        /// <summary>
        /// pathloss 数据集合
        /// </summary>
        private List<PathLoss> pathLosse = null;

        /// <summary>
        /// 当前测试的结果模型集合
        /// </summary>
        private Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();

        /// <summary>
        /// 当前测试的GtbMeta的集合字典
        /// </summary>
        private Dictionary<string, GtbNsaSisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbNsaSisoMetaModel>();

        /// <summary>
        /// 工作线程
        /// </summary>
        private Thread testWorker;

        /// <summary>
        /// 结果文件绝对路径
        /// </summary>
        private string fullPath;

        /// <summary>
        /// [trpId, tisId]
        /// </summary>
        private string trpRepotID = "";
        /// <summary>
        /// [trpId, tisId]
        /// </summary>
        private string tisReportID = "";
        /// <summary>
        /// 报告基础路径
        /// </summary>
        private string testBasePath;

        /// <summary>
        /// 可记录测试点位置
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;

        /// <summary>
        /// 仪表名称列表
        /// </summary>
        public List<string> meterNames = new List<string>();

        /// <summary>
        /// 更新回调无线信道贴图的数据
        /// </summary>
        public event Action<RawDataArgs> RawData;

        /// <summary>
        /// 测试过程中产生的异常，进行通知
        /// </summary>
        public event Func<ExceptionArgs, HAL.Interface.Common.ReturnInfo> TestException;

        /// <summary>
        /// 测试状态发生变化
        /// </summary>
        public event Action<EndArgs> TestStatus;

        /// <summary>
        /// 测试启动时间
        /// </summary>
        public DateTime testStartTime { get; private set; }

        /// <summary>
        /// 保存每个测试点的路径结果文件路径
        /// </summary>
        public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// 测试模式
        /// </summary>
        public EnumModeType TestMode { get; private set; }

        /// <summary>
        /// trp或tis当前的的测试类型
        /// </summary>
        private TypeOfTestNSA typeOfTestNsa;

        /// <summary>
        /// 指定点测试过程变量
        /// </summary>
        #region

        /// <summary>
        /// 测试序列
        /// ITestPoint 类似DUT转台更新位置
        ///                              LTE信道/频率、NR信道/频率 Precode index(LTE\NR) 层数-带宽，测绘度数、测量次数 公式类型 初始RSRP 天线模式(LTE NR)
        ///                              切换至下一个指定测试点
        ///                              测绘数据<GTB>
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();

        #endregion

        /// <summary>
        /// 测试数据状态
        /// </summary>
        public Base.Interface.ITestProcess.TestStatus Status { get; private set; }

        #endregion

        #region 构造函数及属性

        /// <summary>
        /// 实例化
        /// </summary>
        /// <param name="testID"></param>
        /// <param name="content"></param>
        public FR1NsaSisoTest(string testID, string content)
        {
            // Only the identifier and the raw template text are stored here. The text is parsed
            // later by CreateTemplate, which TestCheck calls, so Template stays null until then.
            TestID = testID;
            templateContent = content;
        }

        /// <summary>
        /// 对象标识
        /// </summary>
        public string TestID { get; private set; } = string.Empty;

        /// <summary>
        /// IEc63124.Template
        /// </summary>
        public ITemplate Template => sisoNsaModel;

        #endregion

        #region 相关性计算有关的属性方法
        /// <summary>
        /// 是否存在相关性文件，以判定是否allow相关性计算
        /// </summary>
        public bool isRelevance = false;

        /// <summary>
        /// 需要平均的回转圈数
        /// </summary>
        [Obsolete("有源测试不使用该属性")]
        public List<double> ThetaList { get; private set; }

        /// <summary>
        /// 需要平均的转台方位角
        /// </summary>
        [Obsolete("有源测试不使用该属性")]
        public List<double> PhiList { get; private set; }

        #endregion

        #region 错误事件包装

        /// <summary>
        /// 测试错误
        /// </summary>
        /// <param name="ErrorCode">错误代码</param>
        /// <param name="Inf">错误信息</param>
        /// <param name="ifCont">是否可再次点击尝试进行测试</param>
        public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
        {
            // Logs the error and raises TestException with the caller's retry flag. The handler's
            // answer is dropped, so callers that need the decision use the two-argument overload.
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.Record);
            TestException?.Invoke(new ExceptionArgs(TestID, Inf, ifCont, TestMode, ErrorCode));
        }

        /// <summary>
        /// 测试错误
        /// </summary>
        /// <param name="ErrorCode">错误代码</param>
        /// <param name="Inf">错误信息</param>
        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            // A call with only a code and a message binds to this overload, because C# prefers the
            // candidate that needs no default parameter. It returns the handler's decision, or
            // null when nothing is subscribed. Callers read isOK as stop the test and anything
            // else as retry.
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.Record);
            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, TestMode, ErrorCode));
        }

        /// <summary>
        /// 测试错误
        /// </summary>
        /// <param name="msg">错误消息</param>
        /// <param name="isContinue">是否重试</param>
        private void OnTestException(string msg, bool isContinue, int errorcode)
        {
            // Unlike TestErr this does not log; Launch logs the full exception text itself before
            // calling it.
            TestException?.Invoke(new ExceptionArgs(
                TestID,
                msg,
                isContinue,
                TestMode,
                errorcode));
        }

        /// <summary>
        /// 测试原始数据更新，每点
        /// </summary>
        /// <param name="testPoint">测试点</param>
        /// <param name="real">实部</param>
        /// <param name="imag">虚部</param>
        private void OnRawData(
            FR1NsaSisoTestPoint testPoint,
            double real,
            double imag)
        {
            // Wraps one complex value with the point's frequency, angles and polarization into a
            // single-entry list for RawData subscribers.
            List<HAL.Interface.Common.Model.TestResultData> testResults = new List<HAL.Interface.Common.Model.TestResultData>();
            HAL.Interface.Common.Model.TestResultData testResultData = new HAL.Interface.Common.Model.TestResultData()
            {
                values = new List<double>(),
                freq = testPoint.Freq,
                phiAngle = testPoint.PhiTarget,
                thetaAngle = testPoint.ThetaTarget,
                polar = testPoint.PolarTarget,
            };
            // Real goes first and imaginary second, the same column order as the real and
            // imaginary keys used when rows are written to the GTB file.
            testResultData.values.Add(real);
            testResultData.values.Add(imag);
            testResults.Add(testResultData);

            // The elapsed time is always zero, and the report ID follows the point's test type:
            // TRP points carry trpRepotID, and every other type carries tisReportID.
            RawData?.Invoke(new RawDataArgs(
                testResults,
                new TimeSpan(0),
                testPoint.testType,
                TestID,
                testPoint.testType == EnumModeType.TRP ? trpRepotID : tisReportID));
        }

        /// <summary>
        /// 保存指定点元数据结果
        /// </summary>
        /// <param name="data"></param>
        private HAL.Interface.Common.ReturnInfo OnSaveRawData(ActiveResultModel data)
        {
            // Routes each computed active result by its direction string, compared
            // case-sensitively. EndTest later writes out these lists.
            switch (data.direction)
            {
                case "TX":
                    {
                        // TX results feed trpRets, which the TRP writers read by rbFreq.
                        trpRets.Add(data);
                        return new HAL.Interface.Common.ReturnInfo(true);
                    }
                case "RX":
                    {
                        // RX results feed tisRets, read the same way for the TIS file.
                        tisRets.Add(data);
                        return new HAL.Interface.Common.ReturnInfo(true);
                    }
                default:
                    // Any other direction fails, and DataOutput passes this failure on, so Launch
                    // waits and retries the point.
                    return new HAL.Interface.Common.ReturnInfo(false, message: "test type error");
            }
        }

        #endregion

        #region 识别后事件调用本类方法

        /// <summary>
        /// 测试完成后，删除已生成的测试数据
        /// </summary>
        public void DeleteTestFile()
        {
            // The test log is shut down and every open GTB handle is closed before the run folder
            // is deleted.
            LogHelper.ShutDownTestLog();
            foreach (var item in DBObj.Values)
            {
                item?.Close();
            }

            // Waits 2500 ms after closing, then removes the whole run folder recursively,
            // including the TRP and TIS subfolders and any copied passive report.
            CommonFunction.DoBusyWait(2500);
            if (Directory.Exists(testBasePath))
            {
                Directory.Delete(testBasePath, true);
            }
        }

        /// <summary>
        /// SISO-NSA 类型使用 回写指定共ID 测试数据
        /// </summary>
        /// <param name="gtbService"></param>
        /// <param name="testResults"></param>
        /// <param name="type"></param>
        private void WirteLoadResultData(GtbService gtbService, List<ActiveResultModel> testResults, EnumModeType type)
        {
            // Used for the Load pattern. The passive report named in the template is opened, and
            // its freq_scale and template meta entries are read.
            GtbService gtbService1 = new GtbService(sisoNsaModel.publicPart.keyActivePoints.passiveReport);
            var passiveFreq = 0;
            string passiveTemplate = null;

            gtbService1.MetaSelect().ForEach(i =>
            {
                // freq_scale must parse as an integer; if the entry is missing, passiveFreq stays
                // 0.
                if (i.name == "freq_scale") passiveFreq = int.Parse(i.value);

                if (i.name == "template") passiveTemplate = i.value;
            });

            TemplateParam testParam = YamlHelper.DeserializerParam<TemplateParam>(passiveTemplate);
            List<double> filFreq = FreqChgHelper.FreqChg(testParam.modeFreq.frequency);

            List<double> freqs = new List<double>();
            // Only enabled points whose direction matches the file are written: exactly Tx for the
            // TRP file and exactly Rx for the TIS file. Each point passes its passive frequency,
            // used to select passive rows, and its rb frequency, the key into the stored active
            // results.
            switch (type)
            {
                case EnumModeType.TRP:

                    foreach (var freqPoint in sisoNsaModel.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!freqPoint.isEnabled)
                            continue;

                        if (freqPoint.direction == "Tx")
                        {
                            WirteResultData(gtbService, gtbService1, freqPoint.passive.Value, passiveFreq, freqPoint.rb.Value, testResults, true);
                        }
                    }
                    break;
                case EnumModeType.TIS:
                    foreach (var freqPoint in sisoNsaModel.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!freqPoint.isEnabled)
                            continue;

                        if (freqPoint.direction == "Rx")
                        {
                            WirteResultData(gtbService, gtbService1, freqPoint.passive.Value, passiveFreq, freqPoint.rb.Value,  testResults, false);
                        }
                    }
                    break;
            }
            // Both services are closed here, so the DBObj entry passed in is closed once this
            // returns.
            gtbService?.Close();
            gtbService1?.Close();
        }

        /// <summary>
        /// 回写fr1-siso-nsa的数据
        /// </summary>
        /// <param name="gtbTestService"></param>
        /// <param name="testResults"></param>
        private void WirteResultData(GtbService gtbTestService, GtbService gtbPassiveService, double passiveFreq, int passiveFreqScale, double rbFreq, List<ActiveResultModel> testResults, bool isTrp)
        {
            // Builds the combined active and passive grid for one frequency point. Any failure is
            // logged with its details and rethrown to the caller with a generic message.
            try
            {
                // 0. 读取被动的PHI,THETA,POLAR
                var result = Algorithm.GtbManage.GtbDataFactory.CreateInstance(sisoNsaModel.publicPart.keyActivePoints.passiveReport, false);
                Dictionary<string, int> conditions = new Dictionary<string, int>();
                // Passive rows are selected at the passive frequency times its scale, rounded. For
                // example 3500.5 with scale 1000 selects freq 3500500.
                conditions.Add("freq", (int)Math.Round(passiveFreq * passiveFreqScale));
                List<string> valuesKeys = new List<string> { { "real" }, { "imaginary" }, };
                // Only the real and imaginary columns are read. CalcTestValue then turns them into
                // per-angle amplitudes in testData.resultSetAmplitude.
                result.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(conditions, valuesKeys);
  
                // 1.计算被动数据
                Algorithm.Report.RoadDamage.CalcTest.CalcTestValue(result, out GridTestData testData);

                // 2. 获取主动功率
                double activePower = 0;

                // The active power is taken from the first stored result whose rbFreq matches this
                // point under CommonFunction.Contrast.
                if (isTrp)
                    activePower = trpRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                else
                    activePower = tisRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;



                // 3.保存主动-被动数据到gtb文件
                Dictionary<Tuple<double, Controllers.Polar, double, double>, IQResult> dic = new Dictionary<Tuple<double, Controllers.Polar, double, double>, IQResult>();
                // Each passive amplitude is shifted by the active power: it is added for TRP and
                // subtracted for TIS. With power -10 and amplitude 3, TRP stores -7 and TIS stores
                // -13. The key replaces the frequency with rbFreq and keeps polar, theta and phi
                // from the passive grid.
                foreach (var item in testData.resultSetAmplitude)
                {
                    if (isTrp)
                    {
                        var rsrp = activePower + item.Value;
                        IQResult iq = new IQResult();
                        iq.real = rsrp;
                        dic.Add(new Tuple<double, Controllers.Polar, double, double>(rbFreq, item.Key.Item2, item.Key.Item3, item.Key.Item4), iq);
                    }
                    else
                    {
                        var rsrp = activePower - item.Value;
                        IQResult iq = new IQResult();
                        iq.real = rsrp;
                        dic.Add(new Tuple<double, Controllers.Polar, double, double>(rbFreq, item.Key.Item2, item.Key.Item3, item.Key.Item4), iq);
                    }
                }

                List<Result> results1 = new List<Result>();
                List<string> valuesKeys1 = new List<string> { { "real" }, { "imaginary" } };
                // TOTAL polarization entries are dropped. Only measured polarizations become rows,
                // with real holding the shifted value and imaginary left at its default.
                foreach (var item in dic)
                {
                    if (item.Key.Item2 != Controllers.Polar.TOTAL)
                    {
                        Result result1 = new Result();
                        result1.columnValue = new List<double>();
                        result1.freq = rbFreq;
                        result1.polar = item.Key.Item2;
                        result1.theta = item.Key.Item3;
                        result1.phi = item.Key.Item4;
                        result1.columnValue.Add(item.Value.real);
                        result1.columnValue.Add(item.Value.imaginary);
                        results1.Add(result1);
                    }
                }

                // Rows are scaled with the scale already stored in the test file, which
                // InitTestProcess set from GlobalConfig.
                var resultScale = gtbTestService.SelectScale();
                // After the grid rows, every active result for this rbFreq is inserted as well, so
                // the file holds both the derived grid and the readings it came from.
                gtbTestService.ResultsInsert(results1, valuesKeys1, resultScale);

                // 4.插入activeResult数据
                if (isTrp)
                    gtbTestService.ResultActiveInsert(trpRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
                else
                    gtbTestService.ResultActiveInsert(tisRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
            }
            catch (Exception error)
            {
                LogHelper.Test(LogLevel.Error, $"Write result file error.{error}", LogDisplay.Local);
                throw new Exception("Write result file error.");
            }
        }

        /// <summary>
        /// 回写路损数据
        /// </summary>
        private HAL.Interface.Common.ReturnInfo OnWritePathloss()
        {
            // Replaces the path loss table in each open result file with the list that CheckFile
            // loaded.
            foreach (var item in DBObj.Values)
            {
                // Stops at the first null entry or failed insert. Files handled earlier in the
                // loop may already hold the new table when this reports failure.
                if (item == null) return new HAL.Interface.Common.ReturnInfo(false);
                item.PathLossDelete();
                if (!item.PathLossInsert(pathLosse))
                {
                    return new HAL.Interface.Common.ReturnInfo(false);
                }
            }
            return new HAL.Interface.Common.ReturnInfo(true);
        }

        /// <summary>
        /// 写入结果文件
        /// </summary>
        /// <param name="gtbService"></param>
        /// <param name="testResults"></param>
        public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
        {
            // Used for the None pattern. Each stored active result becomes one row at its rb
            // frequency, phi, theta and polarization.
            List<Result> results = new List<Result>();
            List<string> valuesKeys = new List<string> { { "real" }, { "imaginary" } };
            for (int i = 0; i < testResults.Count; i++)
            {
                Result result = new Result();
                result.columnValue = new List<double>();
                result.freq = testResults[i].rbFreq;
                result.phi = testResults[i].phiAngle;
                result.theta = testResults[i].thetaAngle;
                result.polar = testResults[i].polar;
                // Real is meterRawData and imaginary is 0, so the row keeps the reading itself
                // rather than a complex value.
                result.columnValue.Add(testResults[i].meterRawData);
                result.columnValue.Add(0);
                results.Add(result);
            }

            // The scales come from GlobalConfig, the same values InitTestProcess wrote into the
            // file meta.
            var resultScale = new ResultScale
            {
                result = GlobalConfig.ResultScale,
                theta = GlobalConfig.ThetaScale,
                phi = GlobalConfig.PhiScale,
                freq = GlobalConfig.FreqScale
            };

            // The service is closed after the insert, so its DBObj entry is closed for the rest of
            // EndTest.
            gtbService.ResultsInsert(results, valuesKeys, resultScale);
            gtbService?.Close();
        }

        #endregion


        #region IDataBaseProcess 数据

        /// <summary>
        /// 初始化测试过程数据容器
        /// </summary>
        /// <returns></returns>
        public HAL.Interface.Common.ReturnInfo InitTestProcess()
        {
            // Prepares the result files. InitFile calls this after creating trpRepotID and
            // tisReportID, which become the result record IDs. The task, its meter link, the meter
            // and the function are looked up in turn, and each lookup depends on the one before.
            t_task_items task = AppService.QueryTaskItembyId(TestID);

            testStartTime = DateTime.Now;
            // The timestamp appears in both the folder and the file names, so one run gets a
            // single folder name.
            var timeStamp = testStartTime.ToString("yyyyMMddHHmmss");

            t_func_meter_links t_Func_Meter_Links = AppService.QueryFuncMeterLink(task.func_meter_id);

            t_meters t_Meters = AppService.QueryMeter(t_Func_Meter_Links.meter_id);
            t_functions t_Functions = AppService.QueryFunction(t_Func_Meter_Links.function_id);

            // The run folder is Result, then the function name, then the template id joined to the
            // timestamp. Each side gets a TRP or TIS subfolder below it.
            testBasePath = Path.Combine("Result", t_Functions.name, $"{sisoNsaModel.id}_{timeStamp}");

            GtbNsaSisoMetaModel metaModel = new GtbNsaSisoMetaModel();
            metaModel.Instrument = t_Meters.name;
            metaModel.FunctionId = t_Functions.id;
            metaModel.FunctionName = t_Functions.name;
            // Start and end time are both set to the start here. On success EndTest overwrites
            // them with the real end time and duration.
            metaModel.StartTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
            metaModel.EndTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
            metaModel.Duration = "0";
            metaModel.Description = "";
            metaModel.ResultScale = GlobalConfig.ResultScale;
            metaModel.ThetaScale = GlobalConfig.ThetaScale;
            metaModel.PhiScale = GlobalConfig.PhiScale;
            metaModel.FreqScale = GlobalConfig.FreqScale;
            // The full template text is stored in the file meta, which lets the result file
            // describe its own test setup.
            metaModel.Template = templateContent;
            metaModel.TemplateId = sisoNsaModel.id;
            metaModel.TemplateTestType = sisoNsaModel.publicPart.testType;
            metaModel.ModelName = GlobalConfig.DutModelName;
            metaModel.ProjectName = GlobalConfig.DutProjectName;
            metaModel.KeyValue = "";
            // For the Load pattern, the passive report's template meta value is copied into the
            // active metadata.
            if (sisoNsaModel.publicPart.keyActivePoints.patternResult == "Load")
            {
                using (var tmp = new GtbService(sisoNsaModel.publicPart.keyActivePoints.passiveReport))
                {
                    metaModel.ActiveRelevanceTemplate = tmp.MetaSelect().Find(p => p.name == "template").value;
                }
            }

            // SISO-NSA支持TRP或TIS及TRP–TIS
            if (CommonFunction.JudgmentDataBit((int)TestMode, 2))
            {
                // Bit 2 of TestMode selects the TRP file and bit 3 selects the TIS file; a
                // combined mode creates both. The name also carries the radio type, for example
                // the template id, the timestamp, NR and TRP joined with underscores, plus .gtb.
                dicTestResults[TrpValue] = new t_test_results()
                {
                    id = trpRepotID,
                    name = $"{sisoNsaModel.id}_{timeStamp}_{typeOfTestNsa}_{TrpValue.ToUpper()}.gtb",
                    func_meter_id = task.func_meter_id,
                    path = Path.Combine(testBasePath, TrpValue.ToUpper()),
                    state = (int)TestResultState.Running,
                    create_time = testStartTime,
                };

                // One metaModel instance is shared by both entries. The TRP file must therefore be
                // created before ActiveTestTarget is changed for TIS. CreateFileInitGtb writes the
                // meta at once, and afterwards both dictionary entries see TIS.
                metaModel.ActiveTestTarget = TrpValue.ToUpper();
                dicGtbMetaModel[TrpValue] = metaModel;

                CreateFileInitGtb("TRP", dicTestResults[TrpValue], dicGtbMetaModel[TrpValue]);
            }
            if (CommonFunction.JudgmentDataBit((int)TestMode, 3))
            {
                dicTestResults[TisValue] = new t_test_results()
                {
                    id = tisReportID,
                    name = $"{sisoNsaModel.id}_{timeStamp}_{typeOfTestNsa}_{TisValue.ToUpper()}.gtb",
                    func_meter_id = task.func_meter_id,
                    path = Path.Combine(testBasePath, TisValue.ToUpper()),
                    state = (int)TestResultState.Running,
                    create_time = testStartTime,
                };

                metaModel.ActiveTestTarget = TisValue.ToUpper();
                dicGtbMetaModel[TisValue] = metaModel;

                CreateFileInitGtb("TIS", dicTestResults[TisValue], dicGtbMetaModel[TisValue]);
            }

            // Always reports success when it returns. Lookup or file errors surface as exceptions
            // that InitFile turns into a failed result.
            return new HAL.Interface.Common.ReturnInfo(true);
        }

        /// <summary>
        /// 创建文件对象
        /// </summary>
        /// <param name="gtbSuffix">子文件类别"TRP"/"TIS"</param>
        /// <param name="testResults">测试结果数据模型</param>
        /// <param name="gtbDataModel">测试结果元数据模型</param>
        public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
        {
            // 创建文件夹
            fullPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            // fullPath is overwritten on each call, so after both sides it holds the last file
            // created. The folder is created if it is missing.
            string dirPath = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);

            // The test log is opened under the run folder on each call.
            LogHelper.CreateTestLog(testBasePath);

            // 拷贝文件
            InitGtbFile(fullPath, gtbDataModel);

            // 创建数据库对象
            if (gtbSuffix == "TRP")
                DBObj[TrpValue] = new GtbService(fullPath);
            else
                DBObj[TisValue] = new GtbService(fullPath);
        }

        /// <summary>
        /// 关联被动测试报告
        /// </summary>
        /// <param name="relevaPath">被动的相对报告路径</param>
        /// <param name="testResultsId">主动数据结果的ID</param>
        public void AttachPassiveResult(string relevaPath, string testResultsId)
        {
            // Copies the passive report into the given folder under this run and records a link
            // from the active result to it.
            var sourcePath = sisoNsaModel.publicPart.keyActivePoints.passiveReport;
            var targetPath = Path.Combine(relevaPath, Path.GetFileName(sourcePath));
            var transPath = Path.Combine(Environment.CurrentDirectory, targetPath);
            // CreateDirectory does nothing if the folder already exists, so calling this for both
            // sides is fine.
            Directory.CreateDirectory(Path.GetDirectoryName(transPath));
            FileHelper.CopyFile(sourcePath, transPath);

            // The creation time comes from the registered result with the same file name. If none
            // is found or the text does not parse, the test start time is used.
            if (!DateTime.TryParse(AppService.ResultTestsSelect().Find(o => o.name == Path.GetFileName(transPath))?.createTime, out DateTime createTime))
            {
                createTime = testStartTime;
            }

            // The link stores the relative folder, the directory part of targetPath, and the
            // Active_relevance type. It gets a fresh ID written as 32 hex digits.
            t_result_links links = new t_result_links()
            {
                id = Guid.NewGuid().ToString("N"),
                name = Path.GetFileName(transPath),
                result_id = testResultsId,
                type = (int)GARDENOR.TelriTro.HAL.Interface.Common.Model.ResultInfo.TestMode.Active_relevance,
                path = Path.GetDirectoryName(targetPath),
                create_time = createTime,
            };

            AppService.ResultLinksInsert(links);
        }

        /// <summary>
        /// 初始化GTB文件
        /// </summary>
        /// <param name="gtbPath"></param>
        /// <param name="gtbMetaModel"></param>
        /// <returns></returns>
        public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
        {
            // Creates the result file by copying Component/test.gtb from the working directory. It
            // returns false and leaves the database alone when the copy fails.
            if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath))
                return false;

            // All existing meta rows are removed before the model's rows are inserted, so the
            // copied file keeps none of its own meta.
            using (GtbService gtbService = new GtbService(gtbPath))
            {
                // 删除数据库对象中的Meta
                gtbService.MetaDeleteAll();
                // 创建Meta对象
                gtbService.MetaInsert(gtbMetaModel.GetMeta());
            }

            return true;
        }

        #endregion

        #region ITestCheck

        /// <summary>
        /// 初始化文件数据
        /// </summary>
        /// <returns></returns>
        public HAL.Interface.Common.ReturnInfo InitFile()
        {
            try
            {
                // New IDs, written as 32 hex digits, are made on each call before the files are
                // built. RawData and the result records then carry this run's IDs.
                trpRepotID = Guid.NewGuid().ToString("N");
                tisReportID = Guid.NewGuid().ToString("N");
                return InitTestProcess();
            }
            catch (Exception error)
            {
                // Any exception from file or database setup becomes a failed ReturnInfo carrying
                // its message.
                return new HAL.Interface.Common.ReturnInfo(false, message: error.Message);
            }
        }

        /// <summary>
        /// 检查设备连接
        /// </summary>
        /// <returns>OK返回链接OK，else返回真实错误</returns>
        public HAL.Interface.Common.ReturnInfo CheckConnect()
        {
            // Step1 连接
            var retAll = HAL.LAL.DeviceControl.FactoryDevice.Factory.CheckAllDeviceConnect();
            // Every device must pass the global connection check before the meter for this
            // template is looked up.
            if (!retAll.isOK)
                return retAll;

            // Step2 对SISO-NSA测试设备
            var anritsu8821cAndAnritsu8000a = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetMeterWithTemplateID(Template.GetTemplateID())
                as HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821cAndAnritsu8000a.IAnritsu8821cAndAnritsu8000a;
            // The device returned for the template ID must implement the combined meter interface.
            // If it does not, or if none is returned, the check fails before any address lookup.
            if (anritsu8821cAndAnritsu8000a == null)
                return new HAL.Interface.Common.ReturnInfo(false, message: $"trans0579");

            // The address comes from the configured meter whose device ID matches. Without one, no
            // connection is attempted.
            var addr = CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == anritsu8821cAndAnritsu8000a.GetDeviceID());
            if (addr == null)
                return new HAL.Interface.Common.ReturnInfo(false, 903005, "Not found address where deviceID = " + anritsu8821cAndAnritsu8000a.GetDeviceID());

            return anritsu8821cAndAnritsu8000a.Connect(addr.deviceInfo.Addr);
        }

        /// <summary>
        /// 检查文件数据正确性
        /// </summary>
        /// <returns></returns>
        public HAL.Interface.Common.ReturnInfo CheckFile()
        {
            try
            {
                // 获取混合的频点
                List<double> l = new List<double>();
                // Collects the rb frequency of every enabled point once per condition, then
                // removes duplicates. Three conditions at 1950 give a single 1950 entry.
                foreach (var item in sisoNsaModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!item.isEnabled)
                        continue;

                    foreach (var cond in item.conditions)
                    {
                        l.Add(item.rb.Value);
                    }
                }

                l = l.Distinct().ToList();

                // 获取路损路径
                var ret0 = Algorithm.FileOperation.VnaLoss.GetActiveFuzzyFreqLoss(sisoNsaModel.id, this.TestMode,
                    l, out List<PathLoss> pathLosseValue, out double averageLose);

                if (!ret0.isOK)
                    return ret0;

                // The loaded path loss is kept for OnWritePathloss at the end of a successful run.
                pathLosse = pathLosseValue;

                // 检查 路损频点是否匹配主动频点带宽范围
                var maxFreq = sisoNsaModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).FirstOrDefault().rb;
                var minFreq = sisoNsaModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).LastOrDefault().rb;
                // The check fails only when the point range lies wholly past one end of the path
                // loss list. For example, points from 1700 to 1900 fail against a list whose first
                // entry is 2000.
                if (maxFreq < pathLosse.First().freq || minFreq > pathLosse.Last().freq)
                {
                    return new HAL.Interface.Common.ReturnInfo(false, 300003);
                }

                return new HAL.Interface.Common.ReturnInfo(true);

            }
            catch (Exception error)
            {
                // Exceptions, including those from an empty point or path loss list, become a
                // failed result with the exception message.
                return new HAL.Interface.Common.ReturnInfo(false, message: error.Message);
            }
        }

        /// <summary>
        /// 检查硬件数据正确性
        /// </summary>
        /// <returns></returns>
        public HAL.Interface.Common.ReturnInfo CheckHardware()
        {
            // Always passes; this test does no separate hardware check.
            return new HAL.Interface.Common.ReturnInfo(true);
        }

        /// <summary>
        /// Needs CreateTemplate first. Each call appends to TestSequences rather than rebuilding
        /// it.
        /// </summary>
        public HAL.Interface.Common.ReturnInfo CheckTemplate()
        {
            // 模板检查全在CreateSequence中生成测试点时检查
            return CreateSequences();
        }

        /// <summary>
        /// Runs the pre-test checks in an order each step depends on. The template must be parsed
        /// before the meter can be found by its ID, and the sequence and TestMode must exist before
        /// path loss is loaded. The first failure is returned unchanged.
        /// </summary>
        public ReturnInfo TestCheck()
        {
            // 检查模板
            var ret = CreateTemplate(templateContent);
            // 检查Meter连接情况
            if (!ret.isOK)
            {
                return ret;
            }

            // 连接
            ret = CheckConnect();
            if (!ret.isOK)
            {
                return ret;
            }

            // 模板测试序列测试项初始化
            ret = CheckTemplate();
            if (!ret.isOK)
            {
                return ret;
            }

            // 检查路损文件格式及数据
            ret = CheckFile();
            if (!ret.isOK)
            {
                return ret;
            }
            // 检查参数
            ret = CheckHardware();
            if (!ret.isOK)
            {
                return ret;
            }
            return new ReturnInfo(true);
        }

        #endregion
        #region ITestFunction

        /// <summary>
        /// Same as CheckConnect, plus a log entry on success.
        /// </summary>
        public ReturnInfo ConnectAll()
        {
            // 连接
            var ret = CheckConnect();
            if (!ret.isOK) return ret;
            LogHelper.Test(LogLevel.Info, "Complete ConnectAll", LogDisplay.Record);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Releases every device connection. An exception is reported to TestException as not
        /// retryable and returned with the mapped error code, so callers never see it thrown.
        /// </summary>
        public HAL.Interface.Common.ReturnInfo DisposeAll()
        {
            try
            {
                LogHelper.Test(LogLevel.Info, "Start DisposeAll", LogDisplay.Record);

                // 处理
                var ret = HAL.LAL.DeviceControl.FactoryDevice.Factory.DisposeAllDeviceConnect();
                LogHelper.Test(LogLevel.Info, "Complete DisposeAll", LogDisplay.Record);
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.Error, ex.ToString(), LogDisplay.Record);
                TestException?.Invoke(new ExceptionArgs(
                    TestID,
                    ex.Message,
                    false,
                    this.TestMode,
                    HAL.Interface.Common.CodeList.GetFunctionErrorCode(ex)));
                return new HAL.Interface.Common.ReturnInfo(HAL.Interface.Common.CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        /// <summary>
        /// Shared end of every run. Status is read at entry, decides what EndTest does and what the
        /// TestStatus event reports, and is written back at the end.
        /// </summary>
        public HAL.Interface.Common.ReturnInfo Finish()
        {
            var status = Status;
            LogHelper.Test(LogLevel.Info, "Start Finish", LogDisplay.Record);

            // 归0
            var ret = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetPositionController().Restart(-1);
            // A failed return to the home position is only logged, and cleanup carries on.
            if (!ret.isOK)
            {
                LogHelper.Test(LogLevel.Warn, "Reset:" + ret.message, LogDisplay.Record);
            }

            // 设置基站关机信号
            LogHelper.Test(LogLevel.Debug, "Turn OFF Signal", LogDisplay.Record);
            // The call is turned off and all connections are released before any result file is
            // written.
            HAL.LAL.DeviceControl.FactoryDevice.Factory.GetAr8820cAndAr8000aNsaFunction().TurnOffCall();
            // 处理连接
            DisposeAll();
            // 写测试状态
            HAL.Interface.Common.ReturnInfo endRet = EndTest(status);
            // An EndTest failure is logged, and it is also what Finish returns.
            if (!endRet.isOK)
            {
                LogHelper.Test(LogLevel.Error, "EndTest:" + endRet.message, LogDisplay.Record);
            }

            // Key values are computed for each result file still on disk. After cancel or error
            // EndTest has deleted the folder, so nothing is computed then.
            foreach (var testResult in dicTestResults.Values)
            {
                string resultPath = Path.Combine(Environment.CurrentDirectory, testResult.path, testResult.name);
                if (File.Exists(resultPath))
                {
                    List<IResultModel> results = new List<IResultModel>();
                    Algorithm.GtbManage.GtbDataFR1Nsa gtbDataFR1Nsa = new Algorithm.GtbManage.GtbDataFR1Nsa(resultPath, false);
                    using (var gtb = new GtbService(resultPath))
                    {
                        KeyValueDataHelper.TryCalcKeyValue<Algorithm.KeyValue.ResultModel.ActiveKeyValueResultModel>(gtb, gtbDataFR1Nsa, out results);
                    }
                }
            }


            // 通知
            TestStatus?.Invoke(new EndArgs(status, TestMode, TestID));
            // Puts back the status seen at entry, in case it changed while cleanup ran.
            Status = status;
            LogHelper.Test(LogLevel.Info, "Complete Finish", LogDisplay.Record);
            return endRet;
        }

        /// <summary>
        /// 结束测试
        /// </summary>
        /// <param name="status"></param>
        private HAL.Interface.Common.ReturnInfo EndTest(Base.Interface.ITestProcess.TestStatus status)
        {
            // Successful runs write their results, and Cancel or Error runs remove them. Any other
            // status only shuts down the test log.
            ReturnInfo endRet = new ReturnInfo(true);
            DateTime endTime = DateTime.Now;

            switch (status)
            {
                case Base.Interface.ITestProcess.TestStatus.Successful:

                    // 更新测试完成时间及测试持续时间
                    int startTime = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    int tmpEndTime = TimeStampHelper.ConvertDateTimeInt(endTime);
                    // Start, end and duration are integer timestamps; for example a start of 1000
                    // and an end of 1090 give a duration of 90.
                    int duration = tmpEndTime - startTime;

                    int tmp = 0;
                    // The flag word is built by position: the relevance flag goes to bit 0 and
                    // whether the radio is NR goes to bit 2.
                    tmp = CommonFunction.SetDataBit(tmp, isRelevance, 0);
                    tmp = CommonFunction.SetDataBit(tmp, typeOfTestNsa == TypeOfTestNSA.NR, 2);

                    // Each file gets its own meta update. The two differ only in bit 1, which is
                    // passed as true for the TIS file and false for the TRP file, and the word is
                    // added to ResultInfo.Success.
                    if (DBObj.ContainsKey(TrpValue))
                        DBObj[TrpValue]?.MetaUpdate(startTime, tmpEndTime, duration,
                           HAL.Interface.Common.Model.ResultInfo.Success + CommonFunction.SetDataBit(tmp, false, 1));
                    if (DBObj.ContainsKey(TisValue))
                        DBObj[TisValue]?.MetaUpdate(startTime, tmpEndTime, duration,
                           HAL.Interface.Common.Model.ResultInfo.Success + CommonFunction.SetDataBit(tmp, true, 1));

                    // Result records are inserted into the app database only now, marked
                    // successful. Before this point a run has no database record.
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                    {
                        dicTestResults[TrpValue].state = (int)HAL.Interface.Common.Model.TestResultState.Successful;
                        AppService.TestResultsInsert(dicTestResults[TrpValue]);

                        if (isRelevance)
                        {
                            // With relevance on, the passive report is copied into a passive
                            // folder under that side's subfolder and linked to the record.
                            AttachPassiveResult(Path.Combine(testBasePath, TrpValue.ToUpper(), "passive"), dicTestResults[TrpValue].id);
                        }
                    }

                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                    {
                        dicTestResults[TisValue].state = (int)HAL.Interface.Common.Model.TestResultState.Successful;
                        AppService.TestResultsInsert(dicTestResults[TisValue]);
                        if (isRelevance)
                        {
                            AttachPassiveResult(Path.Combine(testBasePath, TisValue.ToUpper(), "passive"), dicTestResults[TisValue].id);
                        }
                    }

                    // A path loss failure is reported in the return value, but the result rows are
                    // still written.
                    if (!OnWritePathloss().isOK)
                    {
                        endRet = new HAL.Interface.Common.ReturnInfo(false, message: "Write pathloss error");
                    }

                    // Load writes the combined active and passive grid, and None writes the raw
                    // active readings. Any other pattern writes no result rows. Both writers close
                    // the service they are given.
                    if (sisoNsaModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteLoadResultData(DBObj[TrpValue], trpRets, EnumModeType.TRP);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteLoadResultData(DBObj[TisValue], tisRets, EnumModeType.TIS);
                    }
                    else if (sisoNsaModel.publicPart.keyActivePoints.patternResult == "None")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteResultData(DBObj[TrpValue], trpRets);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteResultData(DBObj[TisValue], tisRets);
                    }

                    break;

                // Cancel and Error remove the database records and links, close the files and
                // delete the run folder.
                case Base.Interface.ITestProcess.TestStatus.Cancel:
                case Base.Interface.ITestProcess.TestStatus.Error:

                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                        CancelTest(dicTestResults[TrpValue], DBObj[TrpValue]);
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                        CancelTest(dicTestResults[TisValue], DBObj[TisValue]);

                    if (Directory.Exists(testBasePath))
                        FileHelper.DeleteDirectory(testBasePath);

                    break;
            }

            // The test log is shut down on every path, including statuses that match no case
            // above.
            LogHelper.ShutDownTestLog();

            return endRet;
        }

        /// <summary>
        /// 取消当前测试结果
        /// </summary>
        /// <param name="testResults"></param>
        /// <param name="gtbService"></param>
        public void CancelTest(t_test_results testResults, GtbService gtbService)
        {
            // The folder removed is the parent of the result path, which is the run folder. For
            // example Result/F/id_ts/TRP gives Result/F/id_ts.
            var tempResult = AppService.ResultTestsSelect().Find(p => p.id == testResults.id);

            var path = Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, testResults.path));
            // Records and links go first. The log and the file are then closed before the folder
            // is deleted, so no open handle is left inside it.
            AppService.TestResultsDelect(testResults.id);
            AppService.ResultLinksDelectWithResultID(testResults.id);

            LogHelper.ShutDownTestLog();
            gtbService.Close();

            if (Directory.Exists(path))
                FileHelper.DeleteDirectory(path);
        }

        /// <summary>
        /// 初始化测试环境
        /// </summary>
        public HAL.Interface.Common.ReturnInfo Init()
        {
            // Loads the template into the meter and then homes the positioner.
            ReturnInfo ret = new ReturnInfo(false);
            while (true)
            {
                try
                {
                    LogHelper.Test(LogLevel.Info, "Start IniMeter", LogDisplay.Record);
                    // A meter failure asks the TestException handler what to do. With no handler
                    // the loop stops with an error, an isOK answer means manual cancel, and any
                    // other answer retries the load.
                    ret = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetAr8820cAndAr8000aNsaFunction().InitTemplate(templateContent);
                    if (!ret.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "IniLowerMachine:" + ret.message, LogDisplay.Record);
                        var rets = TestException?.Invoke(new ExceptionArgs(
                            TestID,
                            ret.message,
                            true,
                            this.TestMode,
                            ret.errorCode));
                        if (rets == null)
                        {
                            LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.Record);
                            ret = new HAL.Interface.Common.ReturnInfo(false, message: "not exception procss");
                            break;
                        }
                        else if (rets.isOK)
                        {
                            ret = new HAL.Interface.Common.ReturnInfo(false, message: "manual cancel");
                            break;
                        }
                        else continue;
                    }
                    else
                    {
                        LogHelper.Test(LogLevel.Info, "Complete IniMeter", LogDisplay.Record);
                    }

                    // 归位点
                    LogHelper.Test(LogLevel.Info, "Start ResetPosition", LogDisplay.Record);
                    // A homing failure is reported as not retryable and ends the loop, returning
                    // that failure.
                    ret = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetPositionController().Restart(-1);
                    if (!ret.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "Reset:" + ret.message, LogDisplay.Record);

                        // 弹出
                        TestException?.Invoke(new ExceptionArgs(
                            TestID,
                            ret.message,
                            false,
                            this.TestMode,
                            ret.errorCode));
                        break;
                    }

                }
                catch (Exception error)
                {
                    // Exceptions follow the same three-way rule as a meter failure, with the
                    // unknown error code.
                    var rets = TestException?.Invoke(new ExceptionArgs(
                            TestID,
                            error.Message,
                            true,
                            this.TestMode,
                            HAL.Interface.Common.CodeList.Common_UnknownError));
                    if (rets == null)
                    {
                        LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.Record);
                        ret = new HAL.Interface.Common.ReturnInfo(false, message: error.Message);
                        break;
                    }
                    else if (rets.isOK)
                    {
                        ret = new HAL.Interface.Common.ReturnInfo(false, message: error.Message);
                        break;
                    }
                    else continue;
                }
                // Reached only when both steps succeed. The cursor is reset so Launch starts at
                // the first point.
                TestPointPlace = 0;
                ret = new HAL.Interface.Common.ReturnInfo(true);
                break;
            }

            return ret;
        }

        /// <summary>
        /// 初始化下位机
        /// </summary>
        public HAL.Interface.Common.ReturnInfo IniLowerMachine()
        {
            // Connects all devices and then sets the switch link.
            LogHelper.Test(LogLevel.Info, "Start IniLowerMachine", LogDisplay.Record);
            // 初始化测试设备(基站)
            var ret = ConnectAll();
            if (!ret.isOK)
            {
                // A connection failure is reported as retryable, but this method returns at once,
                // and Launch ends the run as Error.
                LogHelper.Test(LogLevel.Error, "ConnectAll:" + ret.message, LogDisplay.Record);
                TestException?.Invoke(new ExceptionArgs(
                    TestID,
                    ret.message,
                    true,
                    this.TestMode,
                    ret.errorCode));
                return ret;
            }

            // 重置开关
            if (TestMode == EnumModeType.TRP)
                ret = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TRP, 0);
            else
                ret = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TIS, 0);

            if (!ret.isOK) return ret;

            LogHelper.Test(LogLevel.Info, "Complete ResetPosition", LogDisplay.Record);

            return new HAL.Interface.Common.ReturnInfo(true);
        }

        /// <summary>
        /// 转台定位
        /// </summary>
        /// <param name="testPoint"></param>
        /// <returns></returns>
        private HAL.Interface.Common.ReturnInfo PositioningMovement(FR1NsaSisoTestPoint testPoint)
        {
            // The polarization is set first, then turntable and antenna move together.
            var ret = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            if (!ret.isOK) return ret;
            double phi = 0;
            // The configured controller for the turntable's device ID must exist and its direction
            // must parse as an integer. Otherwise this throws, and Launch ends the run as Error.
            if (int.Parse(CfgSetting.Setting.Equipment.controllers.FirstOrDefault(i => i.deviceInfo.ID == HAL.LAL.DeviceControl.FactoryDevice.Factory.GetTurntable().GetDeviceID()).extension.direction) == 0)
            {
                // 正转
                phi = testPoint.PhiTarget;
            }
            else
            {
                // 反转
                phi = 360 - testPoint.PhiTarget;
            }
            return HAL.LAL.DeviceControl.FactoryDevice.Factory.GetPositionController().PositioningMovement(
                phi,
                testPoint.ThetaTarget);
        }

        /// <summary>
        /// 将测试信息设置到基站中
        /// </summary>
        /// <returns></returns>
        private HAL.Interface.Common.ReturnInfo SetTestInfoToMeter(FR1NsaSisoTestPoint testPoint, bool isCall = true)
        {
            // Each stage must succeed in turn: schedule type, test environment, signal on, then
            // DUT attach. On any failure the handler is asked; unless it answers isOK, the loop
            // starts again from the schedule type.
            ReturnInfo ret = new ReturnInfo(false);
            LogHelper.Test(LogLevel.Info, $"Start set {typeOfTestNsa} {testPoint.testType} test info to mter", LogDisplay.Record);
            var anritsu8821cAndAnritsu8000a = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetAr8820cAndAr8000aNsaFunction();
            // 设置调度类型
            while (true)
            {
                // LTE radio schedules on the point's LTE downlink channel; any other radio type
                // uses the NR channel.
                ret = typeOfTestNsa == TypeOfTestNSA.LTE ? anritsu8821cAndAnritsu8000a.SetLTEScheduleType(testPoint.dlChannelLTE) :
                                                           anritsu8821cAndAnritsu8000a.SetNRScheduleType(testPoint.dlChannelNR);
                if (!ret.isOK)
                {
                    var rets = TestErr(ret.errorCode, $"Set schedule type error:{ret.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                    if (rets.isOK) return new ReturnInfo(false, message: "Manually cancel");
                    continue;
                }

                // 设置测试环境
                ret = testPoint.testType == EnumModeType.TIS ? anritsu8821cAndAnritsu8000a.SetTisEnv(typeOfTestNsa, 2) :
                                                                        anritsu8821cAndAnritsu8000a.SetTrpEnv(typeOfTestNsa, 2);
                if (!ret.isOK)
                {
                    var rets = TestErr(ret.errorCode, $"Set test environment error:{ret.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                    if (rets.isOK) return new ReturnInfo(false, message: "Manually cancel");
                   
                    continue;
                }
                // 设置开机信号
                LogHelper.Test(LogLevel.Debug, "Turn ON Signal", LogDisplay.Record);
                ret = anritsu8821cAndAnritsu8000a.TurnOnCall();
                if (!ret.isOK)
                {
                    var rets = TestErr(ret.errorCode, $"Turn ON Signal unsuccessful:{ret.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                    if (rets.isOK) return new ReturnInfo(false, message: "Manually cancel");
                    continue;
                }

                // 等待2s再设置attach
                CommonFunction.DoBusyWait(2000);
                // 设置attach
                LogHelper.Test(LogLevel.Debug, "Connect DUT", LogDisplay.Record);
                // Attach happens only after a fixed 2000 ms wait that follows turning the signal
                // on.
                ret = anritsu8821cAndAnritsu8000a.Reconnect(3);
                if (!ret.isOK)
                {
                    var rets = TestErr(ret.errorCode, $"Connect dut unsuccessful:{ret.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                    if (rets.isOK) return new ReturnInfo(false, message: "Manually cancel");
                    continue;
                }

                // StartCall runs only when isCall is set, and Launch always passes true. Its
                // result is not checked.
                if (isCall)
                {
                    anritsu8821cAndAnritsu8000a.StartCall();
                }
                // 成功则跳出循环
                return new ReturnInfo(true);
            }
        }

        /// <summary>
        /// 获取记录数据
        /// </summary>
        /// <returns></returns>
        private HAL.Interface.Common.ReturnInfo DataOutput(FR1NsaSisoTestPoint testPoint)
        {
            // 数据接收，频谱分析仪记录值
            double ulAtt = 0;
            // Takes measureCount readings at the current point, averages them and turns the
            // average into an active result.
            double dlAtt = 0;
            ReturnInfo ret = new ReturnInfo(false);
            LogHelper.Test(LogLevel.Info, $"Start reading {testPoint.testType} data", LogDisplay.Record);
            var anritsu8821cAndAnritsu8000a = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetAr8820cAndAr8000aNsaFunction();
            List<double> values = new List<double>(testPoint.measureCount);
            List<double> noise = new List<double>();

            int inputLever = 0;
            int outputLever = 0;

            // The input and output levels are chosen once by radio, the 4G values for LTE and the
            // 5G values otherwise, and are passed to both read calls.
            if (typeOfTestNsa == TypeOfTestNSA.LTE)
            {
                inputLever = sisoNsaModel.publicPart._4gDefaultInputLevel.Value;
                outputLever = sisoNsaModel.publicPart._4gOutputLevel.Value;
            }
            else
            {
                inputLever = sisoNsaModel.publicPart._5gDefaultInputLevel.Value;
                outputLever = sisoNsaModel.publicPart._5gOutputLevel.Value;

            }


            for (int i = 0; i < testPoint.measureCount; i++)
            {
                double val = 0;

                // 主动，测量前读取: 3次异常重连
                if (testPoint.testType == EnumModeType.TIS)
                {
                    // TIS reads EIS using the template's search limits, step, precision and
                    // thresholds. The timeout is converted from seconds to milliseconds.
                    ret = anritsu8821cAndAnritsu8000a.ReadEis(typeOfTestNsa, sisoNsaModel.publicPart.triggerLTE.isTrigger, sisoNsaModel.publicPart.maximumnumberofsubframesforSearch.Value,
                        sisoNsaModel.publicPart.minimumnumberofsubframesforSearch.Value, inputLever, outputLever,
                        sisoNsaModel.publicPart.searchStepSize.Value, sisoNsaModel.publicPart.searchPrecision.Value, sisoNsaModel.publicPart.measurementTimeout.Value * 1000, sisoNsaModel.publicPart.blerorTLRiskThreshold.Value, sisoNsaModel.publicPart.blerorThroughputLoss.Value, ref val, 3);
                }
                else
                {
                    ret = anritsu8821cAndAnritsu8000a.ReadEirp(typeOfTestNsa, inputLever, outputLever, ref val, 3);
                }

                // The attenuations are also chosen by radio, from the LTE or NR uplink and
                // downlink values.
                if (typeOfTestNsa == TypeOfTestNSA.LTE)
                {
                    ulAtt = sisoNsaModel.publicPart.lteULAttenuation.Value;
                    dlAtt = sisoNsaModel.publicPart.lteDLAttenuation.Value;
                }
                else
                {
                    ulAtt = sisoNsaModel.publicPart.nrULAttenuation.Value;
                    dlAtt = sisoNsaModel.publicPart.nrDLAttenuation.Value;
                }


                // 记录噪声值
                noise.Add(val);

                // SISO-NSA类型补偿的环损
                val = testPoint.testType == EnumModeType.TRP ? val + dlAtt : val - ulAtt;

                // A failed read ends the loop before its value is kept.
                if (!ret.isOK) break;

                // A successful read that still carries a message is logged with the channels and
                // angles, and its value is kept.
                if (!ret.message.IsNullOrWhiteSpace())
                {
                    LogHelper.Test(LogLevel.Error, $"MeterGetData({testPoint.testType}):{ret.message} {{lteChannel:{testPoint.dlChannelLTE},nrChannel:{testPoint.dlChannelNR},thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}", LogDisplay.Record);
                }

                values.Add(val);
            }

            // An isOK answer from the handler becomes Manually cancel, which Launch treats as
            // cancel. Anything else, including no handler, returns Continue, and Launch retries
            // the point.
            if (!ret.isOK)
            {
                var choose = TestErr(ret.errorCode, $"MeterGetData:{ret.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                if (choose != null && choose.isOK)
                    return new ReturnInfo(false, message: "Manually cancel");
                return new ReturnInfo(false, message: "Continue");
            }

            LogHelper.Test(LogLevel.Info, $"Complete reading {testPoint.testType} data", LogDisplay.Record);

            double testValueReal = 0;
            double testValueImag = 0;
            // The average of the compensated values is converted, with phase 0, into real and
            // imaginary parts. An invalid real part rejects the point with no message, so Launch
            // retries it.
            Algorithm.Common.Utils.ChangeLogPhaseToComplex(ref testValueReal, ref testValueImag, values.Average(), 0);

            if (CommonFunction.IsInvalidMeasuredResult(testValueReal)) return new ReturnInfo(false);

            HAL.Interface.Common.Model.TestResultData testResultData = new HAL.Interface.Common.Model.TestResultData()
            {
                values = new List<double>(),
                freq = testPoint.Freq
            };
            testResultData.values.Add(testValueReal);
            testResultData.values.Add(testValueImag);
            testResultData.phiAngle = testPoint.PhiTarget;
            testResultData.thetaAngle = testPoint.ThetaTarget;
            testResultData.polar = testPoint.PolarTarget;

            var model = sisoNsaModel;

            // The passive frequency comes from the template point whose rb exactly equals this
            // point's frequency. CalcActiveResult uses it, together with the passive report and
            // the test type, to compute the result.
            var passiveFreq = model.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq).passive.Value;
            var activeResultModel = Algorithm.KeyValue.ActiveResultCalc.CalcActiveResult(new Algorithm.KeyValue.ActiveCalcParam
            {
                activeId = sisoNsaModel.id,
                passivePath = sisoNsaModel.publicPart.keyActivePoints.passiveReport,
                testValue = testResultData,
                type = testPoint.testType,
                passiveFreq = passiveFreq,

            });

            activeResultModel.meterReading = noise.Average();
            // meterAtt records the attenuation that was applied: downlink for TRP and uplink for
            // TIS.
            activeResultModel.meterAtt = testPoint.testType == EnumModeType.TRP ? dlAtt : ulAtt;

            double real = 0;
            double imag = 0;
            // The computed test result is converted and checked the same way. That result, not the
            // raw average, is sent to RawData and stored.
            Algorithm.Common.Utils.ChangeLogPhaseToComplex(ref real, ref imag, activeResultModel.testResult, 0);

            if (CommonFunction.IsInvalidMeasuredResult(real)) return new ReturnInfo(false);

            testResultData.values.Clear();
            testResultData.values.Add(real);
            testResultData.values.Add(imag);
            OnRawData(testPoint, real, imag);
            // The success or failure of storing the result becomes this point's outcome.
            return OnSaveRawData(activeResultModel);
        }

        public ReturnInfo ConnectDUT()
        {
            // Reattaches the DUT before each point. A failure message is returned with the prefix
            // ConnectDUT Failing.
            LogHelper.Test(LogLevel.Debug, "Try to ConnectDUT", LogDisplay.Record);

            // 设置attach
            var ret = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetAr8820cAndAr8000aNsaFunction().Reconnect(3);
            if (ret.isOK)
            {
                LogHelper.Test(LogLevel.Debug, "ConnectDUT Success", LogDisplay.Record);
                return new ReturnInfo(true);
            }

            LogHelper.Test(LogLevel.Debug, "ConnectDUT Failing:" + ret.message, LogDisplay.Record);
            ret.message = "ConnectDUT Failing:" + ret.message;

            return ret;
        }

        #endregion

        /// <summary>
        /// 开始测试
        /// </summary>
        /// <returns></returns>
        public HAL.Interface.Common.ReturnInfo Launch()
        {
            // Runs on the worker thread. If either setup step fails, the run ends as Error through
            // Finish.
            try
            {
                // 如果初始化环境失败了，则弹出
                var ret = IniLowerMachine();
                if (!ret.isOK)
                {
                    Status = Base.Interface.ITestProcess.TestStatus.Error;
                    Finish();
                    return ret;
                }

                ret = Init();
                if (!ret.isOK)
                {
                    Status = Base.Interface.ITestProcess.TestStatus.Error;
                    Finish();
                    return ret;
                }

                // testPoint advances only after a successful read. Every continue below therefore
                // retries the same point, starting again from positioning.
                FR1NsaSisoTestPoint testPoint = MoveToNextTestPoint() as FR1NsaSisoTestPoint;
                while (testPoint != null)
                {
                    // 定位
                    if (!(ret = PositioningMovement(testPoint)).isOK)
                    {
                        // No handler or an isOK answer cancels the run. Otherwise the loop waits
                        // 1000 ms and retries this point.
                        var choose = TestErr(ret.errorCode, "PositioningMovement:" + ret.message);
                        if (choose == null || choose.isOK)
                        {
                            Status = Base.Interface.ITestProcess.TestStatus.Cancel;
                            Finish();
                            return ret;
                        }
                        // 定位失败则等待1s
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    // 连接
                    if (!(ret = ConnectDUT()).isOK)
                    {
                        // Here a non-isOK answer retries from positioning, and an isOK answer
                        // cancels the run.
                        if (!TestErr(ret.errorCode, ret.message).isOK)
                        {
                            LogHelper.Test(LogLevel.Info, "Try to connect dut", LogDisplay.Record);
                            continue;
                        }
                        else
                        {
                            Status = Base.Interface.ITestProcess.TestStatus.Cancel;
                            LogHelper.Test(LogLevel.Info, "Manual canel test", LogDisplay.Record);
                            Finish();
                            return ret;
                        }
                    }

                    // 设置
                    if (!SetTestInfoToMeter(testPoint, true).isOK)
                    {
                        // SetTestInfoToMeter returns failure only after a manual cancel at one of
                        // its stages, and this maps it to Error.
                        Status = Base.Interface.ITestProcess.TestStatus.Error;
                        Finish();
                        return ret;
                    }

                    // 记录
                    if (!(ret = DataOutput(testPoint)).isOK)
                    {
                        // Only the exact message Manually cancel cancels the run. Any other
                        // failure waits 1000 ms and retries.
                        if (ret.message == "Manually cancel")
                        {
                            Status = Base.Interface.ITestProcess.TestStatus.Cancel;
                            Finish();
                            return ret;
                        }
                        // 记录点失败则等待1s
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    // 切换下一点位
                    testPoint = MoveToNextTestPoint() as FR1NsaSisoTestPoint;

                    // A 1000 ms pause follows each completed point before the next move.
                    CommonFunction.DoBusyWait(1000);
                }

                // Reached once MoveToNextTestPoint returns null after the last point.
                Status = Base.Interface.ITestProcess.TestStatus.Successful;
                ret = Finish();
                return ret;

            }
            catch (ThreadAbortException)
            {
                // Thread.Abort from Cancel or EmergencyStop ends up here. Finish runs with Cancel,
                // and the runtime raises the abort again when this block ends.
                LogHelper.Test(LogLevel.Info, "Manually cancel the test", LogDisplay.Local);
                Status = Base.Interface.ITestProcess.TestStatus.Cancel;
                Finish();
                return new ReturnInfo(true);
            }
            catch (Exception error)
            {
                // Any other exception is reported as not retryable, and the run ends as Error with
                // the mapped code.
                LogHelper.Test(LogLevel.Error, error.ToString(), LogDisplay.Record);
                OnTestException(error.Message, false, HAL.Interface.Common.CodeList.GetFunctionErrorCode(error));
                Status = Base.Interface.ITestProcess.TestStatus.Error;
                Finish();
                return new ReturnInfo(false, HAL.Interface.Common.CodeList.GetFunctionErrorCode(error), error.Message);
            }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Initialized()
        {
            // Creates the result files and resets the cursor. It needs the template and TestMode,
            // so it comes after TestCheck.
            var ret = InitFile();
            if (!ret.isOK)
            {
                return ret;
            }

            TestPointPlace = 0;

            return new ReturnInfo(true);
        }

        /// <summary>
        /// 重新开始测试，用于那些部分数据因为无线信道状态不满足的情况
        /// </summary>
        /// <param name="testID"></param>
        /// <returns></returns>
        [Obsolete("废弃")]
        public HAL.Interface.Common.ReturnInfo InitiAnewTest(string testID)
        {
            // Always fails.
            return new ReturnInfo(false);
        }

        /// <summary>
        /// 移动测试点并获取该点
        /// </summary>
        /// <returns>当前有效点</returns>
        public ITestPoint MoveToNextTestPoint()
        {
            // Returns the point at the cursor and then advances it, or returns null past the end.
            // The cursor starts at -1, so Init or Initialized must set it to 0 first.
            if (TestSequences.Count > TestPointPlace)
            {
                return TestSequences[TestPointPlace++];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 创建测试序列集合
        /// </summary>
        public HAL.Interface.Common.ReturnInfo CreateSequences()
        {
            // Needs CreateTemplate first. Besides building points, it sets TestMode, the radio
            // type and isRelevance.
            if (sisoNsaModel == null) return new ReturnInfo(false, message: "Template not initialization");

            try
            {
                switch (sisoNsaModel.id)
                {
                    case "009013001":

                        EnumModeType tmp = EnumModeType.Null;
                        // Each part of testType split on an ampersand is lowercased, cast and
                        // combined with OR, so trp&tis yields TRP and TIS together.
                        foreach (var testType in sisoNsaModel.publicPart.testType.Split('&'))
                        {
                            tmp |= Algorithm.Common.Utils.CastEnumStrToLower<EnumModeType>(testType.ToLower());
                        }

                        TestMode = tmp;
                        // The radio type selects LTE or NR in meter setup, in the levels and
                        // attenuations, and in the file names.
                        typeOfTestNsa = Algorithm.Common.Utils.CastEnumStr<TypeOfTestNSA>(sisoNsaModel.publicPart.testRadio, true);
                        // The Load pattern needs the passive report file to exist. When it does,
                        // relevance is switched on, and EndTest then attaches the report.
                        if (sisoNsaModel.publicPart.keyActivePoints.patternResult == "Load")
                        {
                            if (!File.Exists(sisoNsaModel.publicPart.keyActivePoints.passiveReport))
                            {
                                return new ReturnInfo(false, 400004, "trans0099");
                            }
                            isRelevance = true;
                        }

                        #region key
                        if (sisoNsaModel.publicPart.keyActivePoints == null)
                        {
                            return new ReturnInfo(false, 300000);
                        }

                        // i counts only points that pass the filters, so the k-th kept point takes
                        // the k-th downlink channel from both band lists.
                        int i = 0;
                        foreach (var item in sisoNsaModel.publicPart.keyActivePoints.freqPoints)
                        {
                            if (!item.isEnabled)
                                continue;

                            // Filtering applies only when TestMode is a single side; a combined
                            // mode keeps both directions.
                            if (TestMode == EnumModeType.TRP && item.direction.ToUpper() == "RX")
                            {
                                continue;
                            }
                            else if (TestMode == EnumModeType.TIS && item.direction.ToUpper() == "TX")
                            {
                                continue;
                            }

                            var dl_chanleLTE = sisoNsaModel.publicPart._4gBand.rxValue[i].chan;
                            var dl_chanleNR = sisoNsaModel.publicPart.frBand.rxValue[i].chan;

                            i = i + 1;
                            foreach (var cond in item.conditions)
                            {
                                FR1NsaSisoTestPoint testPoint = new FR1NsaSisoTestPoint();
                                // Channel strings must be integers. A parse error is caught below
                                // and returned as a create-sequence error.
                                testPoint.dlChannelLTE = int.Parse(dl_chanleLTE);
                                testPoint.dlChannelNR = int.Parse(dl_chanleNR);

                                testPoint.Freq = item.rb.Value;
                                // A measure count of 0 or less falls back to 1.
                                testPoint.measureCount = sisoNsaModel.publicPart.keyActivePoints.measureCount > 0 ?
                                    sisoNsaModel.publicPart.keyActivePoints.measureCount : 1;
                                // Each condition makes one point: the turntable angle becomes phi
                                // and the antenna angle becomes theta.
                                testPoint.PhiTarget = cond.turntableAngle.Value;
                                testPoint.ThetaTarget = cond.antennaAngle.Value;
                                // The text phi in any letter case gives PHI polarization; any
                                // other text gives THETA.
                                testPoint.PolarTarget = cond.antennaPolarization.ToLower() == "phi" ? HAL.Interface.DCL.Interface.Controllers.Polar.PHI : HAL.Interface.DCL.Interface.Controllers.Polar.THETA;
                                // The test type is TRP only when the direction is exactly Tx; any
                                // other spelling yields TIS.
                                testPoint.testType = item.direction == "Tx" ? EnumModeType.TRP : EnumModeType.TIS;

                                this.TestSequences.Add(testPoint);
                            }
                        }



                        #endregion

                        // A sequence with no points counts as a failure.
                        if (TestSequences.Count == 0)
                        {
                            return new ReturnInfo(false, 300000);
                        }



                        break;
                    default:
                        // Only the template id this class handles is accepted. Any other id is
                        // logged and rejected.
                        LogHelper.DebugSys("Template Error", LogDisplay.Record);
                        return new ReturnInfo(false, message: "template error in active createsequences");
                }
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, message: "createsequences error in active:" + ex.Message);
            }

            return new ReturnInfo(true);
        }

        /// <summary>
        /// The template text, set by the constructor or CreateTemplate. It is written into the file
        /// meta and sent to the meter by Init.
        /// </summary>
        private string templateContent = string.Empty;

        /// <summary>
        /// The parsed template. It stays null until CreateTemplate succeeds, and most members read
        /// it without a null check.
        /// </summary>
        private FrNsaSisoAnritsu8821C8000ADefalultModel sisoNsaModel = null;

        /// <summary>
        /// 创建模板方法
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public ReturnInfo CreateTemplate(string content)
        {
            // The content is kept even when it is rejected below.
            templateContent = content;
            // The id is read through the base template first. Only the same id as the TID
            // attribute of this class is parsed into the full model.
            string si = TemplateBase.CreatNewModel(content).id;
            switch (si)
            {
                case "009013001":
                    {
                        sisoNsaModel = FrNsaSisoAnritsu8821C8000ADefalultModel.CreatNewModel(content);
                        break;
                    }
                default:
                    return new ReturnInfo(false, message: "content is not active template content");
            }

            if (sisoNsaModel == null) return new ReturnInfo(false, message: "content error");


            EnumModeType tmp = EnumModeType.Null;
            // TestMode and relevance are derived here in the same way as in CreateSequences, which
            // additionally sets the radio type.
            foreach (var testType in sisoNsaModel.publicPart.testType.Split('&'))
            {
                tmp |= Algorithm.Common.Utils.CastEnumStrToLower<EnumModeType>(testType.ToLower());
            }

            TestMode = tmp;
            if (sisoNsaModel.publicPart.keyActivePoints.patternResult == "Load")
            {
                if (!File.Exists(sisoNsaModel.publicPart.keyActivePoints.passiveReport))
                {
                    return new ReturnInfo(false, message: "trans0099");
                }
                isRelevance = true;
            }
            return new HAL.Interface.Common.ReturnInfo(true);
        }

        // 当前线程是否已经启动
        private bool isWorkerRun = false;

        /// <summary>
        /// 启动测试线程开始测试
        /// </summary>
        public HAL.Interface.Common.ReturnInfo StartTest()
        {
            // isWorkerRun blocks a second start while the worker runs, and the worker clears it in
            // a finally block when Launch returns.
            try
            {
                if (!isWorkerRun)
                {
                    // Whichever runs last, this or InitTestProcess, sets the start time that
                    // EndTest uses for the duration.
                    testStartTime = DateTime.Now;
                    testWorker = new Thread(() => { try { Launch(); } finally { isWorkerRun = false; } }) { IsBackground = true, };
                    isWorkerRun = true;
                    testWorker.Start();
                    // Status is set to Started after the thread has begun, so the worker may
                    // already be running when the event fires.
                    Status = Base.Interface.ITestProcess.TestStatus.Started;
                    LogHelper.Test(LogLevel.Info, "PrcessCtrl:StartTest", LogDisplay.Record);
                    TestStatus?.Invoke(new EndArgs(
                        Status,
                        TestMode,
                        TestID));
                    return new HAL.Interface.Common.ReturnInfo(true);
                }
                else return new ReturnInfo(false, message: "Test was start");
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, message: ex.Message);
            }
        }

        /// <summary>
        /// 使测试线程停止执行
        /// </summary>
        public HAL.Interface.Common.ReturnInfo EmergencyStop()
        {
            // Sets Stopped and then aborts the worker until it is no longer alive.
            if (testWorker == null) return new HAL.Interface.Common.ReturnInfo(false);

            Status = Base.Interface.ITestProcess.TestStatus.Stopped;

            while (testWorker.IsAlive)
            {
                try
                {
                    testWorker.Abort();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception)
                {
                    // If Abort throws, as the runtime does for a suspended thread, the thread is
                    // resumed and the abort is tried again after 50 ms. There is no limit on
                    // attempts.
                    if ((testWorker.ThreadState & System.Threading.ThreadState.Suspended) == System.Threading.ThreadState.Suspended)
                    {
                        LogHelper.Test(LogLevel.Info, "PrcessCtrl:EmergencyStop", LogDisplay.Record);
                        testWorker?.Resume();
                    }
                    // 等待50毫秒
                    HAL.Interface.Common.CommonFunction.DoBusyWait(50);
                    continue;
                }
                break;
            }
            // The event reports the status current at this point; Finish on the worker may change
            // it.
            TestStatus?.Invoke(new EndArgs(
                Status,
                TestMode,
                TestID));
            return new HAL.Interface.Common.ReturnInfo(true);
        }

        /// <summary>
        /// 使测试线程继续执行
        /// </summary>
        public HAL.Interface.Common.ReturnInfo Resume()
        {
            // Thread.Resume on a thread that is not suspended throws. The exception is returned as
            // a failed result.
            try
            {
                if (testWorker == null) return new HAL.Interface.Common.ReturnInfo(false);

                Status = Base.Interface.ITestProcess.TestStatus.Started;
                testWorker.Resume();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Resume", LogDisplay.Record);
                TestStatus?.Invoke(new EndArgs(
                    Status,
                    TestMode,
                    TestID));
                return new HAL.Interface.Common.ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, message: ex.Message);
            }
        }

        /// <summary>
        /// 	使测试线程立即终止执行
        /// </summary>
        public HAL.Interface.Common.ReturnInfo Cancel()
        {
            // Uses the same abort loop as EmergencyStop, limited by the counter to 100 tries.
            if (testWorker == null) return new HAL.Interface.Common.ReturnInfo(false);

            int tmp = 100;
            while (testWorker.IsAlive && tmp-- > 0)
            {
                try
                {
                    testWorker.Abort();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception)
                {
                    if ((testWorker.ThreadState & System.Threading.ThreadState.Suspended) == System.Threading.ThreadState.Suspended)
                    {
                        testWorker?.Resume();
                    }
                    // 等待50毫秒
                    HAL.Interface.Common.CommonFunction.DoBusyWait(50);
                    continue;
                }
                break;
            }

            // Status becomes Cancel, and the result is success, whenever the counter is not 0
            // after the loop.
            if (tmp != 0)
            {
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Cancel", LogDisplay.Record);
                Status = Base.Interface.ITestProcess.TestStatus.Cancel;
            }

            return new HAL.Interface.Common.ReturnInfo(tmp != 0);
        }

        /// <summary>
        /// 挂起
        /// </summary>
        public HAL.Interface.Common.ReturnInfo Suspend()
        {
            try
            {
                if (testWorker == null) return new HAL.Interface.Common.ReturnInfo(false);

                // Status is set before the worker is suspended. The worker stays paused until
                // Resume, Cancel or EmergencyStop.
                Status = Base.Interface.ITestProcess.TestStatus.Suspended;
                testWorker?.Suspend();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Suspend", LogDisplay.Record);
                TestStatus?.Invoke(new EndArgs(
                    Status,
                    TestMode,
                    TestID));
                return new HAL.Interface.Common.ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, message: ex.Message);
            }
        }
    }
}
