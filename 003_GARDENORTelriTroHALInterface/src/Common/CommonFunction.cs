/*
 * Holds stateless helpers for timed waits, comparing and validating instrument readings, bit
 * flags, and reading an object's public values by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace GARDENOR.TelriTro.HAL.Interface.Common
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public static partial class CommonFunction
    {
        /// <summary>
        /// 比较两个浮点数时允许的误差 (仪器回读值保留一位小数)
        /// </summary>
        public const double Tolerance = 0.05;

        /// <summary>
        /// 仪器返回的无效测量值 (NAN)
        /// </summary>
        public const double InvalidMeasuredValue = 9.91E+37;

        /// <summary>
        /// 等待指定毫秒数
        /// </summary>
        /// <param name="ms"></param>
        public static void DoBusyWait(int ms)
        {
            // Zero or negative waits return at once.
            if (ms <= 0) return;
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < ms)
            {
                // Sleeps in slices of at most 10 ms, with the last slice sized to the remainder,
                // so 25 ms runs as roughly 10, 10 and 5.
                Thread.Sleep((int)Math.Min(10, Math.Max(1, ms - stopwatch.ElapsedMilliseconds)));
            }
        }

        /// <summary>
        /// 两个浮点数在误差内相等
        /// </summary>
        public static bool Contrast(this double a, double b)
        {
            // Rounding to 9 places removes floating noise: 10.05 - 10.0 is 0.0500000000000007,
            // which rounds to 0.05 and counts as equal.
            return Math.Round(Math.Abs(a - b), 9) <= Tolerance;
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// 测量值无效: NaN, 无穷大, 或仪器的无效值
        /// </summary>
        public static bool IsInvalidMeasuredResult(double value)
        {
            // Comparing the magnitude catches the instrument's invalid value of either sign.
            return double.IsNaN(value) || double.IsInfinity(value) || Math.Abs(value) >= InvalidMeasuredValue;
        }

        /// <summary>
        /// 判断整数的第 bit 位 (从 0 开始) 是否为 1
        /// </summary>
        public static bool JudgmentDataBit(int value, int bit)
        {
            // Example: value 12 (binary 1100) gives true for bit 2 and false for bit 0.
            return ((value >> bit) & 1) == 1;
        }

        /// <summary>
        /// 设置整数的第 bit 位 (从 0 开始)
        /// </summary>
        public static int SetDataBit(int value, bool on, int bit)
        {
            // SetDataBit(12, false, 2) gives 8, and SetDataBit(12, true, 0) gives 13.
            return on ? value | (1 << bit) : value & ~(1 << bit);
        }

        /// <summary>
        /// 对象的公共字段和属性: 名称 - 值
        /// </summary>
        public static IDictionary<string, object> GetNameValue(object obj)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (obj == null) return values;
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                values[field.Name] = field.GetValue(obj);
            // Properties are read after fields, so a property with a field's name overwrites that
            // field. Indexers and write-only properties are skipped.
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                    values[property.Name] = property.GetValue(obj);
            return values;
        }
    }
}
