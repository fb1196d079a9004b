/*
 * Controls MIMO arms and slides that are addressed by EnumMiMoPosition. Single-device calls
 * (connect to an IPAddress, init, connection state, dispose) take a position/device tuple. Group
 * calls take either a list of positions or a dictionary that maps each position to its own power
 * flag, arm angle or polarization, so one call can give different positions different values.
 * Every call reports through ReturnInfo.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface
{
    /// <summary>
    /// MIMO 机械臂与滑轨 (按位置)
    /// </summary>
    public interface IMiMoArm
    {
        ReturnInfo Connect(Tuple<EnumMiMoPosition, EnumMiMoDevice> device, IPAddress addr);

        ReturnInfo Dispose(Tuple<EnumMiMoPosition, EnumMiMoDevice> device);

        ReturnInfo Init(Tuple<EnumMiMoPosition, EnumMiMoDevice> device);

        ReturnInfo ConnectState(Tuple<EnumMiMoPosition, EnumMiMoDevice> device, out bool state);

        ReturnInfo MiMoPower(Dictionary<EnumMiMoPosition, bool> powers);

        ReturnInfo EmergencyStop(List<EnumMiMoPosition> positions);

        ReturnInfo HomeArm(List<EnumMiMoPosition> positions);

        ReturnInfo HomeSlide(List<EnumMiMoPosition> positions);

        /// <summary>
        /// Besides its ReturnInfo, it hands back a list of positions through correctArm.
        /// </summary>
        ReturnInfo IsHomeSlideArm(List<EnumMiMoPosition> positions, out List<EnumMiMoPosition> correctArm);

        ReturnInfo PrepareArm(List<EnumMiMoPosition> positions);

        ReturnInfo MoveArm(Dictionary<EnumMiMoPosition, MiMoAngle> armAngles);

        ReturnInfo MoveSlide(List<EnumMiMoPosition> positions);

        /// <summary>
        /// Polar aliases share values, so passing V, THETA or Co_polar selects the same
        /// polarization as Theta.
        /// </summary>
        ReturnInfo SwitchPolar(Dictionary<EnumMiMoPosition, Polar> polars);
    }
}
