using System.Collections.Generic;
using System.Drawing;

namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// MIMO 探头链路的全局校准曲线 (由机械臂可达区域表读入): X 为输入幅度, Y 为输出
    /// </summary>
    public static class GlobalCalibration
    {
        /// <summary>
        /// 幅度曲线 (AM-AM)
        /// </summary>
        public static List<PointF> Ap_Curve { get; set; } = new List<PointF>();

        /// <summary>
        /// 相位曲线 (AM-PM)
        /// </summary>
        public static List<PointF> Pp_Curve { get; set; } = new List<PointF>();
    }
}
