using System;
using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.TestProcess.Egprs
{
    /// <summary>
    /// Provide Siganl parameter input set for single probe cable SISO, RX power measurement
    /// </summary>
    public class EgprsSisoTestPoint : Base.Interface.ITestProcess.ITestPoint
    {
        #region Test Point attributes
        /// <summary>
        /// Left at the enum's zero value until assigned.
        /// </summary>
        public HAL.Interface.Common.Model.EnumModeType testType;
        /// <summary>
        /// Initial as 0
        /// </summary>
        public int channel;
        /// <summary>
        /// Frequency of freq list
        /// </summary>
        [Obsolete("Active test do not us Freq attribute")]
        public List<double> FreqList { get; set; }
        /// <summary>
        /// Holds a single frequency, while FreqList is marked obsolete.
        /// </summary>
        public double Freq { get; set; } 
        public Polar PolarTarget { get; set; }
        public double ThetaTarget { get; set; }
        public double PhiTarget { get; set; }
        /// <summary>
        /// Starts at 1 unless the creator of the test point sets another count.
        /// </summary>
        public int measureCount = 1;
        #endregion
        #region Test Point Measurement linking attributes
        /// <summary>
        /// Both link names stay null until assigned.
        /// </summary>
        public string outputTX;
        public string inputRX;
        #endregion
    }
}
