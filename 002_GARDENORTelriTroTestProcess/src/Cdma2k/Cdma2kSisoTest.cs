/*
 * Runs a Cdma2k single-channel active test, from template text to stored result files. The
 * template ID picks one of two tester models. TestCheck parses the template, connects the meter,
 * expands the enabled frequency points into an ordered list of test points and fetches path loss.
 * Initialized then creates one GTB result file for each selected TRP/TIS mode and keeps it open in
 * DBObj. StartTest runs Launch on a background thread, which positions the turntable and reads the
 * meter point by point into trpRets and tisRets. Finish and EndTest then save or remove
 * everything, depending on the final Status.
 */
using GARDENOR.TelriTro.Algorithm;
using GARDENOR.TelriTro.Algorithm.KeyValue;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.FileOperation;
using GARDENOR.TelriTro.Algorithm.GtbManage;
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
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.TestProcess.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NewTestStatus = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.Cdma2k
{
    /// <summary>
    /// Cdma2k单通道测试流程
    /// </summary>
    [TIDAttribute("008004001", "008002001")]
    public class Cdma2kSisoTest : IDataAction, IDataBaseProcess, ITestCheck,
        ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {

        /// <summary>
        /// Test Transmit power constant.
        /// Test Transmit Power、 Test Input Sensitivity
        /// </summary>
        public const string TrpValue = "trp";

        /// <summary>
        /// Test Input sensitivity constant.
        /// </summary>
        public const string TisValue = "tis";


        /// <summary>
        /// Fresh 32-character GUIDs set by InitFile. They become the ids of the TRP and TIS result
        /// records and tag every RawData event with the report it belongs to.
        /// </summary>
        private string trpRepotID = "";
        private string tisReportID = "";


        /// <summary>
        /// 测试开始时间
        /// </summary>
        public DateTime testStartTime { get; private set; }


        /// <summary>
        /// 测试项ID
        /// </summary>
        public string TestID { get; private set; } = string.Empty;

        /// <summary>
        /// 测试db文件
        /// </summary>
        public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// 测试db服务
        /// </summary>
        private Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();

        /// <summary>
        /// 测试模式
        /// </summary>
        public EnumModeType TestMode { get; private set; }

        /// <summary>
        /// 测试进度监听事件
        /// </summary>
        public event Action<RawDataArgs> RawData;

        /// <summary>
        /// 测试过程异常停机监听事件
        /// </summary>
        public event Func<ExceptionArgs, ReturnInfo> TestException;
        /// <summary>
        /// 测试状态
        /// </summary>
        public event Action<EndArgs> TestStatus;

        /// <summary>
        /// 当前测试状态
        /// </summary>
        public TestStatus Status { get; private set; }

        /// <summary>
        /// 当前测试点
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;
        /// <summary>
        /// 当前模版类
        /// </summary>
        public ITemplate Template => activeModel;

        /// <summary>
        /// 测试序列列表
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();

        /// <summary>
        /// 测试theta角列表
        /// </summary>
        [Obsolete("Active tests do not use this attribute")]
        public List<double> ThetaList { get; private set; } = null;

        /// <summary>
        /// 测试phi角列表
        /// </summary>
        [Obsolete("Active tests do not use this attribute")]
        public List<double> PhiList { get; private set; } = null;

        /// <summary>
        /// Path loss entries that VnaLoss returns in CheckFile. CheckFile's frequency range check
        /// uses them, and OnWritePathloss writes them into every result file at a normal end.
        /// </summary>
        private List<PathLoss> pathLosse = null;

        /// <summary>
        /// Database records for the result files, keyed by TrpValue or TisValue. An entry exists
        /// only for a mode whose bit is set in TestMode.
        /// </summary>
        private Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();

        /// <summary>
        /// Meta models keyed by mode. When both modes run, both keys refer to the same object.
        /// </summary>
        private Dictionary<string, GtbCdma2kSisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbCdma2kSisoMetaModel>();

        /// <summary>
        /// Per-point active results that OnSaveRawData collects during the run, split by direction.
        /// They are written out only when the test ends normally.
        /// </summary>
        private List<ActiveResultModel> trpRets = new List<ActiveResultModel>();
        private List<ActiveResultModel> tisRets = new List<ActiveResultModel>();

        public List<string> meterNames = new List<string>();

        /// <summary>
        /// True when the template's patternResult is "Load" and the passive report file exists. It
        /// selects the GTB file type and makes EndTest attach a copy of the passive report to each
        /// result.
        /// </summary>
        public bool isRelevance = false;

        /// <summary>
        /// Raw template text. CreateTemplate parses it, and InitTestProcess stores it in the file
        /// meta.
        /// </summary>
        private string templateContent = string.Empty;

        /// <summary>
        /// Parsed template. Its id chooses the instrument branch in most methods, so CreateTemplate
        /// must run before anything that reads it.
        /// </summary>
        private Cdma2kSisoBaseModel activeModel = null;

        /// <summary>
        /// Full path of the GTB file most recently made by CreateFileInitGtb. When both modes are
        /// selected it ends up holding the TIS file path.
        /// </summary>
        public string fullPath;


        /// <summary>
        /// 构造函数
        /// </summary>
        public Cdma2kSisoTest(string testID, string content)
        {
            // Only stores the inputs. The template is parsed later by CreateTemplate, which
            // TestCheck calls first.
            this.TestID = testID;
            this.templateContent = content;
        }
        #region 扫描测试结果
        /// <summary>
        /// Builds the stored results for a "Load" run. It reads the passive report's frequency
        /// scale and template from its meta rows. Then, for each enabled frequency point of the
        /// matching direction, it combines the passive pattern with the measured active level. It
        /// closes both services at the end, so this must be the last use of the DBObj entry it
        /// receives.
        /// </summary>
        private void WirteLoadResultData(GtbService gtbService, List<ActiveResultModel> testResults, EnumModeType type)
        {
            GtbService gtbPassiveService = new GtbService(this.activeModel.publicPart.keyActivePoints.passiveReport);
            int passiveFreq = 0;
            string passiveTemplate = null;
            // freq_scale is read with int.Parse, so a non-integer meta value throws here. If a
            // meta name is repeated, the last row wins.
            gtbPassiveService.MetaSelect().ForEach(i => {
                if (i.name == "freq_scale")
                    passiveFreq = int.Parse(i.value);
                if (i.name == "template")
                    passiveTemplate = i.value;
            });

            TemplateParam templateParam = YamlHelper.DeserializerParam<TemplateParam>(passiveTemplate);
            List<double> rbFreqs = FreqChgHelper.FreqChg(templateParam.modeFreq.frequency);

            Cdma2kSisoBaseModel cdma2kSisoBaseModel = null;

            // Casts the model to the concrete type for its template ID. Both types expose the
            // publicPart read below, and for any other ID the model stays null.
            switch (this.activeModel.id)
            {
                case "008004001":
                    cdma2kSisoBaseModel = this.activeModel as Cdma2kSisoAnritsu8821CDefalultModel;
                    break;
                case "008002001":
                    cdma2kSisoBaseModel = this.activeModel as Cdma2kSisoCMW500DefalultModel;
                    break;
            }
            List<double> list = new List<double>();
            switch (type)
            {
                // TRP uses only Tx points and TIS only Rx points. Disabled points are skipped, the
                // same way CreateSequences skipped them.
                case EnumModeType.TRP:
                    foreach (var FreqPoint in cdma2kSisoBaseModel.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!FreqPoint.isEnabled) continue;
                        if (FreqPoint.direction != "Tx") continue;
                        // Passes the point's passive frequency, the meta scale and its rb
                        // frequency. The rb frequency is the key that links back to the collected
                        // active results.
                        WirteResultData(gtbService, gtbPassiveService, FreqPoint.passive.Value, passiveFreq, FreqPoint.rb.Value, testResults, true);
                    }
                    break;
                case EnumModeType.TIS:
                    foreach (var FreqPoint in cdma2kSisoBaseModel.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!FreqPoint.isEnabled) continue;
                        if (FreqPoint.direction != "Rx") continue;
                        WirteResultData(gtbService, gtbPassiveService, FreqPoint.passive.Value, passiveFreq, FreqPoint.rb.Value, testResults, false);
                    }
                    break;
            }
            gtbService?.Close();
            gtbPassiveService?.Close();
        }

        /// <summary>
        /// Writes one frequency point. It reads the passive pattern at that frequency, shifts every
        /// amplitude by the matching active result's powerRev, and inserts both the shifted pattern
        /// and the matching active result rows into the test file. Any failure is logged and
        /// rethrown as a plain exception.
        /// </summary>
        private void WirteResultData(GtbService gtbTestService, GtbService gtbPassiveService, double passiveFreq, int passiveFreqScale,
            double rbFreq, List<ActiveResultModel> testResults, bool isTrp)
        {
            try
            {
                // A GtbDataModel of the passive report's type receives the real/imaginary rows
                // selected for this frequency, so that CalcTestValue can turn them into a grid.
                GtbDataModel gtbDataModel = GtbDataFactory.CreateInstance(this.activeModel.publicPart.keyActivePoints.passiveReport);
                Dictionary<string, int> dic = new Dictionary<string, int>();
                // The passive file stores frequency as an integer scaled by its freq_scale meta.
                // For example, 836.52 with scale 1000 becomes the lookup key 836520.
                dic.Add("freq", (int)Math.Round(passiveFreq * passiveFreqScale));
                List<string> colmenus = new List<string>() { "real", "imaginary" };
                gtbDataModel.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(dic, colmenus);
                GridTestData gridTestData;

                // resultSetAmplitude is keyed by (frequency, polarisation, theta, phi). The
                // frequency part is replaced by rbFreq below, so the output is filed under the
                // active frequency.
                CalcTest.CalcTestValue(gtbDataModel, out gridTestData);
                double k = 0;
                // k is the powerRev of the first active result whose rbFreq matches by
                // CommonFunction.Contrast. If none matches, Find returns null and the member
                // access throws, which ends in the write error below.
                if (isTrp)
                    k = trpRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                else
                    k = tisRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;

                Dictionary<Tuple<double, Polar, double, double>, IQResult> dics1 = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
                foreach (var item in gridTestData.resultSetAmplitude)
                {
                    if (isTrp)
                    {
                        // TRP adds the passive amplitude to the active level. With k = 20 and an
                        // amplitude of -3, the stored value is 17.
                        double res = k + item.Value;
                        IQResult iQ = new IQResult();
                        iQ.real = res;
                        dics1.Add(new Tuple<double, Polar, double, double>(rbFreq, item.Key.Item2, item.Key.Item3, item.Key.Item4), iQ);
                    }
                    else
                    {
                        // TIS subtracts instead. With k = -100 and an amplitude of -3, the stored
                        // value is -97.
                        double res = k - item.Value;
                        IQResult iQ = new IQResult();
                        iQ.real = res;
                        dics1.Add(new Tuple<double, Polar, double, double>(rbFreq, item.Key.Item2, item.Key.Item3, item.Key.Item4), iQ);
                    }

                }

                List<Result> resulties = new List<Result>();
                List<string> columnName = new List<string>();
                columnName.Add("real");
                columnName.Add("imaginary");

                foreach (var item in dics1)
                {
                    // Total polarisation entries are skipped, so only the separate polarisation
                    // components are written.
                    if (item.Key.Item2 == Polar.Total)
                        continue;
                    Result relevance = new Result();
                    relevance.columnValue = new List<double>();
                    relevance.freq = rbFreq;
                    relevance.polar = item.Key.Item2;
                    relevance.theta = item.Key.Item3;
                    relevance.phi = item.Key.Item4;

                    // Only real was assigned on the IQResult above, so the imaginary column
                    // carries whatever value IQResult starts with.
                    relevance.columnValue.Add(item.Value.real);
                    relevance.columnValue.Add(item.Value.imaginary);
                    resulties.Add(relevance);
                }

                // Uses the scales already stored in the test file, so the values are encoded the
                // same way as the file's meta.
                ResultScale resultScale = gtbTestService.SelectScale();
                gtbTestService.ResultsInsert(resulties, columnName, resultScale);
                // Every active result at this frequency is stored, one per angle and polarisation,
                // not only the one that supplied k.
                if (isTrp)
                    gtbTestService.ResultActiveInsert(trpRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
                else
                    gtbTestService.ResultActiveInsert(tisRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
            }
            catch (Exception e)
            {
                // The full exception goes to the UI log. Callers only see the fixed message.
                LogHelper.Test(LogLevel.Error, $"Write result file error.{e}", LogDisplay.UI);
                throw new Exception("Write result file error.");
            }
        }


        /// <summary>
        /// 写入路损数据
        /// </summary>
        /// <returns></returns>
        private ReturnInfo OnWritePathloss()
        {
            // Replaces the path loss table in every open result file with pathLosse from
            // CheckFile. It stops at the first null service or failed insert, so earlier files may
            // already hold the new table when false is returned.
            foreach (var db in DBObj.Values)
            {
                if (db == null) return new ReturnInfo(false);
                db.PathLossDelete();

                if (!db.PathLossInsert(pathLosse))
                {
                    return new ReturnInfo(false);
                }
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 针对Engineer回读指定测试结果数据
        /// </summary>
        /// <param name="gtbService"></param>
        /// <param name="testResults"></param>
        public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
        {
            // Used for the "None" pattern. Each collected active result becomes one row, with
            // meterRawData as the real column and 0 as the imaginary column. Rows are encoded with
            // the same GlobalConfig scales that InitTestProcess wrote into the meta, and the
            // service is closed afterwards.
            List<Result> resulties = new List<Result>();
            List<string> columnName = new List<string>();
            columnName.Add("real");
            columnName.Add("imaginary");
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
                resulties.Add(result);
            }

            ResultScale resultScale = new ResultScale()
            {
                result = GlobalConfig.ResultScale,
                theta = GlobalConfig.ThetaScale,
                phi = GlobalConfig.PhiScale,
                freq = GlobalConfig.FreqScale
            };
            gtbService.ResultsInsert(resulties, columnName, resultScale);
            gtbService?.Close();
        }
        #endregion

        #region 测试初始化函数
        /// <summary>
        /// 创建模板
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public ReturnInfo CreateTemplate(string content)
        {
            // Stores the content so that later steps and the file meta use the same text.
            templateContent = content;
            // The generic TemplateBase parse is used only to read the id. The content is then
            // parsed again into the model for that tester.
            string id = TemplateBase.CreatNewModel(content).id;
            switch (id)
            {
                case "008004001":
                    var modelA = Cdma2kSisoAnritsu8821CDefalultModel.CreatNewModel(content);
                    activeModel = modelA;
                    activeModel.publicPart = modelA.publicPart;
                    break;
                case "008002001":
                    var modelC = Cdma2kSisoCMW500DefalultModel.CreatNewModel(content);
                    activeModel = modelC;
                    activeModel.publicPart = modelC.publicPart;
                    break;
                default:
                    return new ReturnInfo(false, 0, "content is not active template content");
            }

            if (activeModel == null) return new ReturnInfo(false, 0, "content error");

            // testType holds mode names joined by '&'. Each name is lower-cased and OR-ed into the
            // flags, so "TRP&TIS" gives TRP | TIS and a single name gives one flag.
            var testMode = EnumModeType.nothing;
            var types = activeModel.publicPart.testType.Split(new char[] { '&' });
            foreach (var testType in types)
            {
                testMode |= Utils.CastEnumStrToLower<EnumModeType>(testType.ToLower());
            }
            TestMode = testMode;
            // "Load" means results are combined with a passive report, so that file must already
            // exist. Otherwise the template is rejected with "trans0099".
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
        /// <summary>
        /// 构造测试序列
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CreateSequences()
        {
            // Needs CreateTemplate to have run first.
            if (activeModel == null) return new ReturnInfo(false, 0, "Template not initialization");
            try
            {
                EnumModeType testMode;
                switch (this.activeModel.id)
                {
                    case "008004001":
                    case "008002001":
                        testMode = EnumModeType.nothing;
                        // Recomputes TestMode and isRelevance the same way CreateTemplate does, so
                        // the sequence always matches the current template.
                        var types = activeModel.publicPart.testType.Split(new char[] { '&' });
                        foreach (var testType in types)
                        {
                            testMode |= Utils.CastEnumStrToLower<EnumModeType>(testType.ToLower());
                        }
                        TestMode = testMode;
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

                        // Separate counters index channelSetup for each direction. For enabled
                        // points Tx, Rx, Tx, the channels come from channelSetup[0].txChNum,
                        // channelSetup[0].rxChNum and channelSetup[1].txChNum. channelSetup
                        // therefore needs as many entries as the larger count of enabled points in
                        // one direction.
                        int tx = 0;
                        int rx = 0;
                        foreach (var FreqPoint in activeModel.publicPart.keyActivePoints.freqPoints)
                        {
                            if (!FreqPoint.isEnabled)
                                continue;
                            // Any direction other than "Tx" is treated as receive.
                            var channel = FreqPoint.direction == "Tx"
                                ? activeModel.publicPart.channelSetup[tx].txChNum
                                : activeModel.publicPart.channelSetup[rx].rxChNum;
                            if (FreqPoint.direction == "Tx")
                                tx++;
                            else
                                rx++;
                            var conditions = FreqPoint.conditions;
                            // Each condition of a point becomes one test point, in template order,
                            // so the run visits angles exactly as the template lists them.
                            for (int i = 0; i < conditions.Count; i++)
                            {
                                var model = conditions[i];
                                Cdma2kSisoTestPoint testPoint = new Cdma2kSisoTestPoint();
                                // The channel text is parsed with int.Parse. A non-numeric entry
                                // throws and is returned through the catch below.
                                testPoint.channel = int.Parse(channel);
                                testPoint.Freq = FreqPoint.rb.Value;
                                // A measureCount of zero or less falls back to one reading per
                                // point.
                                testPoint.measureCount = activeModel.publicPart.keyActivePoints.measureCount > 0
                                    ? activeModel.publicPart.keyActivePoints.measureCount
                                    : 1;
                                testPoint.PhiTarget = model.turntableAngle.Value;
                                testPoint.ThetaTarget = model.antennaAngle.Value;
                                // "phi" in any case maps to Cx_polar, and every other value maps
                                // to Co_polar.
                                testPoint.PolarTarget = model.antennaPolarization.ToLower() == "phi"
                                    ? Polar.Cx_polar
                                    : Polar.Co_polar;
                                // Uses the same direction rule as the channel: Tx measures TRP,
                                // everything else TIS.
                                testPoint.testType = FreqPoint.direction == "Tx"
                                    ? EnumModeType.TRP
                                    : EnumModeType.TIS;

                                TestSequences.Add(testPoint);
                            }
                        }

                        // Fails when no enabled point has any condition.
                        if (TestSequences.Count == 0)
                        {
                            return new ReturnInfo(false, 300000);
                        }
                        break;
                    default:
                        LogHelper.DebugSys("Template Error");
                        return new ReturnInfo(false, 0, "template error in active createsequences");
                }
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, "createsequences error in active:" + e.Message);
            }
        }


        #region 清理工作

        /// <summary>
        /// 清理测试文件
        /// </summary>
        public void DeleteTestFile()
        {
            // Shuts the test log and closes every result database before the folder is removed. It
            // then waits 2500 ms and deletes testBasePath with all its contents.
            LogHelper.ShutDownTestLog();
            foreach (var db in DBObj.Values)
            {
                db?.Close();
            }
            CommonFunction.DoBusyWait(2500);
            if (Directory.Exists(testBasePath))
            {
                Directory.Delete(testBasePath, true);
            }
        }
        /// <summary>
        /// 取消测试流程
        /// </summary>
        public void CancelTest(t_test_results testResults, GtbService gtbService)
        {

            var data = AppService.ResultTestsSelect().Find(p => p.id == testResults.id);

            // testResults.path is the mode folder under testBasePath, so its parent is the whole
            // run folder. That folder is deleted below with the files of both modes.
            var path = Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, testResults.path));
            // Removes the result record and its link records from the application database by id.
            AppService.TestResultsDelect(testResults.id);
            AppService.ResultLinksDelectWithResultID(testResults.id);

            LogHelper.ShutDownTestLog();
            // The GTB service is closed before its folder is deleted.
            gtbService.Close();
            if (Directory.Exists(path)) FileHelper.DeleteDirectory(path);

        }

        #endregion


        #endregion

        #region 文件创建流程



        /// <summary>
        /// Relative run folder Result/&lt;function name&gt;/&lt;template id&gt;_&lt;start time&gt;.
        /// InitTestProcess sets it, and it is used for the log, both result files and the final
        /// cleanup.
        /// </summary>
        private string testBasePath;

        /// <summary>
        /// 初始化测试流程
        /// </summary>
        /// <returns></returns>
        public ReturnInfo InitTestProcess()
        {
            // Looks up the task by TestID, then its function/meter link, to get the meter name and
            // the function for the folder and the meta.
            t_task_items task = AppService.QueryTaskItembyId(TestID);
            testStartTime = DateTime.Now;
            // This timestamp text appears in the folder name and in both file names. For example,
            // a start at 14:05:09 gives a string ending in 140509.
            string st = testStartTime.ToString("yyyyMMddHHmmss");
            t_func_meter_links link = AppService.QueryFuncMeterLink(task.func_meter_id);

            t_meters meter = AppService.QueryMeter(link.meter_id);
            t_functions funcs = AppService.QueryFunction(link.function_id);
            testBasePath = Path.Combine("Result", funcs.name, $"{activeModel.id}_{st}");
            switch (activeModel.id)
            {
                case "008002001":
                case "008004001":
                    // StartTime and EndTime both begin as the start stamp and Duration as "0".
                    // EndTest updates them through MetaUpdate, but only on a normal end.
                    GtbCdma2kSisoMetaModel cdma2kGeneralMetaModel = new GtbCdma2kSisoMetaModel()
                    {
                        Instrument = meter.name,
                        FunctionId = funcs.id,
                        FunctionName = funcs.name,
                        StartTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString(),
                        EndTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString(),
                        Duration = "0",
                        Description = "",
                        ResultScale = GlobalConfig.ResultScale,
                        ThetaScale = GlobalConfig.ThetaScale,
                        PhiScale = GlobalConfig.PhiScale,
                        FreqScale = GlobalConfig.FreqScale,
                        Template = this.templateContent,
                        TemplateId = activeModel.id,
                        TemplateTestType = activeModel.publicPart.testType,
                        ModelName = GlobalConfig.DutModelName,
                        ProjectName = GlobalConfig.DutProjectName,
                        KeyValue = ""
                    };
                    // For a "Load" run, the passive report's template text is copied into the
                    // meta. Find returns null if the report has no template meta row, and reading
                    // value then throws.
                    if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        using (GtbService passiveGtbService =
                                new GtbService(activeModel.publicPart.keyActivePoints.passiveReport))
                        {
                            cdma2kGeneralMetaModel.ActiveRelevanceTemplate = passiveGtbService.MetaSelect().Find(p => p.name == "template").value;
                            cdma2kGeneralMetaModel.FileType = GtbFileType.GtbRelevance;
                        }
                    }
                    else
                        cdma2kGeneralMetaModel.FileType = GtbFileType.GtbCalibrate;


                    // Bit 2 of the TestMode flags decides whether the TRP file is created, and bit
                    // 3 decides the TIS file.
                    if (HAL.Interface.Common.CommonFunction.JudgmentDataBit((int)TestMode, 2))
                    {
                        t_test_results resultTRP = new t_test_results();
                        resultTRP.id = trpRepotID;
                        // File name pattern <template id>_<start>_TRP.gtb inside the TRP
                        // subfolder. state starts at 1, and EndTest sets it to 2 on a normal end.
                        resultTRP.name = activeModel.id + "_" + st + "_" + TrpValue.ToUpper() + ".gtb";
                        resultTRP.func_meter_id = task.func_meter_id;
                        resultTRP.path = Path.Combine(testBasePath, TrpValue.ToUpper());
                        resultTRP.state = 1;
                        resultTRP.create_time = testStartTime;
                        dicTestResults[TrpValue] = resultTRP;
                        // Both modes share one meta object. ActiveTestTarget is set and the file
                        // written by CreateFileInitGtb before the TIS branch overwrites the
                        // target, so each file still receives its own value.
                        cdma2kGeneralMetaModel.ActiveTestTarget = TrpValue.ToUpper();
                        dicGtbMetaModel[TrpValue] = cdma2kGeneralMetaModel;
                        CreateFileInitGtb("TRP", dicTestResults[TrpValue], dicGtbMetaModel[TrpValue]);
                    }

                    if (HAL.Interface.Common.CommonFunction.JudgmentDataBit((int)TestMode, 3))
                    {
                        t_test_results resultTIS = new t_test_results();
                        resultTIS.id = tisReportID;
                        resultTIS.name = activeModel.id + "_" + st + "_" + TisValue.ToUpper() + ".gtb";
                        resultTIS.func_meter_id = task.func_meter_id;
                        resultTIS.path = Path.Combine(testBasePath, TisValue.ToUpper());
                        resultTIS.state = 1;
                        resultTIS.create_time = testStartTime;
                        dicTestResults[TisValue] = resultTIS;
                        cdma2kGeneralMetaModel.ActiveTestTarget = TisValue.ToUpper();
                        dicGtbMetaModel[TisValue] = cdma2kGeneralMetaModel;
                        CreateFileInitGtb("TIS", dicTestResults[TisValue], dicGtbMetaModel[TisValue]);
                    }

                    break;
                default:
                    break;
            }


            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// 创建并初始化测试文件
        /// </summary>
        /// <param name="gtbSuffix"></param>
        /// <param name="testResults"></param>
        /// <param name="gtbDataModel"></param>
        /// <returns></returns>
        public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
        {
            // Absolute path = current directory + record path + record name, for example
            // .../Result/<function>/<id>_<start>/TRP/<id>_<start>_TRP.gtb.
            fullPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            string directoryName = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(directoryName))
                Directory.CreateDirectory(directoryName);
            // Creates the run log in testBasePath. This runs once per created file.
            LogHelper.CreateTestLog(testBasePath);
            // Copies the blank database and writes the meta before a long-lived service is opened
            // on the file.
            InitGtbFile(fullPath, gtbDataModel);
            // Any suffix other than "TRP" is stored under the TIS key.
            if (gtbSuffix == "TRP")
                DBObj[TrpValue] = new GtbService(fullPath);
            else
                DBObj[TisValue] = new GtbService(fullPath);
        }

        /// <summary>
        /// 链接无源测试结果
        /// </summary>
        /// <param name="relevaPath"></param>
        /// <param name="testResultsId"></param>
        public void AttachPassiveResult(string relevaPath, string testResultsId)
        {
            // Copies the passive report into relevaPath, which EndTest passes as the mode's
            // passive subfolder, and records the copy as a link of the given result.
            string LinkPath = activeModel.publicPart.keyActivePoints.passiveReport;
            string reaFilename = Path.Combine(relevaPath, Path.GetFileName(LinkPath));
            string transPath = Path.Combine(Environment.CurrentDirectory, reaFilename);
            Directory.CreateDirectory(Path.GetDirectoryName(transPath));
            FileHelper.CopyFile(LinkPath, transPath);
            // The link time is the create time of the application record with the same file name.
            // If no record is found or the time does not parse, the test start time is used.
            string passiveTimeStr = AppService.ResultTestsSelect().Find(o => o.name == Path.GetFileName(transPath))?.createTime;
            if (!DateTime.TryParse(passiveTimeStr, out DateTime passiveTime))
            {
                passiveTime = testStartTime;
            }
            // The link path is kept relative, as the directory part of reaFilename.
            t_result_links relevanceresultLinks = new t_result_links()
            {
                id = Guid.NewGuid().ToString("N"),
                name = Path.GetFileName(transPath),
                result_id = testResultsId,
                type = 7,
                path = Path.GetDirectoryName(reaFilename),
                create_time = passiveTime
            };
            AppService.ResultLinksInsert(relevanceresultLinks);
        }

        /// <summary>
        /// 初始化GTB文件
        /// </summary>
        /// <param name="gtbPath"></param>
        /// <param name="gtbMetaModel"></param>
        /// <returns></returns>
        public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
        {

            // Starts from the blank Component/test.gtb database and returns false if it cannot be
            // copied.
            if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath)) return false;
            using (GtbService gtbService = new GtbService(gtbPath))
            {
                // FileType is set from isRelevance here, replacing whatever the caller put in the
                // model.
                gtbMetaModel.FileType = isRelevance ? GtbFileType.GtbRelevance : GtbFileType.GtbCalibrate;
                // The blank file's meta rows are deleted before the model's rows are inserted.
                gtbService.MetaDeleteAll();
                gtbService.MetaInsert(gtbMetaModel.GetMeta());

            }
            return true;
        }

        /// <summary>
        /// New report ids are made for each run before the files are created. Exceptions, such as a
        /// missing task record, are returned as a failed ReturnInfo.
        /// </summary>
        public ReturnInfo InitFile()
        {
            try
            {
                trpRepotID = Guid.NewGuid().ToString("N");
                tisReportID = Guid.NewGuid().ToString("N");
                return InitTestProcess();
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 00000000, e.Message);
            }
        }


        #endregion

        #region 硬件连接流程

        /// <summary>
        /// 连接所有仪器（对象）
        /// </summary>
        public ReturnInfo CheckConnect()
        {
            // First checks every device. Then it finds the meter for this template ID and connects
            // it with the address from the equipment settings entry whose device ID matches.
            ReturnInfo rc = FactoryDevice.Factory.CheckAllDeviceConnect();
            if (!rc.isOK) return rc;
            var meter = FactoryDevice.Factory.GetMeterWithTemplateID(Template.GetTemplateID());
            if (meter == null) return new ReturnInfo(false, 903005, "Not found meter where templateID = " + Template.GetTemplateID());
            var meterInfo = CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == meter.GetDeviceID());
            if (meterInfo == null) return new ReturnInfo(false, 903005, "Not found address where deviceID = " + meter.GetDeviceID());
            return meter.Connect(meterInfo.deviceInfo.Addr);
        }


        /// <summary>
        /// 检查测试条件  路损  温度  频率
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CheckFile()
        {
            try
            {
                // Adds the rb frequency of each enabled point once per condition, then removes
                // duplicates, so each frequency is requested once.
                List<double> freqs = new List<double>();
                foreach (var item in this.activeModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!item.isEnabled) continue;
                    foreach (var conditions in item.conditions)
                    {
                        freqs.Add(item.rb.Value);
                    }
                }
                freqs = freqs.Distinct().ToList();
                // VnaLoss returns the path loss list for the template and mode, or the failure
                // that is returned as is.
                ReturnInfo isCanUse = VnaLoss.GetActiveFuzzyFreqLoss(this.activeModel.id, this.TestMode, freqs, out List<PathLoss> pathLosses, out double ThetaAngle);
                if (!isCanUse.isOK) return isCanUse;
                this.pathLosse = pathLosses;
                // The highest and lowest rb frequencies across all template points, enabled or
                // not, are compared with the first and last path loss entries. With a first entry
                // of 800 and a last of 900, points from 824 to 849 pass, while a point at 900.5
                // fails with 300003.
                double? maxRbFreq = this.activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb) .FirstOrDefault().rb;
                double? minRbFreq = this.activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).LastOrDefault().rb;
                if (minRbFreq < pathLosse.First().freq || maxRbFreq > pathLosse.Last().freq)
                {
                    return new ReturnInfo(false, 300003);
                }

                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        /// <summary>
        /// 检查电缆损耗   校准系数
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CheckHardware()
        {
            // Nothing is checked here, so this step always passes.
            return new ReturnInfo(true);
        }


        /// <summary>
        /// 检查转台范围
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CheckTemplate()
        {
            // The template check consists of building the test sequence.
            return CreateSequences();
        }


        /// <summary>
        /// 所有测试条件检查
        /// </summary>
        /// <returns></returns>
        public ReturnInfo TestCheck()
        {
            // Order matters. CheckConnect needs the parsed template, CheckTemplate builds the
            // sequence, and CheckFile needs the frequency points and TestMode. The first failure
            // is returned as is.
            var rt = CreateTemplate(this.templateContent);
            if (!rt.isOK)
            {
                return rt;
            }
            rt = CheckConnect();
            if (!rt.isOK)
            {
                return rt;
            }
            rt = CheckTemplate();
            if (!rt.isOK)
            {
                return rt;
            }
            rt = CheckFile();
            if (!rt.isOK)
            {
                return rt;
            }
            rt = CheckHardware();
            if (!rt.isOK)
            {
                return rt;
            }

            return new ReturnInfo(true);
        }
        #endregion

        #region 测试启动流程
        /// <summary>
        /// 初始化测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Initialized()
        {
            // Creates the result files and resets the sequence position, so the run starts at the
            // first point.
            var isZero = InitFile();
            if (!isZero.isOK)
            {
                return isZero;
            }
            TestPointPlace = 0;
            return new ReturnInfo(true);
        }

        [Obsolete("Discard")]
        public ReturnInfo InitiAnewTest(string testID)
        {
            // Only checks that the stored record, its file and a template meta row exist before
            // running Initialized. testID is used only for this lookup.
            t_test_results testResults = AppService.TestResultsSelect(testID);
            if (testResults == null) return new ReturnInfo(false, 400004, "trans0099");
            string gtbPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            if (!File.Exists(gtbPath)) return new ReturnInfo(false, 400004, "trans0099");
            using (GtbService gtbService = new GtbService(gtbPath))
            {
                Meta templateMeta = gtbService.MetaSelect().FirstOrDefault(i => i.name == "template");
                if (templateMeta == null) return new ReturnInfo(false, 400004, "trans0099");
                return Initialized();
            }
        }

        /// <summary>
        /// 连接所有设备
        /// </summary>
        /// <returns></returns>
        public ReturnInfo ConnectAll()
        {
            // Connecting consists of CheckConnect's meter connection; success is logged.
            ReturnInfo rt = CheckConnect();
            if (!rt.isOK)
                return rt;
            LogHelper.Test(LogLevel.Debug, "Complete ConnectAll", LogDisplay.Form);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 断开所有设备
        /// </summary>
        /// <returns></returns>
        public ReturnInfo DisposeAll()
        {
            try
            {
                LogHelper.Test(LogLevel.Debug, "Start DisposeAll", LogDisplay.Form);
                // Errors thrown while disposing are reported to TestException as not continuable.
                // They are returned with the code that CodeList derives from the exception.
                ReturnInfo rt = FactoryDevice.Factory.DisposeAllDeviceConnect();
                LogHelper.Test(LogLevel.Debug, "Complete DisposeAll", LogDisplay.Form);
                return rt;
            }
            catch (Exception e)
            {
                LogHelper.Test(LogLevel.Error, e.ToString(), LogDisplay.Form);
                TestException?.Invoke(new ExceptionArgs(TestID, e.Message, false, TestMode, CodeList.GetFunctionErrorCode(e)));
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.Message);
            }
        }

        /// <summary>
        /// 连接DUT
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public ReturnInfo ConnectDUT(object para)
        {
            // Only template 008004001 supports reconnecting the DUT. On failure, the tester's
            // message is returned with a prefix.
            switch (activeModel.id)
            {
                case "008004001":
                    LogHelper.Test(LogLevel.Info, "Try to ConnectDUT", LogDisplay.Form);
                    ReturnInfo rt = FactoryDevice.Factory.GetAnritsu8821cCdma2kFunction().Reconnect();
                    if (rt.isOK)
                    {
                        LogHelper.Test(LogLevel.Info, "ConnectDUT Success", LogDisplay.Form);
                        return new ReturnInfo(true);
                    }
                    LogHelper.Test(LogLevel.Info, "ConnectDUT Failing:" + rt.message, LogDisplay.Form);
                    rt.message = "ConnectDUT Failing:" + rt.message;
                    return rt;
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }

        /// <summary>
        /// 断开DUT
        /// </summary>
        /// <returns></returns>
        public ReturnInfo DisconnectDUT()
        {
            // Same template restriction as ConnectDUT.
            switch (Template.GetTemplateID())
            {
                case "008004001":
                    FactoryDevice.Factory.GetAnritsu8821cCdma2kFunction().Dispose();
                    return new ReturnInfo(true);
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }

        /// <summary>
        /// 启动测试线程
        /// </summary>
        /// <returns></returns>
        public ReturnInfo StartTest()
        {
            try
            {
                // isWorkerRun blocks a second start while a worker runs. It is set before Start
                // and cleared in the worker's finally, so it drops once Launch returns or throws.
                if (isWorkerRun)
                    return new ReturnInfo(false, 0, "Test was start");
                // The start time is taken again here, so EndTest's duration counts from the start
                // of the run rather than from file creation.
                testStartTime = DateTime.Now;
                testWorker = new Thread(() =>
                {
                    try { Launch(); } finally { isWorkerRun = false; }
                });
                // A background thread does not keep the process alive.
                testWorker.IsBackground = true;
                isWorkerRun = true;
                testWorker.Start();
                // Status becomes Continue, and listeners are told after the thread has started.
                Status = NewTestStatus.Continue;
                LogHelper.Test(LogLevel.Debug, "PrcessCtrl:StartTest", LogDisplay.Form);
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }
        #endregion
        /// <summary>
        /// 停止测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo EmergencyStop()
        {
            // Marks the status first, then aborts the worker. Thread.Abort throws when the thread
            // is suspended. The handler resumes it, and the loop tries again every 50 ms until the
            // thread is no longer alive.
            if (testWorker == null) return new ReturnInfo(false);
            Status = NewTestStatus.EmergencyStop;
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
                        LogHelper.Test(LogLevel.Debug, "PrcessCtrl:EmergencyStop", LogDisplay.Form);
                        testWorker?.Resume();
                    }
                }
                CommonFunction.DoBusyWait(50);
            }

            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 继续测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Resume()
        {
            try
            {
                // Resumes a suspended worker. An exception from Thread.Resume is returned as a
                // failed result.
                if (testWorker == null) return new ReturnInfo(false);
                Status = NewTestStatus.Continue;
                testWorker.Resume();
                LogHelper.Test(LogLevel.Debug, "PrcessCtrl:Resume", LogDisplay.Form);
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }

        }
        /// <summary>
        /// 取消测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Cancel()
        {
            // Tries to abort the worker at most 100 times, 50 ms apart. cancelTime ends at -1 only
            // when every try has been used up. A value of 0 or more means the worker stopped in
            // time: a successful first Abort breaks out with cancelTime 99, and a worker that is
            // not alive leaves it at 100.
            if (testWorker == null) return new ReturnInfo(false);
            var cancelTime = 100;
            while (testWorker.IsAlive && cancelTime-- > 0)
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
            // Status changes to Cancel only on success.
            if (cancelTime >= 0)
            {
                LogHelper.Test(LogLevel.Debug, "PrcessCtrl:Cancel", LogDisplay.Form);
                Status = NewTestStatus.Cancel;
            }
            return new ReturnInfo(cancelTime >= 0);
        }

        /// <summary>
        /// 挂起测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Suspend()
        {
            try
            {
                // Suspends the worker wherever it is executing. Status is set before the suspend.
                if (testWorker == null) return new ReturnInfo(false);
                Status = NewTestStatus.Suspend;
                testWorker?.Suspend();
                LogHelper.Test(LogLevel.Debug, "PrcessCtrl:Suspend", LogDisplay.Form);

                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        /// <summary>
        /// 错误回调函数
        /// </summary>
        /// <param name="ErrorCode">错误码</param>
        /// <param name="Inf">错误信息</param>
        /// <param name="ifCont">是否继续表示</param>
        public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
        {
            // Reports an error to listeners without using their answer.
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.Form);

            TestException?.Invoke(new ExceptionArgs(TestID, Inf, ifCont, this.TestMode, ErrorCode));
        }

        /// <summary>
        /// 错误回调函数
        /// </summary>
        /// <param name="ErrorCode">错误码</param>
        /// <param name="Inf">错误信息</param>
        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            // Returns the handler's decision, or null when nobody subscribes. With several
            // handlers, the last one's result is returned. Launch treats null or an OK result as a
            // request to stop.
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.Form);
            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, this.TestMode, ErrorCode));
        }


        /// <summary>
        /// Used by Launch's general exception path.
        /// </summary>
        private void OnTestException(string msg, bool isContinue, int errorcode)
        {
            TestException?.Invoke(new ExceptionArgs(TestID, msg, isContinue, this.TestMode, errorcode));
        }

        /// <summary>
        /// Guard flag for StartTest, cleared by the worker when Launch ends.
        /// </summary>
        private bool isWorkerRun = false;

        /// <summary>
        /// 测试线程
        /// </summary>
        private Thread testWorker;

        /// <summary>
        /// Raises RawData with one result for the point. It is tagged with the TRP or TIS report
        /// id, chosen by the point's test type.
        /// </summary>
        private void OnRawData(Cdma2kSisoTestPoint testPoint, double real, double imag)
        {
            List<TestResultData> results = new List<TestResultData>();
            var ret = new TestResultData
            {
                values = new List<double>(),
                freq = testPoint.Freq,
                phiAngle = testPoint.PhiTarget,
                thetaAngle = testPoint.ThetaTarget,
                polar = testPoint.PolarTarget
            };
            ret.values.Add(real);
            ret.values.Add(imag);
            results.Add(ret);
            RawData?.Invoke(new RawDataArgs(results, default(TimeSpan), testPoint.testType, TestID, testPoint.testType == EnumModeType.TRP ? trpRepotID : tisReportID));
        }

        /// <summary>
        /// Routes a result to trpRets for direction "TX" or to tisRets for "RX". Any other
        /// direction fails the point.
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


        /// <summary>
        /// 测试序列运行
        /// </summary>
        public ReturnInfo Launch()
        {

            // Runs on the worker thread. It connects the devices and sets the switch, initialises
            // the tester, then walks the sequence. Every exit path sets Status and calls Finish,
            // which saves or removes the results.
            try
            {
                ReturnInfo rt = IniLowerMachine();
                if (!rt.isOK)
                {
                    Status = NewTestStatus.ExceptionStop;
                    Finish();
                    return rt;
                }
                rt = Init();
                if (!rt.isOK)
                {
                    Status = NewTestStatus.ExceptionStop;
                    Finish();
                    return rt;
                }
                // A failing point is retried in place. The position only advances after both
                // positioning and measuring succeed.
                var testPoint = MoveToNextTestPoint() as Cdma2kSisoTestPoint;
                while (testPoint != null)
                {
                    if (!(rt = PositioningMovement(testPoint)).isOK)
                    {
                        // The error handler decides. Null or OK means stop as a manual exit;
                        // anything else waits one second and retries the positioning.
                        ReturnInfo choose = TestErr(rt.errorCode, "PositioningMovement:" + rt.message);
                        if (choose == null || choose.isOK)
                        {
                            Status = NewTestStatus.ManuallyExit;
                            Finish();
                            return rt;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    if (!(rt = DataOutput(testPoint)).isOK)
                    {
                        // Only the exact "Manually cancel" message from DataOutput ends the run.
                        // Every other failure, including an invalid reading, retries the point
                        // after one second.
                        if (rt.message == "Manually cancel")
                        {
                            Status = NewTestStatus.ManuallyExit;
                            Finish();
                            return rt;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    testPoint = MoveToNextTestPoint() as Cdma2kSisoTestPoint;
                    // One second pause between points.
                    CommonFunction.DoBusyWait(1000);
                }





                Status = NewTestStatus.EndOfTestlNormal;
                rt = Finish();
                return rt;
            }
            catch (ThreadAbortException)
            {
                // An Abort from EmergencyStop or Cancel lands here. The run ends as a manual exit
                // and returns success.
                LogHelper.Test(LogLevel.Debug, "Manually cancel the test", LogDisplay.UI);
                Status = NewTestStatus.ManuallyExit;
                Finish();
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                LogHelper.Test(LogLevel.Error, e.ToString(), LogDisplay.Form);
                // Unexpected errors are reported as not continuable and end the run with
                // ExceptionStop.
                OnTestException(e.Message, false, CodeList.GetFunctionErrorCode(e));
                Status = NewTestStatus.ExceptionStop;
                Finish();
                return new ReturnInfo(false, CodeList.GetFunctionErrorCode(e), e.Message);
            }

        }

        /// <summary>
        /// 结束测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Finish()
        {
            // The status is captured first and passed to EndTest. Listeners receive that same
            // value, and it is restored at the end.
            var status = Status;
            LogHelper.Test(LogLevel.Debug, "Start Finish", LogDisplay.Form);
            // A failed restart of the position controller is only logged as a warning.
            ReturnInfo rt = FactoryDevice.Factory.GetPositionController().Restart();
            if (!rt.isOK)
            {
                LogHelper.Test(LogLevel.Warn, "Reset:" + rt.message, LogDisplay.Form);
            }
            DisposeAll();
            ReturnInfo endRet = EndTest(status);
            if (!endRet.isOK)
            {
                LogHelper.Test(LogLevel.Error, "EndTest:" + endRet.message, LogDisplay.Form);
            }
            // Runs the key value calculation on each result file that still exists. After a manual
            // exit or exception stop, EndTest has deleted the files, so they are skipped.
            foreach (var testResult in dicTestResults.Values)
            {
                string resultPath = Path.Combine(Environment.CurrentDirectory, testResult.path, testResult.name);
                if (!File.Exists(resultPath)) continue;
                List<IResultModel> keyValues = new List<IResultModel>();
                GtbDataModel gtbDataModel = GtbDataFactory.CreateInstance(resultPath);
                using (GtbService gtbService = new GtbService(resultPath))
                {
                    KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtbService, gtbDataModel, out keyValues);
                }
            }
            TestStatus?.Invoke(new EndArgs(status, TestMode, TestID));
            Status = status;
            LogHelper.Test(LogLevel.Debug, "Complete Finish", LogDisplay.Form);
            return endRet;
        }

        /// <summary>
        /// 按测试状态保存或清理测试结果
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private ReturnInfo EndTest(NewTestStatus status)
        {
            // On a normal end, it updates the meta times and file type, registers the records with
            // state 2, attaches passive copies, and writes path loss and then the results. On a
            // manual exit or exception stop, it removes the records and files. Any other status
            // only shuts the log.
            ReturnInfo endRet = new ReturnInfo(true);
            DateTime endTime = DateTime.Now;
            switch (status)
            {
                case NewTestStatus.EndOfTestlNormal:
                    // Duration is the end stamp minus the start stamp, in the units
                    // ConvertDateTimeInt returns.
                    int startStamp = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    int endStamp = TimeStampHelper.ConvertDateTimeInt(endTime);
                    int duration = endStamp - startStamp;
                    if (DBObj.ContainsKey(TrpValue))
                    {
                        DBObj[TrpValue]?.MetaUpdate(startStamp, endStamp, duration, isRelevance ? (int)GtbFileType.GtbRelevance : (int)GtbFileType.GtbCalibrate);
                    }
                    if (DBObj.ContainsKey(TisValue))
                    {
                        DBObj[TisValue]?.MetaUpdate(startStamp, endStamp, duration, isRelevance ? (int)GtbFileType.GtbRelevance : (int)GtbFileType.GtbCalibrate);
                    }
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
                    // Path loss is written before the results because both result writers close
                    // the service they receive.
                    if (!OnWritePathloss().isOK)
                    {
                        endRet = new ReturnInfo(false, 0, "Write pathloss error");
                    }
                    // "Load" merges the results with the passive report, and "None" writes the raw
                    // meter readings. Any other pattern writes no result rows.
                    if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteLoadResultData(DBObj[TrpValue], trpRets, EnumModeType.TRP);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteLoadResultData(DBObj[TisValue], tisRets, EnumModeType.TIS);
                    }
                    else if (activeModel.publicPart.keyActivePoints.patternResult == "None")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteResultData(DBObj[TrpValue], trpRets);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteResultData(DBObj[TisValue], tisRets);
                    }
                    break;
                case NewTestStatus.ManuallyExit:
                case NewTestStatus.ExceptionStop:
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                        CancelTest(dicTestResults[TrpValue], DBObj[TrpValue]);
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                        CancelTest(dicTestResults[TisValue], DBObj[TisValue]);
                    // Removes anything left in the run folder, including the log folder.
                    if (Directory.Exists(testBasePath))
                        FileHelper.DeleteDirectory(testBasePath);
                    break;
            }
            LogHelper.ShutDownTestLog();
            return endRet;
        }

        /// <summary>
        /// 单点TRP/TIS 测试
        /// </summary>
        /// <returns></returns>
        private ReturnInfo DataOutput(Cdma2kSisoTestPoint testPoint)
        {
            // Measures one point. It takes measureCount readings from the tester, applies the
            // external attenuation and averages them. ActiveResultCalc then turns the average into
            // a result using the passive report, and the result is raised through RawData and
            // stored.
            double power = 0;
            double degree = 0;
            ReturnInfo rt = new ReturnInfo(false);

            LogHelper.Test(LogLevel.Debug, $"Start {testPoint.testType} test", LogDisplay.Form);
            List<double> listpower = new List<double>(testPoint.measureCount);
            List<double> listMeter = new List<double>();

            // pow is passed by ref to the capture call, which writes the reading into it.
            double pow = double.NaN;
            #region Meter check here

            for (int i = 0; i < testPoint.measureCount; i++)
            {
                switch (this.activeModel.id)
                {
                    case "008004001":
                        IAnritsu8821cCdma2k iAnritsu8821CCdma2K = FactoryDevice.Factory.GetAnritsu8821cCdma2kFunction();
                        // The channel is set and the TRP or TIS environment configured before
                        // every reading.
                        iAnritsu8821CCdma2K.SetChannelCdma2k(testPoint.channel);
                        if (testPoint.testType == EnumModeType.TRP)
                        {
                            iAnritsu8821CCdma2K.SetTRPEnvCdma2k();
                        }
                        else if (testPoint.testType == EnumModeType.TIS)
                        {
                            iAnritsu8821CCdma2K.SetTISEnvCdma2k(activeModel.publicPart.ferTestTimeout.Value);
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "test type error");
                        }
                        rt = iAnritsu8821CCdma2K.DataCaptureCdma2k(testPoint.testType, ref pow);
                        break;
                    case "008002001":
                        ICmw500Cdma2k iCmw500Cdma2K = FactoryDevice.Factory.GetCmw500Cdma2kFunction();
                        iCmw500Cdma2K.SetChannelCdma2k(testPoint.channel);
                        if (testPoint.testType == EnumModeType.TRP)
                        {
                            iCmw500Cdma2K.SetTRPEnvCdma2k(activeModel.publicPart.powerMeasureTimeout.Value);
                        }
                        else if (testPoint.testType == EnumModeType.TIS)
                        {
                            iCmw500Cdma2K.SetTISEnvCdma2k(activeModel.publicPart.ferTestTimeout.Value);
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "test type error");
                        }
                        rt = iCmw500Cdma2K.DataCaptureCdma2k(testPoint.testType, ref pow);
                        break;
                }

               
                // listMeter keeps the raw reading before the attenuation correction, and its
                // average becomes meterReading.
                listMeter.Add(pow);

                // TIS adds externalAttCTSOut and TRP subtracts externalAttCTSIn. For example, a
                // TRP reading of 20.5 with an attenuation of 1.5 gives 19.0.
                if (testPoint.testType != EnumModeType.TRP)
                    pow += activeModel.publicPart.externalAttCTSOut.Value;
                else
                    pow -= activeModel.publicPart.externalAttCTSIn.Value;

                // A failed reading stops the loop before it is added to listpower.
                if (!rt.isOK)
                {
                    break;
                }
                // A successful reading may still carry a message, which is logged as an error.
                if (!rt.message.IsNullOrWhiteSpace())
                {
                    LogHelper.Test(LogLevel.Error, $"MeterGetData({testPoint.testType}):{rt.message} {{freq:{testPoint.channel},thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}", LogDisplay.Form);
                }
                listpower.Add(pow);
            }
            if (!rt.isOK)
            {
                // The handler decides. OK ends the run through the "Manually cancel" message that
                // Launch checks for. Anything else, including null, returns "Continue", so Launch
                // retries the point.
                ReturnInfo choose = TestErr(rt.errorCode, $"MeterGetData:{rt.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                if (choose != null && choose.isOK)
                    return new ReturnInfo(false, 0, "Manually cancel");

                return new ReturnInfo(false, 0, "Continue");


            }
            #endregion

            LogHelper.Test(LogLevel.Debug, $"Complete reading {testPoint.testType} data", LogDisplay.Form);
            #region 读取原始数据、数据处理


            // The average of the corrected readings is passed with phase 0; for example, readings
            // of 19.0 and 19.4 average to 19.2.
            Utils.ChangeLogPhaseToComplex(ref power, ref degree, listpower.Average(), 0);

            // An invalid result fails the point without a message, so Launch retries it.
            if (CommonFunction.IsInvalidMeasuredResult(power)) return new ReturnInfo(false);

            var testValue = new TestResultData
            {
                values = new List<double>(),
                freq = testPoint.Freq,

            };
            testValue.values.Add(power);
            testValue.values.Add(degree);
            testValue.phiAngle = testPoint.PhiTarget;
            testValue.thetaAngle = testPoint.ThetaTarget;
            testValue.polar = testPoint.PolarTarget;
            #region 
            // Finds the template point whose rb frequency equals the test point's frequency
            // exactly, and uses its passive frequency for the calculation.
            var freqPoints = 0D;
            switch (this.activeModel.id)
            {
                case "008004001":
                    var gsmCW = this.activeModel as Cdma2kSisoAnritsu8821CDefalultModel;

                    Dictionary<string, int> dic = new Dictionary<string, int>();
                    var freqPoint = gsmCW.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq);
                    freqPoints = freqPoint.passive.Value;
                    break;
                case "008002001":
                    var gsmBT = this.activeModel as Cdma2kSisoCMW500DefalultModel;

                    Dictionary<string, int> dic1 = new Dictionary<string, int>();
                    var freqPoint1 = gsmBT.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq);

                    freqPoints = freqPoint1.passive.Value;
                    break;
            }
            #endregion
            var result = ActiveResultCalc.CalcActiveResult(new ActiveCalcParam()
            {
                activeId = activeModel.id,
                passivePath = this.activeModel.publicPart.keyActivePoints.passiveReport,
                testValue = testValue,
                type = testPoint.testType,
                passiveFreq = freqPoints
            });
            // meterReading is the average raw reading, and meterAtt is the attenuation applied for
            // this direction.
            result.meterReading = listMeter.Average();
            result.meterAtt = testPoint.testType == EnumModeType.TRP ? activeModel.publicPart.externalAttCTSIn.Value : activeModel.publicPart.externalAttCTSOut.Value;

            // The calculated testResult goes through the same conversion and validity check as the
            // averaged reading.
            Utils.ChangeLogPhaseToComplex(ref power, ref degree, result.testResult, 0);

            if (CommonFunction.IsInvalidMeasuredResult(power))
            {
                return new ReturnInfo(false);
            }
            testValue.values.Clear();
            testValue.values.Add(power);
            testValue.values.Add(degree);

            OnRawData(testPoint, power, degree);
            // The result is stored only after RawData has been raised.
            return OnSaveRawData(result);
            #endregion
        }

        /// <summary>
        /// 初始化Cdma2k仪表环境
        /// </summary>
        /// <returns></returns>
        public ReturnInfo InitCdma2kEnv()
        {
            // Configures the tester for the template ID from the template's publicPart, and
            // configures nothing for any other ID. Problems surface as exceptions that Init
            // catches, because this always returns true.
            switch (activeModel.id)
            {
                case "008004001":
                    IAnritsu8821cCdma2k iAnritsu8821CCdma2K = FactoryDevice.Factory.GetAnritsu8821cCdma2kFunction();
                    iAnritsu8821CCdma2K.SwitchTestSystem("CDMA2K");
                    iAnritsu8821CCdma2K.PresetInstrumentCdma2k();
                    // For template 008004001, it selects CDMA2K and presets, then sets the search
                    // and FER parameters. Nullable values are read with .Value, so a missing one
                    // throws, and epSelfAdaptStep is parsed with int.Parse.
                    iAnritsu8821CCdma2K.InitParam(activeModel.publicPart.inputLevelforConnect.value.Value,
                        activeModel.publicPart.cellPowerforConnect.Value,
                        activeModel.publicPart.expectedPower.value.Value,
                        activeModel.publicPart.cellPowerForTest.Value,
                        activeModel.publicPart.minimumframesforSearch.Value,
                        activeModel.publicPart.maximumframesforSearch.Value,
                        activeModel.publicPart.initalSearchPower.Value,
                        activeModel.publicPart.searchStepSize.Value,
                        activeModel.publicPart.searchPrecision.Value,
                        activeModel.publicPart.ferRiskThreshold.Value,
                        activeModel.publicPart.ferThreshold.Value,
                        activeModel.publicPart.ferTestTimeout.Value,
                        int.Parse(activeModel.publicPart.epSelfAdaptStep));
                    iAnritsu8821CCdma2K.SetAuth(activeModel.publicPart.authentication);
                    iAnritsu8821CCdma2K.SetKey(activeModel.publicPart.securityKey.value);
                    iAnritsu8821CCdma2K.SetBandCdma2k(activeModel.publicPart.band);
                    iAnritsu8821CCdma2K.SetOffsetCdma2k(activeModel.publicPart.externalAttCTSIn.Value, activeModel.publicPart.externalAttCTSOut.Value);
                    var anritsuModel = this.activeModel as Cdma2kSisoAnritsu8821CDefalultModel;
                    // Ports come from the model for this template ID. callDrop is the only value
                    // read from privatePart.
                    iAnritsu8821CCdma2K.SetCommonParamCdma2k(anritsuModel.publicPart.ulPort,
                        anritsuModel.publicPart.dlPort,
                        activeModel.privatePart.callDrop,
                        activeModel.publicPart.radioConfig,
                        activeModel.publicPart.serviceOption,
                        activeModel.publicPart.systemIDNumber.Value,
                        activeModel.publicPart.networkIDNumber.Value);
                    iAnritsu8821CCdma2K.SetInputLevel(activeModel.publicPart.inputLevelforConnect.value.Value);
                    iAnritsu8821CCdma2K.SetCTSTxPower(activeModel.publicPart.cellPowerforConnect.Value);
                    break;
                case "008002001":
                    ICmw500Cdma2k iCmw500Cdma2K = FactoryDevice.Factory.GetCmw500Cdma2kFunction();
                    // For template 008002001, the signal is switched off while configuring and
                    // switched on as the last step.
                    iCmw500Cdma2K.TurnOffSignalCdma2k();
                    // A missing input level or expected power value is passed as 0 here.
                    iCmw500Cdma2K.InitParam(activeModel.publicPart.cellPowerforConnect.Value,
                        activeModel.publicPart.inputLevelforConnect.option,
                        activeModel.publicPart.inputLevelforConnect.value ?? 0,
                        activeModel.publicPart.cellPowerForTest.Value,
                        activeModel.publicPart.expectedPower.option,
                        activeModel.publicPart.expectedPower.value ?? 0,
                        int.Parse(activeModel.publicPart.epSelfAdaptStep),
                        activeModel.publicPart.ferThreshold.Value,
                        activeModel.publicPart.ferRiskThreshold.Value,
                        activeModel.publicPart.ferTestTimeout.Value,
                        activeModel.publicPart.minimumframesforSearch.Value,
                        activeModel.publicPart.maximumframesforSearch.Value,
                        activeModel.publicPart.initalSearchPower.Value,
                        activeModel.publicPart.searchStepSize.Value,
                        activeModel.publicPart.searchPrecision.Value,
                        activeModel.publicPart.powerMeasureTimeout.Value);
                    iCmw500Cdma2K.InitCdma2kParm(activeModel.publicPart.systemIDNumber.Value,
                        activeModel.publicPart.networkIDNumber.Value,
                        activeModel.publicPart.serviceOption,
                        activeModel.publicPart.radioConfig);
                    var cmw500Model = this.activeModel as Cdma2kSisoCMW500DefalultModel;
                    iCmw500Cdma2K.SetPortCdma2k(cmw500Model.publicPart.rfInputRX, cmw500Model.publicPart.rfOutputTX);
                    iCmw500Cdma2K.SetCommonParaCdma2k();
                    iCmw500Cdma2K.SetBandCdma2k(activeModel.publicPart.band);
                    iCmw500Cdma2K.SetBroadcastChannelCdma2k(activeModel.publicPart.registerChannel.Value);
                    iCmw500Cdma2K.SetOffsetCdma2k(activeModel.publicPart.externalAttCTSIn.Value, activeModel.publicPart.externalAttCTSOut.Value);
                    iCmw500Cdma2K.SetENPModeCdma2k(activeModel.publicPart.inputLevelforConnect.option);
                    // The input level value is sent only when the template sets one.
                    if (activeModel.publicPart.inputLevelforConnect.value.HasValue)
                        iCmw500Cdma2K.SetENPCdma2k(activeModel.publicPart.inputLevelforConnect.value.Value);
                    iCmw500Cdma2K.SetCTSTxPowerCdma2k(activeModel.publicPart.cellPowerforConnect.Value);
                    iCmw500Cdma2K.SetMccParam(460);
                    iCmw500Cdma2K.TurnOnSignalCdma2k();
                    break;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 测试初始化
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Init()
        {
            // Loops until the tester is set up and the turntable is reset. A failed setup or an
            // exception asks TestException: no handler ends Init, an OK answer cancels, and
            // anything else retries the whole setup.
            ReturnInfo rt = new ReturnInfo(false);
            while (true)
            {
                try
                {
                    #region Turntalbe System Ini
                    LogHelper.Test(LogLevel.Debug, $"Start IniMeter", LogDisplay.Form);

                    rt = InitCdma2kEnv();
                    if (!rt.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "IniLowerMachine:" + rt.message, LogDisplay.Form);
                        ReturnInfo choice = TestException?.Invoke(new ExceptionArgs(TestID, rt.message, true, TestMode, rt.errorCode));
                        if (choice == null)
                        {
                            LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.Form);
                            return new ReturnInfo(false, 0, "not exception procss");
                        }
                        if (choice.isOK)
                        {
                            return new ReturnInfo(false, 0, "manual cancel");
                        }

                        continue;
                    }
                    LogHelper.Test(LogLevel.Debug, $"Complete IniMeter", LogDisplay.Form);

                    LogHelper.Test(LogLevel.Debug, $"Start ResetPosition", LogDisplay.Form);


                    // The turntable reset result decides success. A failure is reported as not
                    // continuable and ends Init.
                    rt = FactoryDevice.Factory.GetPositionController().Restart();
                    rt = FactoryDevice.Factory.GetTurntable().Reset();
                    if (!rt.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "Reset:" + rt.message, LogDisplay.Form);
                        TestException?.Invoke(new ExceptionArgs(TestID, rt.message, false, TestMode, rt.errorCode));
                        return rt;
                    }

                    #endregion
                }
                catch (Exception e)
                {
                    ReturnInfo choice = TestException?.Invoke(new ExceptionArgs(TestID, e.Message, true, TestMode, 200000));
                    if (choice == null)
                    {
                        LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.Form);
                        return new ReturnInfo(false, 0, e.Message);
                    }
                    if (choice.isOK)
                    {
                        return new ReturnInfo(false, 0, e.Message);
                    }

                    continue;
                }

                // Success resets the sequence position to the first point.
                TestPointPlace = 0;
                return new ReturnInfo(true);
            }
        }
        /// <summary>
        /// TestMode转端口
        /// </summary>
        public ReturnInfo IniLowerMachine()
        {
            // Connects the instruments, then sets the Siso switch. It uses the Teseter link when
            // TestMode is exactly TRP, and otherwise the DUT link, which includes the combined TRP
            // and TIS mode.
            LogHelper.Test(LogLevel.Debug, "Start IniLowerMachine", LogDisplay.Form);
            var connectInstrument = ConnectAll();
            if (!connectInstrument.isOK)
            {
                LogHelper.Test(LogLevel.Error, "ConnectAll:" + connectInstrument.message, LogDisplay.Form);
                TestException?.Invoke(new ExceptionArgs(TestID, connectInstrument.message, true, TestMode, connectInstrument.errorCode));
                return connectInstrument;
            }
            ReturnInfo returnInfo;
            if (TestMode == EnumModeType.TRP)
                returnInfo = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.Teseter, 0);
            else
                returnInfo = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.DUT, 0);
            if (!returnInfo.isOK) return returnInfo;
            LogHelper.Test(LogLevel.Debug, $"Complete ResetPosition", LogDisplay.Form);

            return new ReturnInfo(true);
        }

        /// <summary>
        /// 角度移动
        /// </summary>
        /// <param name="testPoint"></param>
        /// <returns></returns>
        private ReturnInfo PositioningMovement(Cdma2kSisoTestPoint testPoint)
        {
            // Sets the polarisation first, then moves the positioner.
            ReturnInfo returnInfo = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            if (!returnInfo.isOK) return returnInfo;

            double phi = 0;
            // A turntable direction of 0 uses phi as given; any other value mirrors it, so 90
            // becomes 270. The settings entry is found by the turntable's device ID, and direction
            // is parsed with int.Parse.
            if (int.Parse(CfgSetting.Setting.Equipment.controllers.FirstOrDefault(i => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID()).extension.direction) == 0)
            {
                phi = testPoint.PhiTarget;
            }
            else
            {
                phi = 360 - testPoint.PhiTarget;
            }
            return FactoryDevice.Factory.GetPositionController().PositioningMovement(phi, testPoint.ThetaTarget);
        }


        /// <summary>
        /// Returns the point at TestPointPlace and then advances it. With three points it returns
        /// indices 0, 1 and 2, then null, leaving TestPointPlace at 3.
        /// </summary>
        public ITestPoint MoveToNextTestPoint()
        {
            if (TestSequences.Count > TestPointPlace)
            {
                return TestSequences[TestPointPlace++];
            }
            return null;
        }

    }
}
