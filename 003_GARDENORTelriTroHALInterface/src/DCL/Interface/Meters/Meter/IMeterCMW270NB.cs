namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// CMW270 NB-IoT 功能
    /// </summary>
    public interface IMeterCMW270NB : IMeterCMW270
    {
    }
}
