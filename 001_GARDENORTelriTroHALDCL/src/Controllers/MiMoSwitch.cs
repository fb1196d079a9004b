/*
 * Drives a MIMO switch through ControllerBase.Set, so every command waits for *OPC?.
 * MimoPolarControl sets the frequency first, then each probe's polarisation via
 * LinkControl.PolarName, and stops at the first failure.
 */
using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Controllers
{
    /// <summary>
    /// MIMO 开关: 模式 "MIMO:MODE 2|4", 频率 (MHz) "MIMO:FREQ f", 各探头 (Ch1..Ch4 为 1..4) 的极化 "MIMO:CHn:POL V|H|X"
    /// </summary>
    public class MiMoSwitch : ControllerBase, IMiMoSwitch
    {
        public const string DeviceID = "1bd2f1d4b2b64aa0a58ea3cb3ac00baf";

        public ReturnInfo Init(MiMoSwitchMode mode)
        {
            return Set("MIMO:MODE {0}", (int)mode);
        }

        public ReturnInfo MimoPolarControl(Dictionary<EnumMiMoPosition, MiMoAngle> angles, double freq)
        {
            ReturnInfo ri = Set("MIMO:FREQ {0}", freq);
            foreach (var item in angles)
            {
                // The check sits at the top of the loop, so a failed frequency write or channel
                // write stops the remaining entries. An empty dictionary returns the frequency
                // result.
                if (!ri.isOK) return ri;
                string polar = LinkControl.PolarName(item.Value.polar);
                if (polar == null)
                    return new ReturnInfo(false, 400004, "Polar not supported: " + (int)item.Value.polar);
                // The channel number is the position enum value plus one, so value 0 addresses
                // CH1.
                ri = Set("MIMO:CH{0}:POL {1}", (int)item.Key + 1, polar);
            }
            return ri;
        }
    }
}
