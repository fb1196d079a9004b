using System.Collections.Generic;

namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// 单探头有源测试模板的公共部分
    /// </summary>
    public class SisoPublicPart
    {
        /// <summary>
        /// "TRP", "TIS" 或 "TRP&amp;TIS"
        /// </summary>
        public string testType;

        public KeyActivePoints keyActivePoints;
    }

    /// <summary>
    /// 有源测试关键点: 频点与每个频点的测试位置
    /// </summary>
    public class KeyActivePoints
    {
        /// <summary>
        /// 关联的无源报告 (.gtb) 路径
        /// </summary>
        public string passiveReport;

        /// <summary>
        /// 结果方式: "Load" 由无源方向图加载全球面结果, "None" 只保存测量点
        /// </summary>
        public string patternResult;

        public List<FreqPoint> freqPoints;

        /// <summary>
        /// 每点测量次数
        /// </summary>
        public int measureCount;
    }

    /// <summary>
    /// 有源测试频点
    /// </summary>
    public class FreqPoint
    {
        public bool isEnabled;

        /// <summary>
        /// "Tx" (TRP) 或 "Rx" (TIS)
        /// </summary>
        public string direction;

        /// <summary>
        /// 有源测试频率 (MHz)
        /// </summary>
        public double? rb;

        /// <summary>
        /// 无源报告中对应的频率 (MHz)
        /// </summary>
        public double? passive;

        public List<PassivePointCondition> conditions;
    }

    /// <summary>
    /// 频点的测试位置
    /// </summary>
    public class PassivePointCondition
    {
        /// <summary>
        /// 转台角度 (phi)
        /// </summary>
        public double? turntableAngle;

        /// <summary>
        /// 天线角度 (theta)
        /// </summary>
        public double? antennaAngle;

        /// <summary>
        /// 天线极化: "phi" 或 "theta"
        /// </summary>
        public string antennaPolarization;
    }

    /// <summary>
    /// 频段
    /// </summary>
    public class Band
    {
        /// <summary>
        /// "fdd" 或 "tdd"
        /// </summary>
        public string duplexMode;

        /// <summary>
        /// 频段号, 如 "Band7", "n78"
        /// </summary>
        public string bandNum;

        /// <summary>
        /// 带宽 (MHz)
        /// </summary>
        public double? bandwidth;

        public BandValue[] txValue;

        public BandValue[] rxValue;
    }

    /// <summary>
    /// 频段中的一个信道
    /// </summary>
    public class BandValue
    {
        public bool isEnabled;
        public string chan;
        public string freq;
        public string ulRBSize;
        public string ulRBStart;
        public string dlRBSize;
        public string dlRBStart;
    }

    /// <summary>
    /// 上下行信道号
    /// </summary>
    public class ChannelValue
    {
        public string txChNum;
        public string rxChNum;
    }

    /// <summary>
    /// 选项与数值
    /// </summary>
    public class OptionValue<T> where T : struct
    {
        public string option;
        public T? value;
    }

    /// <summary>
    /// 选项与文本
    /// </summary>
    public class OptionText
    {
        public string option;
        public string value;
    }

    /// <summary>
    /// 起止与步进
    /// </summary>
    public class RangeValue
    {
        public double? start;
        public double? stop;
        public double? step;
    }
}
