/*
 * Turns one active test point's linear I/Q reading into a dB value and, when a passive report is
 * linked, corrects it by that report's gain. CalcActiveResult converts the two measured components
 * to 20*log10|z| and, for a non-blank passivePath, calls PassiveGain. PassiveGain opens the
 * passive .gtb, queries rows at the scaled frequency, keeps the point's polarization and takes the
 * angle nearest the test point. TRP subtracts the gain and TIS adds it, while meterRawData and
 * testResult keep the uncorrected value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.Algorithm.KeyValue
{
    /// <summary>
    /// 有源测试点的计算参数
    /// </summary>
    public class ActiveCalcParam
    {
        /// <summary>
        /// 有源模板ID
        /// </summary>
        public string activeId;

        /// <summary>
        /// 关联的无源报告; 为空时不折算无源增益
        /// </summary>
        public string passivePath;

        /// <summary>
        /// 测量值 (values 为线性实部, 虚部)
        /// </summary>
        public TestResultData testValue;

        /// <summary>
        /// TRP 或 TIS
        /// </summary>
        public EnumModeType type;

        /// <summary>
        /// 无源报告中对应的频率 (MHz)
        /// </summary>
        public double passiveFreq;
    }

    /// <summary>
    /// 有源测试点的结果
    /// </summary>
    public static class ActiveResultCalc
    {
        /// <summary>
        /// 测量值转为 EIRP/EIS (dBm), 并按无源报告在该点的增益折算到天线端口 (TRP: 减去增益, TIS: 加上增益)
        /// </summary>
        public static ActiveResultModel CalcActiveResult(ActiveCalcParam param)
        {
            TestResultData point = param.testValue;
            // values needs at least two entries. The conversion is 10*log10(re²+im²), equal to
            // 20*log10|z|: for example (0.1, 0) gives -20 dB. The phase is not used.
            Utils.ChangeComplexToLogPhase(point.values[0], point.values[1], out double result, out double phase);
            // Any type other than TRP is handled as the receive direction.
            bool isTrp = param.type == EnumModeType.TRP;
            // A blank path gives gain 0, so powerRev equals result.
            double gain = string.IsNullOrWhiteSpace(param.passivePath) ? 0 : PassiveGain(param.passivePath, param.passiveFreq, point);
            // Example: a result of -20 dBm with a 3 dB gain gives a TRP powerRev of -23 and a TIS
            // powerRev of -17.
            return new ActiveResultModel
            {
                direction = isTrp ? "TX" : "RX",
                rbFreq = point.freq,
                polar = point.polar,
                thetaAngle = point.thetaAngle,
                phiAngle = point.phiAngle,
                meterRawData = result,
                testResult = result,
                powerRev = isTrp ? result - gain : result + gain,
            };
        }

        /// <summary>
        /// 无源报告在该频率与极化下, 离测试点最近的角度的增益 (dB)
        /// </summary>
        private static double PassiveGain(string passivePath, double passiveFreq, TestResultData point)
        {
            using (GtbService service = new GtbService(passivePath))
            {
                // The results table stores frequency as MHz times the file's frequency scale, so
                // the lookup must scale and round the same way: 1950.5 MHz with scale 1000 becomes
                // 1950500.
                Dictionary<string, int> where = new Dictionary<string, int> { { "freq", (int)Math.Round(passiveFreq * service.SelectScale().freq) } };
                // Nearness is the squared difference of theta and phi in degrees, not a spherical
                // distance. On a tie, OrderBy keeps the first row in dictionary order.
                IQResult nearest = service.ResultsSelect(where).Where(r => r.Key.Item2 == point.polar)
                    .OrderBy(r => Math.Pow(r.Key.Item3 - point.thetaAngle, 2) + Math.Pow(r.Key.Item4 - point.phiAngle, 2))
                    .Select(r => r.Value).FirstOrDefault();
                // If no row matches, an exception is thrown instead of falling back to a gain of
                // 0.
                if (nearest == null)
                    throw new InvalidOperationException(string.Format("No passive result at {0} MHz, {1} in {2}", passiveFreq, point.polar, passivePath));
                // The stored linear complex value is converted to dB in the same way as the
                // measurement.
                Utils.ChangeComplexToLogPhase(nearest.real, nearest.imaginary, out double gain, out double phase);
                return gain;
            }
        }
    }
}
