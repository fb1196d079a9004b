using System;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    public partial class LteMimoTest
    {
        #region 快速测试项: 四个区间组合 (GetFourAreaCombination) 的工作数据

        /// <summary>
        /// 四个区间的位置编码
        /// </summary>
        private double[] vs = new double[4];

        /// <summary>
        /// 四个区间的 (theta, phi)
        /// </summary>
        private double[][] vs1 = Enumerable.Range(0, 4).Select(i => new double[2]).ToArray();

        /// <summary>
        /// 第四个天线的可达区间
        /// </summary>
        private List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>> listArea4 = new List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>>();

        /// <summary>
        /// 找到的组合
        /// </summary>
        private Dictionary<decimal, KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]> combination = new Dictionary<decimal, KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();

        #endregion
    }
}
