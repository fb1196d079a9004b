namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// eMTC 测试信道: 频率 (MHz), 信道号 (EARFCN) 和上下行 RB 分配
    /// </summary>
    public class EMTCBandValue
    {
        public double freq;
        public int chan;
        public int ulRBSize;
        public int ulRBStart;
        public int dlRBSize;
        public int dlRBStart;
    }
}
