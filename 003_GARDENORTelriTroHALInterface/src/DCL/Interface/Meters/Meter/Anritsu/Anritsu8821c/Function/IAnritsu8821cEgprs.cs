using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function
{
    /// <summary>
    /// Anritsu MT8821C 的 EGPRS 功能 (EGPRS 有源测试调用)
    /// </summary>
    public interface IAnritsu8821cEgprs : IAnritsu8821cGsm
    {
        ReturnInfo SetBandEgprs(string band);

        /// <summary>
        /// multislot: 下行, 上行时隙数
        /// </summary>
        ReturnInfo SetCommParaEgprs(string dlPort, string ulPort, string codingScheme, List<object> multislot);

        ReturnInfo SetChannelEgprs(int channel);

        ReturnInfo SetTISEnvEgprs(int berTimeout);

        ReturnInfo SetTRPEnvEgprs(int timeout);

        /// <summary>
        /// TRP: UE 发射功率 (dBm); TIS: 灵敏度 (dBm)
        /// </summary>
        ReturnInfo DataCaptureGsm<T>(EnumModeType type, ref T value);
    }
}
