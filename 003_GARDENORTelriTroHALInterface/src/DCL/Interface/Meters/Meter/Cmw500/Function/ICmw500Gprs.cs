using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// CMW500 的 GPRS 测量功能 (GPRS 有源测试调用); 与 ICmw500Egprs 的设置为同一仪表状态
    /// </summary>
    public interface ICmw500Gprs : ICmw500Gsm
    {
        ReturnInfo SetTISEnvGprs(int berTimeout);

        ReturnInfo SetTRPEnvGprs(int timeout);

        /// <summary>
        /// TRP: UE 发射功率 (dBm); TIS: 灵敏度 (dBm)
        /// </summary>
        ReturnInfo DataCaptureGprs<T>(EnumModeType type, ref T value);
    }
}
