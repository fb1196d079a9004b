/*
 * Expands a frequency expression into a list of distinct frequencies. Each comma- or
 * semicolon-separated item is either one value or an inclusive start-stop:step range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GARDENOR.TelriTro.Base.Common
{
    /// <summary>
    /// 频率表达式
    /// </summary>
    public static class FreqChgHelper
    {
        /// <summary>
        /// 频率表达式转为频率列表 (MHz). 各项以 ',' 或 ';' 分隔, 一项为一个频率, 或 "起始-终止:步进" (含终止频率)
        /// 例: "824-849:12.5, 1880" -> 824, 836.5, 849, 1880
        /// </summary>
        public static List<double> FreqChg(string frequency)
        {
            List<double> freqs = new List<double>();
            foreach (string item in (frequency ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // An item with fewer than three parts, such as "1880" or "824-849" with no step,
                // adds only its first number.
                string[] range = item.Split('-', ':');
                double start = double.Parse(range[0], CultureInfo.InvariantCulture);
                if (range.Length < 3)
                {
                    freqs.Add(start);
                    continue;
                }
                double stop = double.Parse(range[1], CultureInfo.InvariantCulture);
                double step = double.Parse(range[2], CultureInfo.InvariantCulture);
                // The stop limit gets a tolerance of one millionth of a step to absorb floating
                // error. For "824-849:12.5" this gives 824, 836.5 and 849, since 849 ≤
                // 849.0000125, and stops before 861.5. A step of 0 or less adds nothing.
                for (int i = 0; step > 0 && start + i * step <= stop + step * 1e-6; i++)
                {
                    // Rounding to 6 decimals makes values produced by different items equal
                    // exactly, so Distinct can merge them.
                    freqs.Add(Math.Round(start + i * step, 6));
                }
            }
            return freqs.Distinct().ToList();
        }
    }
}
