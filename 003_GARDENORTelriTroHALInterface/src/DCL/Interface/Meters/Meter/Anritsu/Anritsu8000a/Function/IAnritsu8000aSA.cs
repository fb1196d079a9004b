/*
 * Drives an Anritsu MT8000A for 5G NR SA tests in three stages: connection and cell setup, channel
 * and resource-block setup for each test point, then call control and measurement. The input and
 * output levels, nRMode, RfSlot and Trx are write-only, so callers cannot read them back; TpcMode
 * is the only readable property. Every method returns ReturnInfo, and ReadEirp and ReadBLER put
 * the measured value into a ref parameter.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8000a.Function
{
    /// <summary>
    /// Anritsu MT8000A 5G NR SA 信令与测量 (FR1 SA 有源测试调用的功能)
    /// </summary>
    public interface IAnritsu8000aSA
    {
        #region 连接与设置
        /// <summary>
        /// 接通时仪表的输入电平 (dBm)
        /// </summary>
        double ConnectInputPower { set; }

        /// <summary>
        /// 接通时仪表的输出电平 (dBm)
        /// </summary>
        double ConnectOutputPower { set; }

        /// <summary>
        /// Uses the same Anritsu8820LTETPC type that SetUplinkMode takes.
        /// </summary>
        Anritsu8820LTETPC TpcMode { get; set; }

        FR5GMode nRMode { set; }

        int RfSlot { set; }

        int Trx { set; }

        ReturnInfo BeforeSetSignalInfo();

        ReturnInfo Active();

        ReturnInfo SetDuplexMode(string mode);

        ReturnInfo SetBand(int band);

        ReturnInfo SetBandwidth(double bandwidth);

        ReturnInfo SetUplinkMode(Anritsu8820LTETPC mode);

        ReturnInfo SetMCC(string mcc);

        ReturnInfo SetMNC(string mnc);

        ReturnInfo SetAuth(string authentication);

        ReturnInfo SetKeyK(string key);

        ReturnInfo SetOPC(string opc);

        ReturnInfo SetIntegrity(string algorithm);

        /// <summary>
        /// pmax is nullable, so a caller may pass null instead of a number.
        /// </summary>
        ReturnInfo SetpMax(int? pmax);

        ReturnInfo SetChannelsetMode(string mode);

        ReturnInfo SetCoresetSymbol(string symbol);

        ReturnInfo SetCoresetRB(string rb);

        ReturnInfo SetCCEIdxType(string type);

        ReturnInfo SetUIAntPortDci(double value);

        ReturnInfo SetTXOut(AnritsuRFOut rfOut);

        ReturnInfo SetDLSCS(int scs, string carrier);

        /// <summary>
        /// Loss is set per output port (MAIN or AUX), with separate uplink and downlink values.
        /// </summary>
        ReturnInfo SetExtLoss(AnritsuRFOut rfOut, double ulLoss, double dlLoss);

        ReturnInfo SetInputPower(int level);

        ReturnInfo SetOutputPower(int level);
        #endregion

        #region 测试点
        /// <summary>
        /// Downlink, uplink and SSB channel numbers are set together in one call.
        /// </summary>
        ReturnInfo SetChannel5G(int dlChannel, int ulChannel, int ssbChannel);

        ReturnInfo SetScheduleType(string type);

        ReturnInfo SetDlRB(int rbSize, int rbStart, string mcsTable, int mcs, int aggLevel);

        ReturnInfo SetUlRB(int rbSize, int rbStart, string mcsTable, int mcs, int aggLevel);

        ReturnInfo SetTRPEnv(int count);

        /// <summary>
        /// Unlike SetTRPEnv, the receive environment also takes an earlyDecide flag.
        /// </summary>
        ReturnInfo SetTISEnv(int count, bool earlyDecide);
        #endregion

        #region 呼叫与测量
        ReturnInfo TurnOnCall();

        ReturnInfo TurnOffCall();

        ReturnInfo StartCall();

        ReturnInfo Reconnect();

        ReturnInfo IsConnected();

        ReturnInfo OptimizePage();

        ReturnInfo ReadEirp(double inputPower, double outputPower, ref double eirp);

        /// <summary>
        /// Packet count, timeout and both power levels are passed on each call, separately from the
        /// write-only ConnectInputPower and ConnectOutputPower.
        /// </summary>
        ReturnInfo ReadBLER(int packets, bool isBLER, int timeout, double inputPower, double outputPower, ref double bler);
        #endregion
    }
}
