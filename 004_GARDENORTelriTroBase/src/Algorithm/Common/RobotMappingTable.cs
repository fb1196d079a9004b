/*
 * Loads a text map of which (theta, phi) sampling positions a MIMO arm can reach and how each
 * arm's probe chain is calibrated, then uses it to filter passive test results. SetSingleMapFile
 * must run first: it fills the two private dictionaries and the global AM-AM/AM-PM curves.
 * SelectReachableArea reads one frequency from a result file and keeps only the points that
 * GetRobotPosition can place. It also copies the matching arm's calibration into each kept result.
 * Positions are matched after both angles are rounded to two decimals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// MIMO 机械臂可达区域表. 文本文件, 每行一条 (# 开头为注释), 列以空白分隔, 点列表写为 "x:y;x:y":
    ///   Ap_Curve 点列表 / Pp_Curve 点列表          全局校准曲线
    ///   arm 臂 校准状态 AMAM AMPM 不平衡量(模:角)   各臂探头链路的校准 (臂为 EnumMiMoPosition 名)
    ///   pos theta phi 臂 realtheta realphi          可达的采样位置 (度) 与该臂的角度 (0.1 度)
    /// </summary>
    public static class RobotMappingTable
    {
        /// <summary>
        /// Keyed by rounded (theta, phi) in degrees. It stays null until a map loads, which
        /// GetRobotPosition treats as unreachable and SelectReachableArea as an error.
        /// </summary>
        private static Dictionary<Tuple<double, double>, RobotPosition> positions;
        private static Dictionary<EnumMiMoPosition, IQResult> calibrations;

        /// <summary>
        /// 读入可达区域表
        /// </summary>
        public static ReturnInfo SetSingleMapFile(string path)
        {
            if (!File.Exists(path))
                return new ReturnInfo(false, 400000, "Robot map file not found: " + path);
            try
            {
                // Rows go into fresh dictionaries that replace the old ones only after the whole
                // file parses, so a bad file keeps the previous positions and calibrations. The
                // global curves, however, are replaced as soon as their row is read.
                var newPositions = new Dictionary<Tuple<double, double>, RobotPosition>();
                var newCalibrations = new Dictionary<EnumMiMoPosition, IQResult>();
                // Lines are trimmed first, so an indented '#' line is still a comment. Fields
                // split on any run of spaces or tabs.
                foreach (string[] f in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                    .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)))
                {
                    switch (f[0])
                    {
                        case "Ap_Curve": GlobalCalibration.Ap_Curve = Points(f[1]); break;
                        case "Pp_Curve": GlobalCalibration.Pp_Curve = Points(f[1]); break;
                        // A repeated arm or position row overwrites the earlier one instead of
                        // failing.
                        case "arm":
                            // Balance points are read as modulus:angle pairs with the angle in
                            // degrees, so "1:90" becomes a vector of length 1 at 90 degrees.
                            newCalibrations[Utils.CastEnumStr<EnumMiMoPosition>(f[1])] = new IQResult
                            {
                                CalStatus = f[2],
                                AMAM = Points(f[3]),
                                AMPM = Points(f[4]),
                                CalData = new Polarspace_3P { Balance = Points(f[5]).Select(p => new PolarCoordinate(p.X, p.Y, true)).ToList() },
                            };
                            break;
                        case "pos":
                            newPositions[Key(Number(f[1]), Number(f[2]))] = new RobotPosition
                            {
                                quadrant = Utils.CastEnumStr<EnumMiMoPosition>(f[3]),
                                realtheta = Number(f[4]),
                                realphi = Number(f[5]),
                            };
                            break;
                        default:
                            // Any unknown row tag aborts the whole load.
                            return new ReturnInfo(false, 400000, "Robot map file error: " + string.Join(" ", f));
                    }
                }
                positions = newPositions;
                calibrations = newCalibrations;
                return new ReturnInfo();
            }
            catch (Exception e)
            {
                // A row with too few columns or a non-numeric field ends up here and is reported
                // as a file error.
                return new ReturnInfo(false, 400000, "Robot map file error: " + e.Message);
            }
        }

        /// <summary>
        /// 无源 (近场) 报告中一个频率上机械臂可达的点, 附上该臂的校准数据
        /// </summary>
        public static ReturnInfo SelectReachableArea(string gtbFile, double freq, out Dictionary<Tuple<double, Polar, double, double>, IQResult> area)
        {
            area = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
            if (positions == null)
                return new ReturnInfo(false, 400000, "Robot map not loaded");
            if (!File.Exists(gtbFile))
                return new ReturnInfo(false, 400000, "File not found: " + gtbFile);
            using (GtbService gtb = new GtbService(gtbFile))
            {
                // The result file stores frequency as a scaled integer, so MHz is multiplied by
                // the file's scale and rounded. With a scale of 10, 2450.5 MHz becomes 24505.
                var results = gtb.ResultsSelect(new Dictionary<string, int> { { "freq", (int)Math.Round(freq * gtb.SelectScale().freq) } });
                foreach (var result in results)
                {
                    // Item3 and Item4 of the result key are taken as theta and phi.
                    RobotPosition position = GetRobotPosition(result.Key.Item3, result.Key.Item4);
                    if (position == null)
                        continue;
                    // Calibration lists and CalData are assigned by reference, so all results on
                    // one arm share them. An arm with no calibration row leaves the result
                    // unchanged.
                    if (calibrations.TryGetValue(position.quadrant, out IQResult calibration))
                    {
                        result.Value.CalStatus = calibration.CalStatus;
                        result.Value.CalData = calibration.CalData;
                        result.Value.AMAM = calibration.AMAM;
                        result.Value.AMPM = calibration.AMPM;
                    }
                    area.Add(result.Key, result.Value);
                }
            }
            return new ReturnInfo();
        }

        /// <summary>
        /// 采样位置 (theta, phi) 对应的机械臂与角度; 不可达时为 null
        /// </summary>
        public static RobotPosition GetRobotPosition(double theta, double phi)
        {
            return positions != null && positions.TryGetValue(Key(theta, phi), out RobotPosition position) ? position : null;
        }

        private static Tuple<double, double> Key(double theta, double phi)
        {
            // 15.004 and 15.0 map to the same key.
            return Tuple.Create(Math.Round(theta, 2), Math.Round(phi, 2));
        }

        private static double Number(string text)
        {
            // Invariant culture makes '.' the decimal separator on any locale.
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static List<PointF> Points(string text)
        {
            // "0:0;1.5:2" yields two points. A trailing ';' is ignored, but a segment without ':'
            // throws.
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(':')).Select(p => new PointF((float)Number(p[0]), (float)Number(p[1]))).ToList();
        }
    }
}
