/*
 * Holds one MIMO test point for the ITestPoint contract. Only Freq and PhiTarget are meant for
 * MIMO use. The list, polarization and theta members carry Obsolete markers, so any code using
 * them gets compiler warnings.
 */
using System;
using System.Collections.Generic;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    public class LteMimoTestPoint : ITestPoint
    {
        [Obsolete("MIMO测试不使用该属性")]
        public List<double> FreqList { get; set; }

        public double Freq { get; set; }
        [Obsolete("MIMO测试不使用该属性")]
        public Polar PolarTarget { get; set; }
        [Obsolete("MIMO测试不使用该属性")]
        public double ThetaTarget { get; set; }
        public double PhiTarget { get; set; }
    }
}
