/*
 * Gives the simulator the same LTE properties as the meter: Enp and EnpMode pass to SetENP and
 * SetENPMode, and SetBandwidth truncates its double.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW500
{
    /// <summary>
    /// CMW500 模拟器作为 LTE 功能 (ICmw500Lte)
    /// </summary>
    public partial class CMW500Simulator : ICmw500Lte
    {
        public double Enp
        {
            set { SetENP(value); }
        }

        public string EnpMode
        {
            set { SetENPMode(value); }
        }

        /// <summary>
        /// Unlike the meter, this step is a readable auto-property that starts at 0.
        /// </summary>
        public int EnpStpInit { get; set; }

        public string RxPort { get; set; }

        public string TxPort { get; set; }

        public ReturnInfo SetBandwidth(double value)
        {
            return SetBandwidth((int)value);
        }
    }
}
