/*
 * Data classes for LTE MIMO and passive test templates. Each template model derives from
 * TemplateBase and groups its settings into a public part, plus a private part for MIMO. The LTE
 * MIMO public part reuses Band and RangeValue from the active template types. AntennaFiles names a
 * near-field and a far-field passive report for each of up to four antennas. Typed CreatNewModel
 * wrappers hand the content string to TemplateBase.CreatNewModel and cast the result.
 */
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Model.Base;

namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// LTE MIMO 模板的公共部分
    /// </summary>
    public class LteMimoPublicPart
    {
        public Band band;

        /// <summary>
        /// "2x2" 或 "4x4"
        /// </summary>
        public string antennaConfiguration;
        public AntennaFiles antennaFiles;
        public string ueIP;
        public int? portNumber;
        public int? mcc;
        public int? mnc;
        public int? pmaxValue;
        public int? tddULDLConfig;
        public string tddSpecialSubframeConfiguration;
        public string apn;
        public bool authentication;
        public OptionText securityKey;
        public OptionText opcOP;
        public string algorithm;
        public double? cellPowerForConnect;
        public double? cellPowerForTest;
        public double? expectedIsolation;
        public double? powerStep;
        public int? matrixSamplingAverage;

        /// <summary>
        /// 第一阶段搜索角度步进 (度)
        /// </summary>
        public int? stage1SearchAngle;

        /// <summary>
        /// 第二阶段信道模型: "Static", "BYP", "UMi_C", "UMa_C" 等
        /// </summary>
        public string stage2ChannelModel;
        /// <summary>
        /// These are not nullable, unlike the neighbouring settings, so an unset value reads as 0
        /// rather than null.
        /// </summary>
        public double stage2DLMCS0;
        public double stage2DLMCS1_4;
        public double stage2DLMCS5;
        /// <summary>
        /// Start, stop and step are each nullable, so a phi range can be only partly given.
        /// </summary>
        public RangeValue angularCoordinatorSetupStage2Phi;
    }

    /// <summary>
    /// LTE MIMO 模板的私有部分
    /// </summary>
    public class LteMimoPrivatePart
    {
        public string awgnState;
        public string rfInputRX;
        public string tpcMode;
        public int? downlinkHARQ;
        public int? tptPacketNumber;
    }

    /// <summary>
    /// 各天线的近场, 远场无源报告
    /// </summary>
    public class AntennaFiles
    {
        public AntennaFile antenna0NearFieldFile;
        public AntennaFile antenna1NearFieldFile;
        public AntennaFile antenna2NearFieldFile;
        public AntennaFile antenna3NearFieldFile;
        public AntennaFile antenna0FarFieldFile;
        public AntennaFile antenna1FarFieldFile;
        public AntennaFile antenna2FarFieldFile;
        public AntennaFile antenna3FarFieldFile;
    }

    /// <summary>
    /// 无源报告文件
    /// </summary>
    public class AntennaFile
    {
        public bool isEnabled;
        public string path;
    }

    /// <summary>
    /// Has no TID of its own; only its UXM7515A subclass below carries one.
    /// </summary>
    public class LteMimoBaseModel : TemplateBase
    {
        public LteMimoPublicPart publicPart;
        public LteMimoPrivatePart privatePart;
    }

    [TID("003007001")]
    public class LteMimoUXM7515ADefaultModel : LteMimoBaseModel
    {
        /// <summary>
        /// The new modifier hides the base static method, and the as cast gives null when the base
        /// returns null or an object of another model type.
        /// </summary>
        public static new LteMimoUXM7515ADefaultModel CreatNewModel(string content) => TemplateBase.CreatNewModel(content) as LteMimoUXM7515ADefaultModel;
    }

    /// <summary>
    /// 无源测试模板的公共部分
    /// </summary>
    public class PassivePublicPart
    {
        public PassiveRange range;
    }

    /// <summary>
    /// 无源测试的角度范围
    /// </summary>
    public class PassiveRange
    {
        public RangeValue theta;
        public RangeValue phi;
    }

    /// <summary>
    /// One class carries four TID values, so the same passive model shape serves each of them.
    /// </summary>
    [TID("001001001", "001005001", "001006001", "001011001")]
    public class PassiveBaseModel : TemplateBase
    {
        public PassivePublicPart publicPart;
    }

    /// <summary>
    /// 无源模板的测试参数
    /// </summary>
    public class TemplateParam
    {
        public ModeFreq modeFreq;
    }

    /// <summary>
    /// 测试频率
    /// </summary>
    public class ModeFreq
    {
        /// <summary>
        /// 频率表达式, 见 FreqChgHelper.FreqChg
        /// </summary>
        public string frequency;
    }
}
