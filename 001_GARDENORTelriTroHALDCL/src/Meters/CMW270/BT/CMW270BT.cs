/*
 * Drives a CMW270 tester through text commands on gpib to set up a Bluetooth Classic or LE link
 * with a device, then measures the device's EIRP and its receive sensitivity (EIS).
 * InitTemplateBTClassic or InitTemplateBTLE loads a parameter model into many private fields and
 * then runs a fixed chain of steps: restart, band and scenario, channel, routing and attenuation,
 * signalling setup, connect-time levels, connection, measurement-time levels and measurement
 * settings. DataCapture is the per-point entry. It checks the link, reconnects when allowed, and
 * calls GetEirp or GetEis. GetEis walks the downlink level down in coarse, middle and fine steps,
 * reading BER or PER until the error rate crosses configured thresholds. All methods share
 * instance state such as tSys, opMode, amp, enp, the level bounds and the current channel, so a
 * template init must run before any measurement call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.BT
{
    /// <summary>
    /// 
    /// </summary>
    public partial class CMW270BT : CMW270Base, IMeterCMW270BT
    {
        /// <summary>
        /// WaitENPAlter (10) is a short wait after each ENP change. It is also an attempt count:
        /// ToConnectDUT's direct-test-mode loop, FinishPage's power-up loop and IsConnected's
        /// Classic poll all count down from it.
        /// </summary>
        private const int WaitENPAlter = 10;
        /// <summary>
        /// Default timeout for TurnOnSignal and TurnOffSignal. With their polling interval of 3000
        /// it gives (120000 + 2999) / 3000 = 40, so the state is queried up to 41 times.
        /// </summary>
        private const int SignalOnOffTimeout = 120000;
        private const double Sigma = 1e-12;

        private static int InsPort;
        /// <summary>
        /// insMaxtoAmp is static, so every CMW270BT instance shares the ceiling that limits the
        /// downlink level in the InitSoul methods when AmpEnable is set.
        /// </summary>
        private static double insMaxtoAmp;

        /// <summary>
        /// Each init loads only one of classicModel and leModel. The other keeps whatever an
        /// earlier init stored, so code paths choose between them by tSys.
        /// </summary>
        private MeterParameterBTClassic classicModel;
        private MeterParameterBTLE leModel;
        /// <summary>
        /// Customer defined the acknowledge action function
        /// </summary>
        private Func<string, bool> ConfirmFunction { get; set; }
        /// <summary>
        /// assign the Customer defined the acknowledge action function
        /// </summary>
        /// <param name="confirmFunction"></param>
        /// <returns></returns>
        public ReturnInfo AssignConfirmFunction(Func<string, bool> confirmFunction)
        {
            ConfirmFunction = confirmFunction;
            return new ReturnInfo(true, 0, null);
        }


        /// <summary>
        /// Field positions in the comma-separated replies: the reliability code is at IdxReli (0)
        /// and BER or PER at IdxBER (1). MeasUETxOnce reassigns IdxPwr on each call (12 for BR, 8
        /// for EDR, 2 otherwise) before reading it.
        /// </summary>
        private int IdxReli = 0;
        private int IdxBER = 1;
        private int IdxPwr = 12;
        private int powerSetDelay = 0;
        /// <summary>
        /// Last paging-address index tried by ToConnectDUT. In LE connection mode, Reconnect
        /// selects it again between call attempts.
        /// </summary>
        private int adressIndexForPage = 1;
        /// <summary>
        /// pccSUX takes the model's signalingUnit. It is the first argument of the flexible routing
        /// command in SetSignalPort8PathB37, which also compares it with the first field of the
        /// read-back.
        /// </summary>
        private string pccSUX = string.Empty;
        /// <summary>
        /// tMode is parsed from the model's testType. It decides uplink or downlink handling in
        /// SetChannel, SetCTSTxPower, SetMeasPara and CheckIfSupportCurrentTest.
        /// </summary>
        private CMW270Enum.TestMode tMode = CMW270Enum.TestMode.TRP;
        private int smartPnt = 2;
        private double outExtAtt = 0;
        private double inExtAtt = 0;
        /// <summary>
        /// dlLvl is the downlink level used while measuring and dlLvlCon the level used while
        /// connecting. OptimizePage applies dlLvlCon and FinishPage applies dlLvl.
        /// </summary>
        private double dlLvl = -65;
        private double dlLvlCon = -65;
        private string leLrCode = "S2";
        private string btAddress = string.Empty;
        private string ampStage = "Stage1";
        private string ampType = "Normal";
        /// <summary>
        /// When set, the display is turned on while connecting (OptimizePage) and off while
        /// measuring (FinishPage).
        /// </summary>
        private bool lockDsplyOnPg = true;
        private bool smartTestEnable = false;
        /// <summary>
        /// tSys starts as NULL. The template init sets it to BT_Classic or BT_LE before InitSoul
        /// runs, and IsConnected returns false while it is neither.
        /// </summary>
        private CMW270Enum.BT.TestSystem tSys = CMW270Enum.BT.TestSystem.NULL;
        private CMW270Enum.BT.BTBurstType btBurstType = CMW270Enum.BT.BTBurstType.BR;
        private CMW270Enum.BT.BTTestMode btTMode = CMW270Enum.BT.BTTestMode.TxTest;
        /// <summary>
        /// opMode chooses the command family in nearly every method: signalling test or connection
        /// commands, direct-test-mode commands, or the stand-alone (Sa) commands for advertiser and
        /// stand-alone modes.
        /// </summary>
        private CMW270Enum.BT.OPMode opMode = CMW270Enum.BT.OPMode.TestMode;
        private CMW270Enum.BT.LEPHY lePhy = CMW270Enum.BT.LEPHY.LE1M;
        private CMW270Enum.BT.PacketType btPacketType = CMW270Enum.BT.PacketType.DH1;
        private CMW270Enum.BT.LEPacketType packetLEType = CMW270Enum.BT.LEPacketType.RFPHytest;
        /// <summary>
        /// Counters of failed power or error-rate reads in direct test mode. GetEirp reconnects
        /// once dtmPowerMeasTime exceeds 2; ReadBLER checks the uplink, and may reconnect, once
        /// dtmPerMeasTime exceeds 1.
        /// </summary>
        private int dtmPowerMeasTime = 0;
        private int dtmPerMeasTime = 0;

        /// <summary>
        /// TrpPacketType and TisPacketType are sent as the direct-test-mode LE packet type before
        /// EIRP and EIS reads respectively, except for long range.
        /// </summary>
        private string TrpPacketType = "RFPH";
        private string TisPacketType = "RFPH";
        private string baudRate = "B115k";
        private string stopBits = "S1";
        /// <summary>
        /// Wait applied at the start of CorrectUplinkStatus and before the first GetEirp attempt.
        /// The init methods replace it with the EirpDelay parameter (default 300).
        /// </summary>
        private int eirpDelay = 200;
        /// <summary>
        /// Trigger threshold sent by SetTRPEnv through TrgrThr, taken from the model's
        /// thresholdPower as an integer.
        /// </summary>
        private int thresholdPow = -30;
        private int stDelay = 3000;
        /// <summary>
        /// Number of power readings GetEirp averages per point; the init methods limit it to 1..10.
        /// </summary>
        private int measurePowerCnt = 1;

        /// <summary>
        /// Downlink level bounds computed in the InitSoul methods from outExtAtt. SetCTSTxPower
        /// checks every level it sends against them.
        /// </summary>
        private double dlMin = 0;
        private double dlMax = 0;
        private string leRXMode = "PER";

        private string rxPortCpy = "";
        private string txPortCpy = "";
        private string saLePattType = "P11";

        //RF power
        private Dictionary<string, string> classicPacketType = new Dictionary<string, string>()//Classic
        {
           {"DH1", "DH1"}, {"DH3", "DH3" }, {"DH5", "DH5" },
           {"2-DH1", "E21P" }, {"2-DH3", "E23P" }, {"2-DH5", "E25P" },
           {"3-DH1", "E31P" }, {"3-DH3", "E33P" }, {"3-DH5", "E35P" }
        };
        /// <summary>
        /// Each InitSoul call with SmartTestEnabled appends another TRP entry, so the list grows
        /// across repeated inits of the same instance.
        /// </summary>
        private List<CMW270Enum.TestMode> more = new List<CMW270Enum.TestMode>(3);

        /// <summary>
        /// Sample counts per error-rate read: bpfMin for the coarse stage, bpfMid for the middle
        /// stage and bpfMax for the fine stage of the searches.
        /// </summary>
        private int bpfMin = 200;
        private int bpfMid = 600;
        private int bpfMax = 1600;
        private int waitConnRevive = 1000;
        /// <summary>
        /// Error-rate thresholds on the percent scale that ReadBLER reports. riskEdge ends the
        /// coarse stage of the parameterless FindSensBySrch and eisEdge is the pass/fail limit. A
        /// reading above stopEdge sets the search floor, and a reading above lostEdge on a lost
        /// link ends the fine stage.
        /// </summary>
        private double riskEdge = 1.3;
        private double eisEdge = 5.0;
        private double stopEdge = 101;
        private double lostEdge = 98.89;
        /// <summary>
        /// amp is the downlink level currently set during a sensitivity search, and ampStep is the
        /// signed step that MoveInSrch subtracts from it; a positive step lowers the level.
        /// </summary>
        private double amp = 0;
        private double ampStep = 0;
        private double ampInit = -30;          // Eis
        private double ampStepInit = 1;        // Eis
        private double ampStepMinor = 1;       // Eis
        private double precision = 0.5;        // Eis
        /// <summary>
        /// Values carried between searches: ampAtSensBest is the lowest edge found so far,
        /// ampAtNon0Ber the first level with a non-zero error rate in the latest coarse stage, and
        /// ampAtRE the level one step above where riskEdge was exceeded.
        /// </summary>
        private double ampAtSensBest = 0;
        private double ampAtNon0Ber = 0;
        private double ampAtRE = 0;
        /// <summary>
        /// rpciTopPwr is the level restored after each search when useRPCI is set. rpciSafeGap pads
        /// the EIRP-based start level in FindSensByEirp. rpciSkip takes the model's
        /// worstEISThreshold and anchors the worst-case level (rpciPegLow, worstEis).
        /// </summary>
        private double rpciTopPwr = -30;
        private double rpciSafeGap = 1;
        private double rpciSkip = 1234;
        /// <summary>
        /// eisWorst2Best and maxKnownDropRange enable the early exits in the parameterless
        /// FindSensBySrch only while they are positive.
        /// </summary>
        protected double eisWorst2Best = 30;
        protected double maxKnownDropRange = 0;

        /// <summary>
        /// Number of extra uplink reads that GetEirp discards after a good correction. When it is
        /// 0, GetEirp instead waits eirpDelay before the first attempt.
        /// </summary>
        private int eirpEat = 0;
        /// <summary>
        /// Unless signalNo is 2, TurnOnSignal sends MsrOff and SigOff before switching signalling
        /// on.
        /// </summary>
        private int signalNo = 1;
        private int queryDelay = 50;
        /// <summary>
        /// Counts GetEirp calls that ended with a non-zero reliability code. At 2 the signalling is
        /// cycled off and on and the count restarts; any valid reading also resets it.
        /// </summary>
        private int eirpTrgTimeOutCnt = 0;
        /// <summary>
        /// Measurement timeouts that SetTRPEnv sends after integer division by 1000, so 2000
        /// becomes 2 and 30000 becomes 30.
        /// </summary>
        protected int ulMsTmt = 2000;
        protected int dlMsTmt = 30000;

        /// <summary>
        /// enpCon is the expected nominal power used while connecting and enpDft the one restored
        /// for measuring. eixSum holds the rounded sum of a found sensitivity and the EIRP at the
        /// same point; FindSensByEirp reuses it to pick a start level, and Reconnect resets it to
        /// NeedFix after a lost call.
        /// </summary>
        private double enpCon = 10;
        private double enpDft = 15;
        private double eixSum = 1234;
        /// <summary>
        /// After DecideENPMode these are either ULPC or MAN. Only MAN makes SetENPMode send the
        /// margin and makes CorrectUplinkStatus step the ENP by hand.
        /// </summary>
        private string enpMdCon = "ULPC";
        private string enpMdMsr = "MAN";

        /// <summary>
        /// FindSensByEirp is used only when this text contains EIRP, compared after upper-casing.
        /// Smart test sets it to None.
        /// </summary>
        private string aclrtSrchStrtgy = "None";

        /// <summary>
        /// Search switches. eisEdgeRng enables IsBLERMeet, and eisHasTail adds half the last
        /// pass/fail gap to the result. forceFineUplink makes GetEis insist on uplink correction
        /// and stops ReadBLER from correcting on its first bad read. riskBack forces a step back
        /// when the coarse stage crosses riskEdge. isSweepMode turns a failed reconnect into an
        /// error instead of a skipped point.
        /// </summary>
        private bool autoSkipWorstEis = true;
        private bool eisEdgeRng = false;
        private bool eisHasTail = false;
        private bool forceFineUplink = false;
        private bool isBERCurveSteep = false;
        protected bool useRPCI = true;
        private bool riskBack = true;
        private bool twoPortAmp = true;
        private bool skipSignal = false;
        private bool ampEnable = false;
        private bool doubtValue = false;
        private bool isPerAck = false;
        private bool isSweepMode = true;
        private bool checkConn = true;

        /// <summary>
        /// Routing port selectors. SetSignalPort8Path and SetSignalPort8PathB37 switch them to
        /// RX2/TX2 after two failed attempts and leave them there, and SetBand then reuses
        /// rxPortRX.
        /// </summary>
        private CMW270Enum.TXRXConverter rxPortRX = CMW270Enum.TXRXConverter.RX1;
        private CMW270Enum.TXRXConverter txPortTX = CMW270Enum.TXRXConverter.TX1;

        /// <summary>
        /// Per-channel correction added to a valid EIRP, keyed by the uplink channel number as
        /// text.
        /// </summary>
        private Dictionary<string, double> plTrpDeltaSet = new Dictionary<string, double>();
        /// <summary>
        /// Set by SetChannel. downlinkFrequency feeds GetPathloss in the sensitivity searches;
        /// uplinkChannel selects the plTrpDeltaSet entry and the connection-mode channel.
        /// </summary>
        private int uplinkChannel = 0;
        private double uplinkFrequency = 0;
        private int downlinkChannel = 0;
        private double downlinkFrequency = 0;

        public CMW270BT()
            : base()
        {
            RgstrBasicCmds();

            // Keys registered here are looked up through GetCmd. Arguments passed with a key to
            // gpib.Control or gpib.Collect line up with the template's {0}, {1} format items, and
            // keys ending in '?' are queries.
            AddCmd("SigRdy?", "SOUR:BLU:SIGN1:CELL:STAT:ALL?");
            AddCmd("Signal?", "SOUR:BLU:SIGN1:STAT?");
            AddCmd("Signal", "SOUR:BLU:SIGN1:STAT {0}");
            AddCmd("RFInOut?", "ROUT:BLU:SIGN1:SCEN:OTRX?");
            AddCmd("RFInOut", "ROUT:BLU:SIGN1:SCEN:OTRX {0}, {1}, {2}, {3}");
            AddCmd(CMW270Enum.FunctionCMD.CALL_STATE.ToString(), "FETC:BLU:SIGN1:CONN:STAT?");
            AddCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString(), "CALL:BLU:SIGN1:CONN:ACT {0}");
            AddCmd("LoopCh?", "CONF:BLU:SIGN1:RFS:CHAN:LOOP?");
            AddCmd("LoopCh", "CONF:BLU:SIGN1:RFS:CHAN:LOOP {0}, {1}");
            AddCmd("TxtCh?", "CONF:BLU:SIGN1:RFS:CHAN:TXT?");
            AddCmd("TxtCh", "CONF:BLU:SIGN1:RFS:CHAN:TXT {0}");
            AddCmd("DTCh?", "CONF:BLU:SIGN1:RFS:CHAN:DTM?");
            AddCmd("DTCh", "CONF:BLU:SIGN1:RFS:CHAN:DTM {0}");
            AddCmd("Hopp?", "CONF:BLU:SIGN1:RFS:HOPP?");
            AddCmd("Hopp", "CONF:BLU:SIGN1:RFS:HOPP {0}");
            AddCmd("Dtx?", "CONF:BLU:SIGN1:RFS:DTX?");
            AddCmd("Dtx", "CONF:BLU:SIGN1:RFS:DTX {0}");
            AddCmd("Whiten?", "CONF:BLU:SIGN1:CONN:WHIT?");
            AddCmd("Whiten", "CONF:BLU:SIGN1:CONN:WHIT {0}");
            AddCmd(CMW270Enum.FunctionCMD.CALL_POWer_Query.ToString(), "CONF:BLU:SIGN1:RFS:LEV?");
            // Level and attenuation templates use custom numeric formats: {0:0.##} keeps at most
            // two decimals and {0:0.#} at most one, so -65.456 is written as -65.46 by the first.
            AddCmd(CMW270Enum.FunctionCMD.CALL_POWer.ToString(), "CONF:BLU:SIGN1:RFS:LEV {0:0.##}");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Tr.ToString(), "CONF:BLU:SIGN1:RFS:EATT:INP?");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Tw.ToString(), "CONF:BLU:SIGN1:RFS:EATT:INP {0:0.#}");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Rr.ToString(), "CONF:BLU:SIGN1:RFS:EATT:OUTP?");
            AddCmd(CMW270Enum.FunctionCMD.OFFSET_Rw.ToString(), "CONF:BLU:SIGN1:RFS:EATT:OUTP {0:0.#}");
            AddCmd("ENP?", "CONF:BLU:SIGN1:RFS:ENP?");
            AddCmd("ENP", "CONF:BLU:SIGN1:RFS:ENP {0:0.#}");
            AddCmd("PowerUp", "CONF:BLU:SIGN1:CONN:PCON:STEP:ACT UP");
            AddCmd("PState?", "SENS:BLU:SIGN1:EUT:PCON:STAT:LEG?");
            AddCmd("MsrScnr?", "ROUT:BLU:MEAS1:SCEN?");
            AddCmd("MsrScnr", "ROUT:BLU:MEAS1:SCEN:CSP {0}");
            AddCmd("MsrOnEx", "CONF:BLU:MEAS1:MEV:MOEX {0}");
            AddCmd("ULMsrTmt", "CONF:BLU:MEAS1:MEV:TOUT {0}");
            AddCmd("TrgrSrc", "TRIG:BLU:MEAS1:MEV:SOUR {0}");
            AddCmd("TrgrTmt", "TRIG:BLU:MEAS1:MEV:TOUT {0}");
            AddCmd("TrgrThr", "TRIG:BLU:MEAS1:MEV:THR {0:0.##}");
            // Result-enable list for the uplink measurement: only the eighth and ninth of its
            // fourteen flags are ON.
            AddCmd("ULMsrRst", "CONF:BLU:MEAS1:MEV:RES OFF,OFF,OFF,OFF,OFF,OFF,OFF,ON,ON,OFF,OFF,OFF,OFF,OFF");
            AddCmd("ULMsrRpt?", "CONF:BLU:MEAS1:MEV:REP?");
            AddCmd("ULMsrRpt", "CONF:BLU:MEAS1:MEV:REP {0}");
            AddCmd("ENPMode?", "CONF:BLU:SIGN1:RFS:ARAN?");
            AddCmd("ENPMode", "CONF:BLU:SIGN1:RFS:ARAN {0}");
            AddCmd("ENPMrgn?", "CONF:BLU:SIGN1:RFS:UMAR?");
            AddCmd("ENPMrgn", "CONF:BLU:SIGN1:RFS:UMAR {0:0.#}");
            AddCmd("MdlSCnt?", "CONF:BLU:MEAS1:MEV:SCO:MOD?");
            AddCmd("MdlSCnt", "CONF:BLU:MEAS1:MEV:SCO:MOD {0}");
            AddCmd("PVTSCnt?", "CONF:BLU:MEAS1:MEV:SCO:PVT?");
            AddCmd("PVTSCnt", "CONF:BLU:MEAS1:MEV:SCO:PVT {0}");
            AddCmd("MsrBRPwr?", "READ:BLU:MEAS1:MEV:MOD:BRAT:AVER?");
            AddCmd("MsrEDRPwr?", "READ:BLU:MEAS1:MEV:MOD:EDR:AVER?");
            // LE templates take the PHY as {0}. Callers pass the PHY name, or LRANge or LRAN for
            // long range.
            AddCmd("MsrLEPwr?", "READ:BLU:MEAS1:MEV:PVT:LEN:{0}:AVER?");
            AddCmd("StopULMsr", "ABOR:BLU:MEAS1:MEV");
            AddCmd("StopDLMsr", "ABOR:BLU:SIGN1:RXQ:PER");
            AddCmd("StopDLMsrBer", "ABOR:BLU:SIGN1:RXQ:BER");
            AddCmd("DLMsrRpt", "CONF:BLU:SIGN1:RXQ:REP {0}");
            AddCmd("DLMsrTmt", "CONF:BLU:SIGN1:RXQ:TOUT {0}");
            AddCmd("DLMsrSmpl", "CONF:BLU:SIGN1:RXQ:PACK {0}");
            AddCmd("MsrPER?", "READ:BLU:SIGN1:RXQ:BER?");
            AddCmd("MsrLEPER?", "READ:BLU:SIGN1:RXQ:PER:LEN:{0}?");
            AddCmd("BurstType?", "CONF:BLU:SIGN1:CONN:BTYP?");
            AddCmd("BurstType", "CONF:BLU:SIGN1:CONN:BTYP {0}");
            AddCmd("BTMode?", "CONF:BLU:SIGN1:TMOD?");
            AddCmd("BTMode", "CONF:BLU:SIGN1:TMOD {0}");
            AddCmd("BRPatternType", "CONF:BLU:SIGN1:CONN:PACK:PATT:BRAT {0}");
            AddCmd("EDRPatternType", "CONF:BLU:SIGN1:CONN:PACK:PATT:EDR {0}");
            AddCmd("LEPatternType", "CONF:BLU:SIGN1:CONN:PACK:PATT:LEN:{0} {1}");
            AddCmd("BRPayloadLenth", "CONF:BLU:SIGN1:CONN:PACK:PLEN:BRAT {0}");
            AddCmd("EDRPayloadLenth", "CONF:BLU:SIGN1:CONN:PACK:PLEN:EDR {0}");
            AddCmd("LEPayloadLenth", "CONF:BLU:SIGN1:CONN:PACK:PLEN:LEN {0}");
            AddCmd("BRPacketType", "CONF:BLU:SIGN1:CONN:PACK:PTYP:BRAT {0}");
            AddCmd("EDRPacketType", "CONF:BLU:SIGN1:CONN:PACK:PTYP:EDR {0}");
            AddCmd("BTAdress?", "CONF:BLU:SIGN1:CONN:INQ:PTAR:CAT?");
            AddCmd("PageAdress", "CONF:BLU:SIGN1:CONN:PAG:PTAR {0}");
            // SetCommPara uses these four commands on trigger lines A and B, in the order:
            // direction, source catalogue query, source, slope.
            AddCmd("TriggerXOut", "TRIGger:BASE:EXT{0}:DIRection OUT");
            AddCmd("TriggerXSrc?", "TRIGger:BASE:EXT{0}:CATalog:SOURce?");
            AddCmd("TriggerXSrc", "TRIGger:BASE:EXT{0}:SOURce 'Bluetooth Sig1: SignallingTrigger'");
            AddCmd("TriggerXEDG", "TRIGger:BASE:EXT{0}:SLOPe FEDGe");
            // Stand-alone test mode
            AddCmd("MsrScnrSa?", "ROUT:BLU:MEAS1:SCEN:SAL?");
            // The Sa-suffixed keys are the variants that SetBand and SetENP send in advertiser and
            // stand-alone modes.
            AddCmd("MsrScnrSa", "ROUT:BLU:MEAS1:SCEN:SAL {0},{1}");
            AddCmd("OffsetTrSa?", "CONF:BLU:MEAS1:RFS:EATT?");
            AddCmd("OffsetTrSa", "CONF:BLU:MEAS1:RFS:EATT {0:0.#}");
            AddCmd("ENPSa?", "CONF:BLU:MEAS1:RFS:ENP?");
            AddCmd("ENPSa", "CONF:BLU:MEAS1:RFS:ENP {0:0.#}");
            AddCmd("ENPMrgnSa?", "CONF:BLU:MEAS1:RFS:UMAR?");
            AddCmd("ENPMrgnSa", "CONF:BLU:MEAS1:RFS:UMAR {0:0.#}");
            AddCmd("LEChSa", "CONF:BLU:MEAS1:RFS:FREQ {0}"); // set as frequency
            AddCmd("SigModeSa", "CONF:BLU:MEAS1:ISIG:DMOD {0}");
            AddCmd("BurstTypeSa", "CONF:BLU:MEAS1:ISIG:BTYP {0}");
            AddCmd("PatternTypeSa", "CONF:BLU:MEAS1:ISIG:PATT:LEN {0}");
            AddCmd("LEType", "CONF:BLU:MEAS1:ISIGnal:PTYPe:LEN:{0} {1}");
            AddCmd("LEType?", "CONF:BLU:MEAS1:ISIGnal:PTYPe:LEN:{0}?");
            AddCmd("LERXMode", "CONF:BLU:MEAS1:RXQ:MMOD {0}");
            AddCmd("LERXMode?", "CONF:BLU:MEAS1:RXQ:MMOD?");
            AddCmd("LEAddressType", "CONF:BLU:MEAS1:RXQ:SATY {0}");
            AddCmd("LEAddressType?", "CONF:BLU:MEAS1:RXQ:SATY?");
            AddCmd("LESensSt", "CONF:BLU:MEAS1:RXQ:SENS:STAR {0}");
            AddCmd("LESensSt?", "CONF:BLU:MEAS1:RXQ:SENS:STAR?");
            AddCmd("LELevel", "CONF:BLU:MEAS1:RXQ:PER:LEV {0}");
            AddCmd("LELevel?", "CONF:BLU:MEAS1:RXQ:PER:LEV?");
            AddCmd("LERxNum", "CONF:BLU:MEAS1:RXQ:PER:TXP {0}");
            AddCmd("LERxNum?", "CONF:BLU:MEAS1:RXQ:PER:TXP?");
            AddCmd("LEInit", "INIT:BLU:MEAS1:RXQ");
            AddCmd("LERXStatus?", "FETC:BLU:MEAS1:RXQ:STAT?");
            AddCmd("LEPER?", "FETC:BLU:MEAS1:RXQ:PER?");
            AddCmd("LESens?", "FETC:BLU:MEAS1:RXQ:SENS?");
            // ReadBLER, MeasUETxOnce, ToConnectDUT and Reconnect use these in direct test mode.
            AddCmd("DTMPER?", "READ:BLUetooth:SIGN:RXQuality:PER:LEN:{0}?");
            AddCmd("DTMLEPwr?", "READ:BLU:MEAS1:MEV:PVT:LEN:{0}:AVER?");
            AddCmd("ConnectionCheck?", "CALL:BLU:SIGN1:CONN:CHEC:LEN?");
            // parity LE dtm commands
            AddCmd("HWINterface", "CONF:BLU:SIGN1:HWIN {0}");
            // Direct-test-mode link settings. SetCommPara fills them from the LE model; baud rate
            // and stop bits are first converted to enum names by DecideBaudRate and
            // DecideStopBits.
            AddCmd("CPRotocol", "CONF:BLU:SIGN1:CPR {0}");
            AddCmd("BAUDrate", "CONF:BLU:SIGN1:COMS:BAUD {0}");
            AddCmd("STOPbits", "CONF:BLU:SIGN1:COMS:STOP {0}");
            AddCmd("PARity", "CONF:BLU:SIGN1:COMS:PAR {0}");
            AddCmd("PROTocol", "CONF:BLU:SIGN1:COMS:PROT {0}");
            AddCmd("ERESet", "CONF:BLU:SIGN1:COMS:ERES {0}");
            //Flexible RF Input/Output Port Conf
            AddCmd("FLEXRFInOut?", "ROUT:BLU:SIGN1:SCEN:OTRX:FLEX?");
            // Flexible routing takes five arguments, with the signalling unit first;
            // SetSignalPort8PathB37 compares the five read-back fields with them.
            AddCmd("FLEXRFInOut", "ROUT:BLU:SIGN1:SCEN:OTRX:FLEX {0}, {1}, {2}, {3}, {4}");
            //LE2M and LR Coded
            AddCmd("OpMode?", "CONF:BLU:SIGN1:OPM?");
            AddCmd("OpMode", "CONF:BLU:SIGN1:OPM {0}");
            AddCmd("SigStd?", "CONF:BLU:SIGN1:STAN?");
            AddCmd("SigStd", "CONF:BLU:SIGN1:STAN {0}");
            AddCmd("LEPhySa?", "CONF:BLU:MEAS1:ISIG:LEN:PHY?");
            AddCmd("LEPhySa", "CONF:BLU:MEAS1:ISIG:LEN:PHY {0}");
            AddCmd("LELRCodeSa?", "CONF:BLU:MEAS1:ISIG:FEC:LEN:LRAN?");
            AddCmd("LELRCodeSa", "CONF:BLU:MEAS1:ISIG:FEC:LEN:LRAN {0}");
            AddCmd("LEPhy?", "CONF:BLU:SIGN1:CONN:PHY:LEN?");
            AddCmd("LEPhy", "CONF:BLU:SIGN1:CONN:PHY:LEN {0}");
            AddCmd("LELRCode?", "CONF:BLU:SIGN1:CONN:FEC:LEN:LRAN?");
            AddCmd("LELRCode", "CONF:BLU:SIGN1:CONN:FEC:LEN:LRAN {0}");
            AddCmd("CNLEPhy?", "CONF:BLU:SIGN1:CONN:PHY:NMOD:LEN?"); //connected LE

            // SetCommPara, ReadBLER, StartCall and ToConnectDUT pick the CN-prefixed keys when
            // opMode is ConnectionMode under BT_LE.
            AddCmd("CNLEPhy", "CONF:BLU:SIGN1:CONN:PHY:NMOD:LEN {0}");
            AddCmd("CNLELRCode?", "CONF:BLU:SIGN1:CONN:FEC:NMOD:LEN:LRAN?");
            AddCmd("CNLELRCode", "CONF:BLU:SIGN1:CONN:FEC:NMOD:LEN:LRAN {0}");
            AddCmd("CNDLMsrLESmpl", "CONF:BLU:SIGN1:RXQ:PACK:NMOD:LEN:{0} {1}");
            AddCmd("CNMsrLEPER?", "READ:BLU:SIGN1:RXQ:PER:NMOD:LEN:{0}?");
            //Classic Connection Test
            AddCmd("ClassicChMode", "CONF:BLU:MEAS1:RFS:MMOD {0}");
            // Classic connection-mode channel and power commands; MeasUETxOnce reads the power
            // from field 2 of the ClassicPwr? reply.
            AddCmd("ClassicCh?", "CONF:BLU:MEAS1:RFS:MCH?");
            AddCmd("ClassicCh", "CONF:BLU:MEAS1:RFS:MCH {0}");
            AddCmd("ClassicPwr?", "READ:BLU:MEAS1:MEV:PVT:NMOD:CLAS:AVER?");
            //LE Connection Test
            AddCmd("CnLEChMode", "CONF:BLU:MEAS1:RFS:MMOD:NMOD:LEN {0}");
            AddCmd("CnLECh?", "CONF:BLU:MEAS1:RFS:MCH:LEN?");
            AddCmd("CnLECh", "CONF:BLU:MEAS1:RFS:MCH:LEN {0}");
            AddCmd("CnLEPwr?", "READ:BLU:MEAS1:MEV:PVT:NMOD:LEN:{0}:AVER?");
            AddCmd("CNLECallState?", "FETC:BLU:SIGN1:CONN:STAT:LES?");
            AddCmd("CNLEOrig", "CALL:BLU:SIGN1:CONN:ACT:LES {0}");
            AddCmd("CNLEBTAdress?", "CONF:BLU:SIGN1:CONN:INQ:PTAR:CAT:LES?");
            AddCmd("CNLEPageAdress", "CONF:BLU:SIGN1:CONN:PAG:PTAR:LES {0}");
            AddCmd("ResetEUT", "CALL:BLU:SIGN1:LEN:RES");
        }

        /// <summary>
        /// 
        /// </summary>
        private void InitSoulBTClassic()
        {
            // original page param copied here
            ConfigCall(4000, true, (callTmt < 20000) ? 20000 : callTmt, false, true);

            // Params specified for CMW270 setting
            pccSUX = classicModel.publicPart.signalingUnit;
            // Loads all Classic settings from classicModel and named parameters.
            // InitTemplateBTClassic calls it after tSys and tMode are set and before Restart, so
            // every later setup step reads these fields. The ConfigCall above raises the call
            // timeout to at least 20000; a callTmt of 15000 becomes 20000.
            ampEnable = GetParaValueSafe<bool>("AmpEnable", false);
            ampType = GetParaValueSafe<string>("AmpType", "Normal");
            ampStage = GetParaValueSafe<string>("AmpStage", "Stage1");
            twoPortAmp = GetParaValueSafe<bool>("TwoPortAmp", true);
            // DecideOpMode and DecideBurstType match by substring. An operatingMode text that
            // matches none of DecideOpMode's keywords becomes TestMode.
            opMode = DecideOpMode(classicModel.publicPart.operatingMode);
            lePhy = DecideLePhy(GetParaValueSafe<string>("LEPhy", "1M"));
            packetLEType = CMW270Enum.BT.LEPacketType.RFPHytest;
            btBurstType = DecideBurstType(classicModel.publicPart.burstType);
            // External attenuations on the tester's input and output. inExtAtt shifts the ENP
            // bounds and outExtAtt shifts the downlink bounds below.
            inExtAtt = (double)classicModel.publicPart.externalAttCTSIn;
            outExtAtt = (double)classicModel.publicPart.externalAttCTSOut;
            TrpPacketType = GetParaValueSafe<string>("TrpPacketType", "RFPH");
            TisPacketType = GetParaValueSafe<string>("TisPacketType", "RFPH");
            if (ampEnable)
            {
                if (ampType.ToUpper().Contains("NORMAL")) { }
                else
                {
                   
                }
            }

            dlMin = (txConnector.Last() == 'C') ? -130 : -120;
            dlMax = (txConnector.Last() == 'C') ? 0 : 10;
            // The downlink bounds follow the output attenuation. With outExtAtt 12.5, dlMax =
            // Floor(-12.5) = -13 and dlMin = Ceiling(-142.5) = -142. Both configured levels are
            // then checked against these bounds with dlMax as the fallback.
            dlMax = System.Math.Floor(0 - outExtAtt);
            dlMin = System.Math.Ceiling(-130 - outExtAtt);
            dlLvl = (double)classicModel.publicPart.cellPower;
            dlLvl = Utils.CheckRange(dlLvl, dlMin, dlMax, dlMax);
            dlLvlCon = (double)classicModel.publicPart.cellPowerforConnecting;
            dlLvlCon = Utils.CheckRange(dlLvlCon, dlMin, dlMax, dlMax);
            // With an amplifier, the downlink plus output attenuation is kept under insMaxtoAmp.
            // For example, outExtAtt 20, dlLvl -20 and insMaxtoAmp -5 give 0 >= -5, so dlLvl drops
            // by 5 to -25. A dlLvlCon of -10 is then pulled down to -25, so the connect level is
            // not above the measurement level.
            if (ampEnable)
            {
                double ttlandOffset = dlLvl + outExtAtt;
                if (Utils.GE(ttlandOffset, insMaxtoAmp))
                {
                    dlLvl -= ttlandOffset - insMaxtoAmp;
                    if (Utils.LE(dlLvl, dlLvlCon))
                    {
                        dlLvlCon = dlLvl;
                    }
                }
            }

            // Classic uses expectedPowerControl for both the connect and the measure ENP mode;
            // DecideENPMode maps AUTO to ULPC and anything other than ULPC to MAN.
            enpMdCon = classicModel.publicPart.expectedPowerControl;
            enpMdCon = DecideENPMode(enpMdCon);
            enpMdMsr = classicModel.publicPart.expectedPowerControl;
            enpMdMsr = DecideENPMode(enpMdMsr);
            enpMrgn = GetParaValueSafe<double>("ENPMargin", 0);
            enpMrgn = Utils.CheckRange(enpMrgn, 0, 25, 20);
            // The ENP window follows the input attenuation and margin. inExtAtt 10.4 with margin 0
            // gives enpMin = Ceiling(-44.6) = -44 and enpMax = Floor(65.4) = 65. enpCon and enpDft
            // are then checked against it with enpMax as the fallback.
            enpMin = System.Math.Ceiling(-55 + inExtAtt - enpMrgn);
            enpMax = System.Math.Floor(55 + inExtAtt - enpMrgn);
            enpCon = GetParaValueSafe<double>("EPCon", 15);
            enpCon = Utils.CheckRange(enpCon, enpMin, enpMax, enpMax);
            enpDft = GetParaValueSafe<double>("EPDef", 18);
            // enp receives the same checked default; SetTRPEnv later overwrites enp with the
            // tester's reading.
            enp = enpDft = Utils.CheckRange(enpDft, enpMin, enpMax, enpMax);
            // enpStpInit sets how many correction rounds CorrectUplinkStatus makes (7 by default)
            // and the size of its first ENP step.
            enpStpInit = GetParaValueSafe<int>("EPStep", 7);
            enpStpInit = Utils.CheckRange(enpStpInit, 0, 25, 7);

            lockDsplyOnPg = GetParaValueSafe<bool>("LockDisplay", true);
            eirpDelay = GetParaValueSafe<int>("EirpDelay", 300);
            thresholdPow = (int)classicModel.publicPart.thresholdPower;
            leRXMode = GetParaValueSafe<string>("LERXMode", "PER");
            // DecideSaLePattType maps the stand-alone LE pattern to P11, P44 or OTH.
            saLePattType = DecideSaLePattType(GetParaValueSafe<string>("LESaPattType", "1010101010"));

            btTMode = DecideTestMode(classicModel.publicPart.btestMode);
            // DecidePacketType tests substrings in order, so "2-DH3" contains "DH3" and maps to
            // DH3. Only text naming E21P..E35P yields the EDR members, and the EDR check below
            // requires one of those.
            btPacketType = DecidePacketType(classicModel.publicPart.packetType);
            // Rejects packet types that do not fit the burst type: BR accepts only DH1, DH3 or
            // DH5, and EDR refuses those three. The exception reaches InitTemplateBTClassic's
            // catch and comes back as a failed ReturnInfo.
            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                if (opMode == CMW270Enum.BT.OPMode.TestMode)
                {
                    if ((btBurstType == CMW270Enum.BT.BTBurstType.BR) &&
                        (btPacketType != CMW270Enum.BT.PacketType.DH1 &&
                         btPacketType != CMW270Enum.BT.PacketType.DH3 &&
                         btPacketType != CMW270Enum.BT.PacketType.DH5))
                    {
                        throw new Exception("BR PacketType should be in [DH1, DH3, DH5]");
                    }
                    if ((btBurstType == CMW270Enum.BT.BTBurstType.EDR) &&
                        (
                        btPacketType == CMW270Enum.BT.PacketType.DH1 ||
                        btPacketType == CMW270Enum.BT.PacketType.DH3 ||
                        btPacketType == CMW270Enum.BT.PacketType.DH5))
                    {
                        throw new Exception("EDR PacketType shouldn't be in [DH1, DH3, DH5]");
                    }
                }
            }

            // Smart test adds TRP to more and sets the search strategy to None, so GetEis then
            // uses FindSens rather than FindSensByEirp.
            smartTestEnable = GetParaValueSafe<bool>("SmartTestEnabled", false);
            if (smartTestEnable)
            {
                more.Add(CMW270Enum.TestMode.TRP);
                aclrtSrchStrtgy = "None";
            }
            measurePowerCnt = GetParaValueSafe<int>("MeasurePowerCnt", 1);	//check The ULMsrRpt can read the times of the Power Average.
            // Power averaging is limited to 1..10 with 1 as fallback, and smart test points
            // likewise to 1..10 with 2 as fallback.
            measurePowerCnt = Utils.CheckRange(measurePowerCnt, 1, 10, 1);
            smartPnt = GetParaValueSafe<int>("SmartTestPoints", 2);
            smartPnt = Utils.CheckRange(smartPnt, 1, 10, 2);

            // bpfMid is checked against a lower bound of bpfMin + 1 and bpfMax against bpfMid + 1,
            // with fallbacks 5, 20 and 40 passed to Utils.CheckRange.
            bpfMin = classicModel.publicPart.minimumframesforSearch;
            bpfMin = Utils.CheckRange(bpfMin, 1, 200000, 5);
            bpfMid = classicModel.publicPart.middleframesforSearch;
            bpfMid = Utils.CheckRange(bpfMid, bpfMin + 1, 200000, 20);
            bpfMax = classicModel.publicPart.maximumframesforSearch;
            bpfMax = Utils.CheckRange(bpfMax, bpfMid + 1, 200000, 40);
            // The pass/fail error rate eisEdge is limited to 0.01..50 and stopEdge to 80..101.
            eisEdge = GetParaValueSafe<double>("EisEdge", 0.1);
            eisEdge = Utils.CheckRange(eisEdge, 0.01, 50, 0.1);
            stopEdge = GetParaValueSafe<double>("StopEdge", 101.0);
            stopEdge = Utils.CheckRange(stopEdge, 80.0, 101.0, 101.0);
            ampInit = (double)classicModel.publicPart.initalSearchPower;
            // Search steps go through InitTISAmpStep and precision through InitTISPrecision. amp
            // and ampStep start from the model's initalSearchPower and the initial step.
            ampStepInit = InitTISAmpStep(GetParaValueSafe<double>("AmpStepInit", 2.0));
            ampStepMinor = InitTISAmpStep(GetParaValueSafe<double>("AmpStepMinor", 1.0));
            amp = ampInit;
            ampStep = ampStepInit;
            precision = InitTISPrecision(GetParaValueSafe<double>("Precision", 0.5));
            // queryDelay and the worst-EIS anchor rpciSkip are refreshed from the constant and the
            // model on every init.
            queryDelay = WaitENPAlter;
            rpciSkip = (double)classicModel.publicPart.worstEISThreshold;
            eisHasTail = classicModel.publicPart.eisTailAllowed;
        }

        /// <summary>
        /// 
        /// </summary>
        private void InitSoulBTLE()
        {
            // original page param copied here
            ConfigCall(4000, true, (callTmt < 20000) ? 20000 : callTmt, false, true);

            // Params specified for CMW270 setting
            pccSUX = leModel.publicPart.signalingUnit;
            // LE counterpart of InitSoulBTClassic, with the same parameter names and ranges. Here
            // the PHY, TRP packet type, RX mode, long-range coding, stand-alone pattern, baud rate
            // and stop bits come from leModel, and the measurement ENP mode comes from the
            // AutoRange parameter.
            ampEnable = GetParaValueSafe<bool>("AmpEnable", false);
            ampType = GetParaValueSafe<string>("AmpType", "Normal");
            ampStage = GetParaValueSafe<string>("AmpStage", "Stage1");
            twoPortAmp = GetParaValueSafe<bool>("TwoPortAmp", true);
            opMode = DecideOpMode(leModel.publicPart.operatingMode);
            lePhy = DecideLePhy(leModel.publicPart.lEPHY);
            packetLEType = CMW270Enum.BT.LEPacketType.RFPHytest;
            // LE init does not read burst type, Classic test mode or packet type from the model;
            // it assigns fixed values here and below.
            btBurstType = CMW270Enum.BT.BTBurstType.EDR;
            TrpPacketType = leModel.publicPart.trpPacketType;
            TisPacketType = GetParaValueSafe<string>("TisPacketType", "RFPH");
            // DecideBaudRate and DecideStopBits parse the model text as an integer and return the
            // matching enum member name. Non-numeric text throws FormatException, which
            // InitTemplateBTLE's catch returns as a failure.
            baudRate = this.DecideBaudRate(leModel.publicPart.baudRate);
            stopBits = this.DecideStopBits(leModel.publicPart.stopBits);
            // Stand-alone and advertiser modes set skipSignal; connection mode adds nothing here.
            if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
            {
                List<int> validCH = new List<int>() { 0, 12, 39 };
                if (opMode == CMW270Enum.BT.OPMode.StandAloneMode)
                {
                    skipSignal = true;
                }
                else if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode)
                {
                    skipSignal = true;
                }
                else if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                }
            }
            if (ampEnable)
            {
                if (ampType.ToUpper().Contains("NORMAL")) { }
                else
                {
                    
                }
            }

            inExtAtt = (double)leModel.publicPart.externalAttCTSIn;
            outExtAtt = (double)leModel.publicPart.externalAttCTSOut;
            dlMin = (txConnector.Last() == 'C') ? -130 : -120;
            dlMax = (txConnector.Last() == 'C') ? 0 : 10;
            // dlMin and dlMax come from outExtAtt in the same way as in InitSoulBTClassic, and the
            // same amplifier headroom rule then limits dlLvl and dlLvlCon.
            dlMax = System.Math.Floor(0 - outExtAtt);
            dlMin = System.Math.Ceiling(-130 - outExtAtt);
            dlLvl = (double)leModel.publicPart.cellPower;
            dlLvl = Utils.CheckRange(dlLvl, dlMin, dlMax, dlMax);
            dlLvlCon = (double)leModel.publicPart.cellPowerforConnecting;
            dlLvlCon = Utils.CheckRange(dlLvlCon, dlMin, dlMax, dlMax);
            if (ampEnable)
            {
                double ttlandOffset = dlLvl + outExtAtt;
                if (Utils.GE(ttlandOffset, insMaxtoAmp))
                {
                    dlLvl -= ttlandOffset - insMaxtoAmp;
                    if (Utils.LE(dlLvl, dlLvlCon))
                    {
                        dlLvlCon = dlLvl;
                    }
                }
            }

            enpMdCon = leModel.publicPart.expectedPowerControl;
            enpMdCon = DecideENPMode(enpMdCon);
            // The measurement ENP mode comes from AutoRange (default MAN), while the connect mode
            // follows the model's expectedPowerControl.
            enpMdMsr = GetParaValueSafe<string>("AutoRange", "MAN");
            enpMdMsr = DecideENPMode(enpMdMsr);
            enpMrgn = GetParaValueSafe<double>("ENPMargin", 0);
            enpMrgn = Utils.CheckRange(enpMrgn, 0, 25, 20);
            enpMin = System.Math.Ceiling(-55 + inExtAtt - enpMrgn);
            enpMax = System.Math.Floor(55 + inExtAtt - enpMrgn);
            enpCon = GetParaValueSafe<double>("EPCon", 15);
            enpCon = Utils.CheckRange(enpCon, enpMin, enpMax, enpMax);
            enpDft = GetParaValueSafe<double>("EPDef", 18);
            enp = enpDft = Utils.CheckRange(enpDft, enpMin, enpMax, enpMax);
            enpStpInit = GetParaValueSafe<int>("EPStep", 7);
            enpStpInit = Utils.CheckRange(enpStpInit, 0, 25, 7);

            lockDsplyOnPg = GetParaValueSafe<bool>("LockDisplay", true);
            eirpDelay = GetParaValueSafe<int>("EirpDelay", 300);
            thresholdPow = (int)leModel.publicPart.thresholdPower;
            // In advertiser mode, FindSens uses leRXMode to decide whether to read the tester's
            // sensitivity result directly (text containing SENS) or to search.
            leRXMode = leModel.publicPart.leRXMode;
            leLrCode = leModel.publicPart.lELongRangeCodeScheme;
            saLePattType = DecideSaLePattType(leModel.publicPart.lESAPatternType);

            btTMode = CMW270Enum.BT.BTTestMode.Loopback;
            btPacketType = CMW270Enum.BT.PacketType.DH1;
            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                if (opMode == CMW270Enum.BT.OPMode.TestMode)
                {
                    if ((btBurstType == CMW270Enum.BT.BTBurstType.BR) &&
                        (btPacketType != CMW270Enum.BT.PacketType.DH1 &&
                         btPacketType != CMW270Enum.BT.PacketType.DH3 &&
                         btPacketType != CMW270Enum.BT.PacketType.DH5))
                    {
                        throw new Exception("BR PacketType should be in [DH1, DH3, DH5]");
                    }
                    if ((btBurstType == CMW270Enum.BT.BTBurstType.EDR) &&
                        (
                        btPacketType == CMW270Enum.BT.PacketType.DH1 ||
                        btPacketType == CMW270Enum.BT.PacketType.DH3 ||
                        btPacketType == CMW270Enum.BT.PacketType.DH5))
                    {
                        throw new Exception("EDR PacketType shouldn't be in [DH1, DH3, DH5]");
                    }
                }
            }

            smartTestEnable = GetParaValueSafe<bool>("SmartTestEnabled", false);
            if (smartTestEnable)
            {
                more.Add(CMW270Enum.TestMode.TRP);
                aclrtSrchStrtgy = "None";
            }
            measurePowerCnt = GetParaValueSafe<int>("MeasurePowerCnt", 1);	//check The ULMsrRpt can read the times of the Power Average.
            measurePowerCnt = Utils.CheckRange(measurePowerCnt, 1, 10, 1);
            smartPnt = GetParaValueSafe<int>("SmartTestPoints", 2);
            smartPnt = Utils.CheckRange(smartPnt, 1, 10, 2);

            bpfMin = leModel.publicPart.minimumframesforSearch;
            bpfMin = Utils.CheckRange(bpfMin, 1, 200000, 5);
            bpfMid = leModel.publicPart.middleframesforSearch;
            bpfMid = Utils.CheckRange(bpfMid, bpfMin + 1, 200000, 20);
            bpfMax = leModel.publicPart.maximumframesforSearch;
            bpfMax = Utils.CheckRange(bpfMax, bpfMid + 1, 200000, 40);
            eisEdge = GetParaValueSafe<double>("EisEdge", 0.1);
            eisEdge = Utils.CheckRange(eisEdge, 0.01, 50, 0.1);
            stopEdge = GetParaValueSafe<double>("StopEdge", 101.0);
            stopEdge = Utils.CheckRange(stopEdge, 80.0, 101.0, 101.0);
            ampInit = (double)leModel.publicPart.initalSearchPower;
            ampStepInit = InitTISAmpStep(GetParaValueSafe<double>("AmpStepInit", 2.0));
            ampStepMinor = InitTISAmpStep(GetParaValueSafe<double>("AmpStepMinor", 1.0));
            amp = ampInit;
            ampStep = ampStepInit;
            precision = InitTISPrecision(GetParaValueSafe<double>("Precision", 0.5));
            queryDelay = WaitENPAlter;
            rpciSkip = (double)leModel.publicPart.worstEISThreshold;
            eisHasTail = leModel.publicPart.eisTailAllowed;
        }


        /// <summary>
        /// Initialize Test for Bluetooth with Classic 
        /// </summary>
        /// <param name="btModel">Parameters of Bluetooth Classic</param>
        /// <param name="ulInsPort"> DLM System port A, value: DLM200A, System IP address, or "Local"</param>
        /// <param name="dlInsPort"> DLM System port B, value: DLM200B, System IP address, or "Local"</param>
        /// <returns>Success if True; Else False with error in paras</returns>
        public ReturnInfo InitTemplateBTClassic(MeterParameterBTClassic btModel, string ulInsPort, string dlInsPort)
        {
            // Runs the whole setup for a Classic test. Each step returns a ReturnInfo, and the
            // first failure is returned as it is, so later steps never run on a half-configured
            // tester. Any exception, such as an unknown testType in Enum.Parse or a packet-type
            // rule in InitSoulBTClassic, becomes a failed ReturnInfo carrying the message and
            // stack trace.
            ReturnInfo ri = new ReturnInfo(false);

            try
            {
                classicModel = btModel;
                SetPort(ulInsPort, dlInsPort);
                tSys = CMW270Enum.BT.TestSystem.BT_Classic;
                // testType must be a member name of CMW270Enum.TestMode, such as "TRP";
                // CheckIfSupportCurrentTest needs tMode and tSys set first.
                tMode = (CMW270Enum.TestMode)Enum.Parse(typeof(CMW270Enum.TestMode),
                    classicModel.publicPart.testType);

                ri = CheckIfSupportCurrentTest();
                if (!ri.isOK)
                {
                    return ri;
                }

                // Order matters from here. InitSoul fills the fields the remaining steps send, and
                // SetBand sets the operating mode and scenario before the channel. SetCommPara
                // sets the signalling state, OptimizePage applies the connect-time level before
                // ToConnectDUT, and FinishPage switches to measurement levels before SetMeasPara.
                InitSoulBTClassic();
                ri = Restart();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = SetBand();
                if (!ri.isOK)    // before call start
                {
                    return ri;
                }

                // Only the first band entry is used. If bandDetails is empty, FirstOrDefault
                // yields null and SetChannel's first field access throws, which the catch returns
                // as a failure.
                ri = SetChannel(tSys == CMW270Enum.BT.TestSystem.BT_Classic ?
                    classicModel.publicPart.band.bandDetails.FirstOrDefault() :
                    leModel.publicPart.band.bandDetails.FirstOrDefault());
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = SetOffset();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = SetCommPara();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = OptimizePage();
                if (!ri.isOK)
                {
                    return ri;
                }

                // The returned state text is not used further here.
                ri = ToConnectDUT(out string desc);
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = FinishPage();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = SetMeasPara();
                if (!ri.isOK)
                {
                    return ri;
                }

                // A fresh success object is returned, so messages from earlier steps are dropped.
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                ri.isOK = false;
                ri.message = ex.Message + ex.StackTrace;
                return ri;
            }
        }

        /// <summary>
        /// Initialize Test for Bluetooth with LE
        /// </summary>
        /// <param name="btModel">Parameters of Bluetooth LE</param>
        /// <param name="ulInsPort"> DLM System port A, value: DLM200A, System IP address, or "Local"</param>
        /// <param name="dlInsPort"> DLM System port B, value: DLM200B, System IP address, or "Local"</param>
        /// <returns>Success if True; Else False with error in paras</returns>
        public ReturnInfo InitTemplateBTLE(MeterParameterBTLE btModel, string ulInsPort, string dlInsPort)
        {
            // Same step chain as InitTemplateBTClassic, using leModel and tSys BT_LE. SetChannel's
            // condition picks leModel's first band entry because tSys has just been set.
            ReturnInfo ri = new ReturnInfo(false);

            try
            {
                leModel = btModel;
                SetPort(ulInsPort, dlInsPort);
                tSys = CMW270Enum.BT.TestSystem.BT_LE;
                tMode = (CMW270Enum.TestMode)Enum.Parse(typeof(CMW270Enum.TestMode),
                    leModel.publicPart.testType);

                ri = CheckIfSupportCurrentTest();
                if (!ri.isOK)
                {
                    return ri;
                }

                // InitSoulBTLE runs after tSys is BT_LE, because its skipSignal choice checks
                // tSys.
                InitSoulBTLE();
                ri = Restart();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = SetBand();
                if (!ri.isOK)    // before call start
                {
                    return ri;
                }

                ri = SetChannel(tSys == CMW270Enum.BT.TestSystem.BT_Classic ?
                    classicModel.publicPart.band.bandDetails.FirstOrDefault() :
                    leModel.publicPart.band.bandDetails.FirstOrDefault());
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = SetOffset();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = SetCommPara();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = OptimizePage();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = ToConnectDUT(out string desc);
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = FinishPage();
                if (!ri.isOK)
                {
                    return ri;
                }

                ri = SetMeasPara();
                if (!ri.isOK)
                {
                    return ri;
                }

                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                ri.isOK = false;
                ri.message = ex.Message + ex.StackTrace;
                return ri;
            }
        }


        /// <summary>
        /// Configures the link once the fields are loaded. First it sends the LE PHY (and the
        /// coding for long range) through the command family that matches opMode, then sets
        /// external triggers A and B. Next come the Classic burst and packet settings or the DTM
        /// interface settings, and finally the signalling state. Advertiser and stand-alone LE end
        /// with signalling off; every other path ends by turning it on.
        /// </summary>
        public ReturnInfo SetCommPara()
        {
            if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
            {
                if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    gpib.Control(GetCmd("CNLEPhy"), lePhy.ToString());
                    // Long range needs the separate coding command; 1M and 2M send only the PHY.
                    if (lePhy == CMW270Enum.BT.LEPHY.LELR)
                        gpib.Control(GetCmd("CNLELRCode"), leLrCode);
                }
                else if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode
                    || opMode == CMW270Enum.BT.OPMode.StandAloneMode)
                {
                    gpib.Control(GetCmd("LEPhySa"), lePhy.ToString());
                    if (lePhy == CMW270Enum.BT.LEPHY.LELR)
                        gpib.Control(GetCmd("LELRCodeSa"), leLrCode);
                }
                else if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                {
                    gpib.Control(GetCmd("LEPhy"), lePhy.ToString());
                    if (lePhy == CMW270Enum.BT.LEPHY.LELR)
                        gpib.Control(GetCmd("LELRCode"), leLrCode);
                }
            }
            // Each trigger line is set to output, its source catalogue is queried (the reply is
            // discarded), its source is set to the signalling trigger and its slope to falling
            // edge, with a wait of 100 after every command.
            gpib.Control(GetCmd("TriggerXOut"), "A");
            CommonFunction.DoBusyWait(100);
            gpib.Collect<string>(GetCmd("TriggerXSrc?"), out _, "A");
            CommonFunction.DoBusyWait(100);
            gpib.Control(GetCmd("TriggerXSrc"), "A");
            CommonFunction.DoBusyWait(100);
            gpib.Control(GetCmd("TriggerXEDG"), "A");
            CommonFunction.DoBusyWait(100);
            gpib.Control(GetCmd("TriggerXOut"), "B");
            CommonFunction.DoBusyWait(100);
            gpib.Collect<string>(GetCmd("TriggerXSrc?"), out _, "B");
            CommonFunction.DoBusyWait(100);
            gpib.Control(GetCmd("TriggerXSrc"), "B");
            CommonFunction.DoBusyWait(100);
            gpib.Control(GetCmd("TriggerXEDG"), "B");
            CommonFunction.DoBusyWait(100);

            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                if (opMode == CMW270Enum.BT.OPMode.TestMode)
                {
                    // Classic test mode sets hopping and whitening off and a PRBS9 pattern; the
                    // packet type goes through the BR or EDR command that matches btBurstType.
                    gpib.Control(GetCmd("BurstType"), btBurstType);
                    gpib.Control(GetCmd("Hopp"), "OFF");
                    gpib.Control(GetCmd("Whiten"), "OFF");
                    if (btBurstType == CMW270Enum.BT.BTBurstType.BR)
                    {
                        gpib.Control(GetCmd("BRPatternType"), "PRBS9");
                        gpib.Control(GetCmd("BRPacketType"), btPacketType);
                    }
                    else if (btBurstType == CMW270Enum.BT.BTBurstType.EDR)
                    {
                        gpib.Control(GetCmd("EDRPatternType"), "PRBS9");
                        gpib.Control(GetCmd("EDRPacketType"), btPacketType);
                    }
                }
                TurnOnSignal(SignalOnOffTimeout);
            }
            else
            {
                if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode ||
                    opMode == CMW270Enum.BT.OPMode.StandAloneMode)
                {             
                    // Long range is addressed as LRANge in these commands. The packet type is
                    // ADVertiser in advertiser mode and RFPHytest in stand-alone mode.
                    gpib.Control(GetCmd("LEPatternType"), lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRANge" : lePhy.ToString(), "PRBS9");
                    gpib.Control(GetCmd("LEType"), lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRANge" : lePhy.ToString(),
                        opMode == CMW270Enum.BT.OPMode.AdvertiserMode ? CMW270Enum.BT.LEPacketType.ADVertiser : CMW270Enum.BT.LEPacketType.RFPHytest);
                    // These two modes measure through the stand-alone commands, and signalling is
                    // switched off for them.
                    TurnOffSignal(SignalOnOffTimeout);
                }
                else if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                {
                    // DTM link settings are sent as stored in the model, except baud rate and stop
                    // bits, which InitSoulBTLE converted.
                    gpib.Control(GetCmd("HWINterface"), leModel.publicPart.hWInterface);
                    gpib.Control(GetCmd("CPRotocol"), leModel.publicPart.eUTCommProtocol);
                    gpib.Control(GetCmd("BAUDrate"), baudRate);
                    gpib.Control(GetCmd("STOPbits"), stopBits);
                    gpib.Control(GetCmd("PARity"), leModel.publicPart.parity);
                    gpib.Control(GetCmd("PROTocol"), leModel.publicPart.protocol);
                    gpib.Control(GetCmd("ERESet"), leModel.publicPart.autoresetEUT);
                    TurnOnSignal(SignalOnOffTimeout);
                }
                else
                {
                    TurnOnSignal(SignalOnOffTimeout);
                }
            }
            return new ReturnInfo(true);
        }

       
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pageAddressIndex"></param>
        /// <param name="addressCount"></param>
        /// <returns></returns>
        private ReturnInfo TryPageAddressByIndex(int pageAddressIndex, ref int addressCount)
        {
            // Selects a paging address by index in LE connection mode and reports the number of
            // catalogued addresses through addressCount. The count is the first comma field of the
            // catalogue reply, and the index is sent only when the count is positive and the index
            // does not exceed it. In other systems or modes it returns success without sending
            // anything and leaves addressCount unchanged.
            ReturnInfo ri = new ReturnInfo(false);

            try
            {
                // A negative index fails before any query.
                if (pageAddressIndex < 0)
                {
                    ri.message = "error index for paging with BT LE connection mode.";
                    return ri;
                }
                if (tSys == CMW270Enum.BT.TestSystem.BT_LE && opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    if (!gpib.Collect<string>(GetCmd("CNLEBTAdress?"), out string adstr))
                    {
                        ri.isOK = false;
                        ri.message = "Failed to query BT LE Address.";
                        return ri;
                    }
                    CommonFunction.DoBusyWait(100);
                    // A non-numeric first field makes Convert.ToInt32 throw, and the catch returns
                    // that as a failure.
                    addressCount = Convert.ToInt32(adstr.Split(',')[0]);
                    if (addressCount > 0 && pageAddressIndex <= addressCount)
                    {
                        gpib.Control(GetCmd("CNLEPageAdress"), pageAddressIndex);
                        CommonFunction.DoBusyWait(100);
                    }


                }
                ri.isOK = true;
            }
            catch (Exception ex)
            {
                ri.isOK = false;
                ri.message = "Failed to try more page address " + ex.Message + "," + ex.StackTrace;
            }

            return ri;
        }
        /// <summary>
        /// To connect DUT after meters initialized 
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public ReturnInfo ToConnectDUT(out string state)
        {
            // Brings up the link after signalling is set. Direct test mode only pairs and resets
            // the device until the connection check passes. Other modes first send an inquiry and
            // wait for the inquiry state to end. They then start the call and, while the state
            // reads SBY, step through paging addresses until IsConnected succeeds.
            ReturnInfo ri = new ReturnInfo(true);
            // state starts as CEST and is overwritten by every IsConnected call.
            state = "CEST";
            if (tSys == CMW270Enum.BT.TestSystem.BT_LE && opMode == CMW270Enum.BT.OPMode.DirectTestMode)
            {
                // Up to 10 rounds (WaitENPAlter counts down from 10), each pairing, resetting and
                // checking. A reply containing PASS returns at once; otherwise a wait of 4000
                // follows, so each failed round costs about 6000 in waits.
                int i = WaitENPAlter;
                while (i-- > 0)
                {
                    gpib.Control("CALL:BLUetooth:SIGN:RDEVices");//device pairing
                    CommonFunction.DoBusyWait(1000);
                    gpib.Control("CALL:BLUetooth:SIGN:LENergy:RESet");
                    CommonFunction.DoBusyWait(1000);
                    if (!gpib.Collect<string>(GetCmd("ConnectionCheck?"), out string connChkResult))
                    {
                        ri.isOK = false;
                        ri.message = "Failed to query Connection Check.";
                        return ri;
                    }
                    if (connChkResult.Contains("PASS"))
                    {
                        return ri;
                    }
                    LogHelper.Test(LogLevel.Debug, $"Connection established", LogDisplay.Form);
                    CommonFunction.DoBusyWait(4000);
                }

                ri.isOK = false;
                ri.message = "Failed to Connection DUT in Direct Test Mode.";
                return ri;
            }
            else
            {
                #region inquire and wait for call state change
                // LE connection mode uses its own action command; the other modes use the
                // ORIGINATE key.
                if (tSys == CMW270Enum.BT.TestSystem.BT_LE && opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    gpib.Control(GetCmd("CNLEOrig"), "INQ");
                }
                else
                {
                    gpib.Control(GetCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString()), "INQ");
                }
                // Polls every 500 while the state reads INQ, for up to 100 polls. SBY ends the
                // wait early, and any other state ends the loop through its condition; reaching
                // 100 polls marks failure.
                int chknum = 0;
                int chknummax = 100;
                do
                {
                    this.IsConnected(out state);
                    CommonFunction.DoBusyWait(500);
                    if (state == CMW270Enum.BT.CellState.SBY.ToString())
                    {
                        // notify check connect state loop end
                        break;
                    }
                    chknum++;
                    if (chknum >= chknummax)
                    {
                        ri.isOK = false;
                        break;
                    }
                }
                while (state == CMW270Enum.BT.CellState.INQ.ToString());

                if (ri.isOK == false)
                {
                    ri.message = string.Format("Connect Count More Than {0},{1} Test Failed", chknummax, tSys);
                    return ri;
                }

                // After the call starts, each failed IsConnected with state SBY advances the
                // paging index and restarts the call. Once the index passes the reported count it
                // wraps to 1, so the next try is 2 again; with a count of 3 the order is 2, 3, 4
                // (nothing sent), 2, and so on. Outside LE connection mode no address is sent.
                // conttestmax allows 21 failed checks, and the 22nd fails the connection.
                StartCall();
                //try to 20 check and search all paging address for improve call speed
                int conttestmax = 20;
                int conttestfor = 1;
                int conttestnow = 0;
                while (!IsConnected(out state))
                {
                    if (state == "SBY")
                    {
                        conttestfor++;
                        ri = TryPageAddressByIndex(conttestfor, ref conttestnow);
                        if (!ri.isOK)
                        {
                            return ri;
                        }
                        // The index is stored even when it exceeds the count; Reconnect sends it
                        // again in LE connection mode.
                        adressIndexForPage = conttestfor; // remeber lastest index
                        conttestfor = (conttestfor > conttestnow) ? 1 : conttestfor;
                        StartCall();
                    }

                    if (conttestmax-- < 0)
                    {
                        ri.isOK = false;
                        ri.message = string.Format($" Failed to connect DUT with BT {tSys} system.");
                        return ri;
                    }
                }
                #endregion
                return new ReturnInfo(true);
            }
        }

        /// <summary>
        /// Capture the measured data 
        /// </summary>
        /// <typeparam name="T">Enum refers to the EnumModeType of the Common enumeration</typeparam>
        /// <param name="testType">the measured data, Enum refers to the EnumModeType of the Common enumeration</param>
        /// <param name="t"> the measured data</param>
        /// <param name="para">more parameters</param>
        /// <returns>retrun the normal parameters to identify whether the return value is sucessful</returns>
        /// <example>
        /// MeterCMW270.DataCapture(EnumModeType.EIRP, out power, 850, 5, 1, -20, 50, 30); 
        /// </example>
        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params object[] para)
        {
            // Only double results are supported; any other T returns failure with T's default. For
            // EIRP and EIS the link is checked, re-established through Reconnect in sweep mode,
            // and checked again. A measurement runs only on a live link, and a NaN result turns
            // the ReturnInfo into failure. Any other testType returns failure.
            t = default(T);
            if (!typeof(T).Equals(typeof(double)))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not double");
            }
            ReturnInfo ri = null;
            double output = double.NaN;

            string rsl = string.Empty;

            switch (testType)
            {
                case EnumModeType.EIRP:
                    if (!IsConnected(out rsl))
                    {
                        // Reconnect's result goes into ri, but the second IsConnected decides
                        // whether to measure.
                        if (isSweepMode) { ri = Reconnect(); }
                    }

                    if (IsConnected(out rsl))
                    {
                        ri = GetEirp(out output);
                        // The cast through object returns the double as T; the type check at the
                        // top guarantees that T is double.
                        t = (T)(object)output;
                        LogHelper.Test(LogLevel.Debug, $"****** Eirp = {output}", LogDisplay.Form);
                        return double.IsNaN(output) ? new ReturnInfo(false) : ri;
                    }
                    t = default(T);
                    return new ReturnInfo(false, 0, "The connection between CMW270 and DUT has been disconnected.");
                case EnumModeType.EIS:
                    if (!IsConnected(out rsl))
                    {
                        if (isSweepMode) { ri = Reconnect(); }
                    }

                    if (IsConnected(out rsl))
                    {
                        ri = GetEis(out output);
                        t = (T)(object)output;
                        LogHelper.Test(LogLevel.Debug, $"****** Eis = {output}", LogDisplay.Form);
                        return double.IsNaN(output) ? new ReturnInfo(false) : ri;
                    }
                    t = default(T);
                    return new ReturnInfo(false, 0, "The connection between CMW270 and DUT has been disconnected.");
            }
            t = default(T);
            return new ReturnInfo(false);
        }

        /// <summary>
        /// After RF tests done, page has finished
        /// </summary>
        /// <returns>Success if True; Else False</returns>
        public ReturnInfo FinishPage()
        {
            // Switches from connect settings to measurement settings after ToConnectDUT. In
            // Classic test mode it first sends power-up steps until the device reports MAX, at
            // most 9 times because pwupLmt is pre-decremented from 10, and only logs a warning if
            // MAX is not reached. It then turns the display off when lockDsplyOnPg is set and
            // applies dlLvl, the measurement ENP mode and, in manual mode, enpDft.
            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic && opMode == CMW270Enum.BT.OPMode.TestMode)
            {
                string[] rslt = null;
                string output = null;
                bool status = false;
                bool isOK = false;

                int pwupLmt = WaitENPAlter;
                while (!isOK && (--pwupLmt) > 0)
                {
                    gpib.Control(GetCmd("PowerUp"));
                    CommonFunction.DoBusyWait(1000);

                    status = gpib.Collect<string>(GetCmd("PState?"), out output);
                    // The second comma field of the PState? reply holds the power state; a reply
                    // with a single field makes rslt[1] throw IndexOutOfRangeException.
                    rslt = output.Split(',');
                    LogHelper.Test(LogLevel.Debug, output, LogDisplay.Form);
                    if (rslt[1] == "MAX")
                    {
                        isOK = true;
                    }
                }
                if (!isOK)
                {
                    LogHelper.Test(LogLevel.Warning, "Power Up may be not reached max.", LogDisplay.Form);
                }
            }


            if (lockDsplyOnPg)
            {
                gpib.Control(GetCmd("Display"), "OFF");
                CommonFunction.DoBusyWait(200);
            }
            CommonFunction.DoBusyWait(1000);
            // set params after connection established
            SetCTSTxPower(dlLvl);
            SetENPMode(enpMdMsr);
            if (enpMdMsr == "MAN")
                SetENP(enpDft);

            return new ReturnInfo(true);
        }

        #region MT8820B alternative: Get ENP 
        /// <summary>
        /// Reads the current expected nominal power and truncates it toward zero to one decimal:
        /// 12.37 becomes 12.3 and -5.67 becomes -5.6. A failed query throws rather than returning a
        /// failed ReturnInfo, so callers depend on an enclosing catch, as in SetMeasEnv and
        /// SetTRPEnv.
        /// </summary>
        public ReturnInfo GetENP(out double enp)
        {
            bool bStatus;
            double t;
            bStatus = gpib.Collect<double>(GetCmd("ENP?"), out t);
            if (!bStatus)
            {
                throw new Exception("Failed to query Exp. Norminal Power.");
            }
            enp = (int)(t * 10) / 10.0;
            return new ReturnInfo(true);
        }

        #endregion
        #region MT8820B alternative: Measure UE Tx power 
        /// <summary>
        /// Takes one uplink power reading with the query that matches tSys, opMode and burst type,
        /// and points IdxPwr at that reply's power field. Combinations with no query, such as LE
        /// test mode or Classic advertiser, leave bStatus false and return failure. The power falls
        /// back to NeedFix and the reliability to 102 when their fields do not parse; pktLenth
        /// stays 0.
        /// </summary>
        public ReturnInfo MeasUETxOnce(out double power, out int pktLenth, out int reliability)//get Eirp from CMW270Enum.BT
        {
            ReturnInfo ri = new ReturnInfo(true);
            bool bStatus = false;
            pktLenth = 0;
            reliability = 0;
            string rStr = string.Empty;
            power = NeedFix;
            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                if (opMode == CMW270Enum.BT.OPMode.TestMode)
                {
                    if (btBurstType == CMW270Enum.BT.BTBurstType.BR)// Classic && TestMode && BR
                    {
                        bStatus = gpib.Collect<string>(GetCmd("MsrBRPwr?"), out rStr);
                        IdxPwr = 12;
                    }
                    else if (btBurstType == CMW270Enum.BT.BTBurstType.EDR)// Classic && TestMode && EDR
                    {
                        bStatus = gpib.Collect<string>(GetCmd("MsrEDRPwr?"), out rStr);
                        IdxPwr = 8;
                    }
                }
                else if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)// Classic && connectMode
                {
                    // Classic connection mode retries a failed query: the first query plus up to
                    // 100 retries, after which failure is returned with power still NeedFix.
                    int counter = 0;
                    bStatus = gpib.Collect<string>(GetCmd("ClassicPwr?"), out rStr);

                    while (!bStatus)
                    {
                        bStatus = gpib.Collect<string>(GetCmd("ClassicPwr?"), out rStr);
                        if (bStatus) { break; }
                        counter++;
                        if (counter == 100)
                        {
                            ri.isOK = false;
                            ri.message = "MeasUETxOnce Read Value Try Count More Than 100";
                            return ri;
                        }
                    }

                    IdxPwr = 2;
                }
            }
            else  //LE
            {
                if (opMode == CMW270Enum.BT.OPMode.ConnectionMode) //LE&connectMode
                {
                    // LE power queries take the PHY name, with LRANge for long range.
                    bStatus = gpib.Collect<string>(GetCmd("CnLEPwr?"), out rStr, lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRANge" : lePhy.ToString());
                    IdxPwr = 2;
                }
                else if (opMode == CMW270Enum.BT.OPMode.DirectTestMode) // LE&&directTestMode
                {
                    bStatus = gpib.Collect<string>(GetCmd("DTMLEPwr?"), out rStr, lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRANge" : lePhy.ToString());
                    IdxPwr = 2;
                }
                else if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode
                    || opMode == CMW270Enum.BT.OPMode.StandAloneMode) //LE&Adver or standalone
                {
                    bStatus = gpib.Collect<string>(GetCmd("MsrLEPwr?"), out rStr, lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRANge" : lePhy.ToString());
                    IdxPwr = 2;
                }
            }

            if (!bStatus)
            {
                ri.isOK = false;
                ri.message = "Failed to measure UE Tx.";
                return ri;
            }

            LogHelper.Test(LogLevel.Debug, rStr, LogDisplay.Form);
            // A reply with fewer fields than IdxPwr + 1 makes the index throw
            // IndexOutOfRangeException, which reaches the caller.
            var ret = rStr.Split(',');
            // result
            power = Utils.StrParseDouble(ret[IdxPwr], NeedFix);
            reliability = Utils.StrParseInt(ret[IdxReli], 102);

            return new ReturnInfo(true);
        }
        #endregion
        /// <summary>
        /// Optimize page before test RF
        /// </summary>
        /// <returns>True if sucessful optimize;else false</returns>
        public ReturnInfo OptimizePage()
        {
            // stop measurement first
            gpib.Control(GetCmd("StopULMsr"));
            // Together with the uplink abort above, these stop every running measurement before
            // the levels change. The method then applies the connect-time downlink level and ENP
            // mode (with enpCon in manual mode) and turns the display on. Both template inits call
            // it before ToConnectDUT, and the reconnect paths call it before FinishPage.
            gpib.Control(GetCmd("StopDLMsr"));
            gpib.Control(GetCmd("StopDLMsrBer"));

            // set params after connection established
            SetCTSTxPower(dlLvlCon);
            SetENPMode(enpMdCon);
            if (enpMdCon == "MAN")
                SetENP(enpCon);

            if (lockDsplyOnPg)
            {
                gpib.Control(GetCmd("Display"), "ON");
                CommonFunction.DoBusyWait(1000);
            }


            return new ReturnInfo(true);
        }

        /// <summary>
        /// Reconnect DUT after call is lost, 
        /// </summary>
        /// <returns>Success if True; Else False</returns>
        public ReturnInfo Reconnect()
        {
            // Restores a lost link. Direct test mode cycles signalling, then pairs and resets
            // until the connection check passes, with no attempt limit; the operator is asked to
            // continue or cancel every third failure, and Cancel throws. Other modes restart the
            // call up to 20 times. If none connects, sweep mode returns failure; otherwise the
            // loss is logged, OptimizePage and FinishPage run again, eixSum is cleared, and
            // success is returned.
            ReturnInfo ri = new ReturnInfo(true);

            if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
            {
                TurnOffSignal(SignalOnOffTimeout);
                CommonFunction.DoBusyWait(500);
                TurnOnSignal(SignalOnOffTimeout);
                CommonFunction.DoBusyWait(1000);
                int tryCount = 0;
                while (true)
                {
                    gpib.Control("CALL:BLUetooth:SIGN:RDEVices");//device pairing
                    CommonFunction.DoBusyWait(1000);
                    gpib.Control("CALL:BLUetooth:SIGN:LENergy:RESet");
                    CommonFunction.DoBusyWait(1000);
                    bool bStatus = gpib.Collect<string>(GetCmd("ConnectionCheck?"), out string connChkResult);
                    if (!bStatus)
                    {
                        throw new Exception("Failed to query Connection Check.");
                    }
                    if (connChkResult.Contains("PASS"))
                    {
                        break;
                    }
                    LogHelper.Test(LogLevel.Info, connChkResult, LogDisplay.Form);

                    // tryCount++ > 1 is true when tryCount was 2, so the dialog appears after
                    // failures 3, 6, 9 and so on; the other failures wait 4000 instead.
                    if (tryCount++ > 1)
                    {
                        LogHelper.Test(LogLevel.Warning, $"Connection established, please make sure the DUT is connected and click 'OK' to continue.", LogDisplay.Form);
                        if(AskCancel())
                        {
                            throw new Exception("Abort test manually.");
                        }
                        tryCount = 0;
                    }
                    else
                        CommonFunction.DoBusyWait(4000);
                }
            }
            else
            {
                int reTryCnt = 20;
                while (reTryCnt-- > 0)
                {
                    StartCall();
                    CommonFunction.DoBusyWait(100);
                    if (IsConnected(out string state))
                    {
                        return ri;
                    }
                    else if (tSys == CMW270Enum.BT.TestSystem.BT_LE && opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                    {
                        // Between attempts, LE connection mode selects again the paging index last
                        // stored by ToConnectDUT.
                        gpib.Control(GetCmd("CNLEPageAdress"), adressIndexForPage);
                        CommonFunction.DoBusyWait(100);
                    }
                }
                if (isSweepMode)
                {
                    ri.isOK = false;
                    ri.message = "Fail to reconnect DUT.";
                    return ri;
                }
                LogHelper.Test(LogLevel.Error, "Call Lost.", LogDisplay.Form);
                OptimizePage();
                FinishPage();
                // Clearing eixSum makes FindSensByEirp learn a new offset instead of reusing the
                // one from before the call was lost.
                eixSum = NeedFix;
            }
            
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 请操作者确认 DUT 已连接, 返回是否取消 (WPF 对话框; 单独成方法, 使 Reconnect 在没有 WPF 的平台上也能编译执行)
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool AskCancel()
        {
            // Returns true only when the operator picks Cancel; OK returns false and Reconnect
            // keeps trying.
            return MessageBox.Show($"Connection established, please make sure the DUT is connected and click 'OK' to continue.", "Tips", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Ring off the call
        /// </summary>
        /// <returns>Success if True; Else False</returns>
        public ReturnInfo RingOff()
        {
            // Sends DET through the ORIGINATE command and reports success without reading the call
            // state back.
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString()), "DET");
            
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Set band for CMW270
        /// </summary>
        /// <returns>Success if True; Else False</returns>
        public ReturnInfo SetBand()
        {
            // Selects the measurement route and operating mode. Advertiser and stand-alone route
            // the stand-alone scenario to rxConnector and set its attenuation, ENP, margin, auto
            // signal mode, LE burst type and pattern. Other modes only switch the scenario to the
            // Bluetooth Sig1 path when the query shows it is not CSP already. For all modes, the
            // signalling standard (LES or CLAS) is sent at the end.
            ReturnInfo ri = new ReturnInfo(true);

            string output = string.Empty;
            if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode
                || opMode == CMW270Enum.BT.OPMode.StandAloneMode)
            {
                LogHelper.Test(
                    LogLevel.Info, 
                    $"Standalone port:{rxConnector}, {rxPortRX}", 
                    LogDisplay.Form);
                gpib.Control(GetCmd("MsrScnrSa"), rxConnector, rxPortRX);
                output = QueryDeviceData(string.Format("Failed to query signal port and path."), "OPC?");
                #region OPC TEST
                // Polls OPC? up to five more times, 500 apart, until it reads 1; after that it
                // carries on without failing.
                for (int i = 0; i < 5; i++)
                {
                    if (output == "1")
                        break;
                    CommonFunction.DoBusyWait(500);
                    output = QueryDeviceData(string.Format("Failed to query signal port and path."), "OPC?");
                }
                #endregion
                output = QueryDeviceData(string.Format("Failed to query signal port and path."), "MsrScnrSa?");
                if (output != null)
                {
                    LogHelper.Test(LogLevel.Debug, "Standalone port:" + output, LogDisplay.Form);
                }
                gpib.Control(GetCmd("OffsetTrSa"), inExtAtt);
                gpib.Control(GetCmd("ENPSa"), enpDft);
                gpib.Control(GetCmd("ENPMrgnSa"), enpMrgn);
                gpib.Control(GetCmd("SigModeSa"), "AUTO");
                gpib.Control(GetCmd("BurstTypeSa"), "LE");
                gpib.Control(GetCmd("PatternTypeSa"), saLePattType);
            }
            else
            {
                ri.isOK = gpib.Collect<string>(GetCmd("MsrScnr?"), out output);
                if (!ri.isOK)
                {
                    ri.message = "Failed to query measurement scenario.";
                    return ri;
                }
                // Accepts both the short and the long spelling of the scenario reply; anything
                // else is replaced by the 'Bluetooth Sig1' path.
                if (output != "CSP" && output != "CSPATH")
                {
                    gpib.Control(GetCmd("MsrScnr"), $"'Bluetooth Sig1'");
                }
            }

            // Operating modes map as follows: Classic test mode to RFTest and Classic connection
            // to CNTest; LE DTM to RFTest, LE connection to CNTest and LE test mode to LETMode. LE
            // advertiser and stand-alone send only the LE burst type.
            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                if (opMode == CMW270Enum.BT.OPMode.TestMode)
                {
                    gpib.Control(GetCmd("OpMode"), CMW270Enum.BT.OPMode.RFTest);
                }
                else if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    gpib.Control(GetCmd("OpMode"), CMW270Enum.BT.OPMode.CNTest);
                }
            }
            else
            {
                gpib.Control(GetCmd("BurstType"), "LE");
                if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                {
                    gpib.Control(GetCmd("OpMode"), CMW270Enum.BT.OPMode.RFTest);
                }
                else if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    gpib.Control(GetCmd("OpMode"), CMW270Enum.BT.OPMode.CNTest);
                }
                else if (opMode == CMW270Enum.BT.OPMode.LETestMode)
                {
                    gpib.Control(GetCmd("OpMode"), CMW270Enum.BT.OPMode.LETMode);
                }
            }
            gpib.Control(GetCmd("SigStd"), tSys == CMW270Enum.BT.TestSystem.BT_LE ? "LES" : "CLAS");
            return ri;
        }

        /// <summary>
        /// Set channel for the specified channel info 
        /// </summary>
        /// <param name="channelInfo">channel and frequency of uplink and downlink</param>
        /// <returns>Sucessful if True;else false</returns>
        public ReturnInfo SetChannel(BTChannelInfo channelInfo)
        {
            // Stores the channel info in fields used by later steps, sends the channel commands
            // for the current system and mode, and confirms with OPC?, which only warns on
            // failure. In connection mode it also sets the measurement channel; LE additionally
            // reads the LE channel back and fails when it differs. isOK is set at the end from
            // whether a message was set.
            ReturnInfo ri = new ReturnInfo(false, 0, string.Empty);
            uplinkFrequency = channelInfo.txFreq;
            uplinkChannel = channelInfo.txChNum;
            downlinkFrequency = channelInfo.rxFreq;
            downlinkChannel = channelInfo.rxChNum;
           
            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                if (opMode == CMW270Enum.BT.OPMode.TestMode)
                {
                    // In Classic test mode, uplink tests use the configured test mode: loopback
                    // sets both channels and TxTest only the uplink one. Downlink tests always use
                    // loopback with both channels.
                    if (IsUplinkPath(tMode))
                    {
                        gpib.Control(GetCmd("BTMode"), btTMode);
                        if (btTMode == CMW270Enum.BT.BTTestMode.Loopback)
                        {
                            gpib.Control(GetCmd("LoopCh"), uplinkChannel, downlinkChannel);
                        }
                        else
                        {
                            gpib.Control(GetCmd("TxtCh"), uplinkChannel);
                        }
                    }
                    else // DL Path 
                    {
                        gpib.Control(GetCmd("BTMode"), CMW270Enum.BT.BTTestMode.Loopback);
                        gpib.Control(GetCmd("LoopCh"), uplinkChannel, downlinkChannel);
                    }
                }
            }
            else
            {
                // Stand-alone and advertiser set a frequency, not a channel: txFreq is multiplied
                // by 1000000, so 2402 is sent as 2402000000.
                if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode
                    || opMode == CMW270Enum.BT.OPMode.StandAloneMode)
                {
                    //save ch num as frequency in MHz directly
                    gpib.Control(GetCmd("LEChSa"), uplinkFrequency*1000000);
                }
                else if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                {
                    gpib.Control(GetCmd("DTCh"), uplinkChannel);
                }
            }

            // The OPC message names the uplink channel for uplink tests and the downlink channel
            // otherwise.
            string strPath = IsUplinkPath(tMode) ? uplinkChannel.ToString() : downlinkChannel.ToString();
            string opcstr = QueryDeviceData("Failed to set channel " + strPath + ".", "OPC?");
            if (opcstr == null || opcstr.Trim() != "1")
            {
                LogHelper.Test(LogLevel.Warning, "Channel " + strPath + " switching maybe failed.", LogDisplay.Form);
            }

            if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
            {
                int actch;
                bool getChannel = false;
                if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
                {
                    // LE connection mode sets both the Classic and the LE measurement channel to
                    // the uplink channel, then reads back and verifies only the LE one.
                    gpib.Control(GetCmd("ClassicCh"), uplinkChannel);
                    gpib.Control(GetCmd("CnLECh"), uplinkChannel);
                    getChannel = gpib.Collect<int>(GetCmd("CnLECh?"), out actch);
                    if (!getChannel)
                    {
                        ri.isOK = false;
                        ri.message = "Failed to query LE channel.";
                    }
                    if (uplinkChannel != actch)
                    {
                        ri.isOK = false;
                        ri.message = $"Failed to Set LE channel {uplinkChannel}.";
                    }
                }
                else
                {
                    gpib.Control(GetCmd("ClassicCh"), uplinkChannel);
                }
            }
            // isOK is true exactly when no message was set above.
            ri.isOK = string.IsNullOrEmpty(ri.message);
            return ri;
        }

        /// <summary>
        /// Set Offset if external attenuation exists 
        /// </summary>
        /// <returns>Success if True;else false</returns>
        public ReturnInfo SetOffset()
        {
            // Routing runs first and may turn signalling off and leave the RX2/TX2 pair selected.
            // The input and output attenuations then receive inExtAtt and outExtAtt, with waits of
            // 100 between the commands.
            SetSignalPort8PathB37();
            CommonFunction.DoBusyWait(100);
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.OFFSET_Tw.ToString()), inExtAtt);
            CommonFunction.DoBusyWait(100);
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.OFFSET_Rw.ToString()), outExtAtt);
            CommonFunction.DoBusyWait(100);
            return new ReturnInfo(true);
        }
        /// <summary>
        /// To set the EUT output power
        /// </summary>
        /// <param name="power">the target output power</param>
        /// <returns>retrun the normal parameters to identify whether the return value is sucessful</returns>
        /// <seealso cref="SetENPMode"/> 
        public ReturnInfo SetCTSTxPower(double power)
        {
            // The fallback given to Utils.CheckRange is the bound on the side the value falls:
            // dlMin for a value below dlMin, dlMax otherwise. After sending, TIS, EIS and ICS
            // tests wait an extra powerSetDelay, which starts at 0.
            power = Utils.CheckRange(power, dlMin, dlMax, (power < dlMin) ? dlMin : dlMax);

            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.CALL_POWer.ToString()), power);
            CommonFunction.DoBusyWait(200);
            if (tMode == CMW270Enum.TestMode.TIS || tMode == CMW270Enum.TestMode.EIS || tMode == CMW270Enum.TestMode.ICS)
            {
                CommonFunction.DoBusyWait(powerSetDelay);
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// To set the Expected Nominal Power Target(ENP)
        /// </summary>
        /// <param name="enp">the target value of ENP</param>
        /// <returns>retrun the normal parameters to identify whether the return value is sucessful</returns>
        /// <seealso cref="SetENPMode"/> 
        public ReturnInfo SetENP(double enp)
        {
            // The value is checked against enpMin..enpMax with the bound on its side as the
            // fallback. It is sent as the signalling ENP and, in advertiser or stand-alone mode,
            // also as the stand-alone ENP. The parameter hides the enp member, so the member keeps
            // its last GetENP value, and CorrectUplinkStatus computes its steps from that
            // unchanged base.
            enp = Utils.CheckRange(enp, enpMin, enpMax, (enp < enpMin) ? enpMin : enpMax);
            gpib.Control(GetCmd("ENP"), enp);
            CommonFunction.DoBusyWait(WaitENPAlter);
            if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode ||
                opMode == CMW270Enum.BT.OPMode.StandAloneMode)
            {
                gpib.Control(GetCmd("ENPSa"), enp);
            }
            return new ReturnInfo(true);
        }


        /// <summary>
        /// Start the call to connect DUT
        /// </summary>
        /// <returns>retrun the normal parameters to identify whether the return value is sucessful</returns>
        public ReturnInfo StartCall()
        {
            // Sends the call action that fits the system and mode: CONN for LE and Classic
            // connection mode, TMC for Classic test mode; other modes send nothing. Each call then
            // waits 2000, whether or not a command was sent.
            if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
            {
                if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    gpib.Control(GetCmd("CNLEOrig"), "CONN");
                }
            }
            else
            {
                if (opMode == CMW270Enum.BT.OPMode.TestMode)
                {
                    gpib.Control(GetCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString()), "TMC");
                }
                else if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    gpib.Control(GetCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString()), "CONN");
                }
            }
            
            CommonFunction.DoBusyWait(2000);

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Turn off signal
        /// </summary>
        public ReturnInfo TurnOffSignal(int timeout = SignalOnOffTimeout)
        {
            // Polls the signalling state every 3000 until it reads OFF, sending the OFF command
            // once on the first miss. The loop body runs tryCount + 1 times: the default 120000
            // gives tryCount 40 and up to 41 queries, and 4000 gives (4000 + 2999) / 3000 = 2 and
            // up to 3 queries. A failed query returns at once with a message.
            ReturnInfo ri = new ReturnInfo(true);
            int interval = 3000;
            int tryCount = (timeout + interval - 1) / interval;
            int retryTime = tryCount;
            string output = string.Empty;
            do
            {
                ri.isOK = gpib.Collect<string>(GetCmd("Signal?"), out output);
                if (!ri.isOK)
                {
                    ri.message = "Failed to query signal off/on.";
                    return ri;
                }
                if (IsSignalOff(output))
                {
                    return new ReturnInfo(true);
                }
                if (tryCount == retryTime)
                {
                    gpib.Control(GetCmd("Signal"), "OFF");
                }
                CommonFunction.DoBusyWait(interval);
            }
            while (tryCount-- > 0);
            ri.isOK = false;
            ri.message = "Failed to turn off signaling.";
            return ri;
        }
        /// <summary>
        /// Turn on signal
        /// </summary>
        public ReturnInfo TurnOnSignal(int timeout = SignalOnOffTimeout)
        {
            // Same polling as TurnOffSignal, but waits for ON. OPC(5000) runs before the first
            // query. On the first miss it sends MsrOff and SigOff (unless signalNo is 2) before
            // the ON command.
            ReturnInfo ri = new ReturnInfo(true);
            int interval = 3000;
            int tryCount = (timeout + interval - 1) / interval;
            int retryTime = tryCount;
            string output = string.Empty;
            OPC(5000);
            do
            {
                ri.isOK = gpib.Collect<string>(GetCmd("Signal?"), out output);
                if (!ri.isOK)
                {
                    ri.message = "Failed to query signal off/on.";
                    return ri;
                }
                if (IsSignalOn(output))
                {
                    return new ReturnInfo(true);
                }
                if (tryCount == retryTime)
                {
                    if (signalNo != 2)
                    {
                        gpib.Control(GetCmd("MsrOff"));
                        CommonFunction.DoBusyWait(500);
                        gpib.Control(GetCmd("SigOff"));
                        CommonFunction.DoBusyWait(1000);
                    }
                    gpib.Control(GetCmd("Signal"), "ON");
                }
                CommonFunction.DoBusyWait(interval);
            }
            while (tryCount-- > 0);
            ri.isOK = false;
            ri.message = "Failed to turn on signaling.";
            return ri;
        }


        /// <summary>
        /// Setting parameters for measurements
        /// </summary>
        /// <returns>Success if True; Else false</returns>
        private ReturnInfo SetMeasPara()
        {
            // Applies measurement settings once the link is up. SetMeasEnv runs first for its
            // effects (ENP read, channel mode in connection mode), and the returned value comes
            // from the switch. TRP and EIRP use SetTRPEnv, the receive modes use SetTISEnv, and
            // every other test mode fails as unsupported.
            ReturnInfo ri = new ReturnInfo(false);
            ri = SetMeasEnv(true);

            // set params after connection
            switch (tMode)
            {
                case CMW270Enum.TestMode.TRP:
                case CMW270Enum.TestMode.EIRP:
                    ri = (tMode == CMW270Enum.TestMode.TRP || tMode == CMW270Enum.TestMode.EIRP)
                        ? SetTRPEnv(true) : SetTISEnv(true);
                    break;

                case CMW270Enum.TestMode.TIS:
                case CMW270Enum.TestMode.TISBASE:
                case CMW270Enum.TestMode.TRP8TIS:
                case CMW270Enum.TestMode.EIS:
                case CMW270Enum.TestMode.ICS:
                case CMW270Enum.TestMode.TIS8ICS:
                    ri = SetTISEnv(true);
                    break;

                // unsupport yet
                case CMW270Enum.TestMode.Log:
                case CMW270Enum.TestMode.Phase:
                case CMW270Enum.TestMode.Log8Phase:
                case CMW270Enum.TestMode.Active1:
                case CMW270Enum.TestMode.Active2:
                default:
                    ri.isOK = false;
                    ri.message = "Unsupported test mode.";
                    break;
            }

            return ri;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="isReset"></param>
        /// <returns></returns>
        private ReturnInfo SetMeasEnv(bool isReset)
        {
            // With isReset, reads the tester's ENP and lowers enpCon to it when enpCon is higher;
            // enpCon 15 and a reading of 12.3 leave enpCon at 12.3. Connection mode sets
            // single-channel measurement for both Classic and LE. Any exception, GetENP's
            // included, becomes error code 903005 with message trans0591.
            ReturnInfo ri = new ReturnInfo(true);

            try
            {
                if (isReset)
                {
                    double tmpenp;
                    GetENP(out tmpenp);
                    if (enpCon > tmpenp)
                    {
                        enpCon = tmpenp;
                    }
                }
                if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    gpib.Control(GetCmd("ClassicChMode"), "SINGLe");
                    gpib.Control(GetCmd("CnLEChMode"), "SINGLe");
                }
            }
            catch (Exception)
            {
                ri.isOK = false;
                ri.errorCode = 903005;
                ri.message = "trans0591";
            }

            return ri;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="isReset"></param>
        /// <returns></returns>
        private ReturnInfo SetTRPEnv(bool isReset)
        {
            // Prepares single-shot uplink and downlink measurements: statistic counts of 1, the
            // timeouts, the trigger threshold, the result list and DTX off. With isReset it
            // reloads enp from the tester, which becomes the base for the steps in
            // CorrectUplinkStatus.
            ReturnInfo ri = new ReturnInfo(true);
            try
            {
                gpib.Control(GetCmd("MdlSCnt"), 1);
                gpib.Control(GetCmd("PVTSCnt"), 1);
                gpib.Control(GetCmd("ULMsrTmt"), ulMsTmt / 1000);
                gpib.Control(GetCmd("TrgrTmt"), ulMsTmt / 1000);
                gpib.Control(GetCmd("TrgrThr"), thresholdPow);
                gpib.Control(GetCmd("ULMsrRst"));
                gpib.Control(GetCmd("ULMsrRpt"), "SING");
                gpib.Control(GetCmd("Dtx"), "OFF");

                gpib.Control(GetCmd("DLMsrRpt"), "SING");
                gpib.Control(GetCmd("DLMsrTmt"), dlMsTmt / 1000);

                if (isReset)
                {
                    GetENP(out enp);
                }
            }

            catch (Exception)
            {
                ri.isOK = false;
                ri.errorCode = 903005;
                ri.message = "trans0591";
            }

            return ri;
        }

        /// <summary>
        /// set down measurement env
        /// </summary>
        /// <returns></returns>
        private ReturnInfo SetTISEnv(bool isReset)
        {
            // Builds on SetTRPEnv, which handles its own failures, then turns DTX back on unless
            // smart test is enabled. Advertiser mode also sets up the LE receive measurement: the
            // RX mode, the random address type and ampInit as the sensitivity start level.
            ReturnInfo ri = new ReturnInfo(true);
            try
            {
                SetTRPEnv(isReset);

                if (!smartTestEnable)
                {
                    gpib.Control(GetCmd("Dtx"), "ON");
                }

                if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode)
                {
                    gpib.Control(GetCmd("LERXMode"), leRXMode);
                    gpib.Control(GetCmd("LEAddressType"), "RANDom");
                    gpib.Control(GetCmd("LESensSt"), ampInit);
                }
            }

            catch (Exception)
            {
                ri.isOK = false;
                ri.errorCode = 903005;
                ri.message = "trans0591";
            }

            return ri;
        }
        
        #region gpib order ext

        /// <summary>
        /// determine whether the command "MsgStatus?" return value is "ON"
        /// </summary>
        /// <param name="statusNow"> "MsgStatus?" return value</param>
        /// <returns>True means it is signaling ON, else False </returns>
        private bool IsSignalOn(string statusNow)
        {
            // The comparison ignores case, so "on" also counts; null counts as not on.
            return statusNow == null ? false : statusNow.ToUpper() == "ON";
        }
        /// <summary>
        /// determine whether the command "MsgStatus?" return value is "OFF"
        /// </summary>
        /// <param name="statusNow"> "MsgStatus?" return value</param>
        /// <returns>True means it is signaling OFF, else False </returns>
        private bool IsSignalOff(string statusNow)
        {
            return statusNow == null ? false : statusNow.ToUpper() == "OFF";
        }
        /// <summary>
        /// Set the mode for expected nominal power control
        /// </summary>
        /// <param name="mode"> "MAN" for manual, otherwise automatic power control</param>
        private void SetENPMode(string mode)
        {
            // Null is treated as MAN. Manual mode turns auto-ranging off and sends enpMrgn; any
            // other text turns auto-ranging on without sending the margin.
            mode = mode == null ? "MAN" : mode;
            if (mode == "MAN")
            {
                gpib.Control(GetCmd("ENPMode"), "OFF");
                gpib.Control(GetCmd("ENPMrgn"), enpMrgn);
            }
            else
            {
                gpib.Control(GetCmd("ENPMode"), "ON");
            }
        }

        #endregion

        #region Private Methods for CMW270 BT

        /// <summary>
        /// 
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private CMW270Enum.BT.PacketType DecidePacketType(string op)
        {
            // Substring tests run in this order and the first match wins: "DH5" gives DH5, "2-DH3"
            // gives DH3, "E25P" gives E25P, and anything else gives NULL. A null op throws
            // NullReferenceException at ToUpper.
            op = op.ToUpper();
            if (op.Contains("DH1")) return CMW270Enum.BT.PacketType.DH1;
            if (op.Contains("DH3")) return CMW270Enum.BT.PacketType.DH3;
            if (op.Contains("DH5")) return CMW270Enum.BT.PacketType.DH5;
            if (op.Contains("E21P")) return CMW270Enum.BT.PacketType.E21P;
            if (op.Contains("E23P")) return CMW270Enum.BT.PacketType.E23P;
            if (op.Contains("E25P")) return CMW270Enum.BT.PacketType.E25P;
            if (op.Contains("E31P")) return CMW270Enum.BT.PacketType.E31P;
            if (op.Contains("E33P")) return CMW270Enum.BT.PacketType.E33P;
            if (op.Contains("E35P")) return CMW270Enum.BT.PacketType.E35P;
            else return CMW270Enum.BT.PacketType.NULL;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private CMW270Enum.BT.BTTestMode DecideTestMode(string op)
        {
            // Case-insensitive substring match; "TX Test" with a space matches neither and gives
            // NULL.
            if (op.ToUpper().Contains("LOOPBACK")) return CMW270Enum.BT.BTTestMode.Loopback;
            if (op.ToUpper().Contains("TXTEST")) return CMW270Enum.BT.BTTestMode.TxTest;
            return CMW270Enum.BT.BTTestMode.NULL;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private CMW270Enum.BT.BTBurstType DecideBurstType(string op)
        {
            // BR is tested first, so "BR/EDR" gives BR. "EDR" contains no "BR" and reaches the
            // second test; unmatched text gives NULL.
            if (op.ToUpper().Contains("BR")) return CMW270Enum.BT.BTBurstType.BR;
            if (op.ToUpper().Contains("EDR")) return CMW270Enum.BT.BTBurstType.EDR;
            if (op.ToUpper().Contains("LE")) return CMW270Enum.BT.BTBurstType.LE;
            else return CMW270Enum.BT.BTBurstType.NULL;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private CMW270Enum.BT.OPMode DecideOpMode(string op)
        {
            // Tests run in order and default to TestMode: "LETest" gives LETestMode, "Connection
            // Mode" gives ConnectionMode, "Direct Test Mode" gives DirectTestMode, and "Test Mode"
            // or unknown text gives TestMode.
            if (op.ToUpper().Contains("LETEST")) return CMW270Enum.BT.OPMode.LETestMode;
            if (op.ToUpper().Contains("CONN")) return CMW270Enum.BT.OPMode.ConnectionMode;
            if (op.ToUpper().Contains("DIRECT")) return CMW270Enum.BT.OPMode.DirectTestMode;
            if (op.ToUpper().Contains("ADVER")) return CMW270Enum.BT.OPMode.AdvertiserMode;
            if (op.ToUpper().Contains("STAND")) return CMW270Enum.BT.OPMode.StandAloneMode;
            return CMW270Enum.BT.OPMode.TestMode;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="phy"></param>
        /// <returns></returns>
        private CMW270Enum.BT.LEPHY DecideLePhy(string phy)
        {
            // Only 1M and 2M, in any case, are recognised. Every other value, including long-range
            // spellings and empty text, selects LELR, and null throws at ToUpper.
            switch (phy.ToUpper())
            {
                case "1M":
                    return CMW270Enum.BT.LEPHY.LE1M;
                case "2M":
                    return CMW270Enum.BT.LEPHY.LE2M;
                default:
                    return CMW270Enum.BT.LEPHY.LELR;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string DecideBaudRate(string value)
        {
            // Returns the name of the BaudRate member whose numeric value equals the parsed text,
            // or null when no member has that value; the name then goes to the BAUDrate command as
            // it is.
            return Enum.GetName(typeof(CMW270Enum.BT.BaudRate), Int32.Parse(value));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string DecideStopBits(string value)
        {
            // Same conversion as DecideBaudRate, applied to the StopBits enum.
            return Enum.GetName(typeof(CMW270Enum.BT.StopBits), Int32.Parse(value));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        private string DecideENPMode(string mode)
        {
            // Reduces the mode to one of two values: null gives MAN, "auto" or "ULPC" in any case
            // give ULPC, and anything else, such as "man" or "OFF", gives MAN.
            if (mode == null) return "MAN";
            mode = mode.ToUpper();
            if (mode == "AUTO") mode = "ULPC";
            if (mode != "ULPC") mode = "MAN";
            return mode;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ptype"></param>
        /// <returns></returns>
        private string DecideSaLePattType(string ptype)
        {
            // Exact match after upper-casing: the two listed texts map to P11 and P44, and any
            // other text maps to OTH.
            switch (ptype.ToUpper())
            {
                case "1010101010":
                    return "P11";
                case "11110000":
                    return "P44";
                default:
                    return "OTH";
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="power"></param>
        /// <returns></returns>
        private double InitTISAmplitude(double power)
        {
            // Keeps a start level between dlMin and the measurement level dlLvl, with dlLvl as the
            // fallback, and makes dlLvl the level restored after searches.
            power = Utils.CheckRange(power, dlMin, dlLvl, dlLvl);
            rpciTopPwr = dlLvl;
            return power;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        private double InitTISAmpStep(double step)
        {
            // Rounds to one decimal, caps at 5.0 and replaces anything below 0.6 with 1.0: 7.3
            // gives 5.0, 0.4 gives 1.0 and 2.04 gives 2.0.
            step = Math.Round(step, 1, MidpointRounding.AwayFromZero);
            if (step > 5.0) step = 5.0;
            else if (step < 0.6) step = 1.0;
            return step;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="prec"></param>
        /// <returns></returns>
        private double InitTISPrecision(double prec)
        {
            // Rounds to one decimal and replaces values outside 0.1..0.5 with 0.3: 0.8 gives 0.3
            // and 0.24 gives 0.2.
            prec = Math.Round(prec, 1, MidpointRounding.AwayFromZero);
            if (prec < 0.1 || prec > 0.5) prec = 0.3;
            return prec;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private bool IsTransientState(string state)
        {
            // TCNN and CNN are the states that IsConnected waits through; null counts as not
            // transient.
            state = state == null ? string.Empty : state.ToUpper();
            return state == CMW270Enum.BT.CellState.TCNN.ToString() || state == CMW270Enum.BT.CellState.CNN.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private bool IsConnected(out string state)
        {
            // Reports whether the link is usable and returns the last state text. LE connection
            // mode polls its call state and returns true only on CONN, waiting 1000 between polls
            // while the state is transient, for at most 20 queries. LE direct test mode returns
            // true without querying. Classic polls the general call state, accepting TCON or CONN,
            // for at most 10 queries. Other modes, or tSys NULL, return false.
            state = string.Empty;
            if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
            {
                int actionLimit = 20;
                if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                {
                    while (true)
                    {
                        state = QueryDeviceData("Failed to check connection.", "CNLECallState?");
                        if (state == CMW270Enum.BT.CellState.CONN.ToString()) return true;
                        if (--actionLimit > 0 && IsTransientState(state))
                        {
                            CommonFunction.DoBusyWait(1000);
                            continue;
                        }
                        return false;
                    }
                }
                else if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                {
                    return true;
                }
                else return false;
            }
            else
            {
                state = string.Empty;
                if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
                {
                    int actionLimit = WaitENPAlter;
                    while (true)
                    {
                        state = QueryDeviceData("Failed to check connection.", CMW270Enum.FunctionCMD.CALL_STATE.ToString());
                        if (state == CMW270Enum.BT.CellState.TCON.ToString() || state == CMW270Enum.BT.CellState.CONN.ToString())
                        {
                            return true;
                        }
                        
                        if (--actionLimit > 0 && IsTransientState(state))
                        {
                            CommonFunction.DoBusyWait(1000);
                            continue;
                        }
                        return false;
                    }
                }
                else if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
                {
                    if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                    {
                        return true;
                    }
                    else return false;
                }
                else return false;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="eirp"></param>
        /// <returns></returns>
        private ReturnInfo GetEirp(out double eirp)
        {
            // Measures one EIRP value for the current point in up to six attempts. Each attempt
            // makes sure the link is up and lets CorrectUplinkStatus bring the reading into a
            // reliable range. On success it keeps up to measurePowerCnt readings, trims and
            // averages them, and stops. Failed attempts count toward reconnects in direct test
            // mode. Afterwards the manual ENP is restored, repeated reliability errors are tracked
            // and the per-channel correction is added; NeedFix with isOK true means no value.
            eirp = NeedFix;
            ReturnInfo r = new ReturnInfo(false);

            if (opMode == CMW270Enum.BT.OPMode.DirectTestMode &&
                lePhy != CMW270Enum.BT.LEPHY.LELR)
            {
                // Direct test mode, except long range, first selects the TRP packet type for the
                // current PHY.
                gpib.Control("CONFigure:BLUetooth:SIGN:CONNection:PACKets:PTYPe:LENergy:{0} {1}", lePhy, TrpPacketType);
            }

            int eirpTryTimes = 6;
            int errRltb = 0;

            // eirpEat extra reads are taken after the first good correction and discarded; with
            // eirpEat 0 the delay is spent once here instead.
            int tmpValSumTime = eirpEat;
            List<double> tmpValSumList = new List<double>();
            double tmpValSum = 0.0;
            double avgDie = 0.0;
            if (eirpEat == 0)
            {
                CommonFunction.DoBusyWait(eirpDelay);
            }
            while (eirpTryTimes-- > 0)
            {
                if (!IsConnected(out string state))
                {
                    // Sweep mode stops on a failed reconnect; otherwise a point that
                    // ShouldSkipThisPos flags returns NeedFix as a success.
                    if (isSweepMode)
                    {
                        eirp = NeedFix;
                        r = Reconnect();
                        if (!r.isOK)
                        {
                            return r;
                        }
                    }
                    else
                    {
                        Reconnect();
                        if (ShouldSkipThisPos(true))
                        {
                            SetENP(enpDft);
                            eirp = NeedFix;
                            r.isOK = true;
                            return r;
                        }
                    }
                }
                if (CorrectUplinkStatus(out errRltb, out eirp))
                {
                    // Discarded reads: the loop counts tmpValSumTime down and waits eirpDelay once
                    // when it reaches eirpEat / 2, so with eirpEat 4 the wait comes before the
                    // second of four reads.
                    while (tmpValSumTime-- > 0)
                    {
                        if (tmpValSumTime == eirpEat / 2)
                        {
                            CommonFunction.DoBusyWait(eirpDelay);//larger time get eirp cw is keep and connect not break down
                        }

                        CorrectUplinkStatus(out errRltb, out eirp);
                    }

                    // The value from the correction is the first kept reading. measurePowerCnt - 1
                    // more follow, and only readings other than NeedFix are kept.
                    if (Utils.NE(eirp, NeedFix))
                    {
                        tmpValSumList.Add(eirp);
                        dtmPowerMeasTime = 0;
                    }
                    for (int i = 1; i < measurePowerCnt; i++)
                    {
                        if (CorrectUplinkStatus(out errRltb, out eirp))
                        {
                            if (Utils.NE(eirp, NeedFix))
                            {
                                tmpValSumList.Add(eirp);
                                dtmPowerMeasTime = 0;
                            }
                        }
                        else
                        {
                            if (Utils.NE(eirp, NeedFix))
                            {
                                dtmPowerMeasTime++;
                            }
                        }
                    }

                    // No kept readings ends all attempts with NeedFix.
                    if (tmpValSumList.Count == 0)
                    {
                        eirp = NeedFix;
                        break;
                    }
                    // With more than one kept reading, doubtValue ends up true exactly when fewer
                    // than measurePowerCnt readings were kept.
                    if (tmpValSumList.Count > 1)
                    {
                        tmpValSumList.Sort();
                        avgDie = tmpValSumList.Average();
                        foreach (var t in tmpValSumList)
                        {
                            if (Utils.GE(Math.Abs(t - avgDie), 2.0))
                            {
                                doubtValue = true;
                                break;
                            }
                        }
                        doubtValue = tmpValSumList.Count != measurePowerCnt;
                    }
                    tmpValSumList.Sort();
                    // With three or more readings the lowest and highest are dropped, so -3, 1, 2,
                    // 9 leaves 1 and 2. The rest are converted with Utils.LogToReal, averaged, and
                    // converted back with Utils.RealToLog, so the mean is taken on that converted
                    // scale rather than on the raw values.
                    if (tmpValSumList.Count > 2)
                    {
                        LogHelper.Test(LogLevel.Debug, $"eirp: {tmpValSumList[0]}",LogDisplay.Form);
                        LogHelper.Test(LogLevel.Debug, $"eirp: {tmpValSumList[tmpValSumList.Count - 1]}",LogDisplay.Form);
                        tmpValSumList.RemoveAt(0);
                        tmpValSumList.RemoveAt(tmpValSumList.Count - 1);
                    }

                    for (int i = 0; i < tmpValSumList.Count; i++)
                    {
                        LogHelper.Test(LogLevel.Debug, $"eirp: {tmpValSumList[i]}",LogDisplay.Form);
                        tmpValSum += Utils.LogToReal(tmpValSumList[i], 10.0);
                    }
                    eirp = Utils.RealToLog(tmpValSum / tmpValSumList.Count, 10.0);
                    break;
                }

                // An attempt that ends with no value counts as a miss for the direct-test-mode
                // reconnect below, which fires once the count exceeds 2.
                if (Utils.SE(eirp, NeedFix, 1e-6))
                {
                    dtmPowerMeasTime++;
                }

                if (!IsConnected(out state))
                {
                    Reconnect();
                    if (ShouldSkipThisPos(true))
                    {
                        if (enpMdMsr == "MAN")
                        {
                            SetENP(enpDft);
                        }
                        eirp = NeedFix;
                        return new ReturnInfo(true);
                    }
                }

                #region auto relink for measurement direct test
                if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                {
                    if (dtmPowerMeasTime > 2)
                    {
                        Reconnect();
                        dtmPowerMeasTime = 0;
                    }
                }
                #endregion
            }

            // errRltb holds the reliability of the last read. Two such calls without a valid
            // reading between them cycle the signalling off and on.
            if (errRltb != 0)
            {
                if (++eirpTrgTimeOutCnt >= 2)
                {
                    TurnOffSignal(SignalOnOffTimeout);
                    CommonFunction.DoBusyWait(500);
                    TurnOnSignal(SignalOnOffTimeout);
                    checkConn = true;
                    eirpTrgTimeOutCnt = 0;
                }
                LogHelper.Test(LogLevel.Debug, $"↓↓↓ {ResolveReliability(ParseReliability(errRltb).ToString())} ↓↓↓", LogDisplay.Form);
                LogHelper.Test(LogLevel.Debug, $"Estimates power with reliability {errRltb}.", LogDisplay.Form);
            }

            #region repair meas error for multi test
            if (enpMdMsr == "MAN")
            {
                SetENP(enpDft);
            }
            if (Utils.NE(eirp, NeedFix))
            {
                eirpTrgTimeOutCnt = 0;
            }
            #endregion

            // Per-channel correction: with an entry of 0.5 for "39", a reading of 4.2 on channel
            // 39 becomes 4.7. NeedFix passes through unchanged.
            double powCor = 0;
            string chStr = uplinkChannel.ToString();
            if (this.plTrpDeltaSet.ContainsKey(chStr))
            {
                powCor = this.plTrpDeltaSet[chStr];
            }
            eirp = Utils.SE(eirp, NeedFix, 1e-6) ? NeedFix : eirp + powCor;
            r.isOK = true;
            return r;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="eis"></param>
        /// <returns></returns>
        private ReturnInfo GetEis(out double eis)
        {
            // Measures sensitivity for the current point. It checks the link up to six times,
            // reconnecting and then failing in sweep mode or skipping the point otherwise; only
            // when forceFineUplink is set does it repeat until the uplink corrects. The search
            // strategy then picks FindSensByEirp or FindSens, and manual ENP is restored at the
            // end. Success means the search ran; the value may still be NeedFix.
            ReturnInfo r = new ReturnInfo(false);

            if (opMode == CMW270Enum.BT.OPMode.DirectTestMode &&
                lePhy != CMW270Enum.BT.LEPHY.LELR)
            {
                gpib.Control("CONFigure:BLUetooth:SIGN:CONNection:PACKets:PTYPe:LENergy:{0} {1}", lePhy, TisPacketType);
            }

            int eisTryTimes = 6;
            double tmpVal1;
            double eis0 = 0.0;
            eis = NeedFix;
            while (eisTryTimes-- > 0)
            {
                if (!IsConnected(out string state))
                {
                    if (isSweepMode)
                    {
                        eis = NeedFix;
                        r = Reconnect();
                        if (!r.isOK)
                        {
                            return r;
                        }
                    }
                    else
                    {
                        Reconnect();
                        if (ShouldSkipThisPos(true))
                        {
                            SetENP(enpDft);

                            eis = NeedFix;
                            r.isOK = true;
                            return r;
                        }
                    }
                }

                // Without forceFineUplink, the first pass ends the loop after its connection
                // check.
                if (!forceFineUplink)
                {
                    break;
                }
                if (CorrectUplink())
                {
                    break;
                }
            }

            if (aclrtSrchStrtgy.ToUpper().Contains(CMW270Enum.TestMode.EIRP.ToString()))
            {
                eis = FindSensByEirp();
            }
            else
            {
                eis = FindSens();
            }

            if (enpMdMsr == "MAN")
            {
                SetENP(enpDft);
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private bool CorrectUplink()
        {
            // Runs one uplink correction and logs the outcome as fit or unfit. On failure in
            // manual ENP mode it restores enpDft, so later reads start from the default.
            int errRltb;
            double power;
            bool res = CorrectUplinkStatus(out errRltb, out power);
            string status = string.Empty;
            if (res)
            {
                status = "fit";
            }
            else
            {
                status = "unfit";
            }
            LogHelper.Test(LogLevel.Debug, "Uplink " + status + ".", LogDisplay.Form);

            if (!res && enpMdMsr == "MAN")
            {
                SetENP(enpDft);
            }
            return res;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private double FindSensByEirp()
        {
            // Uses the EIRP at the same point to start the search near the expected edge. Once
            // eixSum is known, the start is eixSum - eirp + rpciSafeGap, capped at the configured
            // ampInit and rounded; eixSum -81, eirp 6 and gap 1 give -86. Without eixSum it
            // searches from ampInit and stores the rounded sum, so a result of -85 with eirp 4
            // gives eixSum -81. ampInit is restored before returning.
            double rs = 0;
            double eirp;
            GetEirp(out eirp);
            LogHelper.Test(LogLevel.Debug, $"Eirp: {eirp}", LogDisplay.Form);
            double ampOld = ampInit;
            if (Utils.NE(eixSum, NeedFix) && Utils.NE(eirp, NeedFix))
            {
                ampInit = eixSum - eirp + rpciSafeGap;
                if (Utils.GE(ampInit, ampOld)) ampInit = ampOld;
                ampInit = Math.Round(ampInit, 0);
                rs = FindSens();
            }
            else
            {
                rs = FindSens();
                if (Utils.NE(eirp, NeedFix) && Utils.NE(rs, NeedFix))
                {
                    eixSum = Math.Round(rs + eirp, 0);
                    LogHelper.Test(LogLevel.Debug, $"EixSum: {eixSum}", LogDisplay.Form);
                }
            }
            ampInit = ampOld;
            return rs;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private double FindSens()
        {
            // Chooses by mode: advertiser with an RX mode containing SENS reads the tester's own
            // result, LE direct test mode uses FindSensBySrchLEDirect, and all other cases use
            // FindSensBySrch with an out value. Only the value is used, so a search that fails
            // early yields the NeedFix it set first.
            double rs;
            if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode && leRXMode.Contains("SENS"))
            {
                rs = ReadSens();
            }
            else
            {
                if (tSys == CMW270Enum.BT.TestSystem.BT_LE &&
                opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                {
                    FindSensBySrchLEDirect(out rs);
                }
                else
                {
                    FindSensBySrch(out rs);
                }
            }

            return rs;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private double ReadSens()
        {
            // Reads the LE receive sensitivity result in advertiser mode. It starts the
            // measurement twice, polls every 1000 while the status contains RUN, then reads field
            // 0 (reliability) and field 1 (value, rounded to two decimals). A good reliability
            // with a value ends the loop, and three good replies without a value throw. With
            // forceFineUplink off, a bad reliability gets one uplink correction on the first pass;
            // otherwise the value is returned, or 100 when it is missing.
            bool bStatus = false;
            int i = 0, j = 0;
            double dtmpVal = 0.0;
            string rStr = string.Empty;
            string rStrInd = string.Empty;
            string[] ret = null;
            // The loop has no count of its own; it ends only through break or an exception.
            while (i++ >= 0)  // keep going
            {
                if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode)
                {
                    gpib.Control(GetCmd("LEInit"));//to start Per measurement
                    gpib.Control(GetCmd("LEInit"));//double init avoid no data feedback

                    //wait until measurements end
                    do
                    {
                        CommonFunction.DoBusyWait(1000);
                        bStatus = gpib.Collect<string>(GetCmd("LERXStatus?"), out rStr);
                    }
                    while (bStatus && rStr.Contains("RUN"));
                    bStatus = gpib.Collect<string>(GetCmd("LESens?"), out rStr);
                }
                if (!bStatus)
                {
                    throw new Exception("Failed to measure PER.");
                }

                LogHelper.Test(LogLevel.Debug, rStr, LogDisplay.Form);
                ret = rStr.Split(',');
                j = Utils.StrParseInt(ret[IdxReli], 102);
                dtmpVal = Utils.StrParseDouble(ret[IdxBER], NeedFix);
                if (Utils.NE(dtmpVal, NeedFix)) { dtmpVal = Math.Round(dtmpVal, 2); }

                if (ParseReliability(j) == CMW270Enum.Reliability.OK)
                {
                    if (Utils.NE(dtmpVal, NeedFix)) { break; }
                    else if (i > 2)
                    {
                        throw new Exception("PER was NaN for 3 times.");
                    }
                }
                else
                {
                    if (!forceFineUplink && i <= 1 && CorrectUplink())
                        continue;
                    LogHelper.Test(LogLevel.Error, $"BT RSCMW500 ReadSENS() Failed with reliability {j}.", LogDisplay.Form);
                    if (Utils.SE(dtmpVal, NeedFix, 1e-6)) { dtmpVal = 100; }
                    rStrInd = $"({ResolveReliability(ParseReliability(j).ToString())})";
                    break;
                }
            }

            LogHelper.Test(LogLevel.Info, $"-------------------Sens:  {Math.Round(dtmpVal, 2)}", LogDisplay.Form);
            return dtmpVal;
        }

        /// <summary>
        /// This method make no sense, just sample code of data catch without EIRP(reserved)
        /// </summary>
        /// <param name="sens"></param>
        /// <returns></returns>
        private ReturnInfo FindSensBySrchLEDirect(out double sens)
        {
            // Three-stage downlink search for LE direct test mode. Each stage reads PER at its own
            // sample count and steps the level down until the reading exceeds that stage's risk
            // threshold, then steps back once unless that would rise above ampInit. The fine stage
            // records the last passing and first failing levels. The result is the level where it
            // stopped, plus half their gap when eisHasTail is set.
            ReturnInfo r = new ReturnInfo(false);
            sens = NeedFix;
            try
            {
                bool bDoBack = !riskBack;
                bool isBypassEIS = false;
                double dBER = 0;
                double eixMin = NeedFix;
                double ampAccept = NeedFix;
                double eisHTail15 = 0.0;
                double worstEis = 0.0;
                // punlineChls is the minimum risk threshold. Readings above punlineChls + 10
                // (above 12 for a threshold of 2) are read again, at most three times in total
                // across all stages, since connTries is shared.
                double punlineChls = (double)leModel.publicPart.minimumBERRiskThreshold;
                int connTries = 3;
                double insertLoss = GetPathloss(downlinkFrequency, tMode);
                amp = ampInit;
                // worstEis is the worst-case level: rpciSkip plus the path loss at the downlink
                // frequency, minus the output attenuation.
                worstEis = rpciSkip + insertLoss - (double)leModel.publicPart.externalAttCTSOut;
                ampStep = (double)leModel.publicPart.maximumSearchStepSize;
                if (!IsConnected(out string state))
                {
                    r = Reconnect();
                    if (!r.isOK)
                    {
                        return r;
                    }
                    if (ShouldSkipThisPos(false))
                        goto GetEisEnd;
                }

                MoveInSrch(0);
                double eisCInd = (double)leModel.publicPart.maximumBERRiskThreshold;
                while (true)
                {
                    dBER = ReadBLER(bpfMin);
                    while (dBER > punlineChls + 10 && connTries-- > 0)
                    {
                        dBER = ReadBLER(bpfMin);
                    }
                    if (dBER > eisCInd)
                    {
                        // Stepping back is skipped when it would go above ampInit, so the next
                        // stage never starts higher than the search start.
                        if (amp + ampStep > ampInit) break;
                        MoveInSrch(-ampStep);
                        break;
                    }
                    MoveInSrch(ampStep);
                }

                //==== middle step searching ====
                if (!IsConnected(out state))
                {
                    r = Reconnect();
                    if (!r.isOK)
                    {
                        return r;
                    }
                    if (ShouldSkipThisPos(false))
                        goto GetEisEnd;
                }

                MoveInSrch(0);
                ampStep = (double)leModel.publicPart.middleSearchStepSize;
                eisCInd = (double)leModel.publicPart.middleBERRiskThreshold;
                while (true)
                {
                    dBER = ReadBLER(bpfMid);
                    while (dBER > punlineChls + 10 && connTries-- > 0)
                    {
                        dBER = ReadBLER(bpfMin);
                    }
                    if (dBER >= eisCInd)
                    {
                        if (amp + ampStep > ampInit) break;
                        MoveInSrch(-ampStep);
                        break;
                    }
                    MoveInSrch(ampStep);
                }

                //==== almost step searching ====
                if (!IsConnected(out state))
                {
                    // Before the fine stage, a lost link is restored with ReconnectWithSweepMode,
                    // which cycles signalling and applies the connect and measurement levels
                    // again.
                    r = ReconnectWithSweepMode();
                    if (!r.isOK)
                    {
                        return r;
                    }
                    if (ShouldSkipThisPos(false))
                        goto GetEisEnd;
                }

                ampStep = (double)leModel.publicPart.minimumSearchPrecision;
                eisCInd = (double)leModel.publicPart.minimumBERRiskThreshold;
                MoveInSrch(0);
                while (true)
                {
                    dBER = ReadBLER(bpfMax);
                    while (dBER > punlineChls + 10 && connTries-- > 0)
                    {
                        dBER = ReadBLER(bpfMin);
                    }

                    if (dBER > eisCInd)
                    {
                        ampAccept = amp;
                        break;
                    }
                    eixMin = amp;
                    MoveInSrch(ampStep);
                }
                // Tail example: a last pass at -88.5 and a first fail at -89.0 give (-89.0 -
                // -88.5) / 2 = -0.25, so the result is -89.25 instead of -89.0.
                eisHTail15 = eisHasTail ? (ampAccept - eixMin) / 2 : 0;

                if (!isBypassEIS)
                {
                    sens = GetEisEdgePwr() + eisHTail15;
                }
                else
                {
                    sens = worstEis;
                }

                // Normal completion and skipped points both end here. The downlink goes back to
                // rpciTopPwr (or ampInit without useRPCI), and amp and the step are reset. A point
                // that ShouldSkipThisPos flags returns NeedFix; any other result is rounded to two
                // decimals, half away from zero.
                GetEisEnd:
                SetCTSTxPower(useRPCI ? rpciTopPwr : ampInit);
                amp = ampInit;
                ampStep = (double)leModel.publicPart.maximumSearchStepSize;
                sens = ShouldSkipThisPos(true) ? NeedFix : Math.Round(sens, 2, MidpointRounding.AwayFromZero);
                r.isOK = true;
            }
            catch (Exception ex)
            {
                r.isOK = false;
                r.message = ex.Message + ex.StackTrace;
            }
            return r;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private ReturnInfo FindSensBySrch(out double sens)
        {
            // Same three-stage search as FindSensBySrchLEDirect, but the steps, thresholds and
            // output attenuation come from the model of the current system, and very high readings
            // are not read again. Stage one uses bpfMin samples with a strict > test, stage two
            // bpfMid with >=, and stage three bpfMax with >.
            ReturnInfo r = new ReturnInfo(false);
            sens = NeedFix;
            try
            {
                bool b = !riskBack;
                bool bShutV = false;
                double ber = 0;
                double eixMin = NeedFix;
                double ampMightBFS = NeedFix;
                double eixHTail15 = 0.0;
                double worstEis = 0.0;

                double il = GetPathloss(downlinkFrequency, tMode);

                amp = ampInit;
                if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
                {
                    worstEis = rpciSkip + il - (double)leModel.publicPart.externalAttCTSOut;
                    ampStep = (double)leModel.publicPart.maximumSearchStepSize;
                }
                else
                {
                    worstEis = rpciSkip + il - (double)classicModel.publicPart.externalAttCTSOut;
                    ampStep = (double)classicModel.publicPart.maximumSearchStepSize;
                }
                if (!IsConnected(out string state))
                {
                    r = Reconnect();
                    if (!r.isOK)
                    {
                        return r;
                    }
                    if (ShouldSkipThisPos(false))
                        goto GetEisEnd;
                }

                MoveInSrch(0);
                double eisCInd;
                if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
                {
                    eisCInd = (double)leModel.publicPart.maximumBERRiskThreshold;
                }
                else
                {
                    eisCInd = (double)classicModel.publicPart.maximumBERRiskThreshold;
                }

                while (true)
                {
                    ber = ReadBLER(bpfMin);
                    if (ber > eisCInd)
                    {
                        if (amp + ampStep > ampInit) break;
                        MoveInSrch(-ampStep);
                        break;
                    }
                    // A passing reading lowers the level by ampStep and reads again; the stage
                    // ends only when a reading exceeds the threshold.
                    MoveInSrch(ampStep);
                }

                //==== middle step searching ====
                if (!IsConnected(out state))
                {
                    r = Reconnect();
                    if (!r.isOK)
                    {
                        return r;
                    }
                    if (ShouldSkipThisPos(false))
                        goto GetEisEnd;
                }

                MoveInSrch(0);
                if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
                {
                    ampStep = (double)leModel.publicPart.middleSearchStepSize;
                    eisCInd = (double)leModel.publicPart.middleBERRiskThreshold;
                }
                else
                {
                    ampStep = (double)classicModel.publicPart.middleSearchStepSize;
                    eisCInd = (double)classicModel.publicPart.middleBERRiskThreshold;
                }

                while (true)
                {
                    ber = ReadBLER(bpfMid);
                    if (ber >= eisCInd)
                    {
                        if (amp + ampStep > ampInit) break;
                        MoveInSrch(-ampStep);
                        break;
                    }
                    MoveInSrch(ampStep);
                }

                //==== almost step searching ====
                if (!IsConnected(out state))
                {
                    r = ReconnectWithSweepMode();
                    if (!r.isOK)
                    {
                        return r;
                    }
                    if (ShouldSkipThisPos(false))
                        goto GetEisEnd;
                }

                if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
                {
                    ampStep = (double)leModel.publicPart.minimumSearchPrecision;
                    eisCInd = (double)leModel.publicPart.minimumBERRiskThreshold;
                }
                else
                {
                    ampStep = (double)classicModel.publicPart.minimumSearchPrecision;
                    eisCInd = (double)classicModel.publicPart.minimumBERRiskThreshold;
                }

                MoveInSrch(0);
                while (true)
                {
                    ber = ReadBLER(bpfMax);
                    if (ber > eisCInd)
                    {
                        ampMightBFS = amp;
                        break;
                    }
                    eixMin = amp;
                    MoveInSrch(ampStep);
                }
                // Half the gap between the first failing level and the last passing level is added
                // when eisHasTail is set, as in the LE direct search.
                eixHTail15 = eisHasTail ? (ampMightBFS - eixMin) / 2 : 0;

                if (!bShutV)
                {
                    sens = GetEisEdgePwr() + eixHTail15;
                }
                else
                {
                    sens = worstEis;
                }

                GetEisEnd:
                SetCTSTxPower(useRPCI ? rpciTopPwr : ampInit);
                amp = ampInit;

                if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
                {
                    ampStep = (double)leModel.publicPart.maximumSearchStepSize;
                }
                else
                {
                    ampStep = (double)classicModel.publicPart.maximumSearchStepSize;
                }

                sens = ShouldSkipThisPos(true) ? NeedFix : Math.Round(sens, 2, MidpointRounding.AwayFromZero);
                r.isOK = true;
            }
            catch (Exception ex)
            {
                r.isOK = false;
                r.message = ex.Message + ex.StackTrace;
            }
            return r;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private ReturnInfo ReconnectWithSweepMode()
        {
            // Used before the fine stage of the searches. If the link is down it cycles
            // signalling, applies connect settings with OptimizePage, then polls every 2000 up to
            // 30 times and returns failure only when the 30th poll fails. On success, FinishPage
            // restores the measurement level and ENP, and the search re-sends its own level
            // through MoveInSrch(0).
            checkConn = true;
            if (IsConnected(out string state))
            {
                return new ReturnInfo(true);
            }

            TurnOffSignal(SignalOnOffTimeout);
            CommonFunction.DoBusyWait(1000);
            TurnOnSignal(SignalOnOffTimeout);
            OptimizePage();
            // waiting for connected
            int waitConn = 30;
            while (waitConn-- > 0)
            {
                CommonFunction.DoBusyWait(2000);
                if (IsConnected(out state))
                {
                    break;
                }
                if (waitConn == 0)
                {
                    return new ReturnInfo(false, 0, "Fail to reconnect DUT");
                }
            }
            FinishPage();

            return new ReturnInfo(true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private double FindSensBySrch()
        {
        // Parameterless search with a coarse, a minor and a precise stage, plus a retry label. It
        // steps down by ampStepInit until the error rate exceeds riskEdge, then by ampStepMinor
        // until it reaches eisEdge, then by precision around eisEdge, moving up again while no
        // passing level is known. The level never goes to or below eixMin, which starts at -160
        // and rises when a reading exceeds stopEdge.
        retryFindSensBySrch:
            bool b = !riskBack;
            bool restart = true;
            bool isBypassEIS = false;
            bool stopped = false;
            double ber = 0;
            double ampMayBf = NeedFix;
            double ampMightBFS = NeedFix;
            double eixMin = -160;
            double eixHTail15 = 0.0;
            double sens = 0.0;

            double il = GetPathloss(downlinkFrequency, tMode);
            // rpciPegLow is the worst-case level: rpciSkip plus the path loss, minus outExtAtt.
            // The upward search bypasses measurement once it reaches that level.
            double rpciPegLow = rpciSkip + il - outExtAtt;

            amp = ampInit;
            ampStep = ampStepInit;
            if (!IsConnected(out string state))
            {
                OnCallLost();
                if (ShouldSkipThisPos(false))
                {
                    goto GetEisEnd;
                }
            }
            while (true) // 1 step searching from top
            {
                MoveInSrch(ampStep);
                ber = ReadBLER(bpfMin);
                if (ShouldSkipThisPos(false)) goto GetEisEnd;
                // Early exits on the first non-zero reading. If the level is at least
                // eisWorst2Best above the best edge so far, the result is the current level; best
                // -95 and tolerance 30 stop at -65 or higher. If maxKnownDropRange is set and the
                // level minus that range is at or above rpciPegLow, the result is rpciPegLow;
                // GetFcpGTdlp adds 0.0 in both cases.
                if (ber > 0)
                {
                    ampAtNon0Ber = amp;

                    #region addition special item handle: max dynamic range not achievable => tolerated sensitivity
                    if (eisWorst2Best > 0 && Utils.GE(ampAtNon0Ber, ampAtSensBest + eisWorst2Best))
                    {
                        LogHelper.Test(LogLevel.Info, $"Non-zero:{ampAtNon0Ber}, best:{ampAtSensBest}, tolerate:{eisWorst2Best}.", LogDisplay.Form);
                        sens = amp + this.GetFcpGTdlp();
                        goto GetEisEnd;
                    }
                    if (maxKnownDropRange > 0 && Utils.GE(ampAtNon0Ber - maxKnownDropRange, rpciPegLow))
                    {
                        LogHelper.Test(LogLevel.Info, $"Non-zero:{ampAtNon0Ber}, D-range:{maxKnownDropRange}, worst:{rpciPegLow}.", LogDisplay.Form);
                        sens = rpciPegLow + this.GetFcpGTdlp();
                        goto GetEisEnd;
                    }
                    #endregion
                }

                // Crossing riskEdge ends the coarse stage. With riskBack set, the level always
                // goes back one step and b keeps its starting value. With riskBack clear, b
                // becomes true when the reading is below eisEdge, and the step back happens only
                // when it reached eisEdge. A reading above stopEdge sets eixMin to amp - ampStep
                // and waits waitConnRevive.
                if (ber > riskEdge)
                {
                    ampAtRE = amp + ampStep;
                    if (riskBack || !(b = !((ber - eisEdge) > -1e-12))) MoveInSrch(-ampStep);
                    if (ber > stopEdge)
                    {
                        eixMin = amp - ampStep;
                        CommonFunction.DoBusyWait(waitConnRevive);
                    }
                    break;
                }
            }

            if (!IsConnected(out state))
            {
                OnCallLost();
                if (ShouldSkipThisPos(false))
                {
                    goto GetEisEnd;
                }
                MoveInSrch(0);
            }
            // 2 step searching
            if (restart = ampStepMinor < ampStep)
            {
                // The minor stage runs only when ampStepMinor is smaller than the coarse step,
                // which restart records. When b is set, amp is first raised by one minor step in
                // the variable only, so the first MoveInSrch re-sends the current level.
                ampStep = ampStepMinor;
                if (b) amp += ampStep;
                while (true)
                {
                    // (amp - ampStep - eixMin) < 1e-12 means the next level would be at or below
                    // eixMin; amp -158.5 with step 1.5 and eixMin -160 stops here.
                    if ((amp - ampStep - eixMin) < 1e-12) break;
                    MoveInSrch(ampStep);
                    ber = ReadBLER(bpfMid);
                    if (ShouldSkipThisPos(false)) goto GetEisEnd;
                    if (ber >= eisEdge)
                    {
                        MoveInSrch(-ampStep);
                        break;
                    }
                }
            }
            ampStep = precision;
            if (restart && !IsConnected(out state))
            {
                OnCallLost();
                if (ShouldSkipThisPos(false))
                {
                    goto GetEisEnd;
                }
                MoveInSrch(0);
            }

            // Same one-step pre-raise for the precise stage when no minor stage ran.
            if (!restart & b) amp += ampStep;
            // precise searching
            while (true)
            {
                // The first time the floor is hit, stopped is set and ampMightBFS takes eixMin. If
                // no passing level exists yet, ampStep flips to -precision so the search climbs;
                // the amp -= ampStep before the flip makes the first upward MoveInSrch re-send the
                // current level. Hitting the floor a second time in the same pass restarts the
                // whole search from the retry label.
                if ((amp - ampStep - eixMin) < 1e-12)
                {
                    if (stopped)
                    {
                        stopped = false;
                        LogHelper.Test(LogLevel.Debug, "stopped twice, re-search.", LogDisplay.Form);
                        goto retryFindSensBySrch;
                    }
                    stopped = true;
                    LogHelper.Test(LogLevel.Debug, "STOP ahead, can't search more.", LogDisplay.Form);
                    ampMightBFS = eixMin;
                    if (Utils.SE(ampMayBf, NeedFix, 1e-6))
                    {
                        amp -= ampStep;
                        ampStep = -precision;
                        continue;
                    }
                    break;
                }
                MoveInSrch(ampStep);

                // Moving up to rpciPegLow or above: a lost link marks the point as bypassed. A
                // live link is bypassed at once with autoSkipWorstEis, and is otherwise rung off.
                // After OnCallLost, the point is bypassed when IsAutoAnswer is set or the link had
                // been lost; otherwise the level moves by -ampStep - precision and the search
                // turns downward again.
                if (ampStep < 0 && Utils.GE(amp, rpciPegLow))
                {
                    if (!(isBypassEIS = !IsConnected(out state)))
                    {
                        if (autoSkipWorstEis)
                        {
                            isBypassEIS = true;
                            break;
                        }
                        RingOff();
                    }

                    OnCallLost();
                    if (ShouldSkipThisPos(false))
                    {
                        goto GetEisEnd;
                    }
                    if (GetParaValueSafe<bool>("IsAutoAnswer", false) || isBypassEIS)
                    {
                        isBypassEIS = true;
                        break;
                    }

                    MoveInSrch(-ampStep - precision);
                    ampStep = precision;
                }

                ber = ReadBLER(bpfMax);
                if (ShouldSkipThisPos(false)) goto GetEisEnd;
                // IsBLERMeet is false unless eisEdgeRng is set. When it holds, the search ends
                // with both bracketing levels at 0, so the tail is 0.
                if (IsBLERMeet(ber))
                {
                    ampMayBf = ampMightBFS = 0;
                    break; // BLER meet critical value
                }
                else if (ber > eisEdge)
                {
                    // Failing reading. If a passing level is known, MoveInSrch(amp - ampMayBf)
                    // sets amp back to it and the search ends. If none is known and the link is
                    // lost above lostEdge, ampMayBf is set from the current level and the search
                    // ends. Otherwise the search turns upward: with isBERCurveSteep, by 1, 2 or 3
                    // precision steps for readings up to 35, up to 65 or above; without it, always
                    // by 3. Precision 0.5 and 50 give a rise of 1.0.
                    ampMightBFS = amp;
                    if (Utils.SE(ampMayBf, NeedFix, 1e-6))
                    {
                        if (ber > lostEdge && !IsConnected(out state))
                        {
                            if (ampStep > 0)
                            {
                                MoveInSrch(-ampStep);
                                ampMayBf = amp;
                            }
                            else
                                ampMayBf = ampMightBFS - precision;
                            break;
                        }
                        if (isBERCurveSteep)
                            ampStep = -(precision * (Utils.LE(ber, 35) ? 1 : (Utils.LE(ber, 65) ? 2 : 3)));
                        else
                            ampStep = -(precision * 3);
                        ampMightBFS = NeedFix;
                        continue;
                    }

                    MoveInSrch(amp - ampMayBf);
                    break;
                }
                // A passing reading becomes the best known level and the search steps down by
                // precision again. For example, a pass at -90.0 then a fail at -90.5 returns to
                // -90.0, and with eisHasTail the result is -90.25.
                ampMayBf = amp;
                ampStep = precision;
            }
            eixHTail15 = eisHasTail ? (ampMightBFS - ampMayBf) / 2 : 0;

            if (!isBypassEIS)
            {
                sens = GetEisEdgePwr() + eixHTail15;
                // Values learned across points: maxKnownDropRange can only grow, and only while
                // already positive; ampAtSensBest keeps the lowest edge while eisWorst2Best is
                // positive.
                if (maxKnownDropRange > 0) maxKnownDropRange = Math.Max(ampAtNon0Ber - amp, maxKnownDropRange);
                if (eisWorst2Best > 0) ampAtSensBest = Math.Min(amp, ampAtSensBest);
            }
            else
            {
                // A bypassed point reports rpciPegLow, since GetFcpGTdlp adds 0.0.
                sens = rpciPegLow + this.GetFcpGTdlp();
            }

            GetEisEnd:
            SetCTSTxPower(useRPCI ? rpciTopPwr : ampInit);
            amp = ampInit;
            ampStep = ampStepInit;
            return ShouldSkipThisPos(true) ? NeedFix : Math.Round(sens, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private double GetFcpGTdlp()
        {
            // Returns a constant 0.0, so adding it leaves a level unchanged.
            return 0.0;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected double GetEisEdgePwr()
        {
            // The edge is the level the search ended on, which is amp at that moment.
            return amp;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bler"></param>
        /// <returns></returns>
        private bool IsBLERMeet(double bler)
        {
            // Inclusive window of ±10 % around eisEdge: an eisEdge of 0.1 accepts readings from
            // about 0.09 to 0.11.
            if (!eisEdgeRng) return false;
            double rngP = 0.1;
            return ((1.0 - rngP) * eisEdge <= bler) && (bler <= (1.0 + rngP) * eisEdge);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="reliability"></param>
        /// <param name="power"></param>
        /// <returns></returns>
        private bool CorrectUplinkStatus(out int reliability, out double power)
        {
            // Waits eirpDelay, then measures uplink power and, in manual ENP mode, steps the ENP
            // until the reliability is OK. peanut starts at enpStpInit + 1 and is pre-decremented,
            // so enpStpInit 7 gives up to 7 reads with steps 7, 6, ..., 1. Each step is applied to
            // the member enp, which SetENP leaves unchanged: with enp 18, UD replies send 11, then
            // 12, then 13, and OD replies send 25, then 24. In auto mode a single read decides the
            // result.
            int peanut = enpStpInit + 1;
            CMW270Enum.Reliability resRlt = CMW270Enum.Reliability.OK;

            reliability = 0;
            power = NeedFix;
            CommonFunction.DoBusyWait(eirpDelay);

            while ((--peanut) > 0)
            {
                MeasUETxOnce(out power, out int plen, out reliability);
                resRlt = ParseReliability(reliability);
                if (enpMdMsr != "MAN")
                {
                    return resRlt == CMW270Enum.Reliability.OK;
                }
                switch (resRlt)
                {
                    case CMW270Enum.Reliability.OK:
                        // peanut is below enpStpInit only after at least one correction, so the
                        // message is logged only when a step was needed.
                        if (peanut < enpStpInit)
                        {
                            LogHelper.Test(LogLevel.Debug, "Uplink corrected.", LogDisplay.Form);
                        }
                        return true;
                    case CMW270Enum.Reliability.UD:
                        SetENP(enp - peanut);
                        break;
                    case CMW270Enum.Reliability.OD:
                        SetENP(enp + peanut);
                        break;
                    // MEASTMO accepts a reading that still produced a value; without one it lowers
                    // the ENP as for UD.
                    case CMW270Enum.Reliability.MEASTMO:
                        if (Utils.NE(power, NeedFix)) return true;
                        SetENP(enp - peanut);
                        break;
                    // Any other reliability drops the reading and sets peanut to 0, which ends the
                    // loop with false.
                    default:
                        power = NeedFix;
                        peanut = 0; // GE target value or other values, skip next step
                        break;
                }
            }
            LogHelper.Test(LogLevel.Debug, "Uplink correction failed.", LogDisplay.Form);
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnCallLost()
        {
            // Reconnects and ignores the result; callers check ShouldSkipThisPos afterwards.
            Reconnect();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="step"></param>
        private void MoveInSrch(double step)
        {
            // Subtracts the step from amp and sends the new level: amp -60 with step 2 goes to
            // -62, step -2 goes to -58, and step 0 re-sends -60. SetCTSTxPower checks what is sent
            // against the bounds, but amp keeps the unchecked value.
            amp -= step;
            SetCTSTxPower(amp);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bpfNum"></param>
        /// <returns></returns>
        private double ReadBLER(int bpfNum)
        {
            // Reads one BER or PER value at bpfNum samples with the commands of the current system
            // and mode, and returns it rounded to two decimals. Field 0 is the reliability and
            // field 1 the value. As in ReadSens, three good replies without a value throw. A bad
            // reliability gets one uplink correction on the first pass; after that a missing value
            // is reported as 100. LE modes other than connection, DTM and advertiser query nothing
            // and throw.
            bool bStatus = false;
            int i = 0, j = 0;
            double dtmpVal = 0.0;
            string rStr = string.Empty;
            string rStrInd = string.Empty;
            string[] ret = null;
            while (i++ >= 0)  // keep going
            {
                if (tSys == CMW270Enum.BT.TestSystem.BT_LE)
                {
                    if (opMode == CMW270Enum.BT.OPMode.ConnectionMode)
                    {
                        gpib.Control(GetCmd("CNDLMsrLESmpl"), lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRAN" : lePhy.ToString(), bpfNum);
                        CommonFunction.DoBusyWait(100);
                        bStatus = gpib.Collect<string>(GetCmd("CNMsrLEPER?"), out rStr, lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRAN" : lePhy.ToString());
                    }
                    else if (opMode == CMW270Enum.BT.OPMode.DirectTestMode)
                    {
                        gpib.Control("CONFigure:BLUetooth:SIGN:RXQuality:PACKets:LENergy:{0} {1}", lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRAN" : lePhy.ToString(), bpfNum);
                        CommonFunction.DoBusyWait(100);
                        bStatus = gpib.Collect<string>(GetCmd("DTMPER?"), out rStr, lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRAN" : lePhy.ToString());
                    }
                    else if (opMode == CMW270Enum.BT.OPMode.AdvertiserMode)
                    {
                        gpib.Control(GetCmd("LERxNum"), bpfNum);
                        gpib.Control(GetCmd("LEInit"));//to start Per measurement
                        gpib.Control(GetCmd("LEInit"));//double init avoid no data feedback

                        //wait until measurements end
                        do
                        {
                            CommonFunction.DoBusyWait(500);
                            bStatus = gpib.Collect<string>(GetCmd("LERXStatus?"), out rStr);
                        }
                        while (bStatus && rStr.Contains("RUN"));
                        bStatus = gpib.Collect<string>(GetCmd("LEPER?"), out rStr, lePhy == CMW270Enum.BT.LEPHY.LELR ? "LRAN" : lePhy.ToString());
                    }
                }
                else
                {
                    gpib.Control(GetCmd("DLMsrSmpl"), bpfNum);
                    CommonFunction.DoBusyWait(100);
                    bStatus = gpib.Collect<string>(GetCmd("MsrPER?"), out rStr);
                }
                if (!bStatus)
                {
                    throw new Exception("Failed to measure BER.");
                }

                LogHelper.Test(LogLevel.Debug, rStr, LogDisplay.Form);
                ret = rStr.Split(',');
                j = Utils.StrParseInt(ret[IdxReli], 102);
                dtmpVal = Utils.StrParseDouble(ret[IdxBER], NeedFix);
                LogHelper.Test(LogLevel.Debug, $"BLER = {dtmpVal}%",LogDisplay.Form);
                // Any valid reading other than 100 resets the direct-test-mode miss count; 100 or
                // no value increments it below.
                if (Utils.NE(dtmpVal, NeedFix)) { dtmpVal = Math.Round(dtmpVal, 2); if (Utils.NE(dtmpVal, 100.0)) dtmPerMeasTime = 0; }

                if (ParseReliability(j) == CMW270Enum.Reliability.OK)
                {
                    if (Utils.NE(dtmpVal, NeedFix)) { break; }
                    else if (i > 2)
                    {
                        throw new Exception("BER was NaN for 3 times.");
                    }
                }
                else
                {
                    if (!forceFineUplink && i <= 1 && CorrectUplink())
                        continue;
                    LogHelper.Test(LogLevel.Error, $"BT RSCMW500 ReadBLER() Failed with reliability {j}.", LogDisplay.Form);
                    if (Utils.SE(dtmpVal, NeedFix, 1e-6)) { dtmpVal = 100; }
                    rStrInd = $"({ResolveReliability(ParseReliability(j).ToString())})";
                    break;
                }
            }
            
            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                LogHelper.Test(LogLevel.Debug, $"bpfNum: {bpfNum}, ber: {dtmpVal}, err:{rStrInd}.", LogDisplay.Form);
            }
            else//Connected LE need to distinguish   CMW270.BT
            {
                LogHelper.Test(LogLevel.Debug, $"bpfNum: {bpfNum}, PER:{"PER"} ber: {dtmpVal}, err:{rStrInd}.", LogDisplay.Form);
            }

            if (Utils.SE(dtmpVal, 100.0, 1e-6) || Utils.SE(dtmpVal, NeedFix, 1e-6))
            {
                dtmPerMeasTime++;
            }

            // After two such misses in direct test mode, one uplink read checks that the device
            // still transmits, and a missing power triggers Reconnect.
            if (opMode == CMW270Enum.BT.OPMode.DirectTestMode && dtmPerMeasTime > 1)
            {
                double tt1;
                int peanut1;
                int rs1;
                MeasUETxOnce(out tt1, out peanut1, out rs1);// Maybe have start signal if PSent >= 1
                if (Utils.SE(tt1, NeedFix, 1e-6))
                {
                    Reconnect();
                    dtmPerMeasTime = 0;
                }
            }
            return dtmpVal;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tm"></param>
        /// <returns></returns>
        private bool IsUplinkPath(CMW270Enum.TestMode tm)
        {
            // These modes count as uplink; every other mode, including TIS, EIS and ICS, is
            // handled as downlink by SetChannel and the OPC message there.
            switch (tm)
            {
                case CMW270Enum.TestMode.TRP:
                case CMW270Enum.TestMode.Log:
                case CMW270Enum.TestMode.Phase:
                case CMW270Enum.TestMode.Log8Phase:
                case CMW270Enum.TestMode.EIRP:
                case CMW270Enum.TestMode.Real8Imag:
                case CMW270Enum.TestMode.Real:
                case CMW270Enum.TestMode.Imag:
                case CMW270Enum.TestMode.SWR:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void SetSignalPort8Path()
        {
            // Tries the four-argument routing up to four times: twice with the current ports, then
            // twice with RX2/TX2. Each attempt waits for OPC? to read 1 (up to five more polls,
            // 1000 apart), reads the routing back, and returns on an exact match of all four
            // fields. A mismatch turns signalling off before the next attempt. After four failures
            // it only logs a warning and leaves RX2/TX2 selected.
            string output = string.Empty;
            string[] outRlt = null;
            // ping-pong 8 path selection
            for(int i =0; i< 2; i++)
            { 
                for (int j = 0; j < 2; j++)
                {
                    gpib.Control(GetCmd("RFInOut"), rxConnector, rxPortRX, txConnector, txPortTX);
                    output = QueryDeviceData(string.Format("Failed to query signal port and path."), "OPC?");
                    #region OPC TEST
                    for (int t = 0; t < 5; t++)
                    {
                        if (output == "1")
                            break;
                        CommonFunction.DoBusyWait(1000);
                        output = QueryDeviceData(string.Format("Failed to query signal port and path."), "OPC?");
                    }
                    #endregion
                    output = QueryDeviceData(string.Format("Failed to query signal port and path."), "RFInOut?");
                    if (output != null)
                    {
                        outRlt = output.Split(',');
                        if (outRlt.Length >= 4 && rxConnector == outRlt[0] && rxPortRX.ToString() == outRlt[1] && txConnector == outRlt[2] &&
                            txPortTX.ToString() == outRlt[3])
                            return;
                    }
                    // turn off signaling & setting band again if not set port and path
                    TurnOffSignal(SignalOnOffTimeout);
                }
                rxPortRX = CMW270Enum.TXRXConverter.RX2;
                txPortTX = CMW270Enum.TXRXConverter.TX2;
            }
            LogHelper.Test(LogLevel.Warning, "Signal port and path setting maybe failed.", LogDisplay.Form);
        }

        /// <summary>
        /// 
        /// </summary>
        private void SetSignalPort8PathB37()
        {
            // Same four-attempt routing as SetSignalPort8Path, with the signalling unit pccSUX as
            // an extra first argument, so the read-back must match five fields. SetOffset calls
            // this variant.
            string output = string.Empty;
            string[] outRlt = null;
            // ping-pong 8 path selection
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    gpib.Control(GetCmd("FLEXRFInOut"), pccSUX, rxConnector, rxPortRX, txConnector, txPortTX);
                    output = QueryDeviceData(string.Format("Failed to query signal port and path."), "OPC?");
                    #region OPC TEST
                    for (int t = 0; t < 5; t++)
                    {
                        if (output == "1")
                            break;
                        CommonFunction.DoBusyWait(1000);
                        output = QueryDeviceData(string.Format("Failed to query signal port and path."), "OPC?");
                    }
                    #endregion
                    output = QueryDeviceData(string.Format("Failed to query signal port and path."), "FLEXRFInOut?");
                    if (output != null)
                    {
                        outRlt = output.Split(',');
                        if (outRlt.Length >= 5 && pccSUX.ToString() == outRlt[0] && rxConnector == outRlt[1] && rxPortRX.ToString() == outRlt[2] && txConnector == outRlt[3] &&
                            txPortTX.ToString() == outRlt[4])
                            return;
                    }
                    // turn off signaling & setting band again if not set port and path
                    TurnOffSignal(SignalOnOffTimeout);
                }
                rxPortRX = CMW270Enum.TXRXConverter.RX2;
                txPortTX = CMW270Enum.TXRXConverter.TX2;
            }
            LogHelper.Test(LogLevel.Warning, "Signal port and path setting maybe failed.", LogDisplay.Form);
        }

        /// <summary>
        /// If the instrument is not support current test standard, return error description
        /// </summary>
        /// <returns></returns>
        private ReturnInfo CheckIfSupportCurrentTest()
        {
            // TRP is accepted for both systems. Other Classic tests are refused for the
            // operating-mode text CONNECTION, and for TEST MODE when btestMode contains TXTEST;
            // other LE tests are refused only for CONNECTION. Matching is exact after
            // upper-casing, so "Connection" matches but "Connection Mode" does not.
            ReturnInfo ri = new ReturnInfo(true);

            if (tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                if (tMode == CMW270Enum.TestMode.TRP)
                {
                    return ri;
                }

                switch (classicModel.publicPart.operatingMode.ToUpper())
                {
                    case "CONNECTION":
                        ri.isOK = false;
                        ri.message = "CMW270 don't support the TIS test with Standard = Classic，Operating mode = Connection mode.";
                        break;

                    case "TEST MODE":
                        if (classicModel.publicPart.btestMode.ToUpper().Contains("TXTEST"))
                        {
                            ri.isOK = false;
                            ri.message = "CMW270 don't support the TIS test with Standard = Classic, Operating mode = Test Mode, Test mode = Tx test.";
                        }
                        break;
                }
            }
            else
            {
                if (tMode == CMW270Enum.TestMode.TRP)
                {
                    return ri;
                }

                switch (leModel.publicPart.operatingMode.ToUpper())
                {
                    case "CONNECTION":
                        ri.isOK = false;
                        ri.message = "Don't support the TIS test with Standard = LE，Operating mode = Connection mode.";
                        break;
                }
            }

            return ri;
        }

        
        #endregion
    }
}
