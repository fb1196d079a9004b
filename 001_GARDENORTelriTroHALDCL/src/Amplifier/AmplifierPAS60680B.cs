/*
 * Drives the power amplifier over a GPIB link. Connect opens the link at the given address and
 * sets ConnectState; ConnectTwoPorts sends two command strings, but only while connected; Dispose
 * closes the link. Every outcome is returned in a ReturnInfo instead of being thrown. A failure or
 * a caught exception gives errorCode 903006 and the same message key. Because ConnectState gates
 * ConnectTwoPorts and Dispose, Connect has to succeed before either does any bus work.
 */
using System;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.CCL.GPIB;

namespace GARDENOR.TelriTro.HAL.DCL.Amplifier
{
    /// <summary>
    /// Power Amplifier PAS60680B-Driver
    /// </summary>
    public class AmplifierPAS60680B : IAmplifier, IConnect
    {
        public const string DeviceID = "c49eb48bfec94d478bc290fdffbe8e21";
        /// <summary>
        /// The GPIB connection, created once in the constructor and shared by all three methods.
        /// </summary>
        GPIBNetwork gpib = null;
        #region Constructor
        public AmplifierPAS60680B()
        {
            gpib = new GPIBNetwork();
        }
        #endregion

        #region Set Functions
        public bool ConnectState { get; set; }
        public ReturnInfo Connect(string address, int port, object other_)
        {
            ReturnInfo info = new ReturnInfo();
            try
            {
                // Only the isOK flag of the open result is read; its code and message are replaced
                // by this driver's own values.
                if (!gpib.Open(address).isOK)
                {
                    ConnectState = false;
                    info.isOK = ConnectState;
                    info.errorCode = 903006;
                    info.message = "trans0593";
                }
                else
                {
                    ConnectState = true;
                    info.isOK = ConnectState;
                    info.errorCode = 0;
                    info.message = "Amplifier PAS60680B Connect OK";
                }
            }
            catch (Exception)
            {
                ConnectState = false;
                info.isOK = false;
                info.errorCode = 903006;
                info.message = "trans0593";
            }
            return info;
        }

        public ReturnInfo Dispose()
        {
            ReturnInfo info = new ReturnInfo();
            try
            {
                // When not connected, nothing is closed and the freshly constructed ReturnInfo is
                // returned unchanged.
                if (ConnectState)
                {
                    // The close result is taken as the starting ReturnInfo, and its fields are
                    // then overwritten with this driver's values.
                    info = gpib.Close();
                    if (info.isOK == true)
                    {
                        ConnectState = false;
                        info.isOK = true;
                        info.errorCode = 0;
                        info.message = "Amplifier PAS60680B Dispose OK";
                    }
                    else
                    {
                        // A failed close leaves ConnectState true, so a later Dispose call will
                        // attempt the close again.
                        ConnectState = true;
                        info.isOK = false;
                        info.errorCode = 903006;
                        info.message = "trans0593";
                    }
                }
            }
            catch (Exception)
            {
                // An exception during close is treated like a failed close: the state stays
                // connected.
                ConnectState = true;
                info.isOK = false;
                info.errorCode = 903006;
                info.message = "trans0593";
            }
            return info;
        }

        public ReturnInfo ConnectTwoPorts(string port1CMD, string port2CMD)
        {
            ReturnInfo info = new ReturnInfo();
            try
            {
                // Returns before touching the bus, so no command is sent on a closed link.
                if (!this.ConnectState)
                {
                    info.isOK = false;
                    info.errorCode = 903006;
                    info.message = "trans0593";
                    return info;
                }

                // Each command waits 200 before it is sent and gets a newline terminator. Both
                // commands are always sent, even when the first fails, and the result is OK only
                // if both control calls report isOK.
                CommonFunction.DoBusyWait(200);
                ReturnInfo info1 = gpib.Control(port1CMD + "\n");
                CommonFunction.DoBusyWait(200);
                ReturnInfo info2 = gpib.Control(port2CMD + "\n");
                if (info1.isOK && info2.isOK)
                {
                    info.isOK = true;
                    info.errorCode = 0;
                    info.message = "Amplifier PAS60680B ConnectTwoPorts OK";
                }
                else
                {
                    info.isOK = false;
                    info.errorCode = 903006;
                    info.message = "trans0593";
                }
            }
            catch (Exception)
            {
                info.isOK = false;
                info.errorCode = 903006;
                info.message = "trans0593";
            }
            return info;
        }
        #endregion
    }
}
