using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.LteSiso
{
    /// <summary>
    /// One test point combines mode, channel, gateway ports, frequency and target direction.
    /// measureCount starts at 1 unless a caller changes it.
    /// </summary>
    public class LteSisoTestPoint : ITestPoint
    {
        /// <summary>
        /// 测试类型
        /// </summary>
        public EnumModeType testType;
        /// <summary>
        /// 测试通道
        /// </summary>
        public int channel;
        /// <summary>
        /// 调用网关输出端口
        /// </summary>
        public string outputTX;
        /// <summary>
        /// 调用网关输入端口
        /// </summary>
        public string inputRX;
        /// <summary>
        /// Any use of FreqList raises a compiler warning. It is stored separately from Freq, and
        /// nothing here keeps the two consistent, so setting one leaves the other unchanged.
        /// </summary>
        [System.Obsolete("有源测试请使用Freq属性")]
        public List<double> FreqList { get;
            set; }
        /// <summary>
        /// 频率
        /// </summary>
        public double Freq { get; set; }
        /// <summary>
        /// 目标矢量
        /// </summary>
        public Polar PolarTarget { get; set; }
        /// <summary>
        /// 目标theta
        /// </summary>
        public double ThetaTarget { get; set; }
        /// <summary>
        /// 目标Phi
        /// </summary>
        public double PhiTarget { get; set; }
        /// <summary>
        /// 测量次数
        /// </summary>
        public int measureCount = 1;
    }
}
