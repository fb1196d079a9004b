/*
 * Simulates a CMW270 NB-IoT meter so tests can run without the instrument. Most operations do
 * nothing and report success, while the measurement methods return random values in fixed ranges.
 * AssignConfirmFunction must be called before InitTemplate, which fails if no callback is set or
 * if the user declines the connection prompt.
 */
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using System;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using System.ComponentModel.Design;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.NB
{
    public class CMW270NBSimulator : CMW270BaseSimulator, IMeterCMW270NB
    {
        /// <summary>
        /// Stored by InitTemplate before the confirmation check, so it is kept even when the call
        /// then fails.
        /// </summary>
        private MeterParameterNB paraModel;
        /// <summary>
        /// Prompt callback that returns true to proceed; it stays null until AssignConfirmFunction
        /// is called.
        /// </summary>
        private Func<string, bool> ConfirmFunction { get; set; }

        public ReturnInfo AssignConfirmFunction(Func<string, bool> confirmFunction)
        {
            ConfirmFunction = confirmFunction;
            return new ReturnInfo(true);
        }

        public ReturnInfo InitTemplate(MeterParameterNB nbModel, string ulInsPort, string dlInsPort)
        {
            paraModel = nbModel;
            // The missing-callback path and the user-declined path both return failure with infos
            // "Cancel".
            if (ConfirmFunction != null)
            {
                bool isRightConnect = ConfirmFunction("Please confirm that DUT is connected to CMW270 NB-iot module");
                if (!isRightConnect)
                {
                    LogHelper.DebugSys($"NB-iot Test，User cancel connect to CMW270 NB-iot module!", LogDisplay.IDE);
                    return new ReturnInfo(false, message: "Connect to CMW270 NB-iot failed, Test cencel", infos: "Cancel");
                }
            }
            else
            {
                LogHelper.DebugSys($"NB-iot Test，No assign confirm function!", LogDisplay.IDE);
                return new ReturnInfo(false, message: "Connect to  CMW270 NB-iot failed, Test cencel", infos: "Cancel");
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Like the other setup and connection methods below, this ignores its inputs and returns
        /// success at once.
        /// </summary>
        public ReturnInfo SetCommPara()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo ToConnectDUT(out string state)
        {
            // The reported connection state is always "CEST".
            state = "CEST";
            return new ReturnInfo(true);
        }

        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params object[] para)
        {
            if (typeof(T).Equals(typeof(double)))
            {
                // Seeding from a new Guid's hash gives each call its own seed, even for calls made
                // in quick succession.
                Random seed = new Random(Guid.NewGuid().GetHashCode());
                // NextDouble lies in [0, 1), so the result lies in (-75, -10]; for example, 0.5
                // gives -42.5. The cast through object lets the double convert to T.
                t = (T)(object)((seed.NextDouble() * -65) - 10);
                return new ReturnInfo(true);
            }
            else
            {
                // Any T other than double returns its default with failure.
                t= default(T);
                return new ReturnInfo(false, message: $"T is not double");
            }
              
        }

        public ReturnInfo FinishPage()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo GetENP(out double enp)
        {
            // The result lies in [-35, 35); for example, 0.5 gives 0.
            enp = new Random(Guid.NewGuid().GetHashCode()).NextDouble() * 70 - 35;
            return new ReturnInfo(true);
        }

        public ReturnInfo MeasUETxOnce(out double power, out int reliability)
        {
           
            // Reliability is always 0.
            reliability = 0;
            // The result lies in (-160, -80]; for example, 0.25 gives -100.
            power = new Random(Guid.NewGuid().GetHashCode()).NextDouble() * -80 - 80;
            return new ReturnInfo(true);
        }

        public ReturnInfo OptimizePage()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo Reconnect()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo RingOff()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo SetBand()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo SetChannel(NBChannelInfo channelInfo)
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo SetCTSTxPower(double power)
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo SetENP(double enp)
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo StartCall()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// The timeout is ignored.
        /// </summary>
        public ReturnInfo TurnOffSignal(int timeout = 120000)
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo TurnOnSignal(int timeout = 120000)
        {
            return new ReturnInfo(true);
        }
    }
}
