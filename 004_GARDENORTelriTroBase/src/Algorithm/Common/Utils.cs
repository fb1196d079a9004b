using System;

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
    }
}
