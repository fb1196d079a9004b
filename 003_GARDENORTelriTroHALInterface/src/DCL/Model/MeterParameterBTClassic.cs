using System.Collections.Generic;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// CMW270 经典蓝牙 (BR/EDR) 仪表参数
    /// </summary>
    public class MeterParameterBTClassic
    {
        public PublicPart publicPart = new PublicPart();

        /// <summary>
        /// 测试信道
        /// </summary>
        public class BandPart
        {
            public List<BTChannelInfo> bandDetails = new List<BTChannelInfo>();
        }

        /// <summary>
        /// 模板参数 (LE 模板在此之上再加 LE 参数)
        /// </summary>
        public class PublicPart
        {
            public BandPart band = new BandPart();

            /// <summary>
            /// 测试类型, CMW270Enum.TestMode 的名称 (TRP, TIS ...)
            /// </summary>
            public string testType;

            /// <summary>
            /// 工作模式: "Test Mode", "Connection" ...
            /// </summary>
            public string operatingMode;

            /// <summary>
            /// 测试模式: "Loopback", "TxTest"
            /// </summary>
            public string btestMode;

            /// <summary>
            /// 突发类型: "BR", "EDR", "LE"
            /// </summary>
            public string burstType;

            /// <summary>
            /// 包类型: "DH1" ... "3-DH5"
            /// </summary>
            public string packetType;

            /// <summary>
            /// 期望功率控制: "AUTO", "ULPC", 其他为手动
            /// </summary>
            public string expectedPowerControl;

            /// <summary>
            /// 信令单元 (CMW270Enum.SU 的名称)
            /// </summary>
            public string signalingUnit;

            public double? cellPower;
            public double? cellPowerforConnecting;
            public double? externalAttCTSIn;
            public double? externalAttCTSOut;
            public double? initalSearchPower;
            public double? thresholdPower;
            public double? worstEISThreshold;
            public double? maximumBERRiskThreshold;
            public double? middleBERRiskThreshold;
            public double? minimumBERRiskThreshold;
            public double? maximumSearchStepSize;
            public double? middleSearchStepSize;
            public double? minimumSearchPrecision;
            public int minimumframesforSearch;
            public int middleframesforSearch;
            public int maximumframesforSearch;
            public bool eisTailAllowed;
        }
    }
}
