namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// 结果文件 (.gtb) 的一条元数据
    /// </summary>
    public class Meta
    {
        public string name;

        public string value;
    }
}
