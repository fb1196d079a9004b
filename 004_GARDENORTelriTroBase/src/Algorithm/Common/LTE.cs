using System;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// E-UTRA (3GPP TS 36.101) 频段与双工方式
    /// </summary>
    public static class LTE
    {
        /// <summary>
        /// 双工方式 (名称即仪器的 SCPI 参数); UDEF 为用户自定义频段
        /// </summary>
        public enum Mode
        {
            FDD,
            TDD,
            UDEF
        }

        /// <summary>
        /// 频段, 值即频段号; Band0 为用户自定义频段
        /// </summary>
        public enum Band
        {
            Band0, Band1, Band2, Band3, Band4, Band5, Band6, Band7, Band8, Band9, Band10,
            Band11, Band12, Band13, Band14, Band15, Band16, Band17, Band18, Band19, Band20,
            Band21, Band22, Band23, Band24, Band25, Band26, Band27, Band28, Band29, Band30,
            Band31, Band32, Band33, Band34, Band35, Band36, Band37, Band38, Band39, Band40,
            Band41, Band42, Band43, Band44, Band45, Band46, Band47, Band48, Band49, Band50,
            Band51, Band52, Band53,
            Band65 = 65, Band66, Band67, Band68, Band69, Band70, Band71, Band72, Band73, Band74,
            Band75, Band76,
            Band85 = 85, Band87 = 87, Band88
        }

        /// <summary>
        /// 频段的双工方式: 33 至 53 为 TDD, Band0 为 UDEF, 其余为 FDD (含仅下行的频段)
        /// </summary>
        public static Mode GetMode(Band band)
        {
            if (band == Band.Band0) return Mode.UDEF;
            return (band >= Band.Band33 && band <= Band.Band53) ? Mode.TDD : Mode.FDD;
        }

        /// <summary>
        /// 用户自定义频段
        /// </summary>
        public static class UDEF
        {
            /// <summary>
            /// 下行频率对应的下行信道号: dlChMin + (freq - dlFreqMin) / 0.1 MHz
            /// </summary>
            /// <param name="freq">下行频率 (MHz)</param>
            /// <param name="dlFreqMin">频段的最低下行频率 (MHz)</param>
            /// <param name="dlChMin">最低下行频率的信道号</param>
            public static int CalculateDLEARFCN(double freq, double dlFreqMin, int dlChMin)
            {
                return dlChMin + (int)Math.Round((freq - dlFreqMin) * 10, MidpointRounding.AwayFromZero);
            }
        }
    }
}
