using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.WifiSiso
{
    /// <summary>
    /// siso工序用点位
    /// </summary>
    public class WifiSisoTestPoint : ITestPoint
    {
        /// <summary>
        /// 测试类型
        /// </summary>
        public EnumModeType testType;

        /// <summary>
        /// 上行频点
        /// </summary>
        public int ulChannel;

        /// <summary>
        /// 下行频点
        /// </summary>
        public int dlChannel;

        /// <summary>
        /// 信源端口名
        /// </summary>
        public string outputTX;

        /// <summary>
        /// 频谱仪端口名
        /// </summary>
        public string inputRX;

        /// <summary>
        /// 频点列表
        /// </summary>
        [Obsolete("有源测试请使用Freq属性")]
        public List<double> FreqList { get; set; }

        /// <summary>
        /// 频点
        /// </summary>
        public double Freq { get; set; }

        /// <summary>
        /// 转台目标角度
        /// </summary>
        public Polar PolarTarget { get; set; }

        /// <summary>
        /// 转台目标轴1角度
        /// </summary>
        public double ThetaTarget { get; set; }

        /// <summary>
        /// 转台目标轴2角度
        /// </summary>
        public double PhiTarget { get; set; }

        /// <summary>
        /// 测试次数
        /// </summary>
        public int measureCount = 1; 
    }
}
