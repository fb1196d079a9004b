/*
 * Configures a CMW270 tester for WLAN signalling and measurement over GPIB, then measures and
 * corrects the device's uplink power. SetCommPara routes "802.11ax" and "802.11ax6e" bands to
 * SetCommPara_B38 and all others to SetCommPara_Base, which sends a long ordered series of SCPI
 * commands with DoBusyWait pauses and OPC checkpoints. SetMeasPara sets up evaluation and PER
 * parameters and computes pathloss deltas once, guarded by initPlDelta. MeasUETxOnce takes one
 * power reading, through a measurement query or, when isPerAck is set, through ReadPerPower.
 * CorrectUplinkStatus repeats that reading and steps ENP according to reliability, and
 * CorrectUplink restores defaultEnp when correction fails.
 */
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;
using System.Linq;
using System.Threading;
using GARDENOR.TelriTro.Algorithm.Common;
using HalCmn = GARDENOR.TelriTro.HAL.Interface.Common.CommonFunction;
using static GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.CMW270Enum;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    public partial class CMW270WIFI : CMW270Base, IMeterCMW270WIFI
    {
        /// <summary>
        /// Returns early with a failed ReturnInfo only on an OPC or query failure. The results of
        /// the plain Control calls are not checked, so the method otherwise reports success once
        /// every command has been sent.
        /// </summary>
        private ReturnInfo SetCommPara_Base()
        {
            ReturnInfo rtInfo = new ReturnInfo();
            //Set Operation Mode
            gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:OMOD " + wifiModel.publicPart.operationMode);
            HalCmn.DoBusyWait(100);

            // In signalling mode, measurement is routed to the signalling scenario and its trigger
            // depends on trgModeFR. Standalone mode instead turns the signal off, sets the path
            // from rxConnector/rxConverter, and must pass an OPC wait before the scenario is read
            // back.
            if (standAlone == false)
            {
                //Set Scenario Path
                gpib.Control($"ROUTe:WLAN:MEAS:SCENario:CSPath 'WLAN Sig{signalNum}'");
                HalCmn.DoBusyWait(100);

                //Set Message Evaluaution Path Mode
                if (trgModeFR == true)
                    gpib.Control($"TRIGger:WLAN:MEAS:MEValuation:SOURce 'Free Run'");
                else
                    gpib.Control($"TRIGger:WLAN:MEAS:MEValuation:SOURce 'WLAN Sig{signalNum}: RXFrameTrigger'");
                HalCmn.DoBusyWait(100);
            }
            else
            {
                // Passes 120 * 1000 = 120000 as the argument; the signal is switched off before
                // the path is changed.
                TurnOffSignal(120 * 1000);
                //Set Path Mode
                gpib.Control(GetCmd("MsrScnrSa"), rxConnector, rxConverter);
                rtInfo = OPC(5000);
                if (rtInfo.isOK == false)
                {
                    return rtInfo;
                }
                // A failed read-back aborts, and the message combines the query command with the
                // instrument's reply text.
                bool qryOk = gpib.Collect<string>(GetCmd("MsrScnrSa?"), out string msrRslt, out string qryMsg);
                if (qryOk == false)
                {
                    rtInfo.isOK = false;
                    rtInfo.message = "Failed to query " + GetCmd("MsrScnrSa?") + "," + qryMsg;
                    return rtInfo;
                }

                //Set UL EXT ATT & Tx
                gpib.Control(GetCmd("OffsetTrSa"), wifiModel.publicPart.externalAttCtsIn);
                gpib.Control(GetCmd("ENPSa"), defaultEnp);

                //Set Trigger Mode
                gpib.Control("TRIGger:WLAN:MEAS:MEValuation:SOURce 'Free Run'");
            }

            // The ToUpper comparison makes this case-insensitive, so "station" and "Station" both
            // take this branch; every other mode takes the SSID-only branch below.
            if (wifiModel.publicPart.operationMode.ToUpper() == "STATION")
            {
                // 在 无线连接 配置中
                // 使用 SSID 可以唯一, 再配一个 BSSID(MacAddress) 没有用 
                // 不使用 SSID 就必须用 BSSID
                // 如果不匹配, 就没法和小产品建立 WIFI 连接
                // 不像 Bluetooth 那样有各种设备， 只有WIFI 一种，所以几套设备都可以使用，只是 需要唯一性参数
                // A/N  MacAddress
                // AX   SSID
                // SSID相同则用MacAddress即可

                //Set Mac Address
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:BSSid #H" + wifiModel.publicPart.macAddress);
                HalCmn.DoBusyWait(100);

                //Set SSID
                if (string.IsNullOrEmpty(wifiModel.publicPart.ssid))
                {
                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:STAT:SCON ANY");
                    HalCmn.DoBusyWait(100);
                }
                else
                {
                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:STAT:SCON SSID");
                    HalCmn.DoBusyWait(100);

                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:SSID " + "'" + wifiModel.publicPart.ssid + "'");
                    HalCmn.DoBusyWait(100);
                }

                //Set DHCP Status
                //关闭DHCP后需要设置IP信息
                if (wifiModel.publicPart.dhcp.ToUpper() == "OFF")
                {
                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:IPVF:STAT:IPAD:STAC " + wifiModel.publicPart.ipAddressStack.Replace('.', ','));
                    HalCmn.DoBusyWait(100);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:STAT:IPAD:DEST " + wifiModel.publicPart.ipAddressDestination.Replace('.', ','));
                    HalCmn.DoBusyWait(100);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:STAT:SMAS " + wifiModel.publicPart.subnetMask.Replace('.', ','));
                    HalCmn.DoBusyWait(100);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:STAT:IPAD:GAT " + wifiModel.publicPart.defaultGateway.Replace('.', ','));
                    HalCmn.DoBusyWait(100);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:STAT:IPAD:DNS " + wifiModel.publicPart.dnsServer.Replace('.', ','));
                }
                HalCmn.DoBusyWait(100);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:IPVFour:DHCP " + wifiModel.publicPart.dhcp);
                HalCmn.DoBusyWait(100);

                // In station mode the control frame rate uses dataRateTrpTag. The disStaDataRate
                // call here is followed by another unconditional DisableDataRate near the end.
                SetCtrlFrameRate(dataRateTrpTag);

                //for clipping mode
                if (disStaDataRate == true)
                    DisableDataRate();
            }
            else
            {
                //Set SSID
                if (!string.IsNullOrEmpty(wifiModel.publicPart.ssid))
                {
                    // In non-station mode the SSID is sent only after an OPC wait with 20000
                    // succeeds. An empty ssid skips both the wait and the command.
                    rtInfo = OPC(20000);
                    if (rtInfo.isOK == false)
                    {
                        return rtInfo;
                    }
                    gpib.Control($"CONF:WLAN:SIGN{signalNum}:CONN:SSID " + "'" + wifiModel.publicPart.ssid + "'");
                }
            }

            // 目前 配置 wifi 安全密钥
            if (wifiModel.publicPart.securityMode.ToUpper().Contains("WPA")
                && wifiModel.publicPart.securityMode.ToUpper().Contains("TKIP"))
            {
                // Matching is by substring and the TKIP test runs first, so "WPA2-TKIP" gets
                // WPERsonal/TKIP and "WPA2-AES" gets W2Personal/AES. Any other mode, including
                // "WPA-AES", disables the passphrase. The password fills the {0} placeholder
                // inside double quotes.
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + @":CONNection:SECurity:PASSphrase WPERsonal, ""{0}""", wifiModel.publicPart.password);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:SECurity:ENCRyption TKIP");
            }
            else if (wifiModel.publicPart.securityMode.ToUpper().Contains("WPA2")
                     && wifiModel.publicPart.securityMode.ToUpper().Contains("AES"))
            {
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + @":CONNection:SECurity:PASSphrase W2Personal, ""{0}""", wifiModel.publicPart.password);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:SECurity:ENCRyption AES");
            }
            else
            {
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:SECurity:PASS DISabled");
            }

            //Set Packet Generator Type
            gpib.Control($"CONF:WLAN:SIGN{signalNum}:PGEN:PROT " + wifiModel.publicPart.packetGenetatorProtocol);
            HalCmn.DoBusyWait(100);

            //Set INT Att
            gpib.Control($"CONFigure:WLAN:MEAS:RFSettings:EATTenuation 0");
            // The internal attenuation is forced to 0, so only the external attenuation offset
            // affects levels.
            HalCmn.DoBusyWait(100);

            //Set ENP
            gpib.Control($"CONFigure:WLAN:MEAS:RFSettings:ENPower {defaultEnp}");
            HalCmn.DoBusyWait(100);

            //Set ENP
            gpib.Control($@"CONFigure:WLAN:SIGN{signalNum}" + ":RFSettings:EPEPower {0}", defaultEnp);
            // Signalling expected PEP is set to the same defaultEnp as the measurement ENP above,
            // so both sides start from one level.
            HalCmn.DoBusyWait(100);

            //Set TX Burst Power
            gpib.Control($@"CONFigure:WLAN:SIGN{signalNum}" + ":RFSettings:BOPower {0}", wifiModel.publicPart.txBurstPower);
            // txBurstPower sets the downlink burst output power that the device receives.
            HalCmn.DoBusyWait(100);

            //Set Uplink Margin
            gpib.Control($"CONFigure:WLAN:MEAS:RFSettings:UMARgin 0");
            HalCmn.DoBusyWait(100);

            //Set Monitoring Level Offset
            gpib.Control($"CONFigure:WLAN:MEAS:RFSettings:MLOFfset 0");
            HalCmn.DoBusyWait(100);

            //Set PER Trigger
            gpib.Control("TRIGger:WLAN:MEAS:MEValuation:THReshold {0}", wifiModel.publicPart.triggerThreshold);
            // The evaluation trigger timeout is fixed at 3. The TX MAC frame trigger fires on the
            // rising edge and the RX one on the falling edge.
            gpib.Control($"TRIGger:WLAN:MEAS:MEValuation:TOUT 3");
            HalCmn.DoBusyWait(100);
            gpib.Control($"TRIGger:WLAN:SIGN{signalNum}:TX:MACFrame:SLOPe REDGe");
            HalCmn.DoBusyWait(100);
            gpib.Control($"TRIGger:WLAN:SIGN{signalNum}:TX:MACFrame:PLENgth:MODE BLENgth");
            HalCmn.DoBusyWait(100);
            gpib.Control($"TRIGger:WLAN:SIGN{signalNum}:RX:MACFrame:SLOPe FEDGe");
            HalCmn.DoBusyWait(100);

            //Set Alignment TriggerEXTA
            gpib.Control($"TRIGger:BASE:EXTA:DIRection OUT");
            HalCmn.DoBusyWait(100);
            // The EXTA output follows the signalling frame trigger; the waits after source and
            // slope are longer than elsewhere (200 and 300).
            gpib.Control($"TRIGger:BASE:EXTA:SOURce 'WLAN Sig{signalNum}: FrameTrigger'");
            HalCmn.DoBusyWait(200);
            gpib.Control($"TRIGger:BASE:EXTA:SLOPe REDGe");
            HalCmn.DoBusyWait(300);

            //Set TX Operation Triggers
            gpib.Control("TRIGger:BASE:EXTB:DIRection OUT;*WAI");
            // EXTB is configured with *WAI and OPC(10000) after both direction and source, and
            // either failed OPC ends setup before the slope is set.
            HalCmn.DoBusyWait(200);
            rtInfo = OPC(10000);
            if (rtInfo.isOK == false)
            {
                return rtInfo;
            }
            gpib.Control($"TRIGger:BASE:EXTB:SOURce 'WLAN Sig{signalNum}: FrameTrigger'");
            HalCmn.DoBusyWait(100);
            rtInfo = OPC(10000);
            if (rtInfo.isOK == false)
            {
                return rtInfo;
            }
            gpib.Control($"TRIGger:BASE:EXTB:SLOPe REDGe");
            HalCmn.DoBusyWait(100);

            //Set PER test timeout
            gpib.Control("CONFigure:WLAN:MEAS:MEValuation:TOUT " + wifiModel.publicPart.perTestTimeout);
            HalCmn.DoBusyWait(100);

            //Enable/Disable User RateS
            gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:SRATes {(Convert.ToBoolean(wifiModel.publicPart.rateAutoMatic) ? "DISable" : "ENABle")}");

            // The preceding SRATes command disables user rates when rateAutoMatic converts to
            // true. Data rates are then cleared before SetdataRate applies dataRateTrpTag, so the
            // TRP rate is the one left in effect.
            DisableDataRate();
            SetdataRate(dataRateTrpTag);

            // Only signalling mode turns the signal back on; standalone setup leaves it off from
            // the TurnOffSignal call above.
            if (standAlone == false)
            {
                TurnOnSignal(120 * 1000);
            }

            rtInfo.isOK = true;
            return rtInfo;
        }

        /// <summary>
        /// Dispatch uses exact string equality on bandNum, so any other spelling, such as
        /// "802.11AX", goes to SetCommPara_Base.
        /// </summary>
        public ReturnInfo SetCommPara()
        {
            ReturnInfo rtInfo = new ReturnInfo();

            if (wifiModel.publicPart.band.bandNum == "802.11ax6e" || wifiModel.publicPart.band.bandNum == "802.11ax")
            {
                rtInfo = SetCommPara_B38();
            }
            else
            {
                rtInfo = SetCommPara_Base();
            }

            return rtInfo;
        }

        /// <summary>
        /// UE Only
        /// </summary>
        /// <param name="enp"></param>
        /// <returns></returns>
        public ReturnInfo GetENP(out double enp)
        {
            ReturnInfo rtInfo = new ReturnInfo();

            // isOK is the Collect result itself; enp holds whatever Collect wrote, even when the
            // query fails.
            rtInfo.isOK = gpib.Collect<double>(GetCmd("ENP?"), out enp, out string qryMsg);
            if (rtInfo.isOK == false)
            {
                rtInfo.message = "Failed to query Exp. Norminal Power.";
            }
            return rtInfo;
        }

        /// <summary>
        /// Any exception becomes isOK false with the exception message and stack trace joined, so
        /// callers never see a throw from this method.
        /// </summary>
        private ReturnInfo SetMeasPara()
        {
            ReturnInfo rtInfo = new ReturnInfo();
            try
            {
                HalCmn.DoBusyWait(10);
                gpib.Control(GetCmd("ULMsrRpt"), "SINGleshot");

                HalCmn.DoBusyWait(10);
                //Set RESult Log
                gpib.Control("CONFigure:WLAN:MEAS:MEValuation:RESult ON,OFF,OFF,OFF,OFF,OFF,OFF,OFF");

                HalCmn.DoBusyWait(10);
                // The statistic count and averaging length are read through .Value and cast to
                // double before formatting.
                gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:SCOunt:PVTime {(double)wifiModel.publicPart.powerStatisticCount.Value}");

                HalCmn.DoBusyWait(10);
                gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:PVTime:ALENgth {(double)wifiModel.publicPart.powerAverageLength.Value}");

                HalCmn.DoBusyWait(10);
                gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:PVTime:RPOWer {wifiModel.publicPart.powerReferencePower}");

                HalCmn.DoBusyWait(10);
                gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:SCOunt:TSMask {wifiModel.publicPart.spectrumStatisticCount}");
                HalCmn.DoBusyWait(10);
                gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:SCOunt:MODulation {wifiModel.publicPart.modulationStatisticCount}");

                //Set Compensation Tracking
                HalCmn.DoBusyWait(10);
                gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:COMPensation:TRACKing:PHASe ON");
                HalCmn.DoBusyWait(10);
                gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:COMPensation:TRACKing:TIMing ON");
                HalCmn.DoBusyWait(10);
                gpib.Control($"CONFigure:WLAN:MEAS:MEValuation:COMPensation:TRACKing:LEVel ON");

                //Set Control Frame Transmit Rate
                HalCmn.DoBusyWait(10);
                // The TIS rate is set first. When both isPerAck and SmartTestEnable are set, the
                // TRP rate overwrites it.
                SetPerDataRate(dataRateTisTag);

                if(isPerAck && SmartTestEnable )
                    SetPerDataRate(dataRateTrpTag);

                //Set Control Frame Payload Size
                HalCmn.DoBusyWait(100);
                gpib.Control(GetCmd("PerPayLoadSize"), wifiModel.publicPart.ackPayloadSize);

                HalCmn.DoBusyWait(10);
                // Packets are sent at perPacketsInterval with a pseudo-random data pattern (PRAN).
                gpib.Control($@"CONFigure:WLAN:SIGN{signalNum}" + ":PER:DINTerval {0}", wifiModel.publicPart.perPacketsInterval.Value);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PER:DPAT PRAN");


                HalCmn.DoBusyWait(10);
                //判断次数限制 
                if (earlyDecide)
                {
                    // With earlyDecide, the PER limit is maximumPERRiskThreshold when
                    // Utils.GE(threshold, 50) holds, otherwise 50. Without it, the limit is 100.
                    gpib.Control($@"CONFigure:WLAN:SIGN{signalNum}" + ":PER:LIMit {0}",
                        (Utils.GE((double)wifiModel.publicPart.maximumPERRiskThreshold.Value, 50) ? (double)wifiModel.publicPart.maximumPERRiskThreshold.Value : 50));
                }
                else
                {
                    gpib.Control($@"CONFigure:WLAN:SIGN{signalNum}" + ":PER:LIMit {0}", 100);
                }

                if (initPlDelta)
                {
                    // The flag is cleared before the two GetPathlossDelta calls, so the TRP and
                    // TIS deltas are requested once, even if a later call throws.
                    initPlDelta = false;
                    GetPathlossDelta(ref plTrpDeltaSet, ref plTrpSmooth, TestMode.TRP);
                    GetPathlossDelta(ref plTisDeltaSet, ref plTisSmooth, TestMode.TIS);
                }
                rtInfo.isOK = true;
            }
            catch (Exception ex)
            {
                rtInfo.isOK = false;
                rtInfo.message = ex.Message + ex.StackTrace;
            }

            return rtInfo;
        }
 
        /// <summary>
        /// 一次性测试UETX 功率
        /// </summary>
        /// <param name="power"></param>
        /// <param name="pktLenth"></param>
        /// <param name="reliability"></param>
        /// <returns></returns>
        public ReturnInfo MeasUETxOnce(out double power, out int pktLenth, out int reliability)
        {
            ReturnInfo rtInfo = new ReturnInfo();
            bool b = false;
            string str = string.Empty;
            string qryMsg = string.Empty;
            // power starts as NeedFix, so every path that fails to parse leaves that sentinel for
            // the checks at the end.
            power = NeedFix;
            double per = 0.0;
            string[] strResult = null;
            reliability = 0;
            pktLenth = 0;
             
            if (!isPerAck)
            {
                // Any DSSSorOFMD value other than "DSSS" or "OFDM" uses the MsrACPwr query and its
                // field layout.
                if (DSSSorOFMD == "DSSS")
                {
                    // In these calls the reply lands in qryMsg (the second argument) and str
                    // receives the status text, which is the reverse of the naming used elsewhere.
                    b = gpib.Collect<string>(GetCmd("MsrDSSSPwr?"), out qryMsg, out str);
                }
                else if (DSSSorOFMD == "OFDM")
                {
                    b = gpib.Collect<string>(GetCmd("MsrOFDMPwr?"), out qryMsg, out str);
                }
                else
                {
                    b = gpib.Collect<string>(GetCmd("MsrACPwr?"), out qryMsg, out str);
                }

                if (b == false || qryMsg == null)
                {
                    rtInfo.isOK = false;
                    rtInfo.message = "Failed to measure UE Tx";
                    // A failed or null reply reports reliability 7 together with isOK false.
                    reliability = 7;
                    return rtInfo;
                }

                // The reply is split on commas, and field 0 is reliability, defaulting to 102 when
                // unparseable. Power and length come from fields 4 and 3 for DSSS, 3 and 2 for
                // OFDM, and 12 and 6 otherwise.
                strResult = qryMsg.Split(new[] { ',' });
                if (DSSSorOFMD == "DSSS")
                {
                    //DSSS
                    power = Utils.StrParseDouble(strResult[4], NeedFix);
                    pktLenth = Utils.StrParseInt(strResult[3], 0);
                }
                else if (DSSSorOFMD == "OFDM")
                {
                    power = Utils.StrParseDouble(strResult[3], NeedFix);
                    pktLenth = Utils.StrParseInt(strResult[2], 0);
                }
                else
                {
                    power = Utils.StrParseDouble(strResult[12], NeedFix);
                    pktLenth = Utils.StrParseInt(strResult[6], 0);
                }
                reliability = Utils.StrParseInt(strResult[0], 102);
            }
            else
            {    // 人工正反馈速率 
                // On the PER/ACK path, reliability stays 0 and the returned per value is not used.
                ReadPerPower(wifiModel.publicPart.minimumnumberofPacketsforSearch.Value, out power, out per);
            }
             
            // When the Utils.SE check of power against NeedFix holds, checkConn is raised. A
            // reliability of 0 is changed to 6, so callers do not treat a missing power as OK.
            if (Utils.SE(power, NeedFix, 1E-06))
            {
                checkConn = true;
            }

            if (Utils.SE(power, NeedFix, 1E-06) && reliability == 0)
                reliability = 6;

            // The PER path and the successful query path both return isOK true, so callers must
            // judge the outcome by reliability and power.
            rtInfo.isOK = true;
            return rtInfo;
        }

        private void ReadPerPower(int bpfNum, out double power, out double per)
        {
            // 1、后台执行并获取BPF数量 报文个数= BPF  
            // 2、DLMsr? 获取测试结果： BPF测试次数、ACK统计、报文个数、功率

            power = NeedFix;
            // per stays 100 and power stays NeedFix when no result string comes back.
            per = 100d;
            string str = string.Empty;
            string[] sSet = null;

            gpib.Collect<int>(GetCmd("DLMsrSmpl?"), out int bpfQ, out string qryMsg);

            // The sample count is rewritten only when the instrument's current value differs from
            // bpfNum.
            if (bpfQ != bpfNum)
            {
                gpib.Control(GetCmd("DLMsrSmpl"), bpfNum);
            }

            //执行过程中... 读过程!
            for (int i = 0; i < 3; i++)
            {
                // RunPER is attempted at most three times. Each attempt that does not finish stops
                // the measurement and reconnects, and after three failed attempts the last str is
                // still parsed.
                RunPER(out str, out bool ckTranDone); //采样结果  0 num,per,rssi,ACK,bps,success_num,timeout,total_num

                if (ckTranDone)  break;
                 
                gpib.Control(GetCmd("StopDLMsr"));
                Reconnect();
            }

            if (string.IsNullOrEmpty(str))
            {
                power = NeedFix;
            }
            else
            {
                // Field 1 of the comma-separated result is parsed as per and field 4 as power.
                sSet = str.Split(new[] { ',' });
                per = Utils.StrParseDouble(sSet[1], NeedFix);
                power = Utils.StrParseDouble(sSet[4], NeedFix);
            }
        }

        /// <summary>
        /// The loop budget is enpStpInit passes, because totalTry starts at enpStpInit + 1 and is
        /// pre-decremented. For example, 5 gives passes with totalTry 5, 4, 3, 2, 1. Some branches
        /// increment totalTry to repeat a pass without using up the budget.
        /// </summary>
        private ReturnInfo CorrectUplinkStatus(out int reliability, out double power, out bool rlt)
        {
            ReturnInfo rtInfo = new ReturnInfo();
            int totalTry = enpStpInit + 1;
            int oosCount = 0;
            Reliability relb = CMW270Enum.Reliability.OK;
            reliability = 0;
            power = NeedFix;
            int pklen = 0;
            double pwr = 0;
            int checkIt = 0;

            rlt = false;

            while (--totalTry > 0)
            {
                HalCmn.DoBusyWait(100);

                // 增加"可靠性"条件判断
                MeasUETxOnce(out power, out pklen, out reliability);
                relb = ParseReliability(reliability);

                pwr = 0;
                if (relb == CMW270Enum.Reliability.OK)
                {
                    if (Utils.NE(power, NeedFix))
                    {
                        // Conducted power is the measured power minus the external attenuation
                        // plus the pathloss at uplinkFrequency for currentTestMode; it stays 0
                        // when power is NeedFix.
                        pwr = power - wifiModel.publicPart.externalAttCtsIn.Value + GetPathloss(uplinkFrequency, currentTestMode);
                    }

                    // A reading that meets Utils.GE against conductPower is retried up to twice
                    // without using the budget. On the third such reading, power becomes NeedFix
                    // and the break exits the while loop, so the method reports failure.
                    if (Utils.GE(pwr, conductPower))
                    {
                        if (++checkIt < 3)
                        {
                            totalTry++;
                            continue;
                        }
                    }

                    if (Utils.GE(pwr, conductPower))
                    {
                        power = NeedFix;
                        break;
                    }
                }

                switch (relb)
                {
                    case CMW270Enum.Reliability.OK:
                        rlt = true;
                        rtInfo.isOK = true;
                        return rtInfo;

                    case CMW270Enum.Reliability.UD:
                        // ENP steps shrink as the budget runs down: with totalTry 4, UD lowers ENP
                        // by 4 and OD raises it by 4; on the next pass the step is 3. Both cases
                        // reset the OoS streak.
                        SetENP(enp - totalTry);
                        oosCount = 0;
                        break;

                    case CMW270Enum.Reliability.OD:
                        SetENP(enp + totalTry);
                        oosCount = 0;
                        break;

                    case CMW270Enum.Reliability.OoS:
                        // Up to three consecutive OoS results lower ENP and give back the pass. A
                        // fourth consecutive result zeroes totalTry to end the loop, and any other
                        // unhandled reliability stops it at once.
                        if (++oosCount > 3)
                        {
                            power = NeedFix;
                            totalTry = 0;
                        }
                        else
                        {
                            SetENP(enp - totalTry);
                            totalTry++;
                        }
                        break;

                    default:
                        power = NeedFix;
                        totalTry = 0;
                        break;
                }
            }
            // Every exit except the OK case lands here. The out values hold the last measurement,
            // and power may be NeedFix.
            rlt = false;
            rtInfo.isOK = false;
            rtInfo.message = "Uplink correction failed.";
            return rtInfo;
        }

        private ReturnInfo CorrectUplink(out bool rlt)
        {
            int rslt;
            double UETx;
            ReturnInfo rtInfo = CorrectUplinkStatus(out rslt, out UETx, out rlt);
            if (rlt == false)
            {
                // After a failed correction ENP is reset to defaultEnp; the reliability and power
                // outputs are discarded.
                SetENP(defaultEnp);
            }
            return rtInfo;
        }

        private void CorrectUplinkDAU()
        {
            // Adjusts only when enp lies strictly between enpMin and enpMax; this bound is checked
            // once, before both adjustment rounds.
            if (enp <= enpMin || enp >= enpMax)
                return;

            // Thread.Sleep blocks for 7000 ms before the first readings.
            Thread.Sleep(7000);
            gpib.Collect<string>(GetCmd("RXPowerIndicator?"), out string sRXPowerIndicator, out string qryMsg);
            gpib.Collect<string>(GetCmd("ARXBpower?"), out string sARXBpower, out qryMsg);
            double dARXBpower;

            // Only the first comma field of the indicator is used, and both values default to 10
            // when unparseable. For example, enp -10, indicator -20 and ARXB -25 give SetENP(-10 +
            // 5 + 2) = -3.
            string[] strAry = sRXPowerIndicator.Split(new char[] { ',' });
            rXPowerIndicator = Utils.StrParseDouble(strAry[0], 10);
            dARXBpower = Utils.StrParseDouble(sARXBpower, 10);
            SetENP(enp + (rXPowerIndicator - dARXBpower) + 2);

            // The second round repeats the same readings and formula using enp as it stands after
            // the first SetENP. rXPowerIndicator keeps the last value read.
            gpib.Collect<string>(GetCmd("RXPowerIndicator?"), out sRXPowerIndicator, out qryMsg);
            gpib.Collect<string>(GetCmd("ARXBpower?"), out sARXBpower, out qryMsg);

            strAry = sRXPowerIndicator.Split(new char[] { ',' });
            rXPowerIndicator = Utils.StrParseDouble(strAry[0], 10);
            dARXBpower = Utils.StrParseDouble(sARXBpower, 10);
            SetENP(enp + (rXPowerIndicator - dARXBpower) + 2);
        }
    }
}
