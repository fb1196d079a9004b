/*
 * Holds WLAN template settings as public fields. The outer object owns one PublicPart, which owns
 * one BandPart with an empty channel list. Text fields stay null until set, and nullable numbers
 * keep unset apart from zero. Nothing here checks any value, so every range or format rule depends
 * on the code that reads these fields.
 */
using System.Collections.Generic;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// CMW270 WLAN 仪表参数
    /// </summary>
    public class MeterParameterWIFI
    {
        public PublicPart publicPart = new PublicPart();

        /// <summary>
        /// 协议 ("802.11ax6e", "802.11ax", "802.11ac" ...) 与测试信道
        /// </summary>
        public class BandPart
        {
            /// <summary>
            /// A free string rather than an enum, so any protocol name is accepted.
            /// </summary>
            public string bandNum;
            /// <summary>
            /// Starts empty and stays non-null unless it is reassigned.
            /// </summary>
            public List<WIFIChannelInfo> bandDetails = new List<WIFIChannelInfo>();
        }

        /// <summary>
        /// 模板参数. 开关量以 "True"/"False" 字符串给出
        /// </summary>
        public class PublicPart
        {
            public BandPart band = new BandPart();

            /// <summary>
            /// 测试类型, CMW270Enum.TestMode 的名称 (TRP, TIS ...)
            /// </summary>
            public string testType;

            /// <summary>
            /// TRP/TIS 的数据速率 (WifiDataRate 的名称或数值, 如 "MCS0", "11", "5.5")
            /// </summary>
            public string trpDataRate;
            public string tisDataRate;

            /// <summary>
            /// 查找灵敏度的方法: "Classic Search" 或线性搜索
            /// </summary>
            public string testMethod;

            /// <summary>
            /// 信令单元 (CMW270Enum.SU 的名称)
            /// </summary>
            public string signalingUint;

            /// <summary>
            /// 仪器工作模式: "STATION" 或 AP
            /// </summary>
            public string operationMode;

            /// <summary>
            /// 信道带宽 (MHz), 如 "20"
            /// </summary>
            public string operationChannelWidth;

            /// <summary>
            /// 保护间隔 (us): "0.8", "1.6", "3.2"
            /// </summary>
            public string guardInterval;

            /// <summary>
            /// These six switches are strings. An unset one is null, and bool.Parse throws on null,
            /// so a reader has to handle null before parsing.
            /// </summary>
            public string frequencyOffset;
            public string ackEirp;
            public string rateAutoMatic;
            public string enforceExpectedPowerSelfAdapt;
            public string basicrateEnable;
            public string modulationFilterEnable;

            #region 连接
            /// <summary>
            /// Every connection setting is a string, including the addresses and the mask, so their
            /// format is not checked here.
            /// </summary>
            public string macAddress;
            public string ssid;
            public string dhcp;
            public string ipAddressStack;
            public string ipAddressDestination;
            public string subnetMask;
            public string defaultGateway;
            public string dnsServer;
            public string securityMode;
            public string password;
            #endregion

            #region 包发生器与 PER
            public string packetGenetatorProtocol;
            public string packetGeneratorStateForPER;
            public string pingPacketsType;
            /// <summary>
            /// Interval and payload size come in pairs for ping, ACK and PER packets, and each one
            /// is null when unset.
            /// </summary>
            public int? pingPacketsInterval;
            public int? pingPayloadSize;
            public int? ackPacketsInterval;
            public int? ackPayloadSize;
            public int? perPacketsInterval;
            public int? perPayloadSize;

            /// <summary>
            /// PER 的取结果方式: "ASYNC" 为轮询状态后取结果
            /// </summary>
            public string perACKMethod;

            /// <summary>
            /// 轮询间隔 (ms)
            /// </summary>
            public int? perACKPoll;

            /// <summary>
            /// PER 超时 (s)
            /// </summary>
            public double? perTestTimeout;
            #endregion

            #region 功率与测量
            public double? txBurstPower;
            public double? expectedNominalPower;
            public double? enpGap;
            /// <summary>
            /// Spelled externalAttCtsIn/Out here but externalAttCTSIn/Out in the other CMW270
            /// parameter classes, so a case-sensitive name mapping must use each class's own
            /// spelling.
            /// </summary>
            public double? externalAttCtsIn;
            public double? externalAttCtsOut;
            public double? powerReferencePower;
            public double? triggerThreshold;
            /// <summary>
            /// Counts and lengths have no range check, so zero or negative values pass through
            /// unchanged.
            /// </summary>
            public int? powerStatisticCount;
            public int? powerAverageLength;
            public int? modulationStatisticCount;
            public int? spectrumStatisticCount;
            public string fdacRxTable;
            public string fdacTxTable;
            #endregion

            #region 灵敏度搜索
            /// <summary>
            /// Risk thresholds, step sizes and packet counts each come in maximum, middle and
            /// minimum tiers. Here minimumSearchStepSize stands where the other classes have
            /// minimumSearchPrecision.
            /// </summary>
            public double? maximumPERRiskThreshold;
            public double? middlePERRiskThreshold;
            public double? minimumPERRiskThreshold;
            public double? maximumSearchStepSize;
            public double? middleSearchStepSize;
            public double? minimumSearchStepSize;
            public int? minimumnumberofPacketsforSearch;
            public int? middlenumberofPacketsforSearch;
            public int? maximumnumberofPacketsforSearch;
            #endregion
        }
    }
}
