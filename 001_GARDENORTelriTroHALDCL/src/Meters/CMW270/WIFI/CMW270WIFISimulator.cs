/*
 * Simulates the meter's WIFI calls: configuration and signalling calls return success without
 * acting, while measurement calls fill their out values with random numbers in fixed ranges. State
 * is limited to the model handed to InitTemplate and an optional confirm callback.
 * AssignConfirmFunction must run before InitTemplate for the operator prompt to appear.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    public partial class CMW270WIFISimulator : CMW270BaseSimulator , IMeterCMW270WIFI, IInteractive
    {
        MeterParameterWIFI wifiModel;

        Func<string, bool> ConfirmFunction { get; set; }

        public ReturnInfo AssignConfirmFunction(Func<string, bool> confirmFunction)
        {
            ConfirmFunction = confirmFunction;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Without a callback the prompt is skipped and the call succeeds. A false answer is logged
        /// and returns a failure carrying "Cancel".
        /// </summary>
        public ReturnInfo InitTemplate(MeterParameterWIFI wifiModel,string ulInsPort, string dlInsPort)
        {  
            this.wifiModel = wifiModel;
            if (ConfirmFunction!=null)
            {
                var result= ConfirmFunction("Please confirm that DUT is connected to WIFI");
                if (!result)
                {
                    LogHelper.DebugSys("WIFI Test，User confirm connect to WIFI failed!", LogDisplay.False);
                    return new ReturnInfo(false,0,"Connect to WIFI failed, Test cencel","Cancel");
                }
            }
            return new ReturnInfo(true);
        }

        public ReturnInfo SetCommPara()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo ToConnectDUT(out string state)
        {
            state = "ASS";  
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Only double is accepted; for any other T, t is set to default and the call fails. The
        /// value is NextDouble() in [0, 1) times -65 minus 10, so it falls in (-75, -10]; 0.5 gives
        /// -42.5. Seeding from a new Guid's hash keeps Random instances created in quick succession
        /// from repeating values.
        /// </summary>
        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params object[] para)
        {
            if (!typeof(T).Equals(typeof(double)))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not double");
            }
          
            var rm = new Random(Guid.NewGuid().GetHashCode());
            t = (T)Convert.ChangeType(rm.NextDouble() * -65 - 10, typeof(T));
            return new ReturnInfo(true);
        }

        public ReturnInfo FinishPage()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo GetENP(out double enp)
        {
            var rm = new Random(Guid.NewGuid().GetHashCode());
            // NextDouble() times 70 minus 35 spans [-35, 35); 0.5 gives 0.
            enp = rm.NextDouble() * 70 - 35;
            return new ReturnInfo(true);
        }

        public ReturnInfo MeasUETxOnce(out double power, out int pktLenth, out int reliability)
        {
            // Reliability 0 matches Reliability.OK in CMW270Enum. Power lands in (-160, -80], with
            // 0.25 giving -100.
            reliability = 0;
            pktLenth = 0;
            var rm = new Random(Guid.NewGuid().GetHashCode());
            power = rm.NextDouble() * -80 - 80;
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

        public ReturnInfo SetChannel(WIFIChannelInfo channelInfo)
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

        /// <summary>
        /// The timeout is ignored, so the call returns at once.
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
