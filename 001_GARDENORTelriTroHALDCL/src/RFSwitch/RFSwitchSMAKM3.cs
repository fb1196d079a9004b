/*
 * Drives an RF switch over a GPIB network session. The constructor creates the session object,
 * Connect opens it at the given address and records the outcome in ConnectState, and the two
 * switching methods send a caller-supplied command only while ConnectState is true. Dispose closes
 * the session, but only when connected. No method lets an exception escape: each one reports
 * through a ReturnInfo with isOK, errorCode and message. Failures and caught exceptions are
 * reported as error code 903006.
 */
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using System;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.CCL.GPIB;

namespace GARDENOR.TelriTro.HAL.DCL.RFSwitch
{
    public class RFSwitchSMAKM3 : GARDENOR.TelriTro.HAL.Interface.DCL.Interface.IRFSwitch,IConnect
    {
        public const string DeviceID = "1b7f74f21e624c1483c7b22c895755e9";
        /// <summary>
        /// Set by Connect and Dispose and read as the guard in both switch methods. The setter is
        /// public, so a caller can change this flag without opening or closing the GPIB session.
        /// </summary>
        public bool ConnectState { get; set; }
        private GARDENOR.TelriTro.HAL.CCL.GPIB.GPIBNetwork gpib = null;

        /// <summary>
        /// 射频开关设备初始化
        /// </summary>
        public RFSwitchSMAKM3()
        {
            // One session object per instance, reused by Connect, Dispose and both switch methods.
            gpib = new GARDENOR.TelriTro.HAL.CCL.GPIB.GPIBNetwork();
        }

        /// <summary>
        /// 连接开关设备
        /// </summary>
        public ReturnInfo Connect(string address, int port, object other)
        {
            // Starts as a failure with code 0 and a null message; every branch below overwrites
            // these fields.
            ReturnInfo returnInfo = new ReturnInfo(false, 0, null);
            try
            {
                // Only the address is used; the port and other arguments are ignored. A refused
                // open leaves ConnectState false.
                if (!gpib.Open(address).isOK)
                {
                    ConnectState = false;
                    returnInfo.isOK = ConnectState;
                    returnInfo.errorCode = 903006;
                    returnInfo.message = "trans0592";
                }
                else
                {
                    ConnectState = true;
                    returnInfo.isOK = ConnectState;
                    returnInfo.errorCode = 0;
                    returnInfo.message = "RFSwitch SMAKM3 Connect OK";
                }
            }
            catch (Exception)
            {
                // An exception thrown by Open is reported the same way as a refused open.
                ConnectState = false;
                returnInfo.isOK = false;
                returnInfo.errorCode = 903006;
                returnInfo.message = "trans0592";
            }
            return returnInfo;
        }

        /// <summary>
        /// 释放开关
        /// </summary>
        public ReturnInfo Dispose()
        {
            // When ConnectState is false, Close is never called and this initial value is returned
            // unchanged: isOK false, code 0, null message.
            ReturnInfo returnInfo = new ReturnInfo(false, 0, null);
            try
            {
                if (ConnectState)
                {
                    // Close's result replaces returnInfo, so its fields are then rewritten
                    // according to whether the close worked.
                    returnInfo = gpib.Close();
                    if (returnInfo.isOK)
                    {
                        ConnectState = false;
                        returnInfo.isOK = true;
                        returnInfo.errorCode = 0;
                        returnInfo.message = "RFSwitch SMAKM3 Dispose OK";
                    }
                    else
                    {
                        // A failed close keeps ConnectState true, so Dispose can be called again
                        // and will retry Close.
                        ConnectState = true;
                        returnInfo.isOK = false;
                        returnInfo.errorCode = 903006;
                        returnInfo.message = "RFSwitch SMAKM3 Dispose Fail";
                    }
                }
            }
            catch (Exception)
            {
                // An exception during close also keeps ConnectState true.
                ConnectState = true;
                returnInfo.isOK = false;
                returnInfo.errorCode = 903006;
                returnInfo.message = "trans0592";
            }
            return returnInfo;
        }

        /// <summary>
        /// 切换DPDT端口
        /// </summary>
        public ReturnInfo SwitchDPDTPort(string cmd)
        {
            ReturnInfo returnInfo = new ReturnInfo(false, 0, null);
            try
            {
                // Without a connection, nothing is sent and the call fails at once.
                if (!ConnectState)
                {
                    returnInfo.isOK = false;
                    returnInfo.errorCode = 903006;
                    returnInfo.message = "RFSwitch SMAKM3 Is Not Connected";
                    return returnInfo;
                }

                // The command is passed through unchanged apart from an appended newline, so "ABC"
                // goes out as "ABC\n".
                returnInfo = gpib.Control(cmd + "\n");
                if (returnInfo.isOK)
                {
                    returnInfo.isOK = true;
                    returnInfo.errorCode = 0;
                    returnInfo.message = "RFSwitch SMAKM3 SwitchDPDTPort OK";
                }
                else
                {
                    returnInfo.isOK = false;
                    returnInfo.errorCode = 903006;
                    // returnInfo now holds Control's result, so its own message is kept after the
                    // prefix.
                    returnInfo.message = "RFSwitch SMAKM3 SwitchDPDTPort Fail: " + returnInfo.message;
                }
            }
            catch (Exception)
            {
                returnInfo.isOK = false;
                returnInfo.errorCode = 903006;
                returnInfo.message = "trans0592";
            }
            return returnInfo;
        }

        /// <summary>
        /// 切换SP4T端口
        /// </summary>
        public ReturnInfo SwitchSP4TPort(string cmd)
        {
            ReturnInfo returnInfo = new ReturnInfo(false, 0, null);
            try
            {
                if (!ConnectState)
                {
                    returnInfo.isOK = false;
                    returnInfo.errorCode = 903006;
                    returnInfo.message = "RFSwitch SMAKM3 Is Not Connected";
                    return returnInfo;
                }

                // Same send-and-check sequence as SwitchDPDTPort; only the result messages differ.
                returnInfo = gpib.Control(cmd + "\n");
                if (returnInfo.isOK)
                {
                    returnInfo.isOK = true;
                    returnInfo.errorCode = 0;
                    returnInfo.message = "RFSwitch SMAKM3 SwitchSP4TPort OK";
                }
                else
                {
                    returnInfo.isOK = false;
                    returnInfo.errorCode = 903006;
                    returnInfo.message = "RFSwitch SMAKM3 SwitchSP4TPort Fail: " + returnInfo.message;
                }
            }
            catch (Exception)
            {
                returnInfo.isOK = false;
                returnInfo.errorCode = 903006;
                returnInfo.message = "trans0592";
            }
            return returnInfo;
        }

    }
}
