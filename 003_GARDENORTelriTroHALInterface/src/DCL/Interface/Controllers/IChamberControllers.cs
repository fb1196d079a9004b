using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers
{
    /// <summary>
    /// 定位控制器: 转台 (phi) 与天线俯仰 (theta)
    /// </summary>
    public interface IPositionController
    {
        /// <summary>
        /// 回到起始位置
        /// </summary>
        ReturnInfo Restart(double angle = -1);

        /// <summary>
        /// 移动到 (phi, theta)
        /// </summary>
        ReturnInfo PositioningMovement(double phi, double theta);

        /// <summary>
        /// 重置方向
        /// </summary>
        ReturnInfo ResetOrientation();
    }

    /// <summary>
    /// 转台
    /// </summary>
    public interface ITurntable : INumber
    {
        ReturnInfo Reset();
    }

    /// <summary>
    /// SISO 射频开关
    /// </summary>
    public interface ISisoSwitch
    {
        ReturnInfo SetSwitchLink(SisoSwitchTest link, double index = 0);
    }

    /// <summary>
    /// 链路控制: 测量天线的极化
    /// </summary>
    public interface ILinkControl
    {
        ReturnInfo SetPolar(Polar polar);
    }

    /// <summary>
    /// MIMO 开关: 各探头的极化与通路
    /// </summary>
    public interface IMiMoSwitch
    {
        ReturnInfo Init(MiMoSwitchMode mode);

        ReturnInfo MimoPolarControl(Dictionary<EnumMiMoPosition, MiMoAngle> angles, double freq);
    }
}
