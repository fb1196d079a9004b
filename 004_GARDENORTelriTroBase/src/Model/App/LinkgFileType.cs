namespace GARDENOR.TelriTro.Base.Model.App
{
    /// <summary>
    /// 报告关联文件的类型 (t_result_links.type)
    /// </summary>
    public enum LinkgFileType
    {
        /// <summary>
        /// 结果文件 (.gtb), 如 MIMO 测试所用的无源报告
        /// </summary>
        GtbSourceFileType = 1,
    }
}
