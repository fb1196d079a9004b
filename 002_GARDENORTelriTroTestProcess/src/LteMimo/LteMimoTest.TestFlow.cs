/*
 * Runs one LTE MIMO throughput test in the chamber, from instrument setup through per-point
 * measurement to teardown. Launch calls Init to prepare the lower machine, connections, MIMO
 * switch, arm polarisation and the UXM7515A cell, then connects the DUT, measures 2 or 4
 * near-field antennas, derives an inverse matrix and primary position, moves the arm there and
 * runs throughput at each point of TestSequences. Every failing path sets Status and calls Finish,
 * which homes the arm axes and slides, disposes devices, writes the end record through EndTest and
 * raises the TestStatus callback. Initialized must run before Launch so the template is loaded and
 * TestPointPlace starts at 0.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using static GARDENOR.TelriTro.HAL.LAL.DeviceControl.FactoryDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using TestStatusType = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    public partial class LteMimoTest : IDataAction, ITestCheck, IDataBaseProcess, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        /// <summary>
        /// 暗室初始化
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Init()
        {
            // Each step returns the first ReturnInfo that is not OK, so later switch and meter
            // settings are skipped and the caller gets that step's error code and message.
            ReturnInfo _return = IniLowerMachine();
            if (!_return.isOK)
                return _return;
            _return = ConnectAll();
            if (!_return.isOK)
                return _return;
            // 初始化测试模式开关切换至2X2
            _return = Factory.GetMiMoSwitch().Init(MiMoSwitchMode.Mimo2X2);
            if (!_return.isOK)
                return _return;
            // 配置四轴arm的极化角为竖直，极化角0为水平，极化90度为垂直
            Dictionary<EnumMiMoPosition, MiMoAngle> angles = new Dictionary<EnumMiMoPosition, MiMoAngle>();
            // The integers 0 to 3 are cast to EnumMiMoPosition, so the first four enum positions
            // all get vertical polarisation.
            for (int i = 0; i < 4; i++)
            {
                angles.Add((EnumMiMoPosition)i, new MiMoAngle { polar = Polar.V });
            }
            // TestSequences.First throws on an empty list, so at least one test point must be
            // loaded before Init runs; inside Launch that exception reaches the generic catch.
            _return = Factory.GetMiMoSwitch().MimoPolarControl(angles, TestSequences.First().Freq);
            if (!_return.isOK)
                return _return;

            #region 测试仪表初始化
            _return = Factory.GetMeterUxm7515a().TurnOffCall();
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().RFOutA1("TX1");
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().RFOutA2(mimoModel.privatePart.rfInputRX);
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().SetAWGN(mimoModel.privatePart.awgnState);
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().SetBHType("PBH");
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().SetDuplexMode(mimoModel.publicPart.band.duplexMode);
            if (!_return.isOK)
                return _return;
            // The band label is reduced to its number before it is sent, e.g. "Band7" becomes "7".
            _return = Factory.GetMeterUxm7515a().SetBand(mimoModel.publicPart.band.bandNum.Replace("Band", ""));
            if (!_return.isOK)
                return _return;
            // A null bandwidth in the template falls back to 10.
            _return = Factory.GetMeterUxm7515a().SetBandWidth(mimoModel.publicPart.band.bandwidth ?? 10);
            if (!_return.isOK)
                return _return;
            // The comparison ignores case, so "TDD" and "tdd" both add the UL/DL and special
            // subframe configuration; FDD skips both.
            if (mimoModel.publicPart.band.duplexMode.ToLower() == "tdd")
            {
                _return = Factory.GetMeterUxm7515a().SetTDDULDLCfg(mimoModel.publicPart.tddULDLConfig);
                if (!_return.isOK)
                    return _return;
                _return = Factory.GetMeterUxm7515a().SetTDDSSf(mimoModel.publicPart.tddSpecialSubframeConfiguration);
                if (!_return.isOK)
                    return _return;
            }
            _return = Factory.GetMeterUxm7515a().SetBandWidth(mimoModel.publicPart.band.bandwidth ?? 10);
            if (!_return.isOK)
                return _return;
            // A null connect power falls back to -20.
            _return = Factory.GetMeterUxm7515a().SetPower((double)(mimoModel.publicPart.cellPowerForConnect ?? -20));
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().SetMCC(mimoModel.publicPart.mcc);
            if (!_return.isOK)
                return _return;
            // The MNC length is derived from the same mnc value that is then sent as the MNC
            // itself.
            _return = Factory.GetMeterUxm7515a().SetMNCLen(mimoModel.publicPart.mnc);
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().SetMNC(mimoModel.publicPart.mnc);
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().SetPMax(mimoModel.publicPart.pmaxValue);
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().SetTPCMode(mimoModel.privatePart.tpcMode);
            if (!_return.isOK)
                return _return;
            // The result of the HARQ setting is not checked, so a failure here does not stop Init.
            Factory.GetMeterUxm7515a().SetDLHARQ(mimoModel.privatePart.downlinkHARQ.Value.ToString());
            _return = Factory.GetMeterUxm7515a().SetUERprtOn("OFF");
            if (!_return.isOK)
                return _return;
            // Algorithm, key, operator and NAS security are sent only when authentication is
            // enabled in the template.
            if (mimoModel.publicPart.authentication)
            {
                _return = Factory.GetMeterUxm7515a().SetAlgorithm(mimoModel.publicPart.algorithm);
                if (!_return.isOK)
                    return _return;
                _return = Factory.GetMeterUxm7515a().SetAuthKey(mimoModel.publicPart.securityKey.option);
                if (!_return.isOK)
                    return _return;
                if (mimoModel.publicPart.securityKey.option == "USER")
                {
                    // The user key is wrapped in double quotes before sending, e.g. abc is sent as
                    // "abc".
                    _return = Factory.GetMeterUxm7515a().SetAuthKeyValue($"\"{mimoModel.publicPart.securityKey.value}\"");
                    if (!_return.isOK)
                        return _return;
                }
                // The MIL algorithm also needs the operator option and OP value; neither call's
                // result is checked, and neither is the AMF call below.
                if (mimoModel.publicPart.algorithm == "MIL")
                {
                    Factory.GetMeterUxm7515a().SetOperator(mimoModel.publicPart.opcOP.option);
                    Factory.GetMeterUxm7515a().SetOpValue($"\"{mimoModel.publicPart.opcOP.value}\"");
                }
                Factory.GetMeterUxm7515a().SetAMF("\"8000\"");
                _return = Factory.GetMeterUxm7515a().SetNASSecu("EIA1EEA0");
                if (!_return.isOK)
                    return _return;
            }
            _return = Factory.GetMeterUxm7515a().SetMtrxOn(true);
            if (!_return.isOK)
                return _return;
            // 4X4 routes TX1 and TX2 to the B ports and uses antenna configuration D1U4; 2X2 uses
            // only the A ports set earlier and D1U2.
            if (IsMimo4X4)
            {
                _return = Factory.GetMeterUxm7515a().RFOutB1("TX1");
                if (!_return.isOK)
                    return _return;
                _return = Factory.GetMeterUxm7515a().RFOutB2("TX2");
                if (!_return.isOK)
                    return _return;
                _return = Factory.GetMeterUxm7515a().SetDLAntCfg($"D1U4");
                if (!_return.isOK)
                    return _return;
            }
            else
            {
                _return = Factory.GetMeterUxm7515a().SetDLAntCfg($"D1U2");
                if (!_return.isOK)
                    return _return;
            }
            _return = Factory.GetMeterUxm7515a().SetCMChannelModel(mimoModel.publicPart.stage2ChannelModel);
            if (!_return.isOK)
                return _return;
            _return = IsMimo4X4 ? Factory.GetMeterUxm7515a().SetTransMode("TM1") : Factory.GetMeterUxm7515a().SetTransMode("TM1");
            if (!_return.isOK)
                return _return;
            _return = Factory.GetMeterUxm7515a().SetDPOnOff(true);
            if (!_return.isOK)
                return _return;
            // Waits after turning DP on, before the DUT IP is set.
            CommonFunction.DoBusyWait(1000);
            _return = Factory.GetMeterUxm7515a().SetDutIP(mimoModel.publicPart.apn.ToString(), $"\"{mimoModel.publicPart.ueIP}\"");
            if (!_return.isOK)
                return _return;
            // The call is turned on last, once every cell parameter is in place.
            _return = Factory.GetMeterUxm7515a().TurnOnCall();
            if (!_return.isOK)
                return _return;
            #endregion
            return new ReturnInfo(true);
        }
        /// <summary>
        /// 测试结束硬件发送完成信号
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private ReturnInfo EndTest(TestStatus status)
        {
            // Logs the final status and test ID, records the end time with DateTime.Now for
            // EndTestWriteDB, then closes the test log; the result is always OK.
            LogHelper.DebugUpper(String.Format("_ExeTask_OnEndTest status={0}  current gtb id is:{1}", status, TestID));
            LogHelper.DebugUpper("_ExeTask_OnEndTest _Testing，Template.TemplateId:" + TestID);
            var _endTimer = DateTime.Now;
            EndTestWriteDB(_endTimer, status);
            LogHelper.ShutDownTestLog();
            return new ReturnInfo(true);
        }
        public ReturnInfo Launch()
        {
            try
            {
                // Clearing the matrix first means the null check after GetInverseMatrix cannot
                // pass on a matrix left from an earlier run.
                rtsIM = null;
                double isolation = 0;
                ReturnInfo _return = Init();
                if (!_return.isOK)
                {
                    Status = TestStatusType.Error;
                    TestErr(_return.errorCode, _return.message, false);
                    Finish();
                    return _return;
                }
                _return = ConnectDUT();
                if (!_return.isOK)
                {
                    Status = TestStatusType.Error;
                    TestErr(_return.errorCode, _return.message, false);
                    Finish();
                    return _return;
                }

                // For near-field measurement all ten subframes get the first rxValue's RB start
                // and size with fixed MCS 5 downlink and 6 uplink; int.Parse throws on non-numeric
                // text, which lands in the generic catch, and the returned results are not
                // checked.
                for (int i = 0; i < 10; i++)
                {
                    _return = Factory.GetMeterUxm7515a().SetDLRBInfo(i, true, int.Parse(mimoModel.publicPart.band.rxValue[0].dlRBStart), int.Parse(mimoModel.publicPart.band.rxValue[0].dlRBSize), 5);
                    _return = Factory.GetMeterUxm7515a().SetULRBInfo(i, true, int.Parse(mimoModel.publicPart.band.rxValue[0].ulRBStart), int.Parse(mimoModel.publicPart.band.rxValue[0].ulRBSize), 6);
                }

                // step2测量100,100处基站的近场值
                List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]> nearFieldValues = new List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();
                // 4X4 reads four near-field antenna files and passes 5, 2X2 reads two and passes
                // 3; the frequency comes from the first rxValue.
                _return = IsMimo4X4 ?
                   GetPrimaryPosition4X4(mimoModel.publicPart.antennaFiles.antenna0NearFieldFile.path, mimoModel.publicPart.antennaFiles.antenna1NearFieldFile.path,
                   mimoModel.publicPart.antennaFiles.antenna2NearFieldFile.path, mimoModel.publicPart.antennaFiles.antenna3NearFieldFile.path, double.Parse(mimoModel.publicPart.band.rxValue[0].freq), 5, out nearFieldValues) :
                   GetPrimaryPosition2X2(mimoModel.publicPart.antennaFiles.antenna0NearFieldFile.path, mimoModel.publicPart.antennaFiles.antenna1NearFieldFile.path, double.Parse(mimoModel.publicPart.band.rxValue[0].freq), 3, out nearFieldValues);
                if (!_return.isOK)
                {
                    Status = TestStatusType.Error;
                    TestErr(_return.errorCode, _return.message, false);
                    Finish();
                    return _return;
                }
                // Retries until GetInverseMatrix succeeds or the operator stops: a non-OK answer
                // from TestErr repeats the calculation, an OK answer cancels the test.
                while (true)
                {
                    // step3:计算基站的主点位坐标，并且让4轴arm末端运动到基站主点坐标位置
                    _return = GetInverseMatrix(ref nearFieldValues, out primaryPosition, out rtsIM, out isolation);
                    if (!_return.isOK)
                    {
                        if (!TestErr(_return.errorCode, _return.message).isOK)
                        {
                            LogHelper.Test(LogLevel.Info, "Try to get inverse matrix again");
                            continue;
                        }
                        else
                        {
                            Status = TestStatusType.Canceled;
                            LogHelper.Test(LogLevel.Info, "Manual canel test");
                            Finish();
                            return _return;
                        }
                    }
                    break;
                }

                // A successful call can still leave rtsIM null; when isolation is below
                // expectedIsolation the message adds it to three decimals, e.g. 12.3456 shows as
                // "isolation:12.346".
                if (rtsIM == null)
                {
                    Status = TestStatusType.Error;
                    string tipInfo = !Utils.GE(isolation, (double)mimoModel.publicPart.expectedIsolation) ? $"Get inverse matrix error.isolation:{isolation:F3}" : "Get inverse matrix error";
                    TestErr(200000, tipInfo, false);
                    Finish();
                    return new ReturnInfo(false, 0, "");
                }
                if (IsMimo4X4)
                {
                    // Power adjustment runs only for 4X4, and its four output angles are not used
                    // afterwards.
                    AdjustPower4X4(rtsIM, 4, 1.5, out double tuningDL0AngleIdinb, out double tuningDL1AngleIreb, out double tuningDL0AngleQinb, out double tuningDL1AngleQreb);
                }
                // Throughput setup runs after the matrix is known, then the arm moves to the
                // primary position and the DUT is connected again.
                _return = TPTInit();
                if (!_return.isOK)
                {
                    Status = TestStatusType.Error;
                    TestErr(_return.errorCode, _return.message, false);
                    Finish();
                    return _return;
                }
                _return = PositioningMovement(primaryPosition);
                if (!_return.isOK)
                {
                    Status = TestStatusType.Error;
                    TestErr(_return.errorCode, _return.message, false);
                    Finish();
                    return _return;
                }
                // step4:连接DUT，设置rb block
                _return = ConnectDUT();
                if (!_return.isOK)
                {
                    Status = TestStatusType.Error;
                    TestErr(_return.errorCode, _return.message, false);
                    Finish();
                    return _return;
                }
                // 根据MIMO SB 策略设置10个SB下的rb_block
                for (int i = 0; i < 10; i++)
                {
                    // Subframe 0 is enabled with MCS0, subframe 5 is disabled with MCS5, and
                    // subframes 1 to 4 and 6 to 9 use MCS1_4; uplink stays enabled with MCS 6 in
                    // all ten.
                    if (i == 0)
                    {
                        _return = Factory.GetMeterUxm7515a().SetDLRBInfo(i, true, int.Parse(mimoModel.publicPart.band.rxValue[0].dlRBStart),
                        int.Parse(mimoModel.publicPart.band.rxValue[0].dlRBSize), (int)mimoModel.publicPart.stage2DLMCS0);
                    }
                    else if (i == 5)
                    {
                        _return = Factory.GetMeterUxm7515a().SetDLRBInfo(i, false, int.Parse(mimoModel.publicPart.band.rxValue[0].dlRBStart),
                        int.Parse(mimoModel.publicPart.band.rxValue[0].dlRBSize), (int)mimoModel.publicPart.stage2DLMCS5);
                    }
                    else
                    {
                        _return = Factory.GetMeterUxm7515a().SetDLRBInfo(i, true, int.Parse(mimoModel.publicPart.band.rxValue[0].dlRBStart),
                        int.Parse(mimoModel.publicPart.band.rxValue[0].dlRBSize), (int)mimoModel.publicPart.stage2DLMCS1_4);
                    }
                    _return = Factory.GetMeterUxm7515a().SetULRBInfo(i, true, int.Parse(mimoModel.publicPart.band.rxValue[0].ulRBStart),
                    int.Parse(mimoModel.publicPart.band.rxValue[0].ulRBSize), 6);
                }

                // The start power found here is passed unchanged to every TestTPT call in the loop
                // below.
                GetTptStartPower(out starTPTPower);

                // step5:移动到下一个测试点，进行吞吐量测试
                LteMimoTestPoint testPoint = MoveToNextTestPoint() as LteMimoTestPoint;
                // The loop ends when MoveToNextTestPoint returns null, at the end of the sequence
                // or when the point is not an LteMimoTestPoint.
                while (testPoint != null)
                {
                    // On a reconnect failure, a non-OK answer from TestErr continues without
                    // advancing testPoint, so the same point is tried again; an OK answer cancels.
                    _return = Factory.GetMeterUxm7515a().ReConnect(-10);
                    if (!_return.isOK)
                    {
                        if (!TestErr(_return.errorCode, _return.message).isOK)
                        {
                            LogHelper.Test(LogLevel.Info, $"Test next primary position");
                            continue;
                        }
                        else
                        {
                            Status = TestStatusType.Canceled;
                            LogHelper.Test(LogLevel.Info, "Manual canel test");
                            Finish();
                            return _return;
                        }
                    }
                    // A failed throughput test also continues with the same testPoint, so it is
                    // repeated before moving on.
                    if (!TestTPT(testPoint, starTPTPower).isOK)
                        continue;
                    // 测试完成后移动到下一个位置
                    // 运动到下一个位置--测试--测试完成------重复
                    CommonFunction.DoBusyWait(2500);
                    // Waits after each measured point before the arm goes to the next one.
                    testPoint = MoveToNextTestPoint() as LteMimoTestPoint;
                }
                Status = TestStatusType.Done;

                // Finish always returns OK, so a completed run returns that result.
                _return = Finish();
                if (!_return.isOK)
                    return new ReturnInfo(false);
                else
                    return _return;
            }
            catch (ThreadAbortException)
            {
                // A thread abort is treated as a manual cancel: Status becomes Canceled, teardown
                // runs and OK is returned.
                LogHelper.Test(LogLevel.Info, "Manually cancel the test");
                Status = TestStatusType.Canceled;
                Finish();
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                // The error code for both TestErr and the returned ReturnInfo is derived from the
                // exception by CodeList.GetFunctionErrorCode.
                LogHelper.Test(LogLevel.Fatal, e.ToString());
                TestErr(CodeList.GetFunctionErrorCode(e), e.Message, false);
                Status = TestStatusType.Error;
                Finish();
                return new ReturnInfo(false, CodeList.GetFunctionErrorCode(e), e.Message);
            }
        }

        /// <summary>
        /// 测试结束
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Finish()
        {
            // The status is captured before teardown so EndTest and the log get the final state,
            // and it is written back just before the callback so the front-end progress display
            // sees it.
            TestStatus testStatus = Status;
            ReturnInfo _return;
            // The four arm positions BSR, BSV, BBT and BBH are homed together.
            List<EnumMiMoPosition> derm = new List<EnumMiMoPosition>
            {
                EnumMiMoPosition.BSR,EnumMiMoPosition.BSV,EnumMiMoPosition.BBT,EnumMiMoPosition.BBH,
            };
            // Homing failures are only logged, so slide homing, disposal and the end record still
            // run.
            _return = Factory.GetMiMoArm().HomeArm(derm);
            if (!_return.isOK)
                LogHelper.Test(LogLevel.Error, _return.message);
            _return = Factory.GetMiMoArm().HomeSlide(derm);
            if (!_return.isOK)
                LogHelper.Test(LogLevel.Error, _return.message);
            // The disposal result is replaced by nothing later and not returned; Finish reports OK
            // regardless.
            _return = DisposeAll();
            EndTest(testStatus);
            //执行完成GUI状态变化
            LogHelper.Test(LogLevel.Info, testStatus.ToString());
            //接收到测试完成之后再修改测试状态,用于前端进度条显示
            Status = testStatus;

            // The callback is skipped when none is attached; it receives the status, test mode and
            // test ID.
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            return new ReturnInfo(true);
        }
        public void EatData()
        {
            // Waits, then reads 4X4 active data ten times with short waits in between, discarding
            // both outputs.
            CommonFunction.DoBusyWait(500);
            for (int i = 0; i < 10; i++)
            {
                CommonFunction.DoBusyWait(50);
                Factory.GetDUT().GetActvData4X4(out _, out _);
            }
        }
        #region 数据成员

        /// <summary>
        /// Starts at -1 and is set to 0 by Initialized; MoveToNextTestPoint indexes with it, so at
        /// -1 it would read index -1 and throw.
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();
        public List<string> meterNames = new List<string>();
        public string TestID { get; private set; } = string.Empty;
        /// <summary>
        /// 是否是--ASG计算关联
        /// </summary>
        public bool isRelevance = false;
        public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();
        List<ResultMimo> testResultMimos = new List<ResultMimo>();
        Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();
        /// <summary>
        /// 当前进行中的报表
        /// </summary>
        private t_test_results testResults = new t_test_results();
        private string templateContent = string.Empty;
        /// <summary>
        /// Init and Launch read this template without null checks, so it must be set before they
        /// run.
        /// </summary>
        private LteMimoBaseModel mimoModel = null;
        //计算的逆矩阵
        public Complex[,] rtsIM = null;
        //计算的(1,1),(1,2),(2,1),(2,2)或(1,1),(1,2),(1,3),(1,4),(2,1),(2,2),(2,3),(2,4),(3,1),(3,2),(3,3),(3,4),(4,1),(4,2),(4,3),(4,4)基站主点坐标
        public KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[] primaryPosition = null;
        /// <summary>
        /// Default start power, replaced by GetTptStartPower before the throughput loop.
        /// </summary>
        protected double starTPTPower = -20;
        private bool isWorkerRun = false;
        public System.DateTime testStartTime { get; private set; }

        Complex ZeroComplex4x4 = new Complex(0.001, 0);
        public EnumModeType TestMode { get; private set; }
        public TestStatus Status { get; private set; }


        /// <summary>
        /// 当前测试项期望模板类型
        /// </summary>
        public Base.Model.ITemplate Template => mimoModel;

        /// <summary>
        /// 测试是否是4X4，有且只有设置了双发射天线才会置True
        /// </summary>
        public bool IsMimo4X4 { get; private set; }

        /// <summary>
        /// 有源测试不使用该属性
        /// </summary>
        [Obsolete("有源测试不使用该属性")]
        public List<double> PhiList { get; private set; }
        /// <summary>
        /// 有源测试不使用该属性
        /// </summary>
        [Obsolete("有源测试不使用该属性")]
        public List<double> ThetaList { get; private set; }

        #endregion

        /// <summary>
        /// Only stores the ID and raw template content; parsing waits until Initialized.
        /// </summary>
        public LteMimoTest(string testID, string content)
        {
            TestID = testID;
            templateContent = content;
        }

        #region 测试流程

        /// <summary>
        /// 从文件继续测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Initialized()
        {
            // CreateTemplate runs before InitFile; on either failure the error is logged and
            // returned, and TestPointPlace keeps its earlier value.
            ReturnInfo _return = CreateTemplate(templateContent);
            if (!_return.isOK)
            {
                LogHelper.DebugUpper("CreateTemplate error:" + _return.message);
                return _return;
            }
            _return = InitFile();
            if (!_return.isOK)
            {
                LogHelper.DebugUpper("InitFile error:" + _return.message);
                return _return;
            }
            TestPointPlace = 0;//初始化测试点位置，正常开启一个测试后该参数无用
            return new ReturnInfo(true);
        }
        /// <summary>
        /// 不论数据库是否经过异常重组，均重新测试
        /// </summary>
        /// <param name="testID">测试ID</param>
        /// <returns></returns>
        [Obsolete("废弃")]
        public ReturnInfo InitiAnewTest(string testID)
        {
            // Every failure here (no result row, missing database file, no "template" meta entry)
            // returns code 400004 with the same message key.
            t_test_results res = AppService.TestResultsSelect(testID);
            if (res == null)
                return new ReturnInfo(false, 400004, "trans0099");
            // The database path is the current directory joined with the stored path and name.
            string databasePath = System.IO.Path.Combine(Environment.CurrentDirectory, res.path, res.name);
            if (!System.IO.File.Exists(databasePath))
                return new ReturnInfo(false, 400004, "trans0099");
            using (GtbService gtbInstance = new GtbService(databasePath))
            {
                Base.Model.Meta meta = gtbInstance.MetaSelect().FirstOrDefault(i => i.name == "template");
                if (meta == null)
                    return new ReturnInfo(false, 400004, "trans0099");
                // Initialized runs while the database is still open; the using block closes it
                // after that call returns.
                return Initialized();
            }
        }
        /// <summary>
        /// 移动到下一个测试点
        /// </summary>
        /// <returns></returns>
        public ITestPoint MoveToNextTestPoint()
        {
            // Returns the current point and then advances, e.g. with 3 points and place 0 it
            // returns point 0 and place becomes 1; at place 3 it returns null and place stays 3.
            if (TestSequences.Count > TestPointPlace)
            {
                return TestSequences[TestPointPlace++];
            }
            return null;
        }
        #endregion
    }
}
