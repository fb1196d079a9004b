/*
 * Runs the NSA (EN-DC) flow across an MT8821C LTE anchor and an MT8000A NR cell. A template string
 * sets up both cells. Schedule types and the TRP or TIS environment are then set for each
 * TypeOfTestNSA, and the call is controlled. EIRP or EIS is read back through a ref parameter.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821cAndAnritsu8000a.Function
{
    /// <summary>
    /// Anritsu MT8821C + MT8000A 5G NR NSA (EN-DC) 信令与测量 (FR1 NSA 有源测试调用的功能)
    /// </summary>
    public interface IAr8820cAndAr8000aNsa
    {
        /// <summary>
        /// 按模板 (FrNsaSisoAnritsu8821C8000ADefalultModel) 设置 LTE 锚点小区与 NR 小区
        /// </summary>
        ReturnInfo InitTemplate(string templateContent);

        ReturnInfo SetLTEScheduleType(int dlChannel);

        ReturnInfo SetNRScheduleType(int dlChannel);

        ReturnInfo SetTrpEnv(TypeOfTestNSA type, int count);

        ReturnInfo SetTisEnv(TypeOfTestNSA type, int count);

        ReturnInfo TurnOnCall();

        ReturnInfo TurnOffCall();

        ReturnInfo StartCall();

        /// <summary>
        /// Reconnect, ReadEirp and ReadEis each take a retryCount.
        /// </summary>
        ReturnInfo Reconnect(int retryCount);

        ReturnInfo ReadEirp(TypeOfTestNSA type, int inputPower, int outputPower, ref double eirp, int retryCount);

        ReturnInfo ReadEis(TypeOfTestNSA type, bool isTrigger, int largePacket, int smallPacket, int inputPower, int testPower,
            double maxStep, double minStep, int timeout, double riskThreshold, double threshold, ref double eis, int retryCount);
    }
}
