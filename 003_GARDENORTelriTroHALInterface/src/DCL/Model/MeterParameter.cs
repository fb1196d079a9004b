using System;
using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// 矢量网络分析仪的测试参数 (无源测试)
    /// </summary>
    public class MeterParameter
    {
        /// <summary>
        /// 测量的 S 参数, 如 "S21"
        /// </summary>
        public string traceType;

        /// <summary>
        /// 频段 (起始 MHz, 终止 MHz, 步进 MHz); 步进为 0 时只测起始频点 (E5071C)
        /// </summary>
        public List<Tuple<double, double, double>> freqBlocks = new List<Tuple<double, double, double>>();

        /// <summary>
        /// 中频带宽 (Hz)
        /// </summary>
        public double iFBW;

        /// <summary>
        /// 输出功率 (dBm)
        /// </summary>
        public double power;

        /// <summary>
        /// 平均次数
        /// </summary>
        public int averageFactor;

        /// <summary>
        /// 扫描方式: Multi 多 theta 分段外部触发, Single 每次触发扫描一次 (R&amp;S)
        /// </summary>
        public EnumModeType thetaMode;

        /// <summary>
        /// 一次扫描的 theta 个数 (Multi)
        /// </summary>
        public int thetaSum;

        /// <summary>
        /// 频点 (MHz, R&amp;S)
        /// </summary>
        public List<double> freq = new List<double>();

        /// <summary>
        /// 每个频点的极化个数 (Multi)
        /// </summary>
        public int polarNum;
    }
}
