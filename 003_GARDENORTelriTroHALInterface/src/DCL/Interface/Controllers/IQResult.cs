using System.Collections.Generic;
using System.Drawing;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers
{
    /// <summary>
    /// 一个复数测量值 (线性实部, 虚部)
    /// </summary>
    public class IQResult
    {
        public double real;
        public double imaginary;

        /// <summary>
        /// 同 real
        /// </summary>
        public double I { get => real; set => real = value; }

        /// <summary>
        /// 同 imaginary
        /// </summary>
        public double Q { get => imaginary; set => imaginary = value; }

        /// <summary>
        /// MIMO 探头链路的校准: 状态 (校准结果名), 校准数据, AM-AM 与 AM-PM 曲线
        /// </summary>
        public object CalStatus;
        public object CalData;
        public IList<PointF> AMAM;
        public IList<PointF> AMPM;

        public IQResult()
        {
        }

        public IQResult(double real, double imaginary)
        {
            this.real = real;
            this.imaginary = imaginary;
        }
    }
}
