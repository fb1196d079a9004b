/*
 * Implements the WLAN measurement interface on CMW270WIFI. It stages template values in a lazily
 * built parameter model and applies them when WifiSetCommPara runs. Most property setters, plus
 * WifiSetBand, WifiSetCallPower, WifiSetExternalAtt and WifiSetEnp, only write Para.
 * WifiSetCommPara adds the link parameters, runs InitTemplatePara, then sends band, offsets and
 * communication settings in order. Channel, signalling and connection methods talk to the
 * instrument directly, and the EIS and EIRP readers set the test mode and limits before calling
 * DataCapture.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    /// <summary>
    /// WiFi 有源测试的 WLAN 功能: 测试给出的参数写入仪表参数 (wifiModel), 再按 InitTemplate 的步骤设置仪表
    /// </summary>
    public partial class CMW270WIFI : ICmw500Wifi
    {
        public CMW270WIFI()
        {
            // Runs once per instance, before any interface method can be called.
            InitGPIBCmdSet();
        }

        /// <summary>
        /// 仪表参数; WiFi 有源模板不含的参数取缺省值
        /// </summary>
        private MeterParameterWIFI.PublicPart Para
        {
            get
            {
                // Defaults are applied only when the model is first created; later calls return
                // the same public part, so staged values persist.
                if (wifiModel == null)
                {
                    wifiModel = new MeterParameterWIFI();
                    wifiModel.publicPart.testType = CMW270Enum.TestMode.TRP.ToString();
                    wifiModel.publicPart.signalingUint = CMW270Enum.SU.SUA1.ToString();
                    wifiModel.publicPart.guardInterval = "0.8";
                    wifiModel.publicPart.securityMode = "NONE";
                    wifiModel.publicPart.packetGeneratorStateForPER = "OFF";
                    wifiModel.publicPart.perACKMethod = "SYNC";
                    wifiModel.publicPart.perACKPoll = 100;
                    wifiModel.publicPart.perPacketsInterval = 1000;
                    wifiModel.publicPart.perPayloadSize = 1000;
                    wifiModel.publicPart.powerAverageLength = 1;
                    wifiModel.publicPart.powerStatisticCount = 10;
                    wifiModel.publicPart.minimumnumberofPacketsforSearch = 100;
                }
                return wifiModel.publicPart;
            }
        }

        #region 模板参数
        public string WifiSecurityMode { set { Para.securityMode = value; } }

        public string WifiOtaBand { set { Para.band.bandNum = value; } }

        /// <summary>
        /// The width is stored as text, so 40 becomes "40".
        /// </summary>
        public int WifiBandWidth { set { Para.operationChannelWidth = value.ToString(); } }

        public WifiDataRate WifiDataRateTisTag { set { Para.tisDataRate = value.ToString(); } }

        public WifiDataRate WifiDataRateTrpTag { set { Para.trpDataRate = value.ToString(); } }

        /// <summary>
        /// Any mode other than Station is stored as AP.
        /// </summary>
        public WifiOperationMode WifiOperationMode { set { Para.operationMode = value == WifiOperationMode.Station ? "STATION" : "AP"; } }

        /// <summary>
        /// Booleans here and below are stored as their ToString text, "True" or "False".
        /// </summary>
        public bool WifiIsAck { set { Para.ackEirp = value.ToString(); } }

        public string WifiPacketType { set { Para.pingPacketsType = value; } }

        /// <summary>
        /// One value feeds both the ack and the ping settings; payload size below works the same
        /// way.
        /// </summary>
        public int WifiPacketsInterval { set { Para.ackPacketsInterval = Para.pingPacketsInterval = value; } }

        public int WifiPacketsPayloadSize { set { Para.ackPayloadSize = Para.pingPayloadSize = value; } }

        /// <summary>
        /// PER 提前判决 (设置通信参数后生效)
        /// </summary>
        public bool WifiEarlyDecide { private get; set; } = true;

        public double WifiBlerRiskThreshold { set { Para.maximumPERRiskThreshold = value; } }

        public bool WifiRateAutomatic { set { Para.rateAutoMatic = value.ToString(); } }

        public int WifiPERTestTimeout { set { Para.perTestTimeout = value; } }

        public bool WifiBasicRateEnable { set { Para.basicrateEnable = value.ToString(); } }

        public bool WifiModulationFilterEnable { set { Para.modulationFilterEnable = value.ToString(); } }
        #endregion

        #region 设置
        public ReturnInfo WifiSetPort(string rxPort, string txPort, string auxPort)
        {
            return SetPort(rxPort, txPort);
        }

        /// <summary>
        /// 记下协议与测试方向; 频带在 WifiSetCommPara 时与其余模板参数一起设置
        /// </summary>
        public ReturnInfo WifiSetBand(string protocol, bool isTrp)
        {
            // Writes the same field as WifiOtaBand, so whichever is set last wins.
            Para.band.bandNum = protocol;
            Para.testType = (isTrp ? CMW270Enum.TestMode.TRP : CMW270Enum.TestMode.TIS).ToString();
            return new ReturnInfo(true);
        }

        public ReturnInfo WifiSetCallPower(double power)
        {
            Para.txBurstPower = power;
            return new ReturnInfo(true);
        }

        public ReturnInfo WifiSetExternalAtt(double attIn, double attOut)
        {
            Para.externalAttCtsIn = attIn;
            Para.externalAttCtsOut = attOut;
            return new ReturnInfo(true);
        }

        public ReturnInfo WifiSetEnp(double enp)
        {
            Para.expectedNominalPower = enp;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 设置频带, 外部衰减与通信参数 (参数齐全后按 InitTemplate 的顺序); passLastDigit 只用于静态地址, 本功能由 DHCP 取地址
        /// </summary>
        public ReturnInfo WifiSetCommPara(string ssid, double enp, double attIn, double attOut, string packetGeneratorProtocol, int passLastDigit, string dhcp)
        {
            Para.ssid = ssid;
            Para.packetGenetatorProtocol = packetGeneratorProtocol;
            Para.dhcp = dhcp;
            // The enp and attenuation arguments overwrite any values stored earlier through
            // WifiSetEnp and WifiSetExternalAtt.
            WifiSetEnp(enp);
            WifiSetExternalAtt(attIn, attOut);
            // InitTemplatePara runs after every staged value is in Para and before any instrument
            // command below.
            InitTemplatePara();
            // The early-decide flag is copied only here, so changing WifiEarlyDecide afterwards
            // has no effect until the next call.
            earlyDecide = WifiEarlyDecide;
            // Band, offsets and communication parameters are sent in that order, each only after
            // the previous step succeeded; OptimizePage runs only if all three pass.
            ReturnInfo ret = SetBand();
            if (ret.isOK)
                ret = SetOffset();
            if (ret.isOK)
                ret = SetCommPara();
            return ret.isOK ? OptimizePage() : ret;
        }

        public ReturnInfo WifiSetMeasPara(bool isTrp)
        {
            // The test mode is set before FinishPage, and SetMeasPara runs only if FinishPage
            // succeeds.
            testTypeMode = isTrp ? CMW270Enum.TestMode.TRP : CMW270Enum.TestMode.TIS;
            ReturnInfo ret = FinishPage();
            return ret.isOK ? SetMeasPara() : ret;
        }
        #endregion

        #region 信令与连接
        public ReturnInfo WifiTurnOnSignal()
        {
            return TurnOnSignal();
        }

        public ReturnInfo WifiTurnOffSignal()
        {
            return TurnOffSignal();
        }

        /// <summary>
        /// 设置信道 (上下行同一信道) 与主 20MHz 信道的序号; np20Channel 不用 (由序号决定)
        /// </summary>
        public ReturnInfo WifiSetChannel(int channel, int np20Index, int np20Channel)
        {
            // The primary 20 MHz index is sent first; only the result of the channel step is
            // returned.
            gpib.Control(GetCmd("Np20Index"), np20Index);
            // Both directions use the same channel, so the path choice inside SetChannel does not
            // change the channel sent.
            return SetChannel(new WIFIChannelInfo { txChNum = channel, rxChNum = channel });
        }

        /// <summary>
        /// 连接断开时重开信令并等 DUT 关联; 返回是否已关联
        /// </summary>
        public ReturnInfo WifiReconnect()
        {
            // The reconnect result is discarded; the return value comes only from the association
            // query.
            Reconnect();
            return IsConnected();
        }

        public ReturnInfo WifiIsConnected(ref string message)
        {
            ReturnInfo ret = IsConnected();
            // message comes from IsTransientState, while the returned status is still the
            // association check.
            IsTransientState(out message);
            return ret;
        }
        #endregion

        #region 测量
        /// <summary>
        /// 灵敏度线性搜索 (FindSens): 粗步为 step, 细步为 accuracy; errCorrect 为 ERRCORRECT.N, 不另作纠正
        /// </summary>
        public ReturnInfo WifiReadEis(bool checkConnect, int maxPackets, int minPackets, double initPower, double step, double accuracy, double perMax, double perMin, ref double eis, int errCorrect)
        {
            checkConn = checkConnect;
            // Forces TIS mode. The max and middle stages share maxPackets, step and perMax; the
            // fine stage uses minPackets, accuracy and perMin.
            testTypeMode = CMW270Enum.TestMode.TIS;
            Para.maximumnumberofPacketsforSearch = Para.middlenumberofPacketsforSearch = maxPackets;
            Para.minimumnumberofPacketsforSearch = minPackets;
            Para.maximumSearchStepSize = Para.middleSearchStepSize = step;
            Para.minimumSearchStepSize = accuracy;
            Para.maximumPERRiskThreshold = Para.middlePERRiskThreshold = perMax;
            Para.minimumPERRiskThreshold = perMin;
            // tisAmplitude is an alias of searchStartLevel, so this also changes searchLowerLimit
            // and startTxPower.
            tisAmplitude = InitTISAmplitude(initPower);
            // The captured value is copied to eis whether or not the capture succeeded.
            ReturnInfo ret = DataCapture(EnumModeType.CMW_EIS, out double value);
            eis = value;
            return ret;
        }

        /// <summary>
        /// 读 EIRP; errCorrect 为 ERRCORRECT.N, 不另作纠正
        /// </summary>
        public ReturnInfo WifiReadEirp(int powerStatisticCount, ref double eirp, int errCorrect)
        {
            testTypeMode = CMW270Enum.TestMode.TRP;
            Para.powerStatisticCount = powerStatisticCount;
            // The count is stored in Para and also sent directly, so 10 gives a command ending in
            // "PVTime 10".
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:SCOunt:PVTime {powerStatisticCount}");
            ReturnInfo ret = DataCapture(EnumModeType.CMW_EIRP, out double value);
            eirp = value;
            return ret;
        }
        #endregion
    }
}
