namespace GARDENOR.TelriTro.HAL.Interface.Common.Model
{
    /// <summary>
    /// 测试结果 (t_test_results.state) 的状态
    /// </summary>
    public enum TestResultState
    {
        /// <summary>
        /// 测试中
        /// </summary>
        Running = 1,

        /// <summary>
        /// 已完成
        /// </summary>
        Successful = 2,
    }
}
