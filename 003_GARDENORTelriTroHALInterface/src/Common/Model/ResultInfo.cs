namespace GARDENOR.TelriTro.HAL.Interface.Common.Model
{
    /// <summary>
    /// 有源测试结果的编码
    /// </summary>
    public static class ResultInfo
    {
        /// <summary>
        /// 结果文件类型的基值 (0xE001); 加上: 第 0 位 关联被动报告, 第 1 位 TIS, 第 2 位 NR 链路
        /// </summary>
        public const int Success = 57345;

        /// <summary>
        /// 结果关联 (t_result_links.type) 的类型; 嵌在此处, 以免与 CMW270Enum.TestMode 在同时引用两者的文件中重名
        /// </summary>
        public enum TestMode
        {
            /// <summary>
            /// 关联的被动测试报告 (与 FR1 SA 测试写的 9 相同)
            /// </summary>
            Active_relevance = 9,
        }
    }
}
