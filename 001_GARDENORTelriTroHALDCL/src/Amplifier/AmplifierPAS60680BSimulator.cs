/*
 * Simulates the amplifier without hardware. Connect and Dispose only set ConnectState and always
 * report success. ConnectTwoPorts ignores its command strings and succeeds only while ConnectState
 * is true.
 */
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;

namespace GARDENOR.TelriTro.HAL.DCL.Amplifier
{
    /// <summary>
    /// Power Amplifier PAS60680B-Simulator
    /// </summary>
    public class AmplifierPAS60680BSimulator : IAmplifier, IConnect
    {
        #region Set Functions
        public bool ConnectState { get; set; }
        public ReturnInfo Connect(string address, int port, object other_)
        {
            this.ConnectState = true;
            ReturnInfo info = new ReturnInfo(true, 0, "Amplifier PAS60680B Connected OK");
            return info;
        }
        public ReturnInfo Dispose()
        {
            this.ConnectState = false;
            ReturnInfo info = new ReturnInfo(true, 0, "Amplifier PAS60680B Disposed OK");
            return info;
        }
        public ReturnInfo ConnectTwoPorts(string port1CMD, string port2CMD)
        {
            // Starts as a failure, so only the connected path sets isOK to true.
            ReturnInfo info = new ReturnInfo(false, 0, null);
            if (this.ConnectState == false)
            {
                // Unlike the driver, the simulator reports the not-connected case with code 10010
                // and a readable message.
                info.errorCode = 10010;
                info.message = "Amplifier PAS60680B Is Not Connected";
                return info;
            }
            info.isOK = true;
            info.errorCode = 0;
            info.message = "Amplifier PAS60680B ConnectTwoPorts OK";
            return info;
        }
        #endregion
    }
}
