using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.HAL.DCL.Controllers
{
    /// <summary>
    /// 链路控制: 测量天线的极化 "POL V|H" (V 为 theta, H 为 phi)
    /// </summary>
    public class LinkControl : ControllerBase, ILinkControl
    {
        public const string DeviceID = "fa941b9616b249629c515191fb46fe1b";

        public ReturnInfo SetPolar(Polar polar)
        {
            string name = PolarName(polar);
            if (name == null)
                return new ReturnInfo(false, 400004, "Polar not supported: " + (int)polar);

            return Set("POL {0}", name);
        }

        /// <summary>
        /// 极化的命令参数: V (theta), H (phi), X (±45° 交叉); 合成极化不能切换, 为 null
        /// </summary>
        internal static string PolarName(Polar polar)
        {
            switch (polar)
            {
                case Polar.Theta: return "V";
                case Polar.Phi: return "H";
                case Polar.Cross: return "X";
                default: return null;
            }
        }
    }
}
