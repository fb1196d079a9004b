using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// CMW500 的 LTE 功能 (LTE, WiFi, BT 有源测试调用)
    /// </summary>
    public interface ICmw500Lte : IMeterCMW500
    {
        /// <summary>
        /// 带宽 (MHz)
        /// </summary>
        ReturnInfo SetBandwidth(double value);

        /// <summary>
        /// 期望标称功率 (dBm)
        /// </summary>
        double Enp { set; }

        /// <summary>
        /// 期望标称功率模式 ("AUTO" 或手动)
        /// </summary>
        string EnpMode { set; }

        /// <summary>
        /// 修正上行功率时期望标称功率的初始步进 (dB)
        /// </summary>
        int EnpStpInit { set; }

        string RxPort { get; set; }

        string TxPort { get; set; }
    }
}
