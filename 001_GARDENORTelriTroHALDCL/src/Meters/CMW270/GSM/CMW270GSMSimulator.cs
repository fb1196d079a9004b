/*
 * Simulates a CMW270 meter for GSM tests. Setup and control calls such as signal on/off, channel,
 * power, call start and ring-off succeed immediately without changing anything, while capture, ENP
 * and UE transmit measurements return fresh random numbers in fixed ranges. The parameter model
 * passed to InitTemplate is kept in a field, and calls may come in any order.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.GSM
{
    public class CMW270GSMSimulator : CMW270BaseSimulator, IMeterCMW270GSM
    {
        private MeterParameterGSM paraModel;

        public ReturnInfo InitTemplate(MeterParameterGSM paraModel)
        {
            this.paraModel = paraModel;
            return new ReturnInfo(true);
        }

        public ReturnInfo SetCommPara()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo ToConnectDUT(out string state, int timeOut = 60)
        {
            // Always hands back the state string "CEST" together with success.
            state = "CEST";
            return new ReturnInfo(true);
        }

        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params object[] para)
        {
            // The random result is a double, so any other T fails with default(T), code 0 and the
            // message "T is not double".
            if (!typeof(T).Equals(typeof(double)))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not double");
            }

            // A fresh GUID hash gives every call its own seed.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // Unboxing through object converts the double to T, which is valid here because T is
            // double. The range is (-75, -10]; for example, a draw of 0.2 gives -23.
            t = (T)(object)((random.NextDouble() * -65 - 10));
            return new ReturnInfo(true);
        }

        public ReturnInfo FinishPage()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo GetENP(out double enp)
        {
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // A draw of 0.75 gives 17.5; the full range is [-35, 35).
            enp = (random.NextDouble() * 70 - 35);
            return new ReturnInfo(true);
        }

        public ReturnInfo MeasUETxOnce(out double power, out int pktLenth, out int reliability)
        {
            reliability = 0;
            pktLenth = 0;
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // A draw of 0.5 gives -120 within (-160, -80], while the packet length and reliability
            // outputs stay 0.
            power = (random.NextDouble() * -80 - 80);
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

        public ReturnInfo SetChannel(GSMChannelInfo ulChannelInfo)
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
