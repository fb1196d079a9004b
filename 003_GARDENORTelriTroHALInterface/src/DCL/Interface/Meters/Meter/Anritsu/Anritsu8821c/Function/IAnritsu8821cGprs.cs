using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function
{
    /// <summary>
    /// Anritsu MT8821C 的 GPRS 功能 (GPRS 有源测试调用)
    /// </summary>
    public interface IAnritsu8821cGprs : IAnritsu8821cGsm
    {
        ReturnInfo SetBandGprs(string band);

        /// <summary>
        /// multislot: 下行, 上行时隙数
        /// </summary>
        ReturnInfo SetCommParaGprs(string dlPort, string ulPort, string rbwFilter, string codingScheme, List<object> multislot);

        ReturnInfo SetChannelGprs(int channel);

        ReturnInfo SetTISEnvGprs(int berTimeout);

        ReturnInfo SetTRPEnvGprs(int timeout);

        /// <summary>
        /// TRP: UE 发射功率 (dBm); TIS: 灵敏度 (dBm)
        /// </summary>
        ReturnInfo DataCaptureGsm<T>(EnumModeType type, ref T value);
    }
}
