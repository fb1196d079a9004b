/*
 * Carries one test point's settings as public fields and properties: mode type, channel, output
 * and input port names, frequency, target polarization and angles, and a measurement count.
 */
using System;
using System.Collections.Generic;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.TestProcess.Cdma2k
{
    public class Cdma2kSisoTestPoint : ITestPoint
    {
        public EnumModeType testType;

        #region Sweep Attributes
        public int channel;
        public string outputTX;
        public string inputRX;
        [Obsolete("Active test do not us Freq attribute")]
        public List<double> FreqList { get; set; }
        public double Freq { get; set; }
        #endregion

        #region RF Test Attributes
        public Polar PolarTarget { get; set; }
        public double ThetaTarget { get; set; }
        public double PhiTarget { get; set; }
        /// <summary>
        /// Starts at 1 rather than 0, so a point built without setting it still has a count of one.
        /// </summary>
        public int measureCount = 1;
        #endregion
    }
}
