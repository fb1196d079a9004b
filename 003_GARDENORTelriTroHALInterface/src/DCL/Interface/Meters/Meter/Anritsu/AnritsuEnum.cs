namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu
{
    /// <summary>
    /// 上行 TPC 模式 (Anritsu TPCPAT), 取自模板的 uplinkMode
    /// </summary>
    public enum Anritsu8820LTETPC
    {
        AUTO,
        ALL0,
        ALL1,
        ALL3,
        ALLM1,
        ALT,
    }

    /// <summary>
    /// 5G NR 组网方式
    /// </summary>
    public enum FR5GMode
    {
        SA,
        NSA,
    }

    /// <summary>
    /// 仪表的下行射频输出端口, 取自模板的 rfOut5GTx
    /// </summary>
    public enum AnritsuRFOut
    {
        MAIN,
        AUX,
    }
}
