/*
 * Declares scanner motion by angle, robot-arm calibration and angle readback, and an empty
 * power-control interface that the scanner's Init can receive. Speed has no setter, so callers
 * supply it through Init. powerController defaults to null and may be omitted.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface
{
    /// <summary>
    /// 扫描架: 按角度运动
    /// </summary>
    public interface IScanner
    {
        double Speed { get; }

        ReturnInfo Init(double speed, IPowerArm powerController = null);

        ReturnInfo Move(double thetaAngle, double section);

        ReturnInfo Home();

        ReturnInfo Pause();

        ReturnInfo Continue();

        ReturnInfo EmergencyStop();
    }

    /// <summary>
    /// 机械臂
    /// </summary>
    public interface IRobotArm
    {
        ReturnInfo Calibrate();

        ReturnInfo GetAxisAngle(out string[] datas);

        ReturnInfo GetCalibrateDeviation(out string[] deviations);
    }

    /// <summary>
    /// 机械臂的电源控制
    /// </summary>
    public interface IPowerArm
    {
    }
}
