using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8000a
{
    /// <summary>
    /// Anritsu MT8000A 无线通信测试平台 (5G NR)
    /// </summary>
    public interface IAnritsu8000a : IMeter
    {
    }
}
