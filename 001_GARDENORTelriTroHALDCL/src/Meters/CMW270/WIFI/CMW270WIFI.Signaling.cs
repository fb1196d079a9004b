/*
 * Supplies the WLAN signalling primitives the interface methods use: association checks, band and
 * RF path setup, channel, offsets, signalling on/off and data-rate clearing, sent as GPIB
 * commands. The region at the top gives local names to base-class fields. Several of those names
 * share one field, so writing one changes all of them. Connection checks drive checkConn:
 * WifiReadEis sets it, and IsConnected(bool) clears it once the DUT is associated.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    public partial class CMW270WIFI : CMW270Base, IMeterCMW270WIFI
    {
        #region 与基类同一存储的名称

        /// <summary>
        /// 当前测试模式 (基类 currentTestMode)
        /// </summary>
        private CMW270Enum.TestMode testTypeMode { get => currentTestMode; set => currentTestMode = value; }
        /// <summary>
        /// curTestPath and analyPort are read-only views of the same current test mode.
        /// </summary>
        private CMW270Enum.TestMode curTestPath => currentTestMode;
        private CMW270Enum.TestMode analyPort => currentTestMode;

        /// <summary>
        /// 信令单元与 RF 通路: 接收/发射连接器 (SetPort 所得) 和变频器
        /// </summary>
        private string inputConnector => rxConnector;
        private string outputConnector => txConnector;
        private CMW270Enum.TXRXConverter inputConverter { get => rxConverter; set => rxConverter = value; }
        private CMW270Enum.TXRXConverter outputConverter { get => txConverter; set => txConverter = value; }

        /// <summary>
        /// 每次测量后恢复的期望功率
        /// </summary>
        private double enpEirp => defaultEnp;

        /// <summary>
        /// 灵敏度搜索: 起始电平, 当前电平, 步长, 最差 EIS
        /// </summary>
        private double tisAmplitude { get => searchStartLevel; set => searchStartLevel = value; }
        /// <summary>
        /// tisAmplitude, searchLowerLimit and startTxPower all read searchStartLevel, so setting
        /// either writable one moves the other two.
        /// </summary>
        private double searchLowerLimit => searchStartLevel;
        private double startTxPower { get => searchStartLevel; set => searchStartLevel = value; }
        /// <summary>
        /// searchPower and curTxPower share searchLevel.
        /// </summary>
        private double searchPower { get => searchLevel; set => searchLevel = value; }
        private double curTxPower { get => searchLevel; set => searchLevel = value; }
        private double middleSearchStepSize { get => searchStep; set => searchStep = value; }
        /// <summary>
        /// eirpPower and worstEis both return rpciSkipLevel.
        /// </summary>
        private double eirpPower => rpciSkipLevel;
        private double worstEis => rpciSkipLevel;

        /// <summary>
        /// 搜索后回到最高电平 ampUpperLimit (否则回到起始电平)
        /// </summary>
        private bool useAmpUpperLimit => useRpciSpeedUp;
        private double ampUpperLimit { get => rpciTopLevel; set => rpciTopLevel = value; }

        /// <summary>
        /// 灵敏度取上下边沿的中点
        /// </summary>
        private bool rangeCnt => useEisTailMidpoint;

        #endregion

        /// <summary>
        /// 模板的期望功率
        /// </summary>
        private double expectedNominalPower;

        /// <summary>
        /// DUT 已关联 (连接状态为 ASS)
        /// </summary>
        private ReturnInfo IsConnected()
        {
            // A failed query returns an error that carries the driver message, distinct from a
            // not-associated result.
            bool isOK = gpib.Collect<string>(GetCmd(CMW270Enum.FunctionCMD.CALL_STATE.ToString()), out string state, out string msg);
            if (!isOK)
            {
                return new ReturnInfo(false, 0, "Failed to query connection state," + msg);
            }
            // The comparison ignores surrounding whitespace and case, so " ass\n" counts as
            // associated; any other state is a plain failure.
            return new ReturnInfo(state.Trim().ToUpper() == "ASS");
        }

        /// <summary>
        /// 需要时才查询连接状态; 连接正常后不再查询, 直到测量出错再置 checkConn
        /// </summary>
        private ReturnInfo IsConnected(bool check)
        {
            if (!check)
            {
                return new ReturnInfo(true);
            }
            ReturnInfo ri = IsConnected();
            // A successful check clears checkConn so later calls skip the query; a failure leaves
            // it set.
            checkConn = !ri.isOK;
            return ri;
        }

        /// <summary>
        /// 802.11a/b/g/n/ac: 设置标准, 频带, 带宽和 RF 通路
        /// </summary>
        private void SetBand_Base(string bandNum)
        {
            // 5 GHz is the default; only the three 2.4 GHz standards change it.
            wifiBand = "B5GHz";
            // Order matters: "802.11gn" is tested before "802.11g" because any text containing the
            // first also contains the second. Anything unmatched, including plain 802.11a, falls
            // back to ASTD.
            if (bandNum.Contains("802.11b"))
            {
                connectStan = "BSTD";
                wifiBand = "B24Ghz";
            }
            else if (bandNum.Contains("802.11gn"))
            {
                connectStan = "GNST";
                wifiBand = "B24Ghz";
            }
            else if (bandNum.Contains("802.11g"))
            {
                connectStan = "GSTD";
                wifiBand = "B24Ghz";
            }
            else if (bandNum.Contains("802.11an"))
                connectStan = "ANST";
            else if (bandNum.Contains("802.11ac"))
                connectStan = "ACSTd";
            else
                connectStan = "ASTD";

            // Each command is followed by a short busy wait, and the routing command by a longer
            // one.
            this.gpib.Control(this.GetCmd("WIFIStan"), connectStan);
            CommonFunction.DoBusyWait(20);
            this.gpib.Control(this.GetCmd("BAND"), wifiBand);
            CommonFunction.DoBusyWait(20);
            this.gpib.Control(this.GetCmd("BW"), this.wifiModel.publicPart.operationChannelWidth);
            CommonFunction.DoBusyWait(20);
            // One command sets the signalling unit and both rx and tx connector/converter pairs.
            this.gpib.Control(this.GetCmd("FLEXRFInOut"), signalingUnit, inputConnector, inputConverter, outputConnector, outputConverter);
            CommonFunction.DoBusyWait(100);
            this.gpib.Control(this.GetCmd("FOFF"), this.wifiModel.publicPart.frequencyOffset);
            // Only 802.11b selects DSSS; every other standard is OFDM.
            DSSSorOFMD = connectStan == "BSTD" ? "DSSS" : "OFDM";
        }

        /// <summary>
        /// 设置测试信道 (TRP 用上行信道, TIS 用下行信道)
        /// </summary>
        public ReturnInfo SetChannel(WIFIChannelInfo channelInfo)
        {
            // All four values are stored, but only one channel is sent, chosen by whether the
            // current test mode is an uplink path, so the test mode must be set first.
            uplinkFrequency = channelInfo.txFreq;
            uplinkChannel = channelInfo.txChNum;
            downlinkFrequency = channelInfo.rxFreq;
            downlinkChannel = channelInfo.rxChNum;
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.CALL_TCHannel.ToString()), IsUplinkPath(currentTestMode) ? uplinkChannel : downlinkChannel);
            // The result is the operation-complete wait with a 5000 ms limit.
            return OPC(5000);
        }

        /// <summary>
        /// 设置外部衰减
        /// </summary>
        private ReturnInfo SetOffset()
        {
            // The tx offset takes the In attenuation and the rx offset the Out attenuation;
            // success is returned without checking either command.
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.OFFSET_Tw.ToString()), wifiModel.publicPart.externalAttCtsIn);
            CommonFunction.DoBusyWait(100);
            gpib.Control(GetCmd(CMW270Enum.FunctionCMD.OFFSET_Rw.ToString()), wifiModel.publicPart.externalAttCtsOut);
            CommonFunction.DoBusyWait(100);
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 关闭信令
        /// </summary>
        public ReturnInfo TurnOffSignal(int timeout = 120000)
        {
            return SwitchSignal("OFF", timeout);
        }

        /// <summary>
        /// 打开信令
        /// </summary>
        public ReturnInfo TurnOnSignal(int timeout = 120000)
        {
            return SwitchSignal("ON", timeout);
        }

        /// <summary>
        /// 设置信令状态, 并在 timeout (ms) 内等到仪器报告该状态
        /// </summary>
        private ReturnInfo SwitchSignal(string state, int timeout)
        {
            gpib.Control(GetCmd("Signal"), state);
            // Polls every 500 ms while time remains, so 120000 ms allows up to 240 queries. A
            // timeout of zero or less sends the command and fails without polling.
            for (; timeout > 0; timeout -= 500)
            {
                // A failed query ends the wait at once.
                if (!gpib.Collect(GetCmd("Signal?"), out string now))
                {
                    return new ReturnInfo(false, 0, "Failed to query signal off/on.");
                }
                // The reply is trimmed and upper-cased, then compared with "ON" or "OFF".
                if (now.Trim().ToUpper() == state)
                {
                    return new ReturnInfo(true);
                }
                CommonFunction.DoBusyWait(500);
            }
            return new ReturnInfo(false, 0, "Failed to turn " + state + " signaling.");
        }

        /// <summary>
        /// 禁用全部 DSSS/OFDM/MCS 速率, 之后由 SetdataRate 只开启一个
        /// </summary>
        private void DisableDataRate()
        {
            // {0} is filled with signalNum; the three lists clear 4 DSSS, 8 OFDM and 8 MCS
            // entries.
            gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf DISabled,DISabled,DISabled,DISabled", signalNum);
            gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled", signalNum);
            gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported", signalNum);
            CommonFunction.DoBusyWait(100);
        }
    }
}
