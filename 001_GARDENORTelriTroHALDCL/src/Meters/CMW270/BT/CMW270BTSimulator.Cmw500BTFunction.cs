/*
 * Maps the classic Bluetooth interface onto the simulator's own methods. Calls that carry call
 * power, band, communication parameters, ENP, signalling, reconnect or channel forward to the
 * matching simulator method. The other setters and the environment calls return success without
 * doing anything. The measurement calls pass only the capture mode to DataCapture and drop their
 * search and count arguments.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.BT
{
    /// <summary>
    /// BT 有源测试的经典蓝牙功能 (模拟): 参数不影响结果, 各步骤交给模拟器的同名功能
    /// </summary>
    public partial class CMW270BTSimulator : ICmw500BT
    {
        public BTTestType BtTestType { set { } }

        public BTBurstType BtBurstType { set { } }

        public ReturnInfo BTSetCallPower(double power) => SetCTSTxPower(power);

        public ReturnInfo BTSetExternalAtt(double attIn, double attOut) => new ReturnInfo(true);

        public ReturnInfo BTSetPort(string rxPort, string txPort, string auxPort) => new ReturnInfo(true);

        public ReturnInfo BtSetBand() => SetBand();

        public ReturnInfo BTSetOpMode() => new ReturnInfo(true);

        public ReturnInfo BTSetBurstType() => new ReturnInfo(true);

        public ReturnInfo BTSetCommPara(string packetType) => SetCommPara();

        public ReturnInfo BTSetEnpMode(string mode) => new ReturnInfo(true);

        public ReturnInfo BTSetEnp(double enp) => SetENP(enp);

        public ReturnInfo BTTurnOnSignal() => TurnOnSignal();

        public ReturnInfo BTTurnOffSignal() => TurnOffSignal();

        public ReturnInfo BTReconnect() => Reconnect();

        /// <summary>
        /// The connection state comes from ToConnectDUT.
        /// </summary>
        public ReturnInfo BTIsConnected(out string state) => ToConnectDUT(out state);

        /// <summary>
        /// As in the instrument version, ulChannel maps to tx and dlChannel to rx; testMode and
        /// isTrp are not used.
        /// </summary>
        public ReturnInfo BTSetChannel(CMW500BTTestMode testMode, int dlChannel, int ulChannel, bool isTrp) => SetChannel(new BTChannelInfo { txChNum = ulChannel, rxChNum = dlChannel });

        public ReturnInfo BTSetTISEnv(double powerMeasureTimeout, double berTimeout) => new ReturnInfo(true);

        public ReturnInfo BTSetTRPEnv(double powerMeasureTimeout, double berTimeout) => new ReturnInfo(true);

        public ReturnInfo BTReadEis(bool checkConnect, int maxFrames, int minFrames, double initPower, double step, double precision, double berTimeout, double berRisk, double berThreshold, out double eis) => DataCapture(EnumModeType.EIS, out eis);

        public ReturnInfo BTReadEirp(out double eirp, int count = 10) => DataCapture(EnumModeType.EIRP, out eirp);
    }
}
