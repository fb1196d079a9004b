namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// WLAN 测试信道: 上行 (DUT 发射) 与下行 (DUT 接收) 的频率 (MHz) 和信道号
    /// </summary>
    public class WIFIChannelInfo
    {
        public double txFreq;
        public int txChNum;
        public double rxFreq;
        public int rxChNum;
    }
}
