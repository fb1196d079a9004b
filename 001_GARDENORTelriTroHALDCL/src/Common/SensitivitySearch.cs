/*
 * Searches for the lowest cell power whose error rate stays at or below threshold, calling a
 * caller-supplied measurement delegate at each level. It first steps down from initSearchPower by
 * searchStep until a level fails. It then goes back to the last passing level and halves the step
 * until the step would fall below searchPrecision. Each point is measured with minFrames, and only
 * a borderline result is measured again with maxFrames before the pass or fail decision. The
 * public fields are read when Search runs; the search itself keeps its state in locals.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.DCL.Common
{
    /// <summary>
    /// 灵敏度 (TIS) 搜索: 从起始电平按步长降低小区功率, 直到误码率 (BER) 或误帧率 (FER) 超过门限,
    /// 再从最后通过的电平以减半的步长细化, 直到步长小于精度; 结果为误码率不超过门限的最低小区功率
    /// </summary>
    public class SensitivitySearch
    {
        /// <summary>
        /// 在一个小区功率 (dBm) 下以给定帧数测量误码率 (%)
        /// </summary>
        public delegate ReturnInfo MeasureErrorRate(double cellPower, int frames, out double rate);

        /// <summary>
        /// 一次搜索最多的测量次数
        /// </summary>
        public const int MaxMeasurements = 200;

        public double initSearchPower = -90;
        public double searchStep = 1;
        public double searchPrecision = 0.5;

        /// <summary>
        /// 误码率门限 (%)
        /// </summary>
        public double threshold = 2.44;

        /// <summary>
        /// 风险门限 (%): 误码率在风险门限与门限之间时以最多帧数重测
        /// </summary>
        public double riskThreshold = 2;

        public int minFrames = 100;
        public int maxFrames = 1000;

        public ReturnInfo Search(MeasureErrorRate measure, out double sensitivity)
        {
            sensitivity = double.NaN;
            double level = initSearchPower;
            double step = searchStep;
            double passed = double.NaN;
            for (int n = 0; n < MaxMeasurements; n++)
            {
                // With the defaults, only 2 < rate <= 2.44 triggers the second, 1000-frame
                // measurement. That second result replaces the first, and a failed first call
                // skips it.
                ReturnInfo ret = measure(level, minFrames, out double rate);
                if (ret.isOK && rate <= threshold && rate > riskThreshold)
                    ret = measure(level, maxFrames, out rate);
                if (!ret.isOK)
                    return ret;

                // A passing level becomes the best result so far, and the search steps lower by
                // the current step.
                if (rate <= threshold)
                {
                    passed = level;
                    level -= step;
                }
                else if (double.IsNaN(passed))
                {
                    // 起始电平已超过门限: 向上找第一个通过的电平
                    level += step;
                }
                else if (step / 2 < searchPrecision)
                {
                    // A failure after a pass ends the search once half the step would drop below
                    // searchPrecision. With the defaults: -90 passes, -91 fails, so the step
                    // becomes 0.5 and -90.5 is tried. If -90.5 passes, -91 fails again, and 0.25 <
                    // 0.5 gives -90.5.
                    sensitivity = passed;
                    return new ReturnInfo(true);
                }
                else
                {
                    step /= 2;
                    // Refinement always restarts just below the last passing level, not below the
                    // failed one.
                    level = passed - step;
                }
            }
            // The limit counts loop rounds, and a round can call measure twice. This point is
            // reached, for example, when every level moving upward keeps failing.
            return new ReturnInfo(false, 0, "Sensitivity search did not converge.");
        }
    }
}
