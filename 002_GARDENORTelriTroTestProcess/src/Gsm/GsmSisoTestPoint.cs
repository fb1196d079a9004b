/*
 * Holds the settings of one GSM test point as public fields and properties, with no behaviour of
 * its own.
 */
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.Gsm
{
    public class GsmSisoTestPoint : GARDENOR.TelriTro.Base.Interface.ITestProcess.ITestPoint
    {
        public EnumModeType testType;

        /// <summary>
        /// Marked obsolete, so any use of FreqList raises a build warning carrying the message
        /// shown.
        /// </summary>
        [Obsolete("Active test do not us Freq attribute")]
        public List<double> FreqList { get; set; }
        public double Freq { get; set; }
        public Polar PolarTarget { get; set; }

        public int channel;
        public double ThetaTarget { get; set; }
        public double PhiTarget { get; set; }
        public string outputTX;
        public string inputRX;
        /// <summary>
        /// Starts at 1 rather than 0 for each new instance, unless an initializer overrides it.
        /// </summary>
        public int measureCount = 1;
    }
}
