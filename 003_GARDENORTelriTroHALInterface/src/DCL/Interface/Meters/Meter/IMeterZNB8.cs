using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// R&amp;S 矢量网络分析仪的分段扫描 (无源测试)
    /// </summary>
    public interface IMeterRSPassive : IMeter
    {
        ReturnInfo InitTemplate(MeterParameter template);

        /// <summary>
        /// 复位到待测的第一段
        /// </summary>
        ReturnInfo ResetCursor();

        /// <summary>
        /// 读取复数数据 (实部, 虚部)
        /// </summary>
        ReturnInfo DataCapture<T>(out List<T> listReal, out List<T> listImag);
    }

    /// <summary>
    /// R&amp;S ZNB8
    /// </summary>
    public interface IMeterZNB8 : IMeterRSPassive
    {
    }

    /// <summary>
    /// R&amp;S ZND8
    /// </summary>
    public interface IMeterZND8 : IMeterRSPassive
    {
    }

    /// <summary>
    /// R&amp;S ZVB8
    /// </summary>
    public interface IMeterZVB8 : IMeterRSPassive
    {
    }
}
