/*
 * RF switch contract: a read-write connection flag, and separate command-string calls for the DPDT
 * and the SP4T switch.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface
{
    /// <summary>
    /// 射频开关 (DPDT 与 SP4T)
    /// </summary>
    public interface IRFSwitch
    {
        bool ConnectState { get; set; }

        ReturnInfo SwitchDPDTPort(string cmd);

        ReturnInfo SwitchSP4TPort(string cmd);
    }
}
