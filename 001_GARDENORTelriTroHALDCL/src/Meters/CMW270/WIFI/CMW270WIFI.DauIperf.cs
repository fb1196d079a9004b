/*
 * Configures a WLAN signalling tester through the gpib object and runs an iperf session with the
 * device under test over a TCP socket. SetdataRate_B37 turns a rate token into one
 * rate-configuration command plus a modulation filter. OptimizePage and FinishPage bracket a test:
 * the first stops the generator, result reporting and measurements, and the second restores them
 * for the current test mode. The iperf check methods fall back to default values for the shared
 * iperf_* fields and build command fragments from them. Connection, ReceiveFromDut, Exit and
 * SafeClose share the client socket: Connection opens it and starts a background reader, Exit
 * sends a stop token and waits for the tester's iperf state to read OFF, and SafeClose closes the
 * socket and sets it to null. GetPara_Base reads ParaSet into tuning fields, checks their ranges
 * and derives downlink and ENP limits from connector and attenuation values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System.Net.Sockets;
using System.Threading;
using GARDENOR.TelriTro.HAL.Interface.Common.Utilitys;
using System.Net.NetworkInformation;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    public partial class CMW270WIFI : CMW270Base, IMeterCMW270WIFI
    {
        #region C55 base
        /// <summary>
        /// Sends the rate commands for one token. Every accepted token ends with a 100 busy-wait
        /// and a new success ReturnInfo. An unrecognised or null token returns a failure with a
        /// message before any command is sent. Matching is exact and case-sensitive, so "mcs0"
        /// fails.
        /// </summary>
        private ReturnInfo SetdataRate_B37(string dRate)
        {
            ReturnInfo retv = new ReturnInfo(false);
            // Each case writes one rate list for signalNum, then the ModFilter command. That
            // command takes the case's modulation name when modFilter is set and ALL otherwise, so
            // the filter follows the single enabled rate.
            switch (dRate)
            {
                // The four-position DSSS list marks exactly one rate MANDatory: D1MBit is the
                // first position and C11Mbits the last.
                case "D1MBit"://ok
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf MANDatory,DISabled,DISabled,DISabled", signalNum);
                    if(modFilter)
                        gpib.Control(GetCmd("ModFilter"), "DBPS");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "D2MBits":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf DISabled,MANDatory,DISabled,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "DQPS");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "C55Mbits":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf DISabled,DISabled,MANDatory,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "CCK5_5");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "C11Mbits":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf DISabled,DISabled,DISabled,MANDatory", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "CCK11");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                // The OFDM cases use an eight-position list in the same one-hot way: BR12 is
                // position one and Q6M34 position eight. Neighbouring pairs such as BR12 and BR34
                // share a filter value.
                case "BR12":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf MANDatory,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "BPSK");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "BR34":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,MANDatory,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "BPSK");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "QR12":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,MANDatory,DISabled,DISabled,DISabled,DISabled,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QPSK");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "QR34":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,MANDatory,DISabled,DISabled,DISabled,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QPSK");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "Q1M12":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,MANDatory,DISabled,DISabled,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM16");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "Q1M34":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,DISabled,MANDatory,DISabled,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM16");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "Q6M23":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,MANDatory,DISabled", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM64");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "Q6M34":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,MANDatory", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM64");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                // MCS0 to MCS7 set one of eight OMCS positions to SUPPorted, with every other
                // position NOTSupported.
                case "MCS0":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf SUPPorted,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "BPSK");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "MCS1":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,SUPPorted,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QPSK");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "MCS2":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,SUPPorted,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QPSK");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "MCS3":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,SUPPorted,NOTSupported,NOTSupported,NOTSupported,NOTSupported", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM16");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "MCS4":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,SUPPorted,NOTSupported,NOTSupported,NOTSupported", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM16");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "MCS5":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,SUPPorted,NOTSupported,NOTSupported", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM64");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "MCS6":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,SUPPorted,NOTSupported", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM64");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "MCS7":
                    gpib.Control("CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,SUPPorted", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM64");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                // The two-digit tokens use a single VHT command with one MCS code instead of a
                // position list.
                case "MCS07":
                    gpib.Control("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM64");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                // MCS8 and MCS08 fall through to the same commands, as MCS9 and MCS09 do below, so
                // both spellings are accepted.
                case "MCS8":
                case "MCS08":
                    gpib.Control("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC08", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM256");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                case "MCS9":
                case "MCS09":
                    gpib.Control("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC09", signalNum);
                    if (modFilter)
                        gpib.Control(GetCmd("ModFilter"), "QAM256");
                    else
                        gpib.Control(GetCmd("ModFilter"), "ALL");
                    CommonFunction.DoBusyWait(100);
                    break;
                // Any other token, including null, ends here, and no instrument command has been
                // sent yet.
                default:
                    retv.isOK = false;
                    retv.message = "Wifi TRP dataRate is error";
                    return retv;
            }
            return new ReturnInfo(true);

        }
        #endregion

        #region override方法

        #region 测试开始前优化系统
        /// <summary>
        /// Prepares the tester before a test. It stops rate results and both measurements, turns
        /// the packet generator OFF with the ping interval, payload size and type from wifiModel,
        /// and resets output power and ENP. It uses defaultEnp, which GetPara_Base derives, so
        /// calling it first uses whatever defaultEnp held before.
        /// </summary>
        public ReturnInfo OptimizePage()
        {
            gpib.Control(GetCmd("RateRes"), "OFF");
            gpib.Control(GetCmd("StopULMsr"));
            gpib.Control(GetCmd("StopDLMsr"));
            // string.Format fills only the signalNum placeholder. The appended {0},{1},{2} pass
            // through unchanged and are filled by gpib.Control from the three ping arguments.
            gpib.Control(string.Format("CONFigure:WLAN:SIGN{0}", signalNum) + ":PGEN:CONFig OFF,{0},{1},{2}", wifiModel.publicPart.pingPacketsInterval.Value, wifiModel.publicPart.pingPayloadSize.Value, wifiModel.publicPart.pingPacketsType);
            CommonFunction.DoBusyWait(100);
            SetCTSTxPower((double)wifiModel.publicPart.txBurstPower.Value);
            SetENP(defaultEnp);

            return new ReturnInfo(true);
        }


        #endregion

        #region 测试结束后优化系统

        /// <summary>
        /// Restores state after a test in this order: the rate filter from dataRateTrpTag, the
        /// packet generator state, rate results, and then the optional DAU connection check.
        /// </summary>
        public ReturnInfo FinishPage()
        {
            SetdataRateFilter(dataRateTrpTag);
            string pg, result1;
            gpib.Collect(string.Format("CONFigure:WLAN:SIGN{0}:PGEN:CONFig?", signalNum), out pg, out result1);
            // An uplink path without PER acknowledgement needs the generator ON. Every other case
            // uses the configured packetGeneratorStateForPER value.
            string pgEna = (IsUplinkPath(currentTestMode) && !isPerAck) ? "ON" : wifiModel.publicPart.packetGeneratorStateForPER;
            // The generator is rewritten only when the uppercased query reply does not contain the
            // wanted state. For example, the reply "OFF,..." with pgEna "ON" resends the
            // configuration.
            if (!pg.ToUpper().Contains(pgEna))
            {
                gpib.Control("CONFigure:WLAN:SIGN{0}:PGEN:CONFig {1},{2},{3},{4}", signalNum, pgEna, wifiModel.publicPart.pingPacketsInterval.Value, wifiModel.publicPart.pingPayloadSize.Value, wifiModel.publicPart.pingPacketsType);
            }
            // This uses the same condition as pgEna, so rate results are ON exactly when the
            // generator was forced ON.
            if (IsUplinkPath(currentTestMode) && !isPerAck)
            {
                gpib.Control(GetCmd("RateRes"), "ON");
            }
            else
                gpib.Control(GetCmd("RateRes"), "OFF");
            // The check runs only when useDau and communicationFlag are both true. checkDau is
            // cleared before the check, so the DAU round trip happens once each time checkDau is
            // set.
            if (useDau)
            {
                if (checkDau)
                {
                    if (communicationFlag)
                    {
                        checkDau = false;
                        CheckDauConnection();//导入了DAU port但是Debug开关并未打开的话，CMW层面的inout通道会发生错误
                    }
                }
            }
            return new ReturnInfo(true);
        }
        #endregion

        #region iperf参数检查
        /// <summary>
        /// Any value other than the exact TCP or UDP enum names, including null or lower case,
        /// falls back to TCP.
        /// </summary>
        public void CheckTcpOrUdp()
        {
            if (iperf_tcp_udp != IperfProtocol.TCP.ToString() && iperf_tcp_udp != IperfProtocol.UDP.ToString())
                iperf_tcp_udp = IperfProtocol.TCP.ToString();
        }

        /// <summary>
        /// Only the Iperf3 server type selects IP3; every other value, null included, selects
        /// IPERf.
        /// </summary>
        public void CheckIperfType()
        {
            if (iperf_type == WifiThroughIperfServerInfo.Iperf3.ToString())
                iperf_cmw_type = IperfType.IP3.ToString();
            else
                iperf_cmw_type = IperfType.IPERf.ToString();
        }

        /// <summary>
        /// Accepts the four IperfDirection names; anything else becomes Downlink.
        /// </summary>
        public void CheckUpDown()
        {
            if (iperf_up_down != IperfDirection.Uplink.ToString() && iperf_up_down != IperfDirection.Downlink.ToString() && iperf_up_down != IperfDirection.UpNextDownlink.ToString() && iperf_up_down != IperfDirection.UpAndDownlink.ToString())
                iperf_up_down = IperfDirection.Downlink.ToString();
        }

        /// <summary>
        /// Builds the " -u" option, then normalises the unit before CheckStrBitRate, because
        /// CheckStrBitRate writes the unit into its option.
        /// </summary>
        public void CheckUseUDP()
        {
            if (iperf_tcp_udp == IperfProtocol.UDP.ToString())
                iperf_useUDP = " -u";
            else
                iperf_useUDP = "";
            CheckStrBitRateUnit();
            CheckStrBitRate();
        }
        /// <summary>
        /// Only upper-case K or M is kept; "k", "G" or null become K.
        /// </summary>
        public void CheckStrBitRateUnit()
        {
            if (iperf_bitRateUnit != "K" && iperf_bitRateUnit != "M")
                iperf_bitRateUnit = "K";
        }
        /// <summary>
        /// For UDP, iperf_bitRate 100 with unit M gives " -b 100M". TCP gets an empty option
        /// string.
        /// </summary>
        public void CheckStrBitRate()
        {
            if (iperf_tcp_udp == IperfProtocol.UDP.ToString())
                iperf_strBitRate = " -b " + iperf_bitRate.ToString() + iperf_bitRateUnit;
            else
                iperf_strBitRate = "";
        }
        /// <summary>
        /// K gives 1000 and M gives 1000000. Any other unit leaves iperf_bitRateCoff unchanged, so
        /// run CheckStrBitRateUnit first.
        /// </summary>
        public void CheckBitRateCoff()
        {
            if (iperf_bitRateUnit == "K")
                iperf_bitRateCoff = 1000;
            else if (iperf_bitRateUnit == "M")
                iperf_bitRateCoff = 1000000;
        }
        /// <summary>
        /// Anything other than the Iperf or Through names falls back to Through.
        /// </summary>
        public void CheckThroughFromIperfOrThrough()
        {
            if (throughFromIperfOrThrough != ThroughFromIperfOrThrough.Iperf.ToString() && throughFromIperfOrThrough != ThroughFromIperfOrThrough.Through.ToString())
                throughFromIperfOrThrough = ThroughFromIperfOrThrough.Through.ToString();
        }
        #endregion

        #region 检查值是否超出允许范围
        /// <summary>
        /// Clamps a to the range aMin to aMax: (15, 0, 10) returns 10 and (-3, 0, 10) returns 0.
        /// The lower bound is tested first, so if aMin exceeds aMax a low value gets aMin.
        /// </summary>
        public int CheckIntRange(int a, int aMin, int aMax)
        {
            if (a < aMin)
                a = aMin;
            else if (a > aMax)
                a = aMax;
            return a;
        }
        /// <summary>
        /// Same clamp for doubles; NaN fails both comparisons and is returned unchanged.
        /// </summary>
        public double CheckIntRangeDouble(double a, double aMin, double aMax)
        {
            if (a < aMin)
                a = aMin;
            else if (a > aMax)
                a = aMax;
            return a;
        }
        #endregion
        #endregion

        #region private
        /// <summary>
        /// 用CMW270型的DAU才需要检查通信情况
        /// </summary>
        private void CheckDauConnection()
        {
            SetCTSTxPower(-40);//将衰减器调到最大，避免烧毁DUT输入端
            // The one-second sleeps space out the power change, the connection attempt and the
            // exit.
            System.Threading.Thread.Sleep(1000);
            // Connection sets ConnectionShowMessage back to false before it returns, so the flag
            // is true only during this call.
            ConnectionShowMessage = true;
            Connection();
            System.Threading.Thread.Sleep(1000);
            // Exit sends the stop token, waits for the iperf state to read OFF and releases the
            // socket through SafeClose.
            Exit();
        }

        /// <summary>
        /// 查询iperf状态
        /// </summary>
        /// <returns></returns>
        public virtual string Iperf_Status()
        {
            string result;
            string respCode;
            // The raw reply is returned as it is; Exit compares it with "OFF" exactly.
            gpib.Collect("FETCh:DATA:MEAS:IPERf:STATe?", out result, out respCode);
            return result;
        }
        #endregion

        #region public
        /// <summary>
        /// Reads BLER over the configured minimum packet count. If it is below 90, the signal is
        /// switched off for 500 and back on, Reconnect runs, and pingTimeout seconds pass (5 gives
        /// 5000 ms). For downlink iperf it then reapplies optPowerInit, the external output
        /// attenuation offset and the uplink DAU correction. Connection calls it when its last ping
        /// throws.
        /// </summary>
        public void Close8Open()
        {
            double bler;
            ReadBLER(wifiModel.publicPart.minimumnumberofPacketsforSearch.Value, out bler);
            if (bler < 90)
            {
                TurnOffSignal();
                CommonFunction.DoBusyWait(500);
                TurnOnSignal();
                Reconnect();
                Thread.Sleep(pingTimeout * 1000);
                if (iperf_up_down == IperfDirection.Downlink.ToString())
                {
                    SetCTSTxPower(optPowerInit);
                    gpib.Control(GetCmd(CMW270Enum.FunctionCMD.OFFSET_Rw.ToString()), (double)wifiModel.publicPart.externalAttCtsOut.Value);
                    CorrectUplinkDAU();
                }
            }
        }

        /// <summary>
        /// 与指定IP的指定端口进行通信 功能包括：开始连接、连接验证、断开连接
        /// </summary>
        /// <returns></returns>
        #region Connection
        public bool Connection()
        {
            string message = "Make sure that the DUT is connected to CMW500 's WiFi, that the computer is connected to CMW500 via a network cable, that the computer IP is set to 172.22.1.99, and that Dut has opened the Python script provided by GARDENOR.";
            // The DUT-side listener is always reached on TCP port 11111 at dutIp.
            int port = 11111;
            Boolean flag = false;
            Ping pingSender = new Ping();
            PingOptions options = new PingOptions();
            // An existing socket is reused. SafeClose sets client to null, so the next call builds
            // a fresh one.
            if (client == null)
            {
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }
            // IPAddress.Parse throws FormatException for a malformed dutIp, and this is outside
            // the try blocks, so the exception leaves Connection.
            System.Net.IPAddress ip = System.Net.IPAddress.Parse(dutIp);
            System.Net.IPEndPoint ipe = new System.Net.IPEndPoint(ip, port);
            options.DontFragment = true;
            string data = "ping test data!";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            // Up to five pings run, each after a one-second sleep and with a 3000 ms timeout,
            // stopping at the first success. With no reply this takes about 20 s, and the method
            // continues either way.
            for (int i = 0; i < 5; ++i)
            {
                Thread.Sleep(1000);
                PingReply reply = pingSender.Send(dutIp, 3000, buffer, options);
                if (reply != null && reply.Status == IPStatus.Success)
                {
                    break;
                }
            }
            try
            {
                // A failed ping status is not acted on; only an exception from this last ping
                // triggers Close8Open.
                PingReply reply = pingSender.Send(dutIp, 3000, buffer, options);
            }
            catch (Exception ex)
            {
                Close8Open();
            }
            try
            {
                // Connects only when the socket is not already connected. A call on a connected
                // socket returns false and starts no second reader thread.
                if (!client.Connected)
                {
                    client.Connect(ipe);
                    ThReceiveFromDut = new Thread(ReceiveFromDut);
                    // A background thread does not keep the process alive.
                    ThReceiveFromDut.IsBackground = true;
                    ThReceiveFromDut.Start();
                    iperf_connected = true;
                    flag = true;
                }
            }
            catch (Exception ex)
            {
            }
            // Reset after both successful and failed connect attempts.
            ConnectionShowMessage = false;
            return flag;
        }
        /// <summary>
        /// Reader loop run on Connection's thread; ReceiveMsgFlag is true while it runs. It stops
        /// when the peer closes (Receive returns 0), when a message contains iperfIsOver, when
        /// client is null, or on any exception, such as the socket being closed by SafeClose.
        /// </summary>
        private void ReceiveFromDut()
        {
            ReceiveMsgFlag = true;
            while (true)
            {
                try
                {
                    // A fresh 1 MiB buffer is allocated for each receive, and only the first
                    // readLen bytes are decoded.
                    byte[] recMessage = new byte[1024 * 1024];
                    int readLen = client.Receive(recMessage);
                    if (readLen == 0)
                    {
                        break;
                    }
                    string msgFromGPS = Encoding.UTF8.GetString(recMessage, 0, readLen);
                    if (msgFromGPS.Contains("hasIperf"))//server开启的瞬间
                        hasIperf = false;
                    if (msgFromGPS.Contains("iperfIsOver"))
                    {
                        break;
                    }
                    // This is checked after Receive. If SafeClose has already set client to null,
                    // the next Receive throws instead and the catch ends the loop.
                    if (client == null)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    break;
                }
            }
            ReceiveMsgFlag = false;
        }
        /// <summary>
        /// 退出程序，关闭客户端
        /// </summary>
        public void Exit()
        {
            // Does nothing when there is no socket. Otherwise iperf_connected is cleared first, so
            // other code sees the session as ended.
            if (client != null)
            {
                iperf_connected = false;
                try
                {
                    // Sends the fixed exit token to the DUT before stopping the tester's iperf.
                    byte[] buffer = Encoding.UTF8.GetBytes("exitexitexitexitexit");
                    client.Send(buffer);
                    // Each pass sends an abort and queries the state again. There is no pass
                    // limit, so only an exact OFF reply or an exception ends the loop.
                    while (this.Iperf_Status() != "OFF")
                        gpib.Control("ABORt:DATA:MEAS:IPERf");//先terminate，等待server状态为OFF了之后再退出，否则server可能会终止而非挂起，导致最后无法重启
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Runs in finally, so the socket is released even when Send or a status query
                    // throws.
                    SafeClose();
                }
            }
        }
        /// <summary>
        /// Has two paths. An unconnected socket is just closed; a connected one has receiving shut
        /// down, waits 100 ms, then is closed. Both paths leave client null, and each step swallows
        /// its exceptions so the remaining steps still run.
        /// </summary>
        private void SafeClose()
        {
            if (client == null)
                return;
            if (client.Connected == false)
            {
                try
                {
                    client.Close();
                }
                catch (Exception ex)
                {
                }
                client = null;
                return;
            }
            try
            {
                client.Shutdown(SocketShutdown.Receive);//不允许接收数据
            }
            catch (Exception ex)
            {
            }
            Thread.Sleep(100);
            try
            {
                client.Close();
            }
            catch (Exception ex)
            {
            }
            try
            {
                client = null;
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #endregion

        #region Utility

        /// <summary>
        /// Loads test parameters from ParaSet through GetParaValueSafe defaults and checks their
        /// ranges. The downlink limits depend on txConnector and the wifiModel attenuations, and
        /// the ENP default depends on currentTestMode, so set those before calling it.
        /// </summary>
        private ReturnInfo GetPara_Base()
        {
            var showCase = ParaSet;

            // A negative tolerance becomes 0.
            eisWorstToBestTolerance = Math.Max(this.GetParaValueSafe("EISWorst2Best", 0.0), 0.0);
            // True whenever IsAutoAnswer is set, even if AutoSkipWorstEis is false.
            // AutoSkipWorstEis itself defaults to true.
            autoSkipWorstEis = this.GetParaValueSafe("IsAutoAnswer", false) || this.GetParaValueSafe("AutoSkipWorstEis", true);
            lostEdge = this.GetParaValueSafe("EqualLostEisEdge", 98.89);
            // A value outside 30 to 102 is replaced by the default 98.89.
            if (lostEdge < 30 || lostEdge > 102)
                lostEdge = 98.89;
            stopEdge = this.GetParaValueSafe("StopEdge", 101.0);
            stopEdge = Algorithm.Common.Utils.CheckRange(stopEdge, 80.0, 101, 101, false);
            speedUpStrategy = this.GetParaValueSafe("SpeedUpSearch", "None");
            // A case-insensitive substring test, so "Both" or "RPCI_BOTH" both enable it.
            useRpciSpeedUp = speedUpStrategy.ToLower().Contains("both");
            eisEdgeRng = this.GetParaValueSafe("EisEdgeRange", false);
            useEisTailMidpoint = this.GetParaValueSafe("EisHasTail", false);
            // The third argument is at least 60000: callTmt 30000 becomes 60000, and 90000 stays
            // 90000.
            this.ConfigCall(10000, true, (callTmt < 60000) ? 60000 : callTmt);

            // Depends only on whether the AlternateMethod key is present, not on its value.
            isAlter = showCase.ContainsKey(AlternateMethod);
            ampStage = this.GetParaValueSafe("AmpStage", "Stage1");
            twoPortAmp = this.GetParaValueSafe("TwoPortAmp", true);

            // A connector name ending in upper-case C gets -146 and -16; any other gets -136 and
            // -5. An empty txConnector throws IndexOutOfRangeException here.
            dlMin = (txConnector[txConnector.Length - 1] == 'C') ? -146 : -136;
            dlMax = (txConnector[txConnector.Length - 1] == 'C') ? -16 : -5;
            // The limits are shifted by the external output attenuation and rounded inward. With
            // 2.5 and a C connector, -146 becomes ceil(-148.5) = -148 and -16 becomes floor(-18.5)
            // = -19.
            dlMin = Math.Ceiling(dlMin - wifiModel.publicPart.externalAttCtsOut.Value);
            dlMax = Math.Floor(dlMax - wifiModel.publicPart.externalAttCtsOut.Value);
            rpciSafeGap = this.GetParaValueSafe("RPCISafeGap", 1.0);
            // A value outside 0 to 10 is reset to 1.
            if (rpciSafeGap < 0.0 || rpciSafeGap > 10.0)
                rpciSafeGap = 1;
            enpMrgn = 0;
            enpMin = -20;
            // The upper ENP bound is 55 plus the external input attenuation, rounded down: 3.7
            // gives 58.
            enpMax = Math.Floor(55 + wifiModel.publicPart.externalAttCtsIn.Value);//防DUT爆机
            // Separate TRP and TIS values are used only when both keys are present. With only one
            // key, expectedNominalPower is used for both.
            if (showCase.ContainsKey("Expected_TRP_Nominal_Power") && showCase.ContainsKey("Expected_TIS_Nominal_Power"))
            {
                enpTrpDft = this.GetParaValueSafe("Expected_TRP_Nominal_Power", 30.0);
                // enpMin is -20 here, so the conditional fourth argument is 10.0.
                enpTrpDft = Algorithm.Common.Utils.CheckRange(enpTrpDft, enpMin, this.enpMax, this.enpMin < 10.0 ? 10.0 : this.enpMin, false);
                enpTisDft = this.GetParaValueSafe("Expected_TIS_Nominal_Power", 30.0);
                enpTisDft = Algorithm.Common.Utils.CheckRange(enpTisDft, enpMin, this.enpMax, this.enpMin < 10.0 ? 10.0 : this.enpMin, false);
                // Uplink modes start from the TRP value and all other modes from TIS; defaultEnp
                // and enp start equal.
                if (IsUplinkPath(currentTestMode))
                    this.defaultEnp = this.enp = this.enpTrpDft;
                else
                    this.defaultEnp = this.enp = this.enpTisDft;
            }
            else
            {
                defaultEnp = wifiModel.publicPart.expectedNominalPower.Value;
                this.defaultEnp = this.enp = Algorithm.Common.Utils.CheckRange(this.defaultEnp, this.enpMin, this.enpMax, this.enpMin < 10.0 ? 10.0 : this.enpMin, false);
                // The TRP and TIS defaults both take the same checked value.
                this.enpTisDft = this.enpTrpDft = this.enp;
            }

            this.ttDelay = this.GetParaValueSafe("TTDelay", 3000);
            // CheckRange gets 0 and 120000 as limits and 3000 as the fourth argument;
            // STStableDelay below uses the same arguments.
            this.ttDelay = Algorithm.Common.Utils.CheckRange(this.ttDelay, 0, 120000, 3000, false);
            this.stDelay = this.GetParaValueSafe("STStableDelay", 3000);
            this.stDelay = Algorithm.Common.Utils.CheckRange(this.stDelay, 0, 120000, 3000, false);
            this.conductPower = this.GetParaValueSafe("ConductPower", 20.0);
            this.conductPower = Algorithm.Common.Utils.CheckRange(this.conductPower, 0.0, 50.0, 20.0, false);

            SmartTestEnable = GetParaValueSafe("smartTestEnabled", false);
            smartPnt = this.GetParaValueSafe("SmartTestPoints", 2);
            smartPnt = Algorithm.Common.Utils.CheckRange(this.smartPnt, 1, 10, 2, false);
            rpciSkipLevel = this.GetParaValueSafe("RPCISkip", -40.0);
            this.earlyDecide = this.GetParaValueSafe("EarlyDecide", true);
            this.eirpDelay = this.GetParaValueSafe("EirpDelay", 0);
            this.eirpDelay = Algorithm.Common.Utils.CheckRange(this.eirpDelay, 0, 10000, 0, false);
            this.eisDelay = this.GetParaValueSafe("EisDelay", 400);
            // eisDelay is limited to 10 through 10000, and eisDelay1 below to the same range with
            // 100 as its fourth argument.
            this.eisDelay = Algorithm.Common.Utils.CheckRange(this.eisDelay, 10, 10000, 400, false);
            this.eisDelay1 = this.GetParaValueSafe("EisDelay1", 100);
            this.eisDelay1 = Algorithm.Common.Utils.CheckRange(this.eisDelay1, 10, 10000, 100, false);
            this.eirpEat = this.GetParaValueSafe("EirpEat", 0);
            this.eirpEat = Algorithm.Common.Utils.CheckRange(this.eirpEat, 0, 100, 0, false);

            this.measurePowerCnt = this.GetParaValueSafe("MeasurePowerCnt", 1);
            this.measurePowerCnt = Algorithm.Common.Utils.CheckRange(this.measurePowerCnt, 1, 10, 1, false);
            this.eisBackGap = this.GetParaValueSafe("EisBackGap", 10.0);
            this.eisBackGap = Algorithm.Common.Utils.CheckRange(this.eisBackGap, 1.0, 50.0, 5.0, false);

            this.trgModeFR = this.GetParaValueSafe("FreeRun", false);
            this.mfrEnable = this.GetParaValueSafe("MFRCtrl", false);
            this.dfrEnable = this.GetParaValueSafe("DFRCtrl", false);
            this.disStaDataRate = this.GetParaValueSafe("DisStaDataRate", false);
            this.enpStpInit = this.GetParaValueSafe("EPStep", 7);
            // EPStep is limited to 0 through 25, and EISTestTimes below to 1 through 20.
            this.enpStpInit = Algorithm.Common.Utils.CheckRange(this.enpStpInit, 0, 25, 7, false);
            this.smthPl = this.GetParaValueSafe("SmthPl", false);
            this.rateAuto = this.GetParaValueSafe("RateAuto", false);
            this.eisTestTimes = this.GetParaValueSafe("EISTestTimes", 3);
            this.eisTestTimes = Algorithm.Common.Utils.CheckRange(this.eisTestTimes, 1, 20, 3, false);
            // Reset to false on every call, whatever the parameters.
            this.riskFallback = false;
            if (standAlone)
            {
                // standAlone can only turn skipSignal on; this method never clears it.
                skipSignal = true;
            }
            // Smart testing without the alternate method adds TRP to more and sets speedUpStrategy
            // to None. useRpciSpeedUp was derived earlier from the previous strategy and keeps
            // that value.
            if (!isAlter && SmartTestEnable)
            {
                more.Add(CMW270Enum.TestMode.TRP);
                speedUpStrategy = "None";
            }

            // Copies of the current connector names.
            rxPortCpy = rxConnector;
            txPortCpy = txConnector;

            return new ReturnInfo(false);
        }
        #endregion
    }
}
