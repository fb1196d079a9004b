/*
 * Names the four directions an iperf throughput run can be set to.
 */
namespace GARDENOR.TelriTro.HAL.Interface.Common.Utilitys
{
    /// <summary>
    /// iperf 吞吐量的方向
    /// </summary>
    public enum IperfDirection
    {
        Uplink,
        Downlink,
        UpNextDownlink,
        UpAndDownlink
    }
}
