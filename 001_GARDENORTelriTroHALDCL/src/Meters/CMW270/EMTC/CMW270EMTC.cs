/*
 * Drives an LTE eMTC signalling tester through the gpib channel. InitTemplate registers named
 * command templates and reads and range-checks its settings from a MeterParameterEMTC model and
 * the parameter store. It then runs a fixed bring-up sequence: Restart, SetBand, SetChannel,
 * SetOffset, SetCommPara, OptimizePage, ToConnectDUT and FinishPage. DataCapture is the measuring
 * entry point: TRP goes through GetEirp, which first corrects the uplink expected power with
 * CorrectUplinkStatus, and TIS goes through GetEis, which runs a three-phase downlink level search
 * built on ReadBLER. OptimizePage applies the connecting settings and FinishPage the measuring
 * settings, and shared fields such as amp, enp, styp and callTmt carry state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.Algorithm.Common;
using System.Threading;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using System.Diagnostics;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.EMTC
{
    /// <summary>
    /// CMW270EMTC implementation of IMeterCMW270
    /// </summary>
    public class CMW270EMTC : CMW270Base,IMeterCMW270EMTC
    {
        #region Constants and Reserved variable

        /// <summary>
        /// Signature for the condition callbacks given to LoopCheck. InitialDone matches it and
        /// receives the expected state text, such as "RDY".
        /// </summary>
        private delegate bool LoopMethod(String mark);

        /// <summary>
        /// Field positions in comma-separated answers. IdxReli is the reliability field of both
        /// MsrPwr? and MsrBER?, and IdxEIRP is the power field of MsrPwr?. IdxBLER and IdxTPut are
        /// the BLER and throughput fields of MsrBER?, and isBLER chooses between them in ReadBLER.
        /// </summary>
        private const Int32 IdxReli = 0;
        private const Int32 IdxEIRP = 17;
        private const Int32 IdxBLER = 3;
        private const Int32 IdxTPut = 4;

        /// <summary>
        /// Pause in milliseconds after each expected-power write. The same value 10 also serves as
        /// the call retry budget in IsConnected(out String), the minimum poll count in
        /// Wait4Signaling and the sleep slice in CatchThreadAbortException, so changing it changes
        /// all of these.
        /// </summary>
        private const Int32 WaitENPAlter = 10;
        /// <summary>
        /// Timeout in milliseconds passed to TurnOffSignal and TurnOnSignal. With their 3000 ms
        /// poll interval this gives a countdown of 40, so each waits roughly two minutes for the
        /// state to change.
        /// </summary>
        private const Int32 SignalOnOffTimeout = 120000;

        private const Int32 signalNo = 1;
        private const Int32 retryPerPoint = 1;
        
        /// <summary>松开切换通道导致的睡眠loop的上限(ms)</summary>
        private const Int32 OnceSwtchChnlTrbl = 1000;

        private const double Sigma = 1E-12;
        private const Boolean forceFineUplink = false;
        private const Boolean riskBack = false;

        #endregion

        #region Internal Variables

        #region Fields

        private Boolean isOK;
        /// <summary>
        /// Parameter model stored by InitTemplate. AllocRsrc, SetChannel, GetEirp,
        /// CorrectUplinkStatus and FindSensBySrch read band, RB, threshold and step values from it,
        /// so InitTemplate must run before any of them.
        /// </summary>
        private MeterParameterEMTC emtcModel;

        private CMW270Enum.SU pccSUX = CMW270Enum.SU.SUA1;
        private List<EMTCBand> chsPcc = null;
        private List<EMTCBand> chs = null;
        private EMTCBand pccChSet = null;
        /// <summary>
        /// Extra dB added to each valid EIRP in GetEirp, looked up by the string form of the band's
        /// txChanRange; when the key is absent nothing is added.
        /// </summary>
        private Dictionary<String, Double> plTrpDeltaSet = new Dictionary<String, Double>();
        private CMW270Enum.TestMode tMode = CMW270Enum.TestMode.TRP;
        /// <summary>
        /// TDD uplink/downlink configuration index, clamped to 0..6 in InitTemplate. It selects the
        /// subframe lists and is written by SetBand only when the band is not FDD.
        /// </summary>
        private Int32 tddUlDlCfg = 1;

        /// <summary>
        /// Band-change and channel-change modes sent by SetCommPara. InitTemplate keeps obch only
        /// if it contains "red" and fch only if it contains "bhan", case-insensitively; otherwise
        /// each is forced to the other word, so each ends as one of two strings.
        /// </summary>
        private String obch = "RED";
        private String fch = "BHAN";
        private String tm = "ON";

        private String mncDgt = "TWO";
        private String ocng = "ON";

        /// <summary>
        /// RSRP report settings. rsrpIntv must be one of the listed report intervals or becomes
        /// 240, and rsrpDelay is kept between 0 and one less than rsrpIntv.
        /// </summary>
        private Int32 rsrpIntv = 120;
        private Int32 rsrpDelay = 50;
        private Int32 rsrpWait = 3;
        private Int32 rbSetDelay = 50;

        /// <summary>
        /// Subframe counts per measurement for the three phases of FindSensBySrch: bpfMin for the
        /// coarse phase, bpfMid for the middle phase and bpfMax for the fine phase. Each is
        /// range-checked to 100..400000 in InitTemplate.
        /// </summary>
        private Int32 bpfMin  = 200;
        private Int32 bpfMid  = 600;
        private Int32 bpfMax  = 1600;
        private Int32 minTest = 0;

        /// <summary>
        /// Replaced in FinishPage by the model's handoverDelay and waited out there right after the
        /// resource allocation.
        /// </summary>
        private Int32 chnlSwitchDelay = 100;
        private Int32 band = 7;
        /// <summary>
        /// Transport block size indexes placed in the RB allocation commands. FitTBS replaces a
        /// value outside the range allowed for its modulation.
        /// </summary>
        private Int32 ulTBS = 6;
        private Int32 dlTBS = 5;

        /// <summary>
        /// amp is the current downlink level during the search and changes only through MoveInSrch,
        /// which subtracts the step, so a positive step lowers the level. ampInit is the starting
        /// level taken from the model.
        /// </summary>
        private Double amp = 0.0d;
        private Double ampInit = -30.0d;
        private Double ampStep = 0.0d;
        /// <summary>
        /// External attenuation on the tester output and input. outExtAtt shifts the downlink level
        /// window and inExtAtt the expected-power window, both computed in InitTemplate.
        /// </summary>
        private Double outExtAtt = 0.0d;
        private Double inExtAtt = 0.0d;
        /// <summary>
        /// Worst-EIS threshold from the model. FindSensBySrch adds the path loss to it and
        /// subtracts the output attenuation to form rpci_skip.
        /// </summary>
        private Double rpciSkip = 1234.0d;
        private Double stopEdge = 101.0d;
        private Double lostEdge = 98.89d;
        private Double riskEdge = 1.3d;
        private Double eisEdge = 5.0d;
        private Double cltp = 23.0d;
        private Double olnp = -20.0d;
        private Double enpDft = 15.0d;

        private Int32 ssf = 6;

        private Boolean checkConn = true;
        private Boolean doubtValue = false;
        /// <summary>
        /// eirpEat is the number of extra readings GetEirp takes after a successful correction,
        /// with one pause of eirpDelay ms at the halfway point. measurePowerCnt is how many kept
        /// readings GetEirp tries to gather for averaging.
        /// </summary>
        private Int32 eirpDelay = 0;
        private Int32 eirpEat = 0;
        private Int32 measurePowerCnt = 1;

        private Boolean sf0Disabled = false;
        private Boolean sf1Disabled = false;
        private Boolean sf6Disabled = false;
        private Boolean sf5Disabled = true;
        private Boolean dlMacPad    = true;
        private Boolean kpRRCCon    = true;

        /// <summary>
        /// Counts successive EIRP attempts that ended with no value after an out-of-sync reading.
        /// At 2, GetEirp switches the signal off and on and restarts the count at 0, and any valid
        /// EIRP also resets it.
        /// </summary>
        private Int32 eirpTrgTimeOutCnt = 0;
        /// <summary>
        /// When true, CorrectUplinkStatus accepts an uplink that keeps reporting out-of-sync and
        /// returns the average of the readings gathered so far instead of failing.
        /// </summary>
        private Boolean omitOoS = true;

        /// <summary>
        /// Written through SetProber in SetCommPara, which sends each only when the queried value
        /// differs.
        /// </summary>
        private Boolean CZALlowed = false;
        private Boolean PSMallowed = false;
        private Int32 uplinkChannel = 0;
        private Int32 downlinkChannel = 0;
        private Double uplinkFrequency = 0.0d;
        private Double downlinkFrequency = 0.0d;

        private Boolean isHalfDuplex = true;

        private Boolean standAlone = false;

        private CMW270Enum.ConnectionType ct = CMW270Enum.ConnectionType.TEST;

        /// <summary>
        /// Duplex mode for band 0, the user-defined band. Because it is TDD, isFDD ends false
        /// whenever band 0 is chosen.
        /// </summary>
        private LTE.Mode dplxUDEF = LTE.Mode.TDD;
        /// <summary>
        /// User-defined band parameters, read in InitTemplate only when band is 0 and sent by
        /// SetBand. Frequencies are held in MHz and multiplied by 1000000 when written. dlFreqMin
        /// and dlChMin also feed the downlink channel calculation in SetChannel.
        /// </summary>
        private Int32 bandIndicator = 61;
        private Int32 ulChMin       = 0;
        private Int32 dlChMin       = 0;
        private Int32 dlChMax       = 600;
        private Double dlFreqMin    = 2110.0d;

        private Double udSeparation = 0.0d;
        #endregion

        #region Parameters

        #region Public Part

        /// <summary>
        /// Both values are sent by SetCommPara through templates that expand to the same PMAX
        /// command. pMax is sent first and pMaxPower second, so the power value is the one written
        /// last.
        /// </summary>
        private String pMax = "OFF";
        private String pMaxPower = "-30";

        /// <summary>
        /// bandwidthUI holds the bandwidth in MHz as text without a MHz suffix, such as "10", and
        /// is the key into NBTable. bandwidth is the instrument code DecideBandwidth derives from
        /// it, such as "B100".
        /// </summary>
        private String bandwidthUI = "";
        private String bandwidth = "";

        private Int32 ssUdChgPerd = 5;
        private Int32 subframe = 5;

        private String ulModulation = "QPSK";
        private String dlModulation = "QPSK";

        /// <summary>
        /// Scheduling type. SetScheduleType writes it and then overwrites it with the instrument's
        /// answer. AllocRsrc chooses its RMC or EMAM branch from that answer, so any other answer
        /// sends no allocation.
        /// </summary>
        private String styp = "UDCH";

        private String algorithm = "NULL";

        private String randValue = "EVEN";

        private String ase = "NS01";

        private String ulMode = "MAXP";

        private String ulModeMeas = "MAXP";

        /// <summary>
        /// When true, the fine search result is shifted by half the gap between the last passing
        /// level and the first failing level.
        /// </summary>
        private Boolean eisHasTail = false;

        private Boolean useConfLvl = true;

        /// <summary>
        /// True when the model bases EIS on BLER. Otherwise ReadBLER reads the throughput field and
        /// turns it into a loss percentage.
        /// </summary>
        private Boolean isBLER = false;

        /// <summary>
        /// Kept only when 1 to 3 characters long and parseable as an integer, otherwise reset to
        /// "1". mnc follows the same rule, and its length also picks the MNC digit setting.
        /// </summary>
        private String mcc = "1";

        private String mnc = "1";

        /// <summary>
        /// Hex text that must be exactly 32 characters after any leading '#', 'H' or 'h' is
        /// trimmed. Any other length clears it, and SetCommPara then does not send it.
        /// </summary>
        private String opc = "00000000000000000000000000000000";

        /// <summary>
        /// Follows the same 32-character rule as opc, and an empty value is skipped by SetCommPara.
        /// </summary>
        private String skey = "000102030405060708090A0B0C0D0E0F";

        /// <summary>
        /// Subframe lists from DecideULSubframes and DecideDLSubframes for the chosen TDD
        /// configuration. For FDD both lists hold all ten subframes.
        /// </summary>
        private List<Int32> ulSf   = null;
        private List<Int32> dlSf16 = null;

        private Boolean milenage = false;

        /// <summary>
        /// Chooses how ampStepMinor is derived in InitTemplate. InitTemplate reads it with a
        /// default of false, so the initializer here is replaced on every initialization.
        /// </summary>
        private Boolean Is3PhaseSrch = true;

        private Boolean smthPl = false;

        private Dictionary<Int32, Int32[]> ulRBAlc = null;
        private Dictionary<Int32, Int32[]> dlRBAlc = null;
        private Dictionary<Int32, Double> chRealFreq = null;
        private Dictionary<String, Double> plDeltaSet = null;
        private Dictionary<String, Double> plSmooth = null;
        /// <summary>
        /// Countdown of how many AllocRsrc calls still send commands; each call decrements it
        /// before anything else. InitTemplate sets it to 1, so only the first AllocRsrc call after
        /// initialization sends an allocation.
        /// </summary>
        private Int64 allocTimes = 0L;
        #endregion

        #region Auxiliary

        /// <summary>
        /// Set by DecideFindingSensWay. FindSens sends every value of it to FindSensBySrch.
        /// </summary>
        private Int32 wayOfSensFinding = 0;

        private Int32 osync = 5;

        /// <summary>
        /// RB count for the chosen bandwidth, for example 50 for 10 MHz. InitTemplate uses it to
        /// derive the downlink level window.
        /// </summary>
        private Int32 fullRB = 0;

        private Boolean autoSkipWorstEis = true;
        private Double eisWorst2Best = 30.0d;

        private Double ampAtSensBest = 0;

        private Boolean isBERCurveSteep = false;

        private Double maxKnownDropRange = 0.0d;

        /// <summary>
        /// Search precision, rounded to one decimal and kept within 0.1..0.5, otherwise 0.3.
        /// </summary>
        private Double precision = 0.5d;

        private Double ampStepInit  = 1;
        private Double ampStepMinor = 1;

        /// <summary>
        /// Decides which level FindSensBySrch restores after a search: rpciTopPwr when true,
        /// ampInit otherwise. It also decides what DecideFindingSensWay returns for a classic
        /// search.
        /// </summary>
        private Boolean useRPCI = true;
        private Boolean eisEdgeRng = false;

        private Double ampAtNon0Ber = 0;
        private Double rpciTopPwr = -30;
        private Double ampAtRE = 0.0D;

        private Boolean authenticate = true;

        private Boolean nasSecu = true;

        private Boolean asSecu = true;

        private Boolean earlyDecide = false;

        /// <summary>
        /// Expected uplink power applied while connecting, when OptimizePage runs in manual mode.
        /// SetMeasEnv can lower it to the instrument's current expected power.
        /// </summary>
        private Double enpCon = 10.0d;

        /// <summary>
        /// Downlink levels used while measuring (dlLvl, applied in FinishPage) and while connecting
        /// (dlLvlCon, applied in OptimizePage). Both are clamped to dlMin..dlMax in InitTemplate.
        /// </summary>
        private Double dlLvl = -65.0d;
        private Double dlLvlCon = -65.0d;
        /// <summary>
        /// Downlink level window computed in InitTemplate from RB count, port and output
        /// attenuation. SetCTSTxPower clamps every level it sends into this window.
        /// </summary>
        private Double dlMin = 0.0d;
        private Double dlMax = 0.0d;

        /// <summary>
        /// Set in InitTemplate to 10 × log10(72), about 18.57.
        /// </summary>
        private Double fcpGTdlp = 0.0d;

        /// <summary>
        /// When true, FinishPage switches the display off and OptimizePage switches it back on,
        /// each followed by a wait so the command lands.
        /// </summary>
        private Boolean lockDsplyOnPg = false;       

        /// <summary>
        /// The last character of txPort selects the downlink limits in InitTemplate. 'C' gives
        /// -130/-15, and any other ending, including an empty string, gives -120/-5.
        /// </summary>
        private String rxPort = "";
        private String txPort = "";
       
        /// <summary>
        /// Expected-power modes for connecting and for measuring, each "ULPC" or "MAN" after
        /// DecideENPMode. ulModeNow is the uplink power-control mode that FinishPage writes.
        /// </summary>
        private String enpMdCon = "ULPC";
        private String enpMdMsr = "MAN";
        private String ulModeNow = "MAXP";
        
        /// <summary>
        /// duplex is the band's mode from LTE.GetMode, and isFDD is the decision the rest of the
        /// class uses. isFDD must be set before DecideBandwidth, DecideULSubframes and
        /// DecideDLSubframes run, because their results depend on it.
        /// </summary>
        private LTE.Mode duplex = LTE.Mode.FDD;
        private Boolean isFDD = true;

        /// <summary>
        /// Kept only when exactly 15 characters remain after stripping quotes. Otherwise it is
        /// empty and SetCommPara does not send it.
        /// </summary>
        private String imsi = "001010123456063";
        /// <summary>
        /// Filled once by FinishPage from the IMEI query. Later FinishPage calls skip the query
        /// while it is non-empty.
        /// </summary>
        private String imei = String.Empty;

        private String ulRBSz = String.Empty;
        private String ulRBSt = String.Empty;
        private String dlRBSz = String.Empty;
        private String dlRBSt = String.Empty;
        #endregion
        #endregion

        #endregion

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CMW270EMTC()
        {
            pccSUX = CMW270Enum.SU.SUA1;
        }

        #region Implementation of IMeter

        /// <summary>
        /// Init Template.
        /// </summary>
        /// <param name="paraModel">MeterParameterEMTC </param>
        /// <returns>return info</returns>
        public ReturnInfo InitTemplate(MeterParameterEMTC paraModel)
        {
            // Runs the whole bring-up: registers commands, reads and checks every setting, then
            // executes the instrument steps in order. It returns the first failing ReturnInfo. The
            // parameter reads must finish before the steps, because the steps use the derived
            // fields.
            ReturnInfo retObj = new ReturnInfo(false);

            emtcModel = paraModel;
            // RgstrBasicCmds registers the shared templates. The AddCmd calls below add the LTE
            // signalling and measurement templates under the names GetCmd looks up elsewhere in
            // this class. Each template's {n} placeholders are filled from the arguments later
            // passed to gpib.Control, so argument count and order must match.
            RgstrBasicCmds();
            AddCmd("Signal?", @"SOUR:LTE:SIGN1:CELL:STAT?"); // 查询信令状态
            AddCmd("SigRdy?", @"SOUR:LTE:SIGN1:CELL:STAT:ALL?"); // 查询信令综合状态
            AddCmd("Signal", @"SOUR:LTE:SIGN1:CELL:STAT {0}"); // 开关仪器
            AddCmd("RFInOut?", @"ROUT:LTE:SIGN1:SCEN:SCEL?"); // 查询输入输出连接
            AddCmd("RFInOut", @"ROUT:LTE:SIGN1:SCEN:SCEL {0}, {1}, {2}, {3}"); // 设置输入输出连接
            AddCmd("CarrSpec?", @"CONF:LTE:SIGN1:DMOD:UCSP?"); // 查询载波算法
            AddCmd("CarrSpec", @"CONF:LTE:SIGN1:DMOD:UCSP {0}"); // 设置载波算法
            AddCmd("TDDSpec?", @"CONF:LTE:SIGN1:CELL:TDD:SPEC?");
            AddCmd("TDDSpec" ,@"CONF:LTE:SIGN1:CELL:TDD:SPEC {0}");
            AddCmd("DplxMd?",  @"CONF:LTE:SIGN1:DMOD?"); // 查询双工模式
            AddCmd("DplxMd",   @"CONF:LTE:SIGN1:DMOD {0}"); // 设置双工模式
            AddCmd(CMW270Enum.FunctionCMD.CALL_STATE.ToString(), @"FETC:LTE:SIGN1:PSW:STAT?"); // 查询通话状态
            AddCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString(), @"CALL:LTE:SIGN1:PSW:ACT {0}"); // 通话发起挂断
            AddCmd(CMW270Enum.FunctionCMD.CALL_BAND_Query.ToString(), @"CONF:LTE:SIGN1:BAND?"); // 查询工作频段
            AddCmd(CMW270Enum.FunctionCMD.CALL_BAND.ToString(), @"CONF:LTE:SIGN1:BAND OB{0}"); // 设置工作频段
            AddCmd(@"Bandwidth?", @"CONF:LTE:SIGN1:CELL:BAND:DL?");
            AddCmd(@"Bandwidth", @"CONF:LTE:SIGN1:CELL:BAND:DL {0}");
            AddCmd(@"RCH?", @"CONF:LTE:SIGN1:RFS:CHAN:DL?");
            AddCmd(CMW270Enum.FunctionCMD.CALL_RCHannel.ToString(), @"CONF:LTE:SIGN1:RFS:CHAN:DL {0}"); // 设置DL CH
            AddCmd(@"TCH?", @"CONF:LTE:SIGN1:RFS:CHAN:UL?");
            AddCmd(CMW270Enum.FunctionCMD.CALL_TCHannel.ToString(), @"CONF:LTE:SIGN1:RFS:CHAN:UL {0}"); // 设置UL CH
            AddCmd(CMW270Enum.FunctionCMD.QUERY_Power.ToString(), @"SENS:LTE:SIGN1:DL:FCP?");
            AddCmd(CMW270Enum.FunctionCMD.CALL_POWer_Query.ToString(), @"CONF:LTE:SIGN1:DL:RSEP:LEV?"); // 查询CTS输出功率
            AddCmd(CMW270Enum.FunctionCMD.CALL_POWer.ToString(), @"CONF:LTE:SIGN1:DL:RSEP:LEV {0:0.#}"); // 设置CTS输出功率
            AddCmd(@"AWGN", @"CONF:LTE:SIGN1:DL:AWGN {0}"); // 设置是否启用AWGN
            AddCmd(@"BandChange",  @"CONF:LTE:SIGN1:CONN:OBCH {0}");
            AddCmd(@"ChnlChange", @"CONF:LTE:SIGN1:CONN:FCH {0}");
            AddCmd(CMW270Enum.FunctionCMD.CALL_IMSI.ToString(), @"CONF:LTE:SIGN1:CELL:UEID:IMSI ""{0}""");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Tr.ToString(), @"CONF:LTE:SIGN1:RFS:EATT:INP?");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Tw.ToString(), @"CONF:LTE:SIGN1:RFS:EATT:INP {0:0.#}");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Rr.ToString(), @"CONF:LTE:SIGN1:RFS:EATT:OUTP?");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Rw.ToString(), @"CONF:LTE:SIGN1:RFS:EATT:OUTP {0:0.#}");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Rr2.ToString(), @"CONF:BLU:SIGN1:RFS:EATT:OUTP2?");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Rw2.ToString(), @"CONF:BLU:SIGN1:RFS:EATT:OUTP2 {0:0.#}");
            AddCmd(@"OLNP", @"CONF:LTE:SIGN1:UL:OLNP {0}");
            AddCmd(@"CLTP", @"CONF:LTE:SIGN1:UL:PUSC:TPC:CLTP {0:0.#}");
            AddCmd(@"TPC?", @"CONF:LTE:SIGN1:UL:PUSC:TPC:SET?");
            AddCmd(@"TPC", @"CONF:LTE:SIGN1:UL:PUSC:TPC:SET {0}");
            AddCmd(@"ENP?", @"CONF:LTE:SIGN1:RFS:ENP?");
            AddCmd(@"ENP", @"CONF:LTE:SIGN1:RFS:ENP {0:0.#}");
            AddCmd(@"ENPMode?", @"CONF:LTE:SIGN1:RFS:ENPM?");
            AddCmd(@"ENPMode", @"CONF:LTE:SIGN1:RFS:ENPM {0}");
            AddCmd(@"ENPMrgn?", @"CONF:LTE:SIGN1:RFS:UMAR?");
            AddCmd(@"ENPMrgn", @"CONF:LTE:SIGN1:RFS:UMAR {0:0.#}");
            AddCmd(@"MsrScnr?", @"ROUT:LTE:MEAS1:SCEN?");
            AddCmd(@"MsrScnr", @"ROUT:LTE:MEAS1:SCEN:CSP '{0}'");
            AddCmd(@"MsrOnEx", @"CONF:LTE:MEAS1:MEV:MOEX {0}");
            AddCmd(@"ULMsrTmt", @"CONF:LTE:MEAS1:MEV:TOUT {0}");
            AddCmd(@"TrgrSrc", @"TRIG:LTE:MEAS1:MEV:SOUR ""{0}""");
            AddCmd(@"TrgrTmt", @"TRIG:LTE:MEAS1:MEV:TOUT {0}");
            AddCmd(@"ULMsrRst", @"CONF:LTE:MEAS1:MEV:RES:ALL OFF,OFF,OFF,OFF,OFF,OFF,OFF,ON,OFF,OFF,OFF,OFF,OFF,OFF");
            AddCmd(@"ULMsrRpt?", @"CONF:LTE:MEAS1:MEV:REP?");
            AddCmd(@"ULMsrRpt", @"CONF:LTE:MEAS1:MEV:REP {0}");
            AddCmd(@"MdlSCnt?", @"CONF:LTE:MEAS1:MEV:SCO:MOD?");
            AddCmd(@"MdlSCnt", @"CONF:LTE:MEAS1:MEV:SCO:MOD {0}");
            AddCmd(@"ACLRSCnt", @"CONF:LTE:MEAS1:MEV:SCO:SPEC:ACLR {0}");
            AddCmd(@"EMaskSCnt", @"CONF:LTE:MEAS1:MEV:SCO:SPEC:SEM {0}");
            AddCmd(@"DPwrSCnt", @"CONF:LTE:MEAS1:MEV:SCO:POW {0}");
            AddCmd(@"Subframe", @"CONF:LTE:MEAS1:MEV:MSUB 0,10,{0}");
            AddCmd(@"MsrPwr?", @"READ:LTE:MEAS1:MEV:MOD:AVER?");
            AddCmd(@"StopULMsr", @"ABOR:LTE:MEAS1:MEV");
            AddCmd(@"StopDLMsr", @"ABOR:LTE:SIGN1:EBL");
            AddCmd(@"DLMsrRpt?", @"CONF:LTE:SIGN1:EBL:REP?");
            AddCmd(@"DLMsrRpt", @"CONF:LTE:SIGN1:EBL:REP {0}");
            AddCmd(@"DLMsrTmt", @"CONF:LTE:SIGN1:EBL:TOUT {0}");
            AddCmd(@"DLMsrSmpl", @"CONF:LTE:SIGN1:EBL:SFR {0}");
            AddCmd(@"DLMsrCalc", @"CONF:LTE:SIGN1:EBL:ERC {0}");
            AddCmd(@"SCondition", @"CONF:LTE:SIGN1:EBL:SCON {0}");
            AddCmd(@"MinTest", "CONF:LTE:SIGN1:EBL:CONF:MTT {0}");
            AddCmd(@"Limit", @"CONF:LTE:SIGN1:EBL:CONF:LER {0}");
            AddCmd(@"InitRxMsr", @"INIT:LTE:SIGN1:EBLer");
            AddCmd(@"MsrBER?", @"FETC:LTE:SIGN1:EBL:REL?");
            AddCmd(@"UERprt?", @"CONF:LTE:SIGN1:UER:ENAB?");
            AddCmd(@"UERprt", @"CONF:LTE:SIGN1:UER:ENAB {0}");
            AddCmd(@"UERprtIntvl", @"CONF:LTE:SIGN1:UER:RINT I{0}");
            AddCmd(@"RPCI?", @"SENS:LTE:SIGN1:UER:RSRP?");
            AddCmd(@"Auth?", @"CONF:LTE:SIGN1:CELL:SEC:AUTH?");
            AddCmd(@"Auth", @"CONF:LTE:SIGN1:CELL:SEC:AUTH {0}");
            AddCmd(@"NasSecu?", @"CONF:LTE:SIGN1:CELL:SEC:NAS?");
            AddCmd(@"NasSecu", @"CONF:LTE:SIGN1:CELL:SEC:NAS {0}");
            AddCmd(@"AsSecu?", @"CONF:LTE:SIGN1:CELL:SEC:AS?");
            AddCmd(@"AsSecu", @"CONF:LTE:SIGN1:CELL:SEC:AS {0}");
            AddCmd(@"Algorithm?", @"CONF:LTE:SIGN1:CELL:SEC:IALG?");
            AddCmd(@"Algorithm", @"CONF:LTE:SIGN1:CELL:SEC:IALG {0}");
            AddCmd(@"Milenage?", @"CONF:LTE:SIGN1:CELL:SEC:MIL?");
            AddCmd(@"Milenage", @"CONF:LTE:SIGN1:CELL:SEC:MIL {0}");
            AddCmd(@"OPCode?", @"CONF:LTE:SIGN1:CELL:SEC:OPC?");
            AddCmd(@"OPCode", @"CONF:LTE:SIGN1:CELL:SEC:OPC #H{0}");
            AddCmd(@"Skey?", @"CONF:LTE:SIGN1:CELL:SEC:SKEY?");
            AddCmd(@"Skey", @"CONF:LTE:SIGN1:CELL:SEC:SKEY #H{0}");
            AddCmd(@"RndmValue?", @"CONF:LTE:SIGN1:CELL:SEC:RVAL?");
            AddCmd(@"RndmValue", @"CONF:LTE:SIGN1:CELL:SEC:RVAL {0}");
            AddCmd(@"PMax", @"CONF:LTE:SIGN1:UL:PMAX {0}");
            AddCmd(@"PMaxPower", @"CONF:LTE:SIGN1:UL:PMAX {0}");
            AddCmd(@"OSyncTmr?", @"CONF:LTE:SIGN1:CELL:TOUT:OSYN?");
            AddCmd(@"OSyncTmr", @"CONF:LTE:SIGN1:CELL:TOUT:OSYN {0}");
            AddCmd(@"TDDCfg?", @"CONF:LTE:SIGN1:CELL:ULDL?");
            AddCmd(@"TDDCfg", @"CONF:LTE:SIGN1:CELL:ULDL {0}");
            AddCmd(@"Schedule?", @"CONF:LTE:SIGN1:CONN:STYP?");
            AddCmd(@"Schedule", @"CONF:LTE:SIGN1:CONN:STYP {0}");
            AddCmd(@"UDCH", @"CONF:LTE:SIGN1:CONN:UDCH:{0} {1},{2},{3},{4}");
            AddCmd(@"UDTT", @"CONF:LTE:SIGN1:CONN:UDTT:{0} {1},{2},{3},{4},{5}");
            AddCmd(@"PA?", @"CONF:LTE:SIGN1:DL:PDSC:PA?");
            AddCmd(@"PA", @"CONF:LTE:SIGN1:DL:PDSC:PA {0}");
            AddCmd(@"RIndex?", @"CONF:LTE:SIGN1:DL:PDSC:RIND?");
            AddCmd(@"RIndex", @"CONF:LTE:SIGN1:DL:PDSC:RIND {0}");
            AddCmd(@"ASEM", @"CONF:LTE:SIGN1:CONN:ASEM {0}");
            AddCmd(@"DLMacPad", @"CONF:LTE:SIGN1:CONN:DLP {0}");
            AddCmd(@"KeepRRC?", @"CONF:LTE:SIGN1:CONN:KRRC?");
            AddCmd(@"KeepRRC", @"CONF:LTE:SIGN1:CONN:KRRC {0}");
            AddCmd(@"ConnType?", @"CONF:LTE:SIGN1:CONN:CTYP?");
            AddCmd(@"ConnType", @"CONF:LTE:SIGN1:CONN:CTYP {0}");
            AddCmd(@"TestMode?", @"CONF:LTE:SIGN1:CONN:TMOD?");
            AddCmd(@"TestMode", @"CONF:LTE:SIGN1:CONN:TMOD {0}");
            AddCmd(@"MCC?", @"CONF:LTE:SIGN1:CELL:MCC?");
            AddCmd(@"MCC", @"CONF:LTE:SIGN1:CELL:MCC {0}");
            AddCmd(@"MNC?", @"CONF:LTE:SIGN1:CELL:MNC?");
            AddCmd(@"MNC", @"CONF:LTE:SIGN1:CELL:MNC {0}");
            AddCmd(@"MNCDgt?", @"CONF:LTE:SIGN1:CELL:MNC:DIG?");
            AddCmd(@"MNCDgt", @"CONF:LTE:SIGN1:CELL:MNC:DIG {0}");
            AddCmd(@"TDDSSf?", @"CONF:LTE:SIGN1:CELL:SSUB?");
            AddCmd(@"TDDSSf", @"CONF:LTE:SIGN1:CELL:SSUB {0}");
            AddCmd(@"IMEI?", @"SENS:LTE:SIGN1:UES:IMEI?");
            AddCmd(@"UDSeparation", @"CONF:LTE:SIGN1:RFS:UDEF:UDS {0}");
            AddCmd(@"BandIndicator", @"CONF:LTE:SIGN1:RFS:UDEF:BIND {0}");
            AddCmd(@"DLChMin", @"CONF:LTE:SIGN1:RFS:UDEF:CHAN:DL:MIN {0}");
            AddCmd(@"DLChMax", @"CONF:LTE:SIGN1:RFS:UDEF:CHAN:DL:MAX {0}");
            AddCmd(@"DLFreqMin", @"CONF:LTE:SIGN1:RFS:UDEF:FREQ:DL:MIN {0}");
            AddCmd(@"ULChMin", @"CONF:LTE:SIGN1:RFS:UDEF:CHAN:UL:MIN {0}");
            AddCmd(@"BandUDEF", @"CONF:LTE:SIGN1:BAND UDEF");
            AddCmd(@"EMTC", @"CONF:LTE:SIGN:EMTC:ENAB {0}");
            AddCmd(@"OCNG?", @"CONF:LTE:SIGN1:DL OCNG?");
            AddCmd(@"OCNG", @"CONF:LTE:SIGN1:DL OCNG {0}");
            // EMTCRB takes direction, RB count, RB offset inside the narrowband, narrowband index,
            // modulation and TBS, in the same order AllocRsrc passes them in its EMAM branch.
            AddCmd(@"EMTCRB", @"CONF:LTE:SIGN1:CONN:EMAM:A:{0}:ALL N{1},{2},{3},{4},{5}");
            // EMTCRmcRb takes direction, RB count, modulation and TBS. EMTCRmcRbPos and
            // EMTCRmcNbPos take the position words built by DecideRmcULRbPos and DecideRmcDLRbPos.
            AddCmd(@"EMTCRmcRb", @"CONF:LTE:SIGN1:CONN:RMC:{0} N{1},{2},T{3}");
            AddCmd(@"EMTCRmcRbPos", @"CONF:LTE:SIGN1:CONN:RMC:RBP:{0} {1}");
            AddCmd(@"EMTCRmcNbPos", @"CONF:LTE:SIGN1:CONN:RMC:EMTC:NBP:{0} {1}");
            AddCmd(@"HalfDuplex", @"CONF:LTE:SIGN1:CONN:HDUP {0}");

            AddCmd(@"FLEXRFInOut?", @"ROUT:LTE:SIGN1:SCEN:SCEL1:FLEX?"); // 查询输入输出连接
            AddCmd(@"FLEXRFInOut", @"ROUT:LTE:SIGN1:SCEN:SCEL1:FLEX {0}, {1}, {2}, {3}, {4}"); // 设置输入输出连接

            LogHelper.Test(LogLevel.INFO, "The supported instrument software version: X3.7.20.65 Base:3.7.10", LogDisplay.CONSOLE);
            
            CZALlowed = GetParaValueSafe<Boolean>("CZALlowed", false);
            PSMallowed = GetParaValueSafe<Boolean>("PSMallowed", false);
            
            // Enum.Parse throws when testType does not name a TestMode value, ending InitTemplate
            // with an exception.
            tMode = (CMW270Enum.TestMode)Enum.Parse(typeof(CMW270Enum.TestMode), emtcModel.publicPart.testType);
            // The third argument raises callTmt to at least 20000 ms.
            ConfigCall(4000, true, callTmt < 20000 ? 20000 : callTmt, false ,true);
            
            #region Channel Band Set

            String bandString = emtcModel.publicPart.band.bandNum;
            // A band text that does not parse becomes 7. Band 0 selects the user-defined band,
            // whose parameters are read and range-checked only in that case.
            band = Utils.StrParseInt(bandString, 7);
            if (band == 0)
            {
                Int32 udMode = 0;
                dplxUDEF = LTE.Mode.TDD;

                bandIndicator = GetParaValueSafe<Int32>("BandIndicator", 61);
                bandIndicator = Utils.CheckRange<Int32>(bandIndicator, 1, 256, 61);

                udSeparation = GetParaValueSafe<double>("UDSeparation", 200.0d);
                udSeparation = Utils.CheckRange<Double>(udSeparation, -5930.0d, 5930.0d, 200.0d);

                dlChMin = GetParaValueSafe<Int32>("DLChMin", 0);
                dlChMin = Utils.CheckRange<Int32>(dlChMin, 0, 1000 * 1000, 0);

                dlChMax = GetParaValueSafe<Int32>("DLChMax", 600);
                dlChMax = Utils.CheckRange<Int32>(dlChMax, 0, 1000 * 1000, 600);

                dlFreqMin = GetParaValueSafe<Int32>("DLFreqMin", 2110);
                dlFreqMin = Utils.CheckRange<Double>(dlFreqMin, 70.0d, 6000.0d, 2110.0d);

                ulChMin = GetParaValueSafe<Int32>("ULChMin", 0);
                ulChMin = Utils.CheckRange<Int32>(ulChMin, 0, 1000 * 1000, 0);
            }

            // When GetMode reports UDEF, the FDD decision comes from dplxUDEF; otherwise it
            // follows the band's own mode.
            duplex = LTE.GetMode((LTE.Band)band);
            isFDD = (duplex == LTE.Mode.UDEF) ? (dplxUDEF == LTE.Mode.FDD) : (duplex == LTE.Mode.FDD);

            pccChSet = emtcModel.publicPart.band;

            bandwidthUI = GetParaValueSafe<String>("Bandwidth", "10");
            // Strips a trailing "MHz" in any letter case, so "10MHz" becomes "10". Text of three
            // characters or fewer is left unchanged.
            if (bandwidthUI.Length > 3 && bandwidthUI.Substring(bandwidthUI.Length - 3, 3).ToLower() == "mhz")
            {
                bandwidthUI = bandwidthUI.Substring(0, bandwidthUI.Length - 3);
            }
            // DecideBandwidth also returns the RB count through fullRB, which the level window
            // below needs.
            bandwidth = DecideBandwidth(bandwidthUI, out fullRB);
            allocTimes = DecideAllocTimes()[0];
            fcpGTdlp = 10.0d * Math.Log10(72.0d);
            #endregion

            rpciSkip = (Double)emtcModel.publicPart.worstEISThreshold;
            eisHasTail = (Boolean)emtcModel.publicPart.eisTailAllowed;
            // udHelp is the dB value of the subcarrier count, 12 per RB: 10·log10(12·fullRB),
            // truncated to two decimals and then rounded to one. For 50 RB, 10·log10(600) =
            // 27.7815, which truncates to 27.78 and rounds to 27.8.
            Double udHelp = ((Int32)(10.0d * Math.Log10((12 * fullRB)) * 100) / 100d);
            udHelp = Math.Round(udHelp, 1, MidpointRounding.AwayFromZero);

            #region Temperal Cmd for FTTE
            outExtAtt = (Double)emtcModel.publicPart.externalAttCTSOut;
            // Example with a port not ending in 'C', 50 RB and 0 dB output attenuation: dlMin =
            // -120 - 27.8 = -147.8 and dlMax = -5 - 27.8 - 0.2 = -33.0.
            dlMin = (txPort.LastOrDefault() == 'C' ? -130.0d : -120.0d) -  udHelp - outExtAtt;
            dlMax = (txPort.LastOrDefault() == 'C' ? -15.0d : -5.0d) - udHelp - outExtAtt - 0.2d;
            #endregion

            dlLvl = GetParaValueSafe<Double>("Call_Power", -65.0d);
            // A configured level outside the window is replaced by dlMax. The connecting level
            // below follows the same rule.
            dlLvl = Utils.CheckRange<Double>(dlLvl, dlMin, dlMax, dlMax);

            dlLvlCon = (Double)emtcModel.publicPart.cellPowerRSEPREforConnecting;
            dlLvlCon = Utils.CheckRange<Double>(dlLvlCon, dlMin, dlMax, dlMax);

            imsi = GetParaValueSafe<String>("IMSI", String.Empty);
            imsi = imsi.Trim('"', '\'');
            if (imsi.Length != 15)
            {
                imsi = String.Empty;
            }

            // DecideULMode maps the model's text to an instrument code and returns "MAXP" for
            // unknown text. ulModeNow starts as the measuring mode.
            ulMode = DecideULMode(emtcModel.publicPart.uplinkModeforConnecting);
            ulModeMeas = GetParaValueSafe<String>("CLPCULModeMeas", "MaxPower");
            ulModeMeas = DecideULMode(ulModeMeas);
            ulModeNow = ulModeMeas;

            // DecideENPMode maps "auto" to "ULPC" and anything else that is not "ULPC" to "MAN".
            enpMdCon = GetParaValueSafe<String>("AutoRangeCon", "MAN");
            enpMdCon = DecideENPMode(enpMdCon);
            enpMdMsr = GetParaValueSafe<String>("AutoRange", "MAN");
            enpMdMsr = DecideENPMode(enpMdMsr);

            enpMrgn = GetParaValueSafe<Double>("ENPMargin", 20d);
            // The margin is kept within 0..25 dB, with 20 as fallback. It shifts both ends of the
            // expected-power window below down by the same amount.
            enpMrgn = Utils.CheckRange<Double>(enpMrgn, 0, 25, 20d);

            #region Temperal Cmd For FTTE
            inExtAtt = (Double)emtcModel.publicPart.externalAttCTSIn;
            // With 0 dB input attenuation and a 20 dB margin, the expected-power window is
            // -75..35.
            enpMin = -55.0d + inExtAtt - enpMrgn;
            enpMax = 55.0d + inExtAtt - enpMrgn;
            #endregion

            enpCon = GetParaValueSafe<Double>("EPCon", 15.0d);
            // An out-of-range value falls back to 15, or to enpMin when enpMin is 15 or more.
            enpCon = Utils.CheckRange<Double>(enpCon, enpMin, enpMax, enpMin < 15.0d ? 15.0d : enpMin);

            enpDft = (Double)emtcModel.publicPart.defaultExpectedPower;
            // enp, the base value CorrectUplinkStatus steps around and SetENP() writes, starts
            // equal to the default measuring power.
            enp = enpDft = Utils.CheckRange<Double>(enpDft, enpMin, enpMax, enpMin < 15.0d ? 15.0d : enpMin);

            enpStpInit = GetParaValueSafe<Int32>("ENPStepMax", 7);
            enpStpInit = Utils.CheckRange<Int32>(enpStpInit, 0, 25, 7);

            pMax = emtcModel.publicPart.pmax;
            pMaxPower = emtcModel.publicPart.pmaxPower.ToString();
            
            #region Data Transmit
            osync = GetParaValueSafe<Int32>("OSYNC", 5);
            osync = Utils.CheckRange<Int32>(osync, 1, 50, 5);

            omitOoS = GetParaValueSafe<Boolean>("OmitOutOfSync", true);

            ulModulation = emtcModel.publicPart.ulModulation;
            dlModulation = emtcModel.publicPart.dlModulation;

            ulTBS = (Int32)emtcModel.publicPart.ulTBS14_69;
            dlTBS = (Int32)emtcModel.publicPart.dlTBS14_69;

            // FitTBS recognizes only "Q16". Any other modulation text uses the QPSK ranges, so an
            // uplink QPSK value of 12 becomes 6.
            ulTBS = FitTBS(true, ulModulation, ulTBS);
            dlTBS = FitTBS(false, dlModulation, dlTBS);

            rbSetDelay = GetParaValueSafe<Int32>("RBSetDelay", 50);
            rbSetDelay = Utils.CheckRange<Int32>(rbSetDelay, 0, 10000, 50);

            // Kept within -50..23; SetCommPara sends it cast to an integer, so 20.7 is written as
            // 20.
            olnp = GetParaValueSafe<Double>("OpenLoopNP", 20d);
            olnp = Utils.CheckRange<Double>(olnp, -50d, 23d, 20d);

            cltp = GetParaValueSafe<Double>("ClosedLoopNP", 23d);
            cltp = Utils.CheckRange<Double>(cltp, -50d, 23d, 23d);

            styp = emtcModel.publicPart.scheduleType;
            #endregion

            #region Secure Encryption
            authenticate = GetParaValueSafe<Boolean>("Authentication", true);

            nasSecu = GetParaValueSafe<Boolean>("NASSecurity", true);

            asSecu = GetParaValueSafe<Boolean>("ASSecurity", true);

            milenage = emtcModel.publicPart.milenage;

            algorithm = emtcModel.publicPart.integrityAlgorithm;

            opc = emtcModel.publicPart.opc;
            // Leading '#', 'H' and 'h' characters are trimmed before the length check, so "#H"
            // followed by 32 hex digits passes.
            opc = opc.TrimStart('#', 'H', 'h');
            if (opc.Length != 32)
            {
                opc = string.Empty;
            }

            skey = emtcModel.publicPart.securityKey;
            skey = skey.TrimStart('#', 'H', 'h');
            if (skey.Length != 32)
            {
                skey = string.Empty;
            }

            randValue = emtcModel.publicPart.randomNumber;
            #endregion

            #region EMTC DL/DL RB Alloc
            tddUlDlCfg = GetParaValueSafe<Int32>("TDDULDLCfg", 1);
            tddUlDlCfg = Utils.CheckRange<Int32>(tddUlDlCfg, 0, 6, 1);

            // Both lists depend on isFDD, which was set above.
            ulSf = DecideULSubframes(tddUlDlCfg);
            dlSf16 = DecideDLSubframes(tddUlDlCfg);

            dlMacPad = GetParaValueSafe<Boolean>("DLMacPad", true);
            kpRRCCon = GetParaValueSafe<Boolean>("KeepRRCCon", true);
            ase = emtcModel.publicPart.additionalSpectrumEmission;
            sf5Disabled = GetParaValueSafe<Boolean>("DisableSF5", true);
            sf0Disabled = GetParaValueSafe<Boolean>("DisableSF0", false);
            sf1Disabled = GetParaValueSafe<Boolean>("DisableSF1", false);
            sf6Disabled = GetParaValueSafe<Boolean>("DisableSF6", false);

            ocng = GetParaValueSafe<String>("OCNG", "ON");
            isHalfDuplex = GetParaValueSafe<Boolean>("HalfDuplex", true);
            obch = GetParaValueSafe<String>("OBCHMode", "RED");
            // Only the two modes survive: text without "red" becomes "BHAN", and below, text
            // without "bhan" becomes "RED".
            if(!obch.ToLower().Contains("red"))
            {
                obch = "BHAN";
            }
            fch = GetParaValueSafe<String>("FCHMode", "BHAN");
            if(!fch.ToLower().Contains("bhan"))
            {
                fch = "RED";
            }

            ct = CMW270Enum.ConnectionType.TEST;
            tm = GetParaValueSafe<String>("TestMode", "ON");
            // Anything other than "OFF", in any letter case, becomes "ON". This is the value
            // SetCommPara compares with the instrument's test mode.
            if(tm.ToUpper() != "OFF")
            {
                tm = "ON";
            }
            #endregion

            #region Connection Parameter
            mcc = emtcModel.publicPart.mcc;
            if (Utils.IsOut(mcc.Length, 1, 3) || Utils.StrParseInt(mcc, -1) == -1)
            {
                mcc = "1";
            }

            mnc = emtcModel.publicPart.mnc;
            if (Utils.IsOut(mnc.Length, 1, 3) || Utils.StrParseInt(mnc, -1) == -1)
            {
                mnc = "1";
            }

            // A three-digit MNC selects "THR", and one or two digits select "TWO".
            mncDgt = mnc.Length > 2 ? "THR" : "TWO";
            #endregion

            #region TDD SpecialSF:
            ssf = GetParaValueSafe<Int32>("TDDSSf", 6);
            ssf = Utils.CheckRange<Int32>(ssf, 0, 8, 6);
            #endregion

            #region Measure Configuration
            smthPl = GetParaValueSafe<Boolean>("SmthPl", false);

            subframe = GetParaValueSafe<Int32>("Subframe", 5);
            subframe = Utils.CheckRange<Int32>(subframe, 0, 320, 5);

            Is3PhaseSrch = GetParaValueSafe<Boolean>("Is3PhaseSrch", false);

            // Case-insensitive match on "BLER". Any other basis makes ReadBLER work from
            // throughput.
            isBLER = emtcModel.publicPart.eisBasedOn.ToUpper() == "BLER";

            // Reading .Value throws InvalidOperationException when the model's earlyDecision holds
            // no value.
            earlyDecide = emtcModel.publicPart.earlyDecision.Value;

            useConfLvl = emtcModel.publicPart.earlyDecision.Value;

            lockDsplyOnPg = GetParaValueSafe<Boolean>("LockDisplay", false);
           
            wayOfSensFinding = DecideFindingSensWay(GetParaValueSafe<String>("FindSensWay", "classic search"));

            // Each subframe count is cast from the model, range-checked with its own fallback
            // (200, 600, 1200) and passed through RoundRxSample.
            bpfMin = (Int32)emtcModel.publicPart.minimumnumberofsubframesforSearch;
            bpfMin = Utils.CheckRange<Int32>(bpfMin, 100, 400000, 200);
            bpfMin = RoundRxSample(bpfMin);

            bpfMid = (Int32)emtcModel.publicPart.middlenumberofsubframesforSearch;
            bpfMid = Utils.CheckRange<Int32>(bpfMid, 100, 400000, 600);
            bpfMid = RoundRxSample(bpfMid);
            
            bpfMax = (Int32)emtcModel.publicPart.maximumnumberofsubframesforSearch;
            bpfMax = Utils.CheckRange<Int32>(bpfMax, 100, 400000, 1200);
            bpfMax = RoundRxSample(bpfMax);

            minTest = GetParaValueSafe<Int32>("MinTest", 0);
            minTest = Utils.CheckRange<Int32>(minTest, 0, 500000, 0);
            minTest = RoundRxSample(minTest);

            eisEdge = GetParaValueSafe<Double>("EisEdge", 5d);
            eisEdge = Utils.CheckRange<Double>(eisEdge, 1, 50, 5);

            riskEdge = GetParaValueSafe<Double>("RiskEdge", 0d);
            // riskEdge must lie between 0 and three fifths of eisEdge. Otherwise it becomes
            // eisEdge/3 truncated to two decimals: with eisEdge 5 the ceiling is 3, and an input
            // of 4 becomes 1.66.
            if (riskEdge < 0d || riskEdge > (eisEdge/5)*3)
            {
                riskEdge = (int)(eisEdge/3*100)/100d;
            }

            stopEdge = GetParaValueSafe<Double>("StopEdge", 101);
            stopEdge = Utils.CheckRange<Double>(stopEdge, 80, 101, 101);

            ampInit = (Double)emtcModel.publicPart.initialSearchPowerRSEPRE;
            ampStepInit = GetParaValueSafe<Double>("AmpStepInit", 1);
            ampStepMinor = GetParaValueSafe<Double>("AmpStepMinor", 1);

            // In three-phase mode the minor step is rounded to one decimal and limited by
            // InitTISAmpStep; otherwise it is ampStepInit + 1, so 1 gives 2.
            ampStepMinor = Is3PhaseSrch ? InitTISAmpStep(ampStepMinor) : ampStepInit + 1;

            precision = InitTISPrecision(GetParaValueSafe<Double>("Precision", 0.3d));

            amp = ampInit;
            ampStep = ampStepInit;

            rsrpIntv = GetParaValueSafe<Int32>("RSRPIntv", 240);
            // Only the listed intervals are accepted, so 300 becomes 240.
            if (!(new List<Int32>(){120,240,480,640,1024,2048,5120,10240}).Contains(rsrpIntv))
            {
                rsrpIntv = 240;
            }

            rsrpDelay = GetParaValueSafe<Int32>("RSRPWait", 50);
            // The delay must stay below the interval; with 240 the accepted range is 0..239.
            rsrpDelay = Utils.CheckRange<Int32>(rsrpDelay, 0, rsrpIntv - 1, 50);

            rsrpWait = GetParaValueSafe<Int32>("RSRPTimeout", 3);
            rsrpWait *= OnceSwtchChnlTrbl;
            rsrpWait = Utils.CheckRange<Int32>(rsrpWait, rsrpIntv + rsrpWait, 9 * (rsrpIntv + rsrpWait), 3000);

            isBERCurveSteep = true;

            // Each step returns early on failure. The order matters: SetBand sets duplex,
            // bandwidth, band and the read-back scheduling type that SetChannel's allocation uses,
            // and SetCommPara turns the signal back on before OptimizePage and ToConnectDUT wait
            // for the connection.
            retObj = Restart();
            if (!retObj.isOK)
            {
                return retObj;
            }

            retObj = SetBand();
            if (!retObj.isOK)
            {
                return retObj;
            }

            // Only the first tx entry of the band sets the initial channel; FirstOrDefault gives
            // null on an empty list, and SetChannel then fails on reading chan.
            retObj = SetChannel(emtcModel.publicPart.band.txValue.FirstOrDefault());
            if (!retObj.isOK)
            {
                return retObj;
            }

            retObj = SetOffset();
            if (!retObj.isOK)
            {
                return retObj;
            }

            retObj = SetCommPara();
            if (!retObj.isOK)
            {
                return retObj;
            }

            retObj = OptimizePage();
            if (!retObj.isOK)
            {
                return retObj;
            }

            String cstat;
            retObj = ToConnectDUT(out cstat);
            if (!retObj.isOK)
            {
                return retObj;
            }

            retObj = FinishPage();
            if (!retObj.isOK)
            {
                return retObj;
            }
            #endregion

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Set Communication Para.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo SetCommPara()
        {
            // Writes cell, identity and connection settings. The signal goes off only when a
            // queried setting differs or the DUT is neither connected nor attached, and
            // TurnOnSignal at the end restores it in every path.
            Boolean needSwitchSignal = false;
            String tempStringValue = String.Empty;

            gpib.Control(GetCmd("PMax"), pMax);
            gpib.Control(GetCmd("PMaxPower"), pMaxPower);
            gpib.Control(GetCmd("ASEM"), ase);
            gpib.Control(GetCmd("DLMacPad"), dlMacPad ? "ON" : "OFF");

            gpib.Control(GetCmd("BandChange"), obch);
            gpib.Control(GetCmd("ChnlChange"), fch);

            // IsConnected(out String) also starts a call when it sees the attached state, so this
            // check can begin a connection. The last state it queried is what IsAttached examines
            // below.
            if (!IsConnected(out tempStringValue))
            {
                gpib.Control(GetCmd("OLNP"), (Int32)olnp);
                gpib.Control(GetCmd("CLTP"), cltp);

                if (!IsAttached(tempStringValue))
                {
                    // Security and identity values are written with the signal off. Empty opc,
                    // skey and imsi are skipped, since InitTemplate cleared them for having the
                    // wrong length.
                    TurnOffSignal(SignalOnOffTimeout);

                    gpib.Control(GetCmd("Auth"), authenticate ? "ON" : "OFF");

                    gpib.Control(GetCmd("NasSecu"), nasSecu ? "ON" : "OFF");

                    gpib.Control(GetCmd("AsSecu"), asSecu ? "ON" : "OFF");

                    gpib.Control(GetCmd("Algorithm"), algorithm);

                    gpib.Control(GetCmd("Milenage"), milenage ? "ON" : "OFF");

                    if (opc != String.Empty)
                        gpib.Control(GetCmd("OPCode"), opc);

                    if (skey != String.Empty)
                        gpib.Control(GetCmd("Skey"), skey);

                    gpib.Control(GetCmd("RndmValue"), randValue);

                    if (imsi != String.Empty)
                        gpib.Control(GetCmd(CMW270Enum.FunctionCMD.CALL_IMSI.ToString()), imsi);

                    gpib.Control(GetCmd("MCC"), mcc);

                    gpib.Control(GetCmd("MNCDgt"), mncDgt);

                    gpib.Control(GetCmd("MNC"), mnc);
                }
            }

            // Each query below can flag a mismatch, and one mismatch is enough to switch the
            // signal off once and rewrite all five settings. When all match, the cell keeps
            // running. Example: an instrument timer of 3 against osync 5 counts as a mismatch
            // because 3 < 5, while 8 does not.
            tempStringValue = QueryDeviceData("Failed to query out of sync timer.", "OSyncTmr?");
            needSwitchSignal = needSwitchSignal || Utils.StrParseDouble(tempStringValue) < osync;

            tempStringValue = QueryDeviceData("Failed to query keep RRC connection status.", "KeepRRC?");
            needSwitchSignal = needSwitchSignal || (kpRRCCon ? (tempStringValue.ToUpper() != "ON") : (tempStringValue.ToUpper() != "OFF"));

            tempStringValue = QueryDeviceData("Failed to query PA.", "PA?");
            needSwitchSignal = needSwitchSignal || (tempStringValue.ToUpper() != "ZERO");

            tempStringValue = QueryDeviceData("Failed to query connection type.", "ConnType?");
            needSwitchSignal = needSwitchSignal || (tempStringValue.ToUpper() != ct.ToString());

            tempStringValue = QueryDeviceData("Failed to query active test mode.", "TestMode?");
            needSwitchSignal = needSwitchSignal || (tempStringValue.ToUpper() != tm.ToUpper());

            if (needSwitchSignal)
            {
                TurnOffSignal(SignalOnOffTimeout);

                gpib.Control(GetCmd("OSyncTmr"), osync);

                gpib.Control(GetCmd("KeepRRC"), kpRRCCon ? "ON" : "OFF");

                gpib.Control(GetCmd("PA"), "ZERO");

                gpib.Control(GetCmd("ConnType"), ct);
                gpib.Control(GetCmd("TestMode"), tm);
            }

            gpib.Control(GetCmd("RIndex"), 0);

            // SetProber writes each value only when the queried value differs, and the last two
            // switch the signal off first. An empty opc makes SetProber return without querying.
            SetProber<String>("CONFigure:LTE:MEAS:MEValuation:MOEXception", "OFF");
            SetProber<Boolean>("CONFigure:LTE:SIGN:CONNection:UECategory:CZALlowed", CZALlowed, false);
            SetProber<Boolean>("CONFigure:LTE:SIGN:CONNection:PSMallowed", PSMallowed, false);
            SetProber<String>("CONFigure:LTE:SIGN:CONNection:EASY:BFBW", "ON", false);
            SetProber<String>("CONFigure:LTE:SIGN:CELL:SECurity:MILenage", milenage ? "ON" : "OFF", true);
            SetProber<String>("CONFigure:LTE:SIGN:CELL:SECurity:OPC", opc, true);
            gpib.Control(GetCmd("OCNG"), ocng);

            gpib.Control(GetCmd("HalfDuplex"), isHalfDuplex ? "ON" : "OFF");

            TurnOnSignal(SignalOnOffTimeout);

            return new ReturnInfo(true);
        }

        /// <summary>
        /// To Connect DUT
        /// </summary>
        /// <returns></returns>
        public ReturnInfo ToConnectDUT(out String state, Int32 timeOutSecond = 60)
        {

            // Polls until the DUT is connected or the timeout ends. state returns the last call
            // state seen.
            Int32 numToRetryReset = 6;
            // The timeout is converted to milliseconds with the 1000 in OnceSwtchChnlTrbl and
            // stored in the shared callTmt, which Wait4Signaling and RingOff(Boolean) also use
            // afterwards.
            callTmt = timeOutSecond * OnceSwtchChnlTrbl;
            Int32 callPolling = callPoll;
            Int32 repeatTimes = 4;
            // Ceiling division: with 60 s and a callPoll of 2000 ms, runs is 30.
            Int32 runs = (callTmt + callPolling - 1) / callPolling;
            Int32 tryCnt = 1;

            state = "Idle";
            while (runs-- > 0)
            {
                // When the DUT is idle or attached, the method pauses 100 ms in short slices. It
                // returns success only if a thread abort interrupts that pause; otherwise it keeps
                // polling.
                if (IsReady2Call(out state))
                {
                    if (CatchThreadAbortException(100))
                        return new ReturnInfo(true);
                }

                // Up to four extra polls wait out a transient state or a plain "ON" state before
                // the connection is checked. The counter is then reset for the next pass.
                while ((IsTransientState(out state) || IsSignalOn(state)) && repeatTimes-- > 0)
                {
                    CommonFunction.DoBusyWait(callPolling);
                }
                repeatTimes = 4;

                if (IsConnected())
                    return new ReturnInfo(true);

                #region Reset Call
                // Has2ResetCall returns false, so the reset depends on callReset. tryCnt advances
                // only when callReset is set, and the reset fires on passes 6, 12 and so on. It
                // hangs up, cycles the signal and goes on polling.
                if (Has2ResetCall() || callReset && tryCnt++ % numToRetryReset == 0)
                {
                    RingOff(true);
                    TurnOffSignal(SignalOnOffTimeout);
                    CommonFunction.DoBusyWait(callPolling / 4);
                    TurnOnSignal(SignalOnOffTimeout);
                }
                #endregion

                CommonFunction.DoBusyWait(callPolling);
            }

            return new ReturnInfo(false, 0, "Failed to connect DUT.");
        }

        /// <summary>
        /// Data Capture
        /// </summary>
        /// <param name="testType">measure type</param>
        /// <param name="para">data output</param>
        /// <returns>Return Info</returns>
        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params Object[] para)
        {
            t = default(T);

            // Only double is supported; the result reaches T by boxing through object. A NaN
            // result from either measurement path is reported as a failure.
            if (!typeof(T).Equals(typeof(double)))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not double");
            }

            ReturnInfo retObj = null;

            Double e = Double.NaN;
            switch (testType)
            {
                case EnumModeType.TRP:
                    {
                        String cstat;
                        // TRP needs a connection first: ToConnectDUT may take up to its 60 s
                        // default before GetEirp runs.
                        if (ToConnectDUT(out cstat).isOK)
                        {
                            GetEirp(out e);
                            t = (T)(object)e;

                            if (double.IsNaN(e))
                                return new ReturnInfo(false);
                            else
                                return new ReturnInfo(true);
                        }

                        t = default(T);
                        return new ReturnInfo(false, 0, "is disconnect");
                    }
                case EnumModeType.TIS:
                    {
                        // TIS needs at least one extra argument, although its value is not read.
                        // GetEis then runs the level search.
                        if (para.Length == 0)
                        {
                            return new ReturnInfo(false, 0, "has not BLER or Throughput Loss");
                        }

                        GetEis(out e);
                        t = (T)(object)e;

                        if (double.IsNaN(e))
                            return new ReturnInfo(false);
                        else
                            return new ReturnInfo(true);
                    }
                default:
                    {
                        t = default(T);
                        return new ReturnInfo(false);
                    }
            }
        }

        /// <summary>
        /// Finish Page.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo FinishPage()
        {
            // Moves the tester from connecting to measuring settings: measuring downlink level,
            // allocation, handover delay, measuring uplink mode and expected power. It is meant to
            // follow OptimizePage.
            ReturnInfo retObj = new ReturnInfo(true);
            if (lockDsplyOnPg)
            {
                gpib.Control(GetCmd("Display"), "OFF");
                CommonFunction.DoBusyWait(200); // 确认送到
            }

            SetCTSTxPower(dlLvl);

            if (emtcModel != null)
            {
                // AllocRsrc sends nothing once allocTimes is used up; the handover delay is waited
                // out either way.
                AllocRsrc(emtcModel, false);
                chnlSwitchDelay = (Int32)emtcModel.publicPart.handoverDelay;
                CommonFunction.DoBusyWait(chnlSwitchDelay);
            }

            gpib.Control(GetCmd("TPC"), ulModeNow);

            // In manual mode the expected power is set to the default measuring value; in ULPC
            // mode it is left to the instrument.
            SetENPMode(enpMdMsr);
            if (enpMdMsr == "MAN")
                SetENP(enpDft);

            // The IMEI is fetched only while imei is still empty.
            if (string.IsNullOrEmpty(imei))
            {
                bool isok = gpib.Collect<string>(GetCmd("IMEI?"), out imei);
            }

            return retObj;
        }

        /// <summary>
        /// Uplink Open-loop Power.
        /// </summary>
        /// <param name="enp">expected Power</param>
        /// <returns>return info</returns>
        public ReturnInfo GetENP(out Double enp)
        {
            // Truncates toward zero to one decimal: 12.37 becomes 12.3 and -12.37 becomes -12.3.
            // The ReturnInfo is true whether or not the query succeeded.
            bool isok;
            double retval;
            isok = gpib.Collect<double>(GetCmd("ENP?"), out retval);
            enp = ((Int32)(retval*10))/10.0d;
            return new ReturnInfo(true);
        }
        /// <summary>
        /// Meas UE Tx Once
        /// </summary>
        /// <param name="power">Power</param>
        /// <param name="pktLenth">Packet Length</param>
        /// <param name="reliability">Reliability</param>
        /// <returns>return info</returns>
        public ReturnInfo MeasUETxOnce(out Double power, out Int32 pktLenth, out Int32 reliability)
        {
            // Reads one uplink measurement: field 0 is reliability and field 17 is the power, so
            // the answer must have at least 18 fields or indexing throws. An unparseable
            // reliability becomes 102. When the power cannot be parsed but reliability reads 0,
            // reliability is set to the same 102, so an unreadable power is never reported with
            // reliability 0. pktLenth is returned as 0.
            pktLenth = 0;

            String str = QueryDeviceData("Failed to measure UE Tx.", "MsrPwr?");

            String[] strArray = str.Split(',');
            power = Utils.StrParseDouble(strArray[IdxEIRP], NeedFix);
            reliability = Utils.StrParseInt(strArray[IdxReli], 102);

            if (Utils.SE(power, NeedFix) && reliability == 0)
            {
                reliability = 102;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Optimize Page.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo OptimizePage()
        {
            // Waits for transient call states to settle and stops both uplink and downlink
            // measurements. It then applies the connecting settings: connecting downlink level,
            // allocation, connecting uplink mode and expected power.
            Wait4Signaling();

            gpib.Control(GetCmd("StopULMsr"));
            gpib.Control(GetCmd("StopDLMsr"));

            SetCTSTxPower(dlLvlCon);

            if (emtcModel != null)
            {
                AllocRsrc(emtcModel, true);
            }
            gpib.Control(GetCmd("TPC"), ulMode);
            
            // 功率控制模式
            SetENPMode(enpMdCon);
            // 期望功率
            if (enpMdCon == "MAN")
                SetENP(enpCon);
            
            // 点亮显示
            if (lockDsplyOnPg)
            {
                // Display is switched back on when FinishPage had locked it, followed by a 1 s
                // wait.
                gpib.Control(GetCmd("Display"), "ON");
                CommonFunction.DoBusyWait(OnceSwtchChnlTrbl); // 确认送到
            }

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Reconnect.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo Reconnect()
        {
            // When the DUT is not connected, it reapplies the connecting and then the measuring
            // settings in that order. It reports success without itself waiting for a new
            // connection.
            if (IsConnected())
                return new ReturnInfo(true);

            LogHelper.Test(LogLevel.ERROR, "Call Lost.", LogDisplay.CONSOLE);
            OptimizePage();
            FinishPage();
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Ring Off.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo RingOff()
        {
            // Sends the hang-up request once. RingOff(Boolean) repeats it until the call state
            // shows idle or off.
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString()), "DISC");
            
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Set Band.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo SetBand()
        {
            // Each needChange flag is true when the instrument already matches, so a write happens
            // only where the flag is false. The TDD flags start true, so an FDD setup never
            // rewrites TDD configuration or special subframe.
            Boolean needChangeDplxMd = false;
            Boolean needChangeBw = false;
            Boolean needChangeBand = false;
            Boolean needChangeULDL = true;
            Boolean needChangeSS = true;

            String tempStrVal = QueryDeviceData("Failed to query duplex mode.", "DplxMd?");
            needChangeDplxMd = (isFDD && tempStrVal.ToUpper() == LTE.Mode.FDD.ToString()) ||
                                    (!isFDD && tempStrVal.ToUpper() == LTE.Mode.TDD.ToString());

            tempStrVal = QueryDeviceData("Failed to query band.", CMW270Enum.FunctionCMD.CALL_BAND_Query.ToString());
            // Compares the lower-cased answer with "ob" plus the band number, for example "ob7"
            // for band 7.
            needChangeBand = tempStrVal.ToLower() == "ob" + band.ToString();

            tempStrVal = QueryDeviceData("Failed to query bandwidth.", "Bandwidth?");
            needChangeBw = tempStrVal.ToLower() == bandwidth.ToLower();

            if (!isFDD)
            {
                tempStrVal = QueryDeviceData("Failed to query TDD uplink downlink configuration.", "TDDCfg?");
                needChangeULDL = tempStrVal == tddUlDlCfg.ToString();

                tempStrVal = QueryDeviceData("Failed to query special subframe.", "TDDSSf?");
                needChangeSS = tempStrVal == ssf.ToString();
            }

            // && binds tighter than ||, so the block runs when the duplex mode differs, or, for
            // TDD, when the configuration or special subframe differs. These writes happen with
            // the signal off.
            if (!needChangeDplxMd || !isFDD && !needChangeULDL || !isFDD && !needChangeSS)
            {
                TurnOffSignal(SignalOnOffTimeout);
                
                gpib.Control(GetCmd("DplxMd"), isFDD ? LTE.Mode.FDD : LTE.Mode.TDD);
                if (!isFDD)
                {
                    gpib.Control(GetCmd("TDDCfg"), tddUlDlCfg);

                    gpib.Control(GetCmd("TDDSSf"), ssf);
                }
            }

            if (!needChangeBw)
                gpib.Control(GetCmd("Bandwidth"), bandwidth);

            if (!needChangeBand)
            {
                // A standard band is set by number. The user-defined band is selected and then
                // described by separation, indicator, channel limits and lowest downlink
                // frequency.
                if (duplex != LTE.Mode.UDEF)
                {
                    gpib.Control(GetCmd(CMW270Enum.FunctionCMD.CALL_BAND.ToString()), band);
                }
                else // UDEF
                {
                    gpib.Control(GetCmd("BandUDEF"));
                    // MHz values become Hz here, so a 200 MHz separation is sent as 200000000.
                    gpib.Control(GetCmd("UDSeparation"), udSeparation * 1000000);
                    gpib.Control(GetCmd("BandIndicator"), bandIndicator);
                    gpib.Control(GetCmd("DLChMin"), dlChMin);
                    gpib.Control(GetCmd("DLChMax"), dlChMax);
                    gpib.Control(GetCmd("DLFreqMin"), dlFreqMin * 1000000);
                    gpib.Control(GetCmd("ULChMin"), ulChMin);
                }
            }
            
            // eMTC is enabled on every call, and SetScheduleType then writes and reads back the
            // scheduling type that AllocRsrc depends on.
            gpib.Control(GetCmd("EMTC"), "ON");

            SetScheduleType();

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Set Channel.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo SetChannel(EMTCBandValue ulChannelInfo)
        {
            bool needChangeFDT = false;

            // The allocation is sent before the channel change and again after the instrument
            // confirms with "1" on OPC?, each followed by rbSetDelay ms. allocTimes limits how
            // many of these calls send anything.
            AllocRsrc(emtcModel, true);
            CommonFunction.DoBusyWait(rbSetDelay);
            // The chan field is sent as the downlink channel number. For band 0 it is replaced by
            // a value computed from the freq field with dlFreqMin and dlChMin.
            int earfcn_dl = Convert.ToInt32(ulChannelInfo.chan);

            if (band == 0)
            {
                earfcn_dl = LTE.UDEF.CalculateDLEARFCN(Convert.ToDouble(ulChannelInfo.freq), dlFreqMin, dlChMin);
            }
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.CALL_RCHannel.ToString()), earfcn_dl);

            bool isok;
            string retstr;
            isok = gpib.Collect<string>(GetCmd("OPC?"), out retstr);

            if (isok && retstr == "1")
            {
                AllocRsrc(emtcModel, false);
                CommonFunction.DoBusyWait(rbSetDelay);
                string[] retvals = null;
                isok = gpib.Collect<string>(GetCmd("SigRdy?"), out retstr);
                // Success needs a two-field SigRdy? answer. A second field other than "ADJ" only
                // adds a one-second wait. pccChSet then records the band that was applied.
                if (isok && (retvals = retstr.Split(',')).Length == 2)
                {
                    if (!IsSignalReady(retvals[1]))
                    {
                        LogHelper.Test(LogLevel.INFO, "Delay in setting channel.", LogDisplay.CONSOLE);
                        CommonFunction.DoBusyWait(OnceSwtchChnlTrbl);
                    }
                    pccChSet = emtcModel.publicPart.band;
                    return new ReturnInfo(true);
                }
            }
            // Reached when OPC? does not answer "1" or SigRdy? does not split into two fields; the
            // method returns failure.
            LogHelper.Test(LogLevel.INFO, "Channel setting maybe failed.", LogDisplay.CONSOLE);
            return new ReturnInfo(false);
        }

        /// <summary>
        /// Set CTS Tx Power.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo SetCTSTxPower(Double power)
        {
            // Out-of-range levels go to the nearer limit: with dlMin -147.8 and dlMax -33.0, -160
            // becomes -147.8 and -20 becomes -33.0. A 50 ms pause follows each write.
            power = Utils.CheckRange<Double>(power, dlMin, dlMax, power < dlMin ? dlMin : dlMax);
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.CALL_POWer.ToString()), power);
            CommonFunction.DoBusyWait(50); /* 电平确认送到 */
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Set Meas Env
        /// </summary>
        public void SetMeasEnv(bool isReset)
        {
            // On reset, lowers enpCon to the instrument's present expected power when that value
            // is smaller, so later connections do not start higher.
            if (isReset)
            {
                double retval = GetENP();
                if(enpCon>retval)
                    enpCon = retval;
            }

            String scenario = QueryDeviceData("MsrScnr?");
            scenario = scenario.ToUpper();
            if (scenario != "CSP" && scenario != "CSPATH")
            {
                // The measurement scenario is rewritten only when the answer, upper-cased, is
                // neither CSP nor CSPATH. Afterwards measure-on-exception is forced on and UE
                // reporting off.
                gpib.Control(GetCmd("MsrScnr"), "LTE Sig1");
            }

            //设置强制执行强制加载测量 ON|OFF|0|1
            gpib.Control(GetCmd("MsrOnEx"), "ON");
            //关闭UE上报
            TurnOffUEReport();
        }
        #endregion

        /// <summary>
        /// Turn Off UE Report
        /// </summary>
        private void TurnOffUEReport()
        {
            gpib.Control(GetCmd("UERprt"), "OFF");
        }

        /// <summary>
        /// Set Offset.
        /// </summary>
        /// <returns>Return Info</returns>
        private ReturnInfo SetOffset()
        {
            // Writes the model's input attenuation, then its output attenuation, with a 100 ms
            // pause after each. It returns success without checking either write.
            ReturnInfo retObj = new ReturnInfo(true);

            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.OFFSET_Tw.ToString()), emtcModel.publicPart.externalAttCTSIn);
            CommonFunction.DoBusyWait(100);

            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.OFFSET_Rw.ToString()), emtcModel.publicPart.externalAttCTSOut);
            CommonFunction.DoBusyWait(100);

            return retObj;
        }

        #region PRIVATE
        /// <summary>
        /// Get ENP.
        /// </summary>
        /// <returns>ENP</returns>
        private Double GetENP()
        {
            // Same one-decimal truncation toward zero as the public GetENP. The query result is
            // not checked.
            bool isok;
            double retval;
            isok = gpib.Collect<double>(GetCmd("ENP?"), out retval);
            return ((Int32)(retval * 10)) / 10.0d;
        }

        /// <summary>
        /// QueryDeviceData
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string QueryDeviceData(string cmdName)
        {
            // Returns whatever Collect left in retstr, without checking isok.
            bool isok;
            string retstr;
            isok = gpib.Collect<string>(GetCmd(cmdName), out retstr);
            return retstr;
        }

        /// <summary>
        /// Set ENP Alternatively.
        /// </summary>
        /// <returns>Return Info</returns>
        private ReturnInfo SetENP()
        {
            // Writes the current enp field. standAlone is false, so the ENP template with its 10
            // ms pause is the one used.
            if (!standAlone)
            {
                gpib.Control(GetCmd("ENP"), enp);
                CommonFunction.DoBusyWait(WaitENPAlter);

                return new ReturnInfo(true);
            }
            else
            {
                gpib.Control(GetCmd("ENPSa"), enp);
                return new ReturnInfo(true);
            }
        }

        /// <summary>
        /// Set ENP.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo SetENP(Double enp)
        {
            // The parameter hides the enp field, so the field keeps its value. Out-of-range input
            // goes to the nearer limit: with the -75..35 window, 40 becomes 35 and -80 becomes
            // -75.
            enp = Utils.CheckRange<Double>(enp, enpMin, enpMax, enp < enpMin ? enpMin : enpMax);

            gpib.Control(GetCmd("ENP"), enp);
            CommonFunction.DoBusyWait(WaitENPAlter);

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Start a call.
        /// </summary>
        /// <returns>Return Info</returns>
        public ReturnInfo StartCall()
        {
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString()), @"CONN");

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Turn off signal.
        /// </summary>
        /// <param name="timeout">time out settings</param>
        /// <returns>Return Info</returns>
        public ReturnInfo TurnOffSignal(Int32 timeout = 120000)
        {
            // Polls every 3 s, and OFF is sent only on the first pass; later passes just re-query.
            // With 120000 ms, waitMRO is 40 and the do-while runs up to 41 times, about 123 s,
            // before failure. An "off" answer in any letter case ends it with success.
            bool retok = false;
            int tryedTime = 3000;                     /*重试间隔*/
            int waitMRO = (timeout + tryedTime - 1) / tryedTime;        /*轮询计数*/
            int maxRetryOff = waitMRO;    /*轮询最大次数*/
            string statusNow = string.Empty;

            do
            {
                retok = gpib.Collect<string>(GetCmd("Signal?"), out statusNow);

                if (IsSignalOff(statusNow)) //ok
                    return new ReturnInfo(true);

                if (waitMRO == maxRetryOff)
                {
                    gpib.Control(GetCmd("Signal"), "OFF");
                }
                CommonFunction.DoBusyWait(tryedTime);
            } while (waitMRO-- > 0);

            return new ReturnInfo(false);
        }

        /// <summary>
        /// Turn on signal.
        /// </summary>
        /// <param name="timeout">time out settings</param>
        /// <returns>Return Info</returns>
        public ReturnInfo TurnOnSignal(Int32 timeout = 120000)
        {
            // First repeats OPC? every second until it answers 1. It then polls the state every 3
            // s like TurnOffSignal. On the first pass it sends MsrOff and SigOff with pauses
            // before requesting ON. A failed state query ends it with failure at once.
            bool retok = false;
            int tryedTime = 3000;                     /*重试间隔*/
            int waitMRO = (timeout + tryedTime - 1) / tryedTime; /*轮询计数*/
            int maxRetryOn = waitMRO;    /*轮询最大次数*/
            string statusNow = string.Empty;

            int n = 0;
            do
            {
                CommonFunction.DoBusyWait(OnceSwtchChnlTrbl);
                retok = gpib.Collect<Int32>(GetCmd("OPC?"), out n);
            } while (n != 1);

            do
            {
                retok = gpib.Collect<string>(GetCmd("Signal?"), out statusNow);
                if (!retok)
                    return new ReturnInfo(false);

                if (IsSignalOn(statusNow))
                    return new ReturnInfo(true);

                if (waitMRO == maxRetryOn)
                {
                    gpib.Control(GetCmd("MsrOff"));
                    CommonFunction.DoBusyWait(500);

                    gpib.Control(GetCmd("SigOff"));
                    CommonFunction.DoBusyWait(OnceSwtchChnlTrbl);

                    gpib.Control(GetCmd("Signal"), "ON");
                }
                CommonFunction.DoBusyWait(tryedTime);
            } while (waitMRO-- > 0);

            return new ReturnInfo(false);
        }

        #region React to Test Config Modified

        #region EMTC

        /// <summary>
        /// Case-insensitive mapping from setting text to the instrument's uplink power-control
        /// code, for example "CLoop" to "CLO". Unknown text gives "MAXP".
        /// </summary>
        private string DecideULMode(string ulMode)
        {
            switch (ulMode.ToLower())
            {
                case "maxpower": return "MAXP";
                case "cloop": return "CLO";
                case "minpower": return "MINP";
                case "constant": return "CONS";
                case "single": return "SING";
                case "udsingle": return "UDS";
                case "udcontinuous": return "UDC";
                case "alt0": return "ALT0";
            }
            return "MAXP";
        }


        /// <summary>
        /// Maps MHz text to the bandwidth code and RB count, for example "5" to B050 with 25 RB.
        /// Unknown text gives B100 with 50 RB for FDD and B200 with 100 RB otherwise, which is why
        /// isFDD must be set first.
        /// </summary>
        private string DecideBandwidth(string bw, out int rb)
        {
            switch (bw)
            {
                case "1.4": rb = 6; return "B014";
                case "3": rb = 15; return "B030";
                case "5": rb = 25; return "B050";
                case "10": rb = 50; return "B100";
                case "15": rb = 75; return "B150";
                case "20": rb = 100; return "B200";
                default:
                    if (isFDD) { rb = 50; return "B100"; }
                    rb = 100; return "B200";
            }
        }

        /// <summary>
        /// Returns a single budget of 1, which becomes allocTimes.
        /// </summary>
        private List<Int64> DecideAllocTimes()
        {
            List<Int64> times = new List<Int64>();
            times.Add(1);
            return times;
        }

        /// <summary>
        /// "16-QAM" maps to Q16. "64-QAM" maps to Q64 for downlink but to QPSK for uplink, and
        /// anything else maps to QPSK.
        /// </summary>
        private String DecideModulation(Boolean isUplink, String mod)
        {
            switch (mod.ToUpper())
            {
                case "16-QAM": return "Q16";
                case "64-QAM": return isUplink ? "QPSK" : "Q64";
                default: return "QPSK";
            }
        }

        /// <summary>
        /// Set Schedule Type
        /// </summary>
        private void SetScheduleType()
        {
            // After writing, the instrument's own answer replaces styp. A "CQI" answer is only
            // logged, and AllocRsrc then sends no allocation.
            gpib.Control(GetCmd("Schedule"), styp);

            styp = QueryDeviceData("Failed to query scheduling type.", "Schedule?");
            if (styp.ToUpper() == "CQI")
            {
                LogHelper.Test(LogLevel.INFO, "Scheduling type is \"CQI\", which is not suitable for testing. Please fix it and set \"RB\" manually then click \'OK\' to continue.", LogDisplay.CONSOLE);

            }
        }

        /// <summary>
        /// "RMC" must match exactly. "UDTT" or text containing "tti" gives UDTT, and "EMAM" or text
        /// containing "emtc auto" gives EMAM. Anything else gives UDCH.
        /// </summary>
        private String DecideScheduleType(String st)
        {
            if (st == "RMC")
                return st;
            if (st.ToUpper() == "UDTT" || st.ToLower().Contains("tti"))
                return "UDTT";
            if (st.ToUpper() == "EMAM" || st.ToLower().Contains("emtc auto"))
                return "EMAM";
            return "UDCH";
        }

        /// <summary>
        /// Accepted ranges, with the replacement used outside them: uplink Q16 10..21 (else 10),
        /// other uplink 0..10 (else 6), downlink Q16 9..14 (else 9), other downlink 0..9 (else 5).
        /// </summary>
        private Int32 FitTBS(Boolean isUplink,String modulation, Int32 tbs)
        {
            if (isUplink)
            {
                switch (modulation)
                {
                    case "Q16":
                        if (tbs < 10 || tbs > 21)
                            return 10;
                        break;
                    default:
                        if (tbs < 0 || tbs > 10)
                            return 6;
                        break;
                }
            }
            else
            {
                switch (modulation)
                {
                    case "Q16":
                        if (tbs < 9 || tbs > 14)
                            return 9;
                        break;
                    default:
                        if (tbs < 0 || tbs > 9)
                            return 5;
                        break;
                }
            }
            return tbs;
        }

        private void FitRBAlloc()
        {
        }

        /// <summary>
        /// Decide ENP Mode
        /// </summary>
        /// <param name="mode">Mode</param>
        /// <returns></returns>
        private String DecideENPMode(String mode)
        {
            // null gives "MAN". The text is upper-cased, "AUTO" becomes "ULPC", and anything other
            // than "ULPC" becomes "MAN".
            if (mode == null)
                return "MAN";
            mode = mode.ToUpper();
            if (mode == "AUTO")
                mode = "ULPC";
            if (mode != "ULPC")
                mode = "MAN";
            return mode;
        }

        /// <summary>
        /// Decide Uplink subframes.
        /// </summary>
        /// <returns></returns>
        private List<Int32> DecideULSubframes(Int32 tddCfg)
        {
            // FDD uses every subframe. For TDD the list holds the uplink subframes of the chosen
            // configuration, and configuration 1 doubles as the fallback for unknown indexes.
            if (isFDD) return new List<Int32>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            switch (tddCfg)
            {
                case 0: return new List<Int32>() { 2, 3, 4, 7, 8, 9 };
                case 2: return new List<Int32>() { 2, 7 };
                case 3: return new List<Int32>() { 2, 3, 4 };
                case 4: return new List<Int32>() { 2, 3 };
                case 5: return new List<Int32>() { 2 };
                case 6: return new List<Int32>() { 2, 3, 4, 7, 8 };
                case 1:
                default:
                    return new List<Int32>() { 2, 3, 7, 8 };
            }
        }

        /// <summary>
        /// Decide Downlink subframes.
        /// </summary>
        /// <returns></returns>
        private List<Int32> DecideDLSubframes(Int32 tddCfg)
        {
            // FDD uses every subframe. TDD configurations 3 to 5 give subframe 1 only, and every
            // other index gives subframes 1 and 6.
            if (isFDD) return new List<Int32>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            switch (tddCfg)
            {
                case 3:
                case 4:
                case 5: return new List<Int32>() { 1 };
                default:
                    return new List<Int32>() { 1, 6 };
            }
        }

        /// <summary>
        /// Demcide Additional Spectrum Emission
        /// </summary>
        /// <param name="ns">Autocell command string</param>
        /// <returns>NS_XX</returns>
        private String DecideAdditionalSpectrumEmission(String ns)
        {
            // Empty or null text gives "NS01". Otherwise it is upper-cased with underscores
            // removed, so "ns_05" becomes "NS05".
            if (String.IsNullOrEmpty(ns))
                return "NS01";
            else
                return ns.ToUpper().Replace("_", String.Empty);
        }

        #endregion


        private int DecideFindingSensWay(string way)
        {
            // "half-interval search" in any letter case gives 2. Anything else gives 1 when
            // useRPCI is set and 0 otherwise.
            switch (way.ToLower())
            {
                case "half-interval search": return 2;
            }
            return useRPCI ? 1 : 0;
        }


        private Int32 RoundRxSample(Int32 number)
        {
            return number;
        }

        #endregion

        #region Connectivity

        private Boolean IsConnected()
        {
            // Connected only when the RRC state answer is CONN and the packet-switched state
            // answer is CEST; both are checked through gpib.Decide.
            return gpib.Decide("SENSe:LTE:SIGN:RRCState?", "CONN") &&
                    gpib.Decide("FETC:LTE:SIGN1:PSW:STAT?", "CEST");
        }

        /// <summary>
        /// Determine the state of connection.
        /// Connected or not, or in a transient state.
        /// </summary>
        /// <returns>Connected or Disconnected</returns>
        private Boolean IsConnected(out String state)
        {
            // If the first state answer satisfies IsAttached, it starts a call, waits 1 s and
            // allows up to nine more 1 s waits while the state stays ALER, PAG or REL. If the
            // first answer does not, tryCount goes from 0 to -1 and the decision is made at once.
            // It returns true only for state CEST with RRC answer CONN.
            Boolean calledOnce = true;
            Int32 tryCount = 0;
            while (true)
            {
                state = QueryDeviceData("Failed to check connection.", CMW270Enum.FunctionCMD.CALL_STATE.ToString());

                bool isok;
                string retstr;
                isok = gpib.Collect<string>("SENSe:LTE:SIGN:RRCState?", out retstr);
                if (calledOnce && IsAttached(state))
                {
                    StartCall();
                    calledOnce = false;
                    tryCount = WaitENPAlter;
                    CommonFunction.DoBusyWait(OnceSwtchChnlTrbl);
                }
                else if (--tryCount > 0 && IsTransientState(state))
                {
                    CommonFunction.DoBusyWait(OnceSwtchChnlTrbl);
                }
                else
                {
                    if (state == CMW270Enum.Cell.CEST.ToString() && retstr == "CONN")
                        return true;

                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Set Prober.
        /// </summary>
        private void SetProber<T>(String cmdStr, T para, Boolean needCellOff = false)
        {
            // Builds the query by appending "?" and the write template by appending " {0}". A null
            // or blank value returns before anything is queried.
            if (para == null || String.IsNullOrWhiteSpace(para.ToString()))
                return;

            String cmdQuery = cmdStr + "?";
            cmdStr += " {0}";
            SetProber<T>(cmdQuery, cmdStr, para, needCellOff);
        }

        /// <summary>
        /// Set Prober.
        /// </summary>
        private void SetProber<T>(String cmdQuery, String cmdStr, T para, Boolean needCellOff = false)
        {
            // The value is written only when the parsed answer does not equal para under T's
            // Equals. needCellOff switches the signal off first, and turning it back on is left to
            // the caller.
            if (para == null || String.IsNullOrWhiteSpace(para.ToString()))
                return;

            bool isok;
            T retval;
            string retstr;
            isok = gpib.Collect<T>(cmdQuery, out retval, out retstr);
            if (!retval.Equals(para))
            {
                if (needCellOff)
                    TurnOffSignal(SignalOnOffTimeout);

                String cmd = String.Format(cmdStr, para);
                gpib.Control(cmd);
            }
        }

        /// <summary>
        /// Detect whether the phone is ready for call.
        /// </summary>
        /// <returns>Ready or not</returns>
        private bool IsReady2Call(out String state)
        {
            // Ready means the call state is idle ("ON" or "SYNC") or passes IsAttached. The
            // ReturnInfo from IsIdle is not examined.
            Boolean isIdle = false;
            IsIdle(out state, out isIdle);

            if (isIdle || IsAttached(state))
                return true;

            return false;
        }

        /// <summary>
        /// Detect the phone is Idle or Attached.
        /// </summary>
        /// <returns>what's going on</returns>
        private ReturnInfo IsIdle(out String state, out Boolean checkRlt)
        {
            // Queries the call state and upper-cases it, with null becoming empty. checkRlt is
            // true for "ON" or "SYNC". A failed query returns a failing ReturnInfo with checkRlt
            // false.
            ReturnInfo retObj = new ReturnInfo(false);
            checkRlt = false;

            bool isok;
            string retstr;
            isok = gpib.Collect<string>(GetCmd(CMW270Enum.FunctionCMD.CALL_STATE.ToString()), out state, out retstr);
            if (!isok)
            {
                retObj.isOK = false;
                retObj.message = "Failed to query IDLE.";
                return retObj;
            }
            state = (state != null) ? state.ToUpper() : String.Empty;
            if (state == "ON" || state == "SYNC")
                checkRlt = true;

            retObj.isOK = true;
            return retObj;
        }

        /// <summary>
        /// Catch ThreadAbortException when being waiting in loop.
        /// </summary>
        /// <param name="waitTime">waiting time.</param>
        private bool CatchThreadAbortException(Int32 waitTime)
        {
            // Sleeps in slices of at most 10 ms (WaitENPAlter) until waitTime is used up, so 100
            // ms gives ten sleeps. A waitTime below 1 is raised to 1. It returns true only when a
            // ThreadAbortException interrupts a sleep, and the runtime re-raises that exception
            // when the catch block ends.
            if (waitTime < 1)
                waitTime = 1;
            Int32 singleWait = waitTime < WaitENPAlter ? waitTime : WaitENPAlter;
            try
            {
                while (waitTime > 0)
                {
                    Thread.Sleep(singleWait);
                    waitTime -= singleWait;
                }
                return false;
            }
            catch (ThreadAbortException)
            {
                return true;
            }
        }

        /// <summary>
        /// Detect the status of the connection.
        /// </summary>
        /// <returns>Transit or not</returns>
        private bool IsTransientState(out String state)
        {
            // Queries the call state and passes it to the string overload.
            string channelno;
            gpib.Collect<string>(GetCmd(CMW270Enum.FunctionCMD.CALL_STATE.ToString()), out state, out channelno);
            return IsTransientState(state);
        }

        private bool IsTransientState(String state)
        {
            // Transient states are ALER, PAG and REL in any letter case. null counts as not
            // transient.
            state = (state != null) ? state.ToUpper() : String.Empty;
            if (state == "ALER" || state == "PAG" || state == "REL")
                return true;

            return false;
        }

        private Boolean IsSignalOn(String statusNow)
        {
            // Case-insensitive match on "ON"; null gives false.
            if (statusNow == null)
                return false;

            return statusNow.ToUpper() == @"ON";
        }

        private Boolean Has2ResetCall()
        {
            return false;
        }

        private void RingOff(Boolean absolute)
        {
            // Half of callPoll is the poll interval, so with callTmt 60000 and callPoll 2000 up to
            // 60 passes run. When absolute is false, one hang-up request is sent and the method
            // returns. Otherwise it repeats until the state is idle or "OFF".
            Int32 callPolling = callPoll / 2;
            Int32 runs = (callTmt + callPolling - 1) / callPolling;
            String state = String.Empty;
            while (runs-- > 0)
            {
                RingOff();

                if (!absolute)
                    return;

                Boolean isIdle;
                IsIdle(out state, out isIdle);
                if (!isIdle && !IsSignalOff(state))
                {
                    CommonFunction.DoBusyWait(callPolling);
                    continue;
                }
                return;
            }
        }

        private Boolean IsSignalOff(String statusNow)
        {
            // Case-insensitive match on "OFF"; null gives false.
            if (statusNow == null)
                return false;

            return statusNow.ToUpper() == @"OFF";
        }

        private ReturnInfo GetEis(out Double eis)
        {
            // The loop body ends in break or return on its first pass, so one connection check is
            // made. A lost connection triggers Reconnect, and if ShouldSkipThisPos(true) then
            // applies, the result is NeedFix with success. Otherwise FindSens runs and the
            // expected power returns to enpDft.
            Int32 tryCnt = 6;
            eis = NeedFix;
            ReturnInfo retInfo = new ReturnInfo(false);

            while (tryCnt-- > 0)
            {
                if (!IsConnected())
                {
                    Reconnect();
                    
                    if (ShouldSkipThisPos(true))
                    {
                        SetENP(enpDft); /*set ENP to default value*/
                        eis = NeedFix;
                        return new ReturnInfo(true);
                    }
                }

                break;
            }

            eis = FindSens();

            SetENP(enpDft); /*set ENP to default value*/

            return new ReturnInfo(true);
        }

        private ReturnInfo GetEirp(out Double eirp)
        {
            // Takes one EIRP reading per position: up to six attempts, each checking the
            // connection and correcting the uplink first. After a successful correction the
            // readings are trimmed and averaged. Any valid result gets the per-channel-range delta
            // added.
            var retObj = new ReturnInfo(false); //返回值
            eirp = NeedFix;

            List<Double> powers = new List<Double>();
            Int32 countOfClpc = 6, OoS = 0;
            Int32 eat = eirpEat;
            Double power = 0.0d;
            
            Double avg = 0.0d;
            Double sum = 0.0d;
            Double si = 0.0d;

            string rstr;
            // A failed uplink correction leaves powers empty and moves to the next attempt, so an
            // uplink that never corrects ends with eirp as NeedFix.
            while (countOfClpc-- > 0)
            {
                if (!IsConnected())
                {
                    Reconnect();
                    if (ShouldSkipThisPos(true))
                    {
                        SetENP(enpDft); /*set ENP to default value*/
                        eirp = NeedFix;
                        return new ReturnInfo(true);
                    }
                }

                if (CorrectUplinkStatus(out OoS, out eirp))
                {
                    // Takes eirpEat further corrected readings, with one eirpDelay pause midway.
                    // With eirpEat 4, eat runs 3, 2, 1, 0 and the pause comes on the pass where
                    // eat is 2. Only the last reading survives into eirp.
                    while (eat-- > 0)
                    {
                        if (eat == eirpEat / 2)
                        {
                            CommonFunction.DoBusyWait(eirpDelay); // 等待UE Power结果稳定
                        }

                        CorrectUplinkStatus(out OoS, out eirp);
                    }

                    if (Utils.NE(eirp, NeedFix))
                    {
                        powers.Add(eirp);
                    }

                    // Gathers up to measurePowerCnt readings in total, keeping only valid ones.
                    // With the default of 1 this loop does not run.
                    for (int count = 1; count < measurePowerCnt; ++count)//判断重测
                    {
                        if (CorrectUplinkStatus(out OoS, out eirp))
                        {
                            if (Utils.NE(eirp, NeedFix))
                                powers.Add(eirp);
                        }
                    }

                    if (powers.Count == 0)
                    {
                        eirp = NeedFix;
                        break;
                    }

                    // doubtValue is set when any kept reading is 2 dB or more from the mean, or
                    // when fewer readings were kept than requested.
                    if (powers.Count > 1)
                    {
                        avg = powers.Average();  //平均值
                        foreach (Double dis in powers)
                        {
                            if (Utils.GE(Math.Abs(dis - avg), 2))
                            {
                                doubtValue = true;
                                break;
                            }
                        }
                        if (powers.Count != measurePowerCnt)  //检查否有测试失败
                        {
                            doubtValue = true;
                        }

                    }

                    powers.Sort();

                    // With more than two readings, the lowest and highest are dropped: from 10,
                    // 11, 11.5, 12 and 14, the values 11, 11.5 and 12 remain to be averaged.
                    if (powers.Count > 2) //数量大于2，去掉最大，最小值
                    {
                        powers.RemoveAt(0);  //去掉最小
                        powers.RemoveAt(powers.Count - 1);
                    }

                    //求线性值的平均
                    for (Int32 i = 0; i < powers.Count; ++i)
                    {
                        sum = sum + powers[i].LogToReal();
                    }

                    // The readings are averaged as linear values through LogToReal and converted
                    // back with RealToLog, rather than averaging the logarithmic values directly.
                    // The outer loop ends after this first successful attempt.
                    eirp = (sum / powers.Count).RealToLog();
                    
                    break;
                }
            }

            // Auxiliary measure workaround for the problem that 
            // sometimes all the Trigger settings are lost which results 
            // in failing to trigger under CLPC mode
            if (OoS != 0 && Utils.SE(eirp, NeedFix))
            {
                // Two consecutive attempts ending without a value after an out-of-sync reading
                // cycle the signal off and on, then reset the counter.
                ++eirpTrgTimeOutCnt;
                if (eirpTrgTimeOutCnt >= 2)
                {
                    TurnOffSignal(SignalOnOffTimeout);
                    CommonFunction.DoBusyWait(500);
                    TurnOnSignal(SignalOnOffTimeout);
                    checkConn = true;
                    eirpTrgTimeOutCnt = 0;
                }
            }

            SetENP(enpDft);

            if (Utils.NE(eirp, NeedFix))
                eirpTrgTimeOutCnt = 0;

            //若存在倒台路损增量，则将EIRP值加上此增量并返回
            si = 0.0;
            // The delta is looked up by the string form of the band's txChanRange and is 0 when
            // the key is absent.
            String bkey = emtcModel.publicPart.band.txChanRange.ToString();
            if (plTrpDeltaSet.ContainsKey(bkey))
            {
                si = plTrpDeltaSet[bkey];
            }
            // NeedFix passes through unchanged; any other value gets the delta added, so 20.5 with
            // a delta of 0.3 returns 20.8.
            eirp = Utils.SE(eirp, NeedFix) ? NeedFix : (eirp + si);
            retObj.isOK = true;
            return retObj;
        }

        /// <summary>
        /// AllocRsrc
        /// </summary>
        /// <param name="model"></param>
        private void AllocRsrc(MeterParameterEMTC model, bool full = false)
        {
            // allocTimes is decremented before the check, so with its initial 1 only the first
            // call proceeds and every later call returns here. The band's txValue and rxValue
            // lists must each hold at least one entry.
            if (allocTimes-- <= 0)
                return;

            #region return
            if (model.publicPart.band == null)
                return;
            #endregion
            
            int ulrbsz = Convert.ToInt32(model.publicPart.band.txValue.FirstOrDefault().ulRBSize);
            int ulrbst = Convert.ToInt32(model.publicPart.band.txValue.FirstOrDefault().ulRBStart);
            int dlrbsz = Convert.ToInt32(model.publicPart.band.rxValue.FirstOrDefault().dlRBSize);
            int dlrbst = Convert.ToInt32(model.publicPart.band.rxValue.FirstOrDefault().dlRBStart);
            
            // EMTC RB Alloc，RB示例[1,1-[1,2]-[8,13]-[15,20]-[22,27]-41-50]
            if (styp.ToUpper() == "RMC")
            {
                // RMC example for 10 MHz: UL start 20 with size 1 gives narrowband "NB3" and
                // position "HIGH", and DL start 31 gives "MID" and "LOW". Element 1 goes to the RB
                // position command and element 0 to the narrowband command.
                List<string> ulis = DecideRmcULRbPos(bandwidthUI, ulrbst, ulrbsz);
                List<string> dlis = DecideRmcDLRbPos(bandwidthUI, dlrbst);

                gpib.Control(GetCmd("EMTCRmcRb"), "UL", ulrbsz, ulModulation, ulTBS);
                gpib.Control(GetCmd("EMTCRmcRb"), "DL", dlrbsz, dlModulation, dlTBS);

                if (ulis != null)
                {
                    gpib.Control(GetCmd("EMTCRmcRbPos"), "UL", ulis[1]);
                    gpib.Control(GetCmd("EMTCRmcNbPos"), "UL", ulis[0]);
                }

                if (dlis != null)
                {
                    gpib.Control(GetCmd("EMTCRmcRbPos"), "DL", dlis[1]);
                    gpib.Control(GetCmd("EMTCRmcNbPos"), "DL", dlis[0]);
                }
            }
            
            // EMTC RB Alloc，RB示例[1,20]
            if (styp.ToUpper() == "EMAM")
            {
                // EMAM example for 10 MHz: start 14 falls in narrowband 2 (RBs 13..18) with offset
                // 1. The command then carries N6,1,2 for six RBs. A start outside every narrowband
                // yields null and no command for that direction.
                List<Int32> ulis = DecideRbPos(bandwidthUI, ulrbst);
                List<Int32> dlis = DecideRbPos(bandwidthUI, dlrbst);

                if (ulis != null)
                    gpib.Control(GetCmd(@"EMTCRB"), "UL", ulrbsz, ulis[1], ulis[0], ulModulation, ulTBS);
                if (dlis != null)
                    gpib.Control(GetCmd(@"EMTCRB"), "DL", dlrbsz, dlis[1], dlis[0], dlModulation, dlTBS);
            }

            return;
        }
        
        private static Dictionary<string, Dictionary<int, List<int>>> NBTable
        {
            // Builds a new table on every access. It maps bandwidth text to narrowband index and
            // then to the inclusive first and last RB of that six-RB narrowband. A bandwidth text
            // missing from the table makes the caller's indexer throw KeyNotFoundException.
            get
            {
                // [Nb(1.4MHz):0]
                Dictionary<string, Dictionary<int, List<int>>> dic = new Dictionary<string, Dictionary<int, List<int>>>() 
                { 
                    {"1.4", new Dictionary<int, List<int>>(){{0, new List<int>(){0, 5}}}},

                    // [Nb(3MHz):0-1]
                    {"3", new Dictionary<int, List<int>>(){{0, new List<int>(){1, 6}}, 
                        {1, new List<int>(){8, 13}}}
                    },

                    // [Nb(5MHz):0-3]
                    {"5", new Dictionary<int, List<int>>(){{0, new List<int>(){0, 5}},
                        {1, new List<int>(){6, 11}}, {2, new List<int>(){13, 18}},
                        {3, new List<int>(){19, 24}}}
                    },

                    // [Nb(10MHz):0-7]
                    {"10", new Dictionary<int, List<int>>(){{0, new List<int>(){1, 6}},
                        {1, new List<int>(){7, 12}}, {2, new List<int>(){13, 18}}, {3, new List<int>(){19, 24}}, 
                        {4, new List<int>(){25, 30}}, {5, new List<int>(){31, 36}}, {6, new List<int>(){37, 42}},
                        {7, new List<int>(){43, 48}}}
                    },

                    // [Nb(15MHz):0-11]
                    {"15", new Dictionary<int, List<int>>(){{0, new List<int>(){1, 6}},
                        {1, new List<int>(){7, 12}}, {2, new List<int>(){13, 18}}, {3, new List<int>(){19, 24}}, 
                        {4, new List<int>(){25, 30}}, {5, new List<int>(){31, 36}}, {6, new List<int>(){38, 43}},
                        {7, new List<int>(){44, 49}}, {8, new List<int>(){50, 55}}, {9, new List<int>(){56, 61}},
                        {10, new List<int>(){62, 67}}, {11, new List<int>(){68, 73}}}
                    },

                    // [Nb(20MHz):0-15]
                    {"20", new Dictionary<int, List<int>>(){{0, new List<int>(){2, 7}},
                        {1, new List<int>(){8, 13}}, {2, new List<int>(){14, 19}}, {3, new List<int>(){20, 25}}, 
                        {4, new List<int>(){26, 31}}, {5, new List<int>(){32, 37}}, {6, new List<int>(){38, 43}},
                        {7, new List<int>(){44, 49}}, {8, new List<int>(){50, 55}}, {9, new List<int>(){56, 61}},
                        {10, new List<int>(){62, 67}}, {11, new List<int>(){68, 73}}, {12, new List<int>(){74, 79}},
                        {13, new List<int>(){80, 85}}, {14, new List<int>(){86, 91}}, {15, new List<int>(){92, 97}}}
                    }
                };

                return dic;
            }
        }


        /// <summary>
        /// Decide the RB Position.
        /// </summary>
        /// <param name="bw">Bandwidth</param>
        /// <param name="rbStart">RB First Start</param>
        /// <returns>RB Position</returns>
        private static List<Int32> DecideRbPos(string bw, int rbStart)
        {
            // Scans narrowbands in index order and returns the first whose inclusive range
            // contains rbStart, as [narrowband, offset]. Example for 5 MHz: rbStart 20 lies in
            // 19..24, giving [3, 1].
            Dictionary<int,List<int>> rbTable = NBTable[bw];
            for(int nb=0; nb<rbTable.Count; ++nb)
            {
                if (rbStart >= rbTable[nb][0] && rbStart <= rbTable[nb][1])
                {
                    return new List<Int32>() { nb, rbStart - rbTable[nb][0] };
                }
            }
            return null;
        }

        /// <summary>
        /// Decide the RB Position for Rmc.
        /// </summary>
        /// <param name="bw">Bandwidth</param>
        /// <param name="rbStart">RB First Start</param>
        /// <param name="rbSize">RB Size</param>
        /// <returns>RB Position</returns>
        private static List<String> DecideRmcULRbPos(string bw, int rbStart, int rbSize)
        {
            // Names the narrowband LOW for index 0, HIGH for the last index and "NB" plus the
            // index otherwise. For a single RB, offset 0 gives LOW, 3 gives MID and any other
            // offset gives HIGH; wider allocations give LOW only at offset 0. Example for 20 MHz:
            // start 92 gives ["HIGH", "LOW"].
            Dictionary<int, List<int>> rbTable = NBTable[bw];
            string iNB = "LOW";
            string iRB = "LOW";
            int offset = 0;
            for (int nb = 0; nb < rbTable.Count; ++nb)
            {
                if (rbStart >= rbTable[nb][0] && rbStart <= rbTable[nb][1])
                {
                    if (nb == 0)
                        iNB = "LOW";
                    else if (nb == rbTable.Count - 1)
                        iNB = "HIGH";
                    else
                        iNB = "NB" + nb;

                    offset = rbStart - rbTable[nb][0];
                    if (rbSize == 1)
                    {
                        iRB = offset == 0 ? "LOW" : (offset == 3 ? "MID" : "HIGH"); ;
                    }
                    else
                        iRB = offset == 0 ? "LOW" : "HIGH";
                    return new List<string>() { iNB, iRB };
                }
            }
            return null;
        }


        /// <summary>
        /// Decide the RB Position for Rmc.
        /// </summary>
        /// <param name="bw">Bandwidth</param>
        /// <param name="rbStart">RB First Start</param>
        /// <returns>RB Position</returns>
        private static List<String> DecideRmcDLRbPos(string bw, int rbStart)
        {
            // Only listed bandwidth and narrowband pairs get LOW, MID or HIGH; every other match
            // keeps "GPP3". The RB position is always "LOW". Example for 20 MHz: start 56 lies in
            // narrowband 9 and gives ["MID", "LOW"].
            Dictionary<int, List<int>> rbTable = NBTable[bw];
            string iNB = "GPP3";
            for (int nb = 0; nb < rbTable.Count; ++nb)
            {
                if (rbStart >= rbTable[nb][0] && rbStart <= rbTable[nb][1])
                {
                    if (nb == 0 && (bw == "5" || bw == "10" || bw == "20"))
                        iNB = "LOW";
                    else if ((nb == 5 && bw == "10") || (nb == 9 && bw == "20"))
                        iNB = "MID";
                    else if ((nb == 3 && bw == "5") || (nb == 7 && bw == "10") || (nb == 15 && bw == "20"))
                        iNB = "HIGH";
                    return new List<string>() { iNB, "LOW" };
                }
            }
            return null;
        }


        /// <summary>
        /// Set ENP Mode.
        /// </summary>
        /// <param name="mode">mode</param>
        private void SetENPMode(String mode)
        {
            // Anything other than "ULPC", in any letter case, is sent as "MAN". Manual mode also
            // writes the enpMrgn margin.
            if (mode == null || (mode = mode.ToUpper()) != "ULPC")
                mode = "MAN";

            gpib.Control(GetCmd(@"ENPMode"), mode);

            if (mode == "MAN")
                gpib.Control(GetCmd(@"ENPMrgn"), enpMrgn);
        }

        private void Wait4Signaling()
        {
            // Polls every 2 s while the call state is transient. runs is the larger of 10 and
            // callTmt/2000, so 60000 ms allows 30 polls and short timeouts still allow 10.
            Int32 polling = 2000;
            Int32 runs = Math.Max(WaitENPAlter, callTmt / polling);

            while (IsTransientState() && runs-- > 0)
            {
                CommonFunction.DoBusyWait(polling);
            }
        }

        private bool IsTransientState()
        {
            string retstr = string.Empty;

            return IsTransientState(out retstr);
        }

        private Boolean IsSignalReady(String syncState)
        {
            // Ready only when the sync state is "ADJ" in any letter case; null gives false.
            if (syncState == null)
                return false;

            return syncState.ToUpper() == "ADJ";
        }


        /// <summary>
        /// Init TIS Amplitude.
        /// </summary>
        /// <param name="power">power</param>
        /// <returns>Return Info</returns>
        private Double InitTISAmplitude(Double power)
        {
            // Keeps a starting level within dlMin..dlLvl, using dlLvl when it falls outside. It
            // records dlLvl as rpciTopPwr, the level FindSensBySrch restores when useRPCI is set.
            power = Utils.CheckRange<Double>(power, dlMin, dlLvl, dlLvl);

            rpciTopPwr = dlLvl;

            return power;
        }

        /// <summary>
        /// Init TIS AmpStep.
        /// </summary>
        /// <param name="step">step</param>
        /// <returns>Return Info</returns>
        private Double InitTISAmpStep(Double step)
        {
            // Rounds to one decimal, away from zero at the midpoint, then caps at 5 and replaces
            // anything under 0.6 with 1. So 0.55 becomes 0.6 and is kept, while 0.54 becomes 0.5
            // and then 1.
            step = Math.Round(step, 1, MidpointRounding.AwayFromZero);
            if (step > 5)
                step = 5;
            else if (step < 0.6)
            {
                step = 1;
            }

            return step;
        }

        /// <summary>
        /// Init TIS Precision.
        /// </summary>
        /// <param name="prec">prec</param>
        /// <returns>Return Info</returns>
        private Double InitTISPrecision(Double prec)
        {
            // Rounds to one decimal and replaces results outside 0.1..0.5 with 0.3, so 0.04 and
            // 0.6 both become 0.3.
            prec = Math.Round(prec, 1, MidpointRounding.AwayFromZero);
            if (prec < 0.1 || prec > 0.5)
            {
                prec = 0.3;
            }
            return prec;
        }

        /// <summary>
        /// Correct Uplink.
        /// </summary>
        /// <returns>Return Info</returns>
        private Boolean CorrectUplink()
        {
            // Runs one uplink correction and logs whether it fitted. ReadBLER calls it once after
            // an unreliable first reading.
            int OoS = 0;
            double power = 0.0d;
            string state = string.Empty;

            bool fit = CorrectUplinkStatus(out OoS, out power); 

            if (fit)
            {
                state = "fit";
            }
            else
            {
                state = "unfit";
            }

            LogHelper.Test(LogLevel.INFO, "Uplink " + state + ".", LogDisplay.CONSOLE);

            return fit;
        }

        /// <summary>
        /// Correct Uplink Status.
        /// </summary>
        /// <param name="reliability">reliability</param>
        /// <param name="power">power</param>
        /// <returns>Return Info</returns>
        private Boolean CorrectUplinkStatus(out Int32 reliability, out Double power)
        {
            // Reads the uplink up to enpStpInit times and moves the expected power by a shrinking
            // offset around the unchanged enp. Example with enp 15 and enpStpInit 7: the first
            // pass has cnt 7, so UD sets 8; the second has cnt 6, so another UD sets 9; an OD on
            // the third, with cnt 5, sets 20.
            Boolean ok = false;
            Boolean done = false;
            Int32 cnt = enpStpInit + 1;
            Int32 retries = 0;
            Int32 rta = 0;
            Double sum = 0.0d;
            Int32 pktLenth = emtcModel.publicPart.totalSamplePoint;
            CMW270Enum.Reliability reli = CMW270Enum.Reliability.OK;

            reliability = 0;
            power = NeedFix;

            while (!done && --cnt > 0)
            {
                Int32 count;

                MeasUETxOnce(out power, out count, out reliability);

                #region Uplink Status Machine
                reli = ParseReliability(reliability);

                switch (reli)
                {
                    case CMW270Enum.Reliability.OK:
                        // "Uplink corrected." is logged only when OK arrives after at least one
                        // adjustment, because the first pass has cnt equal to enpStpInit.
                        if (cnt < enpStpInit)
                        {
                            LogHelper.Test(LogLevel.PROCESS, "Uplink corrected.", LogDisplay.CONSOLE);
                        }

                        ok = true;
                        done = true;
                        break;
			        case CMW270Enum.Reliability.UD:
                        SetENP(enp - cnt);
                        retries = 0;
                        break;
                    case CMW270Enum.Reliability.OD:
                        SetENP(enp + cnt);
                        retries = 0;
                        break;
                    case CMW270Enum.Reliability.OoS:
                        // Out-of-sync readings do not use up the budget, since ++cnt cancels the
                        // loop's decrement. The first three add their linear power. On the fourth,
                        // omitOoS decides between success with the average of those three and
                        // failure with NeedFix; the fourth reading is not included.
                        if (++retries > 3) //允许几个OoS
                        {
                            ok = omitOoS;
                            power = ok ? (sum / rta).RealToLog() : NeedFix;
                            done = true;
                            break;
                        }
                        sum += power.LogToReal();
                        ++rta;
                        ++cnt;
                        break;
                    // Any other reliability ends the loop with NeedFix and failure.
                    default: /*case OTH: */                
                        power = NeedFix;
                        done = true;
                        break;
                } 
                #endregion
            }

            if (!ok)
            {
                LogHelper.Test(LogLevel.ERROR, "Uplink correction failed.", LogDisplay.CONSOLE);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 3GPP规定灵敏度为BER>=5%的临界点。
        /// </summary>
        private Double FindSens()
        {           
            // Every value of wayOfSensFinding runs FindSensBySrch. Its ReturnInfo is discarded, so
            // only the sens value it leaves is returned.
            Double sens = 0.0;
            switch (wayOfSensFinding)
            {
                case 1:
                case 2:
                default: // srch by me
                {
                    FindSensBySrch(out sens);
                    break;
                }
            }

            return sens;
        }


        #region Test/Find Sensitivity/BLER

        private ReturnInfo FindSensBySrch(out Double sens)
        {
            // Searches downlink level in three phases with shrinking step and growing sample
            // count. After each phase it checks the connection, and a failed reconnect ends the
            // search. If the position is judged skippable, the remaining phases are skipped and
            // sens stays NeedFix. Any exception is caught and reported through the message with
            // its stack trace.
            ReturnInfo retObj = new ReturnInfo(false);
            sens = NeedFix;
            try
            {
                Boolean coarseSrch = true;
                Boolean minSrch = true;
                Boolean attached = false;
                Boolean acrossPath = false;
                Boolean skipPos = false;

                Double bler = 0;
                Double amp_ok = NeedFix;
                Double amp_ng = NeedFix;
                Double amp_ok_pre = -160;
                Double hyst = 0;

                Int32 bpf = 50; /*block_per_fine_search，暂定*/

                Int32 cntTry = 0;

                // pl is the path loss at the model's rx frequency range for the current test mode.
                // rpci_skip is rpciSkip plus pl minus the output attenuation.
                Double pl = GetPathloss(Convert.ToDouble(emtcModel.publicPart.band.rxFreqRange), tMode);
                Double rpci_skip = rpciSkip + pl - (Double)emtcModel.publicPart.externalAttCTSOut;

                amp = ampInit;
                ampStep = (double)emtcModel.publicPart.maximumSearchStepSize;
                
                if (!IsConnected())
                {
                    retObj = ReconnectWithSweepMode();
                    if (!retObj.isOK)
                    {
                        return retObj;
                    }

                    skipPos = ShouldSkipThisPos(false);
                }

                if (!skipPos)
                {
                    // A zero step re-sends the current level without moving it.
                    MoveInSrch(0.0); 
                        
                    // Coarse phase: measures bpfMin subframes per level and lowers by the maximum
                    // step while BLER stays at or below the maximum risk threshold. The first
                    // failing level is undone by raising one step. Example from -60 with step 5: a
                    // failure at -85 ends the phase at -80.
                    while (true)
                    {
                        //测试最大探测块bpfMin,例如200包
                        bler = ReadBLER(bpfMin);
                       
                        //bler比较最大探测门限BLER
                        if (bler <= (Double)emtcModel.publicPart.maximumBLERorTLRiskThreshold)
                        {     
                            MoveInSrch(ampStep);
                        }
                        else
                        {
                            MoveInSrch(0.0 - ampStep);
                            break;
                        }
                    } 

                    if (!IsConnected())
                    {
                        retObj = ReconnectWithSweepMode();
                        if (!retObj.isOK)
                        {
                            return retObj;
                        }

                        skipPos = ShouldSkipThisPos(false);
                    }
                }

                if (!skipPos)
                {
                    MoveInSrch(0.0); /* 复位*/

                    //中速搜索确定最远位置
                    ampStep = (Double)emtcModel.publicPart.middleSearchStepSize;
                    // Middle phase: from the coarse result, lowers by the middle step until BLER
                    // reaches the middle threshold, then raises one step back.
                    while (true)
                    {
                        bler = ReadBLER(bpfMid);//测试中等探测块bpfMid，例如600包
                        if (bler >= emtcModel.publicPart.middleBLERorTLRiskThreshold)
                        {//bler比较中等探测门限BLER
                            MoveInSrch(0.0 - ampStep);
                            break;
                        }
                        else
                        {
                            MoveInSrch(ampStep);
                        }
                    } 

                    if (!IsConnected())
                    {
                        retObj = ReconnectWithSweepMode();
                        if (!retObj.isOK)
                        {
                            return retObj;
                        }

                        skipPos = ShouldSkipThisPos(false);
                    }
                }

                if (!skipPos)
                {
                    //最小探测步长
                    ampStep = (Double)emtcModel.publicPart.minimumSearchPrecision;
                    // Fine phase: lowers by the minimum precision step while BLER stays at or
                    // below the minimum threshold, recording amp_ok on each pass, and stops at the
                    // first failing level, amp_ng. Example from -80 with step 0.5: a first failure
                    // at -81.5 leaves amp_ok -81.0 and amp_ng -81.5.
                    MoveInSrch(0.0);
                    while (true)
                    {
                        bler = ReadBLER(bpfMax);//测试最大探测块bpfMax，例如1200包
                        if (bler > emtcModel.publicPart.minimumBLERorTLRiskThreshold)
                        {//bler比较最小探测门限BLER
                            amp_ng = amp; //占坑（功率增大后变差位置）
                            break;
                        }
                        else
                        {
                            amp_ok = amp; //占坑（功率减小后变好位置）
                            MoveInSrch(ampStep);
                        }
                    }
                    //机头容差
                    hyst = eisHasTail ? (amp_ng - amp_ok) / 2 : 0;

                    if(!acrossPath)
                    {
                        // sens is the failing level plus hyst. With a tail allowed, hyst is
                        // (amp_ng - amp_ok)/2, so the example gives -81.5 + (-0.25) = -81.75;
                        // without a tail it stays -81.5.
                        sens = GetEisEdgePwr() + hyst;
                    }
                    else
                    {
                        sens = rpci_skip;
                    }
                }

                //restore to the initial amplitude
                SetCTSTxPower(useRPCI ? rpciTopPwr : ampInit);
                // After the level is restored, amp and ampStep are reset for the next search. A
                // skippable position turns the result into NeedFix; any other result is rounded to
                // two decimals.
                amp = ampInit;
                ampStep = (Double)emtcModel.publicPart.maximumSearchStepSize;

                #region Internal Barricades
                sens = ShouldSkipThisPos(true) ? NeedFix : Math.Round(sens, 2, MidpointRounding.AwayFromZero);
                #endregion
                retObj.isOK = true;
                return retObj;
            }
             catch (Exception ex)
            {
                retObj.isOK = false;
                retObj.message = ex.Message + ex.StackTrace;
            }
            return retObj;
        }

        /// <summary>
        /// Call lost.
        /// </summary>
        private void OnCallLost()
        {
        }

        /// <summary>
        /// Reconnect by switching the signal off and on and waiting for the DUT.
        /// </summary>
        /// <returns></returns>
        private ReturnInfo ReconnectWithSweepMode()
        {
            // Returns at once when connected. Otherwise it cycles the signal with a 1 s gap,
            // applies the connecting settings and polls every 2 s up to 30 times, about a minute.
            // When the last poll still shows no connection it fails. On success it applies the
            // measuring settings.
            checkConn = true;
            if (IsConnected())
                return new ReturnInfo(true);

            TurnOffSignal(SignalOnOffTimeout);
            CommonFunction.DoBusyWait(OnceSwtchChnlTrbl);
            TurnOnSignal(SignalOnOffTimeout);
            OptimizePage();

            Int32 retryCnt = 30;
            while (retryCnt-- > 0)
            {
                CommonFunction.DoBusyWait(2000);
                if (IsConnected())
                {
                    break;
                }
                else if (retryCnt == 0)
                {
                    return new ReturnInfo(false, 0, "Fail to reconnect DUT");
                }
            }

            FinishPage();

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Move the amp towards the target one.
        /// </summary>
        private void MoveInSrch(Double step)
        {
            // Subtracting means a positive step lowers the downlink level and a negative step
            // raises it. The new level passes through the clamping in SetCTSTxPower.
            amp -= step;
            SetCTSTxPower(amp);
        }
        /// <summary>
        /// 参照CMW家族给的BLER.
        /// </summary>
        /// <param name="bpfNum"></param>
        /// <returns></returns>
        private Double ReadBLER(Int32 bpfNum)
        {
            // Sets the sample count, starts a downlink measurement and parses reliability and BLER
            // or throughput. On an unreliable first reading it retries once if CorrectUplink
            // succeeds; the second pass, with tryTT 2, keeps its result. A missing value counts as
            // 100 for BLER and 0 for throughput. A throughput reading is returned as loss, so 97
            // becomes 3.
            Int32 tryTT = 0;//测试次数
            Int32 reliability = 0;
            Double bler = 0.0d;
            String powers = string.Empty;
            String msg = string.Empty;

            gpib.Control(GetCmd("DLMsrSmpl"), bpfNum);

            while (tryTT++ >= 0)
            {
                gpib.Control(GetCmd("InitRxMsr"));
                if (!LoopCheck(InitialDone, "RDY", 200, 90000))
                {
                    reliability = 6;
                    return NeedFix;
                }

                powers = QueryDeviceData("Failed to measure Rx.", "MsrBER?");

                String[] strArray = powers.Split(',');
                reliability = Utils.StrParseInt(strArray[IdxReli], 102);
                bler = Utils.StrParseDouble(strArray[isBLER ? IdxBLER : IdxTPut], NeedFix);

                if (ParseReliability(reliability) != CMW270Enum.Reliability.OK)
                {
                    if (tryTT <= 1 && CorrectUplink())
                    {
                        continue;
                    }

                    if (Utils.SE(bler, NeedFix))
                        bler = isBLER ? 100.0d : 0.0d;

                    msg = "(" + ResolveReliability(ParseReliability(reliability).ToString()) + ")";
                }
                else
                {
                    if (Utils.SE(bler, NeedFix))
                        bler = isBLER ? 100.0d : 0.0d;
                }
                break;
            }
            
            if (!isBLER)
            {
                bler = 100.0d - bler;
            }

            return bler;
        }

        /// <summary>
        /// Determine if the wait condition is just as expected.
        /// </summary>
        /// <param name="mark">flag for conditional stop</param>
        /// <returns>reach expected condition or not</returns>
        private Boolean InitialDone(String mark)
        {
            // True when the downlink BLER measurement state equals mark, for example "RDY".
            return gpib.Decide(@"FETCh:LTE:SIGN:EBLer:STATe?", mark);
        }

        /// <summary>
        /// Loopcheck.
        /// </summary>
        /// <param name="method">Loop call function</param>
        /// <param name="mark">mark</param>
        /// <param name="cell">polling time per one cell.</param>
        /// <param name="timeout">timeout</param>
        /// <returns>Return Info</returns>
        private Boolean LoopCheck(LoopMethod method, String mark, Int32 cell, Int32 timeout)
        {
            return true;
        }

        /// <summary>
        /// 参照CMW家族给的EIS.
        /// </summary>
        private Boolean IsBLERMeet(Double bler)
        {
            // Only when eisEdgeRng is set: accepts a BLER within ±10 % of the minimum risk
            // threshold, so a threshold of 5 accepts 4.5 to 5.5.
            if (!eisEdgeRng)
                return false;
            
            Double blerLmt = 0.1;
            Double smallLimit = 1.0 - blerLmt;
            if (smallLimit * emtcModel.publicPart.minimumBLERorTLRiskThreshold <= bler
                    && bler <= (1.0 + blerLmt) * emtcModel.publicPart.minimumBLERorTLRiskThreshold)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Combine the most recent amp with hyst.
        /// </summary>
        /// <returns>power to be returned</returns>
        private Double GetEisEdgePwr()
        {
            // Returns the current search level; FindSensBySrch adds the hysteresis itself.
            return amp;
        }
        #endregion Test/Find Sensitivity/BLER
        #endregion
	}
}
