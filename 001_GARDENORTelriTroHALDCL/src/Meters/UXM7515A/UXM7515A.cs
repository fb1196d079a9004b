/*
 * Drives an LTE cell test instrument over two GPIB network connections. The instrument connection
 * carries cell, call, security, allocation and measurement commands, and the cm connection carries
 * fading, channel-matrix, AWGN and antenna-file commands. Each command text comes from
 * GetDirective, keyed by a UXMLTEMIMOFunc value, and is sent through WriteCMD or ReadCMD, which
 * pause briefly after the exchange. Connect must run before any command; when both addresses
 * match, cm and instrument are the same session. Many settings go through SetCallOffValue, which
 * reads the value, cycles the call when needed and verifies by readback, and ReConnect replays the
 * uplink target kept in eip.
 */
using System;
using System.Net;
using System.IO;
using System.Linq;
using System.Threading;
using TriL.Astraea;
using System.Numerics;

/// UXM 7515A implementation
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;

using static GARDENOR.TelriTro.HAL.Interface.Common.CommonFunction;
using static GARDENOR.TelriTro.HAL.Interface.DCL.Model.EnumFunctionCMD;

// UXM 7515 A

namespace GARDENOR.TelriTro.HAL.DCL.Meters.UXM7515A
{
    /// <summary>
    /// Keysight UXM 7515 A implementation
    /// </summary>
    public partial class UXM7515A : IMeterUXM7515A
    {
        /// <summary>
        /// CCL GPIB Network diver
        /// </summary>
        private CCL.GPIB.GPIBNetwork cm = null, instrument = null;

        /// <summary>
        /// Connected Instrument device ID
        /// </summary>
        public const string DeviceID = "d736f683b2de4d5cb6930bc96af";

        /// <summary>
        /// Meter avg throughput measurement index;
        /// </summary>
        protected const int IdxTPutAvg = 4;

        /// <summary>
        /// Meter max throughput measurement index;
        /// </summary>
        protected const int IdxTPutMax = 5;

        /// <summary>
        /// Timeout value for callon/off execution
        /// </summary>
        public const int CallOnOffTimeout = 120000;

        /// <summary>
        /// GetDeviceID Method
        /// for the connected instrument device ID.
        /// </summary>
        /// <returns></returns>
        public string GetDeviceID()
        {
            return DeviceID;
        }

        /// <summary>
        /// Each read queries the instrument call status through IsConnected, so it costs a GPIB
        /// round trip plus the 100 ms pause that ReadCMD adds.
        /// </summary>
        public bool ConnStandard
        {
            get
            {
                return IsConnected().isOK;
            }
            set
            {
            }
        }

        /// <summary>
        /// standard Command Timeout(ms)
        /// </summary>
        public int timeout = 12000;

        /// <summary>
        /// Uplink Target forced value
        /// </summary>
        private double? eip = null;


        /// <summary>
        /// default consturctor
        /// </summary>
        public UXM7515A()
        {
            // Both connection objects exist from construction, so the null-conditional closes in
            // Connect and the field accesses elsewhere find non-null objects even before any
            // address has been opened.
            cm = new CCL.GPIB.GPIBNetwork();
            instrument = new CCL.GPIB.GPIBNetwork();
        }

        /// <summary>
        /// Connect the meter and the CM
        /// </summary>
        /// <param name="meterAddress"></param>
        /// <param name="cmAddress"></param>
        public ReturnInfo Connect(string meterAddress, string cmAddress)
        {
            // Any earlier sessions are closed first, so calling Connect again replaces both
            // connections instead of stacking new ones.
            cm?.Close();
            instrument?.Close();

            ReturnInfo ri;

            // When one address serves both roles, cm is made the same object as instrument, so
            // every command below that targets cm travels over the instrument session.
            if (meterAddress == cmAddress)
            {
                ri = instrument.Open(meterAddress);
                if (!instrument.Open(meterAddress).isOK)
                    return new ReturnInfo(false, 903005, "trans0532");

                cm = instrument;
            }
            else
            {
                // With separate addresses the instrument session is opened first, then a fresh cm
                // object is created for the second address; a failed open on either side returns
                // code 903005.
                ri = instrument.Open(meterAddress);
                if (!ri.isOK)
                    return new ReturnInfo(false, 903005, "trans0532");

                cm = new CCL.GPIB.GPIBNetwork();
                ri = cm.Open(cmAddress);
                if (!ri.isOK)
                    return new ReturnInfo(false, 903005, "trans0532");
            }


            // On success, ri holds the result of the last Open call that was made.
            return ri;
        }

        /// <summary>
        /// 最后一个参数 other 为连接CM提供相应的地址，
        /// 其他仪器可以不用
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            // A non-null other is taken, through ToString, as the cm address; without it, both
            // roles use the same address and share one session.
            if (other != null)
            {
                return Connect(address, other.ToString());
            }
            else
            {
                return Connect(address, address);
            }
        }

        /// <summary>
        /// Initialize Method
        /// for Instrument Method setting
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Initialize()
        {
            // Nothing is sent to the instrument here; success is reported unconditionally.
            return new ReturnInfo(true);
        }

        /// <summary>
        /// GetDisconnect Method
        /// for disconnect Instrument.
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Dispose()
        {
            ReturnInfo ri;

            // Closes the instrument session first and returns its failure without closing cm; when
            // that succeeds, the result is whatever cm.Close reports.
            ri = instrument.Close();
            if (!ri.isOK)
                return ri;

            ri = cm.Close();
            if (!ri.isOK)
                return ri;

            return ri;
        }

        private ReturnInfo WriteCMD(CCL.GPIB.GPIBNetwork gpib, string cmdFmt, params object[] args)
        {
            // Writes throughout this class go through here: the formatted command is sent, and a
            // 50 ms busy-wait follows whatever the outcome, which spaces consecutive commands.
            var ri = gpib.Control(cmdFmt, args);
            DoBusyWait(50);
            return ri;
        }

        private ReturnInfo ReadCMD<T>(CCL.GPIB.GPIBNetwork gpib, string cmdFmt, out T t, params object[] args)
        {
            // Queries get a 100 ms busy-wait; the returned ReturnInfo carries only Collect's
            // success flag, with no error code or message.
            var ok = gpib.Collect(cmdFmt, out t, args);
            DoBusyWait(100);
            return new ReturnInfo(ok);
        }

        /// <summary>
        /// Control cell on/off.
        /// </summary>
        /// <param name="onoff">Whether cell is on</param>
        /// <returns>Return true if operation succeeds</returns>
        public ReturnInfo SetCellStat(bool onoff)
        {
            // Sends ON or OFF without checking the resulting state; TurnOnCall, TurnOffCall and
            // the backup-cell methods poll the status afterwards to confirm it.
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetStat), onoff ? "ON" : "OFF");
        }

        /// <summary>
        /// Set BH Type
        /// </summary>
        /// <param name="type">BH type</param>
        /// <returns></returns>
        public ReturnInfo SetBHType(string type)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetBHType), type);
        }

        /// <summary>
        /// Set Duplex Mode
        /// </summary>
        /// <param name="type">FDD/TDD</param>
        /// <returns></returns>
        public ReturnInfo SetDuplexMode(string type)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.DUPMod), type);
        }

        /// <summary>
        /// Set band.
        /// </summary>
        /// <param name="bandNumber">Band number</param>
        /// <returns>Return true if operation succeeds</returns>
        public ReturnInfo SetBand(string bandNumber)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Setband), bandNumber);
        }

        public ReturnInfo SetTDDULDLCfg(int? cfg)
        {
            // A null configuration is refused before anything is sent, so only a real value
            // reaches the format argument.
            if (cfg == null)
                return new ReturnInfo(false);

            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.TADAPTUL), cfg);
        }

        public ReturnInfo SetTDDSSf(string ssf)
        {
            var ri = WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.TSset), ssf);

            return ri;
        }

        /// <summary>
        /// Set Channel Macro
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public ReturnInfo SetRCHannel(int channel)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Setchann), channel);
        }

        /// <summary>
        /// Set ULSFrame Macro
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public ReturnInfo SetULSFrame(int sum, string value)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.ULALLOCON), sum, value);
        }

        /// <summary>
        /// Set ULRB Macro
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="ulStart"></param>
        /// <param name="ulSize"></param>
        /// <returns></returns>
        public ReturnInfo SetULRB(int sum, int ulStart, int ulSize)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.ULALLOCSTS), sum, ulStart, ulSize);
        }

        /// <summary>
        /// Set ULRBMCS Macro
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="ulMCS"></param>
        /// <returns></returns>
        public ReturnInfo SetULMCS(int sum, int ulMCS)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.ULALLOCMCS), sum, ulMCS);
        }

        /// <summary>
        /// Set DLSFrame Macro
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public ReturnInfo SetDLSFrame(int sum, string value)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.DLALLOCON), sum, value);
        }

        /// <summary>
        /// Set DLRB Macro
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="dLStart"></param>
        /// <param name="dLSize"></param>
        /// <returns></returns>
        public ReturnInfo SetDLRB(int sum, int dLStart, int dLSize)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.DLALLOCSTS), sum, dLStart, dLSize); ;
        }

        /// <summary>
        /// Set DLRBMCS Macro
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="dLMCS"></param>
        /// <returns></returns>
        public ReturnInfo SetDLMCS(int sum, int dLMCS)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.DLALLOCMCS), sum, dLMCS);
        }

        /// <summary>
        /// Set Power Macro
        /// </summary>
        /// <param name="power"></param>
        /// <returns></returns>
        public ReturnInfo SetPower(double power)
        {
            // Sets the cell level on the instrument; SetOutputPower sets the level over cm, and
            // ReConnect sets both to the same value.
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetSpowe), power);
        }

        /// <summary>
        /// Set TPC Mode
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public ReturnInfo SetTPCMode(string mode)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Settpcmode), mode);
        }

        /// <summary>
        /// Set EIP Mode
        /// </summary>
        /// <param name="onoff"></param>
        /// <returns></returns>
        public ReturnInfo SetEIPMode(bool onoff)
        {
            // Only toggles forced uplink mode; the level itself comes from SetEIP, and
            // CorrectUplinkStatus skips its correction loop when this mode reads ON.
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetEIPmod), onoff ? "ON" : "OFF");
        }

        /// <summary>
        /// Set Call Drop
        /// </summary>
        /// <param name="onoff"></param>
        /// <returns></returns>
        public ReturnInfo SetCallDrop(bool onoff)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.CallDrop), onoff ? "ON" : "OFF");
        }

        /// <summary>
        /// Set Call Drop timer
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public ReturnInfo SetCallTimer(int? time)
        {
            // A null time switches call drop off and returns that result; a value switches call
            // drop on first and sets the timer only if that succeeds.
            var ri = SetCallDrop(time != null);
            if (!ri.isOK || time == null)
                return ri;
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.CallDropT), time);
        }

        /// <summary>
        /// Set AWGN Macro
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ReturnInfo SetAWGN(string value)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.AWGN), value);
        }

        /// <summary>
        /// Set MCC
        /// </summary>
        /// <returns></returns>
        public ReturnInfo SetMCC(int? mcc)
        {
            if (mcc == null)
                return new ReturnInfo(false);

            // Goes through SetCallOffValue, which may take the call down and bring it back when
            // the stored MCC differs from the requested one.
            return SetCallOffValue(mcc.Value, EnumFunctionCMD.UXMLTEMIMOFunc.GetManCo, EnumFunctionCMD.UXMLTEMIMOFunc.ManCoL);
        }

        /// <summary>
        /// Set MNC Length
        /// </summary>
        /// <returns></returns>
        public ReturnInfo SetMNCLen(int? mnc)
        {
            if (mnc == null)
                return new ReturnInfo(false);

            // The length comes from the decimal digits of the int: 12 gives "2" and 123 gives "3";
            // a leading zero is lost in the int, so 05 counts as one digit and yields "2".
            var len = mnc.Value.ToString().Length > 2 ? "3" : "2";
            return SetCallOffValue(len, EnumFunctionCMD.UXMLTEMIMOFunc.MCLENGTH, EnumFunctionCMD.UXMLTEMIMOFunc.LCMCLEG);
        }

        /// <summary>
        /// Set PMAX
        /// externalPmax is min(max_allowed_UE_man, max_supported_UE_cap,max_EIRP-net_gain, max_EIRP-BS_gain-netgain+BS TXpwr) 
        /// get externalPmax from cell power
        /// external value = inter value +1 dBm,
        /// external value = off, inter value = - 32767 dBm
        /// </summary>
        /// <param name="pMax">The unit in PMAX is dBm</param>
        /// <returns></returns>
        public ReturnInfo SetPMax(int? pMax)
        {
            // With a value, remote power control is switched on, the level written and the maximum
            // read back; success means the readback equals the requested dBm exactly, and the
            // results of the two writes are not consulted. A null value only switches power
            // control off.
            if (pMax != null)
            {
                WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.UEPOwCol), "ON");
                WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.UEPOwL), pMax.Value);
                ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.UEPmaxL), out int result);
                return new ReturnInfo(pMax.Value == result);
            }
            else
                return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.UEPOwCol), "OFF");
        }

        /// <summary>
        /// set attach pramameter "Ascertained except Msg5"
        /// </summary>
        /// <param name="aes"></param>
        /// <returns></returns>
        public ReturnInfo SetASEM(int aes)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Sasem), aes);
        }

        /// <summary>
        /// Set TPC on/off
        /// </summary>
        /// <param name="onoff"></param>
        /// <returns></returns>
        public ReturnInfo SetTPC(bool onoff)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Settpc), onoff ? "ON" : "OFF");
        }

        /// <summary>
        /// Set DL antenna configuration
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public ReturnInfo SetDLAntCfg(string cfg)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.DLAntCFG), cfg);
        }

        public ReturnInfo SetTransMode(string mode)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.TransMod), mode);
        }

        public ReturnInfo SetPDSCHPA(string value)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.PADSCHS), value);
        }

        public ReturnInfo SetPDSCHPB(string value)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.PBDSCHS), value);
        }

        public ReturnInfo SetDLHARQ(string value)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.DLHARQ), value);
        }

        /// <summary>
        /// Set rrc secu
        /// </summary>
        /// <param name="integrity"></param>
        /// <returns></returns>
        public ReturnInfo SetRRCSecu(int integrity)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.IntegrityAl), integrity);
        }

        /// <summary>
        /// Turn on/off Dynamic Power Setting
        /// </summary>
        /// <param name="onoff">Whether Dynamic Power Setting is on</param>
        /// <returns>Return true if operation succeeds</returns>
        public ReturnInfo SetDPOnOff(bool onoff)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetPowDynamic), onoff ? "ON" : "OFF");
        }

        /// <summary>
        /// Switch to backup cell
        /// </summary>
        /// <returns>Return true if switching is successful</returns>
        public ReturnInfo TurnOnBackupCell()
        {
            // 120000 ms divided by a 3000 ms wait gives 40 passes; each pass resends cell ON,
            // reads the status and waits 3 s, so the method gives up after about two minutes plus
            // command pauses.
            int waitTime = 3000;
            int retryTimes = CallOnOffTimeout / waitTime;
            int retryTimesBK = retryTimes;
            var rets = string.Empty;
            int stat = 0;
            var ri = new ReturnInfo(false);
            while (retryTimes-- > 0)
            {
                SetCellStat(true);
                ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.Getstaiu), out stat);
                // Success needs both a good read and the Connect state; a failed read simply uses
                // up another pass.
                if (ri.isOK && stat == (int)UXMConstEnum.CellStat.Connect)
                {
                    return ri;
                }
                CommonFunction.DoBusyWait(waitTime);
            }
            return new ReturnInfo(false, 400000, "Failed to turn on backup cell.");
        }

        /// <summary>
        /// Switch off backup cell
        /// </summary>
        /// <returns>Return true if switching off is successful</returns>
        public ReturnInfo TurnOffBackupCell()
        {
            // Same 40-pass schedule as TurnOnBackupCell, resending OFF on every pass until the
            // status reads Idle.
            int waitTime = 3000;
            int retryTimes = CallOnOffTimeout / waitTime;
            int retryTimesBK = retryTimes;
            var retString = String.Empty;
            int stat = (int)UXMConstEnum.CellStat.Connect;
            var ri = new ReturnInfo(false);
            while (retryTimes-- > 0)
            {
                SetCellStat(false);
                ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.Getstaiu), out stat);
                if (ri.isOK && stat == (int)UXMConstEnum.CellStat.Idle)
                {
                    return ri;
                }
                CommonFunction.DoBusyWait(waitTime);
            }
            return new ReturnInfo(false, 400000, "Failed to turn off backup cell.");
        }

        /// <summary>
        /// upload the Antenna File to Call Box
        /// </summary>
        /// <param name="serverIpPort"></param>
        /// <param name="userName"></param>
        /// <param name="userPwd"></param>
        /// <param name="fileName"></param>
        /// <param name="remotefileName"></param>
        /// <returns></returns>
        public ReturnInfo UploadFile2CM(IPEndPoint serverIpPort, string userName, string userPwd, string fileName, string remotefileName)
        {
            FtpClient ftpCli = null;
            FileInfo fi = null;
            var ftpStaus = FtpStatusCode.CommandOK;
            var ftpResp = string.Empty;
            var transferedSize = 0L;
            try
            {
                // The FTP client is built from the address and port of serverIpPort, and the
                // remote directory is taken from the remote file path so it can be created before
                // the upload.
                ftpCli = new FtpClient(serverIpPort.Address.ToString(), serverIpPort.Port.ToString(), userName, userPwd);
                fi = new FileInfo(fileName);
                var remoteDirectory = Path.GetDirectoryName(remotefileName);
                // The status from directory creation is not checked; only the upload status
                // decides success.
                ftpCli.MakeDir(remoteDirectory, out var ftpStu, out var ftpRsp);
                ftpCli.Upload(fi, remotefileName, ref transferedSize, out ftpStaus, out ftpResp);
                // Any status other than CommandOK fails, and the server response is appended to
                // the message.
                if (ftpStaus != FtpStatusCode.CommandOK)
                {
                    return new ReturnInfo(false, 400000, "Upload Antenna File Failed " + fileName + " " + ftpResp);
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                // Any exception thrown while connecting, creating the directory or uploading
                // becomes a failure result that carries the exception text.
                return new ReturnInfo(false, 400000, string.Format("Upload Antenna File Failed {0} {1}", fileName, ex));
            }
            finally
            {
                // The client is closed on every path, including the early return for a bad status
                // and the exception path.
                ftpCli?.Close();
            }
        }

        /// <summary>
        /// Return is DUT connected to cell
        /// </summary>
        /// <returns>Return true if DUT is connected to a cell</returns>
        public ReturnInfo IsConnected()
        {
            var retString = String.Empty;
            // The status text must match a PCC enum name exactly, because Enum.TryParse without
            // ignoreCase is case-sensitive; an unrecognised text is reported as not connected
            // instead of as a read failure, and only CONN counts as connected.
            var ri = ReadCMD<string>(instrument, GetDirective(UXMLTEMIMOFunc.GetCallStat), out string status);
            if (!ri.isOK)
                return ri;

            if (!Enum.TryParse(status, out UXMConstEnum.Call.PCC result))
                return new ReturnInfo(false);

            return new ReturnInfo(result == UXMConstEnum.Call.PCC.CONN);
        }

        /// <summary>
        /// Get EIP Mode
        /// </summary>
        /// <returns>Return true if operation succeeds</returns>
        public ReturnInfo GetEIPMode(out string eipmode)
        {
            eipmode = string.Empty;
            return ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.GetEIPmode), out eipmode);
        }

        /// <summary>
        ///  
        /// 1. get forced status. if forced is ON, nothing more to do.
        /// 2. if upLink DUT Power can't meet forced power, then set target uplink power again.
        /// </summary>
        /// <param name="lastTxMeas">last measured tx level</param>
        /// <returns></returns>
        public ReturnInfo CorrectUplinkStatus(out double lastTxMeas, double inPwr = 10)
        {
            // When the instrument reports forced mode ON, the uplink is left alone; a failed mode
            // read falls through to the measurement loop.
            lastTxMeas = double.NaN;

            var ri = GetEIPMode(out string forced);
            if (ri.isOK && forced == UXMConstEnum.Binary.ON.ToString())
            {
                return new ReturnInfo(true);
            }


            // step 2
            int retryTimes = 20;
            string rets = string.Empty;
            // Up to 20 passes. Each successful measurement more than 3 dB from inPwr rewrites the
            // target, for example 14.2 against 10 differs by 4.2 and triggers SetEIP(10); a
            // reading within 3 dB ends the loop. Failed measurements also use up a pass.
            while (retryTimes-- > 0)
            {
                if (MeasTxOnce(out lastTxMeas).isOK)
                {
                    if (Math.Abs(lastTxMeas - inPwr) > 3)
                        SetEIP(inPwr);
                    else
                        break;
                }
            }

            // retryTimes reaches -1 only when all 20 passes ran without a matching reading; a
            // break on the last pass leaves it at 0 and counts as success.
            if (retryTimes < 0)
            {
                return new ReturnInfo(false, 400000, string.Format("Input Level isn't matched. ({0})", inPwr));
            }

            return new ReturnInfo(true);
        }

        /// <summary>
        /// set the Uplink target Power 
        /// </summary>
        /// <param name="inPwr"></param>
        /// <returns></returns>
        public ReturnInfo SetEIP(double inPwr)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetEIPLev), inPwr);
        }

        /// <summary>
        /// set the Uplink target Power 
        /// </summary>
        /// <param name="inPwr"></param>
        /// <returns></returns>
        public ReturnInfo SetEIP(double? inPwr)
        {
            // Unlike SetEIP(double), this overload records the level in eip so that ReConnect can
            // switch forced mode on and reapply it after a reconnect.
            if (inPwr == null)
                return new ReturnInfo(false);

            eip = inPwr;
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetEIPLev), inPwr);
        }

        /// <summary>
        ///  on burst only 1 times
        /// </summary>
        /// <param name="pwr"></param>
        /// <returns></returns>
        public ReturnInfo MeasTxOnce(out double pwr)
        {
            pwr = 0.0;

            var ri = new ReturnInfo(false);
            var retString = string.Empty;
            // Up to three reads, stopping at the first good one; the result of the last read
            // decides what follows.
            for (int i = 0; i < 3; i++)
            {
                ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.StateTXMeas), out retString);
                if (ri.isOK)
                {
                    break;
                }
            }
            if (!ri.isOK)
                return new ReturnInfo(false, 400000, "Failed to read measured channel power");

            // Only the first comma-separated field is used: a reply starting "12.3," yields 12.3,
            // which must still pass IsInvalidMeasuredResult before it counts as a measurement.
            if (double.TryParse(retString.Split(',')[0], out pwr))
            {
                if (IsInvalidMeasuredResult(pwr))
                    return new ReturnInfo(false, 400000, "Result format error");

                return new ReturnInfo(true);
            }

            return new ReturnInfo(false, 400000, "Result format error");
        }

        /// <summary>
        /// set LTE UE throughput test subframes to N.
        /// </summary>
        /// <param name="tptPacketNumber"></param>
        /// <returns></returns>
        public ReturnInfo SetTPTPacketNumber(int tptPacketNumber)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Settptnum), tptPacketNumber);
        }


        /// <summary>
        /// read throughput
        /// </summary>
        /// <param name="tptPacketNumber"></param>
        /// <param name="tpt">Mbits/sec</param>
        /// <param name="tptMax">Mbits/sec</param>
        /// <returns></returns>
        public ReturnInfo ReadTPT(int tptPacketNumber, out double tpt, out double tptMax)
        {
            tpt = double.NaN;
            tptMax = double.NaN;

            int retryTimes = 0;
            int status = 0;
            // The polling budget grows in whole steps of 500 packets: 2000 packets give
            // (2000/500)*1000+5000 = 9000 ms, and integer division makes 2100 packets give the
            // same 9000 ms.
            int pollingMillisec = (tptPacketNumber / 500) * 1000 + 5000;
            var pollingBackoffMillisec = pollingMillisec;

            // Both MAC padding reports are switched on, then the throughput test is cleared,
            // sized, pointed and started before polling begins; none of these write results are
            // checked.
            SetDlMacPad(true);
            SetUlMacPad(true);
            WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Setctpt));
            WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Settptnum), tptPacketNumber);
            WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.DirTptM), 0);
            WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.StTptm), UXMConstEnum.Binary.ON);

            // retryTimes is post-incremented in the test, so the body runs with it at 1, 2 and so
            // on; the break once it exceeds 5 allows at most six polling rounds, with 3 s between
            // rounds.
            while (retryTimes++ >= 0)
            {
                var statusMeas = UXMConstEnum.Binary.ON;
                pollingBackoffMillisec = pollingMillisec;

                // The budget is decremented before each test, so 9000 ms gives eight 1 s waits and
                // status reads; a round ends early once the status reads OFF, and a failed read
                // keeps the previous status.
                while ((pollingBackoffMillisec -= 1000) > 0 && statusMeas != UXMConstEnum.Binary.OFF)
                {
                    CommonFunction.DoBusyWait(1000);
                    var ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.StTptms), out status);
                    if (!ri.isOK)
                        continue;

                    statusMeas = (UXMConstEnum.Binary)status;

                }

                // OFF is taken to mean the measurement has finished; after six rounds without it,
                // the results are fetched anyway.
                if (statusMeas == UXMConstEnum.Binary.OFF || retryTimes > 5)
                {
                    break;
                }
                CommonFunction.DoBusyWait(3000);
            }

            var ri1 = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.FetchT), out string rs);
            // see measurement items:http://www.keysight.com.cn/main/editorial.jspx?cc=CN&lc=zho&ckey=2836254&ctype=DOWNLOAD_TYPE_CATALOG&id=2836254&nid=-35115.1082317&pageMode=doc#hd_2836254 page-158
            if (!ri1.isOK)
                return new ReturnInfo(false);
            // The reply needs at least six fields because the average and the maximum sit at
            // indices 4 and 5, and field 0 must parse as a positive number or the result is
            // refused.
            var result = rs.Split(',');
            if (result.Length > 5)
            {
                double numofPack;
                // These failures carry code 0, while a reply that is too short uses code 400000;
                // tpt and tptMax keep whatever value the failing parse left.
                if (!double.TryParse(result[0], out numofPack) || numofPack <= 0)
                {
                    return new ReturnInfo(false, 0, "Get NAN in ReadTPT, Set TPT  as default");
                }
                else
                {
                    if (!double.TryParse(result[IdxTPutAvg], out tpt) || IsInvalidMeasuredResult(tpt))
                    {
                        return new ReturnInfo(false, 0, "Get NAN in ReadTPT, Set TPT  as default");
                    }
                    else
                    {
                        // For example, 25000000 bits/s becomes 25 Mbit/s; the maximum is scaled
                        // the same way below.
                        tpt = tpt / 1000000;   //bits/sec ---> Mbits/sec
                        if (!double.TryParse(result[IdxTPutMax], out tptMax) || IsInvalidMeasuredResult(tptMax))
                        {
                            return new ReturnInfo(false, 0, "Get NAN in ReadTPT, Set TPTMax as default");
                        }
                        else
                        {
                            tptMax = tptMax / 1000000; //bits/sec ---> Mbits/sec
                            return new ReturnInfo(true);
                        }
                    }
                }
            }
            else
            {
                return new ReturnInfo(false, 400000, "Tpt strLength is invalid");
            }
        }


        /// <summary>
        /// Specify the fading channel model used by the cell.
        /// </summary>
        /// <param name="cmModel"></param>
        /// <returns></returns>
        public ReturnInfo SetCMChannelModel(string cmModel)
        {
            string paraVal = string.Empty;
            // Only five names are accepted: Static maps to SMIM, BYP and Bypass both map to BYP,
            // and UMi_C and UMa_C map to their SCME codes; any other text fails without sending
            // anything.
            switch (cmModel)
            {
                case "Static":
                    paraVal = "SMIM";
                    break;
                case "BYP":
                case "Bypass":
                    paraVal = "BYP";
                    break;
                case "UMi_C":
                    paraVal = "SCMEUMIC";
                    break;
                case "UMa_C":
                    paraVal = "SCMEUMAC";
                    break;
                default:
                    return new ReturnInfo(false);
            }
            // The fading model is sent over cm, not instrument.
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.ChanSimul), paraVal);
        }

        /// <summary>
        /// Enable or disable the channel matrix on the CM
        /// </summary>
        /// <param name="onoff"></param>
        /// <returns></returns>
        public ReturnInfo UseIM(bool onoff)
        {
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.ConfigMatrixEnable), onoff ? "ON" : "OFF");
        }

        /// <summary>
        /// Set Phi, this is used for the MIMO testing
        /// </summary>
        /// <param name="phi"></param>
        /// <returns></returns>
        public ReturnInfo SetPhi(int phi, int applyDelay = 1000)
        {
            // The phi value is written first and then the apply command makes it take effect; the
            // apply is skipped when the write fails.
            var ri = WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.ConfigPhi), phi);
            if (!ri.isOK)
                return ri;
            ri = WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.ConfigApplyPhi));
            return ri;
        }

        /// <summary>
        /// Set reference angle (ConfigAngleRef)
        /// This is used for the MIMO testing
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public ReturnInfo SetRefAngle(int angle)
        {
            // Reference angle, TX elevation and RX elevation are written over cm as given, with no
            // range check here.
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.MetSRAngl), angle);
        }

        /// <summary>
        /// Set TX elevation (SetTxAngl)
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public ReturnInfo SetTxElev(int angle)
        {
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.MiMoSTAccl), angle);
        }

        /// <summary>
        /// Set RX elevation (SetRxAngl)
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public ReturnInfo SetRxElev(int angle)
        {
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.MiMoSReacl), angle);
        }

        /// <summary>
        /// Enable or disable AWGN mode (ConfigAWGNEnable)
        /// </summary>
        /// <param name="onoff"></param>
        /// <returns></returns>
        public ReturnInfo SetAWGNOn(bool onoff)
        {
            // Over cm: enabling also sets the coefficient mode to AUTO and sends the apply
            // command, stopping at the first failed step; disabling sends only OFF.
            var ri = WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.MIMOSAWGNOn), onoff ? "ON" : "OFF");
            if (!ri.isOK)
                return ri;
            if (onoff)
            {
                ri = WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.MIMOSAWGNCoff), "AUTO");
                if (!ri.isOK)
                    return ri;
                ri = WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.ConfigApplyPhi));
                if (!ri.isOK)
                    return ri;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// GetAWGNChMatrix
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public ReturnInfo GetAWGNMatrix(out string matrix)
        {
            matrix = string.Empty;

            // On failure the out value is reset to an empty string, so callers do not see a
            // partial reply.
            var ri = ReadCMD(cm, GetDirective(UXMLTEMIMOFunc.GetAWGNMatrix), out matrix);
            if (!ri.isOK)
            {
                matrix = string.Empty;
                return ri;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// SetAWGNPower
        /// </summary>
        /// <param name="power"></param>
        /// <returns></returns>
        public ReturnInfo SetAWGNPower(double power)
        {
            // The AWGN level is written over cm as given.
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.SetAWGNPower), power);
        }

        /// <summary>
        /// Write phi to CM500
        /// </summary>
        /// <returns></returns>
        public ReturnInfo SetAntTypeUser()
        {
            // Sends the user-antenna apply command over cm with no arguments.
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.ConfigApplyUser));
        }

        /// <summary>
        ///  load Ant file to U500
        /// </summary>
        /// <param name="antNum"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public ReturnInfo LoadAntFile(int antNum, string path)
        {
            // Loads the file at path for antenna antNum over cm; the path is passed through
            // unchanged.
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.MiMoStFile), antNum, path);

        }

        /// <summary>
        /// Set TxAntTypeUser on cmw
        /// </summary>
        /// <returns></returns>
        public ReturnInfo SetTxAntTypeUser()
        {
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.MiMoTxLApply));
        }

        /// <summary>
        /// Load tx antFile
        /// </summary>
        /// <param name="antNum"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public ReturnInfo LoadTxAntFile(int antNum, string path)
        {
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.MiMoStTxLFile), antNum, path);
        }

        /// <summary>
        /// Get R12
        /// </summary>
        /// <param name="r12"></param>
        /// <returns></returns>
        public ReturnInfo GetR12(out double r12)
        {
            r12 = 0.0;

            // A failed read resets r12 to 0.0, so zero is also what callers see on failure;
            // GetGain and GetECC follow the same pattern.
            var ri = ReadCMD(cm, GetDirective(UXMLTEMIMOFunc.FetchIca), out r12);
            if (!ri.isOK)
            {
                r12 = 0.0;
                return ri;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Get Imbs
        /// </summary>
        /// <param name="imbs"></param>
        /// <returns></returns>
        public ReturnInfo GetImbs(out double[] imbs)
        {
            // imbs starts as a four-element array of zeros and is replaced by null when the read
            // fails, the reply is blank, or the reply has fewer than three comma-separated fields.
            imbs = new double[4];
            var ri = ReadCMD(cm, GetDirective(UXMLTEMIMOFunc.GetMatrixIlde), out string rs);
            if (!ri.isOK || CommonFunction.IsNullOrWhiteSpace(rs))
            {
                imbs = null;
                return new ReturnInfo(false);
            }

            // Empty items are dropped before counting, so a reply such as "1,,2" counts as two
            // fields and fails; a field that does not parse leaves its slot at zero.
            string[] strList = rs.Split((new string[] { "," }), StringSplitOptions.RemoveEmptyEntries);
            if (strList.Length > 2)
            {
                var temp = 0.0;
                for (int i = 1; i < 4; i++)
                {
                    if (double.TryParse(strList[i - 1].Trim(), out temp))
                        imbs[i] = temp;
                }
                return new ReturnInfo(true);
            }
            else
            {
                imbs = null;
                return new ReturnInfo(false);
            }
        }

        /// <summary>
        /// Get Gain
        /// </summary>
        /// <param name="gain"></param>
        /// <returns></returns>
        public ReturnInfo GetGain(out double gain)
        {
            gain = 0.0;
            var ri = ReadCMD(cm, GetDirective(UXMLTEMIMOFunc.FetchGain), out gain);
            if (!ri.isOK)
            {
                gain = 0.0;
                return ri;
            }
            return new ReturnInfo(true);
        }


        /// <summary>
        /// GetECC
        /// </summary>
        /// <param name="ecc"></param>
        /// <returns></returns>
        public ReturnInfo GetECC(out double ecc)
        {
            ecc = 0.0;
            var ri = ReadCMD(cm, GetDirective(UXMLTEMIMOFunc.FetchEcc), out ecc);
            if (!ri.isOK)
            {
                ecc = 0.0;
                return ri;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// AlterFaderState 
        /// </summary>
        /// <param name="fdr"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public ReturnInfo AlterFaderState(int fdr, int state)
        {
            // inv is the zero value used to blank a column, one is the unit value put back on the
            // diagonal, and im holds the 2x2 matrix read back over cm.
            Complex inv = new Complex(0, 0);
            Complex one = new Complex(1, 0);
            Complex[,] im = new Complex[2, 2];
            var ri = ReadCMD(cm, GetDirective(UXMLTEMIMOFunc.FetchChatrix), out string rs);

            if (!ri.isOK)
                return ri;



            string[] array = null;
            try
            {
                // The reply is a flat list of real and imaginary pairs in row-major order: the odd
                // indices 1, 3, 5 and 7 fill [0,0], [0,1], [1,0] and [1,1] from fields i-1 and i.
                // More than eight numbers index past the 2x2 array and land in the catch, the same
                // as a parse error.
                array = rs.Split(',');
                for (int i = 0; i < array.Length; i++)
                {
                    if (i % 2 == 1)
                        im[i / 4, i % 4 / 2] = new Complex(double.Parse(array[i - 1]), double.Parse(array[i]));
                }
            }
            catch
            {
                // The identity written here is local only; the method returns failure without
                // applying any matrix.
                im[1, 1] = im[0, 0] = one;
                im[0, 1] = im[1, 0] = inv;
                return new ReturnInfo(false, 0, "Failed to query matrix.");
            }

            // State 0 blanks one column: an odd fdr zeroes column 0 ([0,0] and [1,0]) and an even
            // fdr zeroes column 1 ([0,1] and [1,1]).
            if (state == 0)
            {
                if (fdr % 2 == 1)
                    im[0, 0] = im[1, 0] = inv;
                else
                    im[0, 1] = im[1, 1] = inv;
            }
            else
            {
                // Any other state puts a single 1 back on the diagonal only where
                // CommonFunction.Contrast holds against zero for every real and imaginary part of
                // that column; a column that already carries values is left as read.
                if (fdr % 2 == 1 &&
                    CommonFunction.Contrast(im[0, 0].Real, inv.Real) &&
                    CommonFunction.Contrast(im[0, 0].Imaginary, inv.Imaginary) &&
                    CommonFunction.Contrast(im[1, 0].Real, inv.Real) &&
                    CommonFunction.Contrast(im[1, 0].Imaginary, inv.Imaginary)
                    ) im[0, 0] = one;
                if (fdr % 2 == 0 &&
                    CommonFunction.Contrast(im[0, 1].Real, inv.Real) &&
                    CommonFunction.Contrast(im[0, 1].Imaginary, inv.Imaginary) &&
                    CommonFunction.Contrast(im[1, 1].Real, inv.Real) &&
                    CommonFunction.Contrast(im[1, 1].Imaginary, inv.Imaginary)
                    ) im[1, 1] = one;
            }
            // The edited matrix is written back through ApplyInverseMatrix, which checks it before
            // sending.
            return ApplyInverseMatrix(im);
        }

        /// <summary>
        /// GetOutputPower
        /// </summary>
        /// <param name="power "></param>
        /// <returns></returns>
        public ReturnInfo GetOutputPower(out double power)
        {
            return ReadCMD(cm, GetDirective(UXMLTEMIMOFunc.GetFFSigo), out power);
        }

        /// <summary>
        /// SetOutputPower
        /// </summary>
        /// <param name="power "></param>
        /// <returns></returns>
        public ReturnInfo SetOutputPower(double power)
        {
            // Output level over cm; ReConnect sets it together with the cell level.
            return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.SetoFFsigo), power);
        }

        /// <summary>
        /// Apply InverseMatrix
        /// </summary>
        /// <param name="im"></param>
        /// <returns></returns>
        public ReturnInfo ApplyInverseMatrix(Complex[,] im)
        {
            // Only the first dimension selects the format: 2 sends eight numbers through
            // SetChatrix, 4 sends thirty-two through SetMatrix, both row by row as real then
            // imaginary for each element; any other size fails without sending.
            if (im.GetLength(0) == 2)
            {
                // Utils.IsComplexInvalid must pass before anything is written over cm; otherwise
                // the matrix error is returned.
                if (Utils.IsComplexInvalid(im))
                {
                    return new ReturnInfo(false, 400000, "Matrix error");
                }

                return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.SetChatrix),
                    im[0, 0].Real, im[0, 0].Imaginary,
                    im[0, 1].Real, im[0, 1].Imaginary,
                    im[1, 0].Real, im[1, 0].Imaginary,
                    im[1, 1].Real, im[1, 1].Imaginary
                    );
            }
            else if (im.GetLength(0) == 4)
            {
                if (Utils.IsComplexInvalid(im))
                {
                    return new ReturnInfo(false, 400000, "Matrix error");
                }

                return WriteCMD(cm, GetDirective(UXMLTEMIMOFunc.SetMatrix),
                    im[0, 0].Real, im[0, 0].Imaginary,
                    im[0, 1].Real, im[0, 1].Imaginary,
                    im[0, 2].Real, im[0, 2].Imaginary,
                    im[0, 3].Real, im[0, 3].Imaginary,
                    im[1, 0].Real, im[1, 0].Imaginary,
                    im[1, 1].Real, im[1, 1].Imaginary,
                    im[1, 2].Real, im[1, 2].Imaginary,
                    im[1, 3].Real, im[1, 3].Imaginary,
                    im[2, 0].Real, im[2, 0].Imaginary,
                    im[2, 1].Real, im[2, 1].Imaginary,
                    im[2, 2].Real, im[2, 2].Imaginary,
                    im[2, 3].Real, im[2, 3].Imaginary,
                    im[3, 0].Real, im[3, 0].Imaginary,
                    im[3, 1].Real, im[3, 1].Imaginary,
                    im[3, 2].Real, im[3, 2].Imaginary,
                    im[3, 3].Real, im[3, 3].Imaginary);
            }
            else
            {
                return new ReturnInfo(false, 400000, "Matrix error");
            }
        }

        public ReturnInfo ApplyInverseMatrix(Complex[,] im, int state)
        {
            return ApplyInverseMatrix(im);
        }

        /// <summary>
        /// Take LTE UE embedded power measurement results
        /// </summary>
        /// <param name="activeData"></param>
        /// <returns></returns>
        public ReturnInfo GetProtocolEmbeddedData(string testFileModel, out LTEActiveData activeData)
        {
            // Up to five passes. A failed first read only costs a pass, but a failed save
            // confirmation ends the method at once.
            int retryTimes = 5;
            double dtemp = 0;
            activeData = new LTEActiveData();
            var results = string.Empty;
            while (retryTimes-- > 0)
            {
                var ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.R8ActiveDataA), out results);

                if (!ri.isOK)
                    continue;
                else
                {
                    // The test file model is written, and the confirmation query must answer
                    // exactly "1" before the data is read again.
                    WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.R8ActiveDataB), testFileModel);
                    ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.R8ActiveDataOk), out results);
                    if (!ri.isOK || results != "1")
                        return new ReturnInfo(false, 400000, "Save to test.xml failed");

                    ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.R8ActiveDataA), out results);
                    if (ri.isOK && results != null)
                    {
                        // Three comma-separated name:value items are expected:
                        // "x:12.5,y:-3.1,z:45" gives PARcv 12.5, SARcv -3.1 and PSARPhase 45. A
                        // first value of 0 fails at once, while a short reply or a parse failure
                        // moves on to the next pass.
                        var strings = results.Split(',');
                        if (strings.Length >= 3)
                        {
                            var resultString = strings[0].Split(':');
                            if (resultString[1].Trim() == "0")
                            {
                                return new ReturnInfo(false, 400000, "Protocol embedded data invalid");
                            }
                            else if (double.TryParse(resultString[1], out dtemp))
                            {
                                activeData.PARcv = dtemp;
                                resultString = strings[1].Split(':');
                                if (double.TryParse(resultString[1], out dtemp))
                                {
                                    activeData.SARcv = dtemp;
                                    resultString = strings[2].Split(':');
                                    if (double.TryParse(resultString[1], out dtemp))
                                    {
                                        activeData.PSARPhase = dtemp;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // retryTimes is -1 only when the loop ran out; a break on the fifth pass leaves it at
            // 0, which reports success.
            return retryTimes >= 0 ? new ReturnInfo(true) : new ReturnInfo(false, 400000, "Protocol embedded data invalid");
        }

        /// <summary>
        /// ReConnect
        /// Disconnect -> Connect -> Setup Cell/EIP/TPT
        /// </summary>
        /// <param name="connectPower"></param>
        /// <returns></returns>
        public ReturnInfo ReConnect(double connectPower = -20)
        {
            // When already connected, nothing is changed, including the cell level, the output
            // level and the uplink settings.
            if (IsConnected().isOK)
                return new ReturnInfo(true);

            // NEXT Until cell connection succeeds, do off-->on-->waiting.
            CommonFunction.DoBusyWait(500);
            // The call is turned off and then on, each step after a 500 ms pause; their results
            // are not checked, because the connection poll below decides the outcome.
            TurnOffCall();

            CommonFunction.DoBusyWait(500);
            TurnOnCall();
            // Throughput measurement is stopped, and the cell level on instrument and the output
            // level on cm are both set to connectPower, -20 by default.
            WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.StTptm), UXMConstEnum.Binary.OFF);
            WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetCellPower), connectPower);
            SetOutputPower(connectPower);
            SetTPCMode("AUTO");
            // eip holds the last value given to SetEIP(double?); when none has been set, forced
            // uplink mode is switched off.
            SetEIPMode(eip != null);
            if (eip != null)
                SetEIP(eip.Value);

            // Both MAC padding reports stay off while the connection comes up and are switched
            // back on only after a successful connect.
            WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SULMacREportON), UXMConstEnum.Binary.OFF);
            WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SDLMacREportON), UXMConstEnum.Binary.OFF);


            int suspendTime = 120;
            // Polls once a second for up to 120 s; IsConnected is checked before the budget is
            // decremented, so an early connect leaves suspendTime positive.
            while (!IsConnected().isOK && suspendTime-- > 0)
            {
                CommonFunction.DoBusyWait(1000);
            }

            if (suspendTime > 0)
            {
                SetDlMacPad(true);
                SetUlMacPad(true);
                return new ReturnInfo(true);
            }

            return new ReturnInfo(false, 400000, "Reconnect timeout");
        }

        public ReturnInfo SoundOut(Complex[,] im, string testFileModel, out double main, out double sub, out double phase)
        {
            ApplyInverseMatrix(im); // ignore return info since the save file will still made.

            LTEActiveData activeData;
            var main2 = phase = sub = main = 0;
            var ri = new ReturnInfo(false);
            // The loop makes a single attempt, and the retries happen inside
            // GetProtocolEmbeddedData; on failure the outputs stay at 0 and its ReturnInfo is
            // passed on.
            for (int i = 0; i < 1; i++)
            {
                ri = GetProtocolEmbeddedData(testFileModel, out activeData);
                if (!ri.isOK)
                    continue;

                main = activeData.PARcv;
                sub = activeData.SARcv;
                phase = activeData.PSARPhase;
            }
            return ri;
        }

        /// <summary>
        /// Inta LTE HandOver
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public ReturnInfo IntraLTEHandover(int cell)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.HandControl), cell);
        }

        /// <summary>
        /// Switch on cell
        /// </summary>
        /// <returns>Return true if switching is successful</returns>
        public ReturnInfo TurnOnCall()
        {
            int waitTime = 3000;
            // The do-while tests retryTimes-- > 0 after each pass, so 40 retries give 41 status
            // reads, 3 s apart.
            int retryTimes = CallOnOffTimeout / waitTime;
            int retryTimesBK = retryTimes;
            var status = UXMConstEnum.CellStat.Idle;
            var ri = new ReturnInfo(false);
            do
            {
                // A cell that is already connected returns success on the first read, without
                // anything being sent.
                ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.Getstaiu), out int result);
                status = (UXMConstEnum.CellStat)result;

                if (ri.isOK && status == UXMConstEnum.CellStat.Connect)
                    return new ReturnInfo(true);

                // ON is sent only at three points, not on every pass: with 40 retries these are
                // retryTimes 40 (the first pass), 26 (40/3*2) and 13 (40/3).
                if (retryTimes == retryTimesBK || retryTimes == retryTimesBK / 3 * 2 || retryTimes == retryTimesBK / 3)
                {
                    SetCellStat(true);
                }

                CommonFunction.DoBusyWait(waitTime);
            } while (retryTimes-- > 0);
            return new ReturnInfo(false, 400000, "Failed to turn on cell.");
        }

        /// <summary>
        /// Switch off cell
        /// </summary>
        /// <returns>Return true if switching off is successful</returns>
        public ReturnInfo TurnOffCall()
        {
            int waitTime = 3000;
            int retryTimes = CallOnOffTimeout / waitTime;
            int retryTimesBK = retryTimes;
            var status = UXMConstEnum.CellStat.Connect;
            var ri = new ReturnInfo(false);
            do
            {
                // Each pass waits 100 ms, reads the status and returns once it is Idle; OFF is
                // sent only on the first pass, then up to 40 more reads follow at 3 s intervals.
                CommonFunction.DoBusyWait(100);
                ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.Getstaiu), out int result);
                status = (UXMConstEnum.CellStat)result;

                if (ri.isOK && status == UXMConstEnum.CellStat.Idle)
                    return new ReturnInfo(true);

                if (retryTimes == retryTimesBK)
                    SetCellStat(false);

                CommonFunction.DoBusyWait(waitTime);
            } while (retryTimes-- > 0);
            return new ReturnInfo(false, 400000, "Failed to turn off cell.");
        }

        /// <summary>
        /// Rf port default configuration
        /// </summary>
        /// <returns>Return true if rfOut modification is successful</returns>
        /// <param name="rfName">choice RF->setting Rf port name</param>
        public ReturnInfo RFOutA1(string rfName)
        {
            // The four RF output methods each write the port name, unchanged, to their own output
            // slot on the instrument.
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetRFOutA1), rfName);
        }

        /// <summary>
        /// Rf port default configuration
        /// </summary>
        /// <returns>Return true if rfOut modification is successful</returns>
        /// <param name="rfName">choice RF->setting Rf port name</param>
        public ReturnInfo RFOutA2(string rfName)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetRFOutA2), rfName);
        }

        /// <summary>
        /// Rf port default configuration
        /// </summary>
        /// <returns>Return true if rfOut modification is successful</returns>
        /// <param name="rfName">choice RF->setting Rf port name</param>
        public ReturnInfo RFOutB1(string rfName)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetRFOutB1), rfName);
        }

        /// <summary>
        /// Rf port default configuration
        /// </summary>
        /// <returns>Return true if rfOut modification is successful</returns>
        /// <param name="rfName">choice RF->setting Rf port name</param>
        public ReturnInfo RFOutB2(string rfName)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetRFOutB2), rfName);
        }

        /// <summary>
        /// Set inactivity timer
        /// </summary>
        /// <param name="inActTimer"></param>
        /// <returns></returns>
        public ReturnInfo SetInActTimer(string inActTimer)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetoffInTmrReg), inActTimer);
        }

        public ReturnInfo SetHMethod()
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SetHMeth));
        }

        public ReturnInfo SetBandWidth(double bandwidth)
        {
            // The bandwidth is placed in the token as formatted, so 10 becomes "BW10", and
            // SetCallOffValue compares on that string.
            var band = string.Format("BW{0}", bandwidth);
            return SetCallOffValue(band, EnumFunctionCMD.UXMLTEMIMOFunc.LTbnd, EnumFunctionCMD.UXMLTEMIMOFunc.Ltbdf);
        }

        public ReturnInfo SetMNC(int? mnc)
        {
            if (mnc == null)
                return new ReturnInfo(false);
            // Null is refused; otherwise the MNC goes through SetCallOffValue, which may cycle the
            // call.
            return SetCallOffValue(mnc.Value, EnumFunctionCMD.UXMLTEMIMOFunc.MNCont, EnumFunctionCMD.UXMLTEMIMOFunc.MNcont);
        }
        /// <summary>
        /// Set UERrpt
        /// </summary>
        /// <returns></returns>
        public ReturnInfo SetUERprtOn(string UERprtOn)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.UERprt), UERprtOn);
        }

        public ReturnInfo SetAuthKey(string security)
        {
            string auth = string.Empty;
            // Only three labels map to a key type; any other text leaves auth empty, and the
            // method fails without sending anything.
            switch (security)
            {
                case "3GPP":
                    auth = "TEST3GPP";
                    break;
                case "Keysight":
                    auth = "KEYS";
                    break;
                case "USER":
                    auth = "USER";
                    break;
            }
            if (CommonFunction.IsNullOrWhiteSpace(auth))
                return new ReturnInfo(false);
            return SetCallOffValue(auth, EnumFunctionCMD.UXMLTEMIMOFunc.AuthKy, EnumFunctionCMD.UXMLTEMIMOFunc.AuthK);
        }

        public ReturnInfo SetSecurityKey(string security)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Security), security);
        }

        public ReturnInfo SetIMSIType(string IMSIType)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.IMSITP), IMSIType);
        }

        public ReturnInfo SetIMSI(string IMSI)
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.IMSI), IMSI);
        }

        public ReturnInfo SetAlgorithm(string Algorithm)
        {
            // Blank text is refused before any query, so SetCallOffValue never cycles the call for
            // an empty value; the operator, OP value, AMF and NAS checks below work the same way.
            if (CommonFunction.IsNullOrWhiteSpace(Algorithm))
                return new ReturnInfo(false, 400000, "Algorithm is empty");

            return SetCallOffValue(Algorithm, EnumFunctionCMD.UXMLTEMIMOFunc.AutenA, EnumFunctionCMD.UXMLTEMIMOFunc.Autena);

        }

        public ReturnInfo SetAuthKeyValue(string AuthKeyValue)
        {
            if (CommonFunction.IsNullOrWhiteSpace(AuthKeyValue))
                return new ReturnInfo(false, 400000, "AuthKeyValue is empty");
            // The key type is switched to USER before the key value is written, and each of the
            // two steps may cycle the call through SetCallOffValue.
            var ri = SetAuthKey("USER");
            if (!ri.isOK)
                return ri;
            return SetCallOffValue(AuthKeyValue, EnumFunctionCMD.UXMLTEMIMOFunc.AutenkU, EnumFunctionCMD.UXMLTEMIMOFunc.Autenku);
        }

        public ReturnInfo SetOperator(string Operator)
        {
            if (CommonFunction.IsNullOrWhiteSpace(Operator))
                return new ReturnInfo(false, 400000, "Operator is empty");

            return SetCallOffValue(Operator, EnumFunctionCMD.UXMLTEMIMOFunc.AuttpO, EnumFunctionCMD.UXMLTEMIMOFunc.Autty);
        }

        public ReturnInfo SetOpValue(string OpValue)
        {
            if (CommonFunction.IsNullOrWhiteSpace(OpValue))
                return new ReturnInfo(false, 400000, "OpValue is empty");

            return SetCallOffValue(OpValue, EnumFunctionCMD.UXMLTEMIMOFunc.AuthOV, EnumFunctionCMD.UXMLTEMIMOFunc.Autho);

        }

        public ReturnInfo SetAMF(string AMF)
        {
            if (CommonFunction.IsNullOrWhiteSpace(AMF))
                return new ReturnInfo(false, 400000, "AMF is empty");

            return SetCallOffValue(AMF, EnumFunctionCMD.UXMLTEMIMOFunc.AAMF, EnumFunctionCMD.UXMLTEMIMOFunc.AMf);
        }

        public ReturnInfo SetRRCSecu(string RRCSecu)
        {
            // Same command as SetRRCSecu(int); the text is sent as given.
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.IntegrityAl), RRCSecu);
        }

        public ReturnInfo SetNASSecu(string NASSecu)
        {
            if (CommonFunction.IsNullOrWhiteSpace(NASSecu))
                return new ReturnInfo(false);

            return SetCallOffValue(NASSecu, EnumFunctionCMD.UXMLTEMIMOFunc.SsigAlg, EnumFunctionCMD.UXMLTEMIMOFunc.SsigA);

        }

        /// <summary>
        /// SetDutIP, only works when callon.
        /// </summary>
        /// <param name="BEID"></param>
        /// <param name="DutIP"></param>
        /// <returns></returns>
        public ReturnInfo SetDutIP(string BEID, string DutIP)
        {
            // The cell state and the current address for BEID are read first; when the address
            // already matches, nothing is written and the call is left as it is.
            var ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.Getstaiu), out int status);
            ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.ErRmip), out string oldIP, BEID);

            if (oldIP == DutIP)
                return new ReturnInfo(true);

            // A connected call is taken down around the write and brought back afterwards; in any
            // other state the address is written directly.
            if (ri.isOK && status == (int)UXMConstEnum.CellStat.Connect)
            {
                TurnOffCall();
                WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Setremip), BEID, DutIP);
                TurnOnCall();
            }
            else
            {
                WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.Setremip), BEID, DutIP);
            }

            // Success rests on the readback string equalling DutIP exactly.
            ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.ErRmip), out string ip, BEID);
            return new ReturnInfo(ip == DutIP);
        }

        public ReturnInfo SetMtrxOn(bool onoff)
        {
            // Unlike UseIM, this sends the matrix enable over instrument instead of cm.
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.ConfigMatrixEnable), onoff ? "ON" : "OFF");
        }

        public ReturnInfo SetAWGNCovState(string mode)
        {
            if (CommonFunction.IsNullOrWhiteSpace(mode))
                return new ReturnInfo(false, 400000, "mode is empty");

            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.MIMOSAWGNCoff), mode);
        }

        public ReturnInfo SetApplyMatrix()
        {
            return WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.ConfigApplyPhi));
        }

        public ReturnInfo SetAWGNState(bool state)
        {
            // SetAWGNOn already sets AUTO and applies over cm when enabling; the two calls below
            // repeat those steps over instrument, which is the same session when one address
            // serves both roles.
            var ri = SetAWGNOn(state);
            if (!ri.isOK)
                return ri;
            if (state)
            {
                ri = SetAWGNCovState("AUTO");
                if (!ri.isOK)
                    return ri;
                ri = SetApplyMatrix();
                if (!ri.isOK)
                    return ri;
            }
            return ri;
        }

        public ReturnInfo SetCallOffValue<T>(T t, EnumFunctionCMD.UXMLTEMIMOFunc setCMD, EnumFunctionCMD.UXMLTEMIMOFunc queryCMD)
        {
            // The current value is read as the same type T as the target so that object.Equals
            // compares like with like: an int 460 matches a boxed 460, but a string "460" would
            // not match an int. When it already matches, nothing is written and the call state is
            // untouched.
            ReadCMD(instrument, GetDirective(queryCMD), out T cur);
            if (object.Equals(cur, t))
                return new ReturnInfo(true);

            // When the status reads Connect, the call is turned off, the value written and the
            // call turned on again, which can take minutes through the polling in TurnOffCall and
            // TurnOnCall; in any other state the value is written directly.
            var ri = ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.Getstaiu), out int rawStatus);


            if (ri.isOK && rawStatus == (int)UXMConstEnum.CellStat.Connect)
            {
                TurnOffCall();
                WriteCMD(instrument, GetDirective(setCMD), t);
                TurnOnCall();
            }
            else
            {
                WriteCMD(instrument, GetDirective(setCMD), t);
            }

            // Success is decided only by this second readback; the results of the off/on cycle and
            // of the write are not consulted.
            ReadCMD(instrument, GetDirective(queryCMD), out cur);
            return new ReturnInfo(object.Equals(cur, t));

        }


        /// <summary>
        /// 设置UL MAC padding report
        /// </summary>
        /// <param name="isOpen">true 表示打开report</param>
        /// <returns></returns>
        public ReturnInfo SetUlMacPad(bool isOpen)
        {
            // Writes "1" or "0", then reads the report state back; success needs a readback of 1
            // when on and any other value when off. A failed write returns before the readback.
            var ri = WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SULMacREportON), isOpen ? "1" : "0");
            if (!ri.isOK)
                return ri;
            var status = isOpen ? 0 : 1;
            ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.GETULREPORT), out status);
            return new ReturnInfo(((status == 1) == isOpen), 0);
        }

        /// <summary>
        /// 设置DL MAC padding report
        /// </summary>
        /// <param name="isOpen">true 表示打开report</param>
        /// <returns></returns>
        public ReturnInfo SetDlMacPad(bool isOpen)
        {
            // Same write-then-readback rule as SetUlMacPad, applied to the downlink report.
            var ri = WriteCMD(instrument, GetDirective(UXMLTEMIMOFunc.SDLMacREportON), isOpen ? "1" : "0");
            if (!ri.isOK)
                return ri;
            var status = isOpen ? 0 : 1;
            ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.GETDLREPORT), out status);
            return new ReturnInfo(((status == 1) == isOpen), 0); ;
        }

        /// <summary>
        /// 设置E-UTRA TaOnly subf  (No.250)
        /// </summary>
        public ReturnInfo SetTxSPC(bool on1off)
        {
            // Sends 1 or 0 rather than ON or OFF; SetRxSPC below does the same.
            return WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.TSPCOnly), on1off ? 1 : 0);
        }

        /// <summary>
        /// 设置E-UTRA TaOnly subf  (No.252)
        /// </summary>
        public ReturnInfo SetRxSPC(bool on1off)
        {
            return WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.ERSPCOnly), on1off ? 1 : 0);
        }


        /// <summary>
        /// SetTxAntPos
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public ReturnInfo SetTxAntPos(int tx, double pos)
        {
            // Antenna positions are written over instrument as given, with no range check;
            // SetRxAntPos does the same for the receive side.
            return WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.SetTxAntPos), tx, pos);
        }

        /// <summary>
        /// SetRxAntPos
        /// </summary>
        /// <param name="rx"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public ReturnInfo SetRxAntPos(int rx, double pos)
        {
            return WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.SetRxAntPos), rx, pos);
        }

        /// <summary>
        /// Set DLRB Info
        /// </summary>
        /// <param name="num"></param>
        /// <param name="isAlloc"></param>
        /// <param name="rbStart"></param>
        /// <param name="rbSize"></param>
        /// <param name="qpskNum"></param>
        /// <returns></returns>
        public ReturnInfo SetDLRBInfo(int num, bool isAlloc, int rbStart, int rbSize, int qpskNum)
        {
            if (isAlloc)
            {
                // Allocation writes ON, then the start and size pair, then the MCS, stopping at
                // the first failed write; each value is then checked by readback.
                var ri = WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.DLALLOCON), num, "ON");
                if (!ri.isOK)
                    return ri;
                ri = WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.DLALLOCSTS), num, rbStart, rbSize);
                if (!ri.isOK)
                    return ri;
                ri = WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.DLALLOCMCS), num, qpskNum);
                if (!ri.isOK)
                    return ri;

                // check config.
                int status = -1;
                // The allocation status must read 1. The start and size readback is split on
                // commas with empty items dropped, so "0,50" checks start 0 and size 50; fewer
                // than two items or a non-integer fails.
                ReadCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.GETDLRBStatus), out status, num);
                if (status == 1 != isAlloc)
                    return new ReturnInfo(false);

                var cur = string.Empty;
                ReadCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.GETDLABRStatus), out cur, num);
                string[] arrary = cur.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);//匹配分割号为“,”，并且去掉返回字符串中的冗余项
                if (arrary.Length < 2)
                    return new ReturnInfo(false);

                if (int.TryParse(arrary[0], out int tempStart))
                {
                    if (tempStart != rbStart)
                        return new ReturnInfo(false);
                }
                else
                {
                    return new ReturnInfo(false);
                }

                if (int.TryParse(arrary[1], out int tempSize))
                {
                    if (tempSize != rbSize)
                        return new ReturnInfo(false);
                }
                else
                {
                    return new ReturnInfo(false);
                }

                var tempMcs = -1;
                // The MCS readback must equal qpskNum exactly.
                ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.GETDLABAIIcs), out tempMcs, num);
                if (tempMcs != qpskNum)
                    return new ReturnInfo(false);

                return new ReturnInfo(true);
            }
            else
            {
                // Deallocation writes OFF and succeeds when the status reads anything but 1.
                var ri = WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.DLALLOCON), num, "OFF");
                if (!ri.isOK)
                    return ri;
                int cnf = -1;
                ReadCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.GETDLRBStatus), out cnf, num);
                return new ReturnInfo(cnf == 1 == isAlloc);
            }
        }


        /// <summary>
        /// Set ULRB Info
        /// </summary>
        /// <param name="num"></param>
        /// <param name="isAlloc"></param>
        /// <param name="rbStart"></param>
        /// <param name="rbSize"></param>
        /// <param name="qpskNum"></param>
        /// <returns></returns>
        public ReturnInfo SetULRBInfo(int num, bool isAlloc, int rbStart, int rbSize, int qpskNum)
        {
            if (isAlloc)
            {
                // Mirrors SetDLRBInfo for the uplink: ON, start and size, MCS, followed by the
                // same status, start and size, and MCS readbacks.
                var ri = WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.ULALLOCON), num, "ON");
                if (!ri.isOK)
                    return ri;
                ri = WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.ULALLOCSTS), num, rbStart, rbSize);
                if (!ri.isOK)
                    return ri;
                ri = WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.ULALLOCMCS), num, qpskNum);
                if (!ri.isOK)
                    return ri;

                // check config.
                int status = -1;
                ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.GETULRBStatus), out status, num);
                if (status == 1 != isAlloc)
                    return new ReturnInfo(false);

                var cur = string.Empty;

                ReadCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.GETULABRStatus), out cur, num);
                string[] arrary = cur.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);//匹配分割号为“,”，并且去掉返回字符串中的冗余项
                if (arrary.Length < 2)
                    return new ReturnInfo(false);

                if (int.TryParse(arrary[0], out int tempStart))
                {
                    if (tempStart != rbStart)
                        return new ReturnInfo(false);
                }
                else
                {
                    return new ReturnInfo(false);
                }

                if (int.TryParse(arrary[1], out int tempSize))
                {
                    if (tempSize != rbSize)
                        return new ReturnInfo(false);
                }
                else
                {
                    return new ReturnInfo(false);
                }

                var tempMcs = -1;
                ReadCMD(instrument, GetDirective(UXMLTEMIMOFunc.GETULABRIcs), out tempMcs, num);
                if (tempMcs != qpskNum)
                    return new ReturnInfo(false);

                return new ReturnInfo(true);
            }
            else
            {
                // Same rule as the downlink: OFF succeeds once the status no longer reads 1.
                var ri = WriteCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.ULALLOCON), num, "OFF");
                if (!ri.isOK)
                    return ri;
                int cnf = -1;
                ReadCMD(instrument, GetDirective(EnumFunctionCMD.UXMLTEMIMOFunc.GETULRBStatus), out cnf, num);
                return new ReturnInfo(cnf == 1 == isAlloc);
            }
        }
    }
}
