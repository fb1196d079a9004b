/*
 * Configures a CMW270 tester for WiFi signaling from a parameter model and reads EIRP or EIS
 * values back from it. InitTemplate stores the model and reads its parameters into fields. It then
 * registers SCPI command templates under string keys and runs a fixed chain of setup calls,
 * stopping at the first one whose ReturnInfo is not OK. Later instrument writes look those
 * templates up by key with GetCmd, so the registration in InitTemplatePara must happen before
 * SetBand and the other setup steps. DataCapture checks the DUT connection and tries a reconnect
 * in sweep mode before measuring a double through a generic out parameter.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    public partial class CMW270WIFI : CMW270Base, IMeterCMW270WIFI
    {
        /// <summary>
        /// Template set by InitTemplate and read by the parameter and band setup. InitTemplatePara
        /// also writes some of its fields back: data rates and the ack packet interval.
        /// </summary>
        private GARDENOR.TelriTro.HAL.Interface.DCL.Model.MeterParameterWIFI wifiModel;
        private System.Net.Sockets.Socket client;
        private Thread ThReceiveFromDut;
        private bool dauDebug = false;
        private bool checkDau = false;
        private bool testDau = false;
        private int dutServerStable = 0;
        private int reGet = 0;

        private double optPowerStep = 0.5;
        private int optPowerRange = 3;
        private double optPowerThreshold = -4.0;
        private int optPowerRange2 = 0;
        private double optPowerInit = -16.0;
        private double optPowerEnd = -4.0;
        private bool optPowerFlag = false;
        public double inputAttenuation = 0.5;

        private bool dauReconnect = false;
        private int stableTime = 3;
        private bool hasIperf = false;
        private const int IdxReli = 0;
        private const int IdxPwr = 4;
        private double rXPowerIndicator = 0;
        private const double SmthPlStep = 0.2;
        private const string AlternateMethod = "aLtErNaTeMeThOd";
        public const string SmthedPathloss = "sMtHeDpAtHlOsS";
        public const string SmthedTisPathloss = "sMtHeDpAtHlOsSTis";
        #region 對外公開介面

        /// <summary>
        /// Callback that takes a string and returns a bool; it is stored here and invoked outside
        /// the shown code.
        /// </summary>
        private Func<string, bool> ConfirmFunction { get; set; }

        /// <summary>
        /// Replaces any earlier callback without checks and reports success in every case.
        /// </summary>
        public ReturnInfo AssignConfirmFunction(Func<string, bool> confirmFunction)
        {
            this.ConfirmFunction = confirmFunction;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 為了driver wifi附加
        /// </summary>
        public ReturnInfo InitTemplate(MeterParameterWIFI wifiModel, string ulInsPort, string dlInsPort)
        {
            var ret = new ReturnInfo(false);
            // The model must be stored before InitTemplatePara, which reads every setting from it.
            this.wifiModel = wifiModel;
            this.SetPort(ulInsPort, dlInsPort);
            // Reads parameters and registers the command keys that SetBand, SetChannel and the
            // later steps send through GetCmd.
            this.InitTemplatePara();
            ret = Restart();
            if (!ret.isOK)
                return ret;
            ret = SetBand();
            if (!ret.isOK)
                return ret;
            // Only the first entry of bandDetails sets the starting channel; any further entries
            // are not used here.
            ret = SetChannel(this.wifiModel.publicPart.band.bandDetails.FirstOrDefault());
            if (!ret.isOK)
                return ret;
            ret = SetOffset();
            if (!ret.isOK)
                return ret;
            ret = SetCommPara();
            if (!ret.isOK)
                return ret;
            ret = OptimizePage();
            if (!ret.isOK)
                return ret;
            string callState;
            // The call state returned here is not used further; only the ReturnInfo decides
            // whether setup goes on.
            ret = ToConnectDUT(out callState);
            if (!ret.isOK)
                return ret;
            ret = FinishPage();
            if (!ret.isOK)
                return ret;
            // When every earlier step succeeds, the result of SetMeasPara becomes the result of
            // the whole setup.
            return SetMeasPara();
        }

        /// <summary>
        /// 由模板参数得到测试模式, 速率, 功率等设置, 并登记命令集
        /// </summary>
        private void InitTemplatePara()
        {
            // Enum.Parse matches names case-sensitively and throws ArgumentException when testType
            // names no TestMode member.
            this.testTypeMode = (CMW270Enum.TestMode)Enum.Parse(typeof(CMW270Enum.TestMode), this.wifiModel.publicPart.testType);
            GetParaB37();
            GetParaB38();
            this.signalingUnit = Utils.CastEnumStr<CMW270Enum.SU>(this.wifiModel.publicPart.signalingUint);
            this.guardInterval = DecideGuardIntervalB38(this.wifiModel.publicPart.guardInterval);

            // "5.5" is rewritten to "5" in the model itself before the enum cast, so the model
            // keeps "5" afterwards too.
            if (this.wifiModel.publicPart.trpDataRate == "5.5")
                this.wifiModel.publicPart.trpDataRate = "5";
            this.dataRateTrpTag = (WifiDataRate)Utils.CastEnumStr<WifiDataRate>(this.wifiModel.publicPart.trpDataRate);
            if (this.wifiModel.publicPart.tisDataRate == "5.5")
                this.wifiModel.publicPart.tisDataRate = "5";
            this.dataRateTisTag = (WifiDataRate)Utils.CastEnumStr<WifiDataRate>(this.wifiModel.publicPart.tisDataRate);
            // The TRP rate, not the TIS rate, becomes dataRate, which SetBand later sends as the
            // RXRATE trigger setting.
            this.dataRate = this.dataRateTrpTag.ToString();
            this.expectedNominalPower = (double)this.wifiModel.publicPart.expectedNominalPower.Value;
            // True for any value containing TRUE in any letter case, for example "true" or "True";
            // ToUpper on a null string throws NullReferenceException.
            this.modFilter = (this.wifiModel.publicPart.modulationFilterEnable.ToUpper().Contains("TRUE"));
            this.tisAmplitude = this.InitTISAmplitude((double)wifiModel.publicPart.txBurstPower.Value);
            this.isPerAck = Convert.ToBoolean(wifiModel.publicPart.ackEirp);
            // The checked interval is written back into the model, so callers that read
            // ackPacketsInterval later see the checked value.
            this.wifiModel.publicPart.ackPacketsInterval = (Utils.CheckRange(wifiModel.publicPart.ackPacketsInterval.Value, 1, 100, 20));

            // Each WLAN signaling template embeds signalNum when its string is built here, so
            // changing signalNum afterwards does not change the stored commands.
            this.InitGPIBCmdSet();
        }

        private void GetParaB38()
        {
            this.wifiStan = this.GetParaValueSafe<string>("WIFI_Standard", "AXSTd");
            this.rxFormat = this.GetParaValueSafe<string>("Rx_Format", "HESBursts");
            this.rateRestriction = this.GetParaValueSafe<string>("Rate_Restriction", "ON");
            this.wifiBand = this.GetParaValueSafe<string>("WIFI_Band", "B6GHz");
            this.perCodeRate = this.GetParaValueSafe<string>("Data_Rate_Tis", "MCS");
            this.perFormat = this.GetParaValueSafe<string>("PER_Format", "HES");
            this.FDACRxConnector = this.GetParaValueSafe<string>("FDAC_Rx_Connector", "R11C");
            this.FDACTxConnector = this.GetParaValueSafe<string>("FDAC_Tx_Connector", "R12C");
            // The converter names are cast to TXRXConverter and later passed, together with the
            // connectors, to the FLEXRFInOut command in SetBand.
            this.inputConverter = Utils.CastEnumStr<CMW270Enum.TXRXConverter>(this.GetParaValueSafe<string>("RxPortConverter", "RX1"));
            this.outputConverter = Utils.CastEnumStr<CMW270Enum.TXRXConverter>(this.GetParaValueSafe<string>("TxPortConverter", "TX1"));
        }

        private void InitGPIBCmdSet()
        {
            try
            {
                this.RgstrBasicCmds();
                //signal_ON_OFF
                this.AddCmd("Signal?", $"SOURce:WLAN:SIGN{ this.signalNum}:STATe?");
                // The {0} placeholder sits in a plain string appended after the interpolated
                // prefix; inside the interpolated part, {0} would be evaluated at once and become
                // the literal 0.
                this.AddCmd("Signal", $"SOURce:WLAN:SIGN{ this.signalNum}" + ":STATe {0}");
                this.AddCmd("SigRdy?", $"SOURce:WLAN:SIGN{ this.signalNum }:CELL:STATe:ALL?");
                this.AddCmd("RFInOut", $"ROUTe:WLAN:SIGN{ this.signalNum}" + ":SCENario:SCELl {0},{1},{2},{3}");
                this.AddCmd("RFInOut?", $"ROUTe:WLAN:SIGN{ this.signalNum}:SCENario:SCELl?");
                // With composite formatting, "0.#" keeps at most one decimal, so 12.34 becomes
                // "12.3" and 12 becomes "12".
                this.AddCmd("ENP", $"CONF:WLAN:SIGN{ this.signalNum}" + ":RFS:EPEP {0:0.#}");
                this.AddCmd("ENP?", $"CONF:WLAN:SIGN{ this.signalNum}:RFS:EPEP?");
                //TX_ON_OFF
                this.AddCmd(CMW270Enum.FunctionCMD.CALL_STATE.ToString(), $"FETCH:WLAN:SIGN{ this.signalNum}:PSWitched:STATe?");
                // "0.##" keeps up to two decimals, so 5.678 is sent as "5.68" and 5 as "5".
                this.AddCmd(CMW270Enum.FunctionCMD.CALL_POWer.ToString(), $"CONFigure:WLAN:SIGN{ this.signalNum}" + ":RFSettings:BOPower {0:0.##}");
                this.AddCmd(CMW270Enum.FunctionCMD.CALL_POWer_Query.ToString(), $"CONFigure:WLAN:SIGN{ this.signalNum}:RFSettings:BOPower?");
                //RX Per
                this.AddCmd("DLMsrSmpl?", $"CONFigure:WLAN:SIGN{ this.signalNum}:PER:PACKets?");
                this.AddCmd("DLMsrSmpl", $"CONFigure:WLAN:SIGN{ this.signalNum}" + ":PER:PACKets {0}");
                //MsrBer-MsrBer 通過率
                this.AddCmd("MsrBER?", $"READ:WLAN:SIGN{ this.signalNum}:PER?");
                this.AddCmd("RxMsrInit", $"INIT:WLAN:SIGN{ this.signalNum}:PER");
                this.AddCmd("BerState?", $"FETCH:WLAN:SIGN{ this.signalNum}:PER:STATe?");
                this.AddCmd("FetchMsrBER?", $"FETCH:WLAN:SIGN{ this.signalNum}:PER?");
                //Transmitter
                this.AddCmd("MsrDSSSPwr?", $"READ:WLAN:MEAS:MEValuation:MODulation:DSSS:AVERage?");
                this.AddCmd("MsrOFDMPwr?", "READ:WLAN:MEAS:MEValuation:MODulation:OFDM:AVERage?");
                this.AddCmd("MsrACPwr?", "READ:WLAN:MEAS:MEValuation:MODulation:AVERage?");
                //Payload
                this.AddCmd("PerPayLoadSize", $"CONFigure:WLAN:SIGN{ signalNum }" + ":PER:PAYL:SIZE {0}");
                //Upload
                this.AddCmd("ULMsrRpt", "CONFigure:WLAN:MEAS:MEValuation:REPetition {0}");
                //offset
                this.AddCmd(CMW270Enum.FunctionCMD.OFFSET_Tr.ToString(), $"CONFigure:WLAN:SIGN{ this.signalNum}:RFSettings:EATTenuation:INPut?");
                this.AddCmd(CMW270Enum.FunctionCMD.OFFSET_Tw.ToString(), $"CONFigure:WLAN:SIGN{ this.signalNum}" + ":RFSettings:EATTenuation:INPut {0:0.##}");
                this.AddCmd(CMW270Enum.FunctionCMD.OFFSET_Rr.ToString(), $"CONFigure:WLAN:SIGN{ this.signalNum}:RFSettings:EATTenuation:OUTPut?");
                this.AddCmd(CMW270Enum.FunctionCMD.OFFSET_Rw.ToString(), $"CONFigure:WLAN:SIGN{ this.signalNum}" + ":RFSettings:EATTenuation:OUTPut {0:0.#}");
                this.AddCmd(CMW270Enum.FunctionCMD.CALL_TCHannel.ToString(), $"CONF:WLAN:SIGN{ this.signalNum}" + ":RFS:CHAN {0}");
                //Filter
                this.AddCmd("ModFilter", "CONF:WLAN:MEAS:ISIG:MODF {0}");
                this.AddCmd("StopULMsr", "ABOR:WLAN:MEAS1:MEV");
                this.AddCmd("StopDLMsr", $"ABOR:WLAN:SIGN{ this.signalNum }:PER");
                //Signal Analyzer
                this.AddCmd("MsrScnrSa?", "ROUT:WLAN:MEAS1:SCEN:SAL?");
                this.AddCmd("MsrScnrSa", "ROUT:WLAN:MEAS1:SCEN:SAL {0},{1}");
                this.AddCmd("OffsetTrSa?", "CONF:WLAN:MEAS1:RFS:EATT?");
                this.AddCmd("OffsetTrSa", "CONF:WLAN:MEAS1:RFS:EATT {0:0.#}");
                this.AddCmd("ENPSa?", "CONF:WLAN:MEAS1:RFS:ENP?");
                this.AddCmd("ENPSa", "CONF:WLAN:MEAS1:RFS:ENP {0:0.#}");
                this.AddCmd("MLOFSa?", "CONF:WLAN:MEAS1:RFS:MLOF?");
                this.AddCmd("MLOFSa", "CONF:WLAN:MEAS1:RFS:MLOF {0:0.#}");
                this.AddCmd("FreqSa?", "CONF:WLAN:MEAS1:RFS:FREQ?");
                this.AddCmd("FreqSa", "CONF:WLAN:MEAS1:RFS:FREQ {0}");
                // The nested {"{0}"} inserts a literal "{0}", so with signalNum 1 the stored
                // template is "CONF:WLAN:SIGN1:RFS:OCW BW{0}", the same form the concatenated
                // templates give.
                this.AddCmd("BW", $"CONF:WLAN:SIGN{ this.signalNum}:RFS:OCW BW{"{0}"}");
                this.AddCmd("SaBW", "CONF:WLAN:MEAS1:ISIG:BWID BW{0}");
                this.AddCmd("Np20Index", $"CONF:WLAN:SIGN{ this.signalNum}" + ":RFS:NPIN {0}");
                this.AddCmd("Np20Ch", $"CONF:WLAN:SIGN{ this.signalNum}" + ":RFS:NPCH {0}");
                //Sig
                this.AddCmd("BTYP", $"TRIGger:WLAN:SIGN{ this.signalNum}" + ":RX:MACFrame:BTYPe {0}");
                this.AddCmd("RXBW", $"TRIGger:WLAN:SIGN{ this.signalNum}" + ":RX:MACFrame:BW BW{0}");
                this.AddCmd("RXRATE", $"TRIGger:WLAN:SIGN{ this.signalNum}" + ":RX:MACFrame:RATE {0}");
                this.AddCmd("RateRes", $"TRIGger:WLAN:SIGN{ this.signalNum}" + ":RX:MACFrame:RREStriction {0}");
                this.AddCmd("FLEXRFInOut?", $"ROUT:WLAN:SIGN{this.signalNum}:SCEN:SCEL1:FLEX?");
                // Five placeholders are filled in order with the signaling unit, input connector,
                // input converter, output connector and output converter.
                this.AddCmd("FLEXRFInOut", $"ROUT:WLAN:SIGN{this.signalNum}" + ":SCEN:SCEL1:FLEX {0}, {1}, {2}, {3}, {4}");
                this.AddCmd("RXPowerIndicator?", $"SENSe:WLAN:SIGN{this.signalNum}:SINFo:" + "rxpindicator?");
                this.AddCmd("ARXBpower?", $"SENSe:WLAN:SIGN{this.signalNum}:UESinfo:" + "ARXBpower?");

                this.AddCmd("BAND", $"CONFigure:WLAN:SIGN{ this.signalNum}" + ":RFSettings:BAND {0}");
                this.AddCmd("FREQ", $"CONFigure:WLAN:SIGN{ this.signalNum}" + ":RFSettings:FREQuency {0}");
                this.AddCmd("FOFF", $"CONFigure:WLAN:SIGN{ this.signalNum}" + ":RFSettings:FOFFset {0}");
                this.AddCmd("WIFIStan", $"CONFigure:WLAN:SIGN{ this.signalNum}" + ":CONNection:STANdard {0}");

                // basic commmand
                this.AddCmd("GPRFSA", "ROUTe:GPRF:GEN:SCENario:SALone {0}, {1}");
                this.AddCmd("GPRFEATT", "SOURce:GPRF:GEN:RFSettings:EATTenuation {0}");
                this.AddCmd("GPRFFreq", "SOURce:GPRF:GEN:RFSettings:FREQuency {0}");
                this.AddCmd("GPRFLevel", "SOURce:GPRF:GEN:RFSettings:LEVel {0}");
                this.AddCmd("GPRFDGA", "SOURce:GPRF:GEN:RFSettings:DGAin {0}");
                this.AddCmd("GPRFLIST", "SOURce:GPRF:GEN:LIST {0}");
                this.AddCmd("GPRFBBMode", "SOURce:GPRF:GEN:BBMode {0}");
                this.AddCmd("GPRFSTATe", "SOURce:GPRF:GEN:STATe {0}");

                // Takes three arguments; the second follows a fixed "BW" prefix, so a width value
                // is passed without it.
                this.AddCmd("PERSET", $"CONFigure:WLAN:SIGN{ signalNum}" + ":PER:FDEF {0},BW{1},{2}");
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Picks one of three configurations from bandNum by exact string match: "802.11ax6e",
        /// "802.11ax", or anything else through SetBand_Base.
        /// </summary>
        public ReturnInfo SetBand()
        {
            // The signal is switched off before the operation mode and band settings change.
            TurnOffSignal(120000);
            this.gpib.Control($"CONF:WLAN:SIGN{ this.signalNum}:CONN:OMOD " + this.wifiModel.publicPart.operationMode);
            CommonFunction.DoBusyWait(100);

            if (this.wifiModel.publicPart.band.bandNum == "802.11ax6e")
            {
                // The general-purpose generator is switched off before its route, attenuation,
                // frequency, level and baseband mode are changed, and switched back on at the end
                // of this block.
                this.gpib.Control(this.GetCmd("GPRFSTATe"), "OFF");
                CommonFunction.DoBusyWait(100);
                this.gpib.Control(this.GetCmd("GPRFSA"), "RF3O", "TX2");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("GPRFEATT"), "0");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("GPRFFreq"), "4.8E+9");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("GPRFLevel"), "7");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("GPRFBBMode"), "CW");
                CommonFunction.DoBusyWait(100);
                this.gpib.Control(this.GetCmd("GPRFSTATe"), "ON");
                CommonFunction.DoBusyWait(100);


                CommonFunction.DoBusyWait(100);
                this.gpib.Control(this.GetCmd("WIFIStan"), "AXSTd");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("BW"), this.wifiModel.publicPart.operationChannelWidth);
                CommonFunction.DoBusyWait(20);
                // Uses signalingUnit from InitTemplatePara and the connectors and converters from
                // GetParaB38, so InitTemplatePara must run first.
                this.gpib.Control(this.GetCmd("FLEXRFInOut"), signalingUnit, inputConnector, inputConverter, outputConnector, outputConverter);
                CommonFunction.DoBusyWait(100);
                this.gpib.Control(this.GetCmd("BTYP"), "HESBursts");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("RXBW"), this.wifiModel.publicPart.operationChannelWidth);
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("RXRATE"), this.dataRate);
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("RateRes"), "ON");
                CommonFunction.DoBusyWait(100);
                this.gpib.Control(this.GetCmd("BW"), this.wifiModel.publicPart.operationChannelWidth);
                CommonFunction.DoBusyWait(20);
                // This branch always sends B6GHz, while the plain 802.11ax branch picks the band
                // from the channel frequency.
                this.gpib.Control(this.GetCmd("BAND"), "B6GHz");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("FOFF"), this.wifiModel.publicPart.frequencyOffset);
                // Both ax branches set DSSSorOFMD to "AX"; in the other branch SetBand_Base
                // handles the band setup.
                DSSSorOFMD = "AX";
            }
            else if(this.wifiModel.publicPart.band.bandNum == "802.11ax")
            {
                this.gpib.Control(this.GetCmd("WIFIStan"), "AXSTd");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("BW"), this.wifiModel.publicPart.operationChannelWidth);
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("FLEXRFInOut"), signalingUnit, inputConnector, inputConverter, outputConnector, outputConverter);
                CommonFunction.DoBusyWait(100);
                this.gpib.Control(this.GetCmd("BTYP"), "HESBursts");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("RXBW"), this.wifiModel.publicPart.operationChannelWidth);
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("RXRATE"), this.dataRate);
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("RateRes"), "ON");
                CommonFunction.DoBusyWait(100);
                this.gpib.Control(this.GetCmd("BW"), this.wifiModel.publicPart.operationChannelWidth);
                CommonFunction.DoBusyWait(20);
                // The band follows the first band detail's txFreq: 2412 gives "B24Ghz" and 5180
                // gives "B5GHz". With no band detail, the null-conditional gives null, null < 5000
                // is false, and "B5GHz" is sent.
                this.gpib.Control(this.GetCmd("BAND"), this.wifiModel.publicPart.band.bandDetails.FirstOrDefault()?.txFreq < 5000 ? "B24Ghz" : "B5GHz");
                CommonFunction.DoBusyWait(20);
                this.gpib.Control(this.GetCmd("FOFF"), this.wifiModel.publicPart.frequencyOffset);
                DSSSorOFMD = "AX";
            }
            else
            {
                this.SetBand_Base(this.wifiModel.publicPart.band.bandNum);
            }
            // Success is returned in every branch; the replies to the Control calls are not
            // inspected.
            return new ReturnInfo(true);
        }


        /// <summary>
        /// Only double is supported as T; any other type gets a failure with a message and the
        /// default value.
        /// </summary>
        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params object[] para)
        {
            t = default(T);
            if (!typeof(T).Equals(typeof(Double)))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not double");
            }

            ReturnInfo ret = null;
            double value = double.NaN;
            switch (testType)
            {
                // When the link is down and sweep mode is on, one reconnect is tried, and the
                // connection is checked again before measuring.
                case EnumModeType.CMW_EIRP:
                    if (!this.IsConnected().isOK && isSweepMode)
                    {
                        ret = ReconnectWithSweepMode();
                    }

                    if (this.IsConnected().isOK)
                    {
                        ret = GetEirp(out value);
                        // The double is boxed through object so it can be cast to T; this is valid
                        // only because T was checked to be double above.
                        t = (T)(object)value;
                        LogHelper.Test(LogLevel.INFO,
                                string.Format("****** Eirp = {0}", value),
                                LogDisplay.BLUE);
                        // A NaN reading is reported as failure even when GetEirp returned OK;
                        // otherwise GetEirp's own ReturnInfo is passed on.
                        return (double.IsNaN(value))
                            ? new ReturnInfo(false)
                            : ret;
                    }
                    else
                    {
                        t = default(T);
                        return new ReturnInfo(false, 0, "The connection between CMW270 and DUT has been disconnected.");
                    }

                // Follows the EIRP path step for step, but measures through GetEis.
                case EnumModeType.CMW_EIS:
                    if (!this.IsConnected().isOK && isSweepMode)
                    {
                        ret = ReconnectWithSweepMode();
                    }
                    if (this.IsConnected().isOK)
                    {
                        ret = GetEis(out value);
                        t = (T)(object)value;
                        LogHelper.Test(LogLevel.INFO,
                        string.Format("****** Eis = {0}", value),
                        LogDisplay.BLUE);

                        return (double.IsNaN(value))
                            ? new ReturnInfo(false)
                            : ret;
                    }
                    else
                    {
                        t = default(T);
                        return new ReturnInfo(false, 0, "The connection between CMW270 and DUT has been disconnected.");
                    }
            }

            // Any testType other than CMW_EIRP or CMW_EIS ends here with a failure and the default
            // value.
            t = default(T);
            return new ReturnInfo(false);
        }
        #endregion
    }

}
