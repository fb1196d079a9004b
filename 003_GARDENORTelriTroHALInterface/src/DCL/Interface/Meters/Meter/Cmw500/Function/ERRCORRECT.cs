namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// 测量出错时的纠正方式
    /// </summary>
    public enum ERRCORRECT
    {
        /// <summary>
        /// 不纠正, 按仪表结果返回
        /// </summary>
        N = 0,
    }
}
