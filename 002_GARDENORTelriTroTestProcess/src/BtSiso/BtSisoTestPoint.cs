/*
 * Holds the settings for one BtSiso test point: mode, frequency, polarization, theta and phi
 * targets, uplink and downlink channels, a measurement count and the transmit and receive data
 * packet addresses.
 */
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.BtSiso
{
    public class BtSisoTestPoint : ITestPoint
    {
        public EnumModeType testType;

        /// <summary>
        /// Active tests should read Freq rather than this list.
        /// </summary>
        [Obsolete("有源测试请使用Freq属性")]
        public List<double> FreqList { get; set; }

        public double Freq { get; set; }
        
        public Polar PolarTarget { get; set; }

        public double ThetaTarget { get; set; }

        public double PhiTarget { get; set; }

        public int ulChannel;

        public int dlChannel;

        /// <summary>
        /// Starts at 1 unless the caller sets it.
        /// </summary>
        public int measureCount = 1;

        /// <summary>
        /// 发射数据包地址
        /// </summary>
        public string outputTX;


        /// <summary>
        /// 接收数据包地址
        /// </summary>
        public string inputRX;

    }
}
