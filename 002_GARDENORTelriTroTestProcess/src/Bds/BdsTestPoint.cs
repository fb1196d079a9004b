namespace GARDENOR.TelriTro.TestProcess.Bds
{
    #region << 使用声明 >>

    using System;
    using System.Collections.Generic;
    using GARDENOR.TelriTro.Base.Interface.ITestProcess;
    using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

    #endregion

    /// <summary>
    /// Description: BdsTestPoint<br />
    /// Create Time: 2020-12-26 17:52:46
    /// </summary>
    public class BdsTestPoint : ITestPoint
    {
        /// <summary>
        /// 测试频点
        /// </summary>
        public List<double> FreqList { get; set; }
        /// <summary>
        /// 测试频点
        /// </summary>
        [Obsolete("无源测试请使用FreqList属性")]
        public double Freq { get; set; }

        /// <summary>
        /// 转台目标点——已经做过方向图常数矫正后的
        /// </summary>
        public Polar PolarTarget { get; set; }

        /// <summary>
        /// 目标θ值
        /// </summary>
        public double ThetaTarget { get; set; }

        /// <summary>
        /// 目标φ值
        /// </summary>
        public double PhiTarget { get; set; }
    }
}
