/*
 * Carries the settings of one test point as public fields and properties, with no logic or checks
 * of its own.
 */
using System;
using System.Collections.Generic;
using Base = GARDENOR.TelriTro.Base;
using Interface = GARDENOR.TelriTro.Base.Interface;
using ITestProcess = GARDENOR.TelriTro.Base.Interface.ITestProcess;

namespace GARDENOR.TelriTro.TestProcess.Gprs
{
    public class GprsSisoTestPoint : ITestProcess.ITestPoint
    {
        public GARDENOR.TelriTro.HAL.Interface.Common.Model.EnumModeType testType;
        public int channel;
        /// <summary>
        /// Marked obsolete, so any use of FreqList is flagged with the attribute's message.
        /// </summary>
        [Obsolete("Active test do not us Freq attribute")]
        public System.Collections.Generic.List<double> FreqList { get; set; }

        public double Freq { get; set; }

        public GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers.Polar PolarTarget { get; set; }

        public double ThetaTarget { get; set; }

        public double PhiTarget { get; set; }

        public string outputTX;
        public string inputRX;
        /// <summary>
        /// Starts at 1 when not set, unlike the other numeric members, which start at zero.
        /// </summary>
        public int measureCount = 1;

    }
}
