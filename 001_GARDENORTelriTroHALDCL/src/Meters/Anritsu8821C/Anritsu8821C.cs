/*
 * Drives an Anritsu signalling tester for GSM, GPRS, EGPRS and CDMA2000 through a GPIBNetwork;
 * per-system public methods mostly forward to shared private helpers. SwitchTestSystem stores the
 * system, and Rate uses it to pick BER or FER commands, defaulting to BER. InitParam loads the
 * levels and the SensitivitySearch settings. DataCapture reconnects the call, then either reads TX
 * power with input-level adaptation or runs the search with ReadErrorRate, restoring the connect
 * cell power afterwards. Numeric levels and channels are verified by read-back; text settings are
 * written only when non-blank.
 */
using System.Collections.Generic;
using System.Globalization;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.DCL.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8821C
{
    /// <summary>
    /// Anritsu MT8821C 综测仪: GSM, GPRS, EGPRS, CDMA2000 信令, TRP (UE 发射功率), TIS (按 BER 或 FER 搜索灵敏度)
    /// </summary>
    public class Anritsu8821C : IMeter, IAnritsu8821cGprs, IAnritsu8821cEgprs, IAnritsu8821cCdma2k
    {
        public const string DeviceID = "e71d3869b1a24932b6a28777a8184b35";
        public string GetDeviceID()
        {
            return DeviceID;
        }

        /// <summary>
        /// 呼叫状态 (CALLSTAT?): 通话中
        /// </summary>
        public const int CallConnected = 6;

        private GPIBNetwork gpib = null;

        /// <summary>
        /// 切换制式, 建立呼叫的超时 (ms)
        /// </summary>
        public int timeout = 30000;

        /// <summary>
        /// 当前制式: GSM, GPRS, EGPRS, CDMA2K
        /// </summary>
        private string system = "GSM";

        /// <summary>
        /// cellPowerConnect is restored after a TIS search. inLevelTest and cellPowerTest are the
        /// levels used for TRP. selfAdaptStep is the allowed gap in dB between measured power and
        /// input level in ReadTrp.
        /// </summary>
        private double cellPowerConnect = -60;
        private double inLevelTest = 20;
        private double cellPowerTest = -60;
        private int selfAdaptStep = 3;

        /// <summary>
        /// 误码率与功率测量的超时 (s)
        /// </summary>
        private int testTimeout = 10;
        /// <summary>
        /// Given in seconds like testTimeout, and converted by Sweep, which multiplies by 1000.
        /// </summary>
        private int powerTimeout = 10;
        private readonly SensitivitySearch search = new SensitivitySearch();

        /// <summary>
        /// A plain stored flag here; nothing in this class reads or sets it.
        /// </summary>
        public bool ConnStandard { get; set; }

        public Anritsu8821C()
        {
            // One GPIBNetwork per instance, created before Connect opens it.
            gpib = new GPIBNetwork();
        }

        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            if (!gpib.Open(address).isOK)
                return new ReturnInfo(false, 903005, "trans0531");

            return new ReturnInfo(true);
        }

        public ReturnInfo Dispose()
        {
            return gpib.Close();
        }

        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true);
        }

        #region 各制式共用

        /// <summary>
        /// 误码率测量: CDMA2000 为误帧率 (FER), 其余为误码率 (BER)
        /// </summary>
        private string Rate
        {
            // Each measurement header is built from this, e.g. BER_SAMPLE or FER_SAMPLE, so it
            // follows the last SwitchTestSystem call.
            get { return system == "CDMA2K" ? "FER" : "BER"; }
        }

        public ReturnInfo SwitchTestSystem(string system)
        {
            // The system is stored upper-cased, so "egprs" becomes EGPRS. Anything other than
            // CDMA2K selects the GSM application, and SYSSEL? is re-queried until it reads that
            // application back or timeout expires.
            this.system = system.ToUpper();
            string application = this.system == "CDMA2K" ? "CDMA2K" : "GSM";
            gpib.Control("SYSSEL {0}", application);
            ReturnInfo ret = new OverTime().RoundRobinCheck(() => gpib.Collect("SYSSEL?", out string value) && value.ToUpper() == application ? 1 : 0, timeout, 500);
            if (!ret.isOK)
                return new ReturnInfo(false, 0, "Failed to switch the test system to " + system);
            if (application == "GSM")
                gpib.Control("PKTMODE {0}", this.system == "GSM" ? "OFF" : this.system);
            return ret;
        }

        private ReturnInfo Preset()
        {
            gpib.Control("PRESET");
            // Completes when *OPC? returns 1 within timeout ms; otherwise the polling result
            // reports failure.
            return new OverTime().RoundRobinCheck(() => gpib.Collect("*OPC?", out int complete) && complete == 1 ? 1 : 0, timeout, 500);
        }

        /// <summary>
        /// 有值时才设置
        /// </summary>
        private ReturnInfo SetText(string header, string value)
        {
            // Null or blank values send nothing and report failure. SetPorts and the SetCommPara
            // methods ignore that result, so an empty setting is skipped and the sequence
            // continues.
            if (string.IsNullOrWhiteSpace(value))
                return new ReturnInfo(false);
            gpib.Control(header + " {0}", value.Trim());
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// All numeric writes that take this path are retried and confirmed by read-back in
        /// MeterCommand.
        /// </summary>
        private ReturnInfo SetAndCheck(string header, double value) => MeterCommand.SetAndCheck(gpib, header, value);

        public ReturnInfo SetAuth(string authentication) => SetText("AUTHENT", authentication);

        public ReturnInfo SetKey(string securityKey) => SetText("AUTHKEY", securityKey);

        public ReturnInfo SetInputLevel(double level) => SetAndCheck("ILVL", level);

        public ReturnInfo SetCTSTxPower(double power) => SetAndCheck("OLVL", power);

        /// <summary>
        /// Only stores values; nothing is sent to the instrument until the TRP or TIS paths use
        /// them.
        /// </summary>
        public ReturnInfo InitParam(double inLevelConnect, double cellPowerConnect, double inLevelTest, double cellPowerTest, int minFrames, int maxFrames,
            double initSearchPower, double searchStep, double searchPrecision, double riskThreshold, double threshold, int testTimeout, int selfAdaptStep)
        {
            this.cellPowerConnect = cellPowerConnect;
            this.inLevelTest = inLevelTest;
            this.cellPowerTest = cellPowerTest;
            this.testTimeout = testTimeout;
            this.selfAdaptStep = selfAdaptStep;
            search.minFrames = minFrames;
            search.maxFrames = maxFrames;
            search.initSearchPower = initSearchPower;
            search.searchStep = searchStep;
            search.searchPrecision = searchPrecision;
            search.riskThreshold = riskThreshold;
            search.threshold = threshold;
            return new ReturnInfo(true);
        }

        private ReturnInfo SetOffset(double attIn, double attOut)
        {
            gpib.Control("ULEXTLOSS {0}", attIn);
            gpib.Control("DLEXTLOSS {0}", attOut);
            // Both loss values are written before EXTLOSSW COMMON; none of the three write results
            // is checked.
            gpib.Control("EXTLOSSW COMMON");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 下行 (仪表输出) 与上行 (仪表输入) 端口, 如 MAIN, AUX
        /// </summary>
        private void SetPorts(string dlPort, string ulPort)
        {
            // Downlink is set before uplink, and a blank port name leaves that port unchanged.
            SetText("OUTPORT", dlPort);
            SetText("INPORT", ulPort);
        }

        /// <summary>
        /// GPRS/EGPRS 分组参数: 编码方案, 下行与上行时隙数
        /// </summary>
        private ReturnInfo SetPacketPara(string dlPort, string ulPort, string codingScheme, List<object> multislot)
        {
            SetPorts(dlPort, ulPort);
            SetText("CODINGSCHEME", codingScheme);
            // multislot needs at least two entries, downlink then uplink slot counts, so {4, 1}
            // gives MULTISLOT 4,1.
            gpib.Control("MULTISLOT {0},{1}", multislot[0], multislot[1]);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        private ReturnInfo SetTRPEnv(int timeout, int repeat)
        {
            // Stores the timeout in seconds for later sweeps, enables power measurement, and
            // applies the test input level and cell power. Only the cell power check's result is
            // returned.
            powerTimeout = timeout;
            gpib.Control("{0}_MEAS OFF", Rate);
            gpib.Control("PWR_MEAS ON");
            gpib.Control("PWR_AVG {0}", repeat);
            SetInputLevel(inLevelTest);
            return SetCTSTxPower(cellPowerTest);
        }

        private ReturnInfo SetTISEnv(int timeout)
        {
            // Overwrites the error-rate timeout that InitParam may have set; the last of the two
            // calls wins.
            testTimeout = timeout;
            gpib.Control("PWR_MEAS OFF");
            gpib.Control("{0}_MEAS ON", Rate);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 单次测量, 等待测量结束 (MSTAT? 为 0)
        /// </summary>
        private ReturnInfo Sweep(int timeoutSecond)
        {
            gpib.Control("SWP");
            // The timeout is converted to milliseconds, so 10 s becomes 10000 ms, and the
            // measurement is finished when MSTAT? reads 0.
            ReturnInfo ret = new OverTime().RoundRobinCheck(() => gpib.Collect("MSTAT?", out int status) && status == 0 ? 1 : 0, timeoutSecond * 1000, 50);
            return ret.isOK ? ret : new ReturnInfo(false, 0, "Measurement timeout.");
        }

        /// <summary>
        /// 未在通话中时发起呼叫并等待接通
        /// </summary>
        public ReturnInfo Reconnect()
        {
            // An existing connection returns at once, without sending CALLSA.
            if (gpib.Collect("CALLSTAT?", out int state) && state == CallConnected)
                return new ReturnInfo(true);
            gpib.Control("CALLSA");
            ReturnInfo ret = new OverTime().RoundRobinCheck(() => gpib.Collect("CALLSTAT?", out state) && state == CallConnected ? 1 : 0, timeout, 500);
            return ret.isOK ? ret : new ReturnInfo(false, 0, "is disconnect");
        }

        private ReturnInfo DataCapture(EnumModeType type, out double value)
        {
            value = double.NaN;
            // Both TRP and TIS need a live call, so a failed reconnect stops the capture with
            // value left as NaN.
            ReturnInfo ret = Reconnect();
            if (!ret.isOK)
                return ret;
            switch (type)
            {
                case EnumModeType.TRP:
                    return ReadTrp(out value);
                case EnumModeType.TIS:
                    // The cell power is set back to cellPowerConnect whatever the search outcome,
                    // and the search result is returned. The TRP branch does not restore any
                    // level.
                    ret = search.Search(ReadErrorRate, out value);
                    SetCTSTxPower(cellPowerConnect);
                    return ret;
                default:
                    return new ReturnInfo(false, 0, "test type error");
            }
        }

        /// <summary>
        /// UE 发射功率; 与输入电平相差超过自适应步长时, 输入电平取测得的功率后重测
        /// </summary>
        private ReturnInfo ReadTrp(out double power)
        {
            power = double.NaN;
            // Up to three sweeps are made. A reading within selfAdaptStep of the current input
            // level is accepted; otherwise the input level is set to the rounded reading and the
            // sweep is repeated. For example, input 20, step 3, reading 14.6 sets ILVL 15, and a
            // reading of 15.2 is then accepted.
            double level = inLevelTest;
            for (int t = 0; t < 3; t++)
            {
                ReturnInfo ret = Sweep(powerTimeout);
                if (!ret.isOK)
                    return ret;
                if (!gpib.Collect("POWER? AVG", out power))
                    return new ReturnInfo(false, 0, "Failed to read the TX power.");
                if (System.Math.Abs(power - level) <= selfAdaptStep)
                    return new ReturnInfo(true);
                SetInputLevel(level = System.Math.Round(power));
            }
            // After three out-of-range readings, the last power is kept and success is returned
            // with a note in the message.
            return new ReturnInfo(true, 0, "result is unreliable");
        }

        /// <summary>
        /// 在小区功率 level 下测一次误码 (帧) 率 (%)
        /// </summary>
        private ReturnInfo ReadErrorRate(double level, int frames, out double rate)
        {
            rate = double.NaN;
            // Each point first sets the cell power with read-back, so a level the instrument does
            // not confirm stops the search.
            ReturnInfo ret = SetCTSTxPower(level);
            if (!ret.isOK)
                return ret;
            gpib.Control("{0}_SAMPLE {1}", Rate, frames);
            ret = Sweep(testTimeout);
            if (!ret.isOK)
                return ret;
            // The text from BER? PER or FER? PER is parsed with the invariant culture, so a
            // decimal point is accepted whatever the local culture.
            if (!gpib.Collect(Rate + "? PER", out string text) || !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out rate))
                return new ReturnInfo(false, 0, "Failed to read the error rate.");
            return new ReturnInfo(true);
        }

        #endregion

        #region GSM

        public ReturnInfo PresetInstrumentGsm() => Preset();

        public ReturnInfo SetOffsetGsm(double attIn, double attOut) => SetOffset(attIn, attOut);

        public ReturnInfo SetCommParaGsm(string dlPort, string ulPort, string rbwFilter, string loopBackTest, string txLevelforConnecting, string callDrop)
        {
            // Each optional GSM setting is skipped when blank; the method always reports success.
            SetPorts(dlPort, ulPort);
            SetText("RBWFILTER", rbwFilter);
            SetText("LOOPBACK", loopBackTest);
            SetText("MSTXLVL", txLevelforConnecting);
            SetText("CALLDROP", callDrop);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// The channel write is confirmed by read-back; the GPRS, EGPRS and CDMA2000 channel
        /// setters reuse this method.
        /// </summary>
        public ReturnInfo SetChannelGsm(int channel) => SetAndCheck("CHAN", channel);

        public ReturnInfo SetTISEnvGsm(int berTimeout) => SetTISEnv(berTimeout);

        public ReturnInfo SetTRPEnvGsm(int timeout, int repeat) => SetTRPEnv(timeout, repeat);

        public ReturnInfo DataCaptureGsm(EnumModeType type, out double value) => DataCapture(type, out value);

        /// <summary>
        /// UE 上报的接收电平 (dBm); delay (ms) 后读, 直到 timeout (ms)
        /// </summary>
        public ReturnInfo ReadRPCIGsm(int timeout, int delay, out double rssi) => MeterCommand.ReadRxLevel(gpib, "RXLEV?", timeout, delay, out rssi);

        public ReturnInfo CloseParaGsm()
        {
            // The release result is not checked, and success is always returned after a 50 ms
            // wait.
            gpib.Control("CALLSO");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo PowerOffGsm()
        {
            // The output is turned off without checking the write result.
            gpib.Control("LVL OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        #endregion

        #region GPRS/EGPRS

        public ReturnInfo SetBandGprs(string band) => SetText("BAND", band);

        public ReturnInfo SetCommParaGprs(string dlPort, string ulPort, string rbwFilter, string codingScheme, List<object> multislot)
        {
            // GPRS sets the RBW filter before the packet settings; the EGPRS variant skips it.
            SetText("RBWFILTER", rbwFilter);
            return SetPacketPara(dlPort, ulPort, codingScheme, multislot);
        }

        public ReturnInfo SetChannelGprs(int channel) => SetChannelGsm(channel);

        public ReturnInfo SetTISEnvGprs(int berTimeout) => SetTISEnv(berTimeout);

        /// <summary>
        /// GPRS and EGPRS TRP always average a single measurement.
        /// </summary>
        public ReturnInfo SetTRPEnvGprs(int timeout) => SetTRPEnv(timeout, 1);

        public ReturnInfo DataCaptureGsm<T>(EnumModeType type, ref T value)
        {
            // Only T of double is served, and any other type fails before an instrument command is
            // sent. The boxed cast then hands over the result, which is NaN when capture stopped
            // early.
            if (typeof(T) != typeof(double))
                return new ReturnInfo(false, 0, "T is not double");
            ReturnInfo ret = DataCapture(type, out double result);
            value = (T)(object)result;
            return ret;
        }

        public ReturnInfo SetBandEgprs(string band) => SetText("BAND", band);

        public ReturnInfo SetCommParaEgprs(string dlPort, string ulPort, string codingScheme, List<object> multislot) => SetPacketPara(dlPort, ulPort, codingScheme, multislot);

        public ReturnInfo SetChannelEgprs(int channel) => SetChannelGsm(channel);

        public ReturnInfo SetTISEnvEgprs(int berTimeout) => SetTISEnv(berTimeout);

        public ReturnInfo SetTRPEnvEgprs(int timeout) => SetTRPEnv(timeout, 1);

        #endregion

        #region CDMA2000

        public ReturnInfo PresetInstrumentCdma2k() => Preset();

        public ReturnInfo SetBandCdma2k(string band) => SetText("BAND", band);

        public ReturnInfo SetOffsetCdma2k(double attIn, double attOut) => SetOffset(attIn, attOut);

        /// <summary>
        /// 端口, 掉话, 无线配置 (RC), 业务选项 (SO), 系统与网络识别码
        /// </summary>
        public ReturnInfo SetCommonParamCdma2k(string ulPort, string dlPort, string callDrop, string radioConfig, string serviceOption, int sid, int nid)
        {
            // The parameters arrive uplink first and are passed to SetPorts in its downlink-first
            // order.
            SetPorts(dlPort, ulPort);
            SetText("CALLDROP", callDrop);
            SetText("RC", radioConfig);
            SetText("SO", serviceOption);
            // SID and NID are written unconditionally, unlike the blank-checked text settings
            // above.
            gpib.Control("SID {0}", sid);
            gpib.Control("NID {0}", nid);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetChannelCdma2k(int channel) => SetChannelGsm(channel);

        /// <summary>
        /// Uses the stored powerTimeout, which is 10 s unless an earlier SetTRPEnv call changed it.
        /// </summary>
        public ReturnInfo SetTRPEnvCdma2k() => SetTRPEnv(powerTimeout, 1);

        public ReturnInfo SetTISEnvCdma2k(int ferTimeout) => SetTISEnv(ferTimeout);

        /// <summary>
        /// The ref parameter is passed as out, so DataCapture always overwrites value, starting
        /// with NaN.
        /// </summary>
        public ReturnInfo DataCaptureCdma2k(EnumModeType type, ref double value) => DataCapture(type, out value);

        #endregion
    }
}
