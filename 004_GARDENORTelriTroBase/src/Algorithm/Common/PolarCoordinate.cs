using System;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// 极坐标: 模 Rho, 角 Theta (度); 表示极化时 Theta 为极化角 (0 水平, 90 垂直), Phi 为两分量的相位差 (度, 线极化为 0)
    /// </summary>
    public struct PolarCoordinate
    {
        public double Rho { get; }

        public double Theta { get; }

        public double Phi { get; }

        public PolarCoordinate(double rho, double theta, bool isDegree)
        {
            Rho = rho;
            Theta = isDegree ? theta : Utils.RadianToDegree(theta);
            Phi = 0;
        }

        /// <summary>
        /// 极化的矢量: Theta 极化 90 度, Phi 极化 0 度, 交叉 (±45 度探头) 45 度, 合成为两者之和
        /// </summary>
        public static PolarCoordinate Of(Polar polar)
        {
            switch (polar)
            {
                case Polar.Theta: return new PolarCoordinate(1, 90, true);
                case Polar.Phi: return new PolarCoordinate(1, 0, true);
                case Polar.Cross: return new PolarCoordinate(1, 45, true);
                default: return new PolarCoordinate(Math.Sqrt(2), 45, true);
            }
        }

        /// <summary>
        /// 矢量差
        /// </summary>
        public static PolarCoordinate operator -(PolarCoordinate a, PolarCoordinate b)
        {
            double x = a.Rho * Math.Cos(Utils.DegreeToRadian(a.Theta)) - b.Rho * Math.Cos(Utils.DegreeToRadian(b.Theta));
            double y = a.Rho * Math.Sin(Utils.DegreeToRadian(a.Theta)) - b.Rho * Math.Sin(Utils.DegreeToRadian(b.Theta));
            return new PolarCoordinate(Math.Sqrt(x * x + y * y), Math.Atan2(y, x), false);
        }

        /// <summary>
        /// 模
        /// </summary>
        public static implicit operator double(PolarCoordinate p)
        {
            return p.Rho;
        }
    }
}
