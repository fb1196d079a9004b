/*
 * Drives an LTE signaling tester over a GPIB link to take TRP and TIS readings from a connected
 * device. Each step looks up a directive with CommonFunction.GetDirective, then either writes it
 * with gpib.Control or reads a reply with gpib.Collect, usually followed by a short busy wait.
 * Connect opens the link that every later call goes through. SetMeasEnv, the band, channel and
 * port setters, and SetTRPEnv or SetTISEnv prepare the cell, and DataCapture then hands off to
 * ReadTrp or ReadTis. Those two readers share fields for expected nominal power, cell power
 * levels, search steps and per-mode PMax, and both use ToConnectDUT to bring the device back to
 * the established state.
 */
using System;
using System.Windows;

using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW500
{
    public partial class CMW500 : IMeterCMW500
    {
        public const string DeviceID = "d736f683b2de4d5cb6930bc96dd";
        public string GetDeviceID()
        {
            return DeviceID;
        }

        /// <summary>
        /// Created in the constructor, opened by Connect and closed by Dispose; every instrument
        /// write and query in this class goes through this one link.
        /// </summary>
        private GPIBNetwork gpib = null;
        /// <summary>
        /// Polling budget for TurnOnSignal and TurnOffSignal. Each pass deducts 1000 before it
        /// runs, so 12000 allows 11 set-and-check passes. ReadTrp declares a local variable with
        /// the same name that hides this field.
        /// </summary>
        public int timeout = 12000;
        /// <summary>
        /// Expected nominal power that InitTemplate, DataCapture and ReadTis pass to ReadTrp.
        /// SetENP overwrites it, so the ENP that ReadTrp settles on becomes the starting value for
        /// the next measurement.
        /// </summary>
        private double testEnp = 15;
        /// <summary>
        /// Coarse power step for ReadTis's first descent; SetTXMaxstep replaces it.
        /// </summary>
        private double TXMaxstep = 1;
        /// <summary>
        /// Fine power step for ReadTis's second descent. The search ends when the current step
        /// equals this value, so setting it equal to TXMaxstep ends the search after the first
        /// descent.
        /// </summary>
        private double TXMinstep = 0.1;

        /// <summary>
        /// Level where ReadTis starts descending. A final TIS result equal to this level is tagged
        /// as unreliable.
        /// </summary>
        private double cellPowerForTest = -60;
        /// <summary>
        /// Downlink level applied before signaling is switched on or off, at the end of SetTRPEnv,
        /// and before each ReadTis connection attempt.
        /// </summary>
        private double cellPowerForConnect = -55;
        /// <summary>
        /// Stored by SetPMax(type, pmax) for TRP and re-applied by every SetTRPEnv call; null is
        /// sent as "OFF".
        /// </summary>
        private double? pMaxTRP = null;
        /// <summary>
        /// Stored by SetPMax(type, pmax) for TIS. SetTISEnv applies it right after SetTRPEnv has
        /// applied the TRP value, so the TIS value is the one left in place.
        /// </summary>
        private double? pMaxTIS = null;

        public bool ConnStandard { get; set; }
        
        public const int ExpectPower = 15;
        /// <summary>
        /// Chooses ReadTis's metric: true uses BLER, false uses 100 minus throughput. TisIsBLER
        /// changes it.
        /// </summary>
        private bool isBLER = true;
            
        public CMW500()
        {
            gpib = new GPIBNetwork();
        }

        /// <summary>
        /// Only the address is used; port and other are ignored. When gpib.Open fails, the result
        /// carries a fixed error code and message key instead of the link's own error.
        /// </summary>
        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            if (!gpib.Open(address).isOK)
                return new ReturnInfo(false, 903005, "trans0531");

            return new ReturnInfo(true);
           
        }

        public ReturnInfo Dispose()
        {
            // Passes the link's close result straight through.
            return gpib.Close();
        }

        /// <summary>
        /// A null value returns false without writing anything. The other nullable setters further
        /// down follow the same guard.
        /// </summary>
        public ReturnInfo SetOFFSET_Tw(int? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_Tw), value.Value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetOFFSET_Rw(int? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_Rw), value.Value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetOLNP(int? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_OLNP), value.Value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetCLTP(int? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_CLTP), value.Value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Runs a fixed bring-up: measurement environment, four preset values, signaling on, a
        /// connection, then one TRP pass.
        /// </summary>
        public ReturnInfo InitTemplate()
        {
            SetMeasEnv();

            // Writes the same four directives that SetOFFSET_Tw, SetOFFSET_Rw, SetOLNP and SetCLTP
            // expose, with fixed values and without their per-write waits.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_Tw), 35);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_Rw), 35);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_OLNP), 20);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_CLTP), 23);

            TurnOnSignal();
            String state;
            int retry = 0;
            // Allows three ToConnectDUT attempts in total. The first failure makes retry 1 and the
            // second makes it 2, each followed by another TurnOnSignal. The third failure reaches
            // 3 and returns false with the last state read.
            while (!ToConnectDUT(out state).isOK)
            {
                if (++retry >= 3)
                    return new ReturnInfo(false, 0, "Failed to connect DUT, state: " + state);
                TurnOnSignal();   
            }

            // The reading is discarded. The call is there for ReadTrp's side effects: it applies
            // the TRP environment and leaves testEnp and the instrument's ENP at whatever level
            // its adjustment loop last set.
            ReadTrp(out double power, testEnp);

            return new ReturnInfo(true);
        }

        public ReturnInfo Initialize() 
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo SetMeterTestPara(EnumModeType testType, object obj)
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Fills t with a single double reading for the given mode. Extra parameters are used only
        /// for TIS, where para[0] is the pass threshold.
        /// </summary>
        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t,params Object[] para)
        {
            t = default;
            // The reading is boxed and unboxed as T. Any T other than double would throw
            // InvalidCastException at that cast, so it is rejected here instead.
            if (!typeof(T).Equals(typeof(double)))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not double");
            }
               
            ReturnInfo result = null;
            double value = double.NaN;
            switch (testType)
            {
                case EnumModeType.TRP:
                    // TRP is measured only once ToConnectDUT reports the established state. That
                    // can take up to its full poll count, with signaling cycled along the way.
                    if (ToConnectDUT(out string status).isOK)
                    {
                        result = ReadTrp(out value, testEnp);
                        t = (T)(Object)value;
                        // A NaN reading becomes a failure even when ReadTrp reported success, for
                        // example on its early "unreliable" return before any measurement.
                        return double.IsNaN(value) ? new ReturnInfo(false) : result;
                    }
                    else
                    {
                        t = default(T);
                        return new ReturnInfo(false, 0, "is disconnect");
                    }
                   
                case EnumModeType.TIS:
                    // para[0] must be a boxed double. Unboxing needs the exact type, so passing
                    // the int 5 would throw instead of converting.
                    if (para.Length == 0)
                        return new ReturnInfo(false, 0, "has not BLER or Throughput Loss");
                    result = ReadTis((double)para[0], out value);
                    t = (T)(Object)value;
                    return double.IsNaN(value) ? new ReturnInfo(false) : result;
                default:
                    t = default;
                    return new ReturnInfo(false);
            }
        }

        /// <summary>
        /// Sets the downlink to the connect level first, then repeats the OFF write and a state
        /// query once per pass until the reply reads OFF in any letter case, for at most 11 passes.
        /// </summary>
        public ReturnInfo TurnOffSignal()
        {
            SetCTSTxPower(cellPowerForConnect);
            int remaining = timeout;
            while ((remaining -= 1000) > 0)
            {
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Signal_State), "OFF");
                CommonFunction.DoBusyWait(1000);
                if (gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_Signal_State), out string state)
                    && state.ToUpper() == "OFF")
                    return new ReturnInfo(true);
            }
            return new ReturnInfo(false, 0, "Failed to turn off signaling.");
        }

        /// <summary>
        /// Mirrors TurnOffSignal with ON. A false result is not checked by InitTemplate or
        /// SetCommPara, which rely on the following connection step to notice a problem.
        /// </summary>
        public ReturnInfo TurnOnSignal()
        {
            SetCTSTxPower(cellPowerForConnect);
            int remaining = timeout;
            while ((remaining -= 1000) > 0)
            {
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Signal_State), "ON");
                CommonFunction.DoBusyWait(1000);
                if (gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_Signal_State), out string state)
                    && state.ToUpper() == "ON")
                    return new ReturnInfo(true);
            }
            return new ReturnInfo(false, 0, "Failed to turn on signaling.");
        }

        /// <summary>
        /// Signaling is switched off before the reset. The operation-complete query is then polled
        /// up to 10 times with a 1000 wait before each poll; only a reply of 1 counts as success.
        /// </summary>
        public ReturnInfo Restart()
        {
            TurnOffSignal();
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Reset));
            for (int i = 0; i < 10; i++)
            {
                CommonFunction.DoBusyWait(1000);
                if (gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_OPC), out int complete) && complete == 1)
                    return new ReturnInfo(true);
            }
            return new ReturnInfo(false, 0, "Preset maybe failed.");
        }

        /// <summary>
        /// Returns an empty string when the query fails or the reply is null. The reply is
        /// otherwise returned as read, without the upper-casing that ToConnectDUT applies.
        /// </summary>
        public string ConnectState
        {
            get
            {
                if (!gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_Conn_State), out string state))
                    return string.Empty;
                return state ?? string.Empty;
            }
        }

        public ReturnInfo StartCall()
        {
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.TEST_MODE_CALL_STATE), "CONN");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo RingOff()
        {
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.TEST_MODE_CALL_STATE), "DISC");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Polls the connection state until it reads CEST, starting a call once when the device
        /// reports ATT. state returns the last upper-cased reply, which SetCommPara inspects after
        /// a failure.
        /// </summary>
        public ReturnInfo ToConnectDUT(out string state, int timeOutSecond = 60)
        {
            bool canCall = true;
            while (true)
            {
                // Cycles signaling whenever timeOutSecond minus one is a multiple of 10. With the
                // default 60 this happens at 51, 41, 31, 21, 11 and 1, and the first poll does not
                // trigger it.
                if ((timeOutSecond - 1) % 10 == 0)
                {
                    TurnOffSignal();
                    CommonFunction.DoBusyWait(3000);
                    TurnOnSignal();
                }
                gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_Conn_State), out state);
                // A null reply becomes an empty string, so the comparisons below never see null.
                state = state != null ? state.ToUpper() : string.Empty;
                // StartCall is issued only on the first ATT reply. That pass does not count down
                // timeOutSecond; it only waits before the next poll.
                if (canCall && state == "ATT")
                {
                    StartCall();
                    canCall = false;
                    CommonFunction.DoBusyWait(1000);
                }
                else
                {
                    if (state == "CEST")
                        return new ReturnInfo(true);
                    // Every poll that is neither CEST nor the first ATT uses up one unit. With 60
                    // the method gives up after 60 such polls.
                    if (--timeOutSecond > 0)
                        CommonFunction.DoBusyWait(1000);
                    else
                        return new ReturnInfo(false);
                }
            }
        }

        /// <summary>
        /// Writes OFF to the connection signaling-state directive and reports success without
        /// reading it back.
        /// </summary>
        public ReturnInfo FinishPageDesense()
        {
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Conn_SigState), "OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Brings duplex mode and band in line with the request, changing only what the instrument
        /// reports as different. A failed query returns "query error" before any further writes.
        /// </summary>
        public ReturnInfo SetBand(string duplexMode, string bandNum, string tddUlDlCfg, string ssf)
        {
            if (!gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_Duplex_Mode), out string val))
                return new ReturnInfo(false, 0, "query error");

            // Signaling is switched off before a duplex change. The TDD configuration and SSF are
            // written only when the mode actually changes to TDD, not when it was already TDD.
            if (val.ToUpper() != duplexMode.ToUpper())
            {
                TurnOffSignal();
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Duplex_Mode), duplexMode.ToUpper());
                CommonFunction.DoBusyWait(50);
                if (duplexMode.ToUpper() == "TDD")
                {
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_TDD_Config), tddUlDlCfg);
                    CommonFunction.DoBusyWait(50);
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.MCU_TDD_SSF), ssf);
                    CommonFunction.DoBusyWait(50);
                }
            }

            if (!gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_Band), out val))
                return new ReturnInfo(false, 0, "query error");

            // bandNum loses its first four characters before the comparison; for example "Band7"
            // gives "7", so the expected reply is "OB7". A bandNum shorter than four characters
            // throws ArgumentOutOfRangeException.
            if (val.ToUpper() != "OB" + bandNum.Remove(0, 4))
            {
                // With duplexMode "UDEF" the band number is not sent. A fixed set of user-defined
                // band directives is written instead.
                if (duplexMode.ToUpper() != "UDEF")
                {
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Band), bandNum.Remove(0, 4));
                    CommonFunction.DoBusyWait(50);
                }
                else
                {
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UDEF_BAND_RESET));
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UDEF_FREQ_OFFSET), 0d);
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UDEF_BAND_INDICATOR), 61);
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UDEF_UL_CHANNEL_MIN), 0);
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UDEF_UL_CHANNEL_MAX), 600);
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UDEF_DL_FREQ_MIN), 2.11e9);
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UDEF_DL_CHANNEL_OFFSET), 0);
                }
            }
            // Written on every call that gets past both queries, whether or not anything changed.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Band_Follow), "OFF");
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Maps two display labels to their instrument codes; any other text is sent unchanged.
        /// </summary>
        public ReturnInfo SetScheduleType(string styp)
        {
            string type = styp;
            switch (styp)
            {
                case "User defined TTI Based": type = "UDTT"; break;
                case "User defined Channel": type = "UDCH"; break;
            }
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Schedule_Type), type);

            if (!gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_Schedule_Type), out string val))
                return new ReturnInfo(false, 0, "query error");
            // The type has already been written when these checks return false. The messages ask
            // the operator to set the RB values by hand before continuing.
            if (val.ToUpper() == "CQI")
                return new ReturnInfo(false, 0, "Scheduling type is \"CQI\", which is not suitable for testing. Please fix it and set \"RB\" manually then click 'OK' to continue.");
            if (styp.ToUpper() == "RMC")
                return new ReturnInfo(false, 0, "In case of \"RMC\" scheduling type, please confirm the \"RB\" settings by directly manipulating CMW500, then click 'OK' to continue.");
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Writes the uplink or downlink channel and reads it back until CommonFunction.Contrast
        /// accepts the read-back value, for at most 100 passes. An unparsable reply leaves value at
        /// 0.
        /// </summary>
        public ReturnInfo SetChannel(int channel, bool isUpLink)
        {
            double value = 0;
            int t = 100;
            if (isUpLink)
            {
                while (!CommonFunction.Contrast(value, channel) && t-- > 0)
                {
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_UL_Channel), channel);
                    CommonFunction.DoBusyWait(50);
                    gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_UL_Channel), out String rstString);
                    double.TryParse(rstString, out value);
                }
            }
            else
            {
                while (!CommonFunction.Contrast(value, channel) && t-- > 0)
                {
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_DL_Channel), channel);
                    CommonFunction.DoBusyWait(50);
                    gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_DL_Channel), out String rstString);
                    double.TryParse(rstString, out value);
                }
            }

            // The write loop's outcome is not checked. Success depends only on the
            // operation-complete reply being "1" and the all-cell-state reply having exactly two
            // comma-separated fields.
            if (gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_OPC), out string val) && val == "1")
            {
                CommonFunction.DoBusyWait(50);
                string[] arr = null;
                if (gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_Cell_State_All), out val)
                    && (arr = val.Split(',')).Length == 2)
                {
                    // An extra 1000 wait is added whenever the second cell-state field is anything
                    // other than ADJ.
                    if (arr[1].ToUpper() != "ADJ")
                        CommonFunction.DoBusyWait(1000);
                    return new ReturnInfo(true);
                }
            }
            return new ReturnInfo(false, 0, "Channel setting maybe failed.");
        }

        public ReturnInfo SetULFrq(double frq)
        {
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_UL_Frq), frq);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetDLFrq(double frq)
        {
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_DL_Frq), frq);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Sets the downlink cell power and confirms it by reading it back.
        /// </summary>
        public ReturnInfo SetCTSTxPower(double power)
        {
            // The target is rounded to one decimal before comparing with the read-back; for
            // example -55.04 becomes -55.0.
            power = Math.Round(power, 1);

            double value = 0;
            int t = 100;

            // At most 100 write-and-read passes. t starts at 100 and is decremented only when a
            // pass is about to run, so a match on the first read-back leaves t at 99.
            while (!CommonFunction.Contrast(value, power) && t-- > 0)
            {
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_DL_SET_PWR_SingleChannel), power);
                CommonFunction.DoBusyWait(50);
                gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_DL_QUERY_PWR_SingleChannel), out String rstString);

                double.TryParse(rstString, out value);
            }
            
            // Returns false when all 100 passes end without a match; t then ends at -1.
            return new ReturnInfo(t > 0);
        }

        /// <summary>
        /// Applies the target power (33, or OFF when MaxOnOff is false) and a fixed set of cell
        /// options, then tries to connect. Each path ends with signaling switched on and a true
        /// result.
        /// </summary>
        public ReturnInfo SetCommPara(bool MaxOnOff = true)
        {
            string state = string.Empty;

            if (MaxOnOff)
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.TARGET_POWER_CHANGE), 33);
            else
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.TARGET_POWER_CHANGE), "OFF");
            CommonFunction.DoBusyWait(1000);

            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.PSX1_MODE), "NS01");
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.PSX1_BOXW), "ON");

            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CTS_PCC_SUB_BAND), "RED");
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CTS_UL_SCHDLTP), "BHAN");

            // When connecting fails, the OLNP and CLTP presets are written again with the same
            // values InitTemplate uses.
            if (!ToConnectDUT(out state).isOK)
            {
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_OLNP), 20);
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_PreSet_CLTP), 23);

                // state holds ToConnectDUT's upper-cased last reply. The fixed authentication,
                // security and network-identity profile below is written, with signaling off, only
                // when the device was not left at ATT.
                if (state != "ATT")
                {
                    TurnOffSignal();
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_STATE), "ON");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_SECU_NAS_IPR), "ON");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_SECU_AS_IPR), "ON");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_ALGORITHM), "NULL");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_OP_STATE), "OFF");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_OP_CODE), "00000000000000000000000000000000");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_SECU_KEY), "000102030405060708090A0B0C0D0E0F");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_RAND), "EVEN");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_IMSI), "001010123456063");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.GSCN_MCC), "1");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.GSCN_MNC_DIGITS), "TWO");
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.GSCN_MNC), "1");
                }
            }

            // These two settings and the final TurnOnSignal run whether or not the connection
            // succeeded.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSP_INTRA_FREQ_REDIR_PRIO), 0);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSP_LTE_REDIR_CDMA_MODE), "OFF");
            TurnOnSignal();
            return new ReturnInfo(true);
        }

        public ReturnInfo GetENP(out double enp)
        {
            // The expected nominal power is read straight into enp; a failed query returns false
            // with a message.
            if (!gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_ENP), out enp))
                return new ReturnInfo(false, 0, "Failed to query Exp. Norminal Power.");

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Puts the instrument into the LTE signaling measurement context and switches off the
        /// power-control directive.
        /// </summary>
        public ReturnInfo SetMeasEnv()
        {
            // The reply is upper-cased before the check below.
            gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Query_Session_Meas), out string val);
            val = val.ToUpper();

            // The connection type is changed only when the current reply is neither CSP nor
            // CSPATH.
            if (val != "CSP" && val != "CSPATH")
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Conn_Type), "LTE Sig1");
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Switch_Conn_SigSrc), "ON");

            CommonFunction.DoBusyWait(1000);

            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_SIG1_Power_Control), "OFF");

            CommonFunction.DoBusyWait(50);

            return new ReturnInfo(true);
        }

        /// <summary>
        /// Reapplies the TRP PMax and the full multi-evaluation setup, then sets the downlink to
        /// the connect level. ReadTrp calls this at the start of every measurement, so earlier
        /// overrides are reset each time.
        /// </summary>
        public ReturnInfo SetTRPEnv()
        {
            SetPMax(pMaxTRP);
            // 配置测试message和测试参数
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_MEAS_With_SSCH));
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_MEAS_Subframe_Control), "AUTO");
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_MEAS_MeasMode), "SING");
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_MEAS_MeasLimit), 5);
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Setquery_MEAS_Postproc_I), 5);
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_MEAS_DFrame), 1);
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_MEAS_PCountInt), 1);
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_MEAS_UEPower), 2);
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_SetQuery_MEAS_Trigger_MDirect), "LTE Sig1: FrameTrigger");
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_SetQuery_MEAS_UEPType), 0);
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_SetQuery_MEAS_UEPMCount), 0);

            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_PCC_MEAS_EX_LPCM), "MAXP");
            CommonFunction.DoBusyWait(50);

            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_TXMContinual_Setting), "TXM", "ON");
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.POWER_LEVEL_CONTROL), "MAN");
            CommonFunction.DoBusyWait(50);

            SetCTSTxPower(cellPowerForConnect);

            return new ReturnInfo(true);
        }


        public ReturnInfo SetTISEnv(int? subframes ,bool earlyDecide = true)
        {
            // The TRP setup runs first and sets the TRP PMax; the TIS PMax is applied right after,
            // so the TIS value is the one left in place.
            SetTRPEnv();
            SetPMax(pMaxTIS);

            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_MeasMode), "SING");//独立测试模式
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_PostEval_Enable), "ERC1");//允许多次测试
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_PostEval_Number), 0);// 设置参与统计到的subframe总数
            CommonFunction.DoBusyWait(50);
            // A null subframe count falls back to 1000.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_LimitSTOPCondition_LC), subframes ?? 1000);
                                                                                                    //  Sets the maximum number of FSs per RF level setting to be measured.
                                                                                                    // The middle-layer test time is about LC * 100ms
            if (earlyDecide)
            {
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_LimitSTOPCondition_LS), "CLEV"); //设置ToleranceFail提前终止测量
                CommonFunction.DoBusyWait(50);
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_LimitSTOPCondition_RLV), 0);// 设置提前停止测量的reliabitity的级数
                CommonFunction.DoBusyWait(50);
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_LimitSTOPCondition_MCON), "P050"); // 设置返回ToleranceFail的最大tolerace；
                //P50 to use default setting 0.5dB
            }
            else
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_LimitSTOPCondition_LS), "NONE"); //允许多次测试

            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_LTE_MultiEval_MeasControl_IdMTimer), 120);// 单位0.1s

            CommonFunction.DoBusyWait(100);

            return new ReturnInfo(true);
        }


        /// <summary>
        /// Remembers PMax for TIS or TRP so that later SetTISEnv or SetTRPEnv calls re-apply it.
        /// For any other mode the value is only sent now and not stored.
        /// </summary>
        public ReturnInfo SetPMax(EnumModeType type, double? pmax)
        {
            if (type == EnumModeType.TIS) pMaxTIS = pmax;
            else if (type == EnumModeType.TRP) pMaxTRP = pmax;
            return SetPMax(pmax);
        }

        public ReturnInfo SetPMax(double? pmax)
        {
            // Null sends "OFF"; any other value is sent as its ToString() text.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.TARGET_POWER_CHANGE), pmax?.ToString() ?? "OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Waits for the connection state to leave ALER, PAG or REL, polling every 2000 units.
        /// </summary>
        public bool WaitSignaling()
        {
            int period = 2000;

            // Integer division makes 20 / 2000 equal 0, so Math.Max gives 10 polls.
            int timeOut = Math.Max(10, 20 / period);

            String state = ConnectState;
            while ((state == "ALER" || state == "PAG" || state == "REL") && timeOut-- > 0)
            {
                state = ConnectState;
                CommonFunction.DoBusyWait(period);
            }
            // Returns false once all ten polls are used with the state still in one of those three
            // values.
            return timeOut > 0;
        }

        public ReturnInfo SetENPMode(string mode)
        {
            string mode1 = string.Empty;
            // AUTO in any case, with surrounding spaces, selects ULPC; every other input,
            // including an empty string, selects MAN.
            if (mode.Trim().ToUpper() == "AUTO")
            {
                mode1 = "ULPC";
            }
            else
            {
                mode1 = "MAN";
            }
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.POWER_LEVEL_CONTROL), mode1);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetENPMargin(int? Margin)
        {
            if (Margin == null)
                return new ReturnInfo(false);
            // The margin is written only when the power-control type reads MAN. Otherwise, or if
            // the query fails, the method returns false and writes nothing.
            if (gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.POWER_LEVEL_CONTROL_TYPE), out string val))
            {
                if (val.ToUpper() == "MAN")
                {
                    gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.MAN_PLC_ENPM), Margin.Value);
                    CommonFunction.DoBusyWait(50);
                    return new ReturnInfo(true);
                }
            }
            return new ReturnInfo(false);
        }

        /// <summary>
        /// Waits for signaling to settle, writes both target-power change directives, and drops the
        /// downlink to -65 with the MAXP uplink mode.
        /// </summary>
        public ReturnInfo OptimizePage()
        {
            WaitSignaling();
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.LTE_SIG1_Power_Control_CHANGE_TP_1));
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.LTE_SIG1_Power_Control_CHANGE_TP_2));

            SetCTSTxPower(-65);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_PCC_MEAS_EX_LPCM), "MAXP");

            return new ReturnInfo(true);
        }

        public ReturnInfo FinishPage()
        {
            // 关闭信令。将基站功率设置为较低的电平，然后将ENB TARGET POWER也优化为最大
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Conn_SigState), "OFF");
            // Short wait after switching the connection signaling state off, before the power
            // change.
            CommonFunction.DoBusyWait(200);
            SetCTSTxPower(-65);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_PCC_MEAS_EX_LPCM), "MAXP");
            return new ReturnInfo(true);
        }
        /// <summary>
        /// Returns at once when already at CEST. Otherwise it runs OptimizePage and then FinishPage
        /// and returns true without checking the state again; ReadTrp rechecks on its next pass.
        /// </summary>
        public ReturnInfo Reconnect()
        {
            if (ConnectState == "CEST")
                return new ReturnInfo(true);
            OptimizePage();
            FinishPage();
            return new ReturnInfo(true);
        }

        public ReturnInfo Detach()
        {
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.TEST_MODE_CALL_STATE), "DET");
            return new ReturnInfo(true);
        }

        public ReturnInfo SetENP(double ENP)
        {
            // Updates testEnp together with the instrument, so ReadTrp's adjustments carry over
            // into later calls that pass testEnp.
            testEnp = ENP;
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_ENP), ENP);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Repeats single TX measurements, nudging the expected nominal power away from enp by a
        /// step that grows after every adjusted pass, until the reliability reads OK or 50 passes
        /// are used.
        /// </summary>
        public ReturnInfo ReadTrp(out double result, double enp)
        {
            result = double.NaN;
            int timeout = 50;
            int times = 0;
            // enpStpInit sets where the step starts; it is used here unchanged.
            int step = enpStpInit;

            CMW500Reliability reliability = 0;

            SetTRPEnv();
            while (timeout-- > 0)
            {
                // Stops as soon as the offset would go below zero; for example, with enp 15 the
                // method returns once step reaches 16. The early return keeps isOK true but tags
                // the result as unreliable, and result may still be NaN.
                if (enp - step < 0)
                {
                    /*测试不准确*/
                    return new ReturnInfo(true, 0, "result is unreliable");
                }

                // Recovers the connection before each measurement when it is not CEST.
                if (ConnectState != "CEST")
                {
                    Reconnect();
                }

                // A failed or unparsable read uses up one of the 50 passes but does not grow step.
                if (!MeasUETxOnce(out reliability, out result))
                    continue;

                if (reliability == CMW500Reliability.OK)
                    return new ReturnInfo(true);

                // The offset is always taken from the original enp argument, not from the last
                // value sent. For example, with enp 15 and step 1, a high result sends 14 and a
                // following low result sends 17.
                switch (reliability)
                {
                    case CMW500Reliability.BAD_UE_POWER_HIGH:
                        times = 0;
                        SetENP(enp - step);
                        break;
                    case CMW500Reliability.BAD_UE_POWER_LOW:
                        times = 0;
                        SetENP(enp + step);
                        break;
                    case CMW500Reliability.BAD_SPECTRUM_RESPONSE:
                        // times counts spectrum-response results, and a power-high or power-low
                        // result resets it. The eighth such result without a reset returns early
                        // as unreliable.
                        if (++times > 7)
                        {
                            return new ReturnInfo(true, 0, "result is unreliable");
                        }
                        SetENP(enp - step);
                        break;
                    // Any other non-OK reliability re-sends the unmodified enp.
                    default:
                        SetENP(enp);
                        break;
                }
                step++;
            }
            // Reached only after all 50 passes; the last reliability read decides the result.
            if (reliability != CMW500Reliability.OK)
            {
                /*测试不准确*/
                return new ReturnInfo(false, 0, "timeout! result is unreliable");
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Reads one measurement reply and parses it. Field 0 is the reliability code and field 17
        /// is the power.
        /// </summary>
        public bool MeasUETxOnce(out CMW500Reliability reliability,out double power)
        {
            reliability = CMW500Reliability.ERROR;
            power = double.NaN;

            if (!gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_MEAS_States), out string ret) || ret == null)
                return false;

            string[] arr = ret.Split(',');

            // Replies with fewer than 18 fields are rejected. A failed parse returns false with
            // reliability still set to ERROR.
            if (arr.Length < 18 || !double.TryParse(arr[17], out power))
            {
                return false;
            }
            if (!int.TryParse(arr[0], out int rlevel))
            {
                return false;
            }

            reliability = (CMW500Reliability)rlevel;

            return true;
        }

        /// <summary>
        /// Makes up to three attempts to trigger and read an instantaneous throughput measurement.
        /// Field 0 is the reliability, field 3 the BLER and field 4 the throughput.
        /// </summary>
        public ReturnInfo ReadBLER(out double bler, out double throughput)
        {
            int timeOut = 3;
            double v = 0;
            double v2 = 0;
            String state = String.Empty;
            string[] rstArr = null;
            while (timeOut-- > 0)
            {
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_LTE_MEAS_TPUT_INST));

                CommonFunction.DoBusyWait(50);

                if (!gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_LTE_MEAS_TPUT_INST), out state) || state == null)
                    continue;

                rstArr = state.Split(',');

                // Each attempt needs at least five fields that all parse; otherwise it moves on to
                // the next attempt.
                if (rstArr.Length < 5 || !int.TryParse(rstArr[0], out int rliability))
                    continue;
                if (!double.TryParse(rstArr[3], out v))
                    continue;
                if (!double.TryParse(rstArr[4], out v2))
                    continue;
                if (rliability == (int)CMW500Reliability.OK && !CommonFunction.Contrast(v, 1234))//After measurement. If there is not enough DL data transmitted
                {
                    bler = v;
                    throughput = v2;
                    return new ReturnInfo(true);
                }
            }
            // After three failed attempts, the values from the last parsed reply are still
            // returned, or 0 when nothing parsed, together with false.
            bler = v;
            throughput = v2;
            return new ReturnInfo(false, 0, "LTE_SISO RSCMW500 ReadBLER() Failed with reliability.");
        }


        public ReturnInfo GetEisPwr(out double power)
        {
            // Reads the uplink state query as a single double into power.
            if (!gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Query_MEAS_UL_State), out power))
                return new ReturnInfo(false, 0, "Failed to read FC power.");

            return new ReturnInfo(true);
        }

        public ReturnInfo SetTXMaxstep(double step)
        {
            TXMaxstep = step;
            return new ReturnInfo(true);
        }
    
        public ReturnInfo SetTXMinstep(double step)
        {
            TXMinstep = step;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Changes only the stored level; the next ReadTis starts its descent from it.
        /// </summary>
        public ReturnInfo SetPowerForTest(double power)
        {
            cellPowerForTest = power;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Changes only the stored level; it takes effect at the next signaling toggle, SetTRPEnv
        /// or ReadTis round.
        /// </summary>
        public ReturnInfo SetPowerForConnect(double power)
        {
            cellPowerForConnect = power;
            return new ReturnInfo(true);

        }

        public ReturnInfo TisIsBLER(bool bler)
        {
            isBLER = bler;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Finds the lowest downlink level at which the metric stays at or below threshold. It
        /// descends first in TXMaxstep steps and then, from one coarse step above the first
        /// failure, in TXMinstep steps, reconnecting at the connect level before each descent.
        /// </summary>
        public ReturnInfo ReadTis(double threshold, out double tispower)
        {
            tispower = double.NaN;
            double Rx1 = cellPowerForTest;
            double Rx2 = cellPowerForTest;
            double step = TXMaxstep;
            double tisValue = 0;

            // The TRP reading is discarded. The call runs the TRP setup and ENP adjustment before
            // the BLER loop.
            ReadTrp(out var trp, testEnp);
            while (true)
            {
                SetCTSTxPower(cellPowerForConnect);

                // A failed connection shows a modal Yes/No prompt. Yes retries the round and No
                // ends the search with a failure.
                if (!ToConnectDUT(out var state).isOK)
                {
                    if (AskRetry())
                    {
                        continue;
                    }
                    return new ReturnInfo(false, 0, "连接失败，手动取消");
                }
                ReturnInfo blerRet = ReadBLER(out double bler, out double throughput);
                // With BLER selected, a failed read counts as 100; otherwise the metric is 100
                // minus throughput. For example, a throughput of 97 gives 3.
                tisValue = isBLER ? (blerRet.isOK ? bler : 100) : 100 - throughput;
                // The first check uses the metric measured at the connect level. Each further pass
                // lowers Rx1 by the current step and measures again, stopping at the first failure
                // or when the connection drops.
                while (ConnectState == "CEST" && tisValue <= threshold)
                {
                    // Keeps Rx1 as the higher of the two levels before stepping down.
                    if (Rx1 < Rx2)
                    {
                        double temp = Rx1;
                        Rx1 = Rx2;
                        Rx2 = temp;
                    }
                    SetCTSTxPower(Rx1 -= step);
                    blerRet = ReadBLER(out bler, out throughput);
                    tisValue = isBLER ? (blerRet.isOK ? bler : 100) : 100 - throughput;

                }
                
                // In the fine stage Rx1 is the first failing level, so the result is one fine step
                // above it. For example, with a first failure at -95.6 and a 0.1 step, the result
                // is -95.5. The downlink is then restored to the connect level.
                if (step == TXMinstep)
                {
                    tispower = Rx1 + step;
                    SetCTSTxPower(cellPowerForConnect);
                    return new ReturnInfo(true, 0, tispower == cellPowerForTest ? "result is unreliable" : string.Empty);
                }
                // Moves from the coarse to the fine stage. With a first coarse failure at -96 and
                // steps of 1 and 0.1, Rx1 becomes -95 and Rx2 -97, and the fine descent resumes
                // from -95.
                Rx2 = Rx1 - TXMaxstep;
                Rx1 += TXMaxstep;
                step = TXMinstep;
            }
        }

        /// <summary>
        /// 连接失败时询问是否重试 (WPF 对话框; 单独成方法, 使 ReadTis 在没有 WPF 的平台上也能编译执行)
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool AskRetry()
        {
            // Blocks until the dialog closes and returns true only for Yes.
            return MessageBox.Show("连接失败，是否重试", "错误", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Maps six front-panel port names to their short instrument codes. Any other name gives an
        /// empty string, which is then sent as is.
        /// </summary>
        protected string DecidePort(string port)
        {
            switch (port)
            {
                case "RF1COM":
                    return "RF1C";
                case "RF2COM":
                    return "RF2C";
                case "RF3COM":
                    return "RF3C";
                case "RF4COM":
                    return "RF4C";
                case "RF1OUT":
                    return "RF1O";
                case "RF3OUT":
                    return "RF3O";
            }
            return string.Empty;
        }

        public ReturnInfo SetPort(string RXName, string TXName)
        {
            // The third character of each name picks the path; for example "RF3OUT" gives "RX3"
            // and port "RF3O". Names shorter than three characters throw
            // ArgumentOutOfRangeException.
            string otaRX = "RX" + RXName.Substring(2, 1);
            string otaRXPort = DecidePort(RXName);
            string otaTX = "TX" + TXName.Substring(2, 1);
            string otaTXPort = DecidePort(TXName);

            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_EX_ANT_LTE_SIG1), otaRXPort, "RX1",otaTXPort,"TX1");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetPort(string pccSUX, string RXName, string TXName)
        {
            string otaRX = "RX" + RXName.Substring(2, 1);
            string otaRXPort = DecidePort(RXName);
            string otaTX = "TX" + TXName.Substring(2, 1);
            string otaTXPort = DecidePort(TXName);

            // Sends the carrier argument, then the RX port and path, then the TX port and path, in
            // that order, in one directive.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_SetQuery_PCC_EX_ANT), pccSUX, otaRXPort, otaRX, otaTXPort, otaTX);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public  ReturnInfo SetChannelHandoverMode(string mode)
        {
            // Matching ignores case and surrounding spaces. Blank or unrecognized modes return
            // false without writing anything.
            if(string.IsNullOrWhiteSpace(mode))
                return new ReturnInfo(false);
            else if(mode.ToUpper().Trim() == "REDIRECTION")
            {
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CTS_PCC_SUB_BAND), "RED");
                CommonFunction.DoBusyWait(50);
                return new ReturnInfo(true);
            }
            else if(mode.ToUpper().Trim() == "BHANDOVER")
            {
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CTS_UL_SCHDLTP), "BHAN");
                CommonFunction.DoBusyWait(50);
                return new ReturnInfo(true);
            } else
            {
                return new ReturnInfo(false);
            }
        }

        public  ReturnInfo SetSSF(int? ssf)
        {
            if (ssf == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.MCU_TDD_SSF), ssf.Value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetTDDUDConfig(int? TDDCfg)
        {
            if (TDDCfg == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_TDD_Config), TDDCfg.Value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public  ReturnInfo SetDLMACPad(bool? enable)
        {
            if (enable == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.PSX1_BOXW), enable.Value ? "ON" : "OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public  ReturnInfo SetKeepRRC(bool? enable)
        {
            if (enable == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.GSCN_ACTS), enable.Value ? "ON" : "OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// IMEI SV
        /// The default value is 0.
        /// Value in hexadecimal form;tuple of 4 bits each as defined in SEI section C.A.3
        ///
        /// Example for a value 0x0102030405060708: CSP:ASE 0102030405060708
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ReturnInfo SetASE(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
                return new ReturnInfo(false);

            // Underscores are removed so grouped input such as 0102_0304 reaches the instrument as
            // 01020304. The value is written through the PSX1_MODE directive.
            value = value.Replace("_", "");
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.PSX1_MODE), value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetRandomNumber(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_RAND), value); 
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetAlgorithm(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
                return new ReturnInfo(false);
            // Any value containing NULL, in any case, selects NULL; everything else selects S3G.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_ALGORITHM), value.ToUpper().Contains("NULL") ? "NULL" : "S3G");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetOPCode(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_OP_CODE), value); 
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetMilenage(bool? value)
        {
            if (value == null)
                return new ReturnInfo(false);
           gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_OP_STATE), value.Value ? "ON" : "OFF"); 
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetNasSecu(bool? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_SECU_NAS_IPR), value.Value ? "ON" : "OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetAsSecu(bool? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_SECU_AS_IPR), value.Value ? "ON" : "OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetAuthentication(bool? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_STATE), value.Value ? "ON" : "OFF");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetMNC(int? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.GSCN_MNC), value.Value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetMCC(int? value)
        {
            if (value == null)
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.GSCN_MCC), value.Value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetUplinkMode(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_PCC_MEAS_EX_LPCM), value);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetBandwidth(int value)
        {
            // The value is padded to two digits and followed by a 0; for example 5 gives "B050"
            // and 20 gives "B200".
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Bandwidth), $"B{value:d2}0");
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetExpectedPower(double? ep)
        {
            if (ep == null)
                return new ReturnInfo(false);

            // Like SetENPMargin, the value is applied only when the power-control type reads MAN.
            // SetENP also updates testEnp for later TRP runs.
            gpib.Collect(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.POWER_LEVEL_CONTROL_TYPE), out string mode);

            if (mode.ToUpper() == "MAN")
            {
                SetENP(ep.Value);
                return new ReturnInfo(true);
            }
            return new ReturnInfo(false);
        }

        //UDCH参数默认
        public ReturnInfo SetUDCH(string type, string ulRBSize, string ulRBStart, string ulModulation, string ulTBS)
        {
            // Sends type, RB size, RB start, modulation code and TBS in one directive, with the
            // modulation label converted first.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UL_UDCH), type, ulRBSize, ulRBStart, ModulationCMDChengge(ulModulation), ulTBS);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }


        public ReturnInfo SetSecurityKey(string value)
        {
            if(string.IsNullOrWhiteSpace(value))
                return new ReturnInfo(false);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CSS_AUTH_SECU_KEY), value.ToUpper()); 
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }
        
        /// <summary>
        /// Converts the two QAM labels to instrument codes; any other label, such as QPSK, passes
        /// through unchanged.
        /// </summary>
        public String ModulationCMDChengge(String Modulation)
        {
            String ModulationTem = Modulation;
            switch (Modulation)
            {
                case "16-QAM": ModulationTem = "Q16"; break;
                case "64-QAM": ModulationTem = "Q64"; break;
            }
            return ModulationTem;
        }
        //UDTT 参数默认
        public   ReturnInfo SetUDTT(string type, string sum, string ulRBSize, string ulRBStart, string Modulation, string ulTBS)
        {
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UL_UDTT), type, sum, ulRBSize, ulRBStart, ModulationCMDChengge(Modulation), ulTBS);
            CommonFunction.DoBusyWait(50);
            return new ReturnInfo(true);
        }


        //RMC下参数默认
        public ReturnInfo SetRMC_DL(string dlRBSize, string dlRBStart, string Modulation, string dlTBS)
        {
            // RB size, modulation and TBS go in one directive. The RB start is written afterwards
            // through a separate offset directive, after a short wait.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.DL_RMC), dlRBSize, ModulationCMDChengge(Modulation), dlTBS);
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.DL_RMC_OFFSET), dlRBStart);
            return new ReturnInfo(true);
        }

        public ReturnInfo SetRMC_UL(string ulRBSize, string ulRBStart, string Modulation, string ulTBS)
        {
            // Same two-directive sequence as SetRMC_DL, using the uplink directives.
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UL_RMC), ulRBSize, ModulationCMDChengge(Modulation), ulTBS);
            CommonFunction.DoBusyWait(50);
            gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.UL_RMC_OFFSET), ulRBStart);
            return new ReturnInfo(true);
        }
    }

}
