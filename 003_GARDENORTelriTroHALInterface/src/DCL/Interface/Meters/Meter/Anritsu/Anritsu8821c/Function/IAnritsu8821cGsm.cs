using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function
{
    /// <summary>
    /// Anritsu MT8821C 的 GSM 功能 (GSM 有源测试调用): TRP (UE 发射功率), TIS (按 BER 搜索灵敏度)
    /// </summary>
    public interface IAnritsu8821cGsm : IAnritsu8821c
    {
        ReturnInfo PresetInstrumentGsm();

        /// <summary>
        /// 外部衰减 (dB): 输入 (上行), 输出 (下行)
        /// </summary>
        ReturnInfo SetOffsetGsm(double attIn, double attOut);

        ReturnInfo SetCommParaGsm(string dlPort, string ulPort, string rbwFilter, string loopBackTest, string txLevelforConnecting, string callDrop);

        ReturnInfo SetChannelGsm(int channel);

        ReturnInfo SetTISEnvGsm(int berTimeout);

        ReturnInfo SetTRPEnvGsm(int timeout, int repeat);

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
