namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// LTE MIMO 一个测试点的吞吐量结果
    /// </summary>
    public class ResultMimo
    {
        /// <summary>
        /// 频率 (MHz)
        /// </summary>
        public double freq;

        public double phi;

        /// <summary>
        /// 小区功率 (dBm)
        /// </summary>
        public double power;

        /// <summary>
        /// 吞吐量 (%)
        /// </summary>
        public double throughput;
    }
}
