using System.Collections.Generic;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// eMTC 频段: 频段号, 上行 (tx) 与下行 (rx) 信道, 下行频率 (MHz, 取路损用) 与上行信道 (路损增量的键)
    /// </summary>
    public class EMTCBand
    {
        public string bandNum;
        public List<EMTCBandValue> txValue = new List<EMTCBandValue>();
        public List<EMTCBandValue> rxValue = new List<EMTCBandValue>();
        public double rxFreqRange;
        public int txChanRange;
    }
}
