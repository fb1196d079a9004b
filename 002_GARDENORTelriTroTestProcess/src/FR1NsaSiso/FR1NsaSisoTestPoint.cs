/*
 * Plain data for one test point: test mode, LTE and NR downlink channels, frequency, target
 * polarization and angles, and a measurement count that defaults to one.
 */
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.FR1NsaSiso
{
    public class FR1NsaSisoTestPoint : Base.Interface.ITestProcess.ITestPoint
    {
        public EnumModeType testType;
        public int dlChannelLTE;
        public int dlChannelNR;

        /// <summary>
        /// Marked obsolete so callers set the single Freq value instead of this list.
        /// </summary>
        [System.Obsolete("有源测试请使用Freq属性")]
        public List<double> FreqList { get; set; }
        public double Freq { get; set; }
        public Polar PolarTarget { get; set; }
        public double ThetaTarget { get; set; }
        public double PhiTarget { get; set; }
        public int measureCount = 1;
    }
}
