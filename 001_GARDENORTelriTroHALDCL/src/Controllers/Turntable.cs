/*
 * Turntable driver built on ControllerBase. Reset moves its single axis to 0° through Move, using
 * that helper's polling and timeout.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.HAL.DCL.Controllers
{
    /// <summary>
    /// 转台: 角度轴 "TURN:POS", 单位度. 方向见设置的 extension.direction
    /// </summary>
    public class Turntable : ControllerBase, ITurntable
    {
        public const string DeviceID = "2e56e540dbfe4472958e28fc79a94b37";
        public const string Axis = "TURN:POS";

        public string GetDeviceID()
        {
            return DeviceID;
        }

        /// <summary>
        /// 转到起始位置 0°
        /// </summary>
        public ReturnInfo Reset()
        {
            return Move((Axis, 0));
        }
    }
}
