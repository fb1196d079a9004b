/*
 * Drives an Anritsu 5G NR signalling tester through a GPIBNetwork, mostly with one write per
 * method that returns the write result without read-back. Call control keeps connect-time input
 * and output levels, which TurnOnCall and OptimizePage apply again. ReadEirp and ReadBLER set test
 * levels, trigger one sweep synchronised by *OPC? under a temporary GPIB timeout, and then query
 * the result. RfSlot and Trx are only stored, and are used when SetTXOut builds its command.
 */
using System.Diagnostics;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8000a;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8000a.Function;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8000A
{
    /// <summary>
    /// Anritsu MT8000A: 5G NR 小区的信令与测量.
    /// 呼叫 (CALLPROC/CALLSA/CALLSO/CALLSTAT?), 电平 (ILVL/OLVL), 信道, RB 与测量 (SWP, POWER?, BLER?) 的命令与 MT8821C 相同,
    /// 故 NSA 系统也用本类驱动 MT8821C 上的 LTE 锚点小区.
    /// </summary>
    public class Anritsu8000A : IAnritsu8000a, IAnritsu8000aSA
    {
        public const string DeviceID = "7f447e03c37b43a2a76abb9e6ef069ab";

        /// <summary>
        /// CALLSTAT? 的通信 (已接通) 状态
        /// </summary>
        public const int CallConnected = 6;

        /// <summary>
        /// Owned by this instance; every command goes through it, and Sweep changes its Timeout
        /// only for the duration of one query.
        /// </summary>
        private readonly GPIBNetwork gpib = new GPIBNetwork();

        /// <summary>
        /// 等待接通的超时 (ms)
        /// </summary>
        public int timeout = 12000;

        /// <summary>
        /// Connect-time levels in dBm plus slot and TRX numbers, all changed only through the
        /// write-only properties below.
        /// </summary>
        private double connectInputPower = 0;
        private double connectOutputPower = -50;
        private int rfSlot = 1;
        private int trx = 1;

        public string GetDeviceID()
        {
            return DeviceID;
        }

        public bool ConnStandard
        {
            // Each read sends a CALLSTAT? query, and assignments are ignored.
            get { return IsConnected().isOK; }
            set { }
        }

        /// <summary>
        /// Write-only. The value is used the next time TurnOnCall or OptimizePage runs, not
        /// immediately.
        /// </summary>
        public double ConnectInputPower { set { connectInputPower = value; } }

        public double ConnectOutputPower { set { connectOutputPower = value; } }

        public Anritsu8820LTETPC TpcMode { get; set; } = Anritsu8820LTETPC.AUTO;

        /// <summary>
        /// 组网方式, 设置时即写入仪表
        /// </summary>
        public FR5GMode nRMode { set { gpib.Control("NRMODE {0}", value); } }

        /// <summary>
        /// Stored only. SetTXOut reads both values, so they must be set before it is called.
        /// </summary>
        public int RfSlot { set { rfSlot = value; } }

        public int Trx { set { trx = value; } }

        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            return gpib.Open(address);
        }

        public ReturnInfo Dispose()
        {
            return gpib.Close();
        }

        public ReturnInfo Initialize()
        {
            // Sends nothing and always reports success.
            return new ReturnInfo(true);
        }

        #region 小区设置
        /// <summary>
        /// 改小区参数前停止呼叫处理
        /// </summary>
        public ReturnInfo BeforeSetSignalInfo()
        {
            return gpib.Control("CALLPROC OFF");
        }

        /// <summary>
        /// 切到基本测量画面, 之后的测量命令作用于它
        /// </summary>
        public ReturnInfo Active()
        {
            return gpib.Control("SCRSEL FMEAS");
        }

        public ReturnInfo SetDuplexMode(string mode)
        {
            // The mode is upper-cased, so "fdd" is sent as FDD.
            return gpib.Control("DUPLEXMODE {0}", mode.ToUpper());
        }

        public ReturnInfo SetBand(int band)
        {
            return gpib.Control("BAND {0}", band);
        }

        public ReturnInfo SetBandwidth(double bandwidth)
        {
            // The value is followed by an MHZ suffix, so 20 is sent as BANDWIDTH 20MHZ.
            return gpib.Control("BANDWIDTH {0}MHZ", bandwidth);
        }

        public ReturnInfo SetUplinkMode(Anritsu8820LTETPC mode)
        {
            return gpib.Control("TPCPAT {0}", mode);
        }

        public ReturnInfo SetMCC(string mcc)
        {
            return gpib.Control("MCC {0}", mcc);
        }

        public ReturnInfo SetMNC(string mnc)
        {
            return gpib.Control("MNC {0}", mnc);
        }

        public ReturnInfo SetAuth(string authentication)
        {
            return gpib.Control("AUTHENT {0}", authentication);
        }

        public ReturnInfo SetKeyK(string key)
        {
            return gpib.Control("AUTHEN_KEYALL {0}", key);
        }

        public ReturnInfo SetOPC(string opc)
        {
            return gpib.Control("AUTHEN_OPC {0}", opc);
        }

        public ReturnInfo SetIntegrity(string algorithm)
        {
            return gpib.Control("INTEGRITY {0}", algorithm);
        }

        /// <summary>
        /// UE 最大发射功率; 为 null 时关闭限制
        /// </summary>
        public ReturnInfo SetpMax(int? pmax)
        {
            // null becomes the text OFF, and a value such as 23 is sent as PMAX 23.
            return gpib.Control("PMAX {0}", pmax?.ToString() ?? "OFF");
        }

        public ReturnInfo SetChannelsetMode(string mode)
        {
            return gpib.Control("CHSETMODE {0}", mode);
        }

        public ReturnInfo SetCoresetSymbol(string symbol)
        {
            return gpib.Control("CORESET_SYMBOL {0}", symbol);
        }

        public ReturnInfo SetCoresetRB(string rb)
        {
            return gpib.Control("CORESET_RB {0}", rb);
        }

        public ReturnInfo SetCCEIdxType(string type)
        {
            return gpib.Control("CCEIDX_ALLOC {0}", type);
        }

        public ReturnInfo SetUIAntPortDci(double value)
        {
            return gpib.Control("ULANTPORT_DCI {0}", value);
        }

        /// <summary>
        /// 下行射频输出端口 (所在的 RF 槽与 TRX 取自 RfSlot, Trx)
        /// </summary>
        public ReturnInfo SetTXOut(AnritsuRFOut rfOut)
        {
            // With the defaults this is TXOUT 1,1 followed by the output port.
            return gpib.Control("TXOUT {0},{1},{2}", rfSlot, trx, rfOut);
        }

        public ReturnInfo SetDLSCS(int scs, string carrier)
        {
            // The subcarrier spacing is given in kHz, e.g. 30 is sent as DLSCS 30KHZ followed by
            // the carrier.
            return gpib.Control("DLSCS {0}KHZ,{1}", scs, carrier);
        }

        /// <summary>
        /// 外部损耗: 上行, 以及所选输出端口的下行 (MAIN: DLEXTLOSS, AUX: AUEXTLOSS)
        /// </summary>
        public ReturnInfo SetExtLoss(AnritsuRFOut rfOut, double ulLoss, double dlLoss)
        {
            // The results of EXTLOSSW and ULEXTLOSS are not checked; only the final downlink
            // write's result is returned. AUX selects AUEXTLOSS, and any other output selects
            // DLEXTLOSS.
            gpib.Control("EXTLOSSW ON");
            gpib.Control("ULEXTLOSS {0}", ulLoss);
            return gpib.Control(rfOut == AnritsuRFOut.AUX ? "AUEXTLOSS {0}" : "DLEXTLOSS {0}", dlLoss);
        }

        /// <summary>
        /// 仪表的输入电平 (UE 的期望发射功率, dBm)
        /// </summary>
        public ReturnInfo SetInputPower(int level)
        {
            return gpib.Control("ILVL {0}", level);
        }

        /// <summary>
        /// 仪表的输出电平 (下行, dBm)
        /// </summary>
        public ReturnInfo SetOutputPower(int level)
        {
            return gpib.Control("OLVL {0}", level);
        }
        #endregion

        #region 测试点
        /// <summary>
        /// 设置信道; 上行与 SSB 信道为 0 时随下行
        /// </summary>
        public ReturnInfo SetChannel5G(int dlChannel, int ulChannel, int ssbChannel)
        {
            // An uplink or SSB channel of 0 or less sends nothing for that item. DLCHAN is sent
            // last, and its result is returned.
            if (ulChannel > 0) gpib.Control("ULCHAN {0}", ulChannel);
            if (ssbChannel > 0) gpib.Control("SSBCHAN {0}", ssbChannel);
            return gpib.Control("DLCHAN {0}", dlChannel);
        }

        public ReturnInfo SetScheduleType(string type)
        {
            return gpib.Control("SCHEDULING {0}", type);
        }

        public ReturnInfo SetDlRB(int rbSize, int rbStart, string mcsTable, int mcs, int aggLevel)
        {
            // Downlink and uplink share SetRB, and the DL or UL prefix forms headers such as
            // DLRB_START and ULRMC_RB.
            return SetRB("DL", rbSize, rbStart, mcsTable, mcs, aggLevel);
        }

        public ReturnInfo SetUlRB(int rbSize, int rbStart, string mcsTable, int mcs, int aggLevel)
        {
            return SetRB("UL", rbSize, rbStart, mcsTable, mcs, aggLevel);
        }

        /// <summary>
        /// 设置一个方向的 RB; mcsTable 为 null 时只设 RB (LTE 锚点)
        /// </summary>
        private ReturnInfo SetRB(string link, int rbSize, int rbStart, string mcsTable, int mcs, int aggLevel)
        {
            // A non-null table sends MCS table, IMCS and aggregation level before RB start and
            // size. Only the final RMC_RB write's result is returned.
            if (mcsTable != null)
            {
                gpib.Control(link + "MCS_TABLE {0}", mcsTable);
                gpib.Control(link + "IMCS {0}", mcs);
                gpib.Control(link + "AGGLVL {0}", aggLevel);
            }
            gpib.Control(link + "RB_START {0}", rbStart);
            return gpib.Control(link + "RMC_RB {0}", rbSize);
        }

        /// <summary>
        /// TRP: 功率测量, 平均 count 次
        /// </summary>
        public ReturnInfo SetTRPEnv(int count)
        {
            // BLER measurement is turned off before power measurement is turned on, and SetTISEnv
            // does the reverse, so one measurement kind is active at a time.
            gpib.Control("BLER_MEAS OFF");
            gpib.Control("PWR_AVG {0}", count);
            return gpib.Control("PWR_MEAS ON");
        }

        /// <summary>
        /// TIS: 误块率测量, 平均 count 次; earlyDecide 为提前判定
        /// </summary>
        public ReturnInfo SetTISEnv(int count, bool earlyDecide)
        {
            gpib.Control("PWR_MEAS OFF");
            gpib.Control("BLER_AVG {0}", count);
            gpib.Control("BLER_EARLY {0}", earlyDecide ? "ON" : "OFF");
            return gpib.Control("BLER_MEAS ON");
        }
        #endregion

        #region 呼叫与测量
        /// <summary>
        /// 以接通电平打开输出并开始呼叫处理
        /// </summary>
        public ReturnInfo TurnOnCall()
        {
            // The connect-time levels are applied before LVL ON and CALLPROC ON. Only the CALLPROC
            // result is returned.
            gpib.Control("ILVL {0}", connectInputPower);
            gpib.Control("OLVL {0}", connectOutputPower);
            gpib.Control("LVL ON");
            return gpib.Control("CALLPROC ON");
        }

        public ReturnInfo TurnOffCall()
        {
            // The call is released before output is turned off, and only the second result is
            // returned.
            gpib.Control("CALLSO");
            return gpib.Control("LVL OFF");
        }

        public ReturnInfo StartCall()
        {
            // Reconnect sends TurnOnCall before this when the call is not connected.
            return gpib.Control("CALLSA");
        }

        public ReturnInfo IsConnected()
        {
            // A failed query and any state other than CallConnected are both reported as not
            // connected; the latter includes the state in the message.
            if (!gpib.Collect("CALLSTAT?", out int state))
                return new ReturnInfo(false, 0, "query error");
            return state == CallConnected ? new ReturnInfo() : new ReturnInfo(false, 0, "Call state " + state);
        }

        /// <summary>
        /// 未接通时以接通电平开启呼叫处理并发起呼叫, 在 timeout 内等待接通
        /// </summary>
        public ReturnInfo Reconnect()
        {
            ReturnInfo ret = IsConnected();
            // The clock starts before TurnOnCall and StartCall, so their time counts against
            // timeout. Polling every 500 ms means the default 12000 ms allows roughly 24 checks.
            // If the call is already connected, nothing is sent and the first check is returned.
            Stopwatch watch = Stopwatch.StartNew();
            if (!ret.isOK)
            {
                TurnOnCall();
                StartCall();
            }
            while (!ret.isOK && watch.ElapsedMilliseconds < timeout)
            {
                CommonFunction.DoBusyWait(500);
                ret = IsConnected();
            }
            return ret;
        }

        /// <summary>
        /// 灵敏度搜索结束后恢复接通电平, 保持呼叫
        /// </summary>
        public ReturnInfo OptimizePage()
        {
            // Only the two levels are written again; call processing and output are left as they
            // are.
            gpib.Control("ILVL {0}", connectInputPower);
            return gpib.Control("OLVL {0}", connectOutputPower);
        }

        /// <summary>
        /// 在给定电平下测一次 UE 发射功率 (dBm)
        /// </summary>
        public ReturnInfo ReadEirp(double inputPower, double outputPower, ref double eirp)
        {
            // The measurement uses the instance timeout for its sweep, while ReadBLER takes its
            // own timeout.
            ReturnInfo ret = Sweep(inputPower, outputPower, timeout);
            if (!ret.isOK) return ret;
            return gpib.Collect("POWER? AVG", out eirp) ? new ReturnInfo() : new ReturnInfo(false, 0, "read power error");
        }

        /// <summary>
        /// 在给定下行电平下测 packets 个 (子帧) 的误块率 (%); isBLER 为 false 时取吞吐量损失 (%)
        /// </summary>
        public ReturnInfo ReadBLER(int packets, bool isBLER, int timeout, double inputPower, double outputPower, ref double bler)
        {
            // The sample count is written before the sweep so it applies to this measurement.
            gpib.Control("BLER_SAMPLE {0}", packets);
            ReturnInfo ret = Sweep(inputPower, outputPower, timeout);
            if (!ret.isOK) return ret;
            if (!gpib.Collect(isBLER ? "BLER?" : "TPUT?", out double value))
                return new ReturnInfo(false, 0, "read BLER error");
            // When isBLER is false, the loss is 100 minus the TPUT? reading, so 97.5 gives 2.5.
            bler = isBLER ? value : 100 - value;
            return new ReturnInfo();
        }

        /// <summary>
        /// 设电平, 做一次单次测量并在 sweepTimeout (ms) 内等它完成
        /// </summary>
        private ReturnInfo Sweep(double inputPower, double outputPower, int sweepTimeout)
        {
            gpib.Control("ILVL {0}", inputPower);
            gpib.Control("OLVL {0}", outputPower);
            // The GPIB timeout is raised to sweepTimeout only around SWP;*OPC?, whose reply
            // arrives when the sweep ends, and the old value is restored before the result is
            // judged. Success requires the reply to read exactly 1.
            int old = gpib.Timeout;
            gpib.Timeout = sweepTimeout;
            bool done = gpib.Collect("SWP;*OPC?", out int complete) && complete == 1;
            gpib.Timeout = old;
            return done ? new ReturnInfo() : new ReturnInfo(false, 0, "measurement timeout");
        }
        #endregion
    }
}
