/*
 * Runs a passive antenna measurement as a test process. TestCheck parses the template, connects
 * the analyzer, expands the phi, theta and polarization grid into TestSequences, and loads path
 * losses. Initialized, or InitiContinueTest for an interrupted report, prepares the .gtb result
 * file and report record and sets TestPointPlace. StartTest runs Launch on a background thread,
 * which sets up the devices and, for each point, sets the polarization, moves, captures one sweep,
 * scales it by the path loss, stores it and raises RawData. Each ending of Launch goes through
 * Finish, which returns the positioner, disconnects the devices, closes a successful report and
 * raises TestStatus.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.FileOperation;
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
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.TestProcess.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ProcessStatus = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.Passive
{
    /// <summary>
    /// 无源测试: 网络分析仪 (ZNB8, ZND8, ZVB8, E5071C) 在定位器的 theta/phi 网格上测两个极化的 S21,
    /// 计入路损后写入无源报告 (.gtb), 有源测试以它为无源方向图
    /// </summary>
    [TID("001001001", "001005001", "001006001", "001011001")]
    public class PassiveTest : IDataAction, IDataBaseProcess, ITestCheck, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        #region 属性

        /// <summary>
        /// test task item id
        /// </summary>
        public string TestID { get; private set; }

        /// <summary>
        /// This is null until CreateTemplate has run.
        /// </summary>
        public ITemplate Template => passiveModel;

        public TestStatus Status { get; private set; }

        /// <summary>
        /// Set in Initialized for the folder name and metadata, then set again by StartTest. The
        /// elapsed time in RawData and the duration written by EndTest use the later value.
        /// </summary>
        public DateTime testStartTime { get; private set; }

        /// <summary>
        /// 网络分析仪每个测试点触发扫描一次
        /// </summary>
        public EnumModeType TestMode { get; private set; } = EnumModeType.Softmode2;

        /// <summary>
        /// Filled by CreateSequences; each entry is a PassiveTestPoint.
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();

        /// <summary>
        /// Stays -1 until Initialized sets it to 0 or InitiContinueTest sets the resume index.
        /// MoveToNextTestPoint reads it and then advances it.
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;

        /// <summary>
        /// 结果文件 (.gtb) 的完整路径
        /// </summary>
        public string DBPath { get; private set; }

        #endregion

        private string templateContent;
        private PassiveBaseModel passiveModel;
        /// <summary>
        /// Analyzer settings taken from the template's privatePart.
        /// </summary>
        private PassivePrivatePart meterModel;
        /// <summary>
        /// One list shared by every test point. Its order is the order in which captured values are
        /// paired with frequencies.
        /// </summary>
        private List<double> freqList;
        /// <summary>
        /// Filled by CheckFile, then written into the result file and used to scale each
        /// measurement.
        /// </summary>
        private List<PathLoss> pathLosses;
        /// <summary>
        /// The report record. Initialized creates it, InitiContinueTest loads it, and EndTest
        /// updates it.
        /// </summary>
        private t_test_results testResults;
        private string testBasePath;
        /// <summary>
        /// The thread that runs Launch. The control methods Suspend, Resume, Cancel and
        /// EmergencyStop act on it.
        /// </summary>
        private Thread testWorker;

        /// <summary>
        /// Only stores the ID and template text; nothing is parsed until TestCheck or
        /// CreateTemplate runs.
        /// </summary>
        public PassiveTest(string testID, string content)
        {
            TestID = testID;
            templateContent = content;
        }

        #region IDataAction 接口成员

        /// <summary>
        /// Raised once per measured point with its scaled results and the elapsed time.
        /// </summary>
        public event Action<RawDataArgs> RawData;

        public event Func<ExceptionArgs, ReturnInfo> TestException;

        public event Action<EndArgs> TestStatus;

        /// <summary>
        /// 报告异常, 返回操作者的选择 (null 无人处理, isOK 取消, 否则重试)
        /// </summary>
        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            LogHelper.Test(LogLevel.Error, Inf);
            // If several handlers are attached, the null-conditional Invoke returns only the last
            // handler's result.
            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, TestMode, ErrorCode));
        }

        #endregion

        #region ITestCheck 接口成员

        public ReturnInfo TestCheck()
        {
            // Each step runs only if the previous one succeeded, and the order matters.
            // CheckConnect needs passiveModel.id, CreateSequences needs the angle ranges and
            // freqList, and CheckFile needs freqList.
            ReturnInfo retInfo = CreateTemplate(templateContent);
            if (retInfo.isOK) retInfo = CheckConnect();
            if (retInfo.isOK) retInfo = CreateSequences();
            if (retInfo.isOK) retInfo = CheckFile();
            return retInfo;
        }

        /// <summary>
        /// 连接全部设备与模板所配的网络分析仪
        /// </summary>
        public ReturnInfo CheckConnect()
        {
            ReturnInfo ret = FactoryDevice.Factory.CheckAllDeviceConnect();
            if (!ret.isOK) return ret;

            IMeter meter = FactoryDevice.Factory.GetMeterWithTemplateID(passiveModel.id);
            // Only an R&S passive analyzer or the E5071C interface is accepted. Any other meter
            // type, or null, gives error 903005.
            if (!(meter is IMeterRSPassive) && !(meter is IMeterAgilent5071C)) return new ReturnInfo(false, 903005, $"Not found meter where templateID = {passiveModel.id}");
            // The connect address comes from the equipment entry whose device ID matches the
            // meter's.
            var address = CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == meter.GetDeviceID());
            if (address == null) return new ReturnInfo(false, 903005, $"Not found address where deviceID = {meter.GetDeviceID()}");
            return meter.Connect(address.deviceInfo.Addr);
        }

        /// <summary>
        /// 测试频率的路损 (上行链路, 每个极化)
        /// </summary>
        public ReturnInfo CheckFile()
        {
            // Fills pathLosses for freqList under the template id in TRP mode; the average loss
            // output is not used.
            return VnaLoss.GetActiveFuzzyFreqLoss(passiveModel.id, EnumModeType.TRP, freqList, out pathLosses, out double averageLoss);
        }

        public ReturnInfo CreateTemplate(string content)
        {
            templateContent = content;
            // The as cast yields null for a model that is not passive, so the check below covers
            // both a wrong type and missing theta or phi ranges.
            passiveModel = TemplateBase.CreatNewModel(content) as PassiveBaseModel;
            if (passiveModel?.publicPart?.range?.theta == null || passiveModel.publicPart.range.phi == null)
                return new ReturnInfo(false, 0, "content is not passive template content");
            try
            {
                // The same YAML is deserialized twice: once for the frequency list converted by
                // FreqChg and once for privatePart. Any exception is returned as a content error
                // instead of being thrown.
                freqList = FreqChgHelper.FreqChg(YamlHelper.DeserializerParam<TemplateParam>(content).modeFreq?.frequency);
                meterModel = YamlHelper.DeserializerParam<PassiveMeterTemplate>(content).privatePart ?? new PassivePrivatePart();
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, "content error:" + ex.Message);
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 测试点: phi, theta, 极化 (theta, phi) 逐层循环, 每点测全部频率
        /// </summary>
        public ReturnInfo CreateSequences()
        {
            // The list is cleared first so that a repeated call, as in InitiContinueTest, does not
            // duplicate points.
            TestSequences.Clear();
            // phi is the outer loop, then theta, then both polarizations, so each position appears
            // twice in a row. For example, phi 0 to 90 step 90 and theta 0 to 30 step 30 give
            // 2×2×2 = 8 points, starting (phi 0, theta 0, Theta) and (phi 0, theta 0, Phi).
            foreach (double phi in GetAngles(passiveModel.publicPart.range.phi))
                foreach (double theta in GetAngles(passiveModel.publicPart.range.theta))
                    foreach (Polar polar in new[] { Polar.Theta, Polar.Phi })
                        TestSequences.Add(new PassiveTestPoint { FreqList = freqList, PolarTarget = polar, ThetaTarget = theta, PhiTarget = phi });
            // An empty frequency list also fails, since its points would capture nothing.
            if (TestSequences.Count == 0 || freqList.Count == 0)
                return new ReturnInfo(false, 300000, "No test point in template");
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 角度范围 (含终止角); 步进不大于 0 时只取起始角
        /// </summary>
        private static List<double> GetAngles(RangeValue range)
        {
            List<double> angles = new List<double>();
            // A missing step counts as 0.
            double step = range.step ?? 0;
            // The loop ends at once if start or stop is missing, and gives nothing if start is
            // above stop. The bound allows a millionth of the step past stop to absorb
            // floating-point error. For example, with start 0, stop 0.3 and step 0.1, 3×0.1 is
            // 0.30000000000000004, which is still included.
            for (int i = 0; range.start.HasValue && range.stop.HasValue && range.start + i * step <= range.stop + Math.Abs(step) * 1e-6; i++)
            {
                // Rounding to 6 decimals stores that example's last angle as 0.3.
                angles.Add(Math.Round(range.start.Value + i * step, 6));
                if (step <= 0) break;
            }
            return angles;
        }

        public ITestPoint MoveToNextTestPoint()
        {
            // Returns the current point and then advances, so the first call after Initialized
            // returns index 0. Past the end it returns null, which ends the loop in Launch.
            if (TestSequences.Count > TestPointPlace)
            {
                return TestSequences[TestPointPlace++];
            }
            return null;
        }

        #endregion

        #region ITestInformation 接口成员

        /// <summary>
        /// 创建结果文件与报告记录 (状态 1: 测试中)
        /// </summary>
        public ReturnInfo Initialized()
        {
            try
            {
                t_task_items taskItem = AppService.QueryTaskItembyId(TestID);
                // The same trans0099 message is used for every lookup or file failure in this
                // method and in InitiContinueTest.
                if (taskItem == null) return new ReturnInfo(false, 400004, "trans0099");
                // A missing link, meter or function record throws NullReferenceException on the
                // next access, and the catch turns it into a failure with that message.
                t_func_meter_links funcMeterLink = AppService.QueryFuncMeterLink(taskItem.func_meter_id);
                t_meters meter = AppService.QueryMeter(funcMeterLink.meter_id);
                t_functions func = AppService.QueryFunction(funcMeterLink.function_id);

                testStartTime = DateTime.Now;
                string str = testStartTime.ToString("yyyyMMddHHmmssfff"); // 取消后紧接着开始的测试不会用同一文件夹
                // The folder is Result, then the function name, then the template id and
                // timestamp, relative to the working directory. DBPath below makes it absolute.
                testBasePath = Path.Combine("Result", func.name, passiveModel.id + "_" + str);
                // State 1 marks the report as in progress; EndTest changes it to 2 only on
                // success.
                testResults = new t_test_results
                {
                    id = Guid.NewGuid().ToString("N"),
                    name = passiveModel.id + "_" + str + ".gtb",
                    func_meter_id = taskItem.func_meter_id,
                    path = testBasePath,
                    state = 1,
                    create_time = testStartTime
                };
                DBPath = Path.Combine(Environment.CurrentDirectory, testBasePath, testResults.name);
                Directory.CreateDirectory(Path.GetDirectoryName(DBPath));
                // The result file starts as a copy of GtbService.TemplateFile. A failed copy stops
                // here, before any metadata or record is written.
                if (!FileHelper.CopyFile(GtbService.TemplateFile, DBPath)) return new ReturnInfo(false, 400004, "trans0099");

                // The start and end times are both set to the start time, with a duration of 0.
                // EndTest updates them if the run succeeds.
                string time = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
                GtbMetaModel meta = new GtbMetaModel
                {
                    Instrument = meter.name,
                    FunctionId = func.id,
                    FunctionName = func.name,
                    StartTime = time,
                    EndTime = time,
                    Duration = "0",
                    Description = "",
                    ResultScale = GlobalConfig.ResultScale,
                    ThetaScale = GlobalConfig.ThetaScale,
                    PhiScale = GlobalConfig.PhiScale,
                    FreqScale = GlobalConfig.FreqScale,
                    Template = templateContent,
                    TemplateId = passiveModel.id,
                    ModelName = GlobalConfig.DutModelName,
                    ProjectName = GlobalConfig.DutProjectName,
                    KeyValue = "",
                };
                using (GtbService gtbService = new GtbService(DBPath))
                {
                    // Metadata copied from the template file is removed before this test's
                    // metadata is written. The path losses loaded by CheckFile are written next,
                    // so CheckFile must already have run.
                    gtbService.MetaDeleteAll();
                    gtbService.MetaInsert(meta.GetMeta());
                    gtbService.PathLossInsert(pathLosses);
                }
                // The report record is inserted only after the file is ready.
                AppService.TestResultsInsert(testResults);
                // Launch starts from the first point.
                TestPointPlace = 0;
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        /// <summary>
        /// 从中断的报告继续: 沿用报告与结果文件, 从第一个未测的测试点开始
        /// </summary>
        /// <param name="reportID">报告ID</param>
        /// <param name="testID">测试ID</param>
        public ReturnInfo InitiContinueTest(string reportID, string testID)
        {
            TestID = testID;
            testResults = AppService.TestResultsSelect(reportID);
            if (testResults == null) return new ReturnInfo(false, 400004, "trans0099");
            testBasePath = testResults.path;
            DBPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            if (!File.Exists(DBPath)) return new ReturnInfo(false, 400004, "trans0099");

            HashSet<Tuple<Polar, double, double>> measured;
            using (GtbService gtbService = new GtbService(DBPath))
            {
                // The template comes from the "template" metadata entry that Initialized wrote, so
                // the rebuilt grid and frequencies match the interrupted run.
                templateContent = gtbService.MetaSelect().FirstOrDefault(i => i.name == "template")?.value;
                // Result keys are (freq, polar, theta, phi). Dropping freq and rounding the angles
                // leaves one entry per measured grid position, however many frequencies it holds.
                measured = new HashSet<Tuple<Polar, double, double>>(gtbService.ResultsSelect(null).Keys.Select(k => GridKey(k.Item2, k.Item3, k.Item4)));
            }
            if (CommonFunction.IsNullOrWhiteSpace(templateContent)) return new ReturnInfo(false, 400004, "trans0099");
            // CheckConnect is not called here; Launch calls it before measuring.
            ReturnInfo retInfo = CreateTemplate(templateContent);
            if (retInfo.isOK) retInfo = CreateSequences();
            if (retInfo.isOK) retInfo = CheckFile();
            if (!retInfo.isOK) return retInfo;

            // Measurement resumes at the first point whose position is not in the file, and later
            // points are measured again even if stored. For example, if the first 10 of 20 points
            // are stored, TestPointPlace becomes 10.
            TestPointPlace = TestSequences.Cast<PassiveTestPoint>().ToList().FindIndex(p => !measured.Contains(GridKey(p.PolarTarget, p.ThetaTarget, p.PhiTarget)));
            // FindIndex gives -1 when every point is stored. Using Count makes MoveToNextTestPoint
            // return null at once, so Launch goes straight to Finish.
            if (TestPointPlace < 0) TestPointPlace = TestSequences.Count;
            Status = ProcessStatus.Continue;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 网格位置 (角度按结果文件的精度比较)
        /// </summary>
        private static Tuple<Polar, double, double> GridKey(Polar polar, double theta, double phi)
        {
            // Rounding to one decimal makes, for example, a stored theta of 15.04 and a sequence
            // theta of 15.0 the same key.
            return Tuple.Create(polar, Math.Round(theta, 1), Math.Round(phi, 1));
        }

        #endregion

        #region IDataBaseProcess 接口成员

        public void DeleteTestFile()
        {
            // The log is shut first. Then the report record is removed if one exists, and the
            // result folder is deleted.
            LogHelper.ShutDownTestLog();
            if (testResults != null)
                AppService.TestResultsDelect(testResults.id);
            FileHelper.DeleteDirectory(testBasePath);
        }

        #endregion

        #region 测试过程

        public ReturnInfo Launch()
        {
            try
            {
                // The log goes into the result folder, so Initialized or InitiContinueTest must
                // have set testBasePath first.
                LogHelper.CreateTestLog(testBasePath);
                // Devices are connected again here, because Finish disconnects all devices at the
                // end of each run.
                ReturnInfo retInfo = CheckConnect();
                if (retInfo.isOK) retInfo = Init();
                if (!retInfo.isOK)
                {
                    // A setup failure is reported once without using the handler's reply, and the
                    // run ends as Error.
                    TestException?.Invoke(new ExceptionArgs(TestID, retInfo.message, false, TestMode, retInfo.errorCode));
                    Status = ProcessStatus.Error;
                    Finish();
                    return retInfo;
                }

                PassiveTestPoint testPoint = MoveToNextTestPoint() as PassiveTestPoint;
                while (testPoint != null)
                {
                    // The point is positioned first and captured only if positioning succeeds.
                    retInfo = PositioningMovement(testPoint);
                    if (retInfo.isOK) retInfo = DataOutput(testPoint);
                    if (!retInfo.isOK)
                    {
                        // The message appends the polarization and angles of the failing point.
                        // The doubled braces print as literal braces, as in "{polar:Theta,
                        // theta:30, phi:90}".
                        ReturnInfo ret = TestErr(retInfo.errorCode, string.Format("{0} {{polar:{1}, theta:{2}, phi:{3}}}", retInfo.message, testPoint.PolarTarget, testPoint.ThetaTarget, testPoint.PhiTarget));
                        // A null reply, meaning no handler, ends the run as Error; an isOK reply
                        // ends it as Cancel. Both call Finish and return the point's failure.
                        if (ret == null || ret.isOK)
                        {
                            Status = ret == null ? ProcessStatus.Error : ProcessStatus.Cancel;
                            Finish();
                            return retInfo;
                        }
                        // Retry: testPoint is not advanced, so the same point is positioned and
                        // measured again. This repeats for as long as the operator chooses retry.
                        continue;
                    }
                    testPoint = MoveToNextTestPoint() as PassiveTestPoint;
                }

                // Success is reached only after every point has returned; Finish then marks the
                // report complete.
                Status = ProcessStatus.Successful;
                return Finish();
            }
            catch (ThreadAbortException)
            {
                // Aborts from Cancel and EmergencyStop arrive here. Finish still runs, so the
                // positioner is returned and the devices are disconnected.
                LogHelper.Test(LogLevel.Info, "Manually cancel the test", LogDisplay.RichTextBox);
                Status = ProcessStatus.Cancel;
                Finish();
                return new ReturnInfo(true, 0);
            }
            catch (Exception ex)
            {
                // Any other exception is logged in full, reported once, and ends the run as Error.
                LogHelper.Test(LogLevel.Error, ex.ToString());
                TestException?.Invoke(new ExceptionArgs(TestID, ex.Message, false, TestMode, CodeList.GetFunctionErrorCode(ex)));
                Status = ProcessStatus.Error;
                Finish();
                return new ReturnInfo(false, CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        /// <summary>
        /// 设置网络分析仪 (每次触发扫描全部测试频率), 定位器与转台回到起始位置
        /// </summary>
        public ReturnInfo Init()
        {
            // thetaMode Softmode2 matches TestMode: one triggered sweep per test point.
            MeterParameter para = new MeterParameter
            {
                traceType = meterModel.traceType,
                iFBW = meterModel.iFBW,
                power = meterModel.power,
                averageFactor = meterModel.averageFactor,
                thetaMode = EnumModeType.Softmode2,
                freq = freqList,
            };
            // Each frequency becomes a block with equal start and stop values, so the blocks list
            // exactly the test frequencies.
            freqList.ForEach(f => para.freqBlocks.Add(Tuple.Create(f, f, 0.0)));

            IMeter meter = FactoryDevice.Factory.GetMeterWithTemplateID(passiveModel.id);
            IMeterAgilent5071C agilent = meter as IMeterAgilent5071C;
            // The E5071C gets its own InitTemplate followed by ReStart. Any other meter is cast to
            // IMeterRSPassive, the only other type CheckConnect accepts.
            ReturnInfo retInfo = agilent != null ? agilent.InitTemplate(para) : ((IMeterRSPassive)meter).InitTemplate(para);
            if (retInfo.isOK && agilent != null) retInfo = agilent.ReStart();
            // The positioner restart and the turntable reset run only if the analyzer setup
            // succeeded.
            if (retInfo.isOK) retInfo = FactoryDevice.Factory.GetPositionController().Restart();
            if (retInfo.isOK) retInfo = FactoryDevice.Factory.GetTurntable().Reset();
            return retInfo;
        }

        private ReturnInfo PositioningMovement(PassiveTestPoint testPoint)
        {
            // A failure to set the polarization skips the move.
            ReturnInfo retInfo = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            if (!retInfo.isOK)
                return retInfo;
            double cphi = testPoint.PhiTarget;
            // When the turntable's configured direction is nonzero, phi is mirrored: 90 becomes
            // 270 and 0 becomes 360. If no controller matches the turntable's ID, or direction is
            // not an integer, this throws, and Launch's general catch ends the run.
            if (int.Parse(CfgSetting.Setting.Equipment.controllers.FirstOrDefault(i => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID()).@extension.direction) != 0)
            {
                cphi = 360 - testPoint.PhiTarget;
            }
            // The position controller takes phi first, then theta.
            return FactoryDevice.Factory.GetPositionController().PositioningMovement(cphi, testPoint.ThetaTarget);
        }

        /// <summary>
        /// 读一次扫描, 计入路损, 写入结果文件并上报原始数据
        /// </summary>
        private ReturnInfo DataOutput(PassiveTestPoint testPoint)
        {
            ReturnInfo retInfo = DataCapture(out List<IQResult> values);
            if (!retInfo.isOK) return retInfo;
            // Fewer values than frequencies is an error. Extra values are ignored, because only
            // the first FreqList.Count values are read and they are paired by index.
            if (values.Count < testPoint.FreqList.Count) return new ReturnInfo(false, 100004, "Meter returned " + values.Count + " points");

            Dictionary<Tuple<double, Polar, double, double>, IQResult> testData = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
            for (int i = 0; i < testPoint.FreqList.Count; i++)
            {
                double freq = testPoint.FreqList[i];
                // The loss entry with the nearest frequency is used, and First throws if
                // pathLosses is empty. For a frequency of 2450 with entries at 2400 and 2500, the
                // stable OrderBy keeps the earlier entry.
                PathLoss loss = pathLosses.OrderBy(p => Math.Abs(p.freq - freq)).First();
                // The loss for the point's polarization is converted to a factor by
                // Utils.LogToReal with 20. Multiplying both parts by that factor scales the
                // magnitude and leaves the phase unchanged.
                double k = Utils.LogToReal(testPoint.PolarTarget == Polar.Phi ? loss.phi : loss.theta, 20);
                // Keys are (freq, polar, theta, phi); a repeated frequency in FreqList would make
                // Add throw.
                testData.Add(Tuple.Create(freq, testPoint.PolarTarget, testPoint.ThetaTarget, testPoint.PhiTarget), new IQResult(values[i].real * k, values[i].imaginary * k));
            }

            // The file is opened once per point, so each point is stored before the next move.
            using (GtbService gtbService = new GtbService(DBPath))
            {
                List<Result> results = testData.Select(d => new Result { freq = d.Key.Item1, polar = d.Key.Item2, theta = d.Key.Item3, phi = d.Key.Item4, columnValue = new List<double> { d.Value.real, d.Value.imaginary } }).ToList();
                // Stores the real and imaginary columns at the file's own scale from SelectScale.
                gtbService.ResultsInsert(results, new List<string> { "real", "imaginary" }, gtbService.SelectScale());
            }
            ConvertData.ConverToTestResultData(testData, out List<TestResultData> testResultDatas);
            // Elapsed time is measured from testStartTime.
            RawData?.Invoke(new RawDataArgs(testResultDatas, DateTime.Now - testStartTime, TestMode, TestID, testResults.id));
            return retInfo;
        }

        /// <summary>
        /// 触发扫描, 读出每个测试频率的复数 S 参数
        /// </summary>
        private ReturnInfo DataCapture(out List<IQResult> values)
        {
            values = new List<IQResult>();
            IMeter meter = FactoryDevice.Factory.GetMeterWithTemplateID(passiveModel.id);
            // The E5071C trace is keyed by frequency, and frequencies missing from it are skipped.
            // The resulting list can then be shorter than freqList, which DataOutput reports as an
            // error.
            if (meter is IMeterAgilent5071C agilent)
            {
                ReturnInfo ret = agilent.DataCaptureLog(out SortedList<double, double> trace);
                if (!ret.isOK) return ret;
                foreach (double freq in freqList.Where(trace.ContainsKey))
                {
                    // Each trace value is converted to complex form with a phase of 0.
                    Utils.ChangeLogPhaseToComplex(out double real, out double imag, trace[freq], 0);
                    values.Add(new IQResult(real, imag));
                }
                return ret;
            }
            // The R&S meters return parallel real and imaginary lists, which are paired by index.
            ReturnInfo retInfo = ((IMeterRSPassive)meter).DataCapture(out List<double> listReal, out List<double> listImag);
            if (retInfo.isOK)
                values = listReal.Select((r, i) => new IQResult(r, listImag[i])).ToList();
            return retInfo;
        }

        /// <summary>
        /// 定位器回到起始位置, 断开设备, 结束报告并上报结束状态
        /// </summary>
        public ReturnInfo Finish()
        {
            // Status is copied first; EndTest, the TestStatus event and the final assignment all
            // use this copy.
            TestStatus status = Status;
            LogHelper.Test(LogLevel.Info, "Start Finish");
            try
            {
                // A failed return to the start position is only logged, and an exception here is
                // only logged too. The report is still closed and the end event raised.
                ReturnInfo retInfo = FactoryDevice.Factory.GetPositionController().Restart();
                if (!retInfo.isOK) LogHelper.Test(LogLevel.Warn, "Reset:" + retInfo.message);
                FactoryDevice.Factory.DisposeAllDeviceConnect();
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.Error, ex.ToString());
            }
            EndTest(status);
            TestStatus?.Invoke(new EndArgs(status, TestMode, TestID));
            Status = status;
            LogHelper.Test(LogLevel.Info, "Complete Finish");
            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// 成功时写入时间并把报告标为完成 (状态 2); 未完成的报告保留, 可从中断处继续
        /// </summary>
        private void EndTest(TestStatus status)
        {
            // Only a successful run that has a report updates the file. Any other status leaves
            // the report at state 1, so InitiContinueTest can resume it.
            if (status == ProcessStatus.Successful && testResults != null)
            {
                int st = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                int ed = TimeStampHelper.ConvertDateTimeInt(DateTime.Now);
                using (GtbService gtbService = new GtbService(DBPath))
                {
                    // Writes the start and end timestamps, with the duration as end minus start.
                    gtbService.MetaUpdate(st, ed, ed - st, 0);
                }
                testResults.state = 2;
                // The record is updated by deleting it and inserting it again with state 2.
                AppService.TestResultsDelect(testResults.id);
                AppService.TestResultsInsert(testResults);
            }
            LogHelper.ShutDownTestLog();
        }

        #endregion

        #region ITestProcessCtrl 接口成员

        public ReturnInfo StartTest()
        {
            // A second start while the worker is still alive is refused.
            if (testWorker != null && testWorker.IsAlive) return new ReturnInfo(false, 0, "Test was start");
            testStartTime = DateTime.Now;
            // A background thread does not keep the process alive when it exits.
            testWorker = new Thread(() => { Launch(); });
            testWorker.IsBackground = true;
            Status = ProcessStatus.Start;
            LogHelper.Test(LogLevel.Info, "PrcessCtrl:StartTest");
            // The Start event is raised before the thread begins.
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            testWorker.Start();
            return new ReturnInfo(true);
        }

        public ReturnInfo Suspend()
        {
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                Status = ProcessStatus.Pause;
                // Status and the event are not set back if Suspend throws; the exception is
                // returned as a failure.
                testWorker.Suspend();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Suspend");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        public ReturnInfo Resume()
        {
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                Status = ProcessStatus.Start;
                // As in Suspend, Status is set before Resume, and an exception is returned as a
                // failure.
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

        public ReturnInfo Cancel()
        {
            LogHelper.Test(LogLevel.Info, "PrcessCtrl:Cancel");
            // Cancel leaves Status unchanged; Launch's abort handler sets Cancel.
            return AbortWorker();
        }

        /// <summary>
        /// 急停: 中止测试线程, 报告保留, 可从中断处继续
        /// </summary>
        public ReturnInfo EmergencyStop()
        {
            LogHelper.Test(LogLevel.Info, "PrcessCtrl:EmergencyStop");
            Status = ProcessStatus.EmergencyStop;
            return AbortWorker();
        }

        /// <summary>
        /// 中止测试线程 (暂停中的线程先恢复, Mono 不中止暂停的线程); 线程在 Launch 中以取消状态结束
        /// </summary>
        private ReturnInfo AbortWorker()
        {
            if (testWorker == null) return new ReturnInfo(false);
            try
            {
                // ThreadState is a flags enum, so the mask catches either bit.
                if ((testWorker.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
                    testWorker.Resume();
                // Abort raises ThreadAbortException in the worker, which Launch handles.
                testWorker.Abort();
                return new ReturnInfo(true);
            }
            catch (ThreadStateException ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        #endregion
    }

    /// <summary>
    /// 无源模板中网络分析仪的参数 (privatePart)
    /// </summary>
    public class PassiveMeterTemplate
    {
        /// <summary>
        /// This is null when the YAML has no privatePart, and CreateTemplate then uses a new
        /// PassivePrivatePart with its defaults.
        /// </summary>
        public PassivePrivatePart privatePart;
    }

    /// <summary>
    /// 网络分析仪的参数; 模板中没有的取默认值
    /// </summary>
    public class PassivePrivatePart
    {
        /// <summary>
        /// 测量的 S 参数
        /// </summary>
        public string traceType = "S21";

        /// <summary>
        /// 输出功率 (dBm)
        /// </summary>
        public double power = 0;

        /// <summary>
        /// 中频带宽 (Hz)
        /// </summary>
        public double iFBW = 1000;

        /// <summary>
        /// 平均次数
        /// </summary>
        public int averageFactor = 1;
    }
}
