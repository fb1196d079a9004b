/*
 * Serves the WLAN steps of ICmw500Wifi on the simulator by dropping every template parameter and
 * sending each step to a general method of the same partial class. Port and external attenuation
 * setup report success and do nothing else. Readings go through DataCapture, chosen by an
 * EnumModeType alias, so EIS and EIRP come from the simulator's TIS and TRP paths.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    /// <summary>
    /// WiFi 有源测试的 WLAN 功能 (模拟): 参数不影响结果, 各步骤交给模拟器的同名功能
    /// </summary>
    public partial class CMW270WIFISimulator : ICmw500Wifi
    {
        #region 模板参数
        /// <summary>
        /// The setters are empty, so any value written in this region is discarded and cannot
        /// change a later step or result.
        /// </summary>
        public string WifiSecurityMode { set { } }

        public string WifiOtaBand { set { } }

        public int WifiBandWidth { set { } }

        public WifiDataRate WifiDataRateTisTag { set { } }

        public WifiDataRate WifiDataRateTrpTag { set { } }

        public WifiOperationMode WifiOperationMode { set { } }

        public bool WifiIsAck { set { } }

        public string WifiPacketType { set { } }

        public int WifiPacketsInterval { set { } }

        public int WifiPacketsPayloadSize { set { } }

        public bool WifiEarlyDecide { set { } }

        public double WifiBlerRiskThreshold { set { } }

        public bool WifiRateAutomatic { set { } }

        public int WifiPERTestTimeout { set { } }

        public bool WifiBasicRateEnable { set { } }

        public bool WifiModulationFilterEnable { set { } }
        #endregion

        /// <summary>
        /// new ReturnInfo(true) gives isOK true and errorCode 0, so callers go on as if the ports
        /// had been set.
        /// </summary>
        public ReturnInfo WifiSetPort(string rxPort, string txPort, string auxPort) => new ReturnInfo(true);

        public ReturnInfo WifiSetBand(string protocol, bool isTrp) => SetBand();

        public ReturnInfo WifiSetCallPower(double power) => SetCTSTxPower(power);

        public ReturnInfo WifiSetExternalAtt(double attIn, double attOut) => new ReturnInfo(true);

        public ReturnInfo WifiSetEnp(double enp) => SetENP(enp);

        public ReturnInfo WifiSetCommPara(string ssid, double enp, double attIn, double attOut, string packetGeneratorProtocol, int passLastDigit, string dhcp) => SetCommPara();

        public ReturnInfo WifiSetMeasPara(bool isTrp) => FinishPage();

        public ReturnInfo WifiTurnOnSignal() => TurnOnSignal();

        public ReturnInfo WifiTurnOffSignal() => TurnOffSignal();

        /// <summary>
        /// Both the transmit and receive channel numbers take channel; np20Index and np20Channel
        /// are not used.
        /// </summary>
        public ReturnInfo WifiSetChannel(int channel, int np20Index, int np20Channel) => SetChannel(new WIFIChannelInfo { txChNum = channel, rxChNum = channel });

        public ReturnInfo WifiReconnect() => Reconnect();

        public ReturnInfo WifiIsConnected(ref string message) => ToConnectDUT(out message);

        public ReturnInfo WifiReadEis(bool checkConnect, int maxPackets, int minPackets, double initPower, double step, double accuracy, double perMax, double perMin, ref double eis, int errCorrect)
        {
            // CMW_EIS is an alias of TIS, so all the search arguments are ignored. eis is
            // overwritten with the captured value even when ret reports failure.
            ReturnInfo ret = DataCapture(EnumModeType.CMW_EIS, out double value);
            eis = value;
            return ret;
        }

        public ReturnInfo WifiReadEirp(int powerStatisticCount, ref double eirp, int errCorrect)
        {
            ReturnInfo ret = DataCapture(EnumModeType.CMW_EIRP, out double value);
            eirp = value;
            return ret;
        }
    }
}
