namespace GARDENOR.TelriTro.HAL.Interface.Common.Utilitys
{
    /// <summary>
    /// iperf 传输协议
    /// </summary>
    public enum IperfProtocol
    {
        TCP,
        UDP
    }
}
