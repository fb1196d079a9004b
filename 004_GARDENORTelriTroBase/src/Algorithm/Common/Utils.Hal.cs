/*
 * Checks a complex matrix for non-finite entries; this is how callers detect the NaN values that
 * Inverse leaves behind for a singular matrix.
 */
using System.Numerics;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// 数值工具: 复数矩阵
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// 矩阵中有 NaN 或无穷大的元素时无效
        /// </summary>
        public static bool IsComplexInvalid(Complex[,] m)
        {
            // Visits every element of the 2D array row by row and stops at the first bad one, so
            // an empty matrix counts as valid.
            foreach (Complex c in m)
            {
                if (double.IsNaN(c.Real) || double.IsNaN(c.Imaginary) || double.IsInfinity(c.Real) || double.IsInfinity(c.Imaginary))
                    return true;
            }
            return false;
        }
    }
}
