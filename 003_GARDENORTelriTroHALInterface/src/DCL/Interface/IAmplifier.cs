/*
 * Two-port amplifier contract: a read-write connection flag and one call that takes a command
 * string for each port.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface
{
    /// <summary>
    /// 功率放大器 (两个端口)
    /// </summary>
    public interface IAmplifier
    {
        bool ConnectState { get; set; }

        ReturnInfo ConnectTwoPorts(string port1CMD, string port2CMD);
    }
}
