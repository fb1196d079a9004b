using System;
using System.Globalization;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    public static partial class Utils
    {
        /// <summary>
        /// 值在 [min, max] 内时返回该值, 否则返回 dflt
        /// </summary>
        /// <param name="openMin">true: 不含下限</param>
        /// <param name="openMax">true: 不含上限</param>
        public static T CheckRange<T>(T value, T min, T max, T dflt, bool openMin = false, bool openMax = false) where T : IComparable<T>
        {
            int low = value.CompareTo(min);
            int high = value.CompareTo(max);
            bool inside = (openMin ? low > 0 : low >= 0) && (openMax ? high < 0 : high <= 0);
            return inside ? value : dflt;
        }

        /// <summary>
        /// 值在 [min, max] 之外
        /// </summary>
        public static bool IsOut(int value, int min, int max)
        {
            return value < min || value > max;
        }

        /// <summary>
        /// 仪器回应的数值转为 double, 不能转换 (如 "NAV", "INV") 时返回 dflt
        /// </summary>
        public static double StrParseDouble(string value, double dflt = 0)
        {
            return double.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : dflt;
        }

        /// <summary>
        /// 仪器回应的整数转为 int, 不能转换时返回 dflt
        /// </summary>
        public static int StrParseInt(string value, int dflt)
        {
            return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : dflt;
        }
    }
}
