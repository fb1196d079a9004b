namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500
{
    /// <summary>
    /// 蓝牙测试方式
    /// </summary>
    public enum BTTestType
    {
        /// <summary>
        /// 经典蓝牙链路, DUT 进入测试模式 (Loopback / TX test)
        /// </summary>
        ENCRYPTED_BT = 0,
    }

    /// <summary>
    /// 蓝牙突发类型
    /// </summary>
    public enum BTBurstType
    {
        BR = 0,
        EDR,
        LE,
    }

    /// <summary>
    /// 经典蓝牙测试模式
    /// </summary>
    public enum CMW500BTTestMode
    {
        Loopback = 0,
        TxTest,
    }
}
