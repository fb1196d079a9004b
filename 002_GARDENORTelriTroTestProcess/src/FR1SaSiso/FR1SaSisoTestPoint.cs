/*
 * Describes one test point: the target frequency, polarization and theta/phi angles, plus a
 * frequency list, measurement count, test mode and NR downlink channel.
 */
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.FR1SaSiso
{
    public class FR1SaSisoTestPoint : ITestPoint
    {
        public List<double> FreqList { get; set; }
        public double Freq { get; set; }
        public Polar PolarTarget { get;  set; }
        public double ThetaTarget { get; set; }
        public double PhiTarget { get; set; }
        /// <summary>
        /// The measurement count defaults to one measurement per point.
        /// </summary>
        public int measureCount = 1;
        public EnumModeType testType;
        public int dlChannelNR;
    }
}
