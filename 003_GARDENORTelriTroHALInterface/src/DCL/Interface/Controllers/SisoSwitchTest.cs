namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers
{
    /// <summary>
    /// SISO 开关的射频通路 (各文件的不同写法是同一通路的别名)
    /// </summary>
    public enum SisoSwitchTest
    {
        /// <summary>
        /// 发射测试通路: 暗室天线 -> 综测仪接收
        /// </summary>
        TRP = 0,
        TX = TRP,
        CTS_TRP = TRP,
        Teseter = TRP,
        TIS_SWITCH_4 = TRP,
        MT8821_BT_RX_TX = TRP,

        /// <summary>
        /// 接收测试通路: 综测仪发射 -> 暗室天线
        /// </summary>
        TIS = 1,
        RX = TIS,
        CTS_TIS = TIS,
        DUT = TIS,
        TIS_SWITCH_2 = TIS,
        MT8821_BT_TX_RX = TIS,

        /// <summary>
        /// LTE MIMO 测试: 开关接到 MIMO 开关
        /// </summary>
        SisoSwitchLteA = 2,
    }
}
