namespace GARDENOR.TelriTro.HAL.Interface.Common.Utilitys
{
    /// <summary>
    /// WLAN 吞吐量所用的 iperf 服务版本
    /// </summary>
    public enum WifiThroughIperfServerInfo
    {
        Iperf2,
        Iperf3
    }
}
