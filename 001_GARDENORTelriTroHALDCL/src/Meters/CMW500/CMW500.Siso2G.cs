/*
 * Drives GSM circuit-switched, GPRS/EGPRS packet and CDMA2000 tests on the same CMW500 object by
 * passing one of three static Cmd2G command tables (gsmCs, gsmPs, cdma) into shared private
 * helpers that build the SCPI strings. InitParam and InitParamGprs only store values in fields
 * that all three formats share. The SetTRPEnv and SetTISEnv helpers save the timeouts and the test
 * power settings. DataCapture2G then makes sure a call is up. For TRP, ReadTrp2G polls the
 * transmit power and adjusts the expected power as it goes. For TIS, search2G calls
 * ReadErrorRate2G at each level it tries and then restores the connection cell power.
 */
using System;
using System.Globalization;
using System.Linq;
using GARDENOR.TelriTro.HAL.DCL.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW500
{
    /// <summary>
    /// CMW500 作为 GSM, GPRS/EGPRS, CDMA2000 功能: 与 LTE 同一台仪表, 同一个会话
    /// </summary>
    public partial class CMW500 : ICmw500Egprs, ICmw500Cdma2k
    {
        /// <summary>
        /// 一种制式的信令与测量命令
        /// </summary>
        private sealed class Cmd2G
        {
            /// <summary>
            /// 信令应用, 如 "GSM:SIGN1"
            /// </summary>
            public string Sign;

            /// <summary>
            /// 小区功率, 业务信道, 广播 (登记) 信道, 频带的设置命令头
            /// </summary>
            public string Level, Channel, BroadcastChannel, Band;

            /// <summary>
            /// 期望功率模式 "AUTO" 对应的仪表值
            /// </summary>
            public string EnpAuto;

            /// <summary>
            /// 呼叫动作, 连接状态查询, 已连接的状态值
            /// </summary>
            public string Call, State, Connected;

            /// <summary>
            /// 误码 (帧) 率测量: 启动, 状态查询, 结果与设置的命令头
            /// </summary>
            public string RateInit, RateState, Rate;

            /// <summary>
            /// UE 发射功率测量 (可靠性, 超限比例, 功率 dBm)
            /// </summary>
            public string Power;
        }

        /// <summary>
        /// Circuit-switched GSM table: the call counts as connected when the CSW state reads CEST,
        /// and the rate header is the CSW bit error rate.
        /// </summary>
        private static readonly Cmd2G gsmCs = new Cmd2G
        {
            Sign = "GSM:SIGN1", Level = "CONF:GSM:SIGN1:RFS:LEV:TCH", Channel = "CONF:GSM:SIGN1:RFS:CHAN:TCH",
            BroadcastChannel = "CONF:GSM:SIGN1:RFS:CHAN:BCCH", Band = "CONF:GSM:SIGN1:BAND:BCCH", EnpAuto = "PCL",
            Call = "CALL:GSM:SIGN1:CSW:ACT", State = "FETC:GSM:SIGN1:CSW:STAT?", Connected = "CEST",
            RateInit = "INIT:GSM:SIGN1:BER", RateState = "FETC:GSM:SIGN1:BER:STAT?", Rate = "GSM:SIGN1:BER:CSW",
            Power = "READ:GSM:MEAS1:MEV:PVT:AVER?",
        };

        /// <summary>
        /// Packet GSM reuses every GSM CS header except the call action, state query, connected
        /// value (TBF) and PSW error-rate header, so level, channel, band and power reads are the
        /// same commands.
        /// </summary>
        private static readonly Cmd2G gsmPs = new Cmd2G
        {
            Sign = gsmCs.Sign, Level = gsmCs.Level, Channel = gsmCs.Channel, BroadcastChannel = gsmCs.BroadcastChannel, Band = gsmCs.Band, EnpAuto = gsmCs.EnpAuto,
            Call = "CALL:GSM:SIGN1:PSW:ACT", State = "FETC:GSM:SIGN1:PSW:STAT?", Connected = "TBF",
            RateInit = gsmCs.RateInit, RateState = gsmCs.RateState, Rate = "GSM:SIGN1:BER:PSW",
            Power = gsmCs.Power,
        };

        /// <summary>
        /// CDMA2000 table: Channel and BroadcastChannel hold the same header, so the traffic and
        /// registration channel setters write the same meter setting; AUTO expected power maps to
        /// OLR rather than PCL.
        /// </summary>
        private static readonly Cmd2G cdma = new Cmd2G
        {
            Sign = "CDMA:SIGN1", Level = "CONF:CDMA:SIGN1:RFP:CDMA", Channel = "CONF:CDMA:SIGN1:RFS:CHAN",
            BroadcastChannel = "CONF:CDMA:SIGN1:RFS:CHAN", Band = "CONF:CDMA:SIGN1:RFS:BCL", EnpAuto = "OLR",
            Call = "CALL:CDMA:SIGN1:ACT", State = "FETC:CDMA:SIGN1:CST?", Connected = "CONN",
            RateInit = "INIT:CDMA:SIGN1:RXQ:FERF", RateState = "FETC:CDMA:SIGN1:RXQ:FERF:STAT?", Rate = "CDMA:SIGN1:RXQ:FERF",
            Power = "READ:CDMA:MEAS1:MEV:MOD:AVER?",
        };

        #region 参数 (InitParam)

        /// <summary>
        /// Cell power that DataCapture2G restores after each TIS search; the SetCTSTxPower setters
        /// for GSM and CDMA2000 also overwrite it, shared across formats.
        /// </summary>
        private double cellPowerConnect2G = -60;
        private double cellPowerTest2G = -60;
        private string inLevelModeTest2G = "AUTO";
        private double inLevelTest2G = 20;
        /// <summary>
        /// dB step added to or subtracted from the expected power each time ReadTrp2G gets a
        /// too-high or too-low reliability code.
        /// </summary>
        private int enpAdaptStep2G = 3;
        /// <summary>
        /// Seconds; ReadErrorRate2G multiplies it by 1000 for its wait, and SetTISEnv2G replaces
        /// it.
        /// </summary>
        private int testTimeout2G = 10;
        /// <summary>
        /// Seconds; ReadTrp2G multiplies it by 1000, and SetTRPEnv2G replaces it.
        /// </summary>
        private int powerTimeout2G = 10;
        /// <summary>
        /// A single search object for all formats; InitParam fills its thresholds, frame limits,
        /// start power, step and precision.
        /// </summary>
        private readonly SensitivitySearch search2G = new SensitivitySearch();

        /// <summary>
        /// GPRS/EGPRS: 下行, 上行时隙数, 编码方案
        /// </summary>
        private int multislotDown = 1, multislotUp = 1;
        /// <summary>
        /// SetPacketPara sends this with hyphens removed, so "CS-1" goes out as "CS1".
        /// </summary>
        private string codingScheme = "CS-1";

        /// <summary>
        /// 连接与测试时的小区功率和期望功率 (连接时的期望功率由 SetENPMode/SetENP 设置), 灵敏度搜索与测量的参数; 超时为秒
        /// </summary>
        public ReturnInfo InitParam(double cellPowerConnect, string inLevelModeConnect, double inLevelConnect, double cellPowerTest, string inLevelModeTest, double inLevelTest,
            int selfAdaptStep, double threshold, double riskThreshold, int testTimeout, int minFrames, int maxFrames,
            double initSearchPower, double searchStep, double searchPrecision, int powerTimeout)
        {
            // Only stores values; nothing reaches the meter until SetTRPEnv2G, ReadTrp2G or the
            // TIS search use them.
            cellPowerConnect2G = cellPowerConnect;
            cellPowerTest2G = cellPowerTest;
            inLevelModeTest2G = inLevelModeTest;
            inLevelTest2G = inLevelTest;
            enpAdaptStep2G = selfAdaptStep;
            testTimeout2G = testTimeout;
            powerTimeout2G = powerTimeout;
            search2G.threshold = threshold;
            search2G.riskThreshold = riskThreshold;
            search2G.minFrames = minFrames;
            search2G.maxFrames = maxFrames;
            search2G.initSearchPower = initSearchPower;
            search2G.searchStep = searchStep;
            search2G.searchPrecision = searchPrecision;
            return new ReturnInfo(true);
        }

        public ReturnInfo InitParamGprs(int multislotDown, int multislotUp, string codingScheme)
        {
            // Stored only; SetPacketPara and SetMeasParaGprs send these, so this must run before
            // them to replace the defaults 1, 1 and CS-1.
            this.multislotDown = multislotDown;
            this.multislotUp = multislotUp;
            this.codingScheme = codingScheme;
            return new ReturnInfo(true);
        }

        public ReturnInfo InitCdma2kParm(int sid, int nid, string serviceOption, string radioConfig)
        {
            // Unlike InitParam, these CDMA network settings are sent to the meter at once.
            gpib.Control("CONF:CDMA:SIGN1:NETW:SYST:SID {0}", sid);
            gpib.Control("CONF:CDMA:SIGN1:NETW:SYST:NID {0}", nid);
            gpib.Control("CONF:CDMA:SIGN1:LAY:SOPT:FIRS {0}", serviceOption);
            gpib.Control("CONF:CDMA:SIGN1:LAY:RCON {0}", radioConfig);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        #endregion

        #region 制式共用的信令操作

        private ReturnInfo SetSignal2G(Cmd2G cmd, string state)
        {
            // state must be passed uppercase ("ON" or "OFF") because the readback is uppercased
            // before comparing; the lambda yields 1 once the cell reports that state and 0
            // otherwise.
            gpib.Control("SOUR:" + cmd.Sign + ":CELL:STAT {0}", state);
            ReturnInfo ret = new OverTime().RoundRobinCheck(() =>
                gpib.Collect("SOUR:" + cmd.Sign + ":CELL:STAT?", out string value) && value.ToUpper() == state ? 1 : 0, timeout);
            return ret.isOK ? ret : new ReturnInfo(false, 0, "Failed to turn " + state.ToLower() + " signaling.");
        }

        private ReturnInfo SetAndCheck2G(string header, double value) => MeterCommand.SetAndCheck(gpib, header, value);

        private ReturnInfo SetPort2G(Cmd2G cmd, string rfInputRX, string rfOutputTX)
        {
            // Both port names go through DecidePort and are routed to RX1 and TX1 of the
            // single-cell scenario for this format.
            gpib.Control("ROUT:" + cmd.Sign + ":SCEN:SCEL {0},RX1,{1},TX1", DecidePort(rfInputRX), DecidePort(rfOutputTX));
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        private ReturnInfo SetOffset2G(Cmd2G cmd, double attIn, double attOut)
        {
            gpib.Control("CONF:" + cmd.Sign + ":RFS:EATT:INP {0}", attIn);
            gpib.Control("CONF:" + cmd.Sign + ":RFS:EATT:OUTP {0}", attOut);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        private ReturnInfo SetENPMode2G(Cmd2G cmd, string mode)
        {
            // A trimmed, case-insensitive "auto" selects the format's own automatic mode (PCL for
            // GSM, OLR for CDMA); any other text selects MAN.
            gpib.Control("CONF:" + cmd.Sign + ":RFS:ENPM {0}", mode.Trim().ToUpper() == "AUTO" ? cmd.EnpAuto : "MAN");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        private ReturnInfo SetENP2G(Cmd2G cmd, double enp)
        {
            gpib.Control("CONF:" + cmd.Sign + ":RFS:ENP {0}", enp);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 频带: GSM "GSM850" -> G085, "GSM900" -> G09, "DCS1800" -> G18, "PCS1900" -> G19; CDMA2000 "BC0" -> BC0 (取名称中的数字)
        /// </summary>
        private ReturnInfo SetBand2G(Cmd2G cmd, string band)
        {
            // Keeps only the digits: "GSM850" gives "850", mapped to G085; "GSM900" gives "900",
            // three digits, so G09; "DCS1800" gives "1800", first two digits, so G18; for CDMA
            // "BC0" parses to 0, giving BC0.
            string number = new string(band.Where(char.IsDigit).ToArray());
            // A name without digits is rejected before any command is sent.
            if (number.Length == 0)
                return new ReturnInfo(false, 0, "Unknown band " + band);
            gpib.Control(cmd.Band + " {0}", cmd == cdma ? "BC" + int.Parse(number) : number == "850" ? "G085" : number.Length == 3 ? "G0" + number[0] : "G" + number.Substring(0, 2));
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 测试 TRP 的环境: 小区功率与期望功率取测试值
        /// </summary>
        private ReturnInfo SetTRPEnv2G(Cmd2G cmd, int timeout)
        {
            // Keeps the timeout for ReadTrp2G; in AUTO mode no ENP value is sent.
            powerTimeout2G = timeout;
            SetENPMode2G(cmd, inLevelModeTest2G);
            if (inLevelModeTest2G.Trim().ToUpper() != "AUTO")
                SetENP2G(cmd, inLevelTest2G);
            // Only the cell-level readback decides the result, since the ENP helpers always return
            // success.
            return SetAndCheck2G(cmd.Level, cellPowerTest2G);
        }

        private ReturnInfo SetTISEnv2G(Cmd2G cmd, int timeout)
        {
            // Used both for ReadErrorRate2G's local wait and as the meter's own error-rate
            // timeout.
            testTimeout2G = timeout;
            gpib.Control("CONF:" + cmd.Rate + ":TOUT {0}", timeout);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 未连接时发起呼叫并等待连接
        /// </summary>
        private ReturnInfo ToConnectDUT2G(Cmd2G cmd)
        {
            // A DUT that is already connected skips the call, so repeated captures do not redial.
            if (gpib.Collect(cmd.State, out string state) && state.ToUpper() == cmd.Connected)
                return new ReturnInfo(true);
            gpib.Control(cmd.Call + " CONN");
            ReturnInfo ret = new OverTime().RoundRobinCheck(() =>
                gpib.Collect(cmd.State, out state) && state.ToUpper() == cmd.Connected ? 1 : 0, timeout, 500);
            return ret.isOK ? ret : new ReturnInfo(false, 0, "is disconnect");
        }

        private ReturnInfo DataCapture2G(Cmd2G cmd, EnumModeType type, out double value)
        {
            value = double.NaN;
            // Every capture first makes sure a call is up; on failure value stays NaN.
            ReturnInfo ret = ToConnectDUT2G(cmd);
            if (!ret.isOK)
                return ret;
            switch (type)
            {
                case EnumModeType.TRP:
                    return ReadTrp2G(cmd, out value);
                case EnumModeType.TIS:
                    // search2G picks each cell level and frame count and calls ReadErrorRate2G for
                    // it; value receives the search result.
                    ret = search2G.Search((double level, int frames, out double rate) => ReadErrorRate2G(cmd, level, frames, out rate), out value);
                    // Puts the cell back at the connection power whatever the search returned; the
                    // result of this restore is not checked.
                    SetAndCheck2G(cmd.Level, cellPowerConnect2G);
                    return ret;
                default:
                    return new ReturnInfo(false, 0, "test type error");
            }
        }

        /// <summary>
        /// UE 发射功率; 过载或欠载时按自适应步长修正期望功率后重测, 直到超时
        /// </summary>
        private ReturnInfo ReadTrp2G(Cmd2G cmd, out double power)
        {
            // Each read starts again from the test ENP, so corrections from an earlier read are
            // not carried over.
            double enp = inLevelTest2G;
            double result = double.NaN;
            // Each poll reads the averaged power result; the lambda returns 1 only for an OK code
            // with a parsable third field, otherwise 0, until powerTimeout2G runs out.
            ReturnInfo ret = new OverTime().RoundRobinCheck(() =>
            {
                if (!gpib.Collect(cmd.Power, out string text))
                    return 0;
                string[] arr = text.Split(',');
                // Fewer than three fields or a non-integer first field counts as a failed poll.
                if (arr.Length < 3 || !int.TryParse(arr[0], out int reliability))
                    return 0;
                switch ((CMW500Reliability)reliability)
                {
                    case CMW500Reliability.OK:
                        return double.TryParse(arr[2], NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? 1 : 0;
                    // Example: with test ENP 20 and step 3, two high readings send 23 and then 26
                    // before the next polls; low readings step down the same way.
                    case CMW500Reliability.BAD_UE_POWER_HIGH:
                        SetENP2G(cmd, enp += enpAdaptStep2G);
                        break;
                    case CMW500Reliability.BAD_UE_POWER_LOW:
                        SetENP2G(cmd, enp -= enpAdaptStep2G);
                        break;
                }
                // Other reliability codes simply poll again without changing ENP.
                return 0;
            }, powerTimeout2G * 1000, 50);
            // power stays NaN when no OK reading arrived before the timeout.
            power = result;
            return ret.isOK ? ret : new ReturnInfo(false, 0, "timeout! result is unreliable");
        }

        /// <summary>
        /// 在小区功率 level 下测一次误码 (帧) 率 (%)
        /// </summary>
        private ReturnInfo ReadErrorRate2G(Cmd2G cmd, double level, int frames, out double rate)
        {
            rate = double.NaN;
            // The level is written and read back first; a failed check stops before any
            // measurement.
            ReturnInfo ret = SetAndCheck2G(cmd.Level, level);
            if (!ret.isOK)
                return ret;
            // frames sets the statistic count for this run; the measurement is then started and
            // polled until its state reads RDY.
            gpib.Control("CONF:" + cmd.Rate + ":SCO {0}", frames);
            gpib.Control(cmd.RateInit);
            ret = new OverTime().RoundRobinCheck(() => gpib.Collect(cmd.RateState, out string state) && state.ToUpper() == "RDY" ? 1 : 0, testTimeout2G * 1000, 50);
            if (!ret.isOK)
                return new ReturnInfo(false, 0, "Error rate measurement timeout.");
            // A failed query gives an empty array, which falls into the error return below.
            string[] arr = gpib.Collect("FETC:" + cmd.Rate + "?", out string text) ? text.Split(',') : new string[0];
            // The first field must be exactly "0" and the second a parsable number; for example
            // "0,2.5" gives rate 2.5.
            if (arr.Length < 2 || arr[0] != "0" || !double.TryParse(arr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rate))
                return new ReturnInfo(false, 0, "Failed to read the error rate.");
            return new ReturnInfo(true);
        }

        #endregion

        #region GSM

        public ReturnInfo TurnOnSignalGsm() => SetSignal2G(gsmCs, "ON");

        public ReturnInfo TurnOffSignalGsm() => SetSignal2G(gsmCs, "OFF");

        public ReturnInfo SetPortGsm(string rfInputRX, string rfOutputTX) => SetPort2G(gsmCs, rfInputRX, rfOutputTX);

        public ReturnInfo SetBandGsm(string band) => SetBand2G(gsmCs, band);

        public ReturnInfo SetBroadcastChannelGsm(int channel) => SetAndCheck2G(gsmCs.BroadcastChannel, channel);

        public ReturnInfo SetPMaxGsm(double pcl)
        {
            // The PCL is truncated to an integer, so 5.7 sends 5.
            gpib.Control("CONF:GSM:SIGN1:RFS:PCL:TCH:CSW {0}", (int)pcl);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 电路交换连接: 测试环回 C (BER), 关闭 DTX
        /// </summary>
        public ReturnInfo SetCommonParaGsm()
        {
            gpib.Control("CONF:GSM:SIGN1:CONN:CSW:LOOP C");
            gpib.Control("CONF:GSM:SIGN1:CONN:CSW:DTX OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetOffsetGsm(double attIn, double attOut) => SetOffset2G(gsmCs, attIn, attOut);

        public ReturnInfo SetENPModeGsm(string mode) => SetENPMode2G(gsmCs, mode);

        public ReturnInfo SetENPGsm(double enp) => SetENP2G(gsmCs, enp);

        /// <summary>
        /// 测量 (Multi Evaluation) 的期望功率
        /// </summary>
        public ReturnInfo SetInputLevelGsm(double level)
        {
            gpib.Control("CONF:GSM:MEAS1:RFS:ENP {0}", level);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetCTSTxPowerGsm(double power)
        {
            // Also becomes the power that DataCapture2G restores after a TIS search.
            cellPowerConnect2G = power;
            return SetAndCheck2G(gsmCs.Level, power);
        }

        /// <summary>
        /// 测量与信令合用 (组合信令路径), 单次测量
        /// </summary>
        public ReturnInfo SetMeasEnvGsm()
        {
            gpib.Control("ROUT:GSM:MEAS1:SCEN:CSP 'GSM Sig1'");
            gpib.Control("CONF:GSM:MEAS1:MEV:REP SING");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetChannelGsm(int channel) => SetAndCheck2G(gsmCs.Channel, channel);

        public ReturnInfo SetTISEnvGsm(int berTimeout) => SetTISEnv2G(gsmCs, berTimeout);

        public ReturnInfo SetTRPEnvGsm(int timeout) => SetTRPEnv2G(gsmCs, timeout);

        public ReturnInfo DataCaptureGsm(EnumModeType type, out double value) => DataCapture2G(gsmCs, type, out value);

        /// <summary>
        /// UE 上报的接收电平 (dBm); delay (ms) 后读, 直到 timeout (ms)
        /// </summary>
        public ReturnInfo ReadRPCIGsm(int timeout, int delay, out double rssi) => MeterCommand.ReadRxLevel(gpib, "SENS:GSM:SIGN1:RREP:RXL?", timeout, delay, out rssi);

        public ReturnInfo CloseParaGsm()
        {
            // Disconnects only the circuit-switched call; the packet call action is not sent here.
            gpib.Control(gsmCs.Call + " DISC");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Same as TurnOffSignalGsm: switches the GSM cell off and waits for the readback.
        /// </summary>
        public ReturnInfo PowerOffGsm() => TurnOffSignalGsm();

        #endregion

        #region GPRS/EGPRS

        private ReturnInfo SetPacketPara(string level)
        {
            // level is the TBF level text ("GPRS" or "EGPRS"); the slot counts and coding scheme
            // come from InitParamGprs.
            gpib.Control("CONF:GSM:SIGN1:CONN:PSW:TLEV {0}", level);
            gpib.Control("CONF:GSM:SIGN1:CONN:PSW:SERV TMB");
            gpib.Control("CONF:GSM:SIGN1:CONN:PSW:MSL {0},{1}", multislotDown, multislotUp);
            gpib.Control("CONF:GSM:SIGN1:CONN:PSW:CSCH {0}", codingScheme.Replace("-", string.Empty));
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetCommonParaGprs() => SetPacketPara("GPRS");

        public ReturnInfo SetCommonParaEgprs() => SetPacketPara("EGPRS");

        /// <summary>
        /// Packet and circuit modes share the GSM measurement, so this writes the same measurement
        /// expected power.
        /// </summary>
        public ReturnInfo SetUplinkLevelGprs(double level) => SetInputLevelGsm(level);

        public ReturnInfo SetMeasParaGprs()
        {
            // Sets the combined-path single-shot measurement first, then matches the measured slot
            // count to the uplink slots.
            SetMeasEnvGsm();
            gpib.Control("CONF:GSM:MEAS1:MEV:MSL {0}", multislotUp);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Uses the packet table, so connection checks look for TBF instead of CEST.
        /// </summary>
        public ReturnInfo SetTISEnvGprs(int berTimeout) => SetTISEnv2G(gsmPs, berTimeout);

        public ReturnInfo SetTRPEnvGprs(int timeout) => SetTRPEnv2G(gsmPs, timeout);

        public ReturnInfo DataCaptureGprs<T>(EnumModeType type, ref T value)
        {
            // Only double is supported; for any other T, value is left unchanged and nothing is
            // measured.
            if (typeof(T) != typeof(double))
                return new ReturnInfo(false, 0, "T is not double");
            ReturnInfo ret = DataCapture2G(gsmPs, type, out double result);
            // Boxing through object lets the generic T take the double; on a failed capture it is
            // NaN.
            value = (T)(object)result;
            return ret;
        }

        #endregion

        #region CDMA2000

        public ReturnInfo TurnOnSignalCdma2k() => SetSignal2G(cdma, "ON");

        public ReturnInfo TurnOffSignalCdma2k() => SetSignal2G(cdma, "OFF");

        public ReturnInfo SetPortCdma2k(string rfInputRX, string rfOutputTX) => SetPort2G(cdma, rfInputRX, rfOutputTX);

        /// <summary>
        /// 业务: 基本信道 (FCH) 的 FER 测量用环回业务
        /// </summary>
        public ReturnInfo SetCommonParaCdma2k()
        {
            // Makes the FER measurement single-shot, so each ReadErrorRate2G run ends on its own.
            gpib.Control("CONF:CDMA:SIGN1:RXQ:FERF:REP SING");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetBandCdma2k(string band) => SetBand2G(cdma, band);

        public ReturnInfo SetBroadcastChannelCdma2k(int registerChannel) => SetAndCheck2G(cdma.BroadcastChannel, registerChannel);

        public ReturnInfo SetOffsetCdma2k(double attIn, double attOut) => SetOffset2G(cdma, attIn, attOut);

        public ReturnInfo SetENPModeCdma2k(string mode) => SetENPMode2G(cdma, mode);

        public ReturnInfo SetENPCdma2k(double enp) => SetENP2G(cdma, enp);

        public ReturnInfo SetCTSTxPowerCdma2k(double power)
        {
            // Like the GSM setter, this overwrites the shared connection power that any later TIS
            // search restores to.
            cellPowerConnect2G = power;
            return SetAndCheck2G(cdma.Level, power);
        }

        public ReturnInfo SetMccParam(int mcc)
        {
            gpib.Control("CONF:CDMA:SIGN1:NETW:SYST:MCC {0}", mcc);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetChannelCdma2k(int channel) => SetAndCheck2G(cdma.Channel, channel);

        public ReturnInfo SetTRPEnvCdma2k(int timeout) => SetTRPEnv2G(cdma, timeout);

        public ReturnInfo SetTISEnvCdma2k(int ferTimeout) => SetTISEnv2G(cdma, ferTimeout);

        /// <summary>
        /// The incoming ref value is ignored because DataCapture2G overwrites it, with NaN on
        /// failure.
        /// </summary>
        public ReturnInfo DataCaptureCdma2k(EnumModeType type, ref double value) => DataCapture2G(cdma, type, out value);

        #endregion
    }
}
