using GARDENOR.TelriTro.Algorithm.Model;

namespace GARDENOR.TelriTro.Algorithm.KeyValue.ResultModel
{
    /// <summary>
    /// 有源测试一个频率的关键值
    /// </summary>
    public class ActiveKeyValueResultModel : IResultModel
    {
        /// <summary>
        /// 频率 (MHz)
        /// </summary>
        public double freq;

        /// <summary>
        /// "TRP" 或 "TIS"
        /// </summary>
        public string target;

        /// <summary>
        /// TRP 或 TIS (dBm)
        /// </summary>
        public double totalValue;

        /// <summary>
        /// 最大 EIRP 或最小 EIS (dBm)
        /// </summary>
        public double peakValue;
    }
}
