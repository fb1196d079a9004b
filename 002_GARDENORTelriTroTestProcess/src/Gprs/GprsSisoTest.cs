using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.TestProcess.Common;
using ProcessStatus = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.Gprs
{
    /// <summary>
    /// Gprs SISO测试流程控制
    /// </summary>
    [TIDAttribute("006004001", "006002001")]
    public class GprsSisoTest : IDataAction, IDataBaseProcess, ITestCheck,
        ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        [Obsolete("Active tests do not use this attribute")]
        public List<double> ThetaList { get; private set; } = null;

        public DateTime testStartTime { get; private set; }

        public EnumModeType TestMode { get; private set; }

        [Obsolete("Active tests do not use this attribute")]
        public List<double> PhiList { get; private set; } = null;

        public TestStatus Status { get; private set; }

        public int TestPointPlace { get; private set; } = -1;

        #region ITest
        /// <summary>
        /// 报告集合 key:Trp,Tis,Eis
        /// value:ReportID
        /// </summary>
        public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();
        /// <summary>
        /// 测试点集合
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();

        public string TestID { get; private set; } = string.Empty;

        public event Action<RawDataArgs> RawData;

        public event Func<ExceptionArgs, ReturnInfo> TestException;

        public event Action<EndArgs> TestStatus;

        public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
        {
            LogHelper.Test(LogLevel.ERROR, Inf);
            TestException?.Invoke(new ExceptionArgs(TestID, Inf, ifCont, TestMode, ErrorCode));
        }

        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            LogHelper.Test(LogLevel.ERROR, Inf);
            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, TestMode, ErrorCode));
        }

        private void OnTestException(string msg, bool isContinue, int errorcode)
        {
            TestException?.Invoke(new ExceptionArgs(TestID, msg, isContinue, TestMode, errorcode));
        }

        private void OnRawData(GprsSisoTestPoint testPoint, double real, double imag)
        {
            List<TestResultData> testResults = new List<TestResultData> { };

            TestResultData testResult = new TestResultData()
            {
                values = new List<double>(),
                freq = testPoint.Freq,
                phiAngle = testPoint.PhiTarget,
                thetaAngle = testPoint.ThetaTarget,
                polar = testPoint.PolarTarget,
            };
            testResult.values.Add(real);
            testResult.values.Add(imag);
            testResults.Add(testResult);

            RawData?.Invoke(new RawDataArgs(testResults, default, testPoint.testType, TestID, testPoint.testType == EnumModeType.PRF ? trpRepotID : tisReportID));
        }
        #endregion

        private string trpRepotID = "";
        private string tisReportID = "";

        public const string TrpValue = "trp";
        public const string TisValue = "tis";

        private Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();

        #region Active Data
        #region Active Test Param

        private List<PathLoss> pathLosse = null;

        public List<string> meterNames = new List<string>();

        private Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();
        private Dictionary<string, GtbGprsSisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbGprsSisoMetaModel>();

        private List<ActiveResultModel> trpRets = new List<ActiveResultModel>();
        private List<ActiveResultModel> tisRets = new List<ActiveResultModel>();
        #endregion

        #region ActiveResult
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
        public void DeleteTestFile()
        {
            LogHelper.ShutDownTestLog();
            foreach (var gtbService in DBObj.Values)
            {
                gtbService?.Close();
            }
            CommonFunction.DoBusyWait(2500);
            if (Directory.Exists(testBasePath))
                Directory.Delete(testBasePath, true);
        }
        private void WirteLoadResultData(GtbService gtbService, List<ActiveResultModel> testResults, EnumModeType type)
        {
            var gtb = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport);
            int passiveFreq = 0;
            string passiveTemplate = null;
            gtb.MetaSelect().ForEach(i => {
                if (i.name == "freq_scale") passiveFreq = int.Parse(i.value);
                if (i.name == "template") passiveTemplate = i.value;
            });

            TemplateParam param = YamlHelper.DeserializerParam<Base.Model.TemplateParam>(passiveTemplate);
            List<double> frequencies = FreqChgHelper.FreqChg(param.modeFreq.frequency);

            GprsSisoBaseModel model = null;
            switch (activeModel.id)
            {
                case "006004001":
                    model = activeModel as GprsSisoAnritsu8821CDefalultModel;
                    break;
                case "006002001":
                    model = activeModel as GprsSisoCMW500DefalultModel;
                    break;
            }

            List<double> freqList = new List<double>();
            switch (type)
            {
                case EnumModeType.PRF:
                    foreach (var fp in model.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!fp.isEnabled) continue;
                        if (fp.direction == "Tx")
                        {
                            WirteResultData(gtbService, gtb, (double)fp.passive, passiveFreq, (double)fp.rb, testResults, true);
                        }
                    }
                    break;
                case EnumModeType.PRR:
                    foreach (var fp in model.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!fp.isEnabled) continue;
                        if (fp.direction == "Rx")
                        {
                            WirteResultData(gtbService, gtb, (double)fp.passive, passiveFreq, (double)fp.rb, testResults, false);
                        }
                    }
                    break;
                default:
                    break;
            }

            gtbService?.Close();
            gtb?.Close();
        }
        private void WirteResultData(GtbService gtbTestService, GtbService gtbPassiveService, double passiveFreq, int passiveFreqScale, double rbFreq, List<ActiveResultModel> testResults, bool isTrp)
        {
            try
            {
                var keydv = activeModel.publicPart.keyActivePoints.passiveReport;
                var dv = GtbDataFactory.CreateInstance(keydv, false);
                Dictionary<string, int> conditions = new Dictionary<string, int>();
                conditions.Add("freq", (int)Math.Round(passiveFreq * passiveFreqScale));
                List<string> lstCol = new List<string> { "real", "imaginary" };
                dv.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(conditions, lstCol);
                CalcTest.CalcTestValue(dv, out Algorithm.Model.GridTestData testValue);

                double pathloss = 0;
                
                if (isTrp)
                    pathloss = trpRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                else
                    pathloss = tisRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;

                Dictionary<Tuple<double, Polar, double, double>, IQResult> iqr = new Dictionary<Tuple<double, Polar, double, double>, IQResult> { };
                foreach (var ac in testValue.resultSetAmplitude)
                {
                    // 添加链路损耗
                    if (isTrp)
                    {
                        double cacValue = pathloss + ac.Value;
                        IQResult iq = new IQResult();
                        iq.real = cacValue;
                        iqr.Add(new Tuple<double, Polar, double, double>(rbFreq, ac.Key.Item2, ac.Key.Item3, ac.Key.Item4), iq);
                    }
                    else
                    {
                        double cacValue = pathloss - ac.Value;
                        IQResult iq = new IQResult();
                        iq.real = cacValue;
                        iqr.Add(new Tuple<double, Polar, double, double>(rbFreq, ac.Key.Item2, ac.Key.Item3, ac.Key.Item4), iq);
                    }
                }

                List<Result> results = new List<Result>();
                List<string> columnNames = new List<string>();
                columnNames.Add("real");
                columnNames.Add("imaginary");
                foreach (var pr in iqr)
                {
                    if (pr.Key.Item2 == Polar.Yoz) continue;
                    Result re = new Result();
                    re.columnValue = new List<double>();
                    re.freq = rbFreq;
                    re.polar = pr.Key.Item2;
                    re.theta = pr.Key.Item3;
                    re.phi = pr.Key.Item4;
                    re.columnValue.Add(pr.Value.real);
                    re.columnValue.Add(pr.Value.imaginary);
                    results.Add(re);
                }
                var sc = gtbTestService.SelectScale();
                gtbTestService.ResultsInsert(results, columnNames, sc);
                if (isTrp)
                    gtbTestService.ResultActiveInsert(trpRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
                else
                    gtbTestService.ResultActiveInsert(tisRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.ERROR, $"Write result file error.{ex}", LogDisplay.BOTH);
                throw new Exception("Write result file error.");
            }
        }
        private ReturnInfo OnWritePathloss()
        {
            foreach (var gtbService in DBObj.Values)
            {
                if (gtbService == null) return new ReturnInfo(false);

                gtbService.PathLossDelete();
                if (!gtbService.PathLossInsert(pathLosse))
                {
                    return new ReturnInfo(false);
                }
            }
            return new ReturnInfo(true);
        }
        public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
        {
            List<Result> results = new List<Result>();
            List<string> columnNames = new List<string>();
            columnNames.Add("real");
            columnNames.Add("imaginary");
            for (int i = 0; i < testResults.Count; i++)
            {
                Result re = new Result();
                re.columnValue = new List<double>();
                re.freq = testResults[i].rbFreq;
                re.phi = testResults[i].phiAngle;
                re.theta = testResults[i].thetaAngle;
                re.polar = testResults[i].polar;
                re.columnValue.Add(testResults[i].meterRawData);
                re.columnValue.Add(0);
                results.Add(re);
            }
            var sc = new ResultScale()
            {
                result = GlobalConfig.ResultScale,
                theta = GlobalConfig.ThetaScale,
                phi = GlobalConfig.PhiScale,
                freq = GlobalConfig.FreqScale
            };
            gtbService.ResultsInsert(results, columnNames, sc);
            gtbService?.Close();
        }
        #endregion
        #endregion

        private string fullPath;
        private string testBasePath;
        /// <summary>
        /// 创建测试文件夹并初始化 GTB 相关数据
        /// </summary>
        public ReturnInfo InitTestProcess()
        {
            var testinof = AppService.QueryTaskItembyId(TestID);

            testStartTime = DateTime.Now;
            string testStartTimeFmt = testStartTime.ToString("yyyyMMddHHmmss");

            var fmid = AppService.QueryFuncMeterLink(testinof.func_meter_id);
            var meterModel = AppService.QueryMeter(fmid.meter_id);
            var _function = AppService.QueryFunction(fmid.function_id);


            testBasePath = Path.Combine("Result", _function.name, $"{activeModel.id}_{testStartTimeFmt}");
            GtbGprsSisoMetaModel gtbMeta;

            switch (activeModel.id)
            {
                case "006004001":
                case "006002001":

                    gtbMeta = new GtbGprsSisoMetaModel();
                    gtbMeta.Instrument = meterModel.name;
                    gtbMeta.FunctionId = _function.id;
                    gtbMeta.FunctionName = _function.name;
                    gtbMeta.StartTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
                    gtbMeta.EndTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
                    gtbMeta.Duration = "0";
                    gtbMeta.Description = "";
                    gtbMeta.ResultScale = GlobalConfig.ResultScale;
                    gtbMeta.ThetaScale = GlobalConfig.ThetaScale;
                    gtbMeta.PhiScale = GlobalConfig.PhiScale;
                    gtbMeta.FreqScale = GlobalConfig.FreqScale;
                    gtbMeta.Template = templateContent;
                    gtbMeta.TemplateId = activeModel.id;
                    gtbMeta.TemplateTestType = activeModel.publicPart.testType;
                    gtbMeta.ModelName = GlobalConfig.DutModelName;
                    gtbMeta.ProjectName = GlobalConfig.DutProjectName;
                    gtbMeta.KeyValue = "";

                    if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        using (var gtb = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport))
                        {
                            gtbMeta.ActiveRelevanceTemplate = gtb.MetaSelect().Find(p => p.name == "template").value;
                            gtbMeta.FileType = GtbFileType.ACTIVE_RELEVANCE;
                        }
                    }
                    else
                    {
                        gtbMeta.FileType = GtbFileType.ACTIVE;
                    }

                    if (CommonFunction.JudgmentDataBit((int)TestMode, 2))
                    {
                        t_test_results testResults = new t_test_results
                        {
                            id = trpRepotID,
                            name = $"{activeModel.id}_{testStartTimeFmt}_{TrpValue.ToUpper()}.gtb",
                            func_meter_id = testinof.func_meter_id,
                            path = Path.Combine(testBasePath, TrpValue.ToUpper()),
                            state = 1,
                            create_time = testStartTime
                        };

                        dicTestResults[TrpValue] = testResults;
                        gtbMeta.ActiveTestTarget = TrpValue.ToUpper();
                        dicGtbMetaModel[TrpValue] = gtbMeta;

                        CreateFileInitGtb("TRP", dicTestResults[TrpValue], dicGtbMetaModel[TrpValue]);
                    }
                    if (CommonFunction.JudgmentDataBit((int)TestMode, 3))
                    {
                        t_test_results testResults = new t_test_results
                        {
                            id = tisReportID,
                            name = $"{activeModel.id}_{testStartTimeFmt}_{TisValue.ToUpper()}.gtb",
                            func_meter_id = testinof.func_meter_id,
                            path = Path.Combine(testBasePath, TisValue.ToUpper()),
                            state = 1,
                            create_time = testStartTime
                        };

                        dicTestResults[TisValue] = testResults;
                        gtbMeta.ActiveTestTarget = TisValue.ToUpper();
                        dicGtbMetaModel[TisValue] = gtbMeta;

                        CreateFileInitGtb("TIS", dicTestResults[TisValue], dicGtbMetaModel[TisValue]);
                    }
                    break;
                default:
                    break;
            }

            return new ReturnInfo(true);
        }


        public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
        {
            if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath))
                return false;

            using (GtbService process = new GtbService(gtbPath))
            {
                gtbMetaModel.FileType = isRelevance ? GtbFileType.ACTIVE_RELEVANCE : GtbFileType.ACTIVE;
                process.MetaDeleteAll();
                process.MetaInsert(gtbMetaModel.GetMeta());
            }
            return true;
        }

        public void AttachPassiveResult(string relevaPath, string testResultsId)
        {
            var srcggtbPath = activeModel.publicPart.keyActivePoints.passiveReport;
            var transPath = Path.Combine(relevaPath, Path.GetFileName(srcggtbPath));
            var transFullPath = Path.Combine(Environment.CurrentDirectory, transPath);
            Directory.CreateDirectory(Path.GetDirectoryName(transFullPath));
            FileHelper.CopyFile(srcggtbPath, transFullPath);

            if (!DateTime.TryParse(AppService.ResultTestsSelect().Find(o => o.name == Path.GetFileName(transFullPath))
                    ?.createTime, out DateTime createTime))
            {
                createTime = testStartTime;
            }

            t_result_links rTrp = new t_result_links
            {
                id = Guid.NewGuid().ToString("N"),
                name = Path.GetFileName(transFullPath),
                result_id = testResultsId,
                type = 4,
                path = Path.GetDirectoryName(transPath),
                create_time = createTime
            };
            AppService.ResultLinksInsert(rTrp);
        }


        /// <summary>
        /// 创建GTB并赋值元数据
        /// </summary>
        public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
        {
            fullPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            string fileFolder = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(fileFolder)) Directory.CreateDirectory(fileFolder);

            LogHelper.CreateTestLog(testBasePath);

            InitGtbFile(fullPath, gtbDataModel);

            if (gtbSuffix == "TRP")
                DBObj[TrpValue] = new GtbService(fullPath);
            else
                DBObj[TisValue] = new GtbService(fullPath);

        }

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
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        public ReturnInfo CheckConnect()
        {
            ReturnInfo ret = FactoryDevice.Factory.CheckAllDeviceConnect();
            if (!ret.isOK)
                return ret;

            // 检查设备是否存在
            HAL.Interface.DCL.Interface.Meters.MeterBase.IMeter meter = FactoryDevice.Factory.GetMeterWithTemplateID(Template.GetTemplateID());
            if (meter == null)
                //未找到该测试模板要求的仪表。
                return new ReturnInfo(false, 903005, "Not found meter where templateID = " + Template.GetTemplateID());

            // 获取当前连接的地址
            var addr = Enumerable.FirstOrDefault(CfgSetting.Setting.Equipment.meters, i => i.deviceInfo.ID == meter.GetDeviceID());
            if (addr == null)
                //未找到该ID对应的地址。
                return new ReturnInfo(false, 903005, "Not found address where deviceID = " + meter.GetDeviceID());

            return meter.Connect(addr.deviceInfo.Addr);
        }

        public ReturnInfo CheckFile()
        {
            try
            {
                #region 获取传入 ITemplate的 频点信息
                List<double> freqs = new List<double>();
                foreach (var fp in activeModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!fp.isEnabled) continue;
                    foreach (var pp in fp.conditions)
                    {
                        //将所有的频点都读出来,用作设备过滤使用
                        freqs.Add((double)fp.rb);
                    }
                }
                freqs = freqs.Distinct().ToList();
                #endregion

                #region 计算链路损耗值
                var ret = Algorithm.FileOperation.VnaLoss.GetActiveFuzzyFreqLoss(activeModel.id, TestMode, freqs, out List<PathLoss> pl, out double mvrms);
                if (!ret.isOK) return ret;
                pathLosse = pl;

                double? minfp = activeModel.publicPart.keyActivePoints.freqPoints.OrderBy(p => p.rb).FirstOrDefault().rb;
                double? maxfp = activeModel.publicPart.keyActivePoints.freqPoints.OrderBy(p => p.rb).LastOrDefault().rb;

                if (minfp < pathLosse.First().freq || maxfp > pathLosse.Last().freq)
                    return new ReturnInfo(false, 300003, null);

                return new ReturnInfo(true);
                #endregion
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        public ReturnInfo CheckHardware()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo CheckTemplate()
        {
            return CreateSequences();
        }

        public ReturnInfo TestCheck()
        {
            var ret = CreateTemplate(templateContent);
            if (!ret.isOK)
            {
                return ret;
            }

            //连接检查
            ret = CheckConnect();
            if (!ret.isOK)
            {
                return ret;
            }

            //过程参数检查
            ret = CheckTemplate();
            if (!ret.isOK)
            {
                return ret;
            }

            //文件检查
            ret = CheckFile();
            if (!ret.isOK)
            {
                return ret;
            }

            //硬件检查
            ret = CheckHardware();
            if (!ret.isOK)
            {
                return ret;
            }

            return new ReturnInfo(true);
        }

        public ReturnInfo ConnectAll()
        {
            ReturnInfo ret = CheckConnect();
            if (!ret.isOK)
                return ret;

            LogHelper.Test(LogLevel.INFO, "Complete ConnectAll");
            return new ReturnInfo(true);
        }
        public ReturnInfo DisposeAll()
        {
            try
            {
                LogHelper.Test(LogLevel.INFO, "Start DisposeAll");
                ReturnInfo ret = FactoryDevice.Factory.DisposeAllDeviceConnect();
                LogHelper.Test(LogLevel.INFO, "Complete DisposeAll");
                return ret;
            }
            catch (Exception e)
            {
                LogHelper.Test(LogLevel.ERROR, e.ToString());
                TestException?.Invoke(new ExceptionArgs(TestID, e.Message, false, TestMode, CodeList.GetFunctionErrorCode(e)));
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.Message);
            }
        }
        public ReturnInfo Launch()
        {
            try
            {
                var ret = IniLowerMachine();
                if (!ret.isOK)
                {
                    Status = ProcessStatus.Exception;
                    _ = Finish();
                    return ret;
                }

                ret = Init();
                if (!ret.isOK)
                {
                    Status = ProcessStatus.Exception;
                    _ = Finish();
                    return ret;
                }

                var tpr = MoveToNextTestPoint() as GprsSisoTestPoint;
                while (tpr != null)
                {
                    var ret1 = PositioningMovement(tpr);
                    if (!ret1.isOK)
                    {
                        var res1 = TestErr(ret1.errorCode, "PositioningMovement:" + ret1.message);
                        if (res1 == null || res1.isOK)
                        {
                            Status = ProcessStatus.Exception;
                            _ = Finish();
                            return ret1;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }
                    var ret2 = DataOutput(tpr);
                    if (!ret2.isOK)
                    {
                        var res2 = TestErr(ret2.errorCode, "DataOutput:" + ret2.message);
                        if (res2 == null || res2.isOK)
                        {
                            Status = ProcessStatus.Exception;
                            _ = Finish();
                            return ret2;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }
                    tpr = MoveToNextTestPoint() as GprsSisoTestPoint;

                    CommonFunction.DoBusyWait(1000);
                    continue;
                }
                Status = ProcessStatus.Finished;
                ret = Finish();
                return ret;
            }
            catch (ThreadAbortException)
            {
                LogHelper.Test(LogLevel.INFO, "Manually cancel the test", LogDisplay.BOTH);
                Status = ProcessStatus.Cancel;
                _ = Finish();
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                LogHelper.Test(LogLevel.ERROR, e.ToString());
                OnTestException(e.Message, false, CodeList.GetFunctionErrorCode(e));
                Status = ProcessStatus.Exception;
                _ = Finish();
                return new ReturnInfo(false, CodeList.GetFunctionErrorCode(e), e.Message);
            }
        }
        public ReturnInfo Finish()
        {
            TestStatus finishStatus = Status;
            LogHelper.Test(LogLevel.INFO, "Start Finish");
            ReturnInfo ret = FactoryDevice.Factory.GetPositionController().Restart();
            if (!ret.isOK)
            {
                LogHelper.Test(LogLevel.WARN, "Reset:" + ret.message);
            }

            DisposeAll();
            ReturnInfo endRet = EndTest(finishStatus);
            if (!endRet.isOK)
            {
                LogHelper.Test(LogLevel.ERROR, "EndTest:" + endRet.message);
            }

            #region DEBUG LOG EXPORT KEY VALUE
            foreach (var testResult in dicTestResults.Values)
            {
                string resultPath = Path.Combine(Environment.CurrentDirectory, testResult.path, testResult.name);
                if (!File.Exists(resultPath))
                    continue;
                var kvf = new List<IResultModel>();
                GtbDataGprsSiso gtbDataModel = new GtbDataGprsSiso(resultPath, false);
                using (GtbService gtbProcess = new GtbService(resultPath))
                {
                    KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtbProcess, gtbDataModel, out kvf);
                };
            }
            #endregion
            TestStatus?.Invoke(new EndArgs(finishStatus, TestMode, TestID));

            LogHelper.Test(LogLevel.INFO, "Complete Finish");
            return endRet;

        }

        private ReturnInfo EndTest(TestStatus status)
        {
            ReturnInfo endRet = new ReturnInfo(true);
            DateTime testEndTime = DateTime.Now;
            switch (status)
            {
                case ProcessStatus.Finished:

                    int testStartTimeInt = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    int testEndTimeInt = TimeStampHelper.ConvertDateTimeInt(testEndTime);
                    int testDuration = testEndTimeInt - testStartTimeInt;


                    if (DBObj.ContainsKey(TrpValue))
                    {
                        DBObj[TrpValue]?.MetaUpdate(testStartTimeInt, testEndTimeInt, testDuration, isRelevance ? ((int)GtbFileType.ACTIVE_RELEVANCE) : ((int)GtbFileType.ACTIVE));
                    }
                    if (DBObj.ContainsKey(TisValue))
                    {
                        DBObj[TisValue]?.MetaUpdate(testStartTimeInt, testEndTimeInt, testDuration, isRelevance ? ((int)GtbFileType.ACTIVE_RELEVANCE) : ((int)GtbFileType.ACTIVE));
                    }

                    // 保存测试结果记录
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

                    var ret = OnWritePathloss();
                    if (!ret.isOK)
                    {
                        endRet = new ReturnInfo(false, 0, "Write pathloss error");
                    }

                    if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteLoadResultData(DBObj[TrpValue], trpRets, EnumModeType.PRF);

                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteLoadResultData(DBObj[TisValue], tisRets, EnumModeType.PRR);
                    }
                    else if (activeModel.publicPart.keyActivePoints.patternResult == "None")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteResultData(DBObj[TrpValue], trpRets);

                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteResultData(DBObj[TisValue], tisRets);
                    }

                    break;
                case ProcessStatus.Cancel:
                case ProcessStatus.Exception:
                    //删除数据库中保存的报告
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
            t_test_results res = AppService.ResultTestsSelect().Find(p => p.id == testResults.id);

            var path = Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, testResults.path));
            AppService.TestResultsDelect(testResults.id);
            AppService.ResultLinksDelectWithResultID(testResults.id);
            LogHelper.ShutDownTestLog();
            gtbService.Close();
            if (Directory.Exists(path))
                FileHelper.DeleteDirectory(path);
        }

        public ReturnInfo ConnectDUT(object para)
        {
            switch (activeModel.id)
            {
                case "006004001":
                    LogHelper.Test(LogLevel.DEBUG, "Try to ConnectDUT");
                    var customFunctionAnritsu = FactoryDevice.Factory.GetAnritsu8821cGprsFunction();
                    ReturnInfo ret = customFunctionAnritsu.Reconnect();
                    if (ret.isOK)
                    {
                        LogHelper.Test(LogLevel.DEBUG, "ConnectDUT Success");
                        return new ReturnInfo(true);
                    }
                    else
                    {
                        LogHelper.Test(LogLevel.DEBUG, "ConnectDUT Failing:" + ret.message);
                        ret.message = "ConnectDUT Failing:" + ret.message;
                        return ret;
                    }
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }

        public ReturnInfo DisconnectDUT()
        {
            switch (Template.GetTemplateID())
            {
                case "006004001":
                    FactoryDevice.Factory.GetAnritsu8821cGprsFunction().Dispose();
                    return new ReturnInfo(true);
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }

        public ReturnInfo InitGprsEnv()
        {
            switch (activeModel.id)
            {
                case "006004001":
                    var gprs8821c = FactoryDevice.Factory.GetAnritsu8821cGprsFunction();
                    gprs8821c.SwitchTestSystem("GPRS");
                    gprs8821c.PresetInstrumentGsm();
                    gprs8821c.InitParam(activeModel.publicPart.inputLevelforConnect.value.Value,
                        activeModel.publicPart.cellPowerforConnect.Value,
                        activeModel.publicPart.inputLevelForTest.value.Value,
                        activeModel.publicPart.cellPowerForTest.Value,
                        activeModel.publicPart.minimumframesforSearch.Value,
                        activeModel.publicPart.maximumframesforSearch.Value,
                        activeModel.publicPart.initalSearchPower.Value,
                        activeModel.publicPart.searchStepSize.Value,
                        activeModel.publicPart.searchPrecision.Value,
                        activeModel.publicPart.berRiskThreshold.Value,
                        activeModel.publicPart.berThreshold.Value,
                        activeModel.publicPart.berTestTimeout.Value,
                        int.Parse(activeModel.publicPart.inputLevelSelfAdaptStep));
                    gprs8821c.SetAuth(activeModel.publicPart.authentication);
                    gprs8821c.SetKey(activeModel.publicPart.securityKey.value);
                    gprs8821c.SetBandGprs(activeModel.publicPart.band);
                    gprs8821c.SetOffsetGsm(activeModel.publicPart.externalAttCTSIn.Value, activeModel.publicPart.externalAttCTSOut.Value);
                    gprs8821c.SetCommParaGprs((activeModel as GprsSisoAnritsu8821CDefalultModel).publicPart.dlPort,
                                              (activeModel as GprsSisoAnritsu8821CDefalultModel).publicPart.ulPort,
                                              activeModel.privatePart.rbwFilter,
                                              activeModel.publicPart.codingScheme,
                                              new List<Object>
                                              {
                                                    activeModel.publicPart.multislotConfigDown.Value,
                                                    activeModel.publicPart.multisoltConfigUp.Value
                                              });
                    gprs8821c.SetInputLevel(activeModel.publicPart.inputLevelforConnect.value.Value);
                    gprs8821c.SetCTSTxPower(activeModel.publicPart.cellPowerforConnect.Value);
                    break;
                case "006002001":
                    var gprsCmw = FactoryDevice.Factory.GetCmw500EgprsFunction();
                    gprsCmw.TurnOffSignalGsm();
                    gprsCmw.InitParam(activeModel.publicPart.cellPowerforConnect.Value,
                                          activeModel.publicPart.inputLevelforConnect.option,
                                          activeModel.publicPart.inputLevelforConnect.value.HasValue ? activeModel.publicPart.inputLevelforConnect.value.Value : 0,
                                          activeModel.publicPart.cellPowerForTest.Value,
                                          activeModel.publicPart.inputLevelForTest.option,
                                          activeModel.publicPart.inputLevelForTest.value.HasValue ? activeModel.publicPart.inputLevelForTest.value.Value : default(int),
                                          int.Parse(activeModel.publicPart.inputLevelSelfAdaptStep),
                                          activeModel.publicPart.berThreshold.Value,
                                          activeModel.publicPart.berRiskThreshold.Value,
                                          activeModel.publicPart.berTestTimeout.Value,
                                          activeModel.publicPart.minimumframesforSearch.Value,
                                          activeModel.publicPart.maximumframesforSearch.Value,
                                          activeModel.publicPart.initalSearchPower.Value,
                                          activeModel.publicPart.searchStepSize.Value,
                                          activeModel.publicPart.searchPrecision.Value,
                                          activeModel.publicPart.powerMeasureTimeout.Value);
                    //初始化其他参数 
                    gprsCmw.InitParamGprs(activeModel.publicPart.multislotConfigDown.Value,
                                                        activeModel.publicPart.multisoltConfigUp.Value,
                                                        activeModel.publicPart.codingScheme);
                    //设置端口
                    gprsCmw.SetPortGsm((activeModel as GprsSisoCMW500DefalultModel).publicPart.rfInputRX,
                                       (activeModel as GprsSisoCMW500DefalultModel).publicPart.rfOutputTX);
                    //设置频带
                    gprsCmw.SetBandGsm(activeModel.publicPart.band);
                    //设置相关参数
                    gprsCmw.SetBroadcastChannelGsm(activeModel.publicPart.broadcastChannel.Value);
                    gprsCmw.SetPMaxGsm(double.Parse(activeModel.privatePart.txLevelforConnecting));
                    gprsCmw.SetCommonParaGprs();
                    gprsCmw.SetOffsetGsm(activeModel.publicPart.externalAttCTSIn.Value, activeModel.publicPart.externalAttCTSOut.Value);
                    gprsCmw.SetENPModeGsm(activeModel.publicPart.inputLevelforConnect.option);
                    if (activeModel.publicPart.inputLevelforConnect.value.HasValue)
                    {
                        gprsCmw.SetENPGsm(activeModel.publicPart.inputLevelforConnect.value.Value);
                        gprsCmw.SetUplinkLevelGprs(activeModel.publicPart.inputLevelforConnect.value.Value);
                    }
                    gprsCmw.SetCTSTxPowerGsm(activeModel.publicPart.cellPowerforConnect.Value);
                    gprsCmw.SetMeasParaGprs();
                    gprsCmw.TurnOnSignalGsm();
                    break;
                default:
                    break;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 初始化被测设备
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Init()
        {
            ReturnInfo ret = new ReturnInfo(false);
            while (true)
            {
                try
                {
                    LogHelper.Test(LogLevel.INFO, "Start IniMeter");
                    ret = InitGprsEnv();
                    if (!ret.isOK)
                    {
                        LogHelper.Test(LogLevel.ERROR, "IniLowerMachine:" + ret.message);
                        ReturnInfo res = TestException?.Invoke(new ExceptionArgs(TestID, ret.message, true, TestMode, ret.errorCode));
                        if (res == null)
                        {
                            LogHelper.Test(LogLevel.ERROR, "Test Error");
                            ret = new ReturnInfo(false);
                            return new ReturnInfo(false, 0, "not exception procss");
                        }
                        else if (res.isOK)
                        {
                            ret = new ReturnInfo(false, 0, "manual cancel");
                            return ret;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    LogHelper.Test(LogLevel.INFO, "Complete IniMeter");
                    LogHelper.Test(LogLevel.INFO, "Start ResetPosition");
                    ret = FactoryDevice.Factory.GetPositionController().Restart();
                    //初始化设备ok后开始归零并且设置旋转台角度
                    ret = FactoryDevice.Factory.GetTurntable().Reset();
                    if (!ret.isOK)
                    {
                        LogHelper.Test(LogLevel.ERROR, "Reset:" + ret.message);
                        TestException?.Invoke(new ExceptionArgs(TestID, ret.message, false, TestMode, ret.errorCode));
                        return ret;
                    }
                    break;
                }
                catch (Exception e)
                {
                    ReturnInfo res = TestException?.Invoke(new ExceptionArgs(TestID, e.Message, true, TestMode, 200000));
                    if (res == null)
                    {
                        LogHelper.Test(LogLevel.ERROR, "Test Error");
                        return new ReturnInfo(false, 0, e.Message);
                    }
                    else if (res.isOK)
                    {
                        return new ReturnInfo(false, 0, e.Message);
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            TestPointPlace = 0;
            return new ReturnInfo(true);
        }
        /// <summary>
        /// 连接设备,并将单元盒切换到对应的射频通路
        /// </summary>
        /// <returns></returns>
        public ReturnInfo IniLowerMachine()
        {
            LogHelper.Test(LogLevel.INFO, "Start IniLowerMachine");

            ReturnInfo ret = ConnectAll();
            if (!ret.isOK)
            {
                LogHelper.Test(LogLevel.ERROR, "ConnectAll:" + ret.message);
                TestException?.Invoke(new ExceptionArgs(TestID, ret.message, true, TestMode, ret.errorCode));
                return ret;
            }
            //发送命令前需要先将单元盒设备切换到射频通路
            if (TestMode == EnumModeType.PRF)
                ret = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TX, 0);
            else
                ret = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.RX, 0);
            if (!ret.isOK)
                return ret;

            LogHelper.Test(LogLevel.INFO, "Complete ResetPosition");
            return new ReturnInfo(true);
        }
        private ReturnInfo PositioningMovement(GprsSisoTestPoint testPoint)
        {
            //首先确定极化方向
            var setPolar = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            if (!setPolar.isOK) return setPolar;

            //根据转台方向配置确定偏移
            double r = 0;
            if (int.Parse(CfgSetting.Setting.Equipment.controllers.FirstOrDefault(i => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID()).@extension.direction) == 0)
            {
                r = testPoint.PhiTarget;
            }
            else
            {
                r = 360 - testPoint.PhiTarget;
            }
            return FactoryDevice.Factory.GetPositionController().PositioningMovement(r, testPoint.ThetaTarget);
        }

        /// <summary>
        /// 用于测试过程中仪表相关参数的设置，初始化和格式化
        /// </summary>
        /// <param name="testPoint"></param>
        /// <returns></returns>
        private ReturnInfo DataOutput(GprsSisoTestPoint testPoint)
        {
            double real = default, imag = default, trueReal = default, trueImag = default;
            ReturnInfo ret = new ReturnInfo(false);
            LogHelper.Test(LogLevel.INFO, $"Start {testPoint.testType} test");


            List<double> lstReading = new List<double>();
            List<double> lstAct = new List<double>(testPoint.measureCount);
            //每个点都有自己的读取数据点集合
            List<double> lstData = new List<double>(testPoint.measureCount);

            //准备暂存当前测试数据
            double meterData = double.NaN;

            //开始读取当前点的数据
            for (int count = 0; count < testPoint.measureCount; count++)
            {

                switch (activeModel.id)
                {
                    case "006004001":
                        var function = FactoryDevice.Factory.GetAnritsu8821cGprsFunction();
                        function.SetChannelGprs(testPoint.channel);
                        if (testPoint.testType == EnumModeType.PRR)
                        {
                            function.SetTISEnvGprs(activeModel.publicPart.berTestTimeout.Value);
                            ret = function.DataCaptureGsm(testPoint.testType, ref meterData);
                        }
                        else if (testPoint.testType == EnumModeType.PRF)
                        {
                            function.SetTRPEnvGprs(activeModel.publicPart.powerMeasureTimeout.Value);
                            ret = function.DataCaptureGsm(testPoint.testType, ref meterData);
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "test type error");
                        }

                        break;
                    case "006002001":
                        var function1 = FactoryDevice.Factory.GetCmw500GprsFunction();
                        function1.SetChannelGsm(testPoint.channel);

                        if (testPoint.testType == EnumModeType.PRR)
                        {
                            function1.SetTISEnvGprs(activeModel.publicPart.berTestTimeout.Value);
                        }
                        else if (testPoint.testType == EnumModeType.PRF)
                        {
                            function1.SetTRPEnvGprs(activeModel.publicPart.powerMeasureTimeout.Value);
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "test type error");
                        }
                        ret = function1.DataCaptureGprs(testPoint.testType, ref meterData);
                        break;
                    default:
                        break;
                }

                lstReading.Add(meterData);//读出值
                // 补偿外部衰减
                {
                    if (testPoint.testType != EnumModeType.PRF)
                        trueReal = meterData + activeModel.publicPart.externalAttCTSOut.Value;
                    else
                        trueReal = meterData - activeModel.publicPart.externalAttCTSIn.Value;
                    meterData = trueReal;
                }
                if (!ret.isOK)
                {
                    break;
                }

                if (!CommonFunction.IsNullOrWhiteSpace(ret.message))
                {
                    LogHelper.Test(LogLevel.ERROR, $"MeterGetData({testPoint.testType}):{ret.message} {{freq:{testPoint.channel},thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                }

                lstAct.Add(meterData);
            }
            if (!ret.isOK)
            {
                TestErr(ret.errorCode, $"MeterGetData:{ret.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}", false);
                return new ReturnInfo(false, 0, "Continue");
            }

            LogHelper.Test(LogLevel.INFO, $"Complete reading {testPoint.testType} data");

            Algorithm.Common.Utils.ChangeLogPhaseToComplex(ref real, ref imag, lstAct.Average());

            if (CommonFunction.IsInvalidMeasuredResult(real))
                return new ReturnInfo(false);

            TestResultData realTest = new TestResultData()
            {
                values = new List<double>(),
                freq = testPoint.Freq,
                thetaAngle = testPoint.ThetaTarget,
                phiAngle = testPoint.PhiTarget,
                polar = testPoint.PolarTarget,
            };
            realTest.values.Add(real);
            realTest.values.Add(imag);

            double passiveFreq = 0;
            switch (activeModel.id)
            {
                case "006004001":
                    var anritsuModel = TemplateBase.CreatNewModel(templateContent) as GprsSisoAnritsu8821CDefalultModel;
                    passiveFreq = anritsuModel.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq).passive.Value;
                    break;
                case "006002001":
                    var cmwModel = TemplateBase.CreatNewModel(templateContent) as GprsSisoCMW500DefalultModel;
                    passiveFreq = cmwModel.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq).passive.Value;
                    break;
            }

            var eaRsult = Algorithm.KeyValue.ActiveResultCalc.CalcActiveResult(new Algorithm.KeyValue.ActiveCalcParam
            {
                activeId = activeModel.id,
                passivePath = activeModel.publicPart.keyActivePoints.passiveReport,
                testValue = realTest,
                type = testPoint.testType,
                passiveFreq = passiveFreq,
            });

            eaRsult.meterReading = lstReading.Average();
            eaRsult.meterAtt = testPoint.testType == EnumModeType.PRF ? activeModel.publicPart.externalAttCTSIn.Value : activeModel.publicPart.externalAttCTSOut.Value;

            Algorithm.Common.Utils.ChangeLogPhaseToComplex(ref trueReal, ref trueImag, eaRsult.testResult);

            if (CommonFunction.IsInvalidMeasuredResult(trueReal))
                return new ReturnInfo(false);

            // 替换验证过程中的变量，以真实数据走到最后的GTB
            realTest.values.Clear();
            realTest.values.Add(trueReal);
            realTest.values.Add(trueImag);

            OnRawData(testPoint, trueReal, trueImag);

            // 暂存数据,结束时写入GTB
            return OnSaveRawData(eaRsult);
        }

        #region Active Infomation
        GprsSisoBaseModel activeModel = null;

        public ITemplate Template => activeModel;

        //模板内容
        string templateContent = string.Empty;

        public bool isRelevance = false;

        private bool isWorkerRun = false;

        public GprsSisoTest(string testID, string content)
        {
            TestID = testID;
            templateContent = content;
        }

        #region Create Measuring Position
        /// <summary>
        ///构建测量点
        /// </summary>
        public ReturnInfo CreateSequences()
        {
            if (activeModel == null)
                return new ReturnInfo(false, 0, "Template not initialization");

            try
            {
                EnumModeType em;
                switch (activeModel.id)
                {
                    case "006004001":
                    case "006002001":
                        em = 0;
                        foreach (var s in activeModel.publicPart.testType.Split(new char[] { '&' }))
                        {
                            em |= Algorithm.Common.Utils.CastEnumStrToLower<EnumModeType>(s.ToLower());
                        }
                        TestMode = em;
                        break;
                    default:
                        LogHelper.DebugSys("Template Error");
                        return new ReturnInfo(false, 0, "template error in active createsequences");
                }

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
                    return new ReturnInfo(false, 300000, null);
                }

                #region 创建复合测量点
                int Tx = 0;
                int Rx = 0;

                foreach (var fp in activeModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!fp.isEnabled) continue;
                    var trueRxCh = fp.direction == "Tx" ? activeModel.publicPart.channelSetup[Tx].txChNum : activeModel.publicPart.channelSetup[Rx].rxChNum;
                    if (fp.direction == "Tx")
                        Tx++;
                    else
                        Rx++;

                    foreach (var pp in fp.conditions)
                    {
                        GprsSisoTestPoint temp = new GprsSisoTestPoint()
                        {
                            channel = int.Parse(trueRxCh),
                            Freq = fp.rb.Value,
                            measureCount = activeModel.publicPart.keyActivePoints.measureCount > 0 ? activeModel.publicPart.keyActivePoints.measureCount : 1,
                            PhiTarget = pp.turntableAngle.Value,
                            ThetaTarget = pp.antennaAngle.Value,
                            PolarTarget = pp.antennaPolarization.ToLower() == "phi" ? Polar.Phi : Polar.Theta,
                            testType = fp.direction == "Tx" ? EnumModeType.PRF : EnumModeType.PRR,
                        };
                        TestSequences.Add(temp);
                    }
                }

                #endregion

                if (TestSequences.Count == 0)
                {
                    return new ReturnInfo(false, 300000, null);
                }

                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, "createsequences error in active:" + e.Message);
            }
        }
        #endregion
        #endregion

        #region ITestProcess
        public ReturnInfo CreateTemplate(string content)
        {
            templateContent = content;
            var modelid = TemplateBase.CreatNewModel(content).id;

            switch (modelid)
            {
                case "006004001":
                    var model1 = GprsSisoAnritsu8821CDefalultModel.CreatNewModel(content);
                    activeModel = model1;
                    activeModel.publicPart = model1.publicPart;
                    break;
                case "006002001":
                    var model2 = GprsSisoCMW500DefalultModel.CreatNewModel(content);
                    activeModel = model2;
                    activeModel.publicPart = model2.publicPart;
                    break;
                default:
                    return new ReturnInfo(false, 0, "content is not active template content");
            }

            if (activeModel == null) return new ReturnInfo(false, 0, "content error");

            {
                EnumModeType em = 0;
                foreach (var s in activeModel.publicPart.testType.Split(new char[] { '&' }))
                {
                    em |= Algorithm.Common.Utils.CastEnumStrToLower<EnumModeType>(s.ToLower());
                }
                TestMode = em;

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
        }

        /// <summary>
        /// 开始测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo StartTest()
        {
            try
            {
                if (!isWorkerRun)
                {
                    testStartTime = DateTime.Now;
                    isWorkerRun = true;
                    testWorker = new Thread(() =>
                    {
                        try
                        {
                            _ = Launch();
                        }
                        finally
                        {
                            isWorkerRun = false;
                        }
                    })
                    { IsBackground = true };
                    testWorker.Start();
                    Status = ProcessStatus.Test;
                    LogHelper.Test(LogLevel.INFO, "PrcessCtrl:StartTest");
                    TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                    return new ReturnInfo(true);
                }
                else
                {
                    return new ReturnInfo(false, 0, "Test was start");
                }
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        Thread testWorker;

        //当前测试状态保存在Status 而不是Worker.threadState
        public ReturnInfo EmergencyStop()
        {
            if (testWorker == null) return new ReturnInfo(false);
            Status = ProcessStatus.Emergency;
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
                    if ((testWorker.ThreadState & System.Threading.ThreadState.Suspended) == System.Threading.ThreadState.Suspended)
                    {
                        LogHelper.Test(LogLevel.INFO, "PrcessCtrl:EmergencyStop");
                        testWorker?.Resume();
                    }
                }
                CommonFunction.DoBusyWait(50);
            }
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            return new ReturnInfo(true);
        }

        public ReturnInfo Resume()
        {
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                Status = ProcessStatus.Test;
                testWorker.Resume();
                LogHelper.Test(LogLevel.INFO, "PrcessCtrl:Resume");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        public ReturnInfo Cancel()
        {
            if (testWorker == null) return new ReturnInfo(false);
            int times = 100;
            while (testWorker.IsAlive && times-- > 0)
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
                    if ((testWorker.ThreadState & System.Threading.ThreadState.Suspended) == System.Threading.ThreadState.Suspended)
                    {
                        testWorker?.Resume();
                    }
                }
                CommonFunction.DoBusyWait(50);
            }
            if (times >= 0)
            {
                LogHelper.Test(LogLevel.INFO, "PrcessCtrl:Cancel");
                Status = ProcessStatus.Cancel;
            }
            return new ReturnInfo(times >= 0);
        }

        public ReturnInfo Suspend()
        {
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                Status = ProcessStatus.TestPause;
                testWorker?.Suspend();
                LogHelper.Test(LogLevel.INFO, "PrcessCtrl:Suspend");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        public ITestPoint MoveToNextTestPoint()
        {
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
        /// 开始测试前的准备工作
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Initialized()
        {
            ReturnInfo result = InitFile();
            if (!result.isOK)
            {
                return result;
            }

            TestPointPlace = 0;

            return new ReturnInfo(true);
        }

        /// <summary>
        /// 重新测试
        /// </summary>
        /// <param name="testID">测试ID</param>
        /// <returns></returns>
        [Obsolete("discard")]
        public ReturnInfo InitiAnewTest(string testID)
        {
            //判断是否存在GTB报告：查询报告和测试项关联表
            t_test_results tests = AppService.TestResultsSelect(testID);
            if (tests == null)
                return new ReturnInfo(false, 400004, "trans0099");
            var foldergtb = Path.Combine(Environment.CurrentDirectory, tests.path, tests.name);
            bool isExit = File.Exists(foldergtb);
            if (!isExit) return new ReturnInfo(false, 400004, "trans0099");
            using (GtbService gtb = new GtbService(foldergtb))
            {
                //检测上次测试模板
                if (gtb.MetaSelect().FirstOrDefault(i => i.name == "template") == null)
                {
                    return new ReturnInfo(false, 400004, "trans0099");
                }

                //根据报告初始化测试过程
                var ret = Initialized();
                return ret;
            }
        }
        #endregion
    }

#if false // 与 GprsSisoTestPoint.cs 重复, 以文件中的为准
    public sealed class GprsSisoTestPoint : ITestPoint
    {
        public int channel;

        public double Freq;

        public int measureCount;

        public double PhiTarget;

        public double ThetaTarget;

        public Polar PolarTarget;

        public EnumModeType testType;

        public override string ToString()
        {
            return $"Ch:{channel},Fr:{Freq},Po:{PhiTarget},Th:{ThetaTarget},RxP:{PolarTarget},Cnt:{measureCount}";
        }
    }
#endif
}
