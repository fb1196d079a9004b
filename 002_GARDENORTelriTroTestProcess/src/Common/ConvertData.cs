/*
 * Flattens a dictionary of measured complex samples, keyed by frequency, polarization, theta and
 * phi, into a list of result records with one record per key.
 */
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.Common
{
    public class ConvertData
    {
        /// <summary>
        /// The output list is created before the loop and the result is always success, so an empty
        /// dictionary gives an empty list; a null dictionary throws in the foreach.
        /// </summary>
        public static ReturnInfo ConverToTestResultData(Dictionary<Tuple<double, Polar, double, double>, IQResult> testData, out List<TestResultData> testResultDatas)
        {
            testResultDatas = new List<TestResultData>();

            foreach (KeyValuePair<Tuple<double, Polar, double, double>, IQResult> item in testData)
            {
                TestResultData testResultData = new TestResultData();
                testResultData.values = new List<double>();
                testResultData.freq = item.Key.Item1;
                testResultData.polar = item.Key.Item2;
                testResultData.thetaAngle = item.Key.Item3;
                testResultData.phiAngle = item.Key.Item4;

                // The values list always holds two entries: index 0 is the real part and index 1
                // is the imaginary part.
                testResultData.values.Add(item.Value.real);
                testResultData.values.Add(item.Value.imaginary);
                testResultDatas.Add(testResultData);
            }

            return new ReturnInfo(true);
        }
    }
}
