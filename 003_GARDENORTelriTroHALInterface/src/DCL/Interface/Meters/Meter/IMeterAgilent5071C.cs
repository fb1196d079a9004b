using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// 安捷伦 E5071C 矢量网络分析仪 (无源测试)
    /// </summary>
    public interface IMeterAgilent5071C : IMeter
    {
        ReturnInfo InitTemplate(MeterParameter template);

        ReturnInfo ReStart();

        /// <summary>
        /// 触发一次扫描并读取迹线 1 (频率 MHz - 值)
        /// </summary>
        ReturnInfo DataCaptureLog(out SortedList<double, double> trace1);
    }
}
