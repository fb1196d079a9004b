/*
 * Holds one passive test reference point as an ITestPoint: a list of test frequencies with the
 * target polarization, elevation and azimuth angles, all as plain settable properties with no
 * validation.
 */
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.Passive
{
    /// <summary>
    /// 无源测试基准测试点
    /// </summary>
    public class PassiveTestPoint : ITestPoint
    {
        /// <summary>
        /// 无源测试频率
        /// </summary>
        public List<double> FreqList { get; set; }

        /// <summary>
        /// The single Freq value has no link to FreqList, so setting one leaves the other
        /// unchanged; any use of Freq raises an obsolete warning.
        /// </summary>
        [Obsolete("无源测试请使用FreqList属性")]
        public double Freq { get; set; }

        /// <summary>
        /// 极化
        /// </summary>
        public Polar PolarTarget { get; set; }
        /// <summary>
        /// 俯仰角
        /// </summary>
        public double ThetaTarget { get; set; }
        /// <summary>
        /// 方位角
        /// </summary>
        public double PhiTarget { get; set; }
    }
}
