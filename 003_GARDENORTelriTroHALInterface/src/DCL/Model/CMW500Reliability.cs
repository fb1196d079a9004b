namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// CMW500 测量结果的可靠性指示 (仪表返回的第一个值)
    /// </summary>
    public enum CMW500Reliability
    {
        /// <summary>
        /// 未得到可靠性指示
        /// </summary>
        ERROR = -1,
        OK = 0,

        /// <summary>
        /// 过载: UE 功率高于期望功率
        /// </summary>
        BAD_UE_POWER_HIGH = 3,

        /// <summary>
        /// 欠载: UE 功率低于期望功率
        /// </summary>
        BAD_UE_POWER_LOW = 4,

        /// <summary>
        /// 同步错误: 没有可解调的上行信号
        /// </summary>
        BAD_SPECTRUM_RESPONSE = 7,
    }
}
