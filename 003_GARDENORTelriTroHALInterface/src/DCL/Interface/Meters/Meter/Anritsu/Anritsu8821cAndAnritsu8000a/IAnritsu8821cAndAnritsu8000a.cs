using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821cAndAnritsu8000a
{
    /// <summary>
    /// Anritsu MT8821C (LTE 锚点) 与 MT8000A (NR) 组成的 5G NSA 测试系统
    /// </summary>
    public interface IAnritsu8821cAndAnritsu8000a : IMeter
    {
    }
}
