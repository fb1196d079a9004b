using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// R&amp;S CMW270 综测仪 (各制式驱动及其模拟器共同的仪表接口)
    /// </summary>
    public interface IMeterCMW270 : IMeter
    {
    }
}
