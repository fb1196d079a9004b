/*
 * Holds one polar-coordinate balance value per calibration point, in a list that starts empty.
 */
using System.Collections.Generic;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// 机械臂探头的极化空间校准数据 (三点法): 各校准点的不平衡量
    /// </summary>
    public class Polarspace_3P
    {
        public List<PolarCoordinate> Balance = new List<PolarCoordinate>();
    }
}
