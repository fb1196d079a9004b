/*
 * Plain data holder pairing a MiMo position quadrant with two angle values for one sampling
 * position.
 */
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// 一个采样位置对应的机械臂及其角度 (0.1 度)
    /// </summary>
    public class RobotPosition
    {
        public EnumMiMoPosition quadrant;
        public double realtheta;
        public double realphi;
    }
}
