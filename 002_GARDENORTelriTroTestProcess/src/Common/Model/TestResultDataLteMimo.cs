using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.TestProcess.Common.Model
{
    /// <summary>
    /// LTE MIMO 一个测试点的原始数据: values 为吞吐量 (%)
    /// </summary>
    public class TestResultDataLteMimo : TestResultData
    {
        /// <summary>
        /// 小区功率 (dBm)
        /// </summary>
        public double power;
    }
}
