/*
 * Runs one active BT radiated test, covering TRP, TIS or both, as a test process. TestCheck parses
 * the template, connects the meter, builds the list of test points and loads path loss.
 * Initialized then creates the result GTB files and their database records, and StartTest runs
 * Launch on a background thread. Launch sets the switch and the instrument, and for each point it
 * moves the positioner, reconnects the DUT, reads and corrects the level, and buffers the result
 * in trpRets or tisRets. Finish shuts the hardware down, and EndTest either writes those results,
 * the path loss and the timing metadata into the open GTB services and commits the records, or
 * deletes everything on cancel or error. Pause, resume, cancel and emergency stop act directly on
 * the worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using static GARDENOR.TelriTro.HAL.LAL.DeviceControl.FactoryDevice;
using GARDENOR.TelriTro.TestProcess.Common;
using Meter = GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;

namespace GARDENOR.TelriTro.TestProcess.BtSiso
{
    /// <summary>
    ///     BT有源测试过程类
    /// </summary>
    [TID(new[] {"011002001"})]
    public class BtSisoTest :IDataAction, IDataBaseProcess, ITestCheck, ITestFunction, ITestInformation, ITest,
        ITestProcessCtrl
    {
        // Lower-case keys shared by DBObj, dicTestResults and dicGtbMetaModel. The upper-case form
        // names the result subfolder and the file suffix, so a TRP run writes
        // "<id>_<time>_TRP.gtb" under the "TRP" folder.
        public const string TrpValue = "trp";
        public const string TisValue = "tis";
        //当前测试报表id
        
        private string trpRepotID = "";
        // Both report ids stay empty until InitFile assigns fresh GUIDs. OnRawData tags every
        // raw-data event with the id that matches the point's test type.
        private string tisReportID = "";
        
        /// <summary>
        /// 当前文件全路径
        /// </summary>
        public string fullPath;

        /// <summary>
        /// 测试结果根目录
        /// </summary>
        private string testBasePath;

        /// <summary>
        /// 测试线程
        /// </summary>
        private Thread testWorker;

        /// <summary>
        /// 开始测试时间
        /// </summary>
        public DateTime testStartTime { get; private set; }

        /// <summary>
        ///     产生原始数据时触发，输出获取的原始数据
        /// </summary>
        public event Action<RawDataArgs> RawData;

        /// <summary>
        ///     异常时触发，情况如：中断测试、紧急停止等
        /// </summary>
        public event Func<ExceptionArgs, ReturnInfo> TestException;

        /// <summary>
        ///     结束测试时触发，输出测试结果信息
        /// </summary>
        public event Action<EndArgs> TestStatus;

        /// <summary>
        ///     基于CMW500的经典BT测试模式
        /// </summary>
        public EnumModeType TestMode { get; private set; }

        /// <summary>
        ///     报错处理
        /// </summary>
        /// <param name="Inf">报错信息</param>
        /// <param name="ErrorCode">错误代码</param>
        /// <param name="ifCont">是否继续</param>
        public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
        {
            // Logs the message to both log outputs and notifies subscribers. Any decision the
            // handler returns is dropped. Calls with exactly two arguments bind to the other
            // overload, because C# prefers the candidate that needs no default argument.
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.Both);
            TestException?.Invoke(new ExceptionArgs(TestID, Inf, ifCont, TestMode, ErrorCode));
        }

        /// <summary>
        ///     报错处理
        /// </summary>
        /// <param name="Inf">报错信息</param>
        /// <param name="ErrorCode">错误代码</param>
        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            // Always reports the error as continuable and hands back the subscriber's decision.
            // The result is null when no handler is attached. Callers such as Launch and
            // DataOutput read an OK result as a request to cancel.
            LogHelper.Test(LogLevel.Error, Inf, LogDisplay.Both);
            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, TestMode, ErrorCode));
        }

        private void OnTestException(string msg, bool isContinue, int errorcode)
        {
            // Raises the exception event without logging, so callers log first when they need a
            // log entry.
            TestException?.Invoke(new ExceptionArgs(TestID, msg, isContinue, TestMode, errorcode));
        }


        private void OnRawData(BtSisoTestPoint testPoint, double real, double imag)
        {
            // Packs one measured point as a single TestResultData whose values hold [real, imag],
            // with its frequency, angles and polarization. It is raised under the report id of the
            // point's own test type, so TRP and TIS data go to separate reports.
            var datas = new List<TestResultData>();
            var data = new TestResultData
            {
                values = new List<double>()
            };
            data.freq = testPoint.Freq;
            data.phiAngle = testPoint.PhiTarget;
            data.thetaAngle = testPoint.ThetaTarget;
            data.polar = testPoint.PolarTarget;
            data.values.Add(real);
            data.values.Add(imag);
            datas.Add(data);
            RawData?.Invoke(new RawDataArgs(datas, default,testPoint.testType, TestID, testPoint.testType == EnumModeType.TRP ? trpRepotID : tisReportID));
        }

        private ReturnInfo OnSaveRawData(ActiveResultModel data)
        {
            // Sorts a computed result by its direction string, which is exact and case-sensitive:
            // "TX" goes to trpRets and "RX" to tisRets. Any other value is refused and nothing is
            // stored, so DataOutput reports that point as failed.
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

            return new ReturnInfo(true);
        }

        #region ITestFunction

        public void DeleteTestFile()
        {
            // The test log and every open GTB service are closed before the result folder is
            // deleted, because the folder contains the files they hold open. Null entries in DBObj
            // are skipped.
            LogHelper.ShutDownTestLog();
            foreach (var tableObj in DBObj.Values)
            {
                tableObj?.Close();
            }

            CommonFunction.DoBusyWait(2500);
            if (Directory.Exists(testBasePath))
            {
                Directory.Delete(testBasePath, true);
            }
           
        }

        #region 结束阶段

        private void WirteLoadResultData(GtbService gtbService, List<ActiveResultModel> testResults,EnumModeType type)
        {
            // Opens the passive report named by the template. Its "freq_scale" and "template" meta
            // entries are read, and the template is deserialized so that the passive measurement
            // setup can be read.
            var passiveService = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport);
            
            //read
            int passiveFreq = 0;
            
            string passiveTemplate = null;
            
            // int.Parse throws if "freq_scale" is not an integer. If the entry is missing,
            // passiveFreq stays 0, and every passive lookup below would then query frequency 0.
            passiveService.MetaSelect().ForEach(i =>
            {
                if (i.name == "freq_scale")
                    passiveFreq = int.Parse(i.value);
    
                if (i.name == "template")
                    passiveTemplate = i.value;
                
            });
            //反序列化
            TemplateParam param = YamlHelper.DeserializerParam<TemplateParam>(passiveTemplate);

            var dataStream = FreqChgHelper.FreqChg(param.modeFreq.frequency);
            // Only this template id is handled. For any other id nothing is written, but both
            // services are still closed at the end.
            switch (activeModel.id)
            {
                case "011002001":
                    var activeModel = this.activeModel as BtClassicRSCMW500DefalultModel;
                    var testPassive = new List<double>();
                    switch (type)
                    {
                        case EnumModeType.TRP:
                            foreach (var item in activeModel.publicPart.keyActivePoints.freqPoints)
                            {
                                if (!item.isEnabled)
                                {
                                    continue;
                                }

                                // The direction is compared case-sensitively with "Tx" or "Rx".
                                // For TRP only the enabled transmit points are written, and for
                                // TIS only the enabled receive points, each using its own passive
                                // frequency and rb frequency.
                                if (item.direction=="Tx")
                                {
                                    WirteResultData(gtbService,passiveService,(double)item.passive,passiveFreq,
                                        (double)item.rb,testResults,true);
                                }
                            }
                            break;
                        case EnumModeType.TIS:
                            foreach (var item in activeModel.publicPart.keyActivePoints.freqPoints)
                            {
                                if (!item.isEnabled)
                                {
                                    continue;
                                }

                                if (item.direction=="Rx")
                                {
                                    WirteResultData(gtbService,passiveService,(double)item.passive,passiveFreq,
                                        (double)item.rb,testResults,false);
                                }
                            }
                            break;
                    }
                    break;
            }
            // Closes the target file service as well as the passive one. After this, DBObj still
            // holds the closed service, so it must not be used again.
            gtbService?.Close();
            passiveService?.Close();
        }

        private void WirteResultData(GtbService gtbTestService, GtbService gtbPassiveService, double passiveFreq,int passiveFreqScale, double rbFreq, List<ActiveResultModel> testResults,
            bool isTrp)
        {
            // Builds one load-corrected data set for a single rb frequency. It reads the passive
            // real/imaginary results at the matching passive frequency, turns them into amplitudes
            // with CalcTest, shifts each amplitude by the measured active power at this frequency,
            // and writes the grid and the matching raw active records into the target file.
            try
            {
                //被动文件数据
                var passiveDataModel = GtbDataFactory.CreateInstance(activeModel.publicPart.keyActivePoints.passiveReport, false);
                //联合查询条件
                Dictionary<string, int> dicCriteria = new Dictionary<string, int>
                {
                    {"freq",(int)Math.Round(passiveFreq*passiveFreqScale)}
                };
                //被查询联合字段
                List<string> lstColumAlias = new List<string>
                {
                    {"real"},
                    {"imaginary"}
                };
                // The passive query key is the scaled integer frequency. For example, passiveFreq
                // 2402 with freq_scale 1000 gives 2402000. Math.Round runs before the cast, so a
                // value such as 2401999.9999 becomes 2402000 instead of being truncated.
                passiveDataModel.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(dicCriteria, lstColumAlias);
               
                CalcTest.CalcTestValue(passiveDataModel, out var testValue);


                //data structure transfer
                double passivePwr = 0;
                // Takes powerRev from the first buffered result whose rbFreq matches according to
                // CommonFunction.Contrast. TRP uses the transmit list and TIS uses the receive
                // list.
                if (isTrp)
                    passivePwr = trpRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                else
                    passivePwr = tisRets.Find(i => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
                // Keyed by (rbFreq, polar, theta, phi) taken from the passive key, with the
                // passive frequency replaced by the rb frequency. Dictionary.Add throws on a
                // duplicate key, and the catch below turns that into a write error.
                Dictionary<Tuple<double, Polar, double, double>, IQResult> cachetTableSet =
                    new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
                foreach (var result in testValue.resultSetAmplitude)
                {
                    // TRP adds the passive amplitude to the active power, and TIS subtracts it.
                    // For example, powerRev 10 with a passive value of -3 gives 7 for TRP and 13
                    // for TIS. Only real is set, so imaginary keeps its default value.
                    if (isTrp)
                    {
                        var calcAmplitude = passivePwr + result.Value;
                        var iqResult = new IQResult()
                        {
                            real = calcAmplitude
                        };
                        cachetTableSet.Add(new Tuple<double, Polar, double, double>(rbFreq, result.Key.Item2, result.Key.Item3, result.Key.Item4),
                            iqResult);
                    }
                    else
                    {
                        var calcAmplitude = passivePwr - result.Value;
                        var iqResult = new IQResult()
                        {
                            real = calcAmplitude
                        };
                        cachetTableSet.Add(new Tuple<double, Polar, double, double>(rbFreq, result.Key.Item2, result.Key.Item3, result.Key.Item4),
                            iqResult);
                    }
                }

                var results = new List<Result>();
                var columnAlias = new List<string>();
                columnAlias.Add("real");
                columnAlias.Add("imaginary");
                foreach (var result in cachetTableSet)
                {
                    // Grid entries with Polar.NULL are left out of the written results.
                    if (result.Key.Item2 == Polar.NULL)
                    {
                        continue;
                    }
                    var resutItem = new Result()
                    {
                        columnValue = new List<double>()
                        {
                            result.Value.real,
                            result.Value.imaginary,
                        },
                        freq = rbFreq,
                        polar = result.Key.Item2,
                        theta = result.Key.Item3,
                        phi = result.Key.Item4,
                    };
                    results.Add(resutItem);
                }

                // The scale is read from the target file's own meta, so values are stored with the
                // scale that this file declares.
                var scale = gtbTestService.SelectScale();
                
                //insert data
                gtbTestService.ResultsInsert(results, columnAlias, scale);
                
                // Stores every buffered active record at this rb frequency, not only the first one
                // used for powerRev.
                if(isTrp)
                    gtbTestService.ResultActiveInsert(trpRets.FindAll(i => CommonFunction.Contrast(i.rbFreq, rbFreq)));
                else
                    gtbTestService.ResultActiveInsert(tisRets.FindAll(i =>CommonFunction.Contrast(i.rbFreq, rbFreq)));
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.Error, $"Write result file error.{ex}",LogDisplay.Form);
                // The full exception is logged to the form only. Callers receive a generic message
                // without the inner exception, and EndTest does not catch it.
                throw new Exception("Write result file error.");
            }
        }

        private ReturnInfo OnWritePathloss()
        {
            // For every open result file, the stored path-loss table is deleted and then replaced
            // by the losses loaded in CheckFile. It stops at the first null service or failed
            // insert, so files later in the dictionary are left untouched.
            foreach (var item in DBObj.Values)
            {
                if (item == null)
                    return new ReturnInfo(false);
                item.PathLossDelete();
                if (!item.PathLossInsert(pathLosse))
                {
                    return new ReturnInfo(false);
                }
            }
            return new ReturnInfo(true);
        }
        
        /// <summary>
        ///     写文件
        /// </summary>
        /// <param name="gtbService">GTB数据库数据服务</param>
        /// <param name="testResults">测试结果</param>
        public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
        {
            //构建数据
            var results = new List<Result>();
            // Writes buffered results without passive correction. Each record becomes real =
            // meterRawData and imaginary = 0 at its rb frequency and angles, and uses the global
            // scales rather than the scales stored in the file.
            var capture = new List<string>();
            capture.Add("real");
            capture.Add("imaginary");

            for (int i = 0; i < testResults.Count; i++)
            {
                var result = new Result()
                {
                    columnValue = new List<double>()
                    {
                        testResults[i].meterRawData,
                        0
                    },
                    freq = testResults[i].rbFreq,
                    phi = testResults[i].phiAngle,
                    theta = testResults[i].thetaAngle,
                    polar = testResults[i].polar,
                };
                results.Add(result);
            }

            var scale = new ResultScale()
            {
                result = GlobalConfig.ResultScale,
                theta = GlobalConfig.ThetaScale,
                phi = GlobalConfig.PhiScale,
                freq = GlobalConfig.FreqScale
            };

            //insert data
            gtbService.ResultsInsert(results, capture, scale);
            // The service is closed here, which is why EndTest writes path loss and metadata
            // before calling the writers.
            gtbService?.Close();
        }

        #endregion

        #region 开始阶段

        /// <summary>
        ///     初始化测试进程
        /// </summary>
        public ReturnInfo InitTestProcess()
        {
            //创建文件
            var taskItem = AppService.QueryTaskItembyId(TestID);
            // Records the start time and formats it as yyyyMMddHHmmss to name the folder and
            // files. StartTest later overwrites testStartTime, and EndTest uses that later value
            // for the duration, while the names keep this first one.
            testStartTime = DateTime.Now;
            var startTime = testStartTime.ToString("yyyyMMddHHmmss");

            var funcMeterLink = AppService.QueryFuncMeterLink(taskItem.func_meter_id);
            var meter = AppService.QueryMeter(funcMeterLink.meter_id);
            var function = AppService.QueryFunction(funcMeterLink.function_id);

            // Relative to the working directory, for example Result/<function
            // name>/011002001_20240101120000, under which TRP and TIS subfolders are created.
            testBasePath = Path.Combine(
                "Result",
                function.name,
                activeModel.id + "_" + startTime);
            
            switch (activeModel.id)
            {
                case "011002001":
                    // A factory, so that TRP and TIS each get their own meta object. Reusing one
                    // object would let the TIS changes to FileType and ActiveTestTarget overwrite
                    // the TRP ones. StartTime and EndTime start equal with Duration "0" until
                    // EndTest calls MetaUpdate.
                    Func<GtbBtSisoMetaModel> createMeta = () => new GtbBtSisoMetaModel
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
                        TemplateId = activeModel.id,
                        TemplateTestType = activeModel.publicPart.testType,
                        ModelName = GlobalConfig.DutModelName,
                        ProjectName = GlobalConfig.DutProjectName,
                        KeyValue = "",

                    };
                    var meta = createMeta();
                    // Bit 2 of the combined mode flags, as tested by JudgmentDataBit, selects the
                    // TRP file, and bit 3 selects the TIS file. A "TRP&TIS" template therefore
                    // creates both files.
                    if (CommonFunction.JudgmentDataBit((int)TestMode, 2))
                    {
                        // In Load mode, the passive report's template is copied into the meta and
                        // the file is marked as a load type. Find(...).value throws if the passive
                        // file has no "template" entry.
                        if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                        {
                            using (var gtb = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport))
                            {
                                meta.ActiveRelevanceTemplate = gtb.MetaSelect().Find(p => p.name == "template").value;
                                meta.FileType = GtbFileType.Active_Load;
                            }
                        }
                        else
                        {
                            meta.FileType = GtbFileType.Active_None;
                        }
                        
                        //write
                        var data = new t_test_results
                        {
                            id = trpRepotID,
                            name = activeModel.id + "_" + startTime+"_"+TrpValue.ToUpper() +".gtb",
                            func_meter_id = taskItem.func_meter_id,
                            path = Path.Combine(testBasePath, TrpValue.ToUpper()),
                            state = 1,
                            create_time = testStartTime
                        };
                        // The record starts with state 1 and is kept in memory only. EndTest
                        // inserts it into the database with state 2 after a completed run, so an
                        // aborted run leaves no record.
                        dicTestResults[TrpValue] = data;
                        
                        meta.ActiveTestTarget = TrpValue.ToUpper();
                        dicGtbMetaModel[TrpValue] = meta;
                        CreateFileInitGtb("TRP", dicTestResults[TrpValue], dicGtbMetaModel[TrpValue]);
                    }
                    if (CommonFunction.JudgmentDataBit((int)TestMode, 3))
                    {
                        // A fresh meta object from the factory, independent of the one stored for
                        // TRP.
                        meta = createMeta();
                        if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                        {
                            using (var gtb = new GtbService(activeModel.publicPart.keyActivePoints.passiveReport))
                            {
                                meta.ActiveRelevanceTemplate = gtb.MetaSelect().Find(p => p.name == "template").value;
                                meta.FileType = GtbFileType.Active_Mask_Load;
                            }
                        }
                        else
                        {
                            meta.FileType = GtbFileType.Active_Mask;
                        }
                        //write
                        var data = new t_test_results
                        {
                            id = tisReportID,
                            name = activeModel.id + "_" + startTime+"_"+TisValue.ToUpper()+".gtb",
                            func_meter_id = taskItem.func_meter_id,
                            path = Path.Combine(testBasePath, TisValue.ToUpper()),
                            state = 1,
                            create_time = testStartTime
                        };
                        dicTestResults[TisValue] = data;
                        
                        meta.ActiveTestTarget = TisValue.ToUpper();
                        dicGtbMetaModel[TisValue] = meta;
                        // Each call replaces fullPath, so after a combined run it holds the TIS
                        // file path.
                        CreateFileInitGtb("TIS", dicTestResults[TisValue], dicGtbMetaModel[TisValue]);
                    }
                    
                    break;

            }

            return new ReturnInfo(true);
        }

        /// <summary>
        /// 创建文件初始化GTB
        /// </summary>
        /// <param name="gtbSuffix"></param>
        /// <param name="testResults"></param>
        /// <param name="gtbDataModel"></param>
        public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
        {
            // Builds the absolute file path from the working directory and the record's relative
            // path and name, and creates the folder if it is missing. The test log also lives
            // under testBasePath.
            fullPath = Path.Combine(
                System.Environment.CurrentDirectory, testResults.path, testResults.name);

            //创建GTB文件
            string pathDir = Path.GetDirectoryName(fullPath);
            //先检测文件夹是否存在，没有则创建
            if (!Directory.Exists(pathDir))
                Directory.CreateDirectory(pathDir);
            
            //创建日志文件
            LogHelper.CreateTestLog(testBasePath);

            // The file is built from the template first, and only then opened and stored in DBObj
            // under the key for the suffix. Any suffix other than "TRP" is stored as TIS. The bool
            // result of InitGtbFile is not checked.
            InitGtbFile(fullPath, gtbDataModel);
            //打开GTB文件
            if (gtbSuffix == "TRP")
                DBObj[TrpValue] = new GtbService(fullPath);
            else
                DBObj[TisValue] = new GtbService(fullPath);
        }

        public void AttachPassiveResult(string relevaPath , string testResultsId)
        {
            // Copies the passive report file into the given folder, which is relative to the
            // working directory, and links it to the result record with link type 10.
            var releSourcePath = activeModel.publicPart.keyActivePoints.passiveReport;
            //创建附属文件
            string relePath = Path.Combine(relevaPath,Path.GetFileName(releSourcePath)); 
            string transPath = Path.Combine(
                System.Environment.CurrentDirectory, relePath);
            Directory.CreateDirectory(Path.GetDirectoryName(transPath));
            FileHelper.CopyFile(releSourcePath,transPath);
            
            //关联到数据库
           var deta = DateTime.TryParse(AppService.ResultTestsSelect().Find(o => o.name == Path.GetFileName(transPath))?.createTime, out var time);
            // The link's create time is taken from an existing test-result record with the same
            // file name when its createTime parses as a date. Otherwise the test start time is
            // used.
            if (!deta)
            {
                time = testStartTime;
            }
            var model = new t_result_links
            {
                id = Guid.NewGuid().ToString("N"),
                name = Path.GetFileName(transPath),
                result_id = testResultsId,
                type = 10,//被动
                path = Path.GetDirectoryName(relePath),
                create_time = time
            };
            AppService.ResultLinksInsert(model);
        }

        /// <summary>
        ///     初始化文件
        /// </summary>
        public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
        {
            // Copies the bundled Component/test.gtb template to the target path. If the copy fails
            // it returns false before opening anything. Otherwise it deletes every meta entry and
            // writes the entries of the given model.
            if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath))
                return false;
            using (var gtb = new GtbService(gtbPath))
            {
                gtb.MetaDeleteAll();
                gtb.MetaInsert(gtbMetaModel.GetMeta());
            }
            return true;
        }

        public ReturnInfo InitFile()
        {
            try
            {
                // GUIDs in "N" format, which are 32 hex digits with no hyphens. New ids on each
                // call keep a repeated run from reusing earlier report ids. Any exception from
                // file or record creation comes back as a failed ReturnInfo carrying its message.
                trpRepotID = Guid.NewGuid().ToString("N");
                tisReportID = Guid.NewGuid().ToString("N");
                //创建文件
                return InitTestProcess();
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        #endregion

        #region 准备阶段

        /// <summary>
        ///     校验连接
        /// </summary>
        public ReturnInfo CheckConnect()
        {
            //检测设备配置
            var rec = FactoryDevice.Factory.CheckAllDeviceConnect();
            // Checks that all configured devices are reachable. It then finds the meter tied to
            // this template, looks up that meter's address in the equipment settings by device ID,
            // and connects to it. Each missing step stops the check with its own failure.
            if (!rec.isOK)
                return rec;
            
            //检测设备连接
            var meter = FactoryDevice.Factory.GetMeterWithTemplateID(Template.GetTemplateID());
            if (meter == null)
                return new ReturnInfo(false, 0, "trans0579");
            var LUTControl = CfgSetting.Setting.Equipment.meters
                .FirstOrDefault(i => i.deviceInfo.ID == meter.GetDeviceID());
            if (LUTControl == null)
                return new ReturnInfo(false, 903005, "Not found address where deviceID = " + meter.GetDeviceID());
            return meter.Connect(LUTControl.deviceInfo.Addr);  
        }

        /// <summary>
        ///     检查文件
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CheckFile()
        {
            try
            {
                // Collects the distinct rb frequencies of the enabled points. The inner loop adds
                // the same frequency once per condition, and Distinct collapses the repeats. A
                // point with no conditions contributes no frequency.
                var FreqSet = new List<double>();
                //获取模板定义的链路损耗点
                foreach (var freqPoint in activeModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!freqPoint.isEnabled)
                        continue;
                    foreach (var item in freqPoint.conditions)
                    {
                        FreqSet.Add((double)freqPoint.rb);
                    }

                }

                FreqSet = FreqSet.Distinct().ToList();
                // Loads the path loss for these frequencies and the current TestMode. TestMode is
                // only set once CreateTemplate or CheckTemplate has run, which is why TestCheck
                // calls this step after them.
                var ret = VnaLoss.GetActiveFuzzyFreqLoss(activeModel.id,TestMode,FreqSet,out var pathlosses, out _);
                if (!ret.isOK)
                {
                    return ret;
                }
                
                pathLosse = pathlosses;
                // Both bounds include disabled points. Sorting descending and taking the last
                // element gives the smallest rb. FirstOrDefault returns null on an empty list, and
                // the resulting exception comes back as a failure through the catch.
                var maxFreq = activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).FirstOrDefault().rb;
                var minFreq = activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending(p => p.rb).LastOrDefault().rb;
                // Fails with code 300003 when the template range lies outside the loss table,
                // comparing against its first and last entries. For example, templates spanning
                // 2402–2480 against a table whose first frequency is 2500 fail here.
                if (maxFreq < pathLosse.First().freq || minFreq > pathLosse.Last().freq)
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
        ///     检查硬件兼容性
        /// </summary>
        public ReturnInfo CheckHardware()
        {
            // Has no hardware checks and always succeeds.
            return new ReturnInfo(true);
        }

        public ReturnInfo CheckTemplate()
        {
            // Checking the template means building the test sequence, which also sets TestMode and
            // isRelevance.
            return CreateSequences();
        }

        public ReturnInfo TestCheck()
        {
            // The order matters. CreateTemplate must run first because every later check reads
            // activeModel, and CheckFile depends on the TestMode that is set before it. The first
            // failure is returned unchanged.
            var ret = CreateTemplate(templateContent);

            if (!ret.isOK)
            {
                return ret;
            }

            ret = CheckConnect();
            if (!ret.isOK)
            {
                return ret;
            }

            ret = CheckTemplate();
            if (!ret.isOK)
            {
                return ret;
            }

            ret = CheckFile();
            if (!ret.isOK)
            {
                return ret;
            }

            ret = CheckHardware();
            if (!ret.isOK)
            {
                return ret;
            }
    
            return new ReturnInfo(true);
        }

        public ReturnInfo ConnectAll()
        {
            var ret = CheckConnect();
            if (!ret.isOK)
                return ret;
            LogHelper.Test(LogLevel.Info, "Complete ConnectAll");
            return new ReturnInfo(true);
        }

        public ReturnInfo DisposeAll()
        {
            try
            {
                LogHelper.Test(LogLevel.Info, "Start DisposeAll");
                // Any exception is reported as non-continuable and turned into a ReturnInfo
                // carrying the function error code.
                var ret = FactoryDevice.Factory.DisposeAllDeviceConnect();
                LogHelper.Test(LogLevel.Info, "Complete DisposeAll");
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.Error, ex.ToString());
                TestException?.Invoke(new ExceptionArgs(TestID, ex.Message, false, TestMode,
                    CodeList.GetFunctionErrorCode(ex)));
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        #endregion

        #region 结束阶段

        /// <summary>
        ///     测试完成后操作
        /// </summary>
        public ReturnInfo Finish()
        {
            // The status at entry is what EndTest and the final event receive, and it is written
            // back at the end.
            var status = Status;
            LogHelper.Test(LogLevel.Info, "Start Finish");
            // A failed positioner restart is only logged as a warning, so cleanup and result
            // handling still go ahead.
            var ret = FactoryDevice.Factory.GetPositionController().Restart();
            if (!ret.isOK)
            {
                LogHelper.Test(LogLevel.Warn, "Reset:" + ret.message);
            }
            
            // The signal is switched off and devices are released before the results are
            // processed, so hardware shutdown does not depend on file work succeeding.
            TurnOFFSignal();
            DisposeAll();
            
            //结束阶段
            ReturnInfo endRet = EndTest(status);
            if (!endRet.isOK)
            {
                LogHelper.Test(LogLevel.Error, "EndTest:" + endRet.message);
            }
            // For each result file that exists after EndTest, the key values are computed through
            // its own GTB service. On cancel or error, EndTest has already deleted the files, so
            // nothing is computed.
            foreach (var testResult in dicTestResults.Values)
            {
                var resultPath = Path.Combine(System.Environment.CurrentDirectory, testResult.path, testResult.name);
                if (File.Exists(resultPath))
                {
                    List<IResultModel> models = new List<IResultModel>();
                    GtbDataBtClassicSiso GtbData = new GtbDataBtClassicSiso(resultPath, false);
                    using (GtbService gtbService = new GtbService(resultPath))
                    {
                        KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtbService, GtbData, out models);
                    }
                }
            }            
            TestStatus?.Invoke(new EndArgs(status, TestMode, TestID));
            Status = status;
            LogHelper.Test(LogLevel.Info, "Complete Finish");
            return endRet;
        }

        /// <summary>
        ///     结束测试
        /// </summary>
        /// <param name="status"></param>
        private ReturnInfo EndTest(TestStatus status)
        {
            // Only Completed, Cancle and Error are handled. Any other status just shuts down the
            // test log.
            ReturnInfo endRet = new ReturnInfo(true);
            DateTime testEndTime = DateTime.Now;
            switch (status)
            {
                case Base.Interface.ITestProcess.TestStatus.Completed:
                {
                    //更新GTB数据
                    var startTime = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    var endTime = TimeStampHelper.ConvertDateTimeInt(testEndTime);
                    // Duration is the difference of the two converted timestamps, in the units
                    // ConvertDateTimeInt returns.
                    var testDuration = endTime - startTime;
                    if (DBObj.ContainsKey(TrpValue))
                    {
                        DBObj[TrpValue]?.MetaUpdate(startTime, endTime, testDuration,(int)dicGtbMetaModel[TrpValue].FileType);
                    }
                    if (DBObj.ContainsKey(TisValue))
                    {
                        DBObj[TisValue]?.MetaUpdate(startTime, endTime, testDuration,(int)dicGtbMetaModel[TisValue].FileType);
                    }

                    //入库
                    //关联被动
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue]!=null)
                    {
                        // State 2 marks the record as finished when it is inserted. In Load mode,
                        // the passive report is also copied into a "passive" subfolder and linked
                        // to the record.
                        dicTestResults[TrpValue].state = 2;
                        AppService.TestResultsInsert(dicTestResults[TrpValue]);
                        if (isRelevance)
                        {
                            AttachPassiveResult(Path.Combine(testBasePath, TrpValue.ToUpper(), "passive"), dicTestResults[TrpValue].id);
                        }
                    }
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue]!=null)
                    {
                        dicTestResults[TisValue].state = 2;
                        AppService.TestResultsInsert(dicTestResults[TisValue]);
                        if (isRelevance)
                        {
                            AttachPassiveResult(Path.Combine(testBasePath, TisValue.ToUpper(), "passive"), dicTestResults[TisValue].id);
                        }
                    }

                    // Path loss is written while the services are still open. The writers below
                    // close them, so this call must come before them. A failure here is reported
                    // in the returned result but does not stop the writing.
                    if (!OnWritePathloss().isOK)
                    {
                        endRet = new ReturnInfo(false, 0, "Write pathloss error");
                    }
                    
                    //处理数据，关联修正，构建二次加工数据
                    //写数据
                    if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        // "Load" writes passive-corrected data and "None" writes the raw meter
                        // values. For any other patternResult no results are written.
                        if(DBObj.ContainsKey(TrpValue) && DBObj[TrpValue]!=null)
                            WirteLoadResultData(DBObj[TrpValue], trpRets,EnumModeType.TRP);
                        if(DBObj.ContainsKey(TisValue) && DBObj[TisValue]!=null)
                            WirteLoadResultData(DBObj[TisValue], tisRets,EnumModeType.TIS);
                    }
                    else if(activeModel.publicPart.keyActivePoints.patternResult == "None")
                    {
                        if(DBObj.ContainsKey(TrpValue) && DBObj[TrpValue]!=null)
                            WirteResultData(DBObj[TrpValue], trpRets);
                        if(DBObj.ContainsKey(TisValue) && DBObj[TisValue]!=null)
                            WirteResultData(DBObj[TisValue], tisRets);
                    }
                    break;
                }
                case Base.Interface.ITestProcess.TestStatus.Cancle:
                case Base.Interface.ITestProcess.TestStatus.Error:
                {
                    // Each cancel deletes the whole test folder, because CancelTest removes the
                    // parent of the TRP or TIS subfolder.
                    if(DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] !=null)
                        CancelTest(dicTestResults[TrpValue], DBObj[TrpValue]);
                    if(DBObj.ContainsKey(TisValue) && DBObj[TisValue] !=null)
                        CancelTest(dicTestResults[TisValue], DBObj[TisValue]);
                    // Also removes the folder when no file was opened, for example when Launch
                    // failed before any service existed.
                    if (Directory.Exists(testBasePath))
                        FileHelper.DeleteDirectory(testBasePath);
                    break;
                }
            }
            LogHelper.ShutDownTestLog();
            return endRet;
        }

        public void CancelTest(t_test_results testResults, GtbService gtbService)
        {
            // Removes the result record and its links from the database, closes the test log and
            // the GTB service, and then deletes the test base folder. The service must be closed
            // first, so that the file is no longer held open when its folder is deleted.
            var testResult = AppService.ResultTestsSelect().Find(p => p.id == testResults.id);
            // The record path ends in the TRP or TIS subfolder, so taking its parent gives the
            // absolute testBasePath.
            var testResultPath = Path.GetDirectoryName( Path.Combine(Environment.CurrentDirectory, testResults.path));
            
            AppService.TestResultsDelect(testResults.id);
            AppService.ResultLinksDelectWithResultID(testResults.id);
            LogHelper.ShutDownTestLog();
            gtbService.Close();
            if (Directory.Exists(testResultPath))
                FileHelper.DeleteDirectory(testResultPath);
        }

        #endregion

        #region 开始后

        /// <summary>
        ///     CMW500控制器初始化2
        /// </summary>
        private ReturnInfo InitCMW500Template()
        {
            // Configures the meter from the template in two function objects. The signal is turned
            // off before any setting changes and turned on again at the end, whose result becomes
            // the return value.
            var btf = FactoryDevice.Factory.GetCmw500BTFunction();
            var cmw = FactoryDevice.Factory.GetCmw500LteFunction();
            cmw.EnpMode = activeModel.publicPart.inputLevelForTest.option;
            // int.Parse throws on a non-numeric step. Init catches the exception and asks the
            // exception handler whether to retry.
            cmw.EnpStpInit = int.Parse(activeModel.publicPart.inputLevelSelfAdaptStep);
            cmw.RxPort = activeModel.publicPart.rfInputRX;
            cmw.TxPort = activeModel.publicPart.rfOutputTX;
            btf.BtTestType = BTTestType.ENCRYPTED_BT;
            btf.BtBurstType = Utils.CastEnumStr<BTBurstType>(activeModel.publicPart.burstType, true);
            cmw.Enp = activeModel.publicPart.inputLevelforConnect.value ?? 0;
            TurnOFFSignal();
            cmw.SetPowerForConnect(double.Parse(activeModel.publicPart.cellPowerforConnect.Value.ToString()));
            cmw.SetPowerForTest(double.Parse(activeModel.publicPart.cellPowerForTest.Value.ToString()));
            btf.BTSetCallPower(double.Parse(activeModel.publicPart.cellPowerforConnect.Value.ToString()));
            btf.BTSetExternalAtt((double)activeModel.publicPart.externalAttCTSIn, (double)activeModel.publicPart.externalAttCTSOut);
            btf.BTSetPort(activeModel.publicPart.rfInputRX, activeModel.publicPart.rfOutputTX, "");
            btf.BtSetBand();
            btf.BTSetOpMode();
            btf.BTSetBurstType();
            btf.BTSetCommPara(activeModel.publicPart.packetType);
            btf.BTSetEnpMode(activeModel.publicPart.inputLevelForTest.option);
            // The test input level is sent only when the template gives one. Otherwise the meter
            // keeps its current setting.
            if (activeModel.publicPart.inputLevelForTest.value.HasValue)
            {
                btf.BTSetEnp(double.Parse(activeModel.publicPart.inputLevelForTest.value.Value.ToString()));
            }
            return TurnOnSignal();
        }

        /// <summary>
        ///     打开信号
        /// </summary>
        public ReturnInfo TurnOnSignal()
        {
            LogHelper.Test(LogLevel.Progress, "Turn ON Signal");
            return FactoryDevice.Factory.GetCmw500BTFunction().BTTurnOnSignal();
        }

        /// <summary>
        ///     关闭信号
        /// </summary>
        public ReturnInfo TurnOFFSignal()
        {
            LogHelper.Test(LogLevel.Progress, "Turn OFF Signal");
            return FactoryDevice.Factory.GetCmw500BTFunction().BTTurnOffSignal();
        }

        /// <summary>
        ///     连接手机
        /// </summary>
        /// <returns></returns>
        public ReturnInfo ConnectDUT()
        {
            // Asks the meter to reconnect the DUT. On failure the connection state text is queried
            // and put into both the log and the returned message. Any other template id fails with
            // code 200000.
            switch (activeModel.id)
            {
                case "011002001":
                    LogHelper.Test(LogLevel.Progress, "Try to ConnectDUT");
                    var res = FactoryDevice.Factory.GetCmw500BTFunction().BTReconnect();
                    if (res.isOK)
                    {
                        LogHelper.Test(LogLevel.Progress, "ConnectDUT Success");
                        return new ReturnInfo(true);
                    }

                    FactoryDevice.Factory.GetCmw500BTFunction().BTIsConnected(out var str);
                    LogHelper.Test(LogLevel.Progress, "ConnectDUT Failing:" + str);
                    res.message = "ConnectDUT Failing:" + str;
                    return res;
                default:
                    return new ReturnInfo(false, 200000, "This template is not support!");
            }
        }

        /// <summary>
        ///     设备初始化&进入测试模式
        /// </summary>
        public ReturnInfo Init()
        {
            // Retries meter initialization for as long as the exception handler answers "continue"
            // (not OK). An OK answer cancels, and a missing handler fails. There is no retry
            // limit, so the handler decides when to stop.
            var ret = new ReturnInfo(false);
            while (true)
            {
                try
                {
                    LogHelper.Test(LogLevel.Info, "Start IniMeter");
                    ret = InitCMW500Template();
                    if (!ret.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "IniLowerMachine:" + ret.message);
                        var abortRet = TestException?.Invoke(new ExceptionArgs(TestID, ret.message, true, TestMode,
                            ret.errorCode));
                        if (abortRet == null)
                        {
                            LogHelper.Test(LogLevel.Error, "Test Error");
                            return new ReturnInfo(false,0,"not exception procss");
                        }

                        if (abortRet.isOK)
                        {
                            return new ReturnInfo(false, 0, "manual cancel");
                        }

                        // Starts the next attempt immediately, with no delay and no change of
                        // state.
                        continue;
                    }

                    LogHelper.Test(LogLevel.Info, "Complete IniMeter");
                    
                    LogHelper.Test(LogLevel.Info, "Start ResetPosition");
                    ret = FactoryDevice.Factory.GetPositionController().Restart();
                    // The result of the positioner restart is replaced by the turntable reset
                    // result, and only the turntable reset is checked. A failed reset is reported
                    // as non-continuable.
                    ret = FactoryDevice.Factory.GetTurntable().Reset();
                    if (!ret.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "Reset:" + ret.message);
                        TestException?.Invoke(new ExceptionArgs(TestID, ret.message, false, TestMode, ret.errorCode));
                        return ret;
                    }

                    break;
                }
                catch (Exception ex)
                {
                    var abortRet = TestException?.Invoke(new ExceptionArgs(TestID, ex.Message, true, TestMode, 200000));
                    if (abortRet == null)
                    {
                        LogHelper.Test(LogLevel.Error, "Test Error");
                        return new ReturnInfo(false, 0, ex.Message);
                    }

                    if (abortRet.isOK)
                    {
                        return new ReturnInfo(false, 0, ex.Message);
                    }

                    continue;
                }
            }

            // Restarts the point iteration from the beginning of TestSequences before Launch walks
            // through it.
            TestPointPlace = 0;
            return new ReturnInfo(true);
        }

        /// <summary>
        ///     下位机初始化
        /// </summary>
        public ReturnInfo IniLowerMachine()
        {
            // Connects the meter and then routes the switch. The comparison is exact, so only a
            // pure TRP mode takes the first link. A combined TRP and TIS mode uses the same link
            // as TIS.
            LogHelper.Test(LogLevel.Info, "Start IniLowerMachine");
            var ret = ConnectAll();
            if (!ret.isOK)
            {
                LogHelper.Test(LogLevel.Error, "ConnectAll:" + ret.message);
                TestException?.Invoke(new ExceptionArgs(TestID, ret.message, true, TestMode, ret.errorCode));
                return ret;
            }
            if (TestMode == EnumModeType.TRP)
                ret = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.MT8821_BT_RX_TX);
            else
            {
                ret = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.MT8821_BT_TX_RX);
            }
            if(!ret.isOK)
                return ret;
            LogHelper.Test(LogLevel.Info, "Complete ResetPosition");
            return new ReturnInfo(true);
        }

        /// <summary>
        ///     定位转台
        /// </summary>
        private ReturnInfo PositioningMovement(BtSisoTestPoint testPoint)
        {
            //控制连结
            var ret = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            // Sets the link polarization first and then moves the positioner to the point's
            // angles.
            if (!ret.isOK)
                return ret;

            double phi = 0;
            var dir = CfgSetting.Setting.Equipment.controllers
                .FirstOrDefault(i => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID());
            // The turntable's configured direction decides how phi is mapped. With 0 the angle is
            // used as is. Any other value mirrors it, so a point at 30° is sent as 330°. A missing
            // config entry or a non-numeric direction throws.
            if (int.Parse(dir.extension.direction) == 0)
            {
                phi = testPoint.PhiTarget;
            }
            else
            {
                phi = 360 - testPoint.PhiTarget;
            }

            //控制转台
            return FactoryDevice.Factory.GetPositionController().PositioningMovement(phi, testPoint.ThetaTarget);
        }

        /// <summary>
        ///     数据读取和输出
        /// </summary>
        private ReturnInfo DataOutput(BtSisoTestPoint testPoint)
        {
            // Takes measureCount readings, removes the external attenuation, averages them and
            // converts the average with ChangeLogPhaseToComplex. It then corrects the result
            // against the passive report through CalcActiveResult, raises it as raw data and
            // buffers it by direction.
            var ret = new ReturnInfo(false);
            LogHelper.Test(LogLevel.Info, $"Start reading {testPoint.testType} data");
            var cmw = FactoryDevice.Factory.GetCmw500BTFunction();
            //数据
            var bufferes = new List<double>(testPoint.measureCount);
            // Keeps the readings before attenuation correction, and its average becomes
            // meterReading. A reading is added here even when the read failed.
            var bufferNoAttFix = new List<double>();
            //总值
            double real = 0, imag = 0;
            for (var i = 0; i < testPoint.measureCount; i++)
            {
                var eirp = double.NaN;
                if (testPoint.testType == EnumModeType.TIS)
                {
                    cmw.BTSetChannel(
                        Utils.CastEnumStr<CMW500BTTestMode>(activeModel.publicPart.btestMode, true),
                        testPoint.dlChannel, testPoint.ulChannel, TestMode == EnumModeType.TRP);
                    cmw.BTSetTISEnv(
                        (double)activeModel.publicPart.powerMeasureTimeout, (double)activeModel.publicPart.berTestTimeout);
                    // Channel and environment are set again before every reading, followed by a
                    // one-second wait before the meter is read.
                    CommonFunction.DoBusyWait(1000);
                    ret = cmw.BTReadEis(
                        true, (int)activeModel.publicPart.maximumframesforSearch, 
                        (int)activeModel.publicPart.minimumframesforSearch, (double)activeModel.publicPart.initalSearchPower,
                        (double)activeModel.publicPart.searchStepSize, (double)activeModel.publicPart.searchPrecision, 
                        (double)activeModel.publicPart.berTestTimeout, (double)activeModel.publicPart.berRiskThreshold, 
                        (double)activeModel.publicPart.berThreshold,
                        out eirp);
                }
                else if (testPoint.testType == EnumModeType.TRP)
                {
                    cmw.BTSetChannel(
                        Utils.CastEnumStr<CMW500BTTestMode>(activeModel.publicPart.btestMode, true),
                        testPoint.dlChannel, testPoint.ulChannel, TestMode == EnumModeType.TRP);
                    cmw.BTSetTRPEnv(
                        (double)activeModel.publicPart.powerMeasureTimeout, (double)activeModel.publicPart.berTestTimeout);
                    CommonFunction.DoBusyWait(1000);
                    ret = cmw.BTReadEirp(out eirp, 10);
                }
                else
                    return new ReturnInfo(false, 0, "test type error");
                
                bufferNoAttFix.Add(eirp);

                // TRP subtracts the outgoing attenuation and TIS adds the incoming one. For
                // example, a TRP reading of -10 with externalAttCTSOut 2 becomes -12, and a TIS
                // reading of -80 with externalAttCTSIn 3 becomes -77.
                if (testPoint.testType == EnumModeType.TRP)
                    eirp -= (double)activeModel.publicPart.externalAttCTSOut;
                else
                    eirp += (double)activeModel.publicPart.externalAttCTSIn;

                // A failed read ends the loop without adding to bufferes, and the whole point is
                // then reported as a failure.
                if (!ret.isOK)
                    break;

                //记录错误信息
                if (!string.IsNullOrWhiteSpace(ret.message))
                    LogHelper.Test(LogLevel.Error, $"MeterGetData({testPoint.testType}):{ret.message} {{ulchannel:{testPoint.ulChannel},dlchannel:{testPoint.dlChannel},thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");

                //获取幅值相位
                bufferes.Add(eirp);
            }

            // The handler answers OK to cancel, which returns "Manually cancel" so that Launch
            // stops the test. Any other answer, including a missing handler, returns "Continue",
            // and Launch retries the same point.
            if (!ret.isOK)
            {
                ReturnInfo choose = TestErr(ret.errorCode,
                    $"MeterGetData:{ret.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                if (choose != null && choose.isOK)
                    return new ReturnInfo(false, 0, "Manually cancel");
                return new ReturnInfo(false, 0, "Continue");
            }

            LogHelper.Test(
                LogLevel.Info, $"Complete reading {testPoint.testType} data");
            // real and imag start at 0 and are filled by reference from the averaged level.
            Utils.ChangeLogPhaseToComplex(ref real, ref imag, bufferes.Average());

            // An invalid result fails the point without a message, so Launch waits one second and
            // measures the same point again.
            if (CommonFunction.IsInvalidMeasuredResult(real))
            {
                return new ReturnInfo(false);
            }

            var testValue = new TestResultData();
            testValue.values = new List<double>();
            testValue.freq = testPoint.Freq;
            testValue.values.Add(real);
            testValue.values.Add(imag);

            testValue.phiAngle = testPoint.PhiTarget;
            testValue.thetaAngle = testPoint.ThetaTarget;
            testValue.polar = testPoint.PolarTarget;

            //读文件
            var cmw_mask = TemplateBase.CreatNewModel(templateContent) as BtClassicRSCMW500DefalultModel;
            var dic = new Dictionary<string, int>();
            // The template is parsed again from its text to find the enabled or disabled point
            // whose rb equals this frequency exactly. Its passive frequency is used for the
            // correction.
            var pnt = cmw_mask.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq);
            var passiveFreq = pnt.passive.Value;

            // Combines the measured value with the passive report at the mapped passive frequency.
            // The returned model carries the corrected testResult and the direction used to buffer
            // it.
            var ret9 = ActiveResultCalc.CalcActiveResult(new ActiveCalcParam()
            {
                activeId = activeModel.id,
                passivePath =activeModel.publicPart.keyActivePoints.passiveReport ,
                testValue = testValue,
                type = testPoint.testType,
                passiveFreq = passiveFreq
            });

            // Stores the uncorrected average and the attenuation that was applied, so the raw
            // meter value can be traced next to the corrected one.
            ret9.meterReading = bufferNoAttFix.Average();
            ret9.meterAtt = testPoint.testType == EnumModeType.TRP ?
                activeModel.publicPart.externalAttCTSOut :
                activeModel.publicPart.externalAttCTSIn;
            //校准功率
            Utils.ChangeLogPhaseToComplex(ref real, ref imag, ret9.testResult);
            // The corrected result goes through the same validity check. An invalid value is
            // neither raised nor stored, and the point is measured again.
            if (CommonFunction.IsInvalidMeasuredResult(real))
            {
                return new ReturnInfo(false);
            }

            testValue.values.Clear();
            testValue.values.Add(real);
            testValue.values.Add(imag);
            //保存数据
            OnRawData(testPoint, real, imag);

            // The raw-data event goes out before the result is buffered, so an unknown direction
            // still leaves the raw data published.
            return OnSaveRawData(ret9);
        }

        /// <summary>
        ///     测试线程主流程
        /// </summary>
        public ReturnInfo Launch()
        {
            // Main worker flow. Each exit path sets Status before calling Finish, because Finish
            // and EndTest decide between commit and deletion by that status.
            try
            {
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

                // MoveToNextTestPoint advances the position only on success. Failed points are
                // retried at the same testPoint without moving on.
                var testPoint = MoveToNextTestPoint() as BtSisoTestPoint;
                while (testPoint != null)
                {
                    if (!(ret = PositioningMovement(testPoint)).isOK)
                    {
                        ReturnInfo choose = TestErr(ret.errorCode, "PositioningMovement:" + ret.message);
                        // A missing handler or an OK answer cancels. A not-OK answer waits one
                        // second and retries the same point.
                        if (choose == null || choose.isOK)
                        {
                            Status = Base.Interface.ITestProcess.TestStatus.Cancle;
                            Finish();
                            return ret;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    var connectRet = ConnectDUT();
                    if (!connectRet.isOK)
                    {
                        // Here a not-OK answer means retry, straight away and without a wait. An
                        // OK answer cancels the test.
                        if (!TestErr(connectRet.errorCode, connectRet.message).isOK)
                        {
                            LogHelper.Test(LogLevel.Info, "Try to connect dut");
                            continue;
                        }

                        Status = Base.Interface.ITestProcess.TestStatus.Cancle;
                        LogHelper.Test(LogLevel.Info, "Manual canel test");
                        Finish();
                        return ret;
                    }

                    if (!(ret = DataOutput(testPoint)).isOK)
                    {
                        // Only this exact message from DataOutput cancels the test. Every other
                        // failure waits one second and measures the same point again.
                        if (ret.message == "Manually cancel")
                        {
                            Status = Base.Interface.ITestProcess.TestStatus.Cancle;
                            Finish();
                            return ret;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }

                    testPoint = MoveToNextTestPoint() as BtSisoTestPoint;
                    CommonFunction.DoBusyWait(1000);
                }

                // Reached only after every point has been measured successfully, so Completed
                // always means a full sequence.
                Status = Base.Interface.ITestProcess.TestStatus.Completed;
                ret = Finish();
                return ret;
            }
            catch (ThreadAbortException)
            {
                // Abort from Cancel or EmergencyStop lands here and finishes the run as cancelled.
                // The runtime raises ThreadAbortException again at the end of this catch, after
                // Finish has run.
                LogHelper.Test(LogLevel.Info, "Manually cancel the test", LogDisplay.Form);
                Status = Base.Interface.ITestProcess.TestStatus.Cancle;
                Finish();
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                // Any other exception is reported as non-continuable and the run ends with status
                // Error, which deletes the result folder.
                LogHelper.Test(LogLevel.Error, ex.ToString());
                OnTestException(ex.Message, false, CodeList.GetFunctionErrorCode(ex));
                Status = Base.Interface.ITestProcess.TestStatus.Error;
                Finish();
                return new ReturnInfo(false, CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        #endregion

        #endregion

        #region ITestInformation

        /// <summary>
        ///     当前测试报表id
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> DBPath { get; private set; } =
                new System.Collections.Generic.Dictionary<string, string>();

        // Open result files keyed by "trp" or "tis". An entry exists only for the modes that were
        // initialized, which is why every use checks ContainsKey and null first.
        private Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();
        // Set by CheckFile and written into every result file by OnWritePathloss.
        private List<PathLoss> pathLosse = null;
        // Pending result records and their file metadata, keyed like DBObj. They are inserted or
        // deleted in EndTest.
        private Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();
        private Dictionary<string, GtbBtSisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbBtSisoMetaModel>();
        //ete
        private List<ActiveResultModel> trpRets = new List<ActiveResultModel>();
        // Corrected per-point results from OnSaveRawData, split by direction. The end-stage
        // writers look them up by rb frequency.
        private List<ActiveResultModel> tisRets = new List<ActiveResultModel>();

        #endregion

        #region ITest

        /// <summary>
        ///     当前测试点位置
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;

        /// <summary>
        ///     获取一个测试序列
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();

        public List<string> meterNames = new List<string>();

        /// <summary>
        ///     测试任务ID
        /// </summary>
        public string TestID { get; private set; } = string.Empty;

        /// <summary>
        ///     当前状态
        /// </summary>
        public TestStatus Status { get; private set; }

        [Obsolete("有源测试不使用该属性")]
        public List<double> ThetaList { get; private set; }

        [Obsolete("有源测试不使用该属性")]
        public List<double> PhiList { get; private set; }

        /// <summary>
        ///     相关性，当前测试数据是否关联到被动数据
        /// </summary>
        public bool isRelevance = false;

        // The parsed template model. It is null until CreateTemplate succeeds, and CreateSequences
        // refuses to run before then.
        public ITemplate Template => activeModel;
        private string templateContent = string.Empty;
        private BtClassicRSCMW500DefalultModel activeModel = null;
        private bool isWorkerRun = false;
        
        /// <summary>
        ///     构造
        /// </summary>
        public BtSisoTest(string testID, string content)
        {
            // Only the id and the template text are stored here. Parsing waits for CreateTemplate,
            // which TestCheck calls.
            TestID = testID;
            templateContent = content;
        }

        /// <summary>
        ///     初始化
        /// </summary>
        public ReturnInfo Initialized()
        {
            //创建文件
            var ret = InitFile();
            // Creates the files and records, then resets the point position to the first entry.
            if (!ret.isOK)
            {
                return ret;
            }

            //初始化完成
            TestPointPlace = 0;

            return new ReturnInfo(true);
        }

        /// <summary>
        ///     续测
        /// </summary>
        /// <param name="reportID"></param>
        /// <param name="testID"></param>
        [Obsolete("有源测试暂不支持")]
        public ReturnInfo InitiContinueTest(string reportID,string testID)
        {
            // Resuming a previous active test is not supported, and this always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     重测
        /// </summary>
        [Obsolete("废弃")]
        public ReturnInfo InitiAnewTest(string testID)
        {

            // Checks that the earlier result record, its file and its "template" meta all exist,
            // each failing with code 400004. It then creates a completely new test through
            // Initialized and does not reuse the old file.
            var result = AppService.TestResultsSelect(testID);
            if (result == null)
                return new ReturnInfo(false,400004,"trans0099");
                
            string file = Path.Combine(
                Environment.CurrentDirectory, result.path, result.name);
            if (!File.Exists(file))
                return new ReturnInfo(false,400004,"trans0099");

            using (var tableObj = new GtbService(file))
            {
                var templateMeta = tableObj.MetaSelect().FirstOrDefault(i => i.name == "template");
                if (templateMeta == null)
                    return new ReturnInfo(false,400004,"trans0099");
                return Initialized();
            }
        }

        /// <summary>
        ///     移动到下个测试点
        /// </summary>
        public ITestPoint MoveToNextTestPoint()
        {
            // Returns the current point and then advances. It returns null once the position
            // reaches the end. Callers rely on Init or Initialized having reset the position from
            // its initial -1.
            if (TestSequences.Count > TestPointPlace)
            {
                return TestSequences[TestPointPlace++];
            }

            return null;
        }

        #endregion

        #region 创建

        public ReturnInfo CreateSequences()
        {
            // Builds the point list for this template. Each condition of an enabled frequency
            // point becomes one point carrying channels, ports, angles, polarization, measurement
            // count and test type. The points are appended to TestSequences, which is not cleared
            // here.
            if (activeModel == null)
                return new ReturnInfo(false, 0,"Template not initialization");
            try
            {
                // 获取频率顺序
                switch (activeModel.id)
                {
                    case "011002001":
                        var testMode = EnumModeType.EMPTY;
                        // "TRP&TIS" is split at '&' and each part is OR-ed into the flags, so both
                        // modes end up set.
                        foreach (var item in activeModel.publicPart.testType.Split('&'))
                        {
                            testMode |= Utils.CastEnumStrToLower<EnumModeType>(item.ToLower());
                        }
                        TestMode = testMode;
                        // Load mode needs the passive report file to exist. It also switches on
                        // relevance, so that EndTest attaches that report to the results.
                        if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
                        {
                            if (!File.Exists(activeModel.publicPart.keyActivePoints.passiveReport))
                            {
                                return new ReturnInfo(false, 400004,"trans0099");
                            }
                            isRelevance = true;
                        }
                        //1、建立初始的(波来源通道统一)模式数据序列。输入：测试模式（RFC...,RFR...,MIMO等）；输出：构建（LG_item.Freq,LG_item.DataType）模式实践队列
                        if (activeModel.publicPart.keyActivePoints == null)
                        {
                            return new ReturnInfo(false, 300000);
                        }

                        // Transmit and receive points keep separate counters starting at -1. The
                        // first enabled Tx point and the first enabled Rx point therefore both use
                        // channelSetup[0], the second of each uses [1], and so on. Disabled points
                        // do not advance either counter.
                        int txChNum = -1, rxChNum = -1, count = 0;
                        var freqdata =
                            activeModel.publicPart.keyActivePoints.freqPoints.GroupBy(p => p.direction);
                        foreach (var grop in freqdata)
                        {
                            foreach (var item in grop)
                            {
                                if (!item.isEnabled)
                                {
                                }
                                else
                                {
                                    if (item.direction == "Tx")
                                        count = ++txChNum;
                                    else
                                        count = ++rxChNum;
                                    // The channel numbers are strings and are parsed with
                                    // int.Parse below. A count beyond channelSetup throws, and the
                                    // catch turns that into a failure.
                                    var ulChannel = activeModel.publicPart.channelSetup[count].txChNum;
                                    var dlChannel = activeModel.publicPart.channelSetup[count].rxChNum;
                                    foreach (var testPoint in item.conditions)
                                    {
                                        var seq = new BtSisoTestPoint();
                                        seq.ulChannel = int.Parse(ulChannel);
                                        seq.dlChannel = int.Parse(dlChannel);
                                        seq.Freq = (double)item.rb;
                                        // In a combined TRP&TIS test, receive points swap the
                                        // input and output ports. All other points keep the
                                        // template's port assignment.
                                        if (activeModel.publicPart.testType == "TRP&TIS" && item.direction == "Rx")
                                        {
                                            seq.inputRX = activeModel.publicPart.rfOutputTX;
                                            seq.outputTX = activeModel.publicPart.rfInputRX;
                                        }
                                        else
                                        {
                                            seq.inputRX = activeModel.publicPart.rfInputRX;
                                            seq.outputTX = activeModel.publicPart.rfOutputTX;
                                        }
                                        // A measureCount of zero or below falls back to a single
                                        // reading per point.
                                        seq.measureCount = activeModel.publicPart.keyActivePoints.measureCount > 0 ? (int)activeModel.publicPart.keyActivePoints.measureCount : 1;
                                        seq.PhiTarget = (double)testPoint.turntableAngle;
                                        seq.ThetaTarget = (double)testPoint.antennaAngle;
                                        // Only "phi", in any case, maps to PHI. Every other value
                                        // is treated as THETA.
                                        seq.PolarTarget = testPoint.antennaPolarization.ToLower() == "phi" ? Polar.PHI : Polar.THETA;
                                        seq.testType = item.direction == "Tx" ? EnumModeType.TRP : EnumModeType.TIS;
                                        TestSequences.Add(seq);
                                    }
                                }
                            }
                        }
                        // A template with no enabled conditions yields an empty list and fails
                        // with code 300000.
                        if (TestSequences.Count == 0)
                        {
                            return new ReturnInfo(false, 300000);
                        }
                        return new ReturnInfo(true);
                    default:
                        LogHelper.DebugSys("Template Error");
                        return new ReturnInfo(false, 0,"template error in active createsequences");
                }

            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, "createsequences error in active:" + e.Message);
            }
        }

        #endregion

        #region 模板

        public ReturnInfo CreateTemplate(string content)
        {
            // The text is parsed twice: first generically to read the id, then as the concrete BT
            // model for the one supported id. Any other id is rejected.
            templateContent = content;
            var id = TemplateBase.CreatNewModel(content).id;
            switch (id)
            {
                case "011002001":
                    activeModel =
                        BtClassicRSCMW500DefalultModel.CreatNewModel(content);
                    break;
                default:
                    return new ReturnInfo(false,0,$"content is not active template content");
            }
            if (activeModel == null)
                return new ReturnInfo(false,0,$"content error");
            var testMode = EnumModeType.EMPTY;
            // TestMode is derived in the same way as in CreateSequences, so a test that skips
            // building sequences still has its mode.
            foreach (var item in activeModel.publicPart.testType.Split('&'))
            {
                testMode |= Utils.CastEnumStrToLower<EnumModeType>(item.ToLower());
            }
            TestMode = testMode;
            // The missing-file failure here uses code 0, while CreateSequences uses 400004 for the
            // same condition.
            if (activeModel.publicPart.keyActivePoints.patternResult == "Load")
            {
                if (!File.Exists(activeModel.publicPart.keyActivePoints.passiveReport))
                {
                    return new ReturnInfo(false, 0,"trans0099");
                }
                isRelevance = true;
            }

            return new ReturnInfo(true);
        }

        #endregion

        #region PrcCtrl

        /// <summary>
        ///     开启
        /// </summary>
        public ReturnInfo StartTest()
        {
            try
            {
                // isWorkerRun keeps a second StartTest from starting another worker while one is
                // running. The worker clears it in a finally block, so it is cleared however
                // Launch ends.
                if (isWorkerRun == false)
                {
                    testStartTime = DateTime.Now;
                    // A background thread, so an unfinished test does not keep the process alive
                    // on exit.
                    testWorker = new Thread(() => { try { Launch(); } finally { isWorkerRun = false; } });
                    testWorker.IsBackground = true;
                    isWorkerRun = true;
                    testWorker.Start();
                    Status = Base.Interface.ITestProcess.TestStatus.Start;
                    LogHelper.Test(LogLevel.Info, "PrcessCtrl:StartTest");
                    TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                    return new ReturnInfo(true);
                }

                return new ReturnInfo(false, 0, "Test was start");
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        /// <summary>
        ///     紧急中止
        /// </summary>
        public ReturnInfo EmergencyStop()
        {
            // Sets EmergencyStop first and then aborts the worker, checking every 50 ms for as
            // long as it is alive. Launch's abort handler then finishes the run with status
            // Cancle, and the final event reports whatever Status holds at that point.
            if (testWorker == null)
                return new ReturnInfo(false);
            Status = Base.Interface.ITestProcess.TestStatus.EmergencyStop;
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
                    // Abort on a suspended thread throws, so the thread is resumed and the next
                    // pass aborts it again.
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        LogHelper.Test(LogLevel.Info, "PrcessCtrl:EmergencyStop");
                        testWorker?.Resume();
                    }
                }

                CommonFunction.DoBusyWait(50);
            }

            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            return new ReturnInfo(true);
        }

        /// <summary>
        ///     继续
        /// </summary>
        public ReturnInfo Resume()
        {
            try
            {
                // Sets Start before resuming, so status listeners see the test running again.
                if (testWorker == null)
                    return new ReturnInfo(false);
                Status = Base.Interface.ITestProcess.TestStatus.Start;
                testWorker.Resume();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Resume");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        /// <summary>
        ///     取消测试
        /// </summary>
        public ReturnInfo Cancel()
        {
            if (testWorker == null)
                return new ReturnInfo(false);
            // Makes at most 100 attempts at 50 ms intervals. When the loop ends by break or
            // because the thread has already ended, cnt stays nonzero and the cancel is reported
            // as successful.
            var cnt = 100;
            while (testWorker.IsAlive && cnt-->0)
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

            // Sets Cancle after the abort. Launch's abort handler has also set Cancle before
            // calling Finish.
            if (cnt !=0)
            {
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Cancel");
                //处理紧急中止后状态
                Status = Base.Interface.ITestProcess.TestStatus.Cancle;
            }

            return new ReturnInfo(cnt != 0);
        }

        /// <summary>
        ///     暂停
        /// </summary>
        public ReturnInfo Suspend()
        {
            try
            {
                if (testWorker == null)
                    return new ReturnInfo(false);
                // The status is set before the thread is suspended, so listeners see Suspend even
                // while the worker is still inside a meter call.
                Status = Base.Interface.ITestProcess.TestStatus.Suspend;
                testWorker?.Suspend();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Suspend");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }
        

        #endregion
    }
}
