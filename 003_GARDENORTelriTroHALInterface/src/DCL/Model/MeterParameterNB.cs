using System.Collections.Generic;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// CMW270 NB-IoT 仪表参数
    /// </summary>
    public class MeterParameterNB
    {
        public PublicPart publicPart = new PublicPart();

        /// <summary>
        /// 频段 ("Band20" ...) 与上行 (tx) / 下行 (rx) 信道
        /// </summary>
        public class BandPart
        {
            public string bandNum;
            public List<NBChannelInfo> txValue = new List<NBChannelInfo>();
            public List<NBChannelInfo> rxValue = new List<NBChannelInfo>();
        }

        /// <summary>
        /// 模板参数
        /// </summary>
        public class PublicPart
        {
            public BandPart band = new BandPart();

            /// <summary>
            /// 测试类型, CMW270Enum.TestMode 的名称 (TRP, TIS ...)
            /// </summary>
            public string testType;

            /// <summary>
            /// 信令单元 (CMW270Enum.SU 的名称)
            /// </summary>
            public string signalingUnit;

            /// <summary>
            /// 加速搜索策略 ("None", 含 "both" 时用 RPCI)
            /// </summary>
            public string accelerateSearchStrategy;

            public string mcc;
            public string mnc;
            public string integrityAlgorithm;

            /// <summary>
            /// 鉴权密钥, 32 位十六进制 (可带 "#H")
            /// </summary>
            public string securityKey;

            /// <summary>
            /// 调度类型: "RMC", "UDTT", 其他为 UDCH
            /// </summary>
            public string scheduleType;

            public double? pmaxPower;

            /// <summary>
            /// RMC 上下行: 子载波数, 起始子载波, MCS, 资源单元数 / 子帧数
            /// </summary>
            public int? ulSubcarriersNumber;
            public int? ulStartSubcarrier;
            public int? ulMCSIndex;
            public int? ulResourceUnits;
            public int? dlSubcarriersNumber;
            public int? dlStartSubcarrier;
            public int? dlMCSIndex;
            public int? dlSubframes;

            public double? nrsEPRE;
            public double? nrsEPREforConnecting;
            public double? defaultExpectedPower;
            public double? externalAttCTSIn;
            public double? externalAttCTSOut;

            #region 灵敏度搜索
            public double? initialSearchNRSEPRE;
            public double? worstEISThreshold;
            public double? maximumBLERorTLRiskThreshold;
            public double? middleBLERorTLRiskThreshold;
            public double? minimumBLERorTLRiskThreshold;
            public double? maximumSearchStepSize;
            public double? middleSearchStepSize;
            public double? minimumSearchPrecision;
            public int? minimumnumberofsubframesforSearch;
            public int? middlenumberofsubframesforSearch;
            public int? maximumnumberofsubframesforSearch;
            public bool? eisTailAllowed;
            #endregion
        }
    }
}
