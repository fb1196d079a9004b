/*
 * Implements the classic Bluetooth measurement interface on CMW270BT by collecting settings into a
 * lazily built parameter model and applying them later. Several setters only write Para or a field
 * and return success. BTSetCommPara stores the packet type and then runs the instrument setup
 * sequence. The signalling and measurement methods store timeouts, frame counts and search limits
 * in fields, then hand off to the shared Reconnect, FinishPage and DataCapture routines.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.BT
{
    /// <summary>
    /// BT 有源测试的经典蓝牙功能: 测试给出的参数写入仪表参数 (classicModel), 再按 InitTemplateBTClassic 的步骤设置仪表
    /// </summary>
    public partial class CMW270BT : ICmw500BT
    {
        /// <summary>
        /// 经典蓝牙仪表参数; BT 有源模板不含的参数取缺省值
        /// </summary>
        private MeterParameterBTClassic.PublicPart Para
        {
            // Defaults are applied only when the model is first created; later accesses return the
            // same public part, so values written by the setters persist across calls.
            get
            {
                if (classicModel == null)
                {
                    classicModel = new MeterParameterBTClassic();
                    classicModel.publicPart.testType = CMW270Enum.TestMode.TRP.ToString();
                    classicModel.publicPart.operatingMode = "Test Mode";
                    classicModel.publicPart.btestMode = CMW270Enum.BT.BTTestMode.Loopback.ToString();
                    classicModel.publicPart.burstType = CMW270Enum.BT.BTBurstType.BR.ToString();
                    classicModel.publicPart.packetType = CMW270Enum.BT.PacketType.DH1.ToString();
                    classicModel.publicPart.signalingUnit = CMW270Enum.SU.SUA1.ToString();
                    classicModel.publicPart.thresholdPower = -30;
                    classicModel.publicPart.worstEISThreshold = -40;
                    classicModel.publicPart.initalSearchPower = -60;
                }
                return classicModel.publicPart;
            }
        }

        /// <summary>
        /// ENCRYPTED_BT: DUT 以测试模式连接
        /// </summary>
        public BTTestType BtTestType { set { Para.operatingMode = "Test Mode"; } }

        public BTBurstType BtBurstType { set { Para.burstType = value.ToString(); } }

        #region 设置
        public ReturnInfo BTSetCallPower(double power)
        {
            // The cell power and the connect power both get the same value.
            Para.cellPower = Para.cellPowerforConnecting = power;
            return new ReturnInfo(true);
        }

        public ReturnInfo BTSetExternalAtt(double attIn, double attOut)
        {
            Para.externalAttCTSIn = attIn;
            Para.externalAttCTSOut = attOut;
            return new ReturnInfo(true);
        }

        public ReturnInfo BTSetPort(string rxPort, string txPort, string auxPort)
        {
            // auxPort is not used; only the rx and tx ports reach SetPort.
            return SetPort(rxPort, txPort);
        }

        /// <summary>
        /// 经典蓝牙; 频带在 BTSetCommPara 时与其余参数一起设置
        /// </summary>
        public ReturnInfo BtSetBand()
        {
            // Only records the test system; nothing is sent to the instrument here.
            tSys = CMW270Enum.BT.TestSystem.BT_Classic;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 工作模式由 BtTestType 决定, 随频带设置 (SetBand)
        /// </summary>
        public ReturnInfo BTSetOpMode()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 突发类型由 BtBurstType 决定, 随通信参数设置 (SetCommPara)
        /// </summary>
        public ReturnInfo BTSetBurstType()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 设置频带, 通路与外部衰减, 通信参数 (参数齐全后按 InitTemplateBTClassic 的顺序); 包类型为模板写法 ("DH1" ... "3-DH5")
        /// </summary>
        public ReturnInfo BTSetCommPara(string packetType)
        {
            // Template names found in classicPacketType are translated; any other string is stored
            // as given.
            Para.packetType = classicPacketType.TryGetValue(packetType, out string type) ? type : packetType;
            // InitSoulBTClassic runs first. Band, offset and communication parameters are then set
            // in that order, each only if the previous step succeeded, and the page is optimized
            // only if all three pass.
            InitSoulBTClassic();
            ReturnInfo ri = SetBand();
            if (ri.isOK)
                ri = SetOffset();
            if (ri.isOK)
                ri = SetCommPara();
            return ri.isOK ? OptimizePage() : ri;
        }

        public ReturnInfo BTSetEnpMode(string mode)
        {
            Para.expectedPowerControl = mode;
            // One decided mode is used for both connecting and measuring; the returned success
            // does not depend on SetENPMode.
            enpMdCon = enpMdMsr = DecideENPMode(mode);
            SetENPMode(enpMdMsr);
            return new ReturnInfo(true);
        }

        public ReturnInfo BTSetEnp(double enp)
        {
            // enpDft is stored before SetENP runs, so it holds the new value even if sending
            // fails.
            enpDft = enp;
            return SetENP(enp);
        }
        #endregion

        #region 信令与连接
        public ReturnInfo BTTurnOnSignal()
        {
            return TurnOnSignal(SignalOnOffTimeout);
        }

        public ReturnInfo BTTurnOffSignal()
        {
            return TurnOffSignal(SignalOnOffTimeout);
        }

        /// <summary>
        /// 呼叫 DUT 直到连上, 再设测量电平与期望功率 (FinishPage)
        /// </summary>
        public ReturnInfo BTReconnect()
        {
            ReturnInfo ri = Reconnect();
            // FinishPage runs only after a successful reconnect.
            return ri.isOK ? FinishPage() : ri;
        }

        public ReturnInfo BTIsConnected(out string state)
        {
            // The bool from IsConnected becomes the success flag; state is passed through.
            return new ReturnInfo(IsConnected(out state));
        }
        #endregion

        #region 测量
        public ReturnInfo BTSetChannel(CMW500BTTestMode testMode, int dlChannel, int ulChannel, bool isTrp)
        {
            Para.btestMode = testMode.ToString();
            // The test-mode text is stored in Para and decoded into btTMode, and isTrp picks TRP
            // or TIS, all before SetChannel runs.
            btTMode = DecideTestMode(Para.btestMode);
            tMode = isTrp ? CMW270Enum.TestMode.TRP : CMW270Enum.TestMode.TIS;
            // ulChannel becomes the transmit channel and dlChannel the receive channel.
            return SetChannel(new BTChannelInfo { txChNum = ulChannel, rxChNum = dlChannel });
        }

        public ReturnInfo BTSetTISEnv(double powerMeasureTimeout, double berTimeout)
        {
            // Seconds are converted to milliseconds and truncated: 2.5 gives 2500 and 0.0004 gives
            // 0.
            ulMsTmt = (int)(powerMeasureTimeout * 1000);
            dlMsTmt = (int)(berTimeout * 1000);
            return SetTISEnv(false);
        }

        public ReturnInfo BTSetTRPEnv(double powerMeasureTimeout, double berTimeout)
        {
            ulMsTmt = (int)(powerMeasureTimeout * 1000);
            dlMsTmt = (int)(berTimeout * 1000);
            return SetTRPEnv(false);
        }

        /// <summary>
        /// 灵敏度搜索 (FindSensBySrch): 粗步与中步为 step, 细步为 precision; BER 门限粗搜与中搜为 berRisk, 细搜为 berThreshold
        /// </summary>
        public ReturnInfo BTReadEis(bool checkConnect, int maxFrames, int minFrames, double initPower, double step, double precision, double berTimeout, double berRisk, double berThreshold, out double eis)
        {
            checkConn = checkConnect;
            bpfMax = maxFrames;
            bpfMin = minFrames;
            // The middle frame count is the integer mean: 100 and 1001 give 550.
            bpfMid = (minFrames + maxFrames) / 2;
            // The coarse and middle stages share step and berRisk; only the fine stage uses
            // precision and berThreshold.
            Para.maximumSearchStepSize = Para.middleSearchStepSize = step;
            Para.minimumSearchPrecision = precision;
            Para.maximumBERRiskThreshold = Para.middleBERRiskThreshold = berRisk;
            Para.minimumBERRiskThreshold = berThreshold;
            // Both the current and the initial amplitude start at the value InitTISAmplitude
            // derives from initPower.
            amp = ampInit = InitTISAmplitude(initPower);
            return DataCapture(EnumModeType.EIS, out eis);
        }

        public ReturnInfo BTReadEirp(out double eirp, int count = 10)
        {
            // The count is stored in measurePowerCnt before the capture starts.
            measurePowerCnt = count;
            return DataCapture(EnumModeType.EIRP, out eirp);
        }
        #endregion
    }
}
