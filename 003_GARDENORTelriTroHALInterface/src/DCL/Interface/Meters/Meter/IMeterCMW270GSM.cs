namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// CMW270 GSM 功能
    /// </summary>
    public interface IMeterCMW270GSM : IMeterCMW270
    {
    }
}
