/*
 * Holds the settings this WLAN tester class works from and the routines that configure PER
 * measurement, check the call state and search for receive sensitivity. SetPerDataRate turns a
 * WifiDataRate into instrument commands sent through gpib.Control, using signalNum, guardInterval
 * and the band from wifiModel. IsIdle, IsReady2Call and IsTransientState read the CALL_STATE
 * query, and ToConnectDUT loops on IsConnected until the user confirms or cancels. FindSensBySrch
 * lowers the tester's transmit power in coarse, middle and fine stages through MoveInSrch, reading
 * PER at each level. It shares searchPower, middleSearchStepSize and the limits with the rest of
 * the class.
 */
using System;
using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    public partial class CMW270WIFI : CMW270Base, GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.IMeterCMW270WIFI
    {
        /// <summary>
        /// The field throughFromIperfOrThrough holds one of these names as a string, "Through" by
        /// default.
        /// </summary>
        public enum ThroughFromIperfOrThrough { Iperf, Through }

        /// <summary>
        /// Inserted as the n in every "SIGN{n}" command that SetPerDataRate builds.
        /// </summary>
        int signalNum = 1;
        private bool isSweepMode = true;
        string rxFormat = "HESBursts";
        string dataRate = "MCS0";
        string rateRestriction = "ON";
        string perCodeRate = "MCS";
        string perFormat = "HES";
        string FDACRxConnector = "R11C";
        string FDACTxConnector = "R12C";
        int uplinkChannel = 0;
        double uplinkFrequency = 0;
        int downlinkChannel = 0;
        double downlinkFrequency = 0;
        int pingTimeout = 3;
        double throughputIntervalTime = 1;
        int throughputCount = 1;
        int fullThroughput = 0;
        /// <summary>
        /// Settings from here to the end of the field list are not read by the methods below,
        /// except those noted individually.
        /// </summary>
        int reGetMax = 2;

        private bool ConnectionShowMessage = false;

        private bool ReceiveMsgFlag = true;

        public int iperf_pConnections = 1;
        public int iperf_pSize = 1500;

        public bool iperf_connected = false;
        public int iperf_time = 10;
        public int iperf_time0 = 10;
        public string iperf_type = "iperf2";
        public int iperf_windowsize = 128;
        public string iperf_port = "5001";
        public string iperf_tcp_udp = "TCP";
        public string iperf_up_down = "Uplink";
        public System.Collections.Generic.List<int> listTP = new System.Collections.Generic.List<int>();
        //iperf3
        public int iperf_bitRate = 2000000;//0~2000000
        public int iperf_bitRateCoff = 1000;
        public string iperf_bitRateUnit = "K"; //K,M,G

        //iperf双周
        public bool iperf_isDualTest = false;

        public double powerThresholdRatio = 50;
        public double perThreshold = 50;
        public double powerStep = 1.0;
        public bool communicationFlag = false;

        string iperf_useUDP = "";
        string iperf_cmw_type = "IPERf";

        string iperf_strBitRate = "";

        int iperf_interval = 1;

        string dutIp = "172.22.1.100";
        /// <summary>
        /// Holds the enum name as text, so code comparing against it must use
        /// ThroughFromIperfOrThrough.X.ToString() rather than the enum value.
        /// </summary>
        string throughFromIperfOrThrough = ThroughFromIperfOrThrough.Through.ToString();
        string wifiStan = "BDSSs";
        string connectStan = "BSTD";
        string wifiBand = "B24Ghz";
        WifiDataRate dataRateTrpTag = WifiDataRate.C55Mbits;
        WifiDataRate dataRateTisTag = WifiDataRate.C55Mbits;
        string DSSSorOFMD = "OFDM";
        bool isPerAck = false;
        /// <summary>
        /// Used as the lower bound that InitTISAmplitude passes to CheckRange for the start
        /// amplitude.
        /// </summary>
        double dlMin = -120;
        double dlMax = -16;
        bool SmartTestEnable = false;
        bool isAlter = false;
        string ampStage = "Stage1";
        int eirpTrgTimeOutCnt = 0;
        int ttDelay = 3000;
        int stDelay = 3000;
        /// <summary>
        /// The 3 only presizes the list's storage; the list starts with no test modes in it.
        /// </summary>
        List<CMW270Enum.TestMode> more = new List<CMW270Enum.TestMode>(3);
        double conductPower = 16.0;
        int smartPnt = 2;
        bool standAlone = false;
        bool earlyDecide = true;
        int eirpDelay = 0;
        int eisDelay = 200;
        int eisDelay1 = 200;
        int eirpEat = 0;
        private int measurePowerCnt = 1;
        double eisBackGap = 10.0;
        bool trgModeFR = true;
        bool mfrEnable = false;
        bool dfrEnable = false;
        bool modFilter = false;
        double enpTrpDft = 30.0;
        double enpTisDft = 30.0;
        bool disStaDataRate = false;
        string rxPortCpy = "";
        string txPortCpy = "";
        bool initPlDelta = true;
        /// <summary>
        /// These channel-keyed tables take the shape GetPathlossDelta fills: the key is the channel
        /// number as a string, the value a delta or smoothed pathloss in the same units GetPathloss
        /// returns.
        /// </summary>
        Dictionary<string, double> plTrpDeltaSet = new Dictionary<string, double>();
        Dictionary<string, double> plTrpSmooth = new Dictionary<string, double>();
        Dictionary<string, double> plTisDeltaSet = new Dictionary<string, double>();
        Dictionary<string, double> plTisSmooth = new Dictionary<string, double>();
        Dictionary<string, double> ampDeltaSet = new Dictionary<string, double>();
        Dictionary<string, double> ampSmooth = new Dictionary<string, double>();
        bool useDau = false;
        bool rateAuto = false;
        bool checkConn = true;
        int eisTestTimes = 3;
        /// <summary>
        /// Appended as the last field of every PER:FDEF command; DecideGuardInterval_Base yields
        /// the SHORt or LONG values used there.
        /// </summary>
        string guardInterval = string.Empty;
        /// <summary>
        /// When true, CalcPathlossDelta averages pathloss across the channel bandwidth instead of
        /// taking the single centre-frequency value.
        /// </summary>
        bool smthPl = false;
        bool twoPortAmp = true;
        double rpciSafeGap = 1.0;
        bool doubtValue = false;
        bool skipSignal = false;
        bool autoSkipWorstEis = true;
        double ampAtNon0Ber = 0.0;
        double ampAtSensBest = 0.0;
        /// <summary>
        /// Gates IsBLERMeet; while false that method always reports false.
        /// </summary>
        bool eisEdgeRng = false;
        double lostEdge = 98.89;
        double stopEdge = 101;

        /// <summary>
        /// Sends the PER data-rate settings for dRate and reports success, or returns isOK false
        /// with a message for an unlisted rate. For a rate in the default branch no command is sent
        /// at all.
        /// </summary>
        protected ReturnInfo SetPerDataRate(WifiDataRate dRate)
        {
            var ar = new ReturnInfo();
            // The frame-format word for MCS rates: HTM unless the band name contains 802.11ac
            // (VHT) or 802.11ax (HES). The ac test runs first, so a name containing both gives
            // VHT.
            string chBandWidth = "HTM";
            if (wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
            {
                chBandWidth = "VHT";
            }
            else if (wifiModel.publicPart.band.bandNum.Contains("802.11ax"))
            {
                chBandWidth = "HES";
            }
            switch (dRate)
            {
                // Legacy rates always use NHT at 20 MHz and ignore the band; with signalNum 1 and
                // guardInterval LONG, D1MBit sends "CONFigure:WLAN:SIGN1:PER:FDEF
                // NHT,BW20,D1MBit,LONG".
                case WifiDataRate.D1MBit:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate D1MBit");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,D1MBit,{guardInterval}");
                    break;
                case WifiDataRate.D2MBits:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate D2MBits");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,D2MBits,{guardInterval}");
                    break;
                case WifiDataRate.C55Mbits:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate C55Mbits");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,C55Mbits,{guardInterval}");
                    break;
                case WifiDataRate.C11Mbits:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate C11Mbits");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,C11Mbits,{guardInterval}");
                    break;
                case WifiDataRate.BR12:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate BR12");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,BR12,{guardInterval}");
                    break;
                case WifiDataRate.BR34:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate BR34");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,BR34,{guardInterval}");
                    break;
                case WifiDataRate.QR12:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate QR12");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,QR12,{guardInterval}");
                    break;
                case WifiDataRate.QR34:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate QR34");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,QR34,{guardInterval}");
                    break;
                case WifiDataRate.Q1M12:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate Q1M12");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,Q1M12,{guardInterval}");
                    break;
                case WifiDataRate.Q1M34:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate Q1M34");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,Q1M34,{guardInterval}");
                    break;
                case WifiDataRate.Q6M23:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate Q6M23");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,Q6M23,{guardInterval}");
                    break;
                case WifiDataRate.Q6M34:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate Q6M34");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:FDEF NHT,BW20,Q6M34,{guardInterval}");
                    break;
                // MCS0 sends the MCRate value "MCS", not "MCS0", while its FDEF also uses "MCS".
                case WifiDataRate.MCS0:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate MCS");
                    // Only SIGN{signalNum} is interpolated; the {0},{1},{2} text is passed as a
                    // format string to Control together with chBandWidth, the operation channel
                    // width and guardInterval.
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS1:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate MCS1");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS1,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS2:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate MCS2");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS2,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS3:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate MCS3");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS3,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS4:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate MCS4");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS4,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS5:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate MCS5");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS5,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS6:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate MCS6");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS6,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS7:
                // MCS07, MCS08 and MCS09 are aliases that produce exactly the same commands as
                // MCS7, MCS8 and MCS9.
                case WifiDataRate.MCS07:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:MCRate MCS7");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS7,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS8:
                case WifiDataRate.MCS08:
                    // From MCS8 upward only the FDEF command is sent; the MCRate setting is left
                    // at whatever it was before.
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS8,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS9:
                case WifiDataRate.MCS09:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS9,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS10:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS10,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS11:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS11,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS12:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS12,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS13:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS13,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS14:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS14,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                case WifiDataRate.MCS15:
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS15,{2}", chBandWidth, wifiModel.publicPart.operationChannelWidth, guardInterval);
                    break;
                default:
                    ar.isOK = false;
                    ar.message = "Wifi Per dataRate is error";
                    return ar;
            }
            ar.isOK = true;
            return ar;
        }

        /// <summary>
        /// For each channel in chnList, computes the pathloss delta and smoothed pathloss and
        /// stores them under the channel number string. An existing key is never overwritten, so a
        /// table must be cleared before it can take new values for that channel.
        /// </summary>
        private void GetPathlossDelta(ref Dictionary<string, double> plDlts, ref Dictionary<string, double> plSmth, CMW270Enum.TestMode tm)
        {
            double plDelta = 0.0;
            double plSmthed = 0.0;
            string chStr = "";
            var chnList = new List<Tuple<int, double>>();
            foreach (var chnFreq in chnList)
            {
                // Item2 of each tuple is the frequency handed to CalcPathlossDelta; Item1 becomes
                // the key.
                plDelta = CalcPathlossDelta(chnFreq.Item2, Convert.ToInt32(wifiModel.publicPart.operationChannelWidth), tm, out plSmthed);
                chStr = chnFreq.Item1.ToString();
                if (!plDlts.ContainsKey(chStr)) plDlts.Add(chStr, plDelta);
                if (!plSmth.ContainsKey(chStr)) plSmth.Add(chStr, plSmthed);
            }
        }

        /// <summary>
        /// Returns how far the bandwidth-averaged pathloss differs from the centre-frequency
        /// pathloss, and gives the averaged value through plSmthed. With smthPl false the two are
        /// equal, so the delta is 0 and plSmthed is the plain pathloss.
        /// </summary>
        private double CalcPathlossDelta(double ulChFreq, int bw, CMW270Enum.TestMode tm, out double plSmthed)
        {
            int cnt = 0;
            double pl = 0.0;
            double plClr = 0.0;
            double pl_min = 0.0;
            double pl_max = 0.0;
            double bwHalf = 0.0;
            double plSum = 0.0;

            pl = plClr = GetPathloss(ulChFreq, tm);
            if (smthPl)
            {
                // bw / 2 is integer division before the cast, so an odd width such as 5 gives 2.0,
                // not 2.5.
                bwHalf = (double)(bw / 2);
                pl_min = ulChFreq - bwHalf;
                pl_max = ulChFreq + bwHalf;
                // Number of sample points across the band, ends included. For example, 2412 with
                // bw 20 spans 2402 to 2422; with a SmthPlStep of 5 that gives floor(20/5)+1 = 5
                // samples.
                cnt = (int)Math.Floor((pl_max - pl_min) / SmthPlStep) + 1;
                if (cnt != 0)
                {
                    // Each sample passes through Utils.LogToReal before summing, and the mean goes
                    // back through Utils.RealToLog, so the average is taken in that converted
                    // domain, not on the raw values.
                    for (int i = 0; i < cnt; i++)
                        plSum += GARDENOR.TelriTro.Algorithm.Common.Utils.LogToReal(GetPathloss(pl_min + i * SmthPlStep, tm), 10.0);
                    pl = GARDENOR.TelriTro.Algorithm.Common.Utils.RealToLog(plSum / cnt, 10.0);
                }
            }
            plSmthed = pl;
            return (pl - plClr);
        }

        private double GetPathloss(double freq, CMW270Enum.TestMode tMode)
        {
            return 0;
        }

        /// <summary>
        /// Maps a guard-interval text to an instrument keyword: "0.4" gives SHORt and any other
        /// value gives LONG. A null ptype throws at ToUpper.
        /// </summary>
        private string DecideGuardInterval_Base(string ptype)
        {
            switch (ptype.ToUpper())
            {
                case "0.4":
                    return "SHORt";
                case "0.8":
                    return "LONG";
                default:
                    return "LONG";
            }
        }

        /// <summary>
        /// Queries CALL_STATE and sets checkRlt true only for ON or SYNC, compared after
        /// upper-casing. If the query fails, isOK is false and state is left as the query returned
        /// it, not upper-cased.
        /// </summary>
        private ReturnInfo IsIdle(out string state, out bool checkRlt)
        {
            ReturnInfo ar = new ReturnInfo();
            checkRlt = false;
            bool isOK = gpib.Collect<string>(GetCmd(CMW270Enum.FunctionCMD.CALL_STATE.ToString()), out state, out string msg);
            if (!isOK)
            {
                ar.isOK = false;
                ar.message = "Failed to query IDLE.";
                return ar;
            }
            // A null reply becomes an empty string so the comparisons below cannot throw.
            state = state != null ? state.ToUpper() : string.Empty;
            if (state == "ON" || state == "SYNC") checkRlt = true;
            ar.isOK = true;
            return ar;
        }

        /// <summary>
        /// The ReturnInfo from IsIdle is discarded, so a failed query just yields checkRlt false.
        /// The decision then falls to IsAttached with whatever state text came back.
        /// </summary>
        private bool IsReady2Call(out string state)
        {
            bool checkRlt = false;
            IsIdle(out state, out checkRlt);
            return checkRlt || IsAttached(state);
        }

        /// <summary>
        /// Only ALER, PAG and REL count as transient, in any letter case; null gives false.
        /// </summary>
        private bool IsTransientState(string state)
        {
            state = state != null ? state.ToUpper() : string.Empty;
            if ("ALER" == state || "PAG" == state || "REL" == state) return true;
            return false;
        }

        /// <summary>
        /// Reads CALL_STATE itself and classifies the reply; the success flag of Collect is not
        /// checked, so a failed query is judged on whatever state holds.
        /// </summary>
        private bool IsTransientState(out string state)
        {
            string msg;
            gpib.Collect<string>(GetCmd(CMW270Enum.FunctionCMD.CALL_STATE.ToString()), out state, out msg);
            return IsTransientState(state);
        }

        /// <summary>
        /// Blocks until IsConnected reports OK. Each failed check asks ConfirmFunction, and a
        /// confirmation leads to another check, so the loop lasts as long as the user keeps
        /// confirming. A refusal, or no ConfirmFunction assigned, returns a failure whose last
        /// field is "Cancel". state is always "OK" whatever the outcome.
        /// </summary>
        public ReturnInfo ToConnectDUT(out string state)
        {
            state = "OK";
            while (!IsConnected().isOK)
            {
                if (ConfirmFunction != null)
                {
                    bool Isconfirm = ConfirmFunction("Please confirm that DUT is connected to WIFI");
                    if (!Isconfirm)
                    {
                        LogHelper.DebugSys("WIFI Test，User cancel connect to WIFI!", LogDisplay.Console);
                        return new ReturnInfo(false, 0, "Connect to WIFI failed, Test cencel", "Cancel");
                    }
                }
                else
                {
                    LogHelper.DebugSys("WIFI Test，No assign confirm function!", LogDisplay.Console);
                    return new ReturnInfo(false, 0, "Connect to WIFI failed, Test cencel", "Cancel");
                }
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Treats values within 1e-6 as equal, so 1.0000005 against 1.0 returns true even though it
        /// is not strictly greater.
        /// </summary>
        public bool GreateThanEqual(double value1, double value2)
        {
            if (StrictlEqual(value1, value2, 1.0E-06)) return true;
            else return value1 > value2;
        }

        /// <summary>
        /// Two NaNs count as equal and a single NaN never does; equal infinities match through the
        /// == test before the subtraction. Otherwise the values must differ by less than precision.
        /// </summary>
        public bool StrictlEqual(double value1, double value2, double precision = 1.0E-06)
        {
            if (double.IsNaN(value1) && double.IsNaN(value2))
                return true;
            else if (value1 == value2)
                return true;
            else if (double.IsNaN(value1) || double.IsNaN(value2))
                return false;
            else return Math.Abs(value1 - value2) < precision;
        }

        /// <summary>
        /// Rounds to one decimal, away from zero, then clamps: 7.26 becomes 5.0, 2.34 becomes 2.3,
        /// and 0.54 rounds to 0.5 and is then raised to 1.0, not 0.6.
        /// </summary>
        private double InitTISAmpStep(double step)
        {
            step = Math.Round(step, 1, MidpointRounding.AwayFromZero);
            if (step > 5.0)
                step = 5.0;
            else if (step < 0.6)
                step = 1.0;
            return step;
        }

        /// <summary>
        /// Lowers searchPower by step and applies it to the tester, so a positive step weakens the
        /// signal, a negative one strengthens it and 0 re-applies the current level. For example,
        /// -40 with step 2 gives -42.
        /// </summary>
        private void MoveInSrch(double step)
        {
            searchPower -= step;
            LogHelper.Test(LogLevel.Info, string.Format("Set Tx Power = {0}", searchPower), LogDisplay.UI);
            SetCTSTxPower(searchPower);
        }

        /// <summary>
        /// True when eisEdgeRng is set and bler is within 10% of minimumPERRiskThreshold; with a
        /// threshold of 10 that is 9 to 11 inclusive.
        /// </summary>
        private bool IsBLERMeet(double bler)
        {
            if (!eisEdgeRng) return false;
            double eps = 0.1;
            if ((1.0f - eps) * wifiModel.publicPart.minimumPERRiskThreshold <= bler && (1.0f + eps) * wifiModel.publicPart.minimumPERRiskThreshold >= bler)
                return true;
            return false;
        }

        /// <summary>
        /// Searches for the power level at which PER crosses the thresholds. It starts at
        /// searchLowerLimit and lowers power in three passes with shrinking steps and growing
        /// packet counts. It returns the result through sens, NaN when skipped or on early failure.
        /// On success it restores the tester power and resets searchPower and middleSearchStepSize,
        /// so the next call starts fresh.
        /// </summary>
        private ReturnInfo FindSensBySrch(out double sens)
        {
            var ar = new ReturnInfo();
            double sensEIS = double.NaN;
            sens = double.NaN;
            try
            {
                bool float_software = false; // 按照Float软件处理退出条件
                bool skipPos = false;
                double bler = 0.0;
                double linEdgeMin = double.NaN;
                double linEdgeMax = double.NaN;
                double linEdgeRng = 0.0;
                double eisEdge = GetPathloss(downlinkFrequency, analyPort);
                double eisSens = eirpPower + eisEdge - (double)wifiModel.publicPart.externalAttCtsOut;
                searchPower = searchLowerLimit;
                middleSearchStepSize = (double)wifiModel.publicPart.maximumSearchStepSize;
                // A dropped link is re-established in sweep mode before each stage;
                // ShouldSkipThisPos then decides whether the remaining stages are skipped for this
                // position.
                if (!IsConnected().isOK)
                {
                    ar = ReconnectWithSweepMode();
                    if (!ar.isOK)
                    {
                        return ar;
                    }
                    skipPos = ShouldSkipThisPos(false);
                }
                if (!skipPos)
                {
                    // Re-applies the start power before the first read so the tester matches
                    // searchPower.
                    MoveInSrch(0.0);
                    do
                    {
                        ar = ReadBLER((int)wifiModel.publicPart.minimumnumberofPacketsforSearch, out bler);
                        if (!ar.isOK) return ar;
                        // Stopping rule shared by the first two stages. If PER fails while still
                        // within one step of searchLowerLimit, power stays put; otherwise it moves
                        // back up one step. For example, with a limit of -30 and step 5, a failure
                        // at -30 stays at -30, and a failure at -35 returns to -30.
                        if (bler > (double)wifiModel.publicPart.maximumPERRiskThreshold) //ReadBLER达到集环者特性极限，直接退出
                        {
                            if (searchPower + middleSearchStepSize > searchLowerLimit)
                            {
                                break;
                            }
                            else
                            {
                                MoveInSrch(-middleSearchStepSize);
                                break;
                            }
                        }
                        else
                            MoveInSrch(middleSearchStepSize);
                    } while (true);

                    if (!IsConnected().isOK)
                    {
                        ar = ReconnectWithSweepMode();
                        if (!ar.isOK)
                        {
                            return ar;
                        }
                        skipPos = ShouldSkipThisPos(false);
                    }
                }
                if (!skipPos)
                {
                    MoveInSrch(0.0);
                    middleSearchStepSize = (double)wifiModel.publicPart.middleSearchStepSize;
                    do
                    {
                        ar = ReadBLER((int)wifiModel.publicPart.middlenumberofPacketsforSearch, out bler);
                        if (!ar.isOK) return ar;
                        // This stage stops on PER equal to the threshold as well, while the first
                        // stage needs PER strictly above it.
                        if (bler >= wifiModel.publicPart.middlePERRiskThreshold)//ReadBLER达到集环者特性极限，直接退出
                        {
                            if (searchPower + middleSearchStepSize > searchLowerLimit)
                            {
                                break;
                            }
                            else
                            {
                                MoveInSrch(-middleSearchStepSize);
                                break;
                            }
                        }
                        else
                            MoveInSrch(middleSearchStepSize);
                    } while (true);

                    if (!IsConnected().isOK)
                    {
                        ar = ReconnectWithSweepMode();
                        if (!ar.isOK)
                        {
                            return ar;
                        }
                        skipPos = ShouldSkipThisPos(false);
                    }
                }
                if (!skipPos)
                {
                    middleSearchStepSize = (double)wifiModel.publicPart.minimumSearchStepSize;
                    MoveInSrch(0.0);
                    do
                    {
                        ar = ReadBLER((int)wifiModel.publicPart.maximumnumberofPacketsforSearch, out bler);
                        if (!ar.isOK) return ar;
                        // The fine stage never steps back. linEdgeMin keeps the last passing power
                        // and linEdgeMax the first failing one, which is the lower of the two.
                        if (bler > wifiModel.publicPart.minimumPERRiskThreshold)
                        {
                            linEdgeMax = searchPower;//上边沿
                            break;
                        }
                        else
                        {
                            linEdgeMin = searchPower;//下边沿
                            MoveInSrch(middleSearchStepSize);
                        }
                    } while (true);

                    // With rangeCnt set this is half the signed gap between the failing and
                    // passing levels, for example (-80.5 - -80) / 2 = -0.25. If the first fine
                    // read already fails, linEdgeMin is still NaN, so this offset and sensEIS
                    // become NaN.
                    linEdgeRng = rangeCnt == true ? (linEdgeMax - linEdgeMin) / 2.0 : 0.0;

                    if (!float_software)
                    {
                        sensEIS = GetEisEdgePwr() + linEdgeRng;
                    }
                    else
                    {
                        sensEIS = eisSens;
                    }
                }
                // Restores the tester to ampUpperLimit or searchLowerLimit after the search. The
                // early returns above do not reach this line and leave the power where the search
                // stopped.
                SetCTSTxPower(useAmpUpperLimit ? ampUpperLimit : searchLowerLimit);
                searchPower = searchLowerLimit;
                middleSearchStepSize = (double)wifiModel.publicPart.maximumSearchStepSize;
                // A position flagged for skipping reports NaN; otherwise the result is rounded to
                // two decimals, away from zero.
                sensEIS = ShouldSkipThisPos(true) ? double.NaN : Math.Round(sensEIS, 2, MidpointRounding.AwayFromZero);
                ar.isOK = true;
            }
            catch (Exception ex)
            {
                ar.isOK = false;
                ar.message = ex.Message + ex.StackTrace;
            }
            sens = sensEIS;
            return ar;
        }

        /// <summary>
        /// Passes the start amplitude to CheckRange with dlMin as the lower bound and txBurstPower
        /// as the third and fourth arguments. It also records txBurstPower in ampUpperLimit, which
        /// FindSensBySrch uses when restoring power.
        /// </summary>
        private double InitTISAmplitude(double power)
        {
            power = GARDENOR.TelriTro.Algorithm.Common.Utils.CheckRange(power, dlMin, (double)wifiModel.publicPart.txBurstPower, (double)wifiModel.publicPart.txBurstPower, false, false);
            ampUpperLimit = (double)wifiModel.publicPart.txBurstPower;
            return power;
        }
    }
}
