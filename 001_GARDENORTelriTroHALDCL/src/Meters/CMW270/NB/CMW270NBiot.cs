/*
 * Drives a CMW270 tester to run NB-IoT signalling tests on a device under test (DUT): it
 * configures a cell, brings the DUT into a connected state, then measures either its uplink EIRP
 * or its downlink sensitivity (EIS) by stepping the cell's NRS EPRE level. InitTemplate must run
 * first. It stores the parameter model, reads configuration values, clamps the power ranges and
 * registers the command templates. It then runs band, channel, routing and attenuation, common
 * parameters, paging, connection and measurement setup in that order, stopping at the first
 * failure. After that, DataCapture serves each measurement: it reconnects if the link dropped and
 * dispatches to GetEirp or GetEis. Fields such as dlMin/dlMax, enpMin/enpMax, defaultEnp,
 * searchLevel and currentChannel carry state between these calls, so most methods depend on values
 * that InitTemplate set earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.CMW270Enum;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model; //for EnumModeType

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.NB
{
    public class CMW270NBiot : CMW270Base, IMeterCMW270NB
    {
        /// <summary>
        /// Positions of fields in the comma-separated replies: MeasUETxOnce reads the power at
        /// IdxEIRP, and ReadBLER reads IdxBLER or IdxTPut depending on isBLER. Both read the
        /// reliability indicator from the first field directly.
        /// </summary>
        private const int IdxReli = 0;
        private const int IdxEIRP = 11;
        private const int IdxBLER = 3;
        private const int IdxTPut = 4;

        /// <summary>
        /// Callback that ToConnectDUT calls with a prompt each time it finds the DUT unconnected;
        /// returning false cancels the connection attempt. When it is null, ToConnectDUT fails at
        /// the first unconnected check instead of waiting.
        /// </summary>
        private Func<String, bool> ConfirmFunction { get; set; }

        /// <summary>
        /// Only stores the callback and reports success. If nothing is assigned before InitTemplate
        /// reaches ToConnectDUT, an unconnected DUT ends initialization with a "Cancel" result.
        /// </summary>
        public ReturnInfo AssignConfirmFunction(Func<String, bool> confirmFunction)
        {
            this.ConfirmFunction = confirmFunction;
            return new ReturnInfo(true);
        }//end AssignConfirmFunction

        /// <summary>
        /// Expected-nominal-power mode used while measuring (applied by FinishPage). enpMdCon below
        /// is the mode used while connecting (applied by OptimizePage). GetPara normalizes both
        /// through DecideENPMode, and SetENPMode turns anything other than ULPC into MAN.
        /// </summary>
        private string enpMdMsr = "MAN";
        /// <summary>
        /// When true, Reconnect only waits for the link to return and reports failure, instead of
        /// re-running paging and DUT connection.
        /// </summary>
        private bool isSweepMode = true;
        /// <summary>
        /// Expected nominal power applied in MAN mode while connecting. It is read from "EPCon",
        /// clamped in InitTemplate, and lowered by SetMeasPara to the instrument's reported ENP
        /// when that value is smaller.
        /// </summary>
        private double enpCon = 10.0;
        private string enpMdCon = "ULPC";
        /// <summary>
        /// When true, GetEis keeps calling CorrectUplink until it settles (up to six passes), and
        /// ReadBLER gives up on the first bad reliability instead of retrying.
        /// </summary>
        private bool forceFineUplink = false;
        /// <summary>
        /// Channel and frequency last taken from an NBChannelInfo by SetChannel. TRP fills the
        /// uplink pair, every other test mode fills the downlink pair, and downlinkFrequency is
        /// what FindSensBySrch passes to GetPathloss.
        /// </summary>
        private int uplinkChannel = 0;
        private double uplinkFrequency = 0.0;
        private int downlinkChannel = 0;
        private double downlinkFrequency = 0.0;
        /// <summary>
        /// BLER measurement timeout in milliseconds; SetMeasPara sends it in seconds, so 30000
        /// becomes 30.
        /// </summary>
        private int dlMsTmt = 30000;
        /// <summary>
        /// Channel that SetChannel last applied. InitTemplate resets it to 0, so a requested
        /// channel 0 is treated as already set and no instrument query is made.
        /// </summary>
        private int currentChannel = 0;
        /// <summary>
        /// Open-loop and closed-loop values read in GetPara and kept within -50 to 23, falling back
        /// to 20 and 23 respectively.
        /// </summary>
        private double olnp = -20.0;
        private double cltp = 23.0;
        private string bandwidth = "";
        /// <summary>
        /// Short instrument codes produced by DecideULMode: ulMode from "CLPCULMode" and ulModeMeas
        /// from "CLPCULModeMeas". ulModeNow starts equal to ulModeMeas.
        /// </summary>
        private string ulMode = "MAXP";
        private string ulModeMeas = "MAXP";
        /// <summary>
        /// Security switches read in GetPara from the "Authentication", "NASSecurity", "ASSecurity"
        /// and "Milenage" keys.
        /// </summary>
        private bool authenticate = true;
        private bool nasSecu = true;
        private bool asSecu = true;
        private bool milenage = false;
        /// <summary>
        /// Operator code text. GetPara empties it unless exactly 32 characters remain after
        /// stripping leading '#', 'H' and 'h'.
        /// </summary>
        private string opc = "00000000000000000000000000000000";
        private string randValue = "EVEN";
        /// <summary>
        /// Subscriber identity. GetPara removes surrounding quote characters and empties it unless
        /// exactly 15 characters remain.
        /// </summary>
        private string imsi = "001010123456063";
        /// <summary>
        /// Out-of-sync timer value, kept within 1 to 50 with a fallback of 5.
        /// </summary>
        private int osync = 5;
        private int subframe = 2;

        /// <summary>
        /// Search-method code from DecideFindingSensWay: 2 for half-interval search, otherwise 0 or
        /// 1 depending on useRpciSpeedUp.
        /// </summary>
        private int wayOfSensFinding = 0;
        /// <summary>
        /// Chooses what ReadBLER reads. When true it reads the BLER column directly; when false it
        /// reads throughput and reports 100 minus it, so callers always compare an error
        /// percentage.
        /// </summary>
        private bool isBLER = false;
        private bool earlyDecide = false;
        /// <summary>
        /// When true, FinishPage switches the instrument display off for measuring and OptimizePage
        /// switches it back on after setting the connection power.
        /// </summary>
        private bool lockDsplyOnPg = false;

        /// <summary>
        /// Modulation codes come from DecideModulation, and every TBS value is forced into the
        /// range that FitTBS allows for that modulation and direction.
        /// </summary>
        private string ulModulation = "QPSK";
        private int ulTBS = 6;
        private int ulTBSSF0 = 6;
        private int ulTBSSF5 = 6;
        private string dlModulation = "QPSK";
        private int dlTBS49 = 5;
        private int dlTBS16 = 5;
        private int dlTBSSF0 = 5;
        private int dlTBSSF5 = 5;

        /// <summary>
        /// TDD uplink/downlink configuration, kept within 0 to 6; it selects the subframe lists
        /// built by DecideULSubframes and DecideDLSubframes.
        /// </summary>
        private int tddUlDlCfg = 1;
        private bool sf5Disabled = true;
        private bool sf0Disabled = false;
        private bool sf1Disabled = false;
        private bool sf6Disabled = false;

        private bool dlMacPad = true;
        private bool kpRRCCon = true;
        private string ase = "NS01";

        /// <summary>
        /// RSRP report interval, which must be one of the listed values (otherwise 240). It is
        /// followed by the report delay, kept below the interval, and the report timeout, stored in
        /// milliseconds.
        /// </summary>
        private int rsrpIntv = 120;
        private int rsrpDelay = 50;
        private int rsrpWait = 3;

        /// <summary>
        /// Band-change and channel-change modes. GetPara keeps only "RED" or "BHAN", choosing by a
        /// case-insensitive substring test.
        /// </summary>
        private string obch = "RED";
        private string fch = "BHAN";
        private int rbSetDelay = 50;
        private int minTest = 0;

        /// <summary>
        /// Connection type and test-mode switch, followed by MNC digit count and special-subframe
        /// configuration, all read in GetPara. omitOoS lets CorrectUplinkStatus return an averaged
        /// power after repeated out-of-sync replies.
        /// </summary>
        private CMW270Enum.ConnectionType ct = ConnectionType.TEST;
        private string tm = "ON";
        private string mncDgt = "TWO";
        private int ssf = 6;
        private bool omitOoS = true;
        /// <summary>
        /// Parameter model stored by InitTemplate. Nearly every method dereferences it, so they can
        /// only run after InitTemplate.
        /// </summary>
        private GARDENOR.TelriTro.HAL.Interface.DCL.Model.MeterParameterNB nbiotModel;
        /// <summary>
        /// Downlink NRS EPRE limits computed in InitTemplate. SetCTSTxPower and InitTISAmplitude
        /// clamp against them, so they must be set before any level is sent.
        /// </summary>
        private double dlMin = 0.0;
        private double dlMax = 0.0;
        /// <summary>
        /// Offset set to 10.79 in GetPara. It is subtracted from both downlink limits in
        /// InitTemplate and from rpciSkipLevel in GetPara.
        /// </summary>
        private double fcpGTdlp = 0.0;
        private string ulModeNow = "MAXP";
        /// <summary>
        /// Uplink subframes and special-subframe downlink subframes chosen in GetPara from
        /// tddUlDlCfg and isFDD.
        /// </summary>
        private List<int> ulSf = null;
        private List<int> dlSf16 = null;
        private long allocTimes = 0;
        /// <summary>
        /// Duplex mode derived from the band in InitTemplate. isFDD follows it, except that a UDEF
        /// band takes its duplex from dplxUDEF.
        /// </summary>
        private LTE.Mode duplex = LTE.Mode.FDD;
        private bool isFDD = true;
        /// <summary>
        /// Repetition codes appended as the last element of the RMC uplink and downlink strings in
        /// SetCommPara. dlRepetitions comes from "DL_Repetitions".
        /// </summary>
        private string ulRepetitions = "NR1";
        private string dlRepetitions = "NR1";
        /// <summary>
        /// Duplex mode assumed when LTE.GetMode reports UDEF for the configured band.
        /// </summary>
        private LTE.Mode dplxUDEF = LTE.Mode.TDD;
        /// <summary>
        /// Values for the user-defined band settings whose command templates InitGPIBCmdSet
        /// registers under BandIndicator, UDSeparation, DLChMin, DLChMax, DLFreqMin and ULChMin.
        /// </summary>
        private int bandIndicator = 61;
        private double udSeparation = 0.0;
        private int dlChMin = 0;
        private int dlChMax = 600;
        private double dlFreqMin = 2110;
        private int ulChMin = 0;

        /// <param name="nbModel"></param>
        /// <param name="ulInsPort"></param>
        /// <param name="dlInsPort"></param>
        public ReturnInfo InitTemplate(MeterParameterNB nbModel, string ulInsPort, string dlInsPort)
        {
            // rst starts as success. Each setup step below replaces it, and the method returns the
            // first failing result, so the later steps only run on an instrument prepared by the
            // earlier ones.
            ReturnInfo rst = new ReturnInfo(true);

            // Passing initial data.
            nbiotModel = nbModel;

            // Setup instrument address
            SetPort(ulInsPort, dlInsPort);

            // Get values of parameters defined in configuration file.
            currentTestMode = (CMW270Enum.TestMode)Enum.Parse(typeof(TestMode), this.nbiotModel.publicPart.testType);
            // The test mode is parsed first because SetChannel and SetMeasPara branch on it, and
            // GetPara must run before the range calculations because it supplies enpMrgn and
            // fcpGTdlp. Enum.Parse throws on an unknown test type name, and nothing in this method
            // catches it.
            GetPara();

            // Forces the next SetChannel to compare against 0, so a fresh initialization does not
            // trust a channel applied by an earlier run.
            this.currentChannel = 0;

            // Range of ExpectedNominalPower
            this.enpMin = -55.0 + nbiotModel.publicPart.externalAttCTSIn.Value - this.enpMrgn;
            // The ENP window is ±55 around the input attenuation, shifted down by the margin. For
            // example, with externalAttCTSIn 10 and enpMrgn 12, enpMin is -55+10-12 = -57 and
            // enpMax is 55+10-12 = 53.
            this.enpMax = 55.0 + nbiotModel.publicPart.externalAttCTSIn.Value - this.enpMrgn;
            // A connection ENP outside the window is replaced by 15, or by enpMin when enpMin is
            // already 15 or higher. With the window above, an EPCon of 60 becomes 15.
            this.enpCon = Utils.CheckRange<double>(this.enpCon, this.enpMin, this.enpMax, this.enpMin < 15.0 ? 15.0 : this.enpMin);

            // Get 3-digits MNC or not
            this.mncDgt = (Convert.ToInt32(nbiotModel.publicPart.mnc) > 99) ? "THR" : "TWO";

            // Range of RSRP
            this.dlMin = ((this.txConnector.Last() == 'C') ? -130 : -120) - this.fcpGTdlp - nbiotModel.publicPart.externalAttCTSOut.Value;
            // Downlink limits depend on whether the TX connector name ends in 'C' (-130/-15) or
            // not (-120/-5), less fcpGTdlp, the output attenuation and, for the top, a further
            // 0.2. For example, with a 'C' connector and externalAttCTSOut 5, dlMin is
            // -130-10.79-5 = -145.79 and dlMax is -15-10.79-5-0.2 = -30.99.
            this.dlMax = ((this.txConnector.Last() == 'C') ? -15 : -5) - this.fcpGTdlp - nbiotModel.publicPart.externalAttCTSOut.Value - 0.2;
            // The connecting level is written back into the model already clamped. An out-of-range
            // value becomes dlMax, so paging starts at the strongest allowed level rather than the
            // weakest.
            nbiotModel.publicPart.nrsEPREforConnecting = Utils.CheckRange<double>(nbiotModel.publicPart.nrsEPREforConnecting.Value, this.dlMin, this.dlMax, this.dlMax);

            // Get valid key string.
            nbiotModel.publicPart.securityKey = nbiotModel.publicPart.securityKey.TrimStart('#', 'H', 'h');
            // The key is kept only when exactly 32 characters remain after stripping leading '#',
            // 'H' and 'h'. Otherwise it is emptied, and SetCommPara then sends no key at all; the
            // "Skey" template adds the #H prefix back when it does send one.
            if (nbiotModel.publicPart.securityKey.Length != 32) { nbiotModel.publicPart.securityKey = String.Empty; }

            // Normalize schedule type.
            nbiotModel.publicPart.scheduleType = DecideScheduleType(nbiotModel.publicPart.scheduleType);

             // Judge duplex type by combination of module and band.
            LTE.Band band = LTE.Band.Band0;
            // Band names are matched case-insensitively against LTE.Band. An unknown name stops
            // initialization before the instrument is reset or any setup command is sent.
            if (!Enum.TryParse(nbiotModel.publicPart.band.bandNum, true, out band))
            {
                rst.isOK = false;
                rst.message = "Unknown NB-iot:" + nbiotModel.publicPart.band.bandNum;
                return rst;
            }
            this.duplex = LTE.GetMode(band);
            // For a band whose mode is UDEF, isFDD follows dplxUDEF instead, which is TDD unless
            // changed.
            this.isFDD = duplex != LTE.Mode.UDEF ? ((duplex == LTE.Mode.FDD) ? true : false) : ((this.dplxUDEF == LTE.Mode.FDD) ? true : false);

            // Transform RSRP to P0_NUM for TPC, ENP means EIRP here
            nbiotModel.publicPart.nrsEPRE = Utils.CheckRange(nbiotModel.publicPart.nrsEPRE.Value, dlMin, dlMax, dlMax);
            // enp and defaultEnp start from the same clamped value. defaultEnp is what GetEis,
            // GetEirp and CorrectUplink restore after each measurement, while enp is later
            // refreshed from the instrument by SetMeasPara.
            this.enp = this.defaultEnp = Utils.CheckRange(nbiotModel.publicPart.defaultExpectedPower.Value, this.enpMin, this.enpMax, this.enpMin < 15 ? 15 : this.enpMin);
            this.signalingUnit = Utils.CastEnumStr<CMW270Enum.SU>(nbiotModel.publicPart.signalingUnit);
            this.speedUpStrategy = nbiotModel.publicPart.accelerateSearchStrategy;
            // With useRpciSpeedUp false, FindSensBySrch returns to searchStartLevel rather than
            // rpciTopLevel after each search.
            this.useRpciSpeedUp = false;
            this.ak = false;
            // InitTISAmplitude needs dlMin and the already-clamped nrsEPRE above, which is why
            // this line comes after both.
            this.searchStartLevel = InitTISAmplitude(nbiotModel.publicPart.initialSearchNRSEPRE.Value);

            // load GPIB commands.
            InitGPIBCmdSet();

            // Reset equipment.
            rst = this.Restart();
            // The command table loaded above must exist before Restart and the following steps,
            // because they look commands up by name.
            if (!rst.isOK) { return rst; }//end if

            // Set Band
            rst = this.SetBand();
            if (!rst.isOK) { return rst; }//end if

            // TRP takes the first transmit entry and other modes the first receive entry. An empty
            // list gives null, which makes SetChannel throw inside its try block and return a
            // failure.
            NBChannelInfo nbChannelInfo = (this.currentTestMode == TestMode.TRP) ? nbiotModel.publicPart.band.txValue.FirstOrDefault() : nbiotModel.publicPart.band.rxValue.FirstOrDefault();

            // Set channel
            rst = this.SetChannel(nbChannelInfo);
            if (!rst.isOK) { return rst; }

            // Set SHO: parameters, instruments connecting and DUT.
            rst = this.SetOffset();
            if (!rst.isOK) { return rst; }

            // Set Parameter
            rst = this.SetCommPara();
            if (!rst.isOK) { return rst; }

            // Cell connecting
            rst = this.OptimizePage();
            if (!rst.isOK) { return rst; }

            // DUT connecting.
            rst = this.ToConnectDUT(out string dutState);
            // ToConnectDUT blocks until the DUT is connected or the confirm callback cancels;
            // dutState is not used afterwards.
            if (!rst.isOK) { return rst; }

            // Power manage
            rst = this.FinishPage();
            if (!rst.isOK) { return rst; }

            // Set measure parameter
            rst = SetMeasPara();
            if (!rst.isOK) { return rst; }
            return rst;
        }//end InitTemplate

        /// <param name="testType"></param>
        /// <param name="t"></param>
        /// <param name="para"></param>
        public ReturnInfo DataCapture<T>(GARDENOR.TelriTro.HAL.Interface.Common.Model.EnumModeType testType, out T t, params object[] para)
        {
            // Only double results are supported; any other T returns failure with t left at its
            // default.
            t = default(T);
            if (!typeof(T).Equals(typeof(double)))
            {
                t = default(T);
                return new ReturnInfo(false) { message = "T is not double" };
            }

            ReturnInfo rsp = null;
            double value = double.NaN;
            switch (testType)
            {
                case EnumModeType.GET_EIRP:
                    // One Reconnect attempt is made, then the connection is checked again.
                    // Reconnect's own result is only kept as rsp when the link is back.
                    if (!this.IsConnected().isOK)
                    {
                        rsp = this.Reconnect();
                    }
                    if (this.IsConnected().isOK)
                    {
                        rsp = GetEirp(out value);
                        t = (T)Convert.ChangeType(value, typeof(T));
                        LogHelper.Test(LogLevel.Info, String.Format("****** Eirp = {0}", value), LogDisplay.Log);//display
                        // A NaN value turns the result into a plain failure without a message,
                        // even if GetEirp itself succeeded.
                        return (double.IsNaN(value) ? new ReturnInfo(false) : rsp);
                    }
                    t = default(T);
                    return new ReturnInfo(false) { message = "The connection between CMW270 and DUT has been disconnected." };

                case EnumModeType.GET_EIS:
                    // Same reconnect-then-recheck pattern as the EIRP case, but the result comes
                    // from the sensitivity search in GetEis.
                    if (!this.IsConnected().isOK)
                    {
                        rsp = this.Reconnect();
                    }
                    if (this.IsConnected().isOK)
                    {
                        rsp = GetEis(out value);
                        t = (T)Convert.ChangeType(value, typeof(T));
                        LogHelper.Test(LogLevel.Info, String.Format("****** Eis = {0}", value), LogDisplay.Log);//display
                        return (double.IsNaN(value) ? new ReturnInfo(false) : rsp);
                    }
                    t = default(T);
                    return new ReturnInfo(false) { message = "The connection between CMW270 and DUT has been disconnected." };
            }//end switch
             
            // Any test type other than GET_EIRP and GET_EIS is reported as failure with no
            // message.
            t = default(T);
            return new ReturnInfo(false);
        }//end DataCapture

        /// <summary>
        /// Switches from connecting settings to measuring settings: the NRS EPRE goes to the
        /// measurement level nrsEPRE, the ENP mode goes to enpMdMsr, and in MAN mode the default
        /// ENP is applied. It runs after ToConnectDUT in InitTemplate and again at the end of
        /// Reconnect.
        /// </summary>
        public ReturnInfo FinishPage()
        {
            ReturnInfo rst = new ReturnInfo(false);
            try
            {
                if (this.lockDsplyOnPg)
                {
                    this.gpib.Control(this.GetCmd("Display"), new object[]{ "OFF" });
                    // Short pause so the display change completes before the power commands that
                    // follow.
                    CommonFunction.DoBusyWait(200);
                }

                // Set CTS output RSRP power for connection.
                rst = this.SetCTSTxPower(nbiotModel.publicPart.nrsEPRE.Value);
                if (!rst.isOK) { return rst; }

                // Set Expected nominal power mode and range margin.
                rst = this.SetENPMode(this.enpMdMsr);
                if (!rst.isOK) { return rst; }
                if (enpMdMsr == "MAN")
                    this.SetENP(this.defaultEnp);
                rst.isOK = true;
            }
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }

            return rst;
        }//end FinishPage

        /// <param name="enp"></param>
        public ReturnInfo GetENP(out double enp)
        {
            // Reads the instrument's expected nominal power through the "ENP?" template; on a
            // failed query enp holds whatever Collect returned.
            ReturnInfo rst = new ReturnInfo(false);
            string err = string.Empty;
            rst.isOK = this.gpib.Collect<double>(this.GetCmd("ENP?"), out enp, out err);
            if (!rst.isOK)
            {
                rst.message = "Failed to query Exp. Norminal Power.";
            }//end if
            return rst;
        }//end GetENP

        /// <param name="power"></param>
        /// <param name="reliability"></param>
        public ReturnInfo MeasUETxOnce(out double power, out int reliability)
        {
            // power starts as the NeedFix marker and reliability as 0, so an early return leaves
            // those values.
            ReturnInfo rst = new ReturnInfo(true);
            power = NeedFix;
            reliability = 0;
            try
            {
                // Send the measuring command and to get ue power.
                string rcvdInfo, err;
                bool isOk = this.gpib.Collect<string>(this.GetCmd("MsrPwr?"), out rcvdInfo, out err);
                if (!isOk)
                {
                    rst.isOK = false;
                    rst.message = "Failed to measure UE Tx:" + err;
                    return rst;
                }//end if

                // The reply is one comma-separated line. A reply with fewer than twelve fields
                // makes the indexing throw, which the catch reports with error code 100001.
                string[] rcvdItems = rcvdInfo.Split(',');
                power = Utils.StrParseDouble(rcvdItems[CMW270NBiot.IdxEIRP], NeedFix);
                // An unparsable reliability field becomes 102.
                reliability = Utils.StrParseInt(rcvdItems[0], 102);
                // A missing power paired with reliability 0 is turned into 102, so callers never
                // see a NeedFix power together with reliability 0.
                if (Utils.SE(power, NeedFix, 1e-6) && reliability == 0)
                {
                    reliability = 102;
                }//end if
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.errorCode = 100001;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end MeasUETxOnce

        /// <summary>
        /// Prepare cell power and expected nominal power mode for paging.
        /// </summary>
        /// <returns>return information to caller</returns>
        public ReturnInfo OptimizePage()
        {
            // Runs before the DUT is connected. It waits for the cell state to leave transient
            // states, aborts any running uplink and downlink measurements, and then drives the NRS
            // EPRE to the connecting level before choosing the connection ENP mode.
            ReturnInfo rst = new ReturnInfo(true);
            try
            {
                // Retry budget for setting the connecting level: the loop fails once n drops below
                // zero, which happens on the eleventh set-and-check pass, after about 5.5 s of 500
                // ms waits.
                int n = 10;
                rst = Wait4Signaling();
                if (!rst.isOK) { return rst; }
                this.gpib.Control(this.GetCmd("StopULMsr"));
                this.gpib.Control(this.GetCmd("StopDLMsr"));

                bool isOk;
                double curVal;
                isOk = this.gpib.Collect<double>("CONFigure:NIOT:SIGN:DL:NRSepre:LEVel?", out curVal);
                if (!isOk)
                {
                    rst.isOK = false;
                    rst.message = "Failed to query nrsEPRE for Connecting";
                    return rst;
                }
                // Sets, waits and re-reads until the queried level no longer differs from the
                // target according to Utils.NE. SetCTSTxPower's own result is not used; only the
                // re-read decides.
                while (Utils.NE(curVal, nbiotModel.publicPart.nrsEPREforConnecting.Value))
                {
                    n--;
                    this.SetCTSTxPower(nbiotModel.publicPart.nrsEPREforConnecting.Value);
                    CommonFunction.DoBusyWait(500);
                    isOk = this.gpib.Collect<double>("CONFigure:NIOT:SIGN:DL:NRSepre:LEVel?", out curVal);
                    if (!isOk)
                    {
                        rst.isOK = false;
                        rst.message = "Failed to query nrsEPRE for Connecting";
                        return rst;
                    }
                    if (n < 0)
                    {
                        rst.isOK = false;
                        rst.message = String.Format("Failed to set nrsEPRE for Connecting = {0}", nbiotModel.publicPart.nrsEPREforConnecting);
                        return rst;
                    }
                }

                // After the level is in place, the ENP mode for connecting is applied, and in MAN
                // mode the connection ENP enpCon with it.
                rst = this.SetENPMode(this.enpMdCon);
                if (!rst.isOK) { return rst; }

                if (enpMdCon == "MAN")
                    this.SetENP(this.enpCon);

                if (this.lockDsplyOnPg)
                {
                    // Re-enables the display turned off by FinishPage and gives it a second to
                    // settle.
                    this.gpib.Control(this.GetCmd("Display"), new object[] { "ON" });
                    CommonFunction.DoBusyWait(1000);
                }

            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.errorCode = 100001;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end OptimizePage

        /// <summary>
        /// Make sure DUT is connected to base station.
        /// </summary>
        /// <returns>return information to caller</returns>
        public ReturnInfo Reconnect()
        {
            // Polls IsConnected once a second for up to 20 s. If the link does not return, sweep
            // mode fails; otherwise the full page, connect and finish sequence is re-run.
            ReturnInfo rst = new ReturnInfo(false);
            try
            {
                LogHelper.Test(LogLevel.Info, "Reconnect DUT.", LogDisplay.Log);//display
                int n = 20;
                while (n-- > 0)
                {
                    CommonFunction.DoBusyWait(1000);
                    if (this.IsConnected().isOK)
                    {
                        return new ReturnInfo(true);
                    }//end if
                }//end while

                if (this.isSweepMode)
                {
                    rst.isOK = false;
                    rst.message = "Fail to reconnect DUT.";
                    return rst;
                }
                // Only ToConnectDUT's result is returned; failures from OptimizePage and
                // FinishPage here do not change it.
                this.OptimizePage();
                rst = this.ToConnectDUT(out string dutState);
                this.FinishPage();
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.errorCode = 100001;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end Reconnect

        /// <returns>return information to caller</returns>
        public ReturnInfo RingOff()
        {
            // Sends "DISC" through the ORIGINATE template to release the packet-switched
            // connection.
            ReturnInfo rst = new ReturnInfo(true);
            try
            {
                this.gpib.Control(this.GetCmd(CMW270Enum.FunctionCMD.ORIGINATE.ToString()), new object[] { "DISC" });
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.errorCode = 100001;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end RingOff

        public ReturnInfo SetBand()
        {
            // Compares the band on the instrument with the configured one and only changes it when
            // they differ, because a change requires signalling to be switched off first.
            ReturnInfo rst = new ReturnInfo(false);
            try
            {
                string curbdat;

                rst.isOK = this.gpib.Collect<string>("CONFigure:NIOT:SIGN:BAND?", out curbdat);
                if (!rst.isOK)
                {
                    rst.isOK = false;
                    rst.errorCode = 100001;
                    rst.message = "Fail to query NB-iot band";
                    return rst;
                }//end if

                // The configured name loses its "Band" text and the instrument reply carries an
                // "OB" prefix, so "Band8" is expected back as "OB8".
                string expb = nbiotModel.publicPart.band.bandNum.Replace("Band", "");
                if (!curbdat.Equals("OB" + expb))
                {
                    // TurnOffSignal can wait up to about two minutes; its result is not checked
                    // before the band is written.
                    this.TurnOffSignal();
                    this.gpib.Control("CONFigure:NIOT:SIGN:BAND OB" + expb);
                }//end if

            }// end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.errorCode = 100001;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;

        }// end SetBand

        /// <param name="channelInfo"></param>
        public ReturnInfo SetChannel(NBChannelInfo channelInfo)
        {
            // TRP uses the uplink channel and every other test mode the downlink channel. A
            // channel equal to currentChannel returns at once without touching the instrument or
            // waiting.
            ReturnInfo rst = new ReturnInfo(true);
            try
            {
                if (this.currentTestMode == TestMode.TRP)
                {
                    this.uplinkFrequency = Convert.ToDouble(channelInfo.freq);
                    this.uplinkChannel = Convert.ToInt32(channelInfo.chan);
                    if (this.currentChannel == this.uplinkChannel)
                    {
                        return rst;
                    }//end if

                    rst.isOK = this.gpib.Collect<String>("CONFigure:NIOT:SIGN:RFSettings:CHANnel:UL?", out string curCh);
                    if (!curCh.Equals(this.uplinkChannel))
                    {
                        this.gpib.Control(String.Format("CONFigure:NIOT:SIGN:RFSettings:CHANnel:UL {0}", uplinkChannel));
                    }//end if

                    // Recorded so the next call with the same channel is skipped.
                    this.currentChannel = this.uplinkChannel;
                }
                else
                {
                    this.downlinkFrequency = Convert.ToDouble(channelInfo.freq);
                    this.downlinkChannel = Convert.ToInt32(channelInfo.chan);
                    if (this.currentChannel == this.downlinkChannel)
                    {
                        return rst;
                    }//end if

                    rst.isOK = this.gpib.Collect<String>("CONFigure:NIOT:SIGN:RFSettings:CHANnel:DL?", out string curCh);
                    if (!curCh.Equals(this.downlinkChannel))
                    {
                        this.gpib.Control(String.Format("CONFigure:NIOT:SIGN:RFSettings:CHANnel:DL {0}", this.downlinkChannel));
                    }//end if

                    this.currentChannel = this.downlinkChannel;
                }//end if
                // 300 ms settle time after a channel change, before the caller continues.
                CommonFunction.DoBusyWait(300);
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.errorCode = 100001;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end SetChannel

        /// <param name="power"></param>
        public ReturnInfo SetCTSTxPower(double power)
        {
            // Out-of-range requests go to the nearer limit. With dlMin -145.79 and dlMax -30.99, a
            // request of -20 becomes -30.99 and a request of -150 becomes -145.79.
            power = Utils.CheckRange<double>(power, this.dlMin, this.dlMax, power < this.dlMin ? this.dlMin : this.dlMax);
            double curPwr = 0;
            int n = 100;
            //Set current DL power.
            while (!CommonFunction.Contrast(curPwr, power) && n-- > 0)
            {
                this.gpib.Control(this.GetCmd(CMW270Enum.FunctionCMD.CALL_POWer.ToString()), new object[]
				{
					power
				});
                CommonFunction.DoBusyWait(50);
                //query DL power.
                this.gpib.Collect<String>(this.GetCmd(CMW270Enum.FunctionCMD.CALL_POWer_Query.ToString()), out string strPwr);
                // An unparsable reply leaves curPwr at 0 through TryParse, so the loop simply
                // tries again.
                double.TryParse(strPwr, out curPwr);
            }
            // Success is derived from the remaining count, so using up all attempts without a
            // match reports failure.
            return new ReturnInfo(n > 0);
        }//end SetCTSTxPower

        public ReturnInfo SetENP(double enp)
        {
            ReturnInfo rst = new ReturnInfo(true);
            try
            {
                // Same nearer-limit clamping as SetCTSTxPower, but against enpMin and enpMax. The
                // value is only sent, not stored in enp, so callers that step from enp keep the
                // same base.
                enp = Utils.CheckRange<double>(enp, this.enpMin, this.enpMax, enp < this.enpMin ? this.enpMin : this.enpMax);
                this.gpib.Control(this.GetCmd("ENP"), new object[]
				{
					enp
				});
                CommonFunction.DoBusyWait(10);
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end SetENP

        public ReturnInfo StartCall()
        {
            // Sends "CONN" through the ORIGINATE template. IsConnected(out, out) calls it when the
            // call state reads ATT.
            ReturnInfo rst = new ReturnInfo(true);
            try
            {
                this.gpib.Control(this.GetCmd(FunctionCMD.ORIGINATE.ToString()), new object[] { "CONN" });
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end StartCall

        /// <summary>
        /// This function Turn off signaling
        /// </summary>
        /// <returns>return information to caller</returns>
        public ReturnInfo TurnOffSignal(int timeout = 120000)
        {
            // Polls the cell state once a second after sending OFF. The loop continues while more
            // than 1000 ms remain, so the default 120000 gives 119 polls, and failed queries just
            // use up a poll.
            this.gpib.Control(GetCmd("Signal"), new object[] { "OFF" });
            while (timeout - 1000 > 0)
            {
                CommonFunction.DoBusyWait(1000);
                timeout -= 1000;
                if (!this.gpib.Collect<string>(GetCmd("Signal?"), out string strSigStatus))
                {
                    continue;
                }//end if
                if (strSigStatus.ToUpper() == "OFF")
                {
                    return new ReturnInfo(true);
                }//end if
            }//end while
            return new ReturnInfo(false) { message = "Failed to turn off signaling." };
        }//end TurnOffSignal

        /// <summary>
        /// This function Turn on signaling
        /// </summary>
        /// <returns>return information to caller</returns>
        public ReturnInfo TurnOnSignal(int timeout = 120000)
        {
            // Before switching on, waits up to nine one-second polls for "OPC?" to return "1".
            // Signalling is switched on even if that never happens.
            int n = 10000;
            while (n - 1000 > 0)
            {
                CommonFunction.DoBusyWait(1000);
                n -= 1000;
                if (!this.gpib.Collect<string>(GetCmd("OPC?"), out string recvOpc))
                {
                    continue;
                }//end if
                if (recvOpc == "1")
                {
                    break;
                }//end if
            }//end while

            this.gpib.Control(GetCmd("Signal"), new object[] { "ON" });
            // Same polling as TurnOffSignal, but waiting for the state to read ON, compared
            // case-insensitively.
            while (timeout - 1000 > 0)
            {
                CommonFunction.DoBusyWait(1000);
                timeout -= 1000;
                if (!this.gpib.Collect<string>(GetCmd("Signal?"), out string strSigStatus))
                {
                    continue;
                }//end if
                if (strSigStatus.ToUpper() == "ON")
                {
                    return new ReturnInfo(true);
                }//end if
            }//end while
            return new ReturnInfo(false) { message = "Failed to turn on signaling." };
        }//end TurnOnSignal

        public ReturnInfo SetCommPara()
        {
            // Writes the cell parameters through SetProber, which only writes values that differ
            // from the instrument and, for cell-affecting ones, switches signalling off first.
            // That is why the method ends with TurnOnSignal.
            ReturnInfo rst = new ReturnInfo(true);
            try
            {
                // Auto set path and add function
                this.SetProber<string>("ROUTe:NIOT:SIGN:SCENario", "SCEL", true);
                this.SetProber<string>("CONFigure:NIOT:SIGN:RFSettings:ENPMode", "MAN", true);

                // Expected nominal power measurement delta
                this.SetProber<double>("CONFigure:NIOT:SIGN:RFSettings:UMARgin", this.enpMrgn, true);

                // DUT max power
                this.SetProber("CONFigure:NIOT:SIGN:UL:PMAX", this.nbiotModel.publicPart.pmaxPower, true);

                // Mobile country code
                this.SetProber<string>("CONFigure:NIOT:SIGN:CELL:MCC", this.nbiotModel.publicPart.mcc, true);

                // Mobile network code
                if (this.nbiotModel.publicPart.mnc.Length >= 3)
                {
                    this.SetProber<string>("CONFigure:NIOT:SIGN:CELL:MNC:DIGits", "THR", true);
                }
                else
                {
                    this.SetProber<string>("CONFigure:NIOT:SIGN:CELL:MNC:DIGits", "TWO", true);
                }//end if
                this.SetProber<string>("CONFigure:NIOT:SIGN:CELL:MNC", this.nbiotModel.publicPart.mnc, true);

                //Integrity Algorithm
                this.SetProber<string>("CONFigure:NIOT:SIGN:CELL:SECurity:IALGorithm", this.nbiotModel.publicPart.integrityAlgorithm, true);
                //Connection Type
                this.SetProber<string>("CONFigure:NIOT:SIGN:CONNection:CTYPe", "TEST", true);

                //Security key
                if (!String.IsNullOrEmpty(this.nbiotModel.publicPart.securityKey))
                {
                    this.gpib.Control(this.GetCmd("Skey"), new object[] { this.nbiotModel.publicPart.securityKey });
                }//end if

                //parameters for load and rach
                this.SetProber<string>("CONFigure:NIOT:SIGN:CONNection:STYPe", SchedulingType.ULRM.ToString(), false);
                // The uplink RMC string is subcarrier count, start subcarrier, MCS index, resource
                // units and repetitions; the downlink one has the subframe count in place of
                // resource units.
                this.SetProber<string>("CONFigure:NIOT:SIGN:CONNection:RMC:UL", $"{nbiotModel.publicPart.ulSubcarriersNumber},{nbiotModel.publicPart.ulStartSubcarrier},{nbiotModel.publicPart.ulMCSIndex},{nbiotModel.publicPart.ulResourceUnits},{this.ulRepetitions}", false);
                this.SetProber<string>("CONFigure:NIOT:SIGN:CONNection:STYPe", SchedulingType.DLRM.ToString(), false);
                this.SetProber<string>("CONFigure:NIOT:SIGN:CONNection:RMC:DL", $"{nbiotModel.publicPart.dlSubcarriersNumber},{nbiotModel.publicPart.dlStartSubcarrier},{nbiotModel.publicPart.dlMCSIndex},{nbiotModel.publicPart.dlSubframes},{this.dlRepetitions}", false);
                this.SetProber<string>("CONFigure:NIOT:SIGN:CONNection:STYPe", IsUplinkPath(this.currentTestMode) ? SchedulingType.ULRM.ToString() : SchedulingType.DLRM.ToString(), false);
                rst = this.TurnOnSignal(120000);
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end SetCommPara

        /// <param name="state"></param>
        public ReturnInfo ToConnectDUT(out string state)
        {
            // Turns signalling on (which also waits for operation complete) and then loops until
            // the link is up. The only limit is the confirm callback: each unconnected check asks
            // it again, and a false answer or a missing callback returns a "Cancel" result. state
            // is set to "OK" and is never changed here.
            ReturnInfo rst = new ReturnInfo(false);
            state = "OK";

            // Check modulation state is idle or not.
            this.TurnOnSignal();

            while (!this.IsConnected().isOK)
            {
                //if can not connect to dut,pop message
                if (this.ConfirmFunction != null)
                {
                    var ret = this.ConfirmFunction("Please confirm that DUT is connected to CMW270 NB-iot module");
                    if (ret == false)
                    {
                        LogHelper.DebugSys("NB-iot Test，User cancel connect to CMW270 NB-iot module!", LogDisplay.Local);
                        return new ReturnInfo(false, 0, "Connect to CMW270 NB-iot failed, Test cencel", "Cancel");
                    }//end if
                }
                else
                {
                    LogHelper.DebugSys("NB-iot Test，No assign confirm function!", LogDisplay.Local);
                    return new ReturnInfo(false, 0, "Connect to  CMW270 NB-iot failed, Test cencel", "Cancel");
                }
            }//end while
            rst.isOK = true;
            return rst;
        }//end ToConnectDUT

        private ReturnInfo SetMeasPara()
        {
            // The connection ENP is lowered to the instrument's current ENP when it is higher, so
            // a later connection never starts above what the instrument is using now.
            this.gpib.Collect<double>(GetCmd("ENP?"), out double enpMsr, out string err);
            if (this.enpCon > enpMsr) this.enpCon = enpMsr;
            // Routes measurement 1 to the combined signal path of the signalling application, so
            // the uplink evaluation listens to the same cell.
            this.gpib.Control("ROUT:NIOT:MEAS1:SCEN {0}", new object[] { "CSP" });
            this.gpib.Control("ROUT:NIOT:MEAS1:SCEN:CSP {0}", new object[] { "\"NB-IoT Sig1\",\"NB-IoT Sig1\"" });
            // Trigger threshold -40, single-shot evaluation, 2 s timeout and "F1" format; none of
            // these writes is checked.
            this.gpib.Control("TRIGger:NIOT:MEAS:MEValuation:THReshold {0}", new object[] { -40 });
            this.gpib.Control("CONF:NIOT:MEAS1:MEV:REP {0}", new object[] { "SING" });
            this.gpib.Control("CONFigure:NIOT:MEAS:MEValuation:TOUT {0}", new object[] { 2 });
            this.gpib.Control("CONFigure:NIOT:MEAS:MEValuation:NPFormat {0}", new object[] { "F1" });
            // Reads the instrument's current ENP into enp, which CorrectUplinkStatus then uses as
            // its base.
            this.gpib.Collect<double>(GetCmd("ENP?"), out enp, out err);

            if (currentTestMode == TestMode.TIS)
            {
                // Only for TIS is the BLER measurement set up: dlMsTmt in seconds (30000 gives
                // 30), single repetition and ERC1 calculation.
                this.gpib.Control("CONFigure:NIOT:SIGN:BLER:TOUT {0}", new object[] { dlMsTmt / 1000 });
                this.gpib.Control("CONFigure:NIOT:SIGN:BLER:REPetition {0}", new object[] { "SING" });
                this.gpib.Control("CONFigure:NIOT:SIGN:BLER:ERCalc {0}", new object[] { "ERC1" });
            }//end if

            // Always reports success, because none of the commands above is checked.
            return new ReturnInfo(true);
        }//end SetMeasPara

        private ReturnInfo IsConnected()
        {
            ReturnInfo rst = new ReturnInfo(false);
            try
            {
                // The DUT counts as connected only when the RRC state query passes Decide against
                // "CONN" and the packet-switched state query passes against "CEST".
                rst.isOK = this.gpib.Decide("SENSe:NIOT:SIGN:RRCState?", "CONN") && this.gpib.Decide("FETCh:NIOT:SIGN:PSWitched:STATe?", "CEST");
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end IsConnected

        /// <summary>
        /// Reads every configuration value with a default through GetParaValueSafe, then normalizes
        /// names to instrument codes and clamps numbers to their ranges. InitTemplate calls it
        /// before computing power limits, which depend on enpMrgn and fcpGTdlp.
        /// </summary>
        private void GetPara()
        {
            this.dlRepetitions = this.GetParaValueSafe<String>("DL_Repetitions", "NR1");

            // # === Network Settings ===
            this.ConfigCall(4000, true, this.callTmt < 20000 ? 20000 : this.callTmt, false, true);
            string bandStr = this.GetParaValueSafe<String>("Band", "Band7");
            if (bandStr.Length > 4 && bandStr.Substring(0, 4).ToLower() == "band")
                bandStr = bandStr.Substring(4);
            this.bandwidth = this.GetParaValueSafe<string>("Bandwidth", "10");

            this.fcpGTdlp = 10.79;
            // rpciSkipLevel is reduced by fcpGTdlp on every GetPara call, so calling InitTemplate
            // again subtracts it again.
            this.rpciSkipLevel -= this.fcpGTdlp;

            this.imsi = this.GetParaValueSafe<string>("IMSI", string.Empty);
            this.imsi = this.imsi.Trim(new char[] { '"', '\'' });
            if (this.imsi.Length != 15)
                this.imsi = string.Empty;

            this.ulMode = this.GetParaValueSafe<string>("CLPCULMode", "MaxPower");
            this.ulMode = DecideULMode(this.ulMode);
            this.ulModeMeas = this.GetParaValueSafe<string>("CLPCULModeMeas", "MaxPower");
            this.ulModeMeas = DecideULMode(this.ulModeMeas);
            this.ulModeNow = ulModeMeas;
            this.enpMdCon = this.GetParaValueSafe<string>("AutoRangeCon", "MAN");
            this.enpMdCon = DecideENPMode(this.enpMdCon);
            this.enpMdMsr = this.GetParaValueSafe<string>("AutoRange", "MAN");
            this.enpMdMsr = DecideENPMode(this.enpMdMsr);
            this.enpMrgn = this.GetParaValueSafe<double>("ENPMargin", 12.0);
            // The margin must lie between 0 and 25; anything else becomes 20, for example a
            // configured 30.
            this.enpMrgn = Utils.CheckRange<double>(this.enpMrgn, 0.0, 25.0, 20.0);
            this.enpCon = this.GetParaValueSafe<double>("EPCon", 15.0);
            this.enpStpInit = this.GetParaValueSafe<int>("ENPStepMax", 7);
            // enpStpInit sets both the number of uplink correction passes and the first ENP step
            // size in CorrectUplinkStatus; it is kept between 0 and 25 with a fallback of 7.
            this.enpStpInit = Utils.CheckRange<int>(this.enpStpInit, 0, 25, 7);
            this.osync = this.GetParaValueSafe<int>("OSYNC", 5);
            this.osync = Utils.CheckRange<int>(this.osync, 1, 50, 5);
            this.omitOoS = this.GetParaValueSafe<bool>("OmitOutOfSync", true);

            // The uplink direction has no 64-QAM option, so DecideModulation maps that request to
            // QPSK.
            this.ulModulation = DecideModulation(true, this.GetParaValueSafe<string>("ULModulation", "QPSK"));
            this.dlModulation = DecideModulation(false, this.GetParaValueSafe<string>("DLModulation", "QPSK"));
            this.ulTBS = this.GetParaValueSafe<int>("ULTBS", 6);
            this.dlTBS49 = this.GetParaValueSafe<int>("DLTBS", 5);
            this.dlTBS16 = this.GetParaValueSafe<int>("DLTBS16", -2);
            // -2 means "not configured", so the special-subframe TBS reuses DLTBS. For example,
            // with DLTBS 7 and no DLTBS16, both become 7.
            this.dlTBS16 = this.dlTBS16 == -2 ? this.dlTBS49 : this.dlTBS16;
            this.ulTBSSF0 = this.GetParaValueSafe<int>("ULTBSSF0", 6);
            this.ulTBSSF5 = this.GetParaValueSafe<int>("ULTBSSF5", 6);
            this.dlTBSSF0 = this.GetParaValueSafe<int>("DLTBSSF0", 5);
            this.dlTBSSF5 = this.GetParaValueSafe<int>("DLTBSSF5", 5);
            // Every TBS is fitted after the modulation is known, because the allowed ranges depend
            // on it. For example, uplink Q16 with TBS 6 becomes 10.
            this.ulTBS = FitTBS(true, this.ulModulation, ulTBS);
            this.dlTBS49 = FitTBS(false, this.dlModulation, dlTBS49);
            this.dlTBS16 = FitTBS(false, this.dlModulation, dlTBS16);
            this.ulTBSSF0 = FitTBS(true, this.ulModulation, ulTBSSF0);
            this.ulTBSSF5 = FitTBS(true, this.ulModulation, ulTBSSF5);
            this.dlTBSSF0 = FitTBS(false, this.dlModulation, dlTBSSF0);
            this.dlTBSSF5 = FitTBS(false, this.dlModulation, dlTBSSF5);

            this.rbSetDelay = this.GetParaValueSafe<int>("RBSetDelay", 50);
            // Delay kept between 0 and 10000, falling back to 50.
            this.rbSetDelay = Utils.CheckRange<int>(this.rbSetDelay, 0, 10000, 50);

            // # === RF ===
            this.olnp = this.GetParaValueSafe<double>("OpenLoopNP", 20.0);
            this.olnp = Utils.CheckRange<double>(olnp, -50.0, 23.0, 20.0);
            this.cltp = this.GetParaValueSafe<double>("ClosedLoopNP", 23.0);
            this.cltp = Utils.CheckRange<double>(cltp, -50.0, 23.0, 23.0);

            // # === Security ===
            this.authenticate = this.GetParaValueSafe<bool>("Authentication", true);
            this.nasSecu = this.GetParaValueSafe<bool>("NASSecurity", true);
            this.asSecu = this.GetParaValueSafe<bool>("ASSecurity", true);
            this.milenage = this.GetParaValueSafe<bool>("Milenage", false);
            this.opc = this.GetParaValueSafe<string>("OPC", string.Empty);
            this.opc = this.opc.TrimStart('#', 'H', 'h');
            if (this.opc.Length != 32)
                this.opc = string.Empty;
            // Any value other than exactly "EVEN" (case-sensitive) becomes "ODD".
            this.randValue = this.GetParaValueSafe<string>("RandValue", "EVEN") != "EVEN" ? "ODD" : "EVEN";

            // # === NBIoT ===
            this.tddUlDlCfg = this.GetParaValueSafe<int>("TDDULDLCfg", 1);
            this.tddUlDlCfg = Utils.CheckRange<int>(this.tddUlDlCfg, 0, 6, 1);
            // isFDD is still the value from before InitTemplate's band check (true on a fresh
            // instance), so on the first initialization both lists are the full ten-subframe FDD
            // lists.
            this.ulSf = DecideULSubframes(this.tddUlDlCfg);
            this.dlSf16 = DecideDLSubframes(this.tddUlDlCfg);

            this.dlMacPad = this.GetParaValueSafe<bool>("DLMacPad", true);
            this.kpRRCCon = this.GetParaValueSafe<bool>("KeepRRCCon", true);
            // Underscores are removed and the name is upper-cased, so "ns_05" becomes "NS05"; an
            // empty value becomes "NS01".
            this.ase = DecideAdditionalSpectrumEmission(this.GetParaValueSafe<string>("AdditionalSE", "NS01"));
            this.sf5Disabled = this.GetParaValueSafe<bool>("DisableSF5", true);
            this.sf0Disabled = this.GetParaValueSafe<bool>("DisableSF0", false);
            this.sf1Disabled = this.GetParaValueSafe<bool>("DisableSF1", false);
            this.sf6Disabled = this.GetParaValueSafe<bool>("DisableSF6", false);

            this.rsrpIntv = this.GetParaValueSafe<int>("RSRPIntv", 240);
            // Only the listed report intervals are accepted; any other value becomes 240.
            if (!new List<int>() { 120, 240, 480, 640, 1024, 2048, 5120, 10240 }.Contains(this.rsrpIntv))
                this.rsrpIntv = 240;
            this.rsrpDelay = this.GetParaValueSafe<int>("RSRPWait", 50);
            // The report delay must be shorter than the interval, for example 0 to 239 for 240;
            // otherwise it becomes 50.
            this.rsrpDelay = Utils.CheckRange<int>(this.rsrpDelay, 0, this.rsrpIntv - 1, 50);
            this.rsrpWait = this.GetParaValueSafe<int>("RSRPTimeout", 3);
            // The timeout is configured in seconds and stored in milliseconds, so 3 becomes 3000.
            this.rsrpWait *= 1000;
            this.rsrpWait = Utils.CheckRange<int>(this.rsrpWait, this.rsrpIntv + this.rsrpWait, 9 * (this.rsrpIntv + this.rsrpWait), 3000);

            // # === Misc ===
            this.obch = this.GetParaValueSafe<string>("OBCHMode", "RED");
            // Any value not containing "red" becomes "BHAN", and in the next check any value not
            // containing "bhan" becomes "RED", so each mode always ends as one of the two codes.
            if (!this.obch.ToLower().Contains("red"))
                this.obch = "BHAN";
            this.fch = this.GetParaValueSafe<string>("FCHMode", "BHAN");
            if (!this.fch.ToLower().Contains("bhan"))
                this.fch = "RED";
            this.ct = Utils.CastEnumStr<ConnectionType>(this.GetParaValueSafe<string>("ConnectionType", "TEST"));
            this.tm = this.GetParaValueSafe<string>("TestMode", "ON");
            // Anything other than "OFF" (case-insensitive) switches test mode on.
            if (this.tm.ToUpper() != "OFF")
                this.tm = "ON";
            this.ssf = this.GetParaValueSafe<int>("TDDSSf", 6);
            // Special-subframe configuration kept within 0 to 8 and the measured subframe within 0
            // to 9.
            this.ssf = Utils.CheckRange<int>(this.ssf, 0, 8, 6);
            this.subframe = this.GetParaValueSafe<int>("Subframe", 2);
            this.subframe = Utils.CheckRange<int>(this.subframe, 0, 9, 2);
            
            this.earlyDecide = this.GetParaValueSafe<bool>("EarlyDecide", false);
            this.ak = false;
            this.lockDsplyOnPg = this.GetParaValueSafe<bool>("LockDisplay", false);
            this.wayOfSensFinding = DecideFindingSensWay(this.GetParaValueSafe<string>("FindSensWay", "classic search"));

            this.minTest = this.GetParaValueSafe<int>("MinTest", 0);
            // Minimum test time kept within 0 to 400000, falling back to 0.
            this.minTest = Utils.CheckRange<int>(this.minTest, 0, 400000, 0);
        }//end function

        /// <summary>
        /// Maps the names used throughout the class to instrument command templates. Names ending
        /// in "?" are queries, and {n} placeholders are filled from the arguments of gpib.Control.
        /// InitTemplate does not check the result, and a failure here only shows up when a later
        /// lookup fails.
        /// </summary>
        private ReturnInfo InitGPIBCmdSet()
        {
            ReturnInfo rst = new ReturnInfo(false);
            try
            {
                this.RgstrBasicCmds();

                this.AddCmd("Signal?", "SOUR:NIOT:SIGN1:CELL:STAT?");
                this.AddCmd("SigRdy?", "SOUR:NIOT:SIGN1:CELL:STAT:ALL?");
                this.AddCmd("Signal", "SOUR:NIOT:SIGN1:CELL:STAT {0}");

                this.AddCmd("RFInOut?", "ROUTe:NIOT:SIGN:SCENario:SCEL?");
                this.AddCmd("RFInOut", "ROUTe:NIOT:SIGN:SCENario:SCEL {0}, {1}, {2}, {3}, {4}"); // {signalingUnit}, {rxConnector}, {rxConverter}, {txConnector}, {txConverter}

                this.AddCmd("CarrSpec?", "CONF:NIOT:SIGN1:DMOD:UCSP?");
                this.AddCmd("CarrSpec", "CONF:NIOT:SIGN1:DMOD:UCSP {0}");
                this.AddCmd("TDDSpec?", "CONF:NIOT:SIGN1:CELL:TDD:SPEC?");
                this.AddCmd("TDDSpec", "CONF:NIOT:SIGN1:CELL:TDD:SPEC {0}");
                this.AddCmd("DplxMd?", "CONF:NIOT:SIGN1:DMOD?");
                this.AddCmd("DplxMd", "CONF:NIOT:SIGN1:DMOD {0}");

                this.AddCmd(FunctionCMD.CALL_STATE.ToString(), "FETC:NIOT:SIGN1:PSW:STAT?");
                this.AddCmd(FunctionCMD.ORIGINATE.ToString(), "CALL:NIOT:SIGN1:PSW:ACT {0}");
                this.AddCmd(FunctionCMD.CALL_BAND_Query.ToString(), "CONF:NIOT:SIGN1:BAND?");
                this.AddCmd(FunctionCMD.CALL_BAND.ToString(), "CONF:NIOT:SIGN1:BAND OB{0}");
                this.AddCmd("Bandwidth?", "CONF:NIOT:SIGN1:CELL:BAND:DL?");
                this.AddCmd("Bandwidth", "CONF:NIOT:SIGN1:CELL:BAND:DL {0}");

                this.AddCmd("RCH?", "CONF:NIOT:SIGN1:RFS:CHAN:DL?");
                this.AddCmd(FunctionCMD.CALL_RCHannel.ToString(), "CONF:NIOT:SIGN1:RFS:CHAN:DL {0}");
                this.AddCmd("TCH?", "CONF:NIOT:SIGN1:RFS:CHAN:UL?");
                this.AddCmd(FunctionCMD.CALL_TCHannel.ToString(), "CONF:NIOT:SIGN1:RFS:CHAN:UL {0}");
                this.AddCmd(FunctionCMD.QUERY_Power.ToString(), "SENS:NIOT:SIGN1:DL:FCP?");
                this.AddCmd(FunctionCMD.CALL_POWer_Query.ToString(), "CONFigure:NIOT:SIGN:DL:NRSepre:LEVel?");
                // The "0.#" format sends at most one decimal, so -95.27 is sent as -95.3 and -95.0
                // as -95.
                this.AddCmd(FunctionCMD.CALL_POWer.ToString(), "CONFigure:NIOT:SIGN:DL:NRSepre:LEVel {0:0.#}");

                this.AddCmd("AWGN", "CONF:NIOT:SIGN1:DL:AWGN {0}");

                this.AddCmd("BandChange", "CONF:NIOT:SIGN1:CONN:OBCH {0}");
                this.AddCmd("ChnlChange", "CONF:NIOT:SIGN1:CONN:FCH {0}");
                this.AddCmd(FunctionCMD.CALL_IMSI.ToString(), "CONF:NIOT:SIGN1:CELL:UEID:IMSI \"{0}\"");
                this.AddCmd(FunctionCMD.OFFSET_Tr.ToString(), "CONF:NIOT:SIGN1:RFS:EATT:INP?");
                this.AddCmd(FunctionCMD.OFFSET_Tw.ToString(), "CONF:NIOT:SIGN1:RFS:EATT:INP {0:0.#}");
                this.AddCmd(FunctionCMD.OFFSET_Rr.ToString(), "CONF:NIOT:SIGN1:RFS:EATT:OUTP?");
                this.AddCmd(FunctionCMD.OFFSET_Rw.ToString(), "CONF:NIOT:SIGN1:RFS:EATT:OUTP {0:0.#}");
                this.AddCmd(FunctionCMD.OFFSET_Rr2.ToString(), "CONF:BLU:SIGN1:RFS:EATT:OUTP2?");
                this.AddCmd(FunctionCMD.OFFSET_Rw2.ToString(), "CONF:BLU:SIGN1:RFS:EATT:OUTP2 {0:0.#}");

                this.AddCmd("OLNP", "CONF:NIOT:SIGN1:UL:OLNP {0}");
                this.AddCmd("CLTP", "CONF:NIOT:SIGN1:UL:PUSC:TPC:CLTP {0:0.#}");
                this.AddCmd("TPC?", "CONF:NIOT:SIGN1:UL:PUSC:TPC:SET?");
                this.AddCmd("TPC", "CONF:NIOT:SIGN1:UL:PUSC:TPC:SET {0}");
                this.AddCmd("ENP?", "CONFigure:NIOT:SIGN:RFSettings:ENPower?");
                this.AddCmd("ENP", "CONFigure:NIOT:SIGN:RFSettings:ENPower {0:0.#}");
                this.AddCmd("ENPMode?", "CONF:NIOT:SIGN1:RFS:ENPM?");
                this.AddCmd("ENPMode", "CONF:NIOT:SIGN1:RFS:ENPM {0}");
                this.AddCmd("ENPMrgn?", "CONF:NIOT:SIGN1:RFS:UMAR?");
                this.AddCmd("ENPMrgn", "CONF:NIOT:SIGN1:RFS:UMAR {0:0.#}");

                this.AddCmd("MsrScnr?", "ROUT:NIOT:MEAS1:SCEN?");
                this.AddCmd("MsrScnr", "ROUT:NIOT:MEAS1:SCEN:CSP '{0}'");
                this.AddCmd("MsrOnEx", "CONF:NIOT:MEAS1:MEV:MOEX {0}");
                this.AddCmd("ULMsrTmt", "CONF:NIOT:MEAS1:MEV:TOUT {0}");

                this.AddCmd("TrgrSrc", "TRIG:NIOT:MEAS1:MEV:SOUR \"{0}\"");
                this.AddCmd("TrgrTmt", "TRIG:NIOT:MEAS1:MEV:TOUT {0}");
                // Switches all fourteen result groups off except the eighth, so the uplink
                // evaluation computes only that group.
                this.AddCmd("ULMsrRst", "CONF:NIOT:MEAS1:MEV:RES:ALL OFF,OFF,OFF,OFF,OFF,OFF,OFF,ON,OFF,OFF,OFF,OFF,OFF,OFF");
                this.AddCmd("ULMsrRpt?", "CONF:NIOT:MEAS1:MEV:REP?");
                this.AddCmd("ULMsrRpt", "CONF:NIOT:MEAS1:MEV:REP {0}");

                this.AddCmd("MdlSCnt?", "CONF:NIOT:MEAS1:MEV:SCO:MOD?");
                this.AddCmd("MdlSCnt", "CONF:NIOT:MEAS1:MEV:SCO:MOD {0}");
                this.AddCmd("ACLRSCnt", "CONF:NIOT:MEAS1:MEV:SCO:SPEC:ACLR {0}");
                this.AddCmd("EMaskSCnt", "CONF:NIOT:MEAS1:MEV:SCO:SPEC:SEM {0}");
                this.AddCmd("DPwrSCnt", "CONF:NIOT:MEAS1:MEV:SCO:POW {0}");
                // Measures subframe range 0 to 10 with the configured subframe inserted as the
                // third argument.
                this.AddCmd("Subframe", "CONF:NIOT:MEAS1:MEV:MSUB 0,10,{0}");

                this.AddCmd("MsrPwr?", "READ:NIOT:MEAS1:MEV:MOD:AVER?");
                this.AddCmd("StopULMsr", "ABOR:NIOT:MEAS1:MEV");
                this.AddCmd("StopDLMsr", "ABOR:NIOT:SIGN1:EBL");
                this.AddCmd("DLMsrRpt?", "CONF:NIOT:SIGN1:EBL:REP?");
                this.AddCmd("DLMsrRpt", "CONF:NIOT:SIGN1:EBL:REP {0}");
                this.AddCmd("DLMsrTmt", "CONF:NIOT:SIGN1:EBL:TOUT {0}");
                this.AddCmd("DLMsrSmpl", "CONF:NIOT:SIGN1:EBL:SFR {0}");
                this.AddCmd("DLMsrCalc", "CONF:NIOT:SIGN1:EBL:ERC {0}");
                this.AddCmd("SCondition", "CONF:NIOT:SIGN1:EBL:SCON {0}");
                this.AddCmd("MinTest", "CONF:NIOT:SIGN1:EBL:CONF:MTT {0}");
                this.AddCmd("Limit", "CONF:NIOT:SIGN1:EBL:CONF:LER {0}");
                this.AddCmd("InitRxMsr", "INIT:NIOT:SIGN1:EBLer");
                this.AddCmd("MsrBER?", "FETCh:NIOT:SIGN:BLER:RELative?");

                this.AddCmd("UERprt?", "CONF:NIOT:SIGN1:UER:ENAB?");
                this.AddCmd("UERprt", "CONF:NIOT:SIGN1:UER:ENAB {0}");
                // The interval is sent with an "I" prefix, so 240 becomes "I240".
                this.AddCmd("UERprtIntvl", "CONF:NIOT:SIGN1:UER:RINT I{0}");
                this.AddCmd("RPCI?", "SENS:NIOT:SIGN1:UER:RSRP?");

                this.AddCmd("Auth?", "CONF:NIOT:SIGN1:CELL:SEC:AUTH?");
                this.AddCmd("Auth", "CONF:NIOT:SIGN1:CELL:SEC:AUTH {0}");
                this.AddCmd("NasSecu?", "CONF:NIOT:SIGN1:CELL:SEC:NAS?");
                this.AddCmd("NasSecu", "CONF:NIOT:SIGN1:CELL:SEC:NAS {0}");
                this.AddCmd("AsSecu?", "CONF:NIOT:SIGN1:CELL:SEC:AS?");
                this.AddCmd("AsSecu", "CONF:NIOT:SIGN1:CELL:SEC:AS {0}");
                this.AddCmd("Algorithm?", "CONF:NIOT:SIGN1:CELL:SEC:IALG?");
                this.AddCmd("Algorithm", "CONF:NIOT:SIGN1:CELL:SEC:IALG {0}");
                this.AddCmd("Milenage?", "CONF:NIOT:SIGN1:CELL:SEC:MIL?");
                this.AddCmd("Milenage", "CONF:NIOT:SIGN1:CELL:SEC:MIL {0}");
                this.AddCmd("OPCode?", "CONF:NIOT:SIGN1:CELL:SEC:OPC?");
                // Both the operator code and the key templates add the #H prefix, which is why the
                // stored values have it stripped.
                this.AddCmd("OPCode", "CONF:NIOT:SIGN1:CELL:SEC:OPC #H{0}");
                this.AddCmd("Skey?", "CONF:NIOT:SIGN1:CELL:SEC:SKEY?");
                this.AddCmd("Skey", "CONF:NIOT:SIGN1:CELL:SEC:SKEY #H{0}");
                this.AddCmd("RndmValue?", "CONF:NIOT:SIGN1:CELL:SEC:RVAL?");
                this.AddCmd("RndmValue", "CONF:NIOT:SIGN1:CELL:SEC:RVAL {0}");

                this.AddCmd("PMax", "CONF:NIOT:SIGN1:UL:PMAX {0}");
                this.AddCmd("OSyncTmr?", "CONF:NIOT:SIGN1:CELL:TOUT:OSYN?");
                this.AddCmd("OSyncTmr", "CONF:NIOT:SIGN1:CELL:TOUT:OSYN {0}");
                this.AddCmd("TDDCfg?", "CONF:NIOT:SIGN1:CELL:ULDL?");
                this.AddCmd("TDDCfg", "CONF:NIOT:SIGN1:CELL:ULDL {0}");
                this.AddCmd("Schedule?", "CONF:NIOT:SIGN1:CONN:STYP?");
                this.AddCmd("Schedule", "CONF:NIOT:SIGN1:CONN:STYP {0}");
                this.AddCmd("UDCH", "CONF:NIOT:SIGN1:CONN:UDCH:{0} {1},{2},{3},{4}");
                this.AddCmd("UDTT", "CONF:NIOT:SIGN1:CONN:UDTT:{0} {1},{2},{3},{4},{5}");
                this.AddCmd("PA?", "CONF:NIOT:SIGN1:DL:PDSC:PA?");
                this.AddCmd("PA", "CONF:NIOT:SIGN1:DL:PDSC:PA {0}");
                this.AddCmd("RIndex?", "CONF:NIOT:SIGN1:DL:PDSC:RIND?");
                this.AddCmd("RIndex", "CONF:NIOT:SIGN1:DL:PDSC:RIND {0}");

                this.AddCmd("ASEM", "CONF:NIOT:SIGN1:CONN:ASEM {0}");
                this.AddCmd("DLMacPad", "CONF:NIOT:SIGN1:CONN:DLP {0}");
                this.AddCmd("KeepRRC?", "CONF:NIOT:SIGN1:CONN:KRRC?");
                this.AddCmd("KeepRRC", "CONF:NIOT:SIGN1:CONN:KRRC {0}");
                this.AddCmd("ConnType?", "CONF:NIOT:SIGN1:CONN:CTYP?");
                this.AddCmd("ConnType", "CONF:NIOT:SIGN1:CONN:CTYP {0}");
                this.AddCmd("TestMode?", "CONF:NIOT:SIGN1:CONN:TMOD?");
                this.AddCmd("TestMode", "CONF:NIOT:SIGN1:CONN:TMOD {0}");
                this.AddCmd("MCC?", "CONF:NIOT:SIGN1:CELL:MCC?");
                this.AddCmd("MCC", "CONF:NIOT:SIGN1:CELL:MCC {0}");
                this.AddCmd("MNC?", "CONF:NIOT:SIGN1:CELL:MNC?");
                this.AddCmd("MNC", "CONF:NIOT:SIGN1:CELL:MNC {0}");
                this.AddCmd("MNCDgt?", "CONF:NIOT:SIGN1:CELL:MNC:DIG?");
                this.AddCmd("MNCDgt", "CONF:NIOT:SIGN1:CELL:MNC:DIG {0}");
                this.AddCmd("TDDSSf?", "CONF:NIOT:SIGN1:CELL:SSUB?");
                this.AddCmd("TDDSSf", "CONF:NIOT:SIGN1:CELL:SSUB {0}");

                this.AddCmd("IMEI?", "SENS:NIOT:SIGN1:UES:IMEI?");

                // UDEF for Band 0
                this.AddCmd("UDSeparation", "CONF:NIOT:SIGN1:RFS:UDEF:UDS {0}");
                this.AddCmd("BandIndicator", "CONF:NIOT:SIGN1:RFS:UDEF:BIND {0}");
                this.AddCmd("DLChMin", "CONF:NIOT:SIGN1:RFS:UDEF:CHAN:DL:MIN {0}");
                this.AddCmd("DLChMax", "CONF:NIOT:SIGN1:RFS:UDEF:CHAN:DL:MAX {0}");
                this.AddCmd("DLFreqMin", "CONF:NIOT:SIGN1:RFS:UDEF:FREQ:DL:MIN {0}");
                this.AddCmd("ULChMin", "CONF:NIOT:SIGN1:RFS:UDEF:CHAN:UL:MIN {0}");

                this.AddCmd("BandUDEF", "CONF:NIOT:SIGN1:BAND UDEF");

                // RF InOut command for CMW270
                this.AddCmd("FLEXRFInOut?", "ROUTe:NIOT:SIGN:SCENario:SCEL?");
                this.AddCmd("FLEXRFInOut", "ROUTe:NIOT:SIGN:SCENario:SCEL {0}, {1}, {2}, {3}, {4}"); // {signalingUnit}, {rxConnector}, {rxConverter}, {txConnector}, {txConverter}

                rst.isOK = true;
                rst.errorCode = 0;
                rst.message = "NBiotInitialize OK";
            }//end try
            catch
            {
                rst.isOK = false;
                rst.errorCode = 100001;
                rst.message = "Failed to load GPIB commands set.";
            }//end catch
            return rst;
        }//end InitGPIBCmdSet

        private int DecideFindingSensWay(string way)
        {
            // Matching is case-insensitive. Any name other than half-interval search falls to the
            // default.
            switch (way.ToLower())
            {
                case "half-interval search":
                    return 2; // "HIS"; //parameter is an unsigned integer and all not valid values will be rounded to closest allowed numeric value and 2=HIS.
                default:
                    // Depends on useRpciSpeedUp at the time of the call. GetPara calls this before
                    // InitTemplate clears that flag, so it sees the value from any earlier run.
                    return (this.useRpciSpeedUp == true) ? 1 : 0; // "CS";
            }//end swtich
        }//end DecideFindingSensWay

        /// <summary>
        /// Routing comes first, because the attenuation commands apply to the selected ports; each
        /// write is followed by a 100 ms pause. The attenuation writes are not checked, so only a
        /// routing failure is returned.
        /// </summary>
        private ReturnInfo SetOffset()
        {
            ReturnInfo rst = new ReturnInfo(false);
            rst = this.SetSignalPort8PathB37();
            if (!rst.isOK) { return rst; }

            CommonFunction.DoBusyWait(100);
            this.gpib.Control("CONFigure:NIOT:SIGN:RFSettings:EATTenuation:INPut {0}", new object[] { nbiotModel.publicPart.externalAttCTSIn });
            CommonFunction.DoBusyWait(100);
            this.gpib.Control("CONFigure:NIOT:SIGN:RFSettings:EATTenuation:OUTPut {0}", new object[] { nbiotModel.publicPart.externalAttCTSOut });
            CommonFunction.DoBusyWait(100);
            return rst;
        }//end SetOffset

        /// <summary>
        /// Makes up to four routing attempts: two with the current converters, then two more after
        /// switching to RX2 and TX2. Each attempt sends the routing, waits for operation complete,
        /// reads the routing back, and succeeds only when all five fields match. The converter
        /// change stays in the fields after the method returns.
        /// </summary>
        private ReturnInfo SetSignalPort8PathB37()
        {
            ReturnInfo rst = new ReturnInfo(false);
            string isInSync = string.Empty;
            string[] sigSegs = null;
            for (int k = 0; k < 2; k++)
            {
                for (int i = 0; i < 2; i++)
                {
                    this.gpib.Control(GetCmd("FLEXRFInOut"), signalingUnit, rxConnector, rxConverter, txConnector, txConverter);
                    rst.isOK = this.gpib.Collect<String>("*OPC?", out isInSync, out string err);
                    // After the routing command, waits up to five further 500 ms polls for "*OPC?"
                    // to return "1". Only the last query's success is checked below.
                    for (int s = 0; s < 5 && isInSync != "1"; s++)
                    {
                        CommonFunction.DoBusyWait(500);
                        rst.isOK = this.gpib.Collect<String>("*OPC?", out isInSync, out err);
                    }//end for

                    if (!rst.isOK)
                    {
                        rst.message = "Failed to query signal port and path," + err;
                        return rst;
                    }//end if
                    rst.isOK = this.gpib.Collect<String>(GetCmd("FLEXRFInOut?"), out isInSync, out err);
                    if (!rst.isOK)
                    {
                        rst.message = "Failed to query RF InOut signal port and path," + err;
                        return rst;
                    }//end if
                    if (isInSync != null)
                    {
                        sigSegs = isInSync.Split(new char[] { ',' });
                        // A match needs at least five comma-separated fields equal, in order, to
                        // signalling unit, RX connector, RX converter, TX connector and TX
                        // converter.
                        if (sigSegs.Length >= 5 && signalingUnit.ToString() == sigSegs[0] && rxConnector == sigSegs[1] && rxConverter.ToString() == sigSegs[2] && txConnector == sigSegs[3] && txConverter.ToString() == sigSegs[4])
                        {
                            rst.isOK = true;
                            return rst;
                        }//end if
                    }//end if
                    // Signalling is turned off before retrying, because the routing may not be
                    // accepted while the cell is on.
                    this.TurnOffSignal();
                }//end for
                rxConverter = TXRXConverter.RX2;
                txConverter = TXRXConverter.TX2;
            }//end for

            rst.isOK = false;
            rst.message = "Failed to query RF signal port and path";
            return rst;
        }//end SetSignalPort8PathB37

        /// <summary>
        /// Makes up to six passes to get a connected DUT with, when forceFineUplink is set, a
        /// settled uplink, then runs the sensitivity search. The default ENP is restored
        /// afterwards. If ShouldSkipThisPos(true) holds after a reconnect, it returns success with
        /// the NeedFix marker and no search is run.
        /// </summary>
        private ReturnInfo GetEis(out double eis)
        {
            eis = NeedFix;
            ReturnInfo rst = new ReturnInfo(false);
            try
            {
                int i = 6;
                string curState;
                while (i-- > 0)
                {
                    if (!this.IsConnected().isOK)
                    {
                        rst = this.Reconnect();
                        if (!rst.isOK) { return rst; }

                        if (ShouldSkipThisPos(true))
                        {
                            this.SetENP(this.defaultEnp);
                            eis = NeedFix;
                            rst.isOK = true;
                            return rst;
                        }
                    }//end if

                    // Without forced uplink correction, the first connected pass is enough.
                    if (!this.forceFineUplink)
                    {
                        break;
                    }//end if

                    bool rlt;
                    this.CorrectUplink(out rlt);
                    if (rlt)
                    {
                        break;
                    }//end if
                }//end while

                // Reached after a break or after all six passes, whether or not the uplink
                // settled.
                rst = this.FindSens(out eis);
                if (!rst.isOK) { return rst; }

                this.SetENP(this.defaultEnp);
                rst.isOK = true;
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end GetEis

        private ReturnInfo FindSens(out double sens)
        {
            return FindSensBySrch(out sens);
        }//end FindSens

        /// <summary>
        /// Three-stage search: rough, optional middle, then fine. Each stage lowers the downlink
        /// level while the error rate stays under its threshold and stops at the first reading over
        /// it. MoveInSrch subtracts the step, so a positive step weakens the cell and a negative
        /// step strengthens it.
        /// </summary>
        private ReturnInfo FindSensBySrch(out double sens)
        {
            ReturnInfo rst = new ReturnInfo(false);
            sens = NeedFix;
            try
            {
                bool isPwrOut = !riskFallback;
                bool is75 = false;
                double berPrev = 0;
                double sRngMin = NeedFix;
                double sRngMax = NeedFix;
                double sRngDt = 0;
                double pthls = GetPathloss(this.downlinkFrequency, currentTestMode);
                // GetPathloss returns 0, so maxValue is rpciSkipLevel less the output attenuation.
                double maxValue = rpciSkipLevel + pthls - nbiotModel.publicPart.externalAttCTSOut.Value;

                // Every search starts from searchStartLevel with the largest step; the skip label
                // restores both afterwards so the next position starts the same way.
                this.searchLevel = searchStartLevel;
                searchStep = this.nbiotModel.publicPart.maximumSearchStepSize.Value;

                //# === Check UE and Read TPut, decide curSn by testType === #
                if (!this.IsConnected().isOK)
                {
                    rst = this.Reconnect();
                    if (!rst.isOK) { return rst; }

                    if (ShouldSkipThisPos(false))
                    {
                        goto skip;
                    }
                }//end if

                //# === 1st - Rough Search === #
                this.MoveInSrch(0);

                //## Decide first step direction.
                while (true)
                {
                    // ReadBLER's return value is not checked; only the value it writes to berPrev
                    // decides the next move. The loop ends only when a reading exceeds the
                    // threshold.
                    ReadBLER(this.nbiotModel.publicPart.minimumnumberofsubframesforSearch.Value, out berPrev, 10000);
                    if (berPrev > nbiotModel.publicPart.maximumBLERorTLRiskThreshold.Value)
                    {
                        // On the first failing reading the level steps back up one step, unless
                        // that would pass worstEISThreshold. For example, starting at -90 with
                        // step 5: passes at -90, -95 and -100, a failure at -105, then back to
                        // -100 when the worst threshold is above -100.
                        if (searchLevel + searchStep > nbiotModel.publicPart.worstEISThreshold)
                        {
                            break;
                        }
                        MoveInSrch(-searchStep);
                        break;
                    }//end if
                    MoveInSrch(searchStep);
                }//end while

                //# === 2nd - Middle Search === #
                if (nbiotModel.publicPart.middleSearchStepSize != null)
                {
                    if (!this.IsConnected().isOK)
                    {
                        rst = this.Reconnect();
                        if (!rst.isOK) { return rst; }

                        if (ShouldSkipThisPos(false))
                        {
                            goto skip;
                        }
                    }//end if

                    this.MoveInSrch(0);
                    searchStep = nbiotModel.publicPart.middleSearchStepSize.Value;
                    while (true)
                    {
                        ReadBLER(nbiotModel.publicPart.middlenumberofsubframesforSearch.Value, out berPrev, 10000);
                        if (berPrev >= nbiotModel.publicPart.middleBLERorTLRiskThreshold)
                        {
                            if (searchLevel + searchStep > nbiotModel.publicPart.worstEISThreshold)
                            {
                                break;
                            }
                            MoveInSrch(-searchStep);
                            break;
                        }//end if
                        this.MoveInSrch(searchStep);
                    }//end while
                }//end if

                //# === 3rd - Fine Search === #
                if (!this.IsConnected().isOK)
                {
                    rst = this.Reconnect();
                    if (!rst.isOK) { return rst; }

                    if (ShouldSkipThisPos(false))
                    {
                        goto skip;
                    }
                }//end if

                // The fine stage uses the precision step and records the last passing level in
                // sRngMin and the first failing level in sRngMax.
                searchStep = nbiotModel.publicPart.minimumSearchPrecision.Value;
                this.MoveInSrch(0);
                while (true)
                {
                    ReadBLER(nbiotModel.publicPart.maximumnumberofsubframesforSearch.Value, out berPrev, 10000);
                    if (berPrev > nbiotModel.publicPart.minimumBLERorTLRiskThreshold)
                    {
                        // If stepping back would pass the worst threshold, the result is the worst
                        // threshold itself and the remaining calculation is skipped.
                        if (searchLevel + searchStep > nbiotModel.publicPart.worstEISThreshold)
                        {
                            sens = nbiotModel.publicPart.worstEISThreshold.Value;
                            goto skip;
                        }//end if
                        sRngMax = searchLevel;
                        break;
                    }//end if
                    sRngMin = searchLevel;
                    this.MoveInSrch(searchStep);
                }//end while

                // Half the gap between the last pass and the first fail, used only when tail
                // interpolation is allowed and at least one pass was seen. For example, a pass at
                // -104.0 and a fail at -104.5 give (-104.5+104.0)/2 = -0.25.
                sRngDt = (nbiotModel.publicPart.eisTailAllowed.Value && Utils.NE(sRngMin, NeedFix)) ? (sRngMax - sRngMin) / 2 : 0;
                if (!is75)
                {
                    // The edge power from GetEisEdgePwr is shifted by that half-gap.
                    sens = GetEisEdgePwr() + sRngDt;
                }//end if
                else
                {
                    sens = maxValue;
                }//end if
        // All exits, including the reconnect-skip paths, land here: the cell goes back to the
        // start level (or rpciTopLevel in RPCI mode) and the step goes back to the rough size.
        skip:   SetCTSTxPower(this.useRpciSpeedUp ? this.rpciTopLevel : this.searchStartLevel);
                this.searchLevel = this.searchStartLevel;
                searchStep = this.nbiotModel.publicPart.maximumSearchStepSize.Value;
                // The result is rounded to two decimals away from zero (-104.125 becomes -104.13),
                // or becomes NeedFix when the position is to be skipped.
                sens = ShouldSkipThisPos(true) ? NeedFix : Math.Round(sens, 2, MidpointRounding.AwayFromZero);
                rst.isOK = true;
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end FindSensBySrch

        /// <summary>
        /// Sets the sample count, then makes up to three measurement attempts. timeOut is shared
        /// across all attempts, so the default 10000 allows about 20 half-second state polls in
        /// total, not per attempt.
        /// </summary>
        private ReturnInfo ReadBLER(int bpfNum, out double bler1tput, int timeOut = 10000)
        {
            ReturnInfo rst = new ReturnInfo(false);
            int iCnt = 0;
            int rsp = 0;
            bler1tput = NeedFix;
            string rcvInfo = string.Empty;
            string[] rstArray = null;

            // Initialize measure
            this.gpib.Control("CONFigure:NIOT:SIGN:BLER:SAMPles {0}", new object[] { bpfNum });

            while (iCnt++ < 3)
            {
                this.gpib.Control("INITiate:NIOT:SIGN:BLER");

                // Get measure state and wait for complete.
                do
                {
                    CommonFunction.DoBusyWait(500);
                    timeOut -= 500;
                    // Leaves the poll as soon as the state reads RDY; otherwise a timeout ends the
                    // method with a failure.
                    if (this.gpib.Decide("FETCh:NIOT:SIGN:BLER:STATe?", "RDY"))
                    {
                        break;
                    }//end if
                    if (timeOut <= 0)
                    {
                        rsp = 6;
                        rst.isOK = false;
                        rst.message = "Time out to query BLER STATe";
                        return rst;
                    }//end if
                } while (timeOut > 0);

                // Get measure result.
                rcvInfo = QueryDeviceData("Failed to measure Rx.", "MsrBER?");
                rstArray = rcvInfo.Split(',');
                // The first field is the reliability (102 if unparsable); the value column depends
                // on isBLER. An exception from the indexing here reaches the caller's catch.
                rsp = Utils.StrParseInt(rstArray[0], 102);
                bler1tput = Utils.StrParseDouble(rstArray[this.isBLER ? CMW270NBiot.IdxBLER : CMW270NBiot.IdxTPut], NeedFix);
                if (ParseReliability(rsp) != Reliability.OK)
                {
                    bool b;
                    this.CorrectUplink(out b);
                    // A retry is allowed only on the first attempt, when correction is not forced
                    // and CorrectUplink settled; otherwise the reading is fixed up and the loop
                    // ends.
                    if (this.forceFineUplink || iCnt > 1 || !b)
                    {
                        LogHelper.Test(LogLevel.Error, string.Format("NB-IOT RSCMW270 ReadBLER() Failed with reliability = {0}.", rsp), LogDisplay.Log);
                        if (Utils.SE(bler1tput, NeedFix, 1e-6))
                        {
                            // A missing value counts as total failure: 100 % BLER, or 0 %
                            // throughput, which becomes 100 % error on the next line.
                            bler1tput = this.isBLER ? 100.0 : 0.0;
                        }
                        // The method still returns failure after this break, but bler1tput now
                        // holds an error percentage that callers can compare.
                        bler1tput = this.isBLER ? bler1tput : 100 - bler1tput;
                        break;
                    }//end if
                }
                else
                {
                    if (Utils.NE(bler1tput, NeedFix))
                    {
                        if (!isBLER)
                        {
                            // Throughput is converted to an error percentage, so 97.5 becomes 2.5.
                            bler1tput = 100 - bler1tput;
                        }//end if
                        LogHelper.Test(LogLevel.Info, $"BLER = {bler1tput}%", LogDisplay.Log);//display
                        rst.isOK = true;
                        return rst;
                    }//end if
                    // A good reliability with an unparsable value also ends with failure, without
                    // retrying.
                    rst.isOK = false;
                    rst.message = string.Format("NB ReadBLER() Failed with reliability {0}.", rsp);
                    return rst;
                }//end if
            }//end while
            rst.isOK = false;
            rst.message = "NB BLER was NaN for 3 times.";
            return rst;
        }//end ReadBLER

        /// <summary>
        /// Adjusts the expected nominal power until the uplink reading is reliable. The pass
        /// counter i starts at enpStpInit and shrinks each pass, so it serves as both the
        /// remaining-pass count and the step size. rlt reports whether a usable power was obtained,
        /// which in the out-of-sync case can be true alongside a failed result.
        /// </summary>
        private ReturnInfo CorrectUplinkStatus(out int reliability, out double power, out bool rlt)
        {
            rlt = false;
            ReturnInfo rst = new ReturnInfo(false);
            int i = this.enpStpInit + 1;
            int j = 0;
            int k = 0;
            double num2 = 0.0;
            Reliability rel = Reliability.OK;
            reliability = 0;
            power = NeedFix;
            // With enpStpInit 0 the loop never runs and the method reports failure.
            while (--i > 0)
            {
                rst = MeasUETxOnce(out power, out reliability);
                if (!rst.isOK) { return rst; }

                rel = ParseReliability(reliability);
                switch (rel)
                {
                    case Reliability.OK:
                        rlt = true;
                        rst.isOK = true;
                        return rst;
                    case Reliability.UD:
                        // The offsets are applied to the unchanged field enp, so they do not
                        // accumulate. With enp 20 and enpStpInit 7, successive UD replies set 13,
                        // then 14, then 15.
                        this.SetENP(this.enp - i);
                        j = 0;
                        break;
                    case Reliability.OD:
                        this.SetENP(this.enp + i);
                        j = 0;
                        break;
                    // Out-of-sync replies do not use up a pass (i++ undoes the decrement) and are
                    // counted only while consecutive, since UD and OD reset j. The fourth in a row
                    // ends the method.
                    case Reliability.OoS:
                        if (++j > 3)
                        {
                            rlt = this.omitOoS;
                            // With omitOoS, the power is the average of the three earlier
                            // out-of-sync readings: each is converted with Utils.LogToReal, summed
                            // and divided by k, then converted back with Utils.RealToLog.
                            power = rlt ? Utils.RealToLog(num2 / k, 10.0) : NeedFix;
                            rst.isOK = false;
                            rst.message = "Uplink correction failed，Reliability is out of sync";
                            return rst;
                        }//end if
                        num2 += Utils.LogToReal(power, 10.0);
                        k++;
                        i++;
                        break;
                    // Any other reliability aborts at once with the NeedFix power.
                    default:
                        power = NeedFix;
                        rst.isOK = false;
                        rst.message = string.Format("Uplink correction failed， unknown Reliability = {0}", reliability);
                        return rst;
                }//end switch
            }//end while
            rlt = false;
            rst.isOK = false;
            rst.message = "Uplink correction failed.";
            return rst;
        }//end CorrectUplinkStatus

        /// <summary>
        /// Wraps CorrectUplinkStatus and restores the default ENP whenever correction did not
        /// settle, so a failed correction does not leave a stepped ENP behind.
        /// </summary>
        private ReturnInfo CorrectUplink(out bool rlt)
        {
            int i;
            double j;
            ReturnInfo rst = this.CorrectUplinkStatus(out i, out j, out rlt);
            if (!rlt)
            {
                this.SetENP(this.defaultEnp);
            }
            return rst;
        }//end CorrectUplink

        /// <summary>
        /// Polls the call state. On the first ATT it originates a call and allows up to nine
        /// one-second waits while the state stays transient. Before that, timeout is 0, so any
        /// non-ATT state ends the loop immediately. rlt ends true only for CEST, and the result
        /// itself is always success.
        /// </summary>
        private ReturnInfo IsConnected(out string state, out bool rlt)
        {
            ReturnInfo rst = new ReturnInfo(false);
            bool flg = true;
            int timeout = 0;
            while (true)
            {
                rlt = this.gpib.Collect<String>(this.GetCmd(FunctionCMD.CALL_STATE.ToString()), out state);
                if (flg && state.Trim().ToUpper() == Cell.ATT.ToString())
                {
                    this.StartCall();
                    flg = false;
                    timeout = 10;
                    CommonFunction.DoBusyWait(1000);
                }
                else if (--timeout > 0 && IsTransientState(state))
                {
                    CommonFunction.DoBusyWait(1000);
                }
                else
                {
                    rlt = (state == Cell.CEST.ToString()) ? true : false;
                    rst.isOK = true;
                    return rst;
                }//end if
            }//end while
        }//end IsConnected

        private bool IsTransientState(string state)
        {
            // Case-insensitive; null becomes empty, so a missing state counts as transient.
            state = state?.ToUpper() ?? string.Empty;
            return !((state == Cell.ON.ToString()) || (state == Cell.OFF.ToString()) || (state == Cell.ATT.ToString()) || (state == Cell.CEST.ToString()));
        }

        /// <summary>
        /// judge signal status on or off.
        /// </summary>
        /// <returns></returns>
        public ReturnInfo IsTransientState(out string state, out bool rlt)
        {
            // Queries the call state once. rlt is true when the state is not ON, OFF, ATT or CEST;
            // a failed query returns failure with rlt false.
            ReturnInfo rst = new ReturnInfo(true);
            state = string.Empty;
            rlt = false;
            try
            {
                rst.isOK = this.gpib.Collect<string>(this.GetCmd(FunctionCMD.CALL_STATE.ToString()), out state);
                if (!rst.isOK)
                {
                    rst.message = "Failed to query transient state.";
                    return rst;
                }

                rlt = IsTransientState(state);
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end IsTransientState

        private ReturnInfo Wait4Signaling()
        {
            ReturnInfo rst = new ReturnInfo(false);
            int n = 2000;
            // Polls every 2 s, allowing callTmt/2000 polls but at least 10. For example, callTmt
            // 60000 gives 30 polls (about 60 s), and 10000 gives 10 polls (about 20 s).
            int t = Math.Max(10, this.callTmt / n);
            bool rlt;
            string status;
            rst = this.IsTransientState(out status, out rlt);
            if (!rst.isOK) { return rst; }
            while (rlt && t-- > 0)
            {
                CommonFunction.DoBusyWait(n);
                rst = this.IsTransientState(out status, out rlt);
                if (!rst.isOK) { return rst; }
            }//end while
            // Still transient after the budget means the cell cannot page yet, so OptimizePage
            // stops before changing the power.
            if (rlt)
            {
                rst.isOK = false;
                rst.message = "cannot page yet, settings may be wrong.";
                return rst;
            }
            rst.isOK = true;
            return rst;
        }//end Wait4Signaling

        private ReturnInfo SetENPMode(string mode)
        {
            ReturnInfo rst = new ReturnInfo(true);
            try
            {
                // Only "ULPC" (in any case) is kept; null and every other value become "MAN".
                if ((mode = mode?.ToUpper()) != "ULPC")
                {
                    mode = "MAN";
                }
                this.gpib.Control(this.GetCmd("ENPMode"), new object[]{ mode });
                // The margin only matters in manual mode, so it is written only then, from
                // enpMrgn.
                if (mode == "MAN")
                {
                    this.gpib.Control(this.GetCmd("ENPMrgn"), new object[]{ this.enpMrgn });
                }//end if
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end SetENPMode

        /// <summary>
        /// Makes up to six passes: reconnect if needed, optionally skip the position, then run the
        /// uplink correction. A failure that did not settle returns at once, and a settled result,
        /// including the averaged out-of-sync case, leaves the loop. The default ENP is restored
        /// before returning.
        /// </summary>
        private ReturnInfo GetEirp(out double eirp)
        {
            eirp = NeedFix;
            ReturnInfo rst = new ReturnInfo(false);
            try
            {
                int i = 6;
                int j = 0;
                bool rlt = false;
                while (i-- > 0)
                {
                    if (!this.IsConnected().isOK)
                    {
                        rst = this.Reconnect();
                        if (!rst.isOK) { return rst; }

                        if (ShouldSkipThisPos(true))
                        {
                            this.SetENP(this.defaultEnp);
                            eirp = NeedFix;
                            rst.isOK = true;
                            return rst;
                        }
                    }//end if
                    rst = this.CorrectUplinkStatus(out j, out eirp, out rlt);
                    if (!rst.isOK && !rlt) { return rst; }

                    if (rlt)
                    {
                        break;
                    }//end if
                }//end while
                // A non-zero reliability code is logged as a warning through ResolveReliability,
                // but the result is still reported as success.
                if (j != 0)
                {
                    LogHelper.Test(LogLevel.Warn, ResolveReliability(ParseReliability(j).ToString()) ?? "", LogDisplay.Log);
                }//end if
                this.SetENP(this.defaultEnp);
                // A value within 1e-6 of the NeedFix marker is snapped to exactly that marker, so
                // callers can test it by equality.
                eirp = Utils.SE(eirp, NeedFix, 1e-6) ? NeedFix : eirp;
                rst.isOK = true;
            }//end try
            catch (Exception e)
            {
                rst.isOK = false;
                rst.message = e.Message + e.StackTrace;
            }//end catch
            return rst;
        }//end GetEirp

        /// <summary>
        /// Moves the search level by subtracting the step and sends it. SetCTSTxPower clamps what
        /// is sent, but searchLevel itself is not clamped, so it can move past dlMin while the
        /// instrument stays at the limit.
        /// </summary>
        private void MoveInSrch(double step)
        {
            this.searchLevel -= step;
            LogHelper.Test(LogLevel.Info, $"Set Tx Power = {this.searchLevel}", LogDisplay.Log);//display
            this.SetCTSTxPower(this.searchLevel);
        }//end MoveInSrch

        /// <summary>
        /// Returns 0 for every frequency and test mode.
        /// </summary>
        private double GetPathloss(double freq, TestMode tMode)
        {
            return 0.0;
        }//end GetPathloss

        /// <summary>
        /// Follows: Decide means [From] to [To].
        /// </summary>
        /// <param name="ulMode"></param>
        /// <returns></returns>
        private string DecideULMode(string ulMode)
        {
            // Case-insensitive; any unknown name becomes "MAXP".
            switch (ulMode.ToLower())
            {
                case "maxpower":
                    return "MAXP";
                case "cloop":
                    return "CLO";
                case "minpower":
                    return "MINP";
                case "constant":
                    return "CONS";
                case "single":
                    return "SING";
                case "udsingle":
                    return "UDS";
                case "udcontinuous":
                    return "UDC";
                case "alt0":
                    return "ALT0";
            }//end switch
            return "MAXP";
        }//end DecideULMode

        private string DecideModulation(bool isUplink, string mod)
        {
            // Matched after upper-casing, so "16-qam" gives "Q16". Unknown names give QPSK.
            switch (mod.ToUpper())
            {
                case "16-QAM":
                    return "Q16";
                case "64-QAM":
                    return isUplink ? "QPSK" : "Q64";
                default:
                    return "QPSK";
            }//end switch
        }//end DecideModulation

        /// <summary>
        /// Allowed TBS ranges: uplink Q16 10–26 (else 10); uplink QPSK 0–10 (else 6); downlink Q64
        /// 15–26 (else 15); downlink Q16 9–15 (else 9); downlink QPSK 0–9 (else 5). For example,
        /// downlink Q64 with TBS 5 becomes 15.
        /// </summary>
        private int FitTBS(bool isUplink, string modulation, int tbs)
        {
            if (isUplink)
            {
                switch (modulation)
                {
                    case "Q16":
                        if (tbs < 10 || tbs > 26)
                        {
                            return 10;
                        }//end if
                        break;
                    default:
                        if (tbs < 0 || tbs > 10)
                        {
                            return 6;
                        }//end if
                        break;
                }//end switch
                return tbs;
            }
            switch (modulation)
            {
                case "Q64":
                    if (tbs < 15 || tbs > 26)
                    {
                        return 15;
                    }//end if
                    break;
                case "Q16":
                    if (tbs < 9 || tbs > 15)
                    {
                        return 9;
                    }//end if
                    break;
                default:
                    if (tbs < 0 || tbs > 9)
                    {
                        return 5;
                    }//end if
                    break;
            }//end switch
            return tbs;
        }//end FitTBS

        private string DecideScheduleType(string st)
        {
            // Only exactly "RMC" is kept. "UDTT" in any case, or any text containing "tti" such as
            // "TTI-based", gives "UDTT", and everything else gives "UDCH". A null value reaches
            // the default branch and throws on ToUpper.
            switch (st)
            {
                case "RMC":
                    return "RMC";
                default:
                    return (st.ToUpper() == "UDTT" || st.ToLower().Contains("tti")) ? "UDTT" : "UDCH";
            }//end switch
        }//end

        private string DecideAdditionalSpectrumEmission(string ns)
        {
            return string.IsNullOrEmpty(ns) ? "NS01" : ns.ToUpper().Replace("_", string.Empty);
        }

        /// <summary>
        /// Get ul_Subframe which is depended on TDD config
        /// </summary>
        /// <returns></returns>
        private List<int> DecideULSubframes(int tddCfg)
        {
            // FDD uses all ten subframes. TDD uses the uplink subframes of the given
            // configuration, and values outside 0–6 fall back to the configuration 1 list,
            // although GetPara's clamping keeps them in range.
            if (this.isFDD) return new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            switch (tddCfg)
            {
                case 0:
                    return new List<int>() { 2, 3, 4, 7, 8, 9 };
                case 1:
                    return new List<int>() { 2, 3, 7, 8 };
                case 2:
                    return new List<int>() { 2, 7 };
                case 3:
                    return new List<int>() { 2, 3, 4 };
                case 4:
                    return new List<int>() { 2, 3 };
                case 5:
                    return new List<int>() { 2 };
                case 6:
                    return new List<int>() { 2, 3, 4, 7, 8 };
                default:
                    return new List<int>() { 2, 3, 7, 8 };
            }//end switch
        }//end function

        /// <summary>
        /// Get Dl-SubframeforSpecial_16 which is depended on TDD config
        /// </summary>
        /// <returns></returns>
        private List<int> DecideDLSubframes(int tddCfg)
        {
            // FDD uses all ten subframes. For TDD, configurations 3, 4 and 5 have only subframe 1
            // in this list, and all others have 1 and 6.
            if (this.isFDD) return new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            switch (tddCfg)
            {
                case 3:
                case 4:
                case 5:
                    return new List<int>() { 1 };
                default:
                    return new List<int>() { 1, 6 };
            }//end switch
        }//end function

        // Disclaim: Only Set if current value is different than the job.
        private void SetProber<T>(string cmdStr, T para, bool needCellOff = false)
        {
            // Null or blank values are skipped, so an unset configuration value leaves the
            // instrument as it is. The query is the command plus "?" and the write is the command
            // plus " {0}", for example "...CELL:MCC?" and "...CELL:MCC {0}".
            if (para == null || string.IsNullOrWhiteSpace(para.ToString()))
                return;
            string cmdQuery = cmdStr + "?";
            cmdStr += " {0}";
            this.SetProber<T>(cmdQuery, cmdStr, para, needCellOff);
        }//end SetProber

        // Disclaim: Only Set if current value is different than the job.
        private void SetProber<T>(string cmdQuery, string cmdStr, T para, bool needCellOff = false)
        {
            if (para == null || string.IsNullOrWhiteSpace(para.ToString()))
                return;

            // The read-back is parsed as T and compared with Equals, so for strings a reply that
            // differs only in letter case still counts as different and is rewritten. The success
            // flag of the read is not checked.
            bool bOk = this.gpib.Collect(cmdQuery, out T curVal);
            if (!curVal.Equals(para))
            {
                // Cell-affecting settings turn signalling off before writing; SetCommPara turns it
                // back on at the end.
                if (needCellOff)
                    this.TurnOffSignal();

                string cmd = string.Format(cmdStr, para);
                this.gpib.Control(cmd);
            }//end if
        }//end SetProber

        /// <summary>
        /// For TIS
        /// </summary>
        /// <param name="power"></param>
        private double InitTISAmplitude(double power)
        {
            // The initial search level must lie between dlMin and the measurement level nrsEPRE;
            // outside that range it becomes nrsEPRE. With dlMin -145.79 and nrsEPRE -85, a request
            // of -60 becomes -85 while -100 is kept, and the same value becomes rpciTopLevel.
            power = Utils.CheckRange<double>(power, this.dlMin, nbiotModel.publicPart.nrsEPRE.Value, nbiotModel.publicPart.nrsEPRE.Value);
            this.rpciTopLevel = power;
            return power;
        }//end InitTISAmplitude
    }//end class CMW270NBiot
}//end namespace
