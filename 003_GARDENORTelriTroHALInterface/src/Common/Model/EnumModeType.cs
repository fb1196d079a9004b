namespace GARDENOR.TelriTro.HAL.Interface.Common.Model
{
    /// <summary>
    /// 测试模式 (按位: 第 2 位 TRP, 第 3 位 TIS; 各文件的不同写法是同一模式的别名)
    /// </summary>
    public enum EnumModeType
    {
        /// <summary>
        /// 无
        /// </summary>
        NONE = 0,
        Null = NONE,
        Ideal = NONE,
        EMPTY = NONE,
        nothing = NONE,

        /// <summary>
        /// 网络分析仪: 多个 theta 分段扫描, 外部触发
        /// </summary>
        Multi = 1,
        Softmode1 = Multi,

        /// <summary>
        /// 网络分析仪: 每次触发扫描一次
        /// </summary>
        Single = 2,
        Softmode2 = Single,

        /// <summary>
        /// 发射: 总辐射功率 (每点为 EIRP)
        /// </summary>
        TRP = 4,
        Trp = TRP,
        trp = TRP,
        EIRP = TRP,
        GET_EIRP = TRP,
        CMW_EIRP = TRP,
        PRF = TRP,

        /// <summary>
        /// 接收: 总全向灵敏度 (每点为 EIS)
        /// </summary>
        TIS = 8,
        Tis = TIS,
        tis = TIS,
        EIS = TIS,
        GET_EIS = TIS,
        CMW_EIS = TIS,
        PRR = TIS,

        /// <summary>
        /// MIMO 角度搜索
        /// </summary>
        AngleSearch = 16,
    }
}
