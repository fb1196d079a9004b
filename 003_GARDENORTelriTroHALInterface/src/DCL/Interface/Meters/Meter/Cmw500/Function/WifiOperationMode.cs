namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// 综测仪的 WLAN 工作模式
    /// </summary>
    public enum WifiOperationMode
    {
        /// <summary>
        /// 综测仪为 AP, DUT 连入 (模板 013002001)
        /// </summary>
        AccessPoint = 0,

        /// <summary>
        /// 综测仪为 STA, 连入 DUT 的热点 (模板 014002001)
        /// </summary>
        Station = 1,
    }
}
