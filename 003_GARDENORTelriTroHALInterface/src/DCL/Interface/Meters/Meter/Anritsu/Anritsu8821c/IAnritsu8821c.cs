using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c
{
    /// <summary>
    /// Anritsu MT8821C: 各制式 (GSM, GPRS, EGPRS, CDMA2000) 功能共用的部分
    /// </summary>
    public interface IAnritsu8821c : IConnect
    {
        /// <summary>
        /// 重新建立呼叫
        /// </summary>
        ReturnInfo Reconnect();

        /// <summary>
        /// 切换制式: "GSM", "GPRS", "EGPRS", "CDMA2K"
        /// </summary>
        ReturnInfo SwitchTestSystem(string system);

        ReturnInfo SetAuth(string authentication);

        ReturnInfo SetKey(string securityKey);

        /// <summary>
        /// UE 上行电平 (仪表输入电平, dBm)
        /// </summary>
        ReturnInfo SetInputLevel(double level);

        /// <summary>
        /// 小区下行功率 (dBm)
        /// </summary>
        ReturnInfo SetCTSTxPower(double power);

        /// <summary>
        /// 连接与测试时的输入电平和小区功率, 灵敏度搜索 (BER 或 FER) 的参数 (DataCapture 使用)
        /// </summary>
        ReturnInfo InitParam(double inLevelConnect, double cellPowerConnect, double inLevelTest, double cellPowerTest, int minFrames, int maxFrames,
            double initSearchPower, double searchStep, double searchPrecision, double riskThreshold, double threshold, int testTimeout, int selfAdaptStep);
    }
}
