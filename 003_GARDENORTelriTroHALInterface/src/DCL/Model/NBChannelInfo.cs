namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// NB-IoT 测试信道: 频率 (MHz) 和信道号 (EARFCN)
    /// </summary>
    public class NBChannelInfo
    {
        public double freq;
        public int chan;
    }
}
