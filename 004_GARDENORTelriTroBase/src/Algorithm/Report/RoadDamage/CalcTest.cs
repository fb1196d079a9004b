/*
 * Converts every complex result in a loaded result file into an amplitude in dB, keyed the same
 * way as the result set.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.Algorithm.Report.RoadDamage
{
    /// <summary>
    /// 方向图计算
    /// </summary>
    public static class CalcTest
    {
        /// <summary>
        /// 结果各点的幅度 (dB, 10*log10(实部^2 + 虚部^2))
        /// </summary>
        public static ReturnInfo CalcTestValue(GtbDataModel data, out GridTestData gridTestData)
        {
            gridTestData = new GridTestData();
            // A null or empty result set returns code 300000 with an empty grid.
            if (data.ResultModel.ResultSet == null || data.ResultModel.ResultSet.Count == 0)
                return new ReturnInfo(false, 300000, "No result data");
            foreach (var item in data.ResultModel.ResultSet)
            {
                // 10·log10(re² + im²) equals 20·log10|z|; a zero result gives negative infinity,
                // and the phase is discarded.
                Utils.ChangeComplexToLogPhase(item.Value.real, item.Value.imaginary, out double amplitude, out double phase);
                gridTestData.resultSetAmplitude[item.Key] = amplitude;
            }
            return new ReturnInfo();
        }
    }
}
