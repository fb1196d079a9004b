/*
 * CMW500 CDMA2000 contract covering signalling on and off, one-off system parameters, and setup of
 * ports, band, offsets and powers, followed by TRP and TIS measurement for each channel. InitParam
 * gathers into one call the cell power and input-level mode and value used when connecting and
 * again when testing, along with search steps, thresholds, frame limits and timeouts.
 * DataCaptureCdma2k returns either UE transmit power or sensitivity, chosen by EnumModeType,
 * through its ref value.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// CMW500 的 CDMA2000 功能 (CDMA2000 有源测试调用): TRP, TIS (按 FER 搜索灵敏度)
    /// </summary>
    public interface ICmw500Cdma2k
    {
        ReturnInfo TurnOnSignalCdma2k();

        ReturnInfo TurnOffSignalCdma2k();

        /// <summary>
        /// 连接与测试时的小区功率和期望功率, 灵敏度搜索与测量的参数 (DataCapture 使用)
        /// </summary>
        ReturnInfo InitParam(double cellPowerConnect, string inLevelModeConnect, double inLevelConnect, double cellPowerTest, string inLevelModeTest, double inLevelTest,
            int selfAdaptStep, double threshold, double riskThreshold, int testTimeout, int minFrames, int maxFrames,
            double initSearchPower, double searchStep, double searchPrecision, int powerTimeout);

        /// <summary>
        /// SID and NID are integers; service option and radio configuration are passed as strings.
        /// </summary>
        ReturnInfo InitCdma2kParm(int sid, int nid, string serviceOption, string radioConfig);

        ReturnInfo SetPortCdma2k(string rfInputRX, string rfOutputTX);

        ReturnInfo SetCommonParaCdma2k();

        ReturnInfo SetBandCdma2k(string band);

        ReturnInfo SetBroadcastChannelCdma2k(int registerChannel);

        ReturnInfo SetOffsetCdma2k(double attIn, double attOut);

        ReturnInfo SetENPModeCdma2k(string mode);

        ReturnInfo SetENPCdma2k(double enp);

        ReturnInfo SetCTSTxPowerCdma2k(double power);

        ReturnInfo SetMccParam(int mcc);

        ReturnInfo SetChannelCdma2k(int channel);

        ReturnInfo SetTRPEnvCdma2k(int timeout);

        /// <summary>
        /// TIS setup takes only an FER timeout, while SetTRPEnvCdma2k takes a plain timeout.
        /// </summary>
        ReturnInfo SetTISEnvCdma2k(int ferTimeout);

        /// <summary>
        /// TRP: UE 发射功率 (dBm); TIS: 灵敏度 (dBm)
        /// </summary>
        ReturnInfo DataCaptureCdma2k(EnumModeType type, ref double value);
    }
}
