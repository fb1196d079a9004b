/*
 * Holds eMTC template settings as plain public fields with no logic. The outer object owns one
 * PublicPart, which owns one EMTCBand. Nullable numbers and bools let an unset value stay null
 * instead of reading as zero or false, while the few non-nullable fields default to 0 or false.
 */
namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// CMW270 eMTC (LTE-M) 仪表参数
    /// </summary>
    public class MeterParameterEMTC
    {
        public PublicPart publicPart = new PublicPart();

        /// <summary>
        /// 模板参数
        /// </summary>
        public class PublicPart
        {
            /// <summary>
            /// Created together with its owner, so band and its empty tx/rx lists are non-null
            /// until a caller replaces them.
            /// </summary>
            public EMTCBand band = new EMTCBand();

            /// <summary>
            /// 测试类型, CMW270Enum.TestMode 的名称 (TRP, TIS ...)
            /// </summary>
            public string testType;

            /// <summary>
            /// 灵敏度依据: "BLER" 或吞吐量
            /// </summary>
            public string eisBasedOn;

            /// <summary>
            /// 调度类型: "RMC", "EMAM" ...
            /// </summary>
            public string scheduleType;

            public string uplinkModeforConnecting;
            public string ulModulation;
            public string dlModulation;
            public int? ulTBS14_69;
            public int? dlTBS14_69;
            public string additionalSpectrumEmission;

            #region 安全与网络
            /// <summary>
            /// Kept as strings, so any leading zeros in these codes are preserved.
            /// </summary>
            public string mcc;
            public string mnc;
            public string integrityAlgorithm;
            /// <summary>
            /// A plain bool, unlike the nullable flags below, so an unset value reads as false.
            /// </summary>
            public bool milenage;
            public string opc;
            public string securityKey;
            public string randomNumber;
            #endregion

            /// <summary>
            /// 最大发射功率开关 ("ON"/"OFF") 与值 (dBm)
            /// </summary>
            public string pmax;
            public double? pmaxPower;

            public double? cellPowerRSEPREforConnecting;
            public double? defaultExpectedPower;
            public double? externalAttCTSIn;
            public double? externalAttCTSOut;

            /// <summary>
            /// 切换信道后的等待 (ms)
            /// </summary>
            public int? handoverDelay;
            /// <summary>
            /// Not nullable, so an unset value reads as 0 rather than null.
            /// </summary>
            public int totalSamplePoint;

            #region 灵敏度搜索
            /// <summary>
            /// Tiered search settings: nothing here keeps maximum, middle and minimum in order, and
            /// null means unset.
            /// </summary>
            public double? initialSearchPowerRSEPRE;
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
            public bool? earlyDecision;
            public bool? eisTailAllowed;
            #endregion
        }
    }
}
