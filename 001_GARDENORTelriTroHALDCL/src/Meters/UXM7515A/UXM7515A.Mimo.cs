/*
 * Exposes the LTE MIMO matrix calls of UXM7515A: WriteMatrix passes the complex matrix to
 * ApplyInverseMatrix, and ApplyMatrix calls SetApplyMatrix.
 */
using System.Numerics;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.UXM7515A
{
    /// <summary>
    /// LTE MIMO 测试调用的矩阵名称
    /// </summary>
    public partial class UXM7515A
    {
        public ReturnInfo WriteMatrix(Complex[,] im)
        {
            return ApplyInverseMatrix(im);
        }

        public ReturnInfo ApplyMatrix()
        {
            return SetApplyMatrix();
        }
    }
}
