/*
 * Numeric helpers for angle conversion, complex matrix inversion, circular averaging, DFT phase
 * extraction and duplicate checks; Inverse pairs with IsComplexInvalid, and GetPhaseFromDft with
 * Avg_Cir supply the phase estimates in the MIMO inverse-matrix calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// 数值工具: LTE MIMO 逆矩阵的计算
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// 角度转为弧度
        /// </summary>
        public static double DegreeToRadian(double degree)
        {
            return degree * Math.PI / 180;
        }

        /// <summary>
        /// 弧度转为角度
        /// </summary>
        public static double RadianToDegree(double radian)
        {
            return radian * 180 / Math.PI;
        }

        /// <summary>
        /// 复数方阵的逆 (高斯-约当消元, 列主元); 奇异时元素为 NaN
        /// </summary>
        public static Complex[,] Inverse(Complex[,] matrix)
        {
            int n = matrix.GetLength(0);
            // The matrix is cloned so elimination does not alter the caller's matrix; n is taken
            // from dimension 0 only, so the input must be square.
            Complex[,] a = (Complex[,])matrix.Clone();
            Complex[,] inverse = new Complex[n, n];
            for (int i = 0; i < n; i++)
                inverse[i, i] = Complex.One;

            for (int col = 0; col < n; col++)
            {
                // Picks the row from col downward whose entry in this column has the largest
                // magnitude; because the sort is stable, ties keep the earliest row.
                int pivot = Enumerable.Range(col, n - col).OrderByDescending(r => a[r, col].Magnitude).First();
                for (int j = 0; j < n; j++)
                {
                    Complex t = a[col, j]; a[col, j] = a[pivot, j]; a[pivot, j] = t;
                    t = inverse[col, j]; inverse[col, j] = inverse[pivot, j]; inverse[pivot, j] = t;
                }
                Complex p = a[col, col];
                // A pivot below Epsilon (1e-6) is replaced by NaN, so dividing spreads NaN through
                // this row and, during elimination, the whole result; IsComplexInvalid then
                // reports the matrix as invalid.
                if (p.Magnitude < Epsilon)
                    p = new Complex(double.NaN, double.NaN);
                for (int j = 0; j < n; j++)
                {
                    a[col, j] /= p;
                    inverse[col, j] /= p;
                }
                // Clears this column in every other row, applying the same row operation to the
                // inverse so that it accumulates the inverse as a becomes the identity.
                for (int row = 0; row < n; row++)
                {
                    if (row == col)
                        continue;
                    Complex f = a[row, col];
                    for (int j = 0; j < n; j++)
                    {
                        a[row, j] -= f * a[col, j];
                        inverse[row, j] -= f * inverse[col, j];
                    }
                }
            }
            return inverse;
        }

        /// <summary>
        /// 角度 (度) 的圆周平均
        /// </summary>
        public static double Avg_Cir(double[] degrees)
        {
            // Sums unit vectors instead of raw angles so wraparound is handled: 350 and 10 give
            // sin sum 0 and cos sum about 1.97, so the result is 0 rather than 180.
            double sin = degrees.Sum(d => Math.Sin(DegreeToRadian(d)));
            double cos = degrees.Sum(d => Math.Cos(DegreeToRadian(d)));
            // The result lies in (-180, 180]; an empty array gives atan2(0, 0) = 0.
            return RadianToDegree(Math.Atan2(sin, cos));
        }

        /// <summary>
        /// 旋转一周等间隔采样 (n 个) 的差拍的相位 (弧度): 第一谐波 x[k]cos(2πk/n + φ) 的 -φ
        /// </summary>
        public static double GetPhaseFromDft(double[] samples, int n)
        {
            double re = 0, im = 0;
            // samples must hold at least n values; for x[k] = cos(2πk/n + φ), re sums to n/2·cos φ
            // and im to −n/2·sin φ, so atan2 gives −φ. For example, 1, 0, −1, 0 gives re 2, im 0,
            // phase 0.
            for (int k = 0; k < n; k++)
            {
                re += samples[k] * Math.Cos(2 * Math.PI * k / n);
                im += samples[k] * Math.Sin(2 * Math.PI * k / n);
            }
            return Math.Atan2(im, re);
        }

        /// <summary>
        /// 两个值不同 (允许误差)
        /// </summary>
        public static bool AllDifferent(double a, double b)
        {
            return NE(a, b);
        }

        /// <summary>
        /// 各值两两不同 (允许误差)
        /// </summary>
        public static bool AllDifferent(this double[] values)
        {
            // Compares each value with every later one using the Epsilon tolerance; empty or
            // single-element arrays are true.
            return values.Select((v, i) => values.Skip(i + 1).All(w => NE(v, w))).All(b => b);
        }

        /// <summary>
        /// 各值两两不同
        /// </summary>
        public static bool AllDifferent(this int[] values)
        {
            return values.Distinct().Count() == values.Length;
        }

        /// <summary>
        /// 对每个元素执行 func, 返回结果组成的新数组
        /// </summary>
        public static T[] ForeachFunc<T>(T[] array, Func<T, T> func)
        {
            return array.Select(func).ToArray();
        }

        /// <summary>
        /// 列表中有重复值时为 true; duplicates 为每个重复值与其各位置
        /// </summary>
        public static bool GetDuplicateNumber(this List<double> values, ref Dictionary<double, List<int>> duplicates)
        {
            // Groups by exact double equality, not by the tolerance; indices are zero-based, e.g.
            // [1, 2, 1] gives {1: [0, 2]}, and the ref dictionary is always replaced.
            duplicates = values.Select((v, i) => new { v, i }).GroupBy(x => x.v).Where(g => g.Count() > 1)
                .ToDictionary(g => g.Key, g => g.Select(x => x.i).ToList());
            return duplicates.Count > 0;
        }
    }
}
