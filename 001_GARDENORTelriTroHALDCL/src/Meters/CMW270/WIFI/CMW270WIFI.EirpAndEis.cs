/*
 * Measures a WLAN device's radiated uplink power (EIRP) and its receive sensitivity (EIS) on a
 * CMW270 tester by sending GPIB commands. GetEirp configures the packet generator, keeps the link
 * up and averages uplink power samples from CorrectUplinkStatus. GetEis sets up PER measurement
 * and may adapt the expected power first, then calls FindSens, whose ReadEis path steps downlink
 * power through SetCTSTxPower and reads error rates through ReadBLER and RunPER. These methods
 * share the fields curTxPower, startTxPower, enp, checkConn and eirpTrgTimeOutCnt. Both results
 * are shifted by a per-channel delta, and the NeedFix marker means no value was obtained.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.IMeterCMW270WIFI;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    public partial class CMW270WIFI : CMW270Base, IMeterCMW270WIFI
    {
        #region 自动/手动校准所需功能实现


        /// <summary>
        /// 读取EIRP
        /// </summary>
        private ReturnInfo GetEirp(out double eirp)
        {
            // Starting at NeedFix means an early return from a skipped position reports "no value"
            // rather than a stale reading.
            eirp = IMeterCMW270WIFI.NeedFix;
            ReturnInfo rl = new ReturnInfo();
            rl.isOK = false;
            try
            {
                // Outer attempt budget: up to six passes of connection check plus uplink read,
                // ending at the first pass where the device is listening.
                int c = 6;
                int oiowan = 0;
                // Number of warm-up reads to discard. It is consumed only in the listening branch,
                // which always ends the loop, so it is used once per call.
                int cnt = eirpEat;
                List<double> vec = new List<double>();
                double sum = 0;
                double avg = 0;
                CommonFunction.DoBusyWait(eirpDelay);

                string _t;
                // The generator configuration is rewritten only when the uppercased reply lacks
                // the wanted state, which avoids a needless reconfiguration on every reading.
                gpib.Collect($"CONFigure:WLAN:SIGN{signalNum}:PGEN:CONFig?", out string pgenConfig, out _t);
                // Uplink paths use state "ON" unless PER-ACK mode is active, in which case the
                // configured PER state is used.
                string packetType = ((IsUplinkPath(curTestPath) && !isPerAck)
                                    ? "ON" : wifiModel.publicPart.packetGeneratorStateForPER);
                if (!pgenConfig.ToUpper().Contains(packetType))
                {
                    // Fields go in the order state, interval, payload size, packet type.
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PGEN:CONFig {packetType}," 
                        + $"{wifiModel.publicPart.pingPacketsInterval.Value},"
                        + $"{wifiModel.publicPart.pingPayloadSize.Value},"
                        + $"{wifiModel.publicPart.pingPacketsType}");
                }
                // In PER-ACK mode on the TRP path, the ACK payload size and packet interval are
                // also applied before power is sampled.
                if (isPerAck && (curTestPath == CMW270Enum.TestMode.TRP))
                {
                    gpib.Control(GetCmd("PerPayLoadSize"), wifiModel.publicPart.ackPayloadSize);
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:DINTerval {0}", wifiModel.publicPart.ackPacketsInterval.Value);
                }

                while (c-- > 0)
                {
                    // checkConn is passed so a connection check forced elsewhere (after a
                    // reconnect or a signal restart) is honoured here.
                    if (!IsConnected(checkConn).isOK)
                    {
                        // In sweep mode a failed reconnect ends the call with that failure and
                        // eirp left at NeedFix.
                        if (isSweepMode)
                        {
                            eirp = IMeterCMW270WIFI.NeedFix;
                            rl = ReconnectWithSweepMode();
                            if (!rl.isOK)
                            {
                                return rl;
                            }
                        }
                        else
                        {
                            // Reconnect's result is not checked. If the position is to be skipped,
                            // ENP is restored to enpEirp and the call reports success with no
                            // value.
                            Reconnect();
                            if (ShouldSkipThisPos())
                            {
                                SetENP(enpEirp);
                                eirp = IMeterCMW270WIFI.NeedFix;
                                rl.isOK = true;
                                return rl;
                            }
                        }
                    }
                    // oiowan is kept for the timeout check after the loop. A pass where isListen
                    // is false simply retries, so six non-listening passes end with no samples.
                    CorrectUplinkStatus(out oiowan, out eirp, out bool isListen);
                    if (isListen)
                    {
                        // Discards eirpEat reads, with an extra settle wait partway through. For
                        // example, with eirpEat 4, cnt becomes 3, 2, 1, 0 before each read, so the
                        // wait falls just before the second read.
                        while (cnt-- > 0)
                        {
                            if(cnt == eirpEat / 2) CommonFunction.DoBusyWait(eirpDelay);
                            CorrectUplinkStatus(out oiowan, out eirp, out isListen);
                        }
                        // The last warm-up read counts as the first sample, so the loop below adds
                        // at most measurePowerCnt minus one more.
                        if (Utils.NE(eirp, IMeterCMW270WIFI.NeedFix))
                            vec.Add(eirp);
                        for (int i = 1; i < measurePowerCnt; i++)
                        {
                            CorrectUplinkStatus(out oiowan, out eirp, out isListen);
                            if (isListen)
                            {
                                if (Utils.NE(eirp, IMeterCMW270WIFI.NeedFix))
                                    vec.Add(eirp);
                            }
                        }
                        // With no usable sample the call gives up at once instead of using the
                        // remaining passes.
                        if (vec.Count == 0)
                        {
                            eirp = IMeterCMW270WIFI.NeedFix;
                            break;
                        }
                        else if (vec.Count > 1)
                        {
                            // doubtValue is only ever set here, never cleared. It is raised when
                            // any sample is 2 or more from the mean, or when fewer than
                            // measurePowerCnt samples were kept.
                            avg = vec.Average();

                            foreach (double item in vec)
                            {
                                if (Utils.GE(Math.Abs(item - avg), 2)) 
                                {
                                    doubtValue = true;
                                    break;
                                }
                            }

                            if (vec.Count != measurePowerCnt) 
                            {
                                doubtValue = true;
                            }
                        }

                        // With more than two samples the lowest and highest are dropped. For
                        // example, -20, -21 and -25 keep only -21. The rest are averaged after
                        // LogToReal and converted back with RealToLog.
                        vec.Sort();
                        if (vec.Count > 2)
                        {
                            vec.RemoveAt(0);
                            vec.RemoveAt(vec.Count - 1);
                        }
                        for (int i = 0;i < vec.Count;i++)
                        {
                            sum += Utils.LogToReal(vec[i]);
                        }
                        eirp = Utils.RealToLog(sum / vec.Count);

                        break;
                    }
                }
                // Counts readings that timed out with no value. On the second one, the signal is
                // cycled, a connection check is forced and the counter is reset.
                if (oiowan != 0 && Utils.SE(eirp, IMeterCMW270WIFI.NeedFix))
                {
                    if (++eirpTrgTimeOutCnt >= 2)
                    {
                        TurnOffSignal();
                        CommonFunction.DoBusyWait(500);
                        TurnOnSignal();
                        checkConn = true;
                        eirpTrgTimeOutCnt = 0;
                    }
                }
                // ENP is put back to the EIRP setting whatever the outcome.
                SetENP(enpEirp);
                // Any valid reading clears the timeout count, so only back-to-back failures
                // trigger the signal restart.
                if (Utils.NE(eirp, IMeterCMW270WIFI.NeedFix))
                {
                    eirpTrgTimeOutCnt = 0;
                }
                //考虑Vs Lower线损
                double loss = 0.0;
                // The path-loss delta is looked up by uplink channel and defaults to 0. For
                // example, a reading of -10 with a delta of 1.5 gives -8.5.
                string kFactorKey = uplinkChannel.ToString();
                if (plTrpDeltaSet.ContainsKey(kFactorKey))
                {
                    loss = plTrpDeltaSet[kFactorKey];
                }
                // NeedFix passes through unchanged so the delta is never applied to the marker.
                eirp = Utils.SE(eirp, IMeterCMW270WIFI.NeedFix)
                    ? IMeterCMW270WIFI.NeedFix : eirp + loss;
                rl.isOK = true;
            }
            catch (Exception e)
            {
                // Exceptions become a failed result whose message includes the stack trace.
                rl.isOK = false;
                rl.message = e.Message + e.StackTrace;
            }
            return rl;
        }

        /// <summary>
        /// Cycles the signal, then reruns the page setup and DUT connection only when IsConnected
        /// fails. It returns success either way, so callers must check the link again.
        /// </summary>
        public ReturnInfo Reconnect()
        {
            // Setting checkConn makes the IsConnected checks that follow run the connection test.
            checkConn = true;
            if (!IsConnected().isOK)
            {
                TurnOffSignal();
                CommonFunction.DoBusyWait(500);
                TurnOnSignal();
                OptimizePage();
                ToConnectDUT(out string errMsg);
                FinishPage();
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Waits up to ten 2-second polls for the link to return by itself. Only then does it cycle
        /// the signal and poll up to thirty more times.
        /// </summary>
        private ReturnInfo ReconnectWithSweepMode()
        {
            LogHelper.Test(LogLevel.Debug, "Reconnect DUT.");
            checkConn = true;
            int retry = 10;
            while (retry-- > 0)
            {
                CommonFunction.DoBusyWait(2000);
                if (IsConnected().isOK)
                {
                    return new ReturnInfo(true);
                }
            }
            TurnOffSignal();
            CommonFunction.DoBusyWait(1000);
            TurnOnSignal();
            OptimizePage();
            retry = 30;
            while (retry-- > 0)
            {
                CommonFunction.DoBusyWait(2000);
                if (IsConnected().isOK)
                {
                    break;
                }
                // After the last poll retry has reached 0, so exactly thirty polls are made before
                // failing. FinishPage runs only after a successful poll.
                if (retry == 0)
                {
                    return new ReturnInfo(false, 0, "Fail to reconnect DUT");
                }
            }
            FinishPage();
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 读取灵敏度
        /// </summary>
        private ReturnInfo GetEis(out double eis)
        {
            // Like GetEirp, eis starts at NeedFix so skipped or failed paths report no value.
            eis = IMeterCMW270WIFI.NeedFix;
            ReturnInfo rl = new ReturnInfo();
            rl.isOK = false;
            try
            {
                int c = 6;
                double _0d = 0d,
                       _1d = 0d;

                string _t;
                gpib.Collect($"CONFigure:WLAN:SIGN{signalNum}:PGEN:CONFig?", out string pgenConfig, out _t);
                // Sensitivity needs the PER generator state whatever the test path, unlike
                // GetEirp's uplink choice.
                if (!pgenConfig.ToUpper().Contains(wifiModel.publicPart.packetGeneratorStateForPER))
                {
                    gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:PGEN:CONFig " + 
                                $"{wifiModel.publicPart.packetGeneratorStateForPER}," +
                                $"{wifiModel.publicPart.pingPacketsInterval.Value}," +
                                $"{wifiModel.publicPart.pingPayloadSize.Value}," +
                                $"{wifiModel.publicPart.pingPacketsType}");
                }
                // PER payload size and packet interval are set on every call, before any
                // connection handling.
                gpib.Control(GetCmd("PerPayLoadSize"), wifiModel.publicPart.perPayloadSize.Value);
                gpib.Control($"CONFigure:WLAN:SIGN{signalNum}" + ":PER:DINTerval {0}", wifiModel.publicPart.perPacketsInterval.Value);

                while (c-- > 0)
                {
                    if (!IsConnected(checkConn).isOK)
                    {
                        if (isSweepMode)
                        {
                            eis = IMeterCMW270WIFI.NeedFix;
                            rl = ReconnectWithSweepMode();
                            if (!rl.isOK)
                            {
                                return rl;
                            }
                        }
                        else
                        {
                            // In the skip case ENP is restored to the EIRP setting and success is
                            // returned without running a search.
                            Reconnect();
                            if (ShouldSkipThisPos())
                            {
                                SetENP(enpEirp);
                                eis = IMeterCMW270WIFI.NeedFix;
                                rl.isOK = true;
                                return rl;
                            }
                        }
                    }
                    // With self-adaptation off, the loop stops after the first connection check.
                    // The braced block below is plain scoping, not part of the if.
                    if (!Convert.ToBoolean(wifiModel.publicPart.enforceExpectedPowerSelfAdapt))
                        break;
                    {
                        //Wifi适配性调整，如果第一次搜BER 100%，就提高enp,再搜
                        ReadPerPower(wifiModel.publicPart.minimumnumberofPacketsforSearch.Value, out _1d, out _0d);
                        // When a usable power is returned, ENP is set to that power plus enpGap
                        // (then clamped by SetENP) and adaptation ends. For example, 10 with a gap
                        // of 3 gives 13.
                        if (_1d != IMeterCMW270WIFI.NeedFix)
                        {
                            var enpAttach = _1d + wifiModel.publicPart.enpGap.Value;
                            SetENP(enpAttach);
                            break;
                        }
                        ReadBLER(wifiModel.publicPart.minimumnumberofPacketsforSearch.Value, out _0d);
                        // Only a BLER of exactly 100 restarts the signal. Any other value, or a
                        // failed ReadBLER, just uses up one of the six passes.
                        if (_0d.Equals(100))
                        {
                            TurnOffSignal();
                            CommonFunction.DoBusyWait(500);
                            TurnOnSignal();
                            checkConn = true;
                        }
                    }
                }
                // The search runs after the loop even when all six passes ended without
                // adaptation. A search failure returns before ENP and downlink power are restored.
                rl = FindSens(out eis);
                if (!rl.isOK)
                {
                    return rl;
                }

                SetENP(enpEirp);
                // curTxPower is reset together with the instrument so later searches and
                // recoveries start from the burst power.
                SetCTSTxPower(curTxPower = wifiModel.publicPart.txBurstPower.Value);

                // The delta is subtracted here, the opposite sign to EIRP. For example, a
                // sensitivity of -70 with a delta of 2 gives -72.
                double loss = 0;
                string kFactorKey = uplinkChannel.ToString();
                if (plTisDeltaSet.ContainsKey(kFactorKey))
                {
                    //ETS = Sens_Minimum_Power - CABLE_LOSS(T) 
                    loss = plTisDeltaSet[kFactorKey];
                }
                eis = Utils.SE(eis, IMeterCMW270WIFI.NeedFix)
                    ? IMeterCMW270WIFI.NeedFix : eis - loss;
                rl.isOK = true;
            }
            catch (Exception e)
            {
                rl.isOK = false;
                rl.message = e.Message + e.StackTrace;
            }
            return rl;
        }

        /// <summary>
        /// 聚会获得BLER
        /// </summary>
        /// <param name="bpfNum">包数量</param>
        /// <param name="ber">BLER值</param>
        /// <returns>是否成功</returns>
        private ReturnInfo ReadBLER(int bpfNum, out double ber)
        {
            // Runs PER through RunPER and parses "code,value" replies. It allows up to three tries
            // and returns at once on a fatal reliability code or a transport failure.
            ReturnInfo rl = new ReturnInfo();
            rl.isOK = false;
            int tryTimes = 0;
            int errCode = 0;
            ber = 0;

            string res = string.Empty;
            string errMsg = string.Empty;
            string[] vec = null;

            // The measurement sample count is rewritten only when it differs from bpfNum.
            gpib.Collect(GetCmd("DLMsrSmpl?"), out int dlMsrSmpl, out _);        
            if (dlMsrSmpl != bpfNum)
            {
                gpib.Control(GetCmd("DLMsrSmpl"), bpfNum);
            }
            while (tryTimes++ < 3)
            {
                // Up to three RunPER attempts, with recovery between attempts that come back
                // without a result.
                for (int i = 0; i < 3; i++)
                {
                    rl = RunPER(out res, out bool isOK);
                    if (!rl.isOK)
                    {
                        return rl;
                    }
                    if (isOK)
                    {
                        break;
                    }
                    if (isSweepMode)
                    {
                        rl = ReconnectWithSweepMode();
                        if (!rl.isOK)
                        {
                            return rl;
                        }
                    }
                    else
                    {
                        // Non-sweep recovery stops the measurement and reconnects. It then sets
                        // downlink power one maximum step above curTxPower without storing it in
                        // curTxPower, and re-sends the stored ENP.
                        gpib.Control(GetCmd("StopDLMsr"));
                        Reconnect();
                        SetCTSTxPower(curTxPower + wifiModel.publicPart.maximumSearchStepSize.Value);
                        SetENP();
                        //单独RX测试时，需要增加延时,否则会出现BER =100%
                        CommonFunction.DoBusyWait(2000);
                    }
                }

                // An empty reply gives NeedFix for this try. For example, "0,12.5" gives code 0
                // and BLER 12.5. An unparseable code falls back to 102 and an unparseable BLER to
                // NeedFix.
                if (string.IsNullOrEmpty(res))
                {
                    ber = IMeterCMW270WIFI.NeedFix;
                }
                else
                {
                    vec = res.Split(',');
                    errCode = Utils.StrParseInt(vec[0], 102);
                    ber = Utils.StrParseDouble(vec[1], IMeterCMW270WIFI.NeedFix);
                    LogHelper.Test(LogLevel.Debug, $"BLER = {ber}%");
                }


                // A reliable reading with a real BLER ends the call. A reliable NeedFix leads to
                // another outer try, and any other reliability fails at once with its code.
                if (ParseReliability(errCode) == CMW270Enum.Reliability.OK)
                {
                    if (Utils.NE(ber, IMeterCMW270WIFI.NeedFix))
                    {
                        rl.isOK = true;
                        return rl;
                    }
                }
                else
                {
                    rl.isOK = false;
                    rl.message = $"WIFI RSCMW270 ReadBLER() Failed with reliability {errCode}.";
                    return rl;
                }
            }
            // Reached only after three reliable tries that all gave NeedFix.
            rl.isOK = false;
            rl.message = "WIFI RSCMW270 BER was NaN for 3 times.";
            return rl;
        }

        /// <summary>
        /// 执行PER功能
        /// </summary>
        /// <returns>执行结果</returns>
        private ReturnInfo RunPER(out string res, out bool rlt)
        {
            ReturnInfo rl = new ReturnInfo();
            rl.isOK = false;
            // Number of status polls. For example, a 10-second timeout with 200 ms polling gives
            // 50 polls.
            int timeOut = (int)wifiModel.publicPart.perTestTimeout.Value * 1000 / wifiModel.publicPart.perACKPoll.Value;
            rlt = false;
            res = string.Empty;

            // Stops any running downlink measurement and waits for completion before a new one is
            // started.
            gpib.Control(GetCmd("StopDLMsr"));
            OPC(5000);

            CommonFunction.DoBusyWait(wifiModel.publicPart.perACKPoll.Value);
            // ASYNC starts the measurement and polls its state. Any other method uses one blocking
            // query.
            if (wifiModel.publicPart.perACKMethod.ToUpper().Contains("ASYNC"))
            {
                gpib.Control(GetCmd("RxMsrInit"));
                do
                {
                    CommonFunction.DoBusyWait(wifiModel.publicPart.perACKPoll.Value);
                    rlt = gpib.Collect(GetCmd("BerState?"), out string bst, out string errMsg);
                    if (!rlt)
                    {
                        rl.message = "Failed to query signal port and path," + errMsg;
                        return rl;
                    }
                    // Results are fetched only once the state reports "RDY". A failed state query
                    // ends the call at once.
                    if (bst.Contains("RDY"))
                    {
                        rlt = gpib.Collect(GetCmd("FetchMsrBER?"), out res, out errMsg);
                        if (!rlt)
                        {
                            rl.message = "Failed to FetchMsrBER = " + res + "," + errMsg;
                            return rl;
                        }
                        rl.isOK = true;
                        return rl;
                    }
                } while (--timeOut > 0);
                rl.isOK = false;
                rl.message = "Timeout to FetchMsrBER";
                return rl;
            }
            else
            {
                rlt = gpib.Collect(GetCmd("MsrBER?"), out res, out string errMsg);
                if (!rlt)
                {
                    rl.message = "Failed to MsrBER," + errMsg;
                    return rl;
                }
                else
                {
                    rl.isOK = true;
                    return rl;
                }
            }
        }

        /// <summary>
        /// 设置下行电平
        /// </summary>
        /// <param name="power">下行电平（CTS电平）</param>
        /// <returns></returns>
        public ReturnInfo SetCTSTxPower(double power)
        {
            // Out-of-range requests are given the nearer limit, dlMin or dlMax, as the fallback.
            power = Utils.CheckRange(power, dlMin, dlMax, power < dlMin ? dlMin : dlMax);
            double cur = 0.0;
            int c = 100;
            // Writes power and reads it back every 50 ms until Contrast accepts the readback, up
            // to 100 times. cur starts at 0, and a failed parse also leaves it at 0.
            while (!CommonFunction.Contrast(cur, power) && c-- > 0)
            {
                gpib.Control(GetCmd(CMW270Enum.FunctionCMD.CALL_POWer.ToString()), power);
                CommonFunction.DoBusyWait(50);
                gpib.Collect(GetCmd(CMW270Enum.FunctionCMD.CALL_POWer_Query.ToString()), out string curPOW);
                double.TryParse(curPOW, out cur);
            }
            // False means the retry budget ran out before the readback matched.
            return new ReturnInfo(c > 0);
        }

        private ReturnInfo SetENP()
        {
            // Sends the stored enp field. Stand-alone mode uses the ENPSa command; otherwise ENP
            // is followed by a 10 ms wait.
            if (standAlone)
            {
                gpib.Control(GetCmd("ENPSa"), enp);
            }
            else
            {
                gpib.Control(GetCmd("ENP"), enp);
                CommonFunction.DoBusyWait(10);
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 设置期望功率
        /// </summary>
        /// <param name="enp"></param>
        /// <returns></returns>
        public ReturnInfo SetENP(double enp)
        {
            // Stores the clamped value in the field so the parameterless overload, which
            // ReadBLER's recovery uses, re-sends the same level.
            this.enp = Utils.CheckRange(enp, enpMin, enpMax, enp < enpMin ? enpMin : enpMax);
            return SetENP();
        }


        /// <summary>
        /// Runs GetEis eisTestTimes times and returns the lowest result. Between runs startTxPower
        /// shifts by eisBackGap, capped at its original value and rounded to a whole number.
        /// </summary>
        public double GetCurrentEis()
        {
            double curRLT = 0d,
                   cEis = 0d,
                   eis = .0d;
            double startPath = startTxPower;
            for (int i = 0; i < eisTestTimes; i++)
            {
                CommonFunction.DoBusyWait(stDelay);
                GetEis(out cEis);
                startTxPower += eisBackGap;
                // The cap means a positive gap keeps the start where it was. For example, a start
                // of -60 with a gap of -2 gives -62, then -64.
                if (Utils.GE(startTxPower,startPath))
                {
                    startTxPower = startPath;
                }
                startTxPower = Math.Round(startTxPower, 0, MidpointRounding.AwayFromZero);		
                SetCTSTxPower(startTxPower);		
                // Gives up only when this run and the previous one both came back as NeedFix,
                // after first putting downlink power back to the burst level.
                if (cEis.Equals(IMeterCMW270WIFI.NeedFix) && curRLT.Equals(IMeterCMW270WIFI.NeedFix))
                {
                    double resetPath = curTxPower = wifiModel.publicPart.txBurstPower.Value;
                    SetCTSTxPower(resetPath);				
                    return IMeterCMW270WIFI.NeedFix;
                }
                else
                {
                    eis = i == 0 ? cEis : Math.Min(eis, cEis);
                }
                curRLT = cEis;
            }
            // On normal completion both the search start and the downlink power are restored for
            // the next call.
            startTxPower = startPath;
            double sppath = curTxPower = wifiModel.publicPart.txBurstPower.Value;
            SetCTSTxPower(sppath);			
            return eis;
        }




        #endregion

        #region 手动校准功能实现
        /// <summary>
        /// "Classic Search" uses FindSensBySrch. Any other method name uses ReadEis, bounded by
        /// worstEis.
        /// </summary>
        private ReturnInfo FindSens(out double sens)    // 找灵敏度
        {
            sens = 0;
            ReturnInfo rl = new ReturnInfo();
            switch (wifiModel.publicPart.testMethod)
            {
                case "Classic Search":
                    rl = FindSensBySrch(out sens);
                    break;
                default:
                    rl = ReadEis(this.worstEis,out sens);
                    break;
            }
            return rl;
        }

        /// <summary>
        /// Three-phase staircase. It steps down coarsely until error rates rise, then steps up
        /// finely until BLER falls to the middle threshold and then to the minimum threshold. The
        /// result is the final power plus half a minimum step.
        /// </summary>
        private ReturnInfo ReadEis(double worst, out double rlt)
        {
            ReturnInfo rl = new ReturnInfo();
            rl.isOK = false;
            // bv is the floor for the downward phase. Once curTxPower is at or below -100, the
            // descent stops.
            double bv = -100, ber = 0;
            rlt = IMeterCMW270WIFI.NeedFix;
            int num = 0;
            double txPower;

            curTxPower = txPower = startTxPower;
            SetCTSTxPower(txPower);
            while (true)
            {
                CommonFunction.DoBusyWait(eisDelay1);
                rl = ReadBLER(wifiModel.publicPart.minimumnumberofPacketsforSearch.Value, out ber);
                if (!rl.isOK) return rl;
                // Reaching the maximum risk threshold ends the descent. Between the middle and
                // maximum thresholds it steps by the middle step; below the middle threshold it
                // steps by the maximum step.
                if (Utils.GE(ber, wifiModel.publicPart.maximumPERRiskThreshold.Value))
                {
                    break;
                }
                else if (Utils.GE(ber, wifiModel.publicPart.middlePERRiskThreshold.Value))
                {
                    if (curTxPower <= bv)
                    {
                        break;
                    }
                    curTxPower = txPower = curTxPower - wifiModel.publicPart.middleSearchStepSize.Value;
                    SetCTSTxPower(txPower);
                }
                else
                {
                    if (curTxPower <= bv)
                    {
                        break;
                    }
                    curTxPower = txPower = curTxPower - wifiModel.publicPart.maximumSearchStepSize.Value;
                    SetCTSTxPower(txPower);
                }
            }
            // Backs up one middle step before the upward search, which reads more packets per
            // measurement.
            curTxPower = txPower = curTxPower + wifiModel.publicPart.middleSearchStepSize.Value;
            SetCTSTxPower(txPower);
            // Number of 100% BLER reads allowed in this phase. For example, a maximum step of 4
            // and a middle step of 1.5 give ceil(2.67) = 3, so the fourth such read fails.
            num = (int)Math.Ceiling(wifiModel.publicPart.maximumSearchStepSize.Value / (double)wifiModel.publicPart.middleSearchStepSize.Value);
            var num2 = 0;
            while (true)
            {
                CommonFunction.DoBusyWait(eisDelay);
                rl = ReadBLER(wifiModel.publicPart.maximumnumberofPacketsforSearch.Value, out ber);
                if (!rl.isOK) return rl;
                if (ber.Equals(100))
                {
                    num2++;
                    CommonFunction.DoBusyWait(stDelay);
                    if (num2 > num)
                    {
                        rl.isOK = false;
                        rl.message = "The DUT's WIFI is dormant or dropped";
                        return rl;
                    }
                }
                if (Utils.LE(ber, wifiModel.publicPart.middlePERRiskThreshold.Value))
                {
                    break;
                }
                // The limit is checked before raising power, so the search fails once curTxPower
                // has passed worst or reached dlMax.
                if (curTxPower > worst || curTxPower >= dlMax)
                {
                    rl.isOK = false;
                    rl.message = "Worst eis";
                    return rl;
                }
                // This phase also climbs by the minimum step, not the middle step.
                curTxPower = txPower = curTxPower + wifiModel.publicPart.minimumSearchStepSize.Value;
                SetCTSTxPower(txPower);
            }
            curTxPower = txPower = curTxPower + wifiModel.publicPart.minimumSearchStepSize.Value;
            SetCTSTxPower(txPower);
            // The dropout limit here uses the minimum step. For example, 4 / 0.5 allows 8 reads at
            // 100%.
            num = (int)Math.Ceiling(wifiModel.publicPart.maximumSearchStepSize.Value / (double)wifiModel.publicPart.minimumSearchStepSize.Value);
            num2 = 0;
            while (true)
            {
                CommonFunction.DoBusyWait(eisDelay);
                rl = ReadBLER(wifiModel.publicPart.maximumnumberofPacketsforSearch.Value, out ber);
                if (!rl.isOK) return rl;
                if (ber.Equals(100))
                {
                    num2++;
                    CommonFunction.DoBusyWait(stDelay);
                    if (num2 > num)
                    {
                        rl.isOK = false;
                        rl.message = "The DUT's WIFI is dormant or dropped";
                        return rl;
                    }
                }
                if (Utils.LE(ber, wifiModel.publicPart.minimumPERRiskThreshold.Value))
                {
                    break;
                }
                if (curTxPower > worst || curTxPower >= dlMax)
                {
                    rl.isOK = false;
                    rl.message = "Worst eis";
                    return rl;
                }
                curTxPower = txPower = curTxPower + wifiModel.publicPart.minimumSearchStepSize.Value;
                SetCTSTxPower(txPower);
            }
            // Reports the midpoint of the last step. For example, a minimum step of 0.5 and a
            // final power of -72 give -71.75. curTxPower keeps this value for later calls.
            curTxPower += wifiModel.publicPart.minimumSearchStepSize.Value / 2d;
            rlt = curTxPower;
            rl.isOK = true;
            return rl;
        }
        #endregion
    }
}
