using System;
using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// 数值与枚举工具
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// 浮点比较的允许误差
        /// </summary>
        public const double Epsilon = 1e-6;

        /// <summary>
        /// a >= b (允许误差)
        /// </summary>
        public static bool GE(double a, double b)
        {
            return a > b || SE(a, b);
        }

        /// <summary>
        /// a <= b (允许误差)
        /// </summary>
        public static bool LE(double a, double b)
        {
            return a < b || SE(a, b);
        }

        /// <summary>
        /// a != b (允许误差)
        /// </summary>
        public static bool NE(double a, double b)
        {
            return !SE(a, b);
        }

        /// <summary>
        /// a == b (允许误差 eps)
        /// </summary>
        public static bool SE(double a, double b, double eps = Epsilon)
        {
            return Math.Abs(a - b) <= eps;
        }

        /// <summary>
        /// 对数值转为线性值: 10^(value/scale)
        /// </summary>
        public static double LogToReal(this double value, double scale = 10.0)
        {
            return Math.Pow(10, value / scale);
        }

        /// <summary>
        /// 线性值转为对数值: scale*log10(value)
        /// </summary>
        public static double RealToLog(this double value, double scale = 10.0)
        {
            return scale * Math.Log10(value);
        }

        /// <summary>
        /// 字符串 (枚举名或数值) 转为枚举
        /// </summary>
        public static T CastEnumStr<T>(string value, bool ignoreCase = false)
        {
            return (T)Enum.Parse(typeof(T), value.Trim(), ignoreCase);
        }

        /// <summary>
        /// 小写字符串转为枚举 (不区分大小写)
        /// </summary>
        public static T CastEnumStrToLower<T>(this string value)
        {
            return CastEnumStr<T>(value, true);
        }

        /// <summary>
        /// 幅度 (dB) 与相位 (度) 转为复数: 模为 10^(dB/20)
        /// </summary>
        public static void ChangeLogPhaseToComplex(ref double real, ref double imaginary, double logValue, double phase = 0)
        {
            double magnitude = logValue.LogToReal(20);
            double radian = DegreeToRadian(phase);
            real = magnitude * Math.Cos(radian);
            imaginary = magnitude * Math.Sin(radian);
        }

        /// <summary>
        /// 幅度 (dB) 与相位 (度) 转为复数: 模为 10^(dB/20)
        /// </summary>
        public static void ChangeLogPhaseToComplex(out double real, out double imaginary, double logValue, int phase)
        {
            real = 0;
            imaginary = 0;
            ChangeLogPhaseToComplex(ref real, ref imaginary, logValue, (double)phase);
        }

        /// <summary>
        /// 复数转为幅度 (dB, 20*log10|z|) 与相位 (度)
        /// </summary>
        public static void ChangeComplexToLogPhase(double real, double imaginary, out double logValue, out double phase)
        {
            logValue = 10 * Math.Log10(real * real + imaginary * imaginary);
            phase = RadianToDegree(Math.Atan2(imaginary, real));
        }

        /// <summary>
        /// LTE 每个带宽 (MHz) 的资源块数
        /// </summary>
        private static readonly Dictionary<double, int> lteResourceBlocks = new Dictionary<double, int>
        {
            { 1.4, 6 }, { 3, 15 }, { 5, 25 }, { 10, 50 }, { 15, 75 }, { 20, 100 },
        };

        /// <summary>
        /// 满带宽小区功率 (dBm) 转为 RS EPRE (dBm/15kHz): EPRE = FCP - 10*log10(12*资源块数)
        /// </summary>
        public static double FCP2EPRE(double fullCellPower, double bandwidth)
        {
            return fullCellPower - RealToLog(12.0 * lteResourceBlocks[bandwidth]);
        }

        /// <summary>
        /// RS EPRE (dBm/15kHz) 转为满带宽小区功率 (dBm)
        /// </summary>
        public static double EPRE2FCP(double epre, double bandwidth)
        {
            return epre + RealToLog(12.0 * lteResourceBlocks[bandwidth]);
        }

        /// <summary>
        /// 返回信息的错误文本: "错误码: 信息"
        /// </summary>
        public static void GetErrorMsg(ReturnInfo returnInfo, ref string msg)
        {
            msg = string.Format("{0}: {1}", returnInfo.errorCode, returnInfo.message);
        }
    }
}
