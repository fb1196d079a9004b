/*
 * Pairs the four transmit ports into two groups and encodes the port pairs as two-digit numbers.
 * VectorRotationDBMimo4X4 takes these codes, the rotation measurements per pair and the
 * UE-reported complex responses. It builds a channel matrix from the reported magnitudes and
 * rotation-derived phases, inverts and normalises it, estimates isolation, power and balance, and
 * writes a text file. VectorCompareMimo4X4 writes the dB ratio of two measurement sets. Errors
 * come back as ReturnInfo code 400000 rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.Algorithm.MatlabFunction
{
    /// <summary>
    /// MIMO 4X4 逆矩阵的计算 (由 Matlab 移植):
    /// 4 个发射端口分为两个 2X2 分场, 两两端口旋转相位测出 UE 各端口上的相对相位, 再由幅度与相位求逆矩阵.
    /// 端口号从 1 起; 端口对写为两位数 (如 21: 端口 2 相对端口 1 旋转).
    /// </summary>
    public static class MatlabMimoFunction
    {
        /// <summary>
        /// 分场选择: 把 4 个发射端口分为两组, 使每组两端口在同一 UE 端口上的共同增益最大 (差拍最清楚)
        /// </summary>
        /// <param name="gainDb">各 UE 端口 (行) 收到各发射端口 (列) 的增益 (dB)</param>
        /// <param name="x_EV">两组各 3 个端口对: 第一组为第一个端口与其余端口, 第二组为其余的端口对</param>
        /// <param name="x_K">所选分法每组共同增益的平均 (dB)</param>
        /// <param name="nMIMOX4_Y">端口顺序 (4 位数, 前两位为第一组)</param>
        public static ReturnInfo DivideSelMimo4X4(double[,] gainDb, out double[,] x_EV, out double x_K, out int nMIMOX4_Y)
        {
            x_EV = null;
            x_K = double.NaN;
            nMIMOX4_Y = 0;
            if (gainDb == null || gainDb.GetLength(0) != 4 || gainDb.GetLength(1) != 4)
                return new ReturnInfo(false, 400000, "Gain matrix error");

            // For each UE port take the weaker of the two gains, then keep the best UE port. For
            // example, a = [−10, −3, −20, −8] and b = [−12, −6, −1, −9] give minima [−12, −6, −20,
            // −9], so the common gain is −6.
            Func<int, int, double> common = (a, b) => Enumerable.Range(0, 4).Max(ue => Math.Min(gainDb[ue, a], gainDb[ue, b]));
            // These are the only three ways to split ports 0 to 3 into two pairs; port 0 always
            // falls in the first pair.
            int[][] divisions = { new[] { 0, 1, 2, 3 }, new[] { 0, 2, 1, 3 }, new[] { 0, 3, 1, 2 } };
            // If two divisions score equally, the earlier-listed one wins because the ordering is
            // stable.
            int[] best = divisions.OrderByDescending(d => common(d[0], d[1]) + common(d[2], d[3])).First();
            x_K = (common(best[0], best[1]) + common(best[2], best[3])) / 2;
            // Rejects a non-finite average, e.g. when an input gain is infinite.
            if (double.IsNaN(x_K) || double.IsInfinity(x_K))
                return new ReturnInfo(false, 400000, "Gain matrix error");

            int[] p = best.Select(i => i + 1).ToArray();
            // Division {0, 2, 1, 3} becomes ports {1, 3, 2, 4}, giving code 1324.
            nMIMOX4_Y = p[0] * 1000 + p[1] * 100 + p[2] * 10 + p[3];
            // Continuing 1324, rows are {31, 21, 41} and {42, 23, 43}, so the six codes cover
            // every pair of the four ports exactly once.
            x_EV = new double[2, 3]
            {
                { p[1] * 10 + p[0], p[2] * 10 + p[0], p[3] * 10 + p[0] },
                { p[3] * 10 + p[2], p[2] * 10 + p[1], p[3] * 10 + p[1] },
            };
            return new ReturnInfo();
        }

        /// <summary>
        /// 比较两次旋转的测量 (各行为一个状态, 各列为 UE 端口的幅度), 差值 (dB) 写入 outDir 下的 name.txt
        /// </summary>
        public static ReturnInfo VectorCompareMimo4X4(double[,] y1, double[,] y2, string name, string outDir)
        {
            try
            {
                var lines = new List<string>();
                for (int i = 0; i < y1.GetLength(0); i++)
                    lines.Add(string.Join("\t", Enumerable.Range(0, y1.GetLength(1)).Select(j => Utils.RealToLog(y2[i, j] / y1[i, j], 20).ToString("F3"))));
                Directory.CreateDirectory(outDir);
                File.WriteAllLines(Path.Combine(outDir, name + ".txt"), lines);
                return new ReturnInfo();
            }
            catch (Exception e)
            {
                // Any failure, including a file write error, is returned instead of thrown.
                return new ReturnInfo(false, 400000, e.Message);
            }
        }

        /// <summary>
        /// 旋转矢量法求 4X4 逆矩阵
        /// </summary>
        /// <param name="mYv">各端口对的测量 (x_EV 的顺序): 行 0 只开第二个端口, 行 1 只开第一个端口, 其后为第一个端口按等间隔旋转一周; 列为 UE 端口的幅度</param>
        /// <param name="x_EV">端口对</param>
        /// <param name="nMIMOX4_Y">端口顺序</param>
        /// <param name="re">UE 各端口 (行) 收到各发射端口 (列) 的实部</param>
        /// <param name="im">同上的虚部</param>
        /// <param name="outDir">写入 VectorRotation.txt 的文件夹</param>
        /// <param name="iso">按 UE 上报的复数响应预计的隔离度 (dB)</param>
        /// <param name="bp">预计各流平均接收功率 (dB)</param>
        /// <param name="outRe">逆矩阵实部</param>
        /// <param name="outIm">逆矩阵虚部</param>
        /// <param name="bal">预计各流接收功率的最大差 (dB)</param>
        public static ReturnInfo VectorRotationDBMimo4X4(double[][,] mYv, double[,] x_EV, int nMIMOX4_Y, double[,] re, double[,] im, string outDir,
            out double iso, out double bp, out double[,] outRe, out double[,] outIm, out double bal)
        {
            iso = bp = bal = double.NaN;
            outRe = outIm = null;
            try
            {
                // 各 UE 端口上, 端口 a 相对端口 b 的相位 (弧度)
                var phase = new Dictionary<Tuple<int, int>, double[]>();
                // k = 0..5 walks x_EV row by row, so mYv must be supplied in the same flattened
                // order.
                for (int k = 0; k < 6; k++)
                {
                    int pair = (int)x_EV[k / 3, k % 3];
                    // The first two rows are the single-port measurements, so the rotation samples
                    // are rows 2 onward.
                    int a = pair / 10 - 1, b = pair % 10 - 1, steps = mYv[k].GetLength(0) - 2;
                    var rel = new double[4];
                    for (int ue = 0; ue < 4; ue++)
                        rel[ue] = -Utils.GetPhaseFromDft(Enumerable.Range(2, steps).Select(s => mYv[k][s, ue]).ToArray(), steps);
                    phase[Tuple.Create(a, b)] = rel;
                    // The reverse direction is stored with the opposite sign so that any ordered
                    // pair can be looked up later.
                    phase[Tuple.Create(b, a)] = rel.Select(r => -r).ToArray();
                }

                // 以第一个端口为参考: 直接测得的相位与经第三个端口绕行的相位取圆周平均
                int refPort = nMIMOX4_Y / 1000 - 1;
                // The reference port's column keeps phase 0; every other column gets its phase
                // relative to it.
                var h = new Complex[4, 4];
                for (int ue = 0; ue < 4; ue++)
                {
                    for (int tx = 0; tx < 4; tx++)
                    {
                        double angle = 0;
                        if (tx != refPort)
                        {
                            int u = ue, t = tx;
                            // Besides the direct estimate, each of the two remaining ports m gives
                            // a detour t→m→ref. With direct 10° and detours 14° and 6°, the three
                            // estimates average to about 10°; the circular mean keeps 179° and
                            // −179° near 180°.
                            var paths = Enumerable.Range(0, 4).Where(m => m != refPort && m != t)
                                .Select(m => Utils.RadianToDegree(phase[Tuple.Create(t, m)][u] + phase[Tuple.Create(m, refPort)][u]))
                                .Concat(new[] { Utils.RadianToDegree(phase[Tuple.Create(t, refPort)][u]) }).ToArray();
                            angle = Utils.DegreeToRadian(Utils.Avg_Cir(paths));
                        }
                        // The magnitude comes from the reported complex response, while its phase
                        // is replaced by the rotation-derived angle.
                        h[ue, tx] = Complex.FromPolarCoordinates(new Complex(re[ue, tx], im[ue, tx]).Magnitude, angle);
                    }
                }

                Complex[,] inverse = Utils.Inverse(h);
                if (Utils.IsComplexInvalid(inverse))
                    return new ReturnInfo(false, 400000, "Inverse matrix error");
                // Scaling by the largest element magnitude makes that element's magnitude 1; e.g.
                // a maximum of 2.5 scales every element by 0.4.
                double max = inverse.Cast<Complex>().Max(c => c.Magnitude);
                outRe = new double[4, 4];
                outIm = new double[4, 4];
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        // Scaling in place means the stream estimates below use the normalised
                        // inverse.
                        inverse[i, j] /= max;
                        outRe[i, j] = inverse[i, j].Real;
                        outIm[i, j] = inverse[i, j].Imaginary;
                    }
                }

                // 由 UE 上报的复数响应预计各流的接收
                var diag = new double[4];
                var leak = new double[4];
                for (int ue = 0; ue < 4; ue++)
                {
                    for (int s = 0; s < 4; s++)
                    {
                        // Row ue of the reported matrix times column s of the inverse: the own
                        // stream gives diag, and the strongest other stream gives leak.
                        Complex c = Complex.Zero;
                        for (int tx = 0; tx < 4; tx++)
                            c += new Complex(re[ue, tx], im[ue, tx]) * inverse[tx, s];
                        if (s == ue) diag[ue] = c.Magnitude * c.Magnitude;
                        else leak[ue] = Math.Max(leak[ue], c.Magnitude * c.Magnitude);
                    }
                }
                // Takes the worst UE port; the 1e-30 floor keeps a zero leak from dividing by
                // zero.
                iso = Enumerable.Range(0, 4).Min(ue => Utils.RealToLog(diag[ue] / Math.Max(leak[ue], 1e-30)));
                bp = Utils.RealToLog(diag.Average());
                // Diagonal powers of 0.5 and 0.25 give −3.01 − (−6.02) = 3.01 dB.
                bal = Utils.RealToLog(diag.Max()) - Utils.RealToLog(diag.Min());

                Directory.CreateDirectory(outDir);
                // Four tab-separated rows of (real, imaginary) pairs followed by a summary line;
                // an existing file is overwritten.
                File.WriteAllLines(Path.Combine(outDir, "VectorRotation.txt"), Enumerable.Range(0, 4)
                    .Select(i => string.Join("\t", Enumerable.Range(0, 4).Select(j => $"({inverse[i, j].Real:F4},{inverse[i, j].Imaginary:F4})")))
                    .Concat(new[] { $"order {nMIMOX4_Y} isolation {iso:F2} power {bp:F2} balance {bal:F2}" }));
                return new ReturnInfo();
            }
            catch (Exception e)
            {
                // Outputs assigned before the failure keep their values; the rest stay NaN or
                // null.
                return new ReturnInfo(false, 400000, e.Message);
            }
        }
    }
}
