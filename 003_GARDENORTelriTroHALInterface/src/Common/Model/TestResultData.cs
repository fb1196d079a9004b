using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.HAL.Interface.Common.Model
{
    /// <summary>
    /// 一个测试点的原始数据
    /// </summary>
    public class TestResultData
    {
        /// <summary>
        /// 测量值 (线性实部, 虚部)
        /// </summary>
        public List<double> values;

        /// <summary>
        /// 频率 (MHz)
        /// </summary>
        public double freq;

        public double phiAngle;

        public double thetaAngle;

        public Polar polar;
    }
}
