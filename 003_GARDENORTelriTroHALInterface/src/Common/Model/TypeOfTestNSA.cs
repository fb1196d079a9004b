namespace GARDENOR.TelriTro.HAL.Interface.Common.Model
{
    /// <summary>
    /// NSA (EN-DC) 测试所测的链路: LTE 锚点或 NR; 取自模板的 testRadio, 名称写入结果文件名
    /// </summary>
    public enum TypeOfTestNSA
    {
        LTE,
        NR,
    }
}
