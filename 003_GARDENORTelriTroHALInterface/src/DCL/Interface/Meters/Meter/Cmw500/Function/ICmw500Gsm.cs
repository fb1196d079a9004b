using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// CMW500 的 GSM 功能 (GSM 有源测试调用): 信令小区, TRP (UE 发射功率), TIS (按 BER 搜索灵敏度)
    /// </summary>
    public interface ICmw500Gsm
    {
        ReturnInfo TurnOnSignalGsm();

        ReturnInfo TurnOffSignalGsm();

        /// <summary>
        /// 连接与测试时的小区功率和期望输入电平, 灵敏度搜索与测量的参数 (DataCapture 使用)
        /// </summary>
        ReturnInfo InitParam(double cellPowerConnect, string inLevelModeConnect, double inLevelConnect, double cellPowerTest, string inLevelModeTest, double inLevelTest,
            int selfAdaptStep, double threshold, double riskThreshold, int testTimeout, int minFrames, int maxFrames,
            double initSearchPower, double searchStep, double searchPrecision, int powerTimeout);

        ReturnInfo SetPortGsm(string rfInputRX, string rfOutputTX);

        ReturnInfo SetBandGsm(string band);

        ReturnInfo SetBroadcastChannelGsm(int channel);

        /// <summary>
        /// 连接时 UE 的发射功率等级 (PCL)
        /// </summary>
        ReturnInfo SetPMaxGsm(double pcl);

        ReturnInfo SetCommonParaGsm();

        /// <summary>
        /// 外部衰减 (dB): 输入 (上行), 输出 (下行)
        /// </summary>
        ReturnInfo SetOffsetGsm(double attIn, double attOut);

        ReturnInfo SetENPModeGsm(string mode);

        ReturnInfo SetENPGsm(double enp);

        ReturnInfo SetInputLevelGsm(double level);

        ReturnInfo SetCTSTxPowerGsm(double power);

        ReturnInfo SetMeasEnvGsm();

        /// <summary>
        /// 业务信道 (ARFCN)
        /// </summary>
        ReturnInfo SetChannelGsm(int channel);

        ReturnInfo SetTISEnvGsm(int berTimeout);

        ReturnInfo SetTRPEnvGsm(int timeout);

        /// <summary>
        /// TRP: UE 发射功率 (dBm); TIS: 灵敏度 (dBm)
        /// </summary>
        ReturnInfo DataCaptureGsm(EnumModeType type, out double value);

        /// <summary>
        /// UE 上报的接收电平 (dBm)
        /// </summary>
        ReturnInfo ReadRPCIGsm(int timeout, int delay, out double rssi);

        ReturnInfo CloseParaGsm();

        ReturnInfo PowerOffGsm();
    }
}
