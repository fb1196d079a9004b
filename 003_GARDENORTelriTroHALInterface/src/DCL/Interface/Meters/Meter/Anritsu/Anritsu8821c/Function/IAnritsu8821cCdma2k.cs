using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function
{
    /// <summary>
    /// Anritsu MT8821C 的 CDMA2000 功能 (CDMA2000 有源测试调用): TRP, TIS (按 FER 搜索灵敏度)
    /// </summary>
    public interface IAnritsu8821cCdma2k : IAnritsu8821c
    {
        ReturnInfo PresetInstrumentCdma2k();

        ReturnInfo SetBandCdma2k(string band);

        ReturnInfo SetOffsetCdma2k(double attIn, double attOut);

        ReturnInfo SetCommonParamCdma2k(string ulPort, string dlPort, string callDrop, string radioConfig, string serviceOption, int sid, int nid);

        ReturnInfo SetChannelCdma2k(int channel);

        ReturnInfo SetTRPEnvCdma2k();

        ReturnInfo SetTISEnvCdma2k(int ferTimeout);

        /// <summary>
        /// TRP: UE 发射功率 (dBm); TIS: 灵敏度 (dBm)
        /// </summary>
        ReturnInfo DataCaptureCdma2k(EnumModeType type, ref double value);
    }
}
