/*
 * Controls the meter over a GPIB session. It keeps a table that maps short command names to
 * command strings, sends commands and queries through GPIBNetwork, and holds the call,
 * power-search and port settings that derived code reads. Connect must open the session before
 * OPC, Restart or QueryDeviceData can reach the instrument. RgstrBasicCmds or AddCmd must fill the
 * command table before GetCmd returns anything but null. The helpers turn reliability codes into
 * text and logical port names into connector codes, and they clamp call poll and timeout values.
 * Per-device parameters are read from the global settings entry whose ID equals DeviceID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270
{
    public class CMW270Base : IMeterCMW270
    {
        /// <summary>
        /// GetDeviceID returns this value, and ParaSet uses it to find this meter's entry in
        /// CfgSetting. If it changes, the device no longer matches its configured extension.
        /// </summary>
        public const string DeviceID = "60a59369514dedcdcf9efea273adf351";
        #region variable and protected consts

        /// <summary>
        /// In this class it serves only as the starting value of rpciSkipLevel and callDefEIS.
        /// </summary>
        protected const double NeedFix = 1234;
        protected const double Sigma = 1E-12;

        #endregion

        #region DCL Interface methord

        /// <summary>
        /// get deviceId string
        /// </summary>
        /// <returns>String</returns>
        public string GetDeviceID()
        {
            return DeviceID;
        }

        /// <summary>
        /// get/set whether load standard instrument. For stand mode, set it true; for production mode, set it false
        /// </summary>
        public bool ConnStandard { get; set; }

        #endregion

        #region MeterBase Functions

        /// <summary>
        /// Every command, query, open and close goes through this one session. The constructor
        /// creates it with a 60000 ms timeout.
        /// </summary>
        public GPIBNetwork gpib = null;
        /// <summary>
        /// This stays null until the first AddCmd, and GetCmd treats a null table as "no such
        /// command".
        /// </summary>
        protected Dictionary<string, string> gpibCmds = null;

        /// <summary>
        /// These fields are set here directly. FitCallPoll8Timeout is the only method that rewrites
        /// them, and it always stores milliseconds.
        /// </summary>
        protected int callPoll = 4000;
        protected int callTmt = 20;
        protected double enpMrgn = 20;
        protected double enpMin = -55;
        protected double enpMax = 55;
        /// <summary>
        /// ShouldSkipThisPos reads this flag and clears it.
        /// </summary>
        private bool skipPos = false;
        protected int enpStpInit = 7;
        protected double enp = 18.0;
        protected string rxConnector = "";
        protected string txConnector = "";

        /// <summary>
        /// 信令单元
        /// </summary>
        protected CMW270Enum.SU signalingUnit = CMW270Enum.SU.SUA1;
        /// <summary>
        /// RPCI 跳过电平, 即最差 EIS
        /// </summary>
        protected double rpciSkipLevel = NeedFix;
        /// <summary>
        /// 灵敏度搜索的当前下行电平
        /// </summary>
        protected double searchLevel = 0;
        /// <summary>
        /// 灵敏度搜索的步长
        /// </summary>
        protected double searchStep = 0;
        /// <summary>
        /// 灵敏度搜索的起始电平
        /// </summary>
        protected double searchStartLevel = -30;
        protected bool ak = false;
        /// <summary>
        /// 使用 RPCI 加速搜索 (搜索后回到 rpciTopLevel)
        /// </summary>
        protected bool useRpciSpeedUp = true;
        /// <summary>
        /// RPCI 最高电平
        /// </summary>
        protected double rpciTopLevel = -30;
        /// <summary>
        /// 风险回退
        /// </summary>
        protected bool riskFallback = true;
        /// <summary>
        /// 灵敏度有拖尾时取上下边沿的中点
        /// </summary>
        protected bool useEisTailMidpoint = false;
        /// <summary>
        /// 最差与最佳 EIS 的允许差
        /// </summary>
        protected double eisWorstToBestTolerance = 30;
        /// <summary>
        /// 当前测试模式
        /// </summary>
        protected CMW270Enum.TestMode currentTestMode = CMW270Enum.TestMode.TRP;
        /// <summary>
        /// 默认期望功率
        /// </summary>
        protected double defaultEnp = 15;
        /// <summary>
        /// 接收 (上行) 与发射 (下行) 变频器
        /// </summary>
        protected CMW270Enum.TXRXConverter rxConverter = CMW270Enum.TXRXConverter.RX1;
        protected CMW270Enum.TXRXConverter txConverter = CMW270Enum.TXRXConverter.TX1;
        /// <summary>
        /// 加速搜索策略
        /// </summary>
        protected string speedUpStrategy = "None";

        protected CMW270Enum.SU callSU = CMW270Enum.SU.SUA1;
        public bool callReset = true;

        protected double callDefEIS = NeedFix;
        protected double edgePower = 0;
        protected double edgePowerEVM = 0;
        protected double dflt = -30;
        protected bool letLvlLow = true;
        protected bool letLvlLow2 = true;
        protected double evm = -30;
        protected bool evmUpdate = true;
        protected bool matchTX = false;
        protected double power = 30;
        protected CMW270Enum.TestMode priorMode = CMW270Enum.TestMode.TRP;
        protected double srs = 15;
        protected CMW270Enum.TXRXConverter srsMeasRx = CMW270Enum.TXRXConverter.RX1;
        protected CMW270Enum.TXRXConverter srsSigRf = CMW270Enum.TXRXConverter.TX1;
        protected string auxPort = "None";

        /// <summary>
        /// The session is created but not opened. Connect has to be called before any I/O.
        /// </summary>
        public CMW270Base()
        {
            gpib = new GPIBNetwork();
            gpib.Timeout = 60000;
        }

        /// <summary>
        /// The table is built on first use. Registering a name a second time replaces the earlier
        /// command string.
        /// </summary>
        protected void AddCmd(string cmdName, string cmdSelf)
        {
            if (gpibCmds == null) { gpibCmds = new Dictionary<string, string>(); }
            gpibCmds[cmdName] = cmdSelf;
        }

        /// <summary>
        /// Returns null for a null name, an empty table or an unknown name. QueryDeviceData passes
        /// that null straight on to gpib.Collect.
        /// </summary>
        public string GetCmd(string cmdName)
        {
            if (gpibCmds != null && cmdName != null && gpibCmds.ContainsKey(cmdName))
            { return gpibCmds[cmdName]; }
            else { return null; }
        }

        /// <summary>
        /// 根据需要添加命令
        /// </summary>
        public void RgstrBasicCmds()
        {
            // Entries containing {0} are templates. QueryDeviceData sends the template together
            // with its args to gpib.Collect.
            AddCmd("OPC?", "*OPC?");
            AddCmd("RSTSig", "SYST:RES '{0} Sig'");
            AddCmd("RSTMsr", "SYST:RES '{0} Meas'");
            AddCmd("RST", "SYST:RES:ALL");
            AddCmd("Display", "SYST:DISP:UPD {0}");
            AddCmd("FWAFunc?", "SYST:BASE:OPT:LIST? FWA, FUNC");
            AddCmd("Go2Local", "&GTL");
            AddCmd("SigOff", "SYST:SIGN:ALL:OFF");
            AddCmd("GenOff", "SYST:GEN:ALL:OFF");
            AddCmd("MsrOff", "SYST:MEAS:ALL:OFF");
        }
        #endregion

        #region 参数设置
        public double GetPathloss(double freq, CMW270Enum.TestMode tMode) { return 0; }

        protected bool IsUplinkPath(CMW270Enum.TestMode tm)
        {
            // The nine listed modes count as uplink paths, and any other TestMode value gives
            // false.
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

        protected bool ShouldSkipThisPos(bool reset = true)
        {
            // The flag is returned and then, by default, cleared, so one request skips exactly one
            // position. Pass reset false to read the flag without consuming it.
            bool skip = skipPos;
            if (reset) skipPos = false;
            return skip;
        }

        protected CMW270Enum.Reliability ParseReliability(int value)
        {
            // Only integers that are defined members of Reliability convert. Any other number, for
            // example one outside the enum, gives ILLEGAL.
            if (Enum.IsDefined(typeof(CMW270Enum.Reliability), value)) return (CMW270Enum.Reliability)Enum.Parse(typeof(CMW270Enum.Reliability), value.ToString());
            else return CMW270Enum.Reliability.ILLEGAL;
        }
        protected CMW270Enum.Reliability ParseReliability(string value)
        {
            int intValue = 0;

            // A numeric string such as "3" goes through the integer overload. A non-numeric, null
            // or overflowing string throws inside int.Parse and falls to the catch block.
            try
            {
                intValue = int.Parse(value);
                return ParseReliability(intValue);
            }
            catch
            {
                CMW270Enum.Reliability enumFlagRet;
                // The catch block matches member names without regard to case, so "od" gives OD. A
                // null or unknown name gives ILLEGAL.
                if (Enum.TryParse<CMW270Enum.Reliability>(value, true, out enumFlagRet)) return enumFlagRet;
                return CMW270Enum.Reliability.ILLEGAL;
            }
        }

        public string ResolveReliability(string reliStr)
        {
            string errStr = string.Empty;
            CMW270Enum.Reliability enumRel = ParseReliability(reliStr);
            // Ten codes have their own text. ILLEGAL and every other member give "Undefined
            // error".
            switch (enumRel)
            {
                case CMW270Enum.Reliability.OD:
                    errStr = "Overdriven";
                    break;
                case CMW270Enum.Reliability.UD:
                    errStr = "Underdriven";
                    break;
                case CMW270Enum.Reliability.CL:
                    errStr = "Call-lost";
                    break;
                case CMW270Enum.Reliability.TTMO:
                    errStr = "Trigger timeout";
                    break;
                case CMW270Enum.Reliability.CNE:
                    errStr = "Call-not-established";
                    break;
                case CMW270Enum.Reliability.CTNU:
                    errStr = "Call type not usable";
                    break;
                case CMW270Enum.Reliability.OoS:
                    errStr = "Out of Sync";
                    break;
                case CMW270Enum.Reliability.MEASTMO:
                    errStr = "Measure timeout";
                    break;
                case CMW270Enum.Reliability.RnA:
                    errStr = "RF not available";
                    break;
                case CMW270Enum.Reliability.AcqErr:
                    errStr = "Acquisition Error";
                    break;
                default:
                    errStr = "Undefined error";
                    break;
            }
            return errStr;
        }

        public bool IsAttached(string state)
        {
            // Null is treated as empty and so counts as not attached. The match is exact after
            // upper-casing, so "att" matches but " ATT" with a space does not.
            state = state == null ? string.Empty : state.ToUpper();
            if (state == "ATT")
                return true;
            else
                return false;
        }

        public string QueryDeviceData(string ifError, string cmdName, params object[] args)
        {
            string retVal = string.Empty;

            // When Collect reports failure, the caller's ifError value is returned in place of
            // whatever retVal holds.
            bool tempTimeout = gpib.Collect<string>(GetCmd(cmdName), out retVal, args);

            return tempTimeout ? retVal : ifError;
        }



        /// <summary>
        /// 通过模式和补偿系统获得与模式相关的补偿值
        /// </summary>
        protected double GetEisEdgePwr() { return searchLevel; }

        /// <summary>
        /// 转换端口
        /// RF1COM --> RF1C
        /// RF2COM --> RF2C
        /// RF3COM --> RF3C
        /// RF4COM --> RF4C
        /// RF1OUT --> RF1O
        /// RF3OUT --> RF3O
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        protected string DecidePort(string port)
        {
            // Matching is exact and case-sensitive. "COMn" and "OUTn" give RFnC and RFnO. A
            // prefixed name gives R, the prefix digit, the port digit and C or O, so "2.RF3OUT"
            // becomes "R23O". Unlisted names, such as "OUT2", give an empty string.
            switch (port)
            {
                case "COM1":
                    return "RF1C";
                case "COM2":
                    return "RF2C";
                case "COM3":
                    return "RF3C";
                case "COM4":
                    return "RF4C";
                case "OUT1":
                    return "RF1O";
                case "OUT3":
                    return "RF3O";
                case "1.RF1COM":
                    return "R11C";
                case "1.RF2COM":
                    return "R12C";
                case "1.RF3COM":
                    return "R13C";
                case "1.RF4COM":
                    return "R14C";
                case "1.RF1OUT":
                    return "R11O";
                case "1.RF3OUT":
                    return "R13O";
                case "2.RF1COM":
                    return "R21C";
                case "2.RF2COM":
                    return "R22C";
                case "2.RF3COM":
                    return "R23C";
                case "2.RF4COM":
                    return "R24C";
                case "2.RF1OUT":
                    return "R21O";
                case "2.RF3OUT":
                    return "R23O";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 配置Call参数。
        /// </summary>
        /// <param name="poll">呼叫状态查询间隔</param>
        /// <param name="msUnit4Poll">呼叫状态查询间隔是否是毫秒</param>
        /// <param name="timeout">呼叫超时时间</param>
        /// <param name="sUnit4Tmt">呼叫超时时间是否是秒</param>
        /// <param name="autoResetCall">是否自动复位呼叫</param>
        public void ConfigCall(int poll, bool msUnit4Poll, int timeout, bool sUnit4Tmt = false, bool autoResetCall = true)
        {
            // callReset is updated even when FitCallPoll8Timeout rejects the values and returns
            // early.
            FitCallPoll8Timeout(poll, msUnit4Poll, timeout, sUnit4Tmt);
            callReset = autoResetCall;
        }

        /// <summary>
        /// 调整呼叫查询与超时时间的关系，查询的最短时间有最小值   
        /// </summary>
        /// <param name="poll">查询间隔</param>
        /// <param name="msUnit4Poll">查询间隔是否是毫秒</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="sUnit4Tmt">超时时间是否是秒</param>
        public void FitCallPoll8Timeout(int poll, bool msUnit4Poll, int timeout, bool sUnit4Tmt)
        {
            // Non-positive input leaves both fields unchanged. Poll is converted to milliseconds
            // and capped at 60000, then timeout is held between 5 and 25 times poll. Example: poll
            // 2 in seconds becomes 2000 ms and timeout 5 s becomes 5000 ms, which is raised to
            // 10000. Another example: poll 500 ms with timeout 30 s gives 30000, which is cut to
            // 12500.
            if (poll <= 0 || timeout <= 0) return;
            if (!msUnit4Poll) poll *= 1000;
            if (sUnit4Tmt) timeout *= 1000;
            if (poll > 60000) poll = 60000;
            if (timeout < poll * 5) timeout = poll * 5;
            if (timeout > poll * 25) timeout = poll * 25;
            callPoll = poll;
            callTmt = timeout;
        }
        #endregion

        #region MeterBase Functions

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="address">IP</param>
        /// <param name="port">Port</param>
        /// <param name="other">Other info</param>
        /// <returns>return value</returns>
        public ReturnInfo Connect(string address, int port, object other)
        {
            // Only the address is used; port and other are ignored. On failure the result carries
            // code 903005 and the text key "trans0591".
            if (!gpib.Open(address).isOK)
            { return new ReturnInfo(false, 903005, "trans0591"/*Can not connect meter. Please check the configuration.*/); }
            else { return new ReturnInfo(true); }
        }

        /// <summary>
        /// dispose 
        /// </summary>
        /// <returns>return value</returns>
        public ReturnInfo Dispose()
        {
            // This returns the close result of the GPIB session unchanged.
            return gpib.Close();
        }

        /// <summary>
        /// initialize meter
        /// </summary>
        /// <returns>return value</returns>
        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo OPC(uint timeOut = 5000)
        {
            uint sleepMsTime = 500;
            // The division is integer division. The default 5000 gives 10 retries after the first
            // query, 500 ms apart. Any timeOut under 500 gives no retries, so only the first query
            // is made.
            uint queryConut = timeOut / sleepMsTime; //查询指令的次数
            ReturnInfo opcInfo = new ReturnInfo(false);
            bool gpibIsValid;
            string retVal, errorInfo;
            gpibIsValid = gpib.Collect<string>("*OPC?", out retVal, out errorInfo);

            // The loop ends early as soon as "1" is read. Otherwise it keeps polling even when a
            // query fails.
            for (int i = 0; i < queryConut && retVal != "1"; i++) //直到查询到返回值为1时退出
            {
                CommonFunction.DoBusyWait((int)sleepMsTime);
                gpibIsValid = gpib.Collect<string>("*OPC?", out retVal, out errorInfo);
            }
            // gpibIsValid reflects only the last query. The message names the GPIB error if that
            // query failed, or the timeout if it succeeded without returning "1".
            if (!gpibIsValid || retVal != "1")
            {
                opcInfo.message = "Failed to query OPC," + (gpibIsValid ? "not complete in " + timeOut + " ms" : errorInfo);
                return opcInfo;
            }

            opcInfo.isOK = true;
            return opcInfo;
        }

        public ReturnInfo Restart()
        {
            // *WAI comes right after the preset in the same string. The following OPC poll then
            // waits up to 10000 ms for the preset to finish.
            gpib.Control("SYSTem:PRESet:ALL;*WAI");
            ReturnInfo reInfo = OPC(10000);
            if (reInfo.isOK)
            {
                return reInfo;
            }
            else
                return new ReturnInfo(false, 0, "Preset maybe failed.");

        }

        protected ReturnInfo SetPort(string ulPort, string dlPort)
        {

            // The uplink connector must be a COM type. An unknown port or an output connector
            // (code ending in 'O') falls back to "RF1C". Example: "2.RF1OUT" gives "R21O", which
            // becomes "RF1C", while "COM2" stays "RF2C".
            rxConnector = DecidePort(ulPort);
            if (rxConnector == string.Empty) rxConnector = "RF1C";
            if (rxConnector.Last() == 'O') rxConnector = "RF1C";//主集
            // Every DecidePort result and fallback is four characters long, so this line leaves
            // the value unchanged. An empty value never reaches it.
            rxConnector = rxConnector.Substring(0, 4);



            // The downlink has no output-only check, so a COM connector is kept as it is. Only an
            // unknown port falls back to "RF1O".
            txConnector = DecidePort(dlPort);
            if (txConnector == string.Empty) txConnector = "RF1O";//主集

            return new ReturnInfo(true);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// 仪表参数: 设置文件中本仪表的 extension, 没有时为空
        /// </summary>
        protected DeviceExtension ParaSet => CfgSetting.Setting?.Equipment?.meters?.FirstOrDefault(m => m.deviceInfo?.ID == DeviceID)?.extension ?? new DeviceExtension();

        /// <summary>
        /// 仪表参数: 设置文件中本仪表 extension 的同名项, 没有或无法转换时用默认值
        /// </summary>
        protected T GetParaValueSafe<T>(string key, T dflt)
        {
            // ParaSet searches the settings again on every call. If any level of the settings is
            // missing, an empty extension is used, Get gives null and the default is returned.
            string value = ParaSet.Get(key);
            if (value == null) return dflt;
            try
            {
                // The invariant culture makes "0.5" parse the same way on any system locale.
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return dflt;
            }
        }

        #endregion

        protected virtual string DecideENPMode(string mode)
        {
            // Null gives "MAN". After upper-casing, "AUTO" and "ULPC" both give "ULPC", and every
            // other string gives "MAN". Derived classes may override this mapping.
            if (mode == null) { return "MAN"; }
            mode = mode.ToUpper();
            if (mode == "AUTO") { mode = "ULPC"; }
            if (mode != "ULPC") { mode = "MAN"; }
            return mode;
        }

    }
}
