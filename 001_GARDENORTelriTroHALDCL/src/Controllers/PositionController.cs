using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.HAL.DCL.Controllers
{
    /// <summary>
    /// 定位控制器: 方位轴 phi ("POS:PHI") 与俯仰轴 theta ("POS:THET"), 单位度
    /// </summary>
    public class PositionController : ControllerBase, IPositionController
    {
        public const string DeviceID = "cbaa7e9a319f486a8e2619d0cb6bbae2";
        public const string AxisPhi = "POS:PHI";
        public const string AxisTheta = "POS:THET";

        /// <summary>
        /// theta 回到起始位置: angle, 小于 0 时为 0°
        /// </summary>
        public ReturnInfo Restart(double angle = -1)
        {
            return Move((AxisTheta, angle < 0 ? 0 : angle));
        }

        public ReturnInfo PositioningMovement(double phi, double theta)
        {
            return Move((AxisPhi, phi), (AxisTheta, theta));
        }

        /// <summary>
        /// phi 与 theta 都回到 0°
        /// </summary>
        public ReturnInfo ResetOrientation()
        {
            return PositioningMovement(0, 0);
        }
    }
}
