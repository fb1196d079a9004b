/*
 * Part of a WLAN tester driver that turns the settings held in wifiModel.publicPart and in named
 * parameters into text commands sent over the gpib channel, every signaling command carrying the
 * signalNum instance number in its path. SetCommPara_B38 sets up the connection, security, RF
 * levels, trigger routing and correction tables, then either switches signaling on or reroutes the
 * measurement for stand-alone use. SetMeasPara_B38 sets up the measurement statistics and PER test
 * and may compute path-loss deltas once. GetParaB37 loads and range-checks test parameters into
 * fields, and SetPerDataRate_B37 maps a data-rate name onto PER frame-definition commands.
 * DoBusyWait pauses sit between most commands.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    public partial class CMW270WIFI : CMW270Base, IMeterCMW270WIFI
    {

        /// <summary>
        /// Sends the connection and RF setup step by step and returns a ReturnInfo that stays
        /// not-OK unless the end is reached; only the stand-alone branch can return early, and it
        /// puts the channel error text from r2 into message.
        /// </summary>
        public ReturnInfo SetCommPara_B38()
        {
            ReturnInfo res = new ReturnInfo(false);
            CommonFunction.DoBusyWait(100);

            // The {0} placeholder sits in a plain string joined after the interpolated part, so
            // interpolation leaves it for the trailing argument; a true rateAutoMatic sends
            // DISable and a false one sends ENABle.
            gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":CONNection:SRATes {0}",
                Convert.ToBoolean(wifiModel.publicPart.rateAutoMatic) ? "DISable" : "ENABle");
            CommonFunction.DoBusyWait(50);
            // The TRP rate tag is applied only after DisableDataRate has run, so the two calls
            // keep this order.
            DisableDataRate();
            SetdataRate(dataRateTrpTag);

            //STATION Mode or HOST Mode
            if (wifiModel.publicPart.operationMode.ToUpper() == "STATION")
            {
                // The #H prefix marks the appended MAC address as a hexadecimal block value, so
                // the address string is sent as it stands in the model.
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:BSSid #H" + wifiModel.publicPart.macAddress);
                CommonFunction.DoBusyWait(50);
                // With no SSID the station takes any network; otherwise the SSID mode is selected
                // first and the name follows, wrapped in single quotes.
                if (string.IsNullOrEmpty(wifiModel.publicPart.ssid))
                {
                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:STAT:SCON ANY");
                    CommonFunction.DoBusyWait(50);
                }
                else
                {
                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:STAT:SCON SSID");
                    CommonFunction.DoBusyWait(50);
                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:SSID " + "'" + wifiModel.publicPart.ssid + "'");
                    CommonFunction.DoBusyWait(50);
                }



                if (wifiModel.publicPart.dhcp.ToUpper() == "OFF")
                {
                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:IPVF:STAT:IPAD:STAC " + wifiModel.publicPart.ipAddressStack.Replace('.', ','));
                    CommonFunction.DoBusyWait(50);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:STAT:IPAD:DEST " + wifiModel.publicPart.ipAddressDestination.Replace('.', ','));
                    CommonFunction.DoBusyWait(50);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:STAT:SMAS " + wifiModel.publicPart.subnetMask.Replace('.', ','));
                    CommonFunction.DoBusyWait(50);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:STAT:IPAD:GAT " + wifiModel.publicPart.defaultGateway.Replace('.', ','));
                    CommonFunction.DoBusyWait(50);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:STAT:IPAD:DNS " + wifiModel.publicPart.dnsServer.Replace('.', ','));
                    CommonFunction.DoBusyWait(50);
                }
                // The DHCP command is sent whether or not static addresses were written, and it
                // carries the model's dhcp text without changing its case.
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:DHCP " + wifiModel.publicPart.dhcp);
                CommonFunction.DoBusyWait(50);
            }
            else
            {
                // Any operation mode other than STATION, in any case, lands here, where only a
                // non-empty SSID is sent; the 100 ms wait runs either way.
                if (!string.IsNullOrEmpty(wifiModel.publicPart.ssid)) gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:SSID " + "'" + wifiModel.publicPart.ssid + "'");
                CommonFunction.DoBusyWait(100);
            }

            // The TKIP test comes first, so a mode such as "WPA2-TKIP" also matches here because
            // it contains "WPA". "WPA2-AES" reaches the next branch, while "WPA-AES" matches
            // neither and security is disabled.
            if (wifiModel.publicPart.securityMode.ToUpper().Contains("WPA") && wifiModel.publicPart.securityMode.ToUpper().Contains("TKIP"))
            {

                // The password is substituted between double quotes into the WPERsonal passphrase
                // command.
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":CONNection:SECurity:PASSphrase WPERsonal, \"{0}\"", wifiModel.publicPart.password);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:SECurity:ENCRyption TKIP");

            }
            else if (wifiModel.publicPart.securityMode.ToUpper().Contains("WPA2") && wifiModel.publicPart.securityMode.ToUpper().Contains("AES"))
            {
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":CONNection:SECurity:PASSphrase W2Personal, \"{0}\"", wifiModel.publicPart.password);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:SECurity:ENCRyption AES");
            }
            else
            {
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:SECurity:PASS DISabled");
            }
            #region RF
            // The measurement expected power and the signaling expected peak power both come from
            // defaultEnp, and the burst output power comes from txBurstPower in the model.
            gpib.Control($"CONFigure:WLAN:MEAS:RFSettings:ENPower {defaultEnp}");
            CommonFunction.DoBusyWait(100);

            gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":RFSettings:EPEPower {0}", defaultEnp);
            CommonFunction.DoBusyWait(100);

            gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":RFSettings:BOPower {0}", wifiModel.publicPart.txBurstPower);
            CommonFunction.DoBusyWait(100);
            // Only when wifiBand contains "B6GHz" are the three packet generators switched on,
            // each then given the same packetGenetatorProtocol from the model.
            if (wifiBand.Contains("B6GHz"))
            {
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PGEN1:CONFig ON, 100, 500, DEFault");
                CommonFunction.DoBusyWait(20);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PGEN2:CONFig ON, 100, 500, DEFault");
                CommonFunction.DoBusyWait(20);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PGEN3:CONFig ON, 100, 500, DEFault");
                CommonFunction.DoBusyWait(20);

                gpib.Control($"CONF:WLAN:SIGN{signalNum}:PGEN1:PROT " + wifiModel.publicPart.packetGenetatorProtocol);
                CommonFunction.DoBusyWait(20);
                gpib.Control($"CONF:WLAN:SIGN{signalNum}:PGEN2:PROT " + wifiModel.publicPart.packetGenetatorProtocol);
                CommonFunction.DoBusyWait(20);
                gpib.Control($"CONF:WLAN:SIGN{signalNum}:PGEN3:PROT " + wifiModel.publicPart.packetGenetatorProtocol);
                CommonFunction.DoBusyWait(20);
            }
           

            // The measurement standard is fixed to HEOFdm for every band; the measurement is then
            // routed to this signaling instance and triggered by its RX frame trigger.
            gpib.Control("CONFigure:WLAN:MEAS1:ISIGnal:STANdard HEOFdm");
            CommonFunction.DoBusyWait(20);

            gpib.Control($"ROUTe:WLAN:MEAS1:SCENario:CSPath 'WLAN Sig{signalNum}'");
            CommonFunction.DoBusyWait(20);
            gpib.Control($"TRIGger:WLAN:MEAS1:MEValuation:SOURce \"WLAN Sig{signalNum}: RXFrameTrigger\"");
            CommonFunction.DoBusyWait(20);

            // The trigger threshold and timeout are fixed values, not taken from the model.
            gpib.Control("TRIGger:WLAN:MEAS1:MEValuation:THReshold -50");
            CommonFunction.DoBusyWait(20);
            gpib.Control("TRIGger:WLAN:MEAS1:MEValuation:TOUT 3");
            CommonFunction.DoBusyWait(100);

            #endregion
         
            #region FDAC
            // All correction tables are deactivated first, so tables from an earlier setup stay
            // off and only the RX and TX tables named in the model are active afterwards.
            gpib.Control("CONFigure:FDCorrection:DEACtivate:ALL");
            CommonFunction.DoBusyWait(20);

            // The table name goes in double quotes after the connector, e.g. connector
            // FDACRxConnector with table fdacRxTable.
            gpib.Control($"CONFigure:CMWS:FDCorrection:ACTivate:RX {FDACRxConnector},\"{wifiModel.publicPart.fdacRxTable}\"");
            CommonFunction.DoBusyWait(20);
            gpib.Control($"CONFigure:CMWS:FDCorrection:ACTivate:TX {FDACTxConnector},\"{wifiModel.publicPart.fdacTxTable}\"");
            CommonFunction.DoBusyWait(100);

            #endregion

            //per超时时间
            gpib.Control("CONFigure:WLAN:MEAS:MEValuation:TOUT "+ wifiModel.publicPart.perTestTimeout);
            // In stand-alone mode signaling is turned off and the measurement is moved to
            // rxConnector and rxConverter; otherwise signaling is turned on.
            if (standAlone)
            {
                TurnOffSignal(120000);
                gpib.Control(GetCmd("MsrScnrSa"), rxConnector, rxConverter);
                bool isOK;
                string r1, r2;
                // *OPC? is the IEEE 488.2 operation-complete query, which answers "1". One query
                // plus up to five retries 500 ms apart gives at most six queries, about 2.5 s of
                // extra waiting.
                isOK = gpib.Collect<string>("*OPC?", out r1, out r2);
                for (int i = 0; i < 5 && r1 != "1"; i++)
                {
                    CommonFunction.DoBusyWait(500);
                    isOK = gpib.Collect<string>("*OPC?", out r1, out r2);
                }
                // This check uses isOK from the last query only; a reply other than "1" with a
                // successful transfer does not stop the setup.
                if (!isOK)
                {
                    res.message = "Failed to query signal port and path," + r2;
                    return res;
                }
                // The scenario query must succeed, or the method returns with the channel error
                // text appended to the message.
                isOK = gpib.Collect<string>(GetCmd("MsrScnrSa?"), out r1, out r2);
                if (!isOK)
                {
                    res.message = "Failed to query signal port and path," + r2;
                    return res;
                }

                // The external attenuation, expected power and a free-run trigger are set for the
                // stand-alone measurement after the scenario is in place.
                gpib.Control(GetCmd("OffsetTrSa"), wifiModel.publicPart.externalAttCtsIn);
                gpib.Control(GetCmd("ENPSa"), defaultEnp);
                gpib.Control("TRIGger:WLAN:MEAS:MEValuation:SOURce 'Free Run'");
            }
            else
            {
                TurnOnSignal(120000);
            }
            // isOK is set only here, after every earlier step has been sent without an early
            // return.
            res.isOK = true;
            return res;
        }

        /// <summary>
        /// Configures single-shot evaluation, statistic counts, tracking compensation and the PER
        /// test, then returns success; it never reports a failure itself.
        /// </summary>
        public ReturnInfo SetMeasPara_B38()
        {
            CommonFunction.DoBusyWait(10);
            gpib.Control(GetCmd("ULMsrRpt"), "SINGleshot");

            CommonFunction.DoBusyWait(10);
            //Power on_Off off_Limit off_EVM_RMS off_Offset off_Peak_Power_Average_Power off_imbalance off_Measured_Packets
            gpib.Control("CONFigure:WLAN:MEAS:MEValuation:RESult ON,OFF,OFF,OFF,OFF,OFF,OFF,OFF");



            CommonFunction.DoBusyWait(10);
            // The PVT statistic count, averaging length and reference power all come from the
            // model as they stand.
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:SCOunt:PVTime {wifiModel.publicPart.powerStatisticCount}");
            CommonFunction.DoBusyWait(10);
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:PVTime:ALENgth {wifiModel.publicPart.powerAverageLength}");

            CommonFunction.DoBusyWait(10);
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:PVTime:RPOWer {wifiModel.publicPart.powerReferencePower}");

            CommonFunction.DoBusyWait(10);
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:SCOunt:TSMask {wifiModel.publicPart.spectrumStatisticCount}"); //设置EVM和频谱测试      
            CommonFunction.DoBusyWait(10);
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:SCOunt:MODulation {wifiModel.publicPart.modulationStatisticCount}");

            CommonFunction.DoBusyWait(10);
            // Phase, timing and level tracking compensation are all switched on with fixed values.
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:COMPensation:TRACKing:PHASe ON");
            CommonFunction.DoBusyWait(10);
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:COMPensation:TRACKing:TIMing ON");
            CommonFunction.DoBusyWait(10);
            gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:COMPensation:TRACKing:LEVel ON");
            CommonFunction.DoBusyWait(10);


            CommonFunction.DoBusyWait(100);
            // The PER payload size comes from ackPayloadSize; the interval comes from
            // perPacketsInterval, and the data pattern is fixed to PRAN.
            gpib.Control(GetCmd("PerPayLoadSize"), wifiModel.publicPart.ackPayloadSize);
            CommonFunction.DoBusyWait(10);

            gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:DINTerval {0}", wifiModel.publicPart.perPacketsInterval);
            gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:DPAT PRAN");
            CommonFunction.DoBusyWait(10);
            // The TIS rate is set first; when both isPerAck and SmartTestEnable are true the TRP
            // rate is sent afterwards and replaces it.
            SetPerDataRate(dataRateTisTag);
            if (isPerAck && SmartTestEnable)
            {
                SetPerDataRate(dataRateTrpTag);
            }

            // With earlyDecide the PER limit is the larger of maximumPERRiskThreshold and 50, e.g.
            // 30 gives 50 and 70 gives 70; without it the limit is 100.
            if (earlyDecide)
            {
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:LIMit {0}", GreateThanEqual((double)wifiModel.publicPart.maximumPERRiskThreshold.Value, 50) ? (double)wifiModel.publicPart.maximumPERRiskThreshold.Value : 50);
            }
            else
            {
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:LIMit {0}", 100);
            }
            
            // The flag is cleared before the deltas are computed, so later calls skip this block
            // until initPlDelta is true again; the TRP set and smoothing are filled before the TIS
            // ones.
            if (initPlDelta)
            {
                initPlDelta = false;
                GetPathlossDelta(ref plTrpDeltaSet, ref plTrpSmooth, CMW270Enum.TestMode.TRP);
                GetPathlossDelta(ref plTisDeltaSet, ref plTisSmooth, CMW270Enum.TestMode.TIS);
            }

            return new ReturnInfo(true);
        }


        /// <summary>
        /// Maps a guard-interval value in microseconds to its token after trimming, e.g. " 1.6 "
        /// gives "GI16". Unknown or empty text falls back to "GI08", and a null ptype throws at
        /// Trim.
        /// </summary>
        private string DecideGuardIntervalB38(string ptype)
        {
            switch (ptype.Trim())
            {
                case "0.8":
                    return "GI08";
                case "1.6":
                    return "GI16";
                case "3.2":
                    return "GI32";
                default:
                    return "GI08";
            }

        }

        /// <summary>
        /// Calls GetPara_Base first, then reads each named parameter into a field, using the given
        /// default when the value is absent, and range-checks the results before the Check methods
        /// validate the string options.
        /// </summary>
        public ReturnInfo GetParaB37()
        {
            GetPara_Base();
            checkDau = this.GetParaValueSafe<bool>("CheckDau", true);
            testDau = this.GetParaValueSafe<bool>("TestDau", false);
            dauDebug = this.GetParaValueSafe<bool>("DauDebug", false);
            useDau = this.GetParaValueSafe<bool>("UseDau", false);
            dutIp = this.GetParaValueSafe<string>("DutIp", "172.22.1.100");
            #region Iperf ReLace

            iperf_pSize = this.GetParaValueSafe<int>("PacketSize", 1500);
            iperf_windowsize = this.GetParaValueSafe<int>("WindowSize", 60);
            iperf_pConnections = this.GetParaValueSafe<int>("ParallelConnection", 1500);
            iperf_time = this.GetParaValueSafe<int>("TestDuration", 1500);
            iperf_time0 = this.GetParaValueSafe<int>("TestDuration0", 20);
            iperf_type = this.GetParaValueSafe<string>("IperfType", "Iperf2");
            iperf_tcp_udp = this.GetParaValueSafe<string>("TcpUdpType", "TCP");
            iperf_up_down = this.GetParaValueSafe<string>("UpDownType", "Downlink");
            iperf_bitRateUnit = this.GetParaValueSafe<string>("BitRateUnit", "M");
            dauReconnect = this.GetParaValueSafe<bool>("DauReconnect", false);
            iperf_bitRate = this.GetParaValueSafe<int>("BitRate", 1);
            throughFromIperfOrThrough = this.GetParaValueSafe<string>("ThroughFromIperfOrThrough", "Through");

            // Ratio and threshold are entered as percentages and divided by 100 before their range
            // check, so the default 50 becomes 0.5 and the PER default 8 becomes 0.08, both within
            // the 0.01 to 0.5 bounds.
            powerThresholdRatio = this.GetParaValueSafe<double>("PowerThresholdRatio", 50d); //Power test, the minimum number of samples and the total number of samples ratio
            powerThresholdRatio /= 100;
            perThreshold = this.GetParaValueSafe<double>("PerThreshold", 8d); //PER test PER threshold
            perThreshold /= 100;
            powerStep = this.GetParaValueSafe<double>("PowerStep", 2d);  //Power test powerstep
            dutServerStable = this.GetParaValueSafe<int>("DutServerStable", 1);

            stableTime = this.GetParaValueSafe<int>("StableTime", 1);
            pingTimeout = this.GetParaValueSafe<int>("PingTimeout", 1);
            throughputIntervalTime = this.GetParaValueSafe<double>("ThroughputIntervalTime", 1);

            optPowerFlag = this.GetParaValueSafe<bool>("OptPowerFlag", true);
            optPowerInit = this.GetParaValueSafe<double>("OptPowerInit", -65);
            // The initial optimisation power is passed to Utils.CheckRange with the dlMin and
            // dlMax bounds and the model's txBurstPower as a further argument; the end power is
            // handled the same way.
            optPowerInit = (double)Utils.CheckRange<double>(optPowerInit, dlMin, dlMax, (double)wifiModel.publicPart.txBurstPower.Value, false, false);

            optPowerEnd = this.GetParaValueSafe<double>("OptPowerEnd", -85);
            optPowerEnd = (double)Utils.CheckRange<double>(optPowerEnd, dlMin, dlMax, (double)wifiModel.publicPart.txBurstPower.Value, false, false);

            optPowerStep = this.GetParaValueSafe<double>("OptPowerStep", 1);
            optPowerThreshold = this.GetParaValueSafe<double>("OptPowerThreshold", 5);
            optPowerRange = this.GetParaValueSafe<int>("OptPowerRange", 10);
            optPowerRange2 = this.GetParaValueSafe<int>("OptPowerRange2", 10);
            inputAttenuation = this.GetParaValueSafe<int>("InputAttenuation", 0);
            communicationFlag = this.GetParaValueSafe<bool>("CommunicationFlag", false);
            
            // The integer checks run after all reads, so they see the final values, e.g. the
            // packet size is checked against 40 and 65507 and the parallel connection count
            // against 1 and 4.
            iperf_pSize = CheckIntRange(iperf_pSize, 40, 65507);
            iperf_windowsize = CheckIntRange(iperf_windowsize, 1, 10240);
            iperf_pConnections = CheckIntRange(iperf_pConnections, 1, 4);
            iperf_time = CheckIntRange(iperf_time, 8, 1000000);
            iperf_time0 = CheckIntRange(iperf_time0, 8, 1000000);
            iperf_bitRate = CheckIntRange(iperf_bitRate, 0, 4000000);
            powerThresholdRatio = CheckIntRangeDouble(powerThresholdRatio, 0.01, 0.5);
            perThreshold = CheckIntRangeDouble(perThreshold, 0.01, 0.5);

            // These checks run last, after every field they may inspect has been read.
            CheckTcpOrUdp();
            CheckIperfType();
            CheckUseUDP();
            CheckBitRateCoff();
            CheckUpDown();
            CheckThroughFromIperfOrThrough();
            #endregion
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Sends the PER modulation/coding rate and the frame definition for a named data rate; the
        /// returned ReturnInfo is OK for every listed name, and any other name gives a not-OK
        /// result with an error message.
        /// </summary>
        private ReturnInfo SetPerDataRate_B37(string dRate)
        {
            ReturnInfo res = new ReturnInfo(false);
            // HTM is the frame type for MCS rates unless the band number contains "802.11ac", in
            // which case VHT is used.
            string tag = "HTM";
            if (wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
            {
                tag = "VHT";
            }
            switch (dRate)
            {

                // Rates without an MCS index are sent as NHT frames at a fixed 20 MHz bandwidth,
                // with the rate name as both the rate and the frame format.
                case "D1MBit":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", dRate);
                    break;
                case "D2MBits":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "D2MBits");
                    break;
                case "C55Mbits":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "C55Mbits");
                    break;
                case "C11Mbits":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "C11Mbits");
                    break;
                case "BR12":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "BR12");
                    break;
                case "BR34":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "BR34");
                    break;
                case "QR12":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "QR12");
                    break;
                case "QR34":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "QR34");
                    break;
                case "Q1M12":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "Q1M12");
                    break;
                case "Q1M34":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "Q1M34");
                    break;
                case "Q6M23":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "Q6M23");
                    break;
                case "Q6M34":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF NHT,BW20,{0}", "Q6M34");
                    break;
                // MCS0 sends the bare "MCS" token for both the rate and the frame definition,
                // unlike the other indexes.
                case "MCS0":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", "MCS");
                    // The bandwidth comes from operationChannelWidth, so a width of 40 yields
                    // "BW40" after the frame type.
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS", tag, wifiModel.publicPart.operationChannelWidth);
                    break;
                case "MCS1":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS1", tag, wifiModel.publicPart.operationChannelWidth);
                    break;
                case "MCS2":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS2", tag, wifiModel.publicPart.operationChannelWidth);
                    break;
                case "MCS3":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS3", tag, wifiModel.publicPart.operationChannelWidth);
                    break;
                case "MCS4":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS4", tag, wifiModel.publicPart.operationChannelWidth);
                    break;
                case "MCS5":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS5", tag, wifiModel.publicPart.operationChannelWidth);
                    break;
                case "MCS6":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", dRate);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS6", tag, wifiModel.publicPart.operationChannelWidth);
                    break;
                // Both spellings, "MCS7" and "MCS07", are normalised to MCS7.
                case "MCS7":
                case "MCS07":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:MCRate {0}", "MCS7");
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0},BW{1},MCS7", tag, wifiModel.publicPart.operationChannelWidth);
                    break;
                // MCS8 and MCS9 send only the frame definition, always with VHT whatever the band,
                // and no separate rate command.
                case "MCS8":
                case "MCS08":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0}," + $"BW{wifiModel.publicPart.operationChannelWidth}" + ",MCS8", "VHT");
                    break;
                case "MCS9":
                case "MCS09":
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:FDEF {0}," + $"BW{wifiModel.publicPart.operationChannelWidth}" + ",MCS9", "VHT");
                    break;
                // An unlisted name leaves the instrument rate unchanged and returns the prepared
                // not-OK result.
                default:
                    res.isOK = false;
                    res.message = "Wifi Per dataRate is error";
                    return res;
            }
            return new ReturnInfo(true);
        }


    }

}
