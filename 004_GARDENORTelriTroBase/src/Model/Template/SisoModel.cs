/*
 * Template models for single-probe active tests of LTE, WiFi, classic Bluetooth and 5G NR FR1,
 * both SA and NSA. Each public part extends SisoPublicPart, so every template also carries the
 * test type and the key active points with their frequency points and positions. The LTE,
 * Bluetooth and two NR templates are standalone TemplateBase subclasses that hold a public part
 * directly. The WiFi AP and STA templates share WifiSisoBaseModel. Every template class has its
 * TID and a typed CreatNewModel that casts the TemplateBase result, giving null on a type
 * mismatch.
 */
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Model.Base;

namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// LTE 单探头模板 (R&amp;S CMW500) 的公共部分
    /// </summary>
    public class LteSisoPublicPart : SisoPublicPart
    {
        public string rfInputRX;
        public string rfOutputTX;
        /// <summary>
        /// Uses the shared Band type, whose txValue and rxValue arrays list the channels with their
        /// RB size and start as strings.
        /// </summary>
        public Band band;

        /// <summary>
        /// "User defined TTI Based", "User defined Channels" 或 "RMC"
        /// </summary>
        public string scheduleType;
        public string uplinkMode;
        public string ulModulation;
        public string dlModulation;
        /// <summary>
        /// Each TBS setting is a nullable int, so an unset variant stays null rather than 0.
        /// </summary>
        public int? ulTBS;
        public int? dlTBS;
        public int? ulTBS0;
        public int? dlTBS0;
        public int? ulTBS1;
        public int? dlTBS1;
        public int? ulTBS5;
        public int? dlTBS5;
        public int? tddULDLConfiguration;
        public int? tddSpecialSubframeConfiguration;
        public int? cellPowerForConnect;
        public int? cellPowerForTest;
        /// <summary>
        /// This is OptionValue&lt;int&gt;, whereas the WiFi and Bluetooth templates use
        /// OptionValue&lt;double&gt; for their expected or input levels.
        /// </summary>
        public OptionValue<int> expectedPower;
        public int? expectedPowerMargin;
        public int? pmaxForTRP;
        public int? pmaxForTIS;
        public int? mcc;
        public int? mnc;
        /// <summary>
        /// These flags are plain bools, so an unset value cannot be told apart from false.
        /// </summary>
        public bool authentication;
        public bool nasSecurity;
        public bool asSecurity;
        public bool milenage;
        public string opc;
        public string integrityAlgorithm;
        public string randomNumber;
        public string additionalSpectrumEmission;
        public bool keepRRCConnectionEnabled;
        public bool downlinkMACPaddingEnabled;
        public string signalingUnit;
        public string channelHandoverMode;
        public int? ulAttenuation;
        public int? dlAttenuation;
        public int? openLoopNorminalPower;
        public int? closedLoopNorminalPower;

        /// <summary>
        /// 灵敏度判据: "BLER" 或吞吐量损失
        /// </summary>
        public string eisBasedOn;
        public int? subframesForSearch;
        public bool? earlyDecision;
        public double? searchPrecision;
        public double? blerOrThroughputLoss;
    }

    /// <summary>
    /// Derives straight from TemplateBase, with no private part and no intermediate base model.
    /// </summary>
    [TID("002002001")]
    public class LTERSCMW500DefaultModel : TemplateBase
    {
        public LteSisoPublicPart publicPart;

        /// <summary>
        /// Hides the base static method; the as cast returns null if the base yields null or a
        /// model of another template class.
        /// </summary>
        public static new LTERSCMW500DefaultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as LTERSCMW500DefaultModel;
    }

    /// <summary>
    /// WiFi 单探头模板 (R&amp;S CMW500) 的公共部分
    /// </summary>
    public class WifiSisoPublicPart : SisoPublicPart
    {
        public string rfInputRX;
        public string rfOutputTX;
        /// <summary>
        /// An array of paired TX and RX channel numbers, held as strings.
        /// </summary>
        public ChannelValue[] channelSetup;
        public string wifiProtocol;
        public string bandwidth;
        public string np20Index;
        public string securityMode;
        public string ssid;
        public string dhcp;
        public int? passLastDigit;
        public string packetGeneratorProtocol;
        public string tisDataRate;
        public string trpDataRate;
        public bool? rateAutomatic;
        public bool? basicrateEnable;
        public bool? modulationFilterEnable;

        /// <summary>
        /// "Ack" 或 ping
        /// </summary>
        public string powerMode;
        public int? ackPacketsInterval;
        public int? ackPayloadSize;
        public string pingPacketType;
        public int? pingPacketsInterval;
        public int? pingPayloadSize;
        /// <summary>
        /// Holds an option plus a nullable number, so a nominal power option may come without a
        /// value.
        /// </summary>
        public OptionValue<double> expectedTRPNominalPower;
        public double? txBurstPower;
        public double? cellPower;
        /// <summary>
        /// These attenuations are nullable ints here, but nullable doubles in Siso2GPublicPart and
        /// plain doubles in BtSisoPublicPart.
        /// </summary>
        public int? externalAttCTSIn;
        public int? externalAttCTSOut;
        public int? powerStatisticCount;
        public bool? earlyDecision;
        public int? maximumframesforSearch;
        public int? minimumframesforSearch;
        public double? initalSearchPower;
        public double? searchStepSize;
        public double? searchPrecision;
        public double? perRiskThreshold;
        public double? perThreshold;
        public int? perTestTimeout;
    }

    /// <summary>
    /// Shared base so that the AP and STA templates read the same WiFi public part.
    /// </summary>
    public class WifiSisoBaseModel : TemplateBase
    {
        public WifiSisoPublicPart publicPart;
    }

    [TID("013002001")]
    public class WifiApRSCMW500DefalultModel : WifiSisoBaseModel
    {
        public static new WifiApRSCMW500DefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as WifiApRSCMW500DefalultModel;
    }

    /// <summary>
    /// Same shape as the AP template; only its TID and the type of the cast differ.
    /// </summary>
    [TID("014002001")]
    public class WifiStaRSCMW500DefalultModel : WifiSisoBaseModel
    {
        public static new WifiStaRSCMW500DefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as WifiStaRSCMW500DefalultModel;
    }

    /// <summary>
    /// 经典蓝牙单探头模板 (R&amp;S CMW500) 的公共部分
    /// </summary>
    public class BtSisoPublicPart : SisoPublicPart
    {
        public string rfInputRX;
        public string rfOutputTX;
        public ChannelValue[] channelSetup;
        public string burstType;
        public string packetType;
        public string btestMode;
        public double? cellPowerforConnect;
        public double? cellPowerForTest;
        public OptionValue<double> inputLevelforConnect;
        public OptionValue<double> inputLevelForTest;
        public string inputLevelSelfAdaptStep;
        /// <summary>
        /// These are plain doubles, so unlike the nullable settings around them they hold 0 when
        /// not set.
        /// </summary>
        public double externalAttCTSIn;
        public double externalAttCTSOut;
        public double? powerMeasureTimeout;
        public double? berTestTimeout;
        public double? berRiskThreshold;
        public double? berThreshold;
        public int? maximumframesforSearch;
        public int? minimumframesforSearch;
        public double? initalSearchPower;
        public double? searchStepSize;
        public double? searchPrecision;
    }

    /// <summary>
    /// Holds BtSisoPublicPart directly on TemplateBase, with no separate base model.
    /// </summary>
    [TID("011002001")]
    public class BtClassicRSCMW500DefalultModel : TemplateBase
    {
        public BtSisoPublicPart publicPart;

        public static new BtClassicRSCMW500DefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as BtClassicRSCMW500DefalultModel;
    }

    /// <summary>
    /// 5G NR FR1 单探头模板的公共部分
    /// </summary>
    public class NrSisoPublicPart : SisoPublicPart
    {
        /// <summary>
        /// Named frBand; the NSA part adds a separate _4gBand for the 4G side.
        /// </summary>
        public Band frBand;
        public int? _5gDefaultInputLevel;
        public int? _5gOutputLevel;
        public int? maximumnumberofsubframesforSearch;
        public int? minimumnumberofsubframesforSearch;

        /// <summary>
        /// 测量超时 (秒)
        /// </summary>
        public int? measurementTimeout;
        public double? searchStepSize;
        public double? searchPrecision;
        public double? blerorTLRiskThreshold;
        public double? blerorThroughputLoss;
    }

    /// <summary>
    /// 5G NR FR1 NSA 单探头模板 (Anritsu MT8821C + MT8000A) 的公共部分
    /// </summary>
    public class FrNsaSisoPublicPart : NrSisoPublicPart
    {
        /// <summary>
        /// 测量的链路: "LTE" 或 "NR"
        /// </summary>
        public string testRadio;
        /// <summary>
        /// A second Band next to the inherited frBand, giving the NSA template one band for 4G and
        /// one for NR.
        /// </summary>
        public Band _4gBand;
        public int? _4gDefaultInputLevel;
        public int? _4gOutputLevel;
        /// <summary>
        /// Wrapped in TriggerValue rather than a bare bool, so an absent object is null while a
        /// present one holds isTrigger.
        /// </summary>
        public TriggerValue triggerLTE;
        /// <summary>
        /// Separate UL and DL attenuations for LTE and NR, since the NSA setup drives two
        /// instruments.
        /// </summary>
        public double? lteULAttenuation;
        public double? lteDLAttenuation;
        public double? nrULAttenuation;
        public double? nrDLAttenuation;
    }

    /// <summary>
    /// 触发开关
    /// </summary>
    public class TriggerValue
    {
        public bool isTrigger;
    }

    [TID("009013001")]
    public class FrNsaSisoAnritsu8821C8000ADefalultModel : TemplateBase
    {
        public FrNsaSisoPublicPart publicPart;

        public static new FrNsaSisoAnritsu8821C8000ADefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as FrNsaSisoAnritsu8821C8000ADefalultModel;
    }

    /// <summary>
    /// 5G NR FR1 SA 单探头模板 (Anritsu MT8000A) 的公共部分
    /// </summary>
    public class FrSaSisoPublicPart : NrSisoPublicPart
    {
        public string scs;
        public string channelSettingMode;
        public string rfOut5GTx;
        /// <summary>
        /// rfSlot and trxx are plain ints and hold 0 when not set, unlike the nullable settings
        /// around them.
        /// </summary>
        public int rfSlot;
        public int trxx;
        public string uplinkMode;
        public int? mcc;
        /// <summary>
        /// mnc is a string here while mcc is a nullable int; in LteSisoPublicPart both are nullable
        /// ints.
        /// </summary>
        public string mnc;
        public string authentication;
        public OptionText securityKey;
        public string opc;
        public string integrityAlgorithm;
        public int? pmax5G;
        public string coresetSymbol;
        public string coresetRB;
        public string cceIndexAllocationType;
        public string nrScheduleType;
        public string nrDLMSCTable;
        public string nrULMSCTable;
        public string ulAggLevel;
        public int? ulTBS14_69;
        public int? dlTBS14_69;
        public double? inputPowerforNRConnecting;
        public double? outputLevelforNRConnecting;
        public double? ulAttenuation;
        public double? dlAttenuation;
    }

    /// <summary>
    /// Holds FrSaSisoPublicPart, which inherits the NR search settings of NrSisoPublicPart, a base
    /// it shares with the NSA template.
    /// </summary>
    [TID("010009001")]
    public class FrSaSisoAnritsu8000ADefalultModel : TemplateBase
    {
        public FrSaSisoPublicPart publicPart;

        public static new FrSaSisoAnritsu8000ADefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as FrSaSisoAnritsu8000ADefalultModel;
    }
}
