namespace GARDENOR.TelriTro.HAL.Interface.Common.Utilitys
{
    /// <summary>
    /// 仪器上的 iperf 服务 (SCPI 名称): IP3 为 iperf3, IPERf 为 iperf2
    /// </summary>
    public enum IperfType
    {
        IP3,
        IPERf
    }
}
