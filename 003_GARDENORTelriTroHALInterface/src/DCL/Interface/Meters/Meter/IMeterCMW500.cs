/*
 * CMW500 LTE contract in three groups. Signalling covers cell on and off, connecting the DUT,
 * band, channel, resource blocks and network security settings. Power covers offsets, expected
 * power and separate powers for connecting and for testing. Measurement covers setup and capture.
 * Many setters take nullable values, so a caller may pass null instead of a number or flag.
 * DataCapture is generic: EnumModeType selects TRP or TIS, the result comes back as T through an
 * out parameter, and extra arguments travel in a params array.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// R&amp;S CMW500 LTE 综测仪 (LTE 有源测试调用的功能)
    /// </summary>
    public interface IMeterCMW500 : IMeter
    {
        #region 信令
        ReturnInfo TurnOnSignal();

        ReturnInfo TurnOffSignal();

        /// <summary>
        /// timeOutSecond defaults to 60, and the connection state comes back as a string.
        /// </summary>
        ReturnInfo ToConnectDUT(out string state, int timeOutSecond = 60);

        ReturnInfo SetBand(string duplexMode, string bandNum, string tddUlDlCfg, string ssf);

        /// <summary>
        /// isUpLink tells which link direction the channel number is for.
        /// </summary>
        ReturnInfo SetChannel(int channel, bool isUpLink);

        ReturnInfo SetScheduleType(string styp);

        ReturnInfo SetUplinkMode(string value);

        ReturnInfo SetPort(string RXName, string TXName);

        /// <summary>
        /// Overload that adds pccSUX before the RX and TX port names.
        /// </summary>
        ReturnInfo SetPort(string pccSUX, string RXName, string TXName);

        ReturnInfo SetChannelHandoverMode(string mode);

        ReturnInfo SetUDCH(string type, string ulRBSize, string ulRBStart, string ulModulation, string ulTBS);

        ReturnInfo SetUDTT(string type, string sum, string ulRBSize, string ulRBStart, string Modulation, string ulTBS);

        ReturnInfo SetRMC_DL(string dlRBSize, string dlRBStart, string Modulation, string dlTBS);

        ReturnInfo SetRMC_UL(string ulRBSize, string ulRBStart, string Modulation, string ulTBS);

        ReturnInfo SetMCC(int? value);

        ReturnInfo SetMNC(int? value);

        ReturnInfo SetAuthentication(bool? value);

        ReturnInfo SetNasSecu(bool? value);

        ReturnInfo SetAsSecu(bool? value);

        ReturnInfo SetMilenage(bool? value);

        ReturnInfo SetOPCode(string value);

        ReturnInfo SetAlgorithm(string value);

        ReturnInfo SetRandomNumber(string value);

        ReturnInfo SetASE(string value);

        ReturnInfo SetKeepRRC(bool? enable);

        ReturnInfo SetDLMACPad(bool? enable);
        #endregion

        #region 功率
        ReturnInfo SetOFFSET_Tw(int? value);

        ReturnInfo SetOFFSET_Rw(int? value);

        ReturnInfo SetOLNP(int? value);

        ReturnInfo SetCLTP(int? value);

        /// <summary>
        /// The pmax value is tied to an EnumModeType and may be null.
        /// </summary>
        ReturnInfo SetPMax(EnumModeType type, double? pmax);

        ReturnInfo SetENPMode(string mode);

        ReturnInfo SetENP(double ENP);

        ReturnInfo SetENPMargin(int? Margin);

        ReturnInfo SetExpectedPower(double? ep);

        /// <summary>
        /// Test power and connect power have separate setters.
        /// </summary>
        ReturnInfo SetPowerForTest(double power);

        ReturnInfo SetPowerForConnect(double power);

        ReturnInfo SetTXMinstep(double step);
        #endregion

        #region 测量
        ReturnInfo SetMeasEnv();

        ReturnInfo SetTRPEnv();

        /// <summary>
        /// subframes may be null, and earlyDecide defaults to true.
        /// </summary>
        ReturnInfo SetTISEnv(int? subframes, bool earlyDecide = true);

        /// <summary>
        /// Selects the TIS criterion, which pairs with the BLER or throughput-loss threshold that
        /// DataCapture takes in para[0].
        /// </summary>
        ReturnInfo TisIsBLER(bool bler);

        /// <summary>
        /// TRP: 读 UE 发射功率; TIS: para[0] 为 BLER 或吞吐量损失门限, 搜索灵敏度
        /// </summary>
        ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params object[] para);
        #endregion
    }
}
