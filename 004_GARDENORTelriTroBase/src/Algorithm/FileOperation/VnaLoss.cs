/*
 * Reads PathLoss.csv from the data folder on every call and keeps the rows whose first column
 * parses as a link. For each link flag set in mode, it then picks the calibration rows that
 * bracket each test frequency. The picked rows are merged, deduplicated, sorted by frequency and
 * averaged into one loss figure; every failure returns code 300003.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.Algorithm.FileOperation
{
    /// <summary>
    /// 路损表 (网络分析仪校准): 数据文件夹中的 PathLoss.csv, 每行 "链路,频率(MHz),theta路损(dB),phi路损(dB)", 链路为 TRP 或 TIS
    /// </summary>
    public static class VnaLoss
    {
        public const string TableFile = "PathLoss.csv";

        /// <summary>
        /// 有源测试频率的路损: 每个测试链路 (TRP, TIS) 取每个频率两侧最近的校准频率 (首尾覆盖测试频率), 按频率排序
        /// </summary>
        /// <param name="templateId">有源模板ID</param>
        /// <param name="mode">测试链路</param>
        /// <param name="freqs">测试频率 (MHz)</param>
        /// <param name="pathLosses">路损</param>
        /// <param name="averageLoss">平均路损 (dB)</param>
        public static ReturnInfo GetActiveFuzzyFreqLoss(string templateId, EnumModeType mode, List<double> freqs, out List<PathLoss> pathLosses, out double averageLoss)
        {
            // Outputs are set before any early return, so a caller sees an empty list and 0 on
            // failure.
            pathLosses = new List<PathLoss>();
            averageLoss = 0;
            string file = Path.Combine(GlobalConfig.DataFolder, TableFile);
            if (!File.Exists(file))
                return new ReturnInfo(false, 300003, "Not found path loss table " + file);
            List<PathLoss> table = new List<PathLoss>();
            foreach (string[] columns in File.ReadAllLines(file).Select(l => l.Split(',')))
            {
                // Rows with a different column count or an unparseable first column, such as a
                // header line, are skipped.
                if (columns.Length == 4 && Enum.TryParse(columns[0].Trim(), out EnumModeType rowLink))
                {
                    table.Add(new PathLoss
                    {
                        mode = rowLink,
                        freq = double.Parse(columns[1], CultureInfo.InvariantCulture),
                        theta = double.Parse(columns[2], CultureInfo.InvariantCulture),
                        phi = double.Parse(columns[3], CultureInfo.InvariantCulture),
                    });
                }
            }
            // mode is treated as flags: TRP, TIS or both are processed. A mode with neither flag
            // loops zero times and ends in the "No path loss" return below.
            foreach (EnumModeType link in new[] { EnumModeType.TRP, EnumModeType.TIS }.Where(l => (mode & l) == l))
            {
                // For calibration rows at 700 and 800, a test frequency of 750 picks both; 700
                // picks the 700 row twice; 900 picks only 800.
                List<PathLoss> rows = table.Where(r => r.mode == link).ToList();
                // A requested link with no rows aborts the whole call, even if the other link has
                // data.
                if (rows.Count == 0)
                    return new ReturnInfo(false, 300003, string.Format("No {0} path loss for template {1}", link, templateId));
                // 频率两侧最近的校准频率 (频率在表外时只有一侧)
                pathLosses.AddRange(freqs.SelectMany(f => new[] { rows.Where(r => r.freq <= f).OrderBy(r => f - r.freq).FirstOrDefault(), rows.Where(r => r.freq >= f).OrderBy(r => r.freq - f).FirstOrDefault() }).Where(r => r != null));
            }
            if (pathLosses.Count == 0)
                return new ReturnInfo(false, 300003, "No path loss for template " + templateId);
            // Distinct collapses a table row picked twice, as for an exact frequency match; TRP
            // and TIS rows at the same frequency stay as separate entries.
            pathLosses = pathLosses.Distinct().OrderBy(p => p.freq).ToList();
            // Averages the theta–phi mean of each row across both links; rows (1, 2) and (3, 4)
            // give 1.5 and 3.5, then 2.5.
            averageLoss = pathLosses.Average(p => (p.theta + p.phi) / 2);
            return new ReturnInfo();
        }
    }
}
