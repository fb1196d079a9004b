namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// CMW270 WLAN 功能
    /// </summary>
    public interface IMeterCMW270WIFI : IMeterCMW270
    {
        /// <summary>
        /// 无效的测量值 (EIRP/EIS 未测得)
        /// </summary>
        const double NeedFix = 1234;
    }
}
