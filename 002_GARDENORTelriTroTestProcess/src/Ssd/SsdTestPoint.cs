using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.Ssd
{
    /// <summary>
    /// One test point for the SSD process. Passive tests take frequencies in Hz from FreqList, not
    /// the obsolete Freq. The target is given both as a Polar reference and as pattern angles.
    /// </summary>
    public class SsdTestPoint : ITestPoint
    {
        /// <summary>
        /// 测试模式 收发或仅发
        /// </summary>
        public EnumModeType testType;

        /// <summary>
        /// 射频频率（单位：Hz）列表
        /// </summary>
        public List<double> FreqList { get; set; }

        /// <summary>
        /// 射频频率（单位：Hz）
        /// </summary>
        [System.Obsolete("无源测试请使用FreqList属性")]
        public double Freq { get; set; }

        /// <summary>
        /// 目标位置参考系
        /// </summary>
        public Polar PolarTarget { get; set; }

        /// <summary>
        /// 目标位置方向图角度
        /// </summary>
        public double ThetaTarget { get; set; }

        /// <summary>
        /// 目标位置方向图角度
        /// </summary>
        public double PhiTarget { get; set; }

    }
}
