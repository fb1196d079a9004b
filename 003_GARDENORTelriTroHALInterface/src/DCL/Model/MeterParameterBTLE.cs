namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// CMW270 低功耗蓝牙 (LE) 仪表参数
    /// </summary>
    public class MeterParameterBTLE
    {
        public PublicPart publicPart = new PublicPart();

        /// <summary>
        /// 模板参数: 经典蓝牙的参数再加 LE 参数
        /// </summary>
        public class PublicPart : MeterParameterBTClassic.PublicPart
        {
            /// <summary>
            /// LE 物理层: "1M", "2M", 其他为 LR
            /// </summary>
            public string lEPHY;

            /// <summary>
            /// LR 编码: "S2", "S8"
            /// </summary>
            public string lELongRangeCodeScheme;

            /// <summary>
            /// 独立模式的码型: "1010101010", "11110000"
            /// </summary>
            public string lESAPatternType;

            /// <summary>
            /// 接收测量方式: "PER", "SENS"
            /// </summary>
            public string leRXMode;

            public string trpPacketType;

            /// <summary>
            /// DTM 串口波特率与停止位 (数字字符串, 如 "115200", "1")
            /// </summary>
            public string baudRate;
            public string stopBits;

            /// <summary>
            /// DTM 串口的其余设置, 原样发给仪器
            /// </summary>
            public string hWInterface;
            public string eUTCommProtocol;
            public string parity;
            public string protocol;
            public string autoresetEUT;
        }
    }
}
