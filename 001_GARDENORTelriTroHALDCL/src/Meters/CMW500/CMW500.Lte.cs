/*
 * Exposes the meter's LTE settings as properties. Enp and EnpMode are write-only and pass straight
 * to SetENP and SetENPMode, while EnpStpInit only stores the TRP step.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW500
{
    /// <summary>
    /// CMW500 作为 LTE 功能 (ICmw500Lte)
    /// </summary>
    public partial class CMW500 : ICmw500Lte
    {
        /// <summary>
        /// 读 TRP 时修正期望标称功率的初始步进 (dB)
        /// </summary>
        private int enpStpInit = 3;

        public double Enp
        {
            set { SetENP(value); }
        }

        public string EnpMode
        {
            set { SetENPMode(value); }
        }

        public int EnpStpInit
        {
            set { enpStpInit = value; }
        }

        public string RxPort { get; set; }

        public string TxPort { get; set; }

        /// <summary>
        /// Truncates toward zero before calling the int overload, so 20.9 becomes 20.
        /// </summary>
        public ReturnInfo SetBandwidth(double value)
        {
            return SetBandwidth((int)value);
        }
    }
}
