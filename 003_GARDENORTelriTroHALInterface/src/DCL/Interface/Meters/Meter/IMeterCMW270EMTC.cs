namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// CMW270 eMTC (LTE-M) 功能
    /// </summary>
    public interface IMeterCMW270EMTC : IMeterCMW270
    {
    }
}
