using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// 结果文件中一个测试点的结果
    /// </summary>
    public class Result
    {
        /// <summary>
        /// 频率 (MHz)
        /// </summary>
        public double freq;

        public Polar polar;

        public double theta;

        public double phi;

        /// <summary>
        /// 各结果列 (如 real, imaginary) 的值
        /// </summary>
        public List<double> columnValue;
    }

    /// <summary>
    /// 结果文件中数值的比例: 存储值 = 数值 * 比例
    /// </summary>
    public class ResultScale
    {
        public int result;

        public int theta;

        public int phi;

        public int freq;
    }

    /// <summary>
    /// 一个频率的路损 (dB)
    /// </summary>
    public class PathLoss
    {
        /// <summary>
        /// 频率 (MHz)
        /// </summary>
        public double freq;

        /// <summary>
        /// 链路: TRP (上行) 或 TIS (下行)
        /// </summary>
        public EnumModeType mode;

        /// <summary>
        /// theta 极化的路损
        /// </summary>
        public double theta;

        /// <summary>
        /// phi 极化的路损
        /// </summary>
        public double phi;
    }

    /// <summary>
    /// 有源测试一个测试点的结果
    /// </summary>
    public class ActiveResultModel
    {
        /// <summary>
        /// "TX" (TRP) 或 "RX" (TIS)
        /// </summary>
        public string direction;

        /// <summary>
        /// 有源测试频率 (MHz)
        /// </summary>
        public double rbFreq;

        public Polar polar;

        public double thetaAngle;

        public double phiAngle;

        /// <summary>
        /// 测量值 (dBm, 已计入外部衰减)
        /// </summary>
        public double meterRawData;

        /// <summary>
        /// 仪表读数 (dBm, 多次测量的平均)
        /// </summary>
        public double meterReading;

        /// <summary>
        /// 外部衰减 (dB)
        /// </summary>
        public double meterAtt;

        /// <summary>
        /// 测试结果 EIRP 或 EIS (dBm)
        /// </summary>
        public double testResult;

        /// <summary>
        /// 折算到天线端口的功率 (dBm): TRP 为 EIRP 减去无源增益, TIS 为 EIS 加上无源增益
        /// </summary>
        public double powerRev;
    }
}
