using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// MIMO 探头位置 (四个机械臂; Ch1..Ch4 与 BSR/BSV/BBT/BBH 是同一臂的两种写法)
    /// </summary>
    public enum EnumMiMoPosition
    {
        Ch1 = 0,
        BSR = Ch1,
        Ch2 = 1,
        BSV = Ch2,
        Ch3 = 2,
        BBT = Ch3,
        Ch4 = 3,
        BBH = Ch4,
        Single = 4,
        L = 5,
        R = 6,
        Table = 7,
    }

    /// <summary>
    /// 一个 MIMO 位置上的设备
    /// </summary>
    public enum EnumMiMoDevice
    {
        MiMoArm,
        MiMoSlide,
        MiMoRotate,
    }

    /// <summary>
    /// 机械臂的目标角度 (度) 和极化
    /// </summary>
    public class MiMoAngle
    {
        public double phi;
        public double theta;
        public Polar polar;
    }
}
