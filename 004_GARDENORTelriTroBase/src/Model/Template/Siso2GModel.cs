/*
 * Template models for 2G and CDMA2000 single-probe active tests on CMW500 and Anritsu MT8821C. The
 * public parts form an inheritance chain. Siso2GPublicPart holds connection, power search and port
 * settings. SisoBerPublicPart adds BER search for GSM, GPRS and EGPRS, while Cdma2kSisoPublicPart
 * branches off with FER settings instead. Each base model pairs one public part with the shared
 * Siso2GPrivatePart, and each instrument subclass carries its own TID and a typed CreatNewModel
 * that casts the TemplateBase result.
 */
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Model.Base;

namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// GSM, GPRS, EGPRS, CDMA2000 模板的公共部分
    /// </summary>
    public class Siso2GPublicPart : SisoPublicPart
    {
        /// <summary>
        /// Band is a plain string here, unlike the Band object used by the LTE and NR templates.
        /// </summary>
        public string band;
        public ChannelValue[] channelSetup;
        /// <summary>
        /// OptionValue pairs an option string with a nullable double, so a level can have an option
        /// chosen and no number.
        /// </summary>
        public OptionValue<double> inputLevelforConnect;
        public int? minimumframesforSearch;
        public int? maximumframesforSearch;
        public double? initalSearchPower;
        public double? searchStepSize;
        public double? searchPrecision;
        public string authentication;
        public OptionText securityKey;
        /// <summary>
        /// These attenuations are nullable here, while the Bluetooth template uses plain doubles
        /// for the same names.
        /// </summary>
        public double? externalAttCTSIn;
        public double? externalAttCTSOut;
        public int? powerMeasureTimeout;

        /// <summary>
        /// Anritsu MT8821C 端口
        /// </summary>
        public string dlPort;
        public string ulPort;

        /// <summary>
        /// CMW500 端口
        /// </summary>
        public string rfInputRX;
        public string rfOutputTX;
    }

    /// <summary>
    /// GSM, GPRS, EGPRS 模板的误码率 (BER) 灵敏度搜索参数
    /// </summary>
    public class SisoBerPublicPart : Siso2GPublicPart
    {
        public OptionValue<double> inputLevelForTest;
        public string inputLevelSelfAdaptStep;
        public double? berRiskThreshold;
        public double? berThreshold;
        public int? berTestTimeout;
        public int? broadcastChannel;
    }

    /// <summary>
    /// GSM 模板的公共部分
    /// </summary>
    public class GsmSisoPublicPart : SisoBerPublicPart
    {
        public double? outputLevelforConnect;
        public double? outputLevelForTest;
        public int? powerMeasureRepeat;
        public int? rssiTimeout;
        public int? rssiDelay;

        /// <summary>
        /// 加速搜索策略, 如 "RSSI"
        /// </summary>
        public string accelerateSearchStrategy;
    }

    /// <summary>
    /// GPRS, EGPRS 模板的公共部分
    /// </summary>
    public class GprsSisoPublicPart : SisoBerPublicPart
    {
        public double? cellPowerforConnect;
        public double? cellPowerForTest;
        public int? multislotConfigDown;
        public int? multisoltConfigUp;
        public string codingScheme;
    }

    /// <summary>
    /// CDMA2000 模板的公共部分
    /// </summary>
    public class Cdma2kSisoPublicPart : Siso2GPublicPart
    {
        /// <summary>
        /// CDMA2000 search uses FER thresholds and expectedPower with epSelfAdaptStep instead of
        /// the BER input level fields of SisoBerPublicPart.
        /// </summary>
        public double? cellPowerforConnect;
        public double? cellPowerForTest;
        public OptionValue<double> expectedPower;
        public string epSelfAdaptStep;
        public double? ferRiskThreshold;
        public double? ferThreshold;
        public int? ferTestTimeout;
        public int? registerChannel;
        public int? systemIDNumber;
        public int? networkIDNumber;
        public string radioConfig;
        public string serviceOption;
    }

    /// <summary>
    /// GSM, GPRS, EGPRS, CDMA2000 模板的私有部分
    /// </summary>
    public class Siso2GPrivatePart
    {
        /// <summary>
        /// All fields are strings, so any on/off or numeric meaning is left to the code that reads
        /// them.
        /// </summary>
        public string rbwFilter;
        public string loopBackTest;
        public string txLevelforConnecting;
        public string callDrop;
    }

    /// <summary>
    /// Like the other base models here, this one has no TID; only the instrument subclasses below
    /// carry one.
    /// </summary>
    public class GsmSisoBaseModel : TemplateBase
    {
        public GsmSisoPublicPart publicPart;
        public Siso2GPrivatePart privatePart;
    }

    [TID("005004001")]
    public class GsmSisoAnritsu8821CDefalultModel : GsmSisoBaseModel
    {
        /// <summary>
        /// The new modifier hides TemplateBase.CreatNewModel. The as cast yields null if the base
        /// returns null or a model of another type, so callers must check for null.
        /// </summary>
        public static new GsmSisoAnritsu8821CDefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as GsmSisoAnritsu8821CDefalultModel;
    }

    [TID("005002001")]
    public class GsmSisoCMW500DefalultModel : GsmSisoBaseModel
    {
        public static new GsmSisoCMW500DefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as GsmSisoCMW500DefalultModel;
    }

    public class GprsSisoBaseModel : TemplateBase
    {
        public GprsSisoPublicPart publicPart;
        public Siso2GPrivatePart privatePart;
    }

    [TID("006004001")]
    public class GprsSisoAnritsu8821CDefalultModel : GprsSisoBaseModel
    {
        public static new GprsSisoAnritsu8821CDefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as GprsSisoAnritsu8821CDefalultModel;
    }

    /// <summary>
    /// Same CreatNewModel pattern; the TIDs of the CMW500 and MT8821C variants differ only in their
    /// middle group of digits.
    /// </summary>
    [TID("006002001")]
    public class GprsSisoCMW500DefalultModel : GprsSisoBaseModel
    {
        public static new GprsSisoCMW500DefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as GprsSisoCMW500DefalultModel;
    }

    public class EgprsSisoBaseModel : TemplateBase
    {
        /// <summary>
        /// EGPRS reuses the GPRS public part type, so both template kinds read the same fields.
        /// </summary>
        public GprsSisoPublicPart publicPart;
        public Siso2GPrivatePart privatePart;
    }

    [TID("007004001")]
    public class EgprsSisoAnritsu8821CDefalultModel : EgprsSisoBaseModel
    {
        public static new EgprsSisoAnritsu8821CDefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as EgprsSisoAnritsu8821CDefalultModel;
    }

    [TID("007002001")]
    public class EgprsSisoCMW500DefalultModel : EgprsSisoBaseModel
    {
        public static new EgprsSisoCMW500DefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as EgprsSisoCMW500DefalultModel;
    }

    /// <summary>
    /// Uses the CDMA2000 public part, which lacks the BER fields that the other three 2G base
    /// models have.
    /// </summary>
    public class Cdma2kSisoBaseModel : TemplateBase
    {
        public Cdma2kSisoPublicPart publicPart;
        public Siso2GPrivatePart privatePart;
    }

    [TID("008004001")]
    public class Cdma2kSisoAnritsu8821CDefalultModel : Cdma2kSisoBaseModel
    {
        public static new Cdma2kSisoAnritsu8821CDefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as Cdma2kSisoAnritsu8821CDefalultModel;
    }

    [TID("008002001")]
    public class Cdma2kSisoCMW500DefalultModel : Cdma2kSisoBaseModel
    {
        public static new Cdma2kSisoCMW500DefalultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as Cdma2kSisoCMW500DefalultModel;
    }
}
