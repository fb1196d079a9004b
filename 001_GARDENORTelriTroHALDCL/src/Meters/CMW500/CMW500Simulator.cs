/*
 * Stands in for a CMW500 meter behind IMeterCMW500 without talking to any instrument: connection
 * calls only flip the ConnStandard flag, setters accept their arguments and return a ReturnInfo
 * built with no arguments, and reading methods draw random values in fixed ranges. No state links
 * the calls, so any order works; the one flag is set by Connect and cleared by Dispose. A few
 * setters (SetENPMargin(int), SetChannelHandoverMode, SetExpectedPower) instead return a
 * ReturnInfo built with false. Random draws are seeded from the current millisecond, except in
 * GetENP.
 */
using System;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW500
{
    public partial class CMW500Simulator : IMeterCMW500
    {
        /// <summary>
        /// Fixed identifier returned by GetDeviceID; being a constant, every instance reports the
        /// same value.
        /// </summary>
        public const string DeviceID = "d736f683b2de4d5cb6930bc96dd";

        public string GetDeviceID()
        {
            return DeviceID;
        }
        public MeterParameter meterParameter;
        public int? pMaxTRP = null;
        public int? pMaxTIS = null;
        public double TXMaxstep = 1.0;
        public double TXMinstep = 0.1;
        public double TXtesttispower = -85.0;


        public CMW500Simulator()
        {

        }


        /// <summary>
        /// Set true by the single-address Connect and reset by Dispose; no other member here reads
        /// it.
        /// </summary>
        public bool ConnStandard { get; set; }
        /// <summary>
        /// Reports "CEST" whether or not Connect has run, the same state ToConnectDUT hands back,
        /// so a caller waiting for this state proceeds at once.
        /// </summary>
        public string ConnectState { get { return "CEST"; } }
        /// <summary>
        /// Address, port and the extra object are ignored; only the connection flag changes.
        /// </summary>
        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            ConnStandard = true;
            return new ReturnInfo();
        }

        public ReturnInfo Connect(params string[] gpibAddress)
        {
            // An empty list yields a failure with code 400000 instead of throwing; otherwise only
            // the first address is used and any others are ignored.
            if (gpibAddress.Length > 0)
            {
                // A single string binds to the string overload in its normal form, with port 0 and
                // no extra object, rather than back to this params overload, so there is no
                // recursion.
                return Connect(gpibAddress[0]);
            }
            else
            {
                return new ReturnInfo(false, 400000, "Missing address");
            }
        }

        /// <summary>
        /// Clears the connection flag only; the instance stays usable and a later Connect sets the
        /// flag again.
        /// </summary>
        public ReturnInfo Dispose()
        {
            ConnStandard = false;
            return new ReturnInfo();
        }

        public ReturnInfo SetOFFSET_Tw(string value)
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetOFFSET_Rw(string value)
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetOLNP(double value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetCLTP(double value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo InitTemplate()
        {
            return new ReturnInfo();
        }

        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params object[] para)
        {
            // Only T exactly double is served; for any other type, int included, t gets its
            // default and a failure with code 0 comes back.
            if (!typeof(T).Equals(typeof(double)))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not double");
            }

            // Seeding with DateTime.Now.Millisecond gives one of 1000 seeds, so two calls in the
            // same millisecond return the same sample.
            Random rn = new Random(DateTime.Now.Millisecond);
            // NextDouble lies in [0, 1), so the value falls in (-75, -10]; a draw of 0.5 gives
            // -42.5. The cast through object boxes the double so it can be unboxed as T.
            t = (T)(object)(rn.NextDouble() * -65 - 10);
            return new ReturnInfo();
        }

        public ReturnInfo SetMeterTestPara(EnumModeType testType, object obj)
        {
            return new ReturnInfo();
        }

        public ReturnInfo Initialize()
        {
            return new ReturnInfo();
        }

        public ReturnInfo TurnOffSignal()
        {
            return new ReturnInfo();
        }

        public ReturnInfo TurnOnSignal()
        {
            return new ReturnInfo();
        }

        public ReturnInfo Restart()
        {
            return new ReturnInfo();
        }

        public ReturnInfo StartCall()
        {
            return new ReturnInfo();
        }

        public ReturnInfo RingOff()
        {
            return new ReturnInfo();
        }

        public ReturnInfo ToConnectDUT(out string state, int timeOut = 60)
        {
            // State is always "CEST" and the timeout is never waited on, so the call returns at
            // once.
            state = "CEST";
            return new ReturnInfo();
        }

        public ReturnInfo FinishPageDesense()
        {
            return new ReturnInfo();
        }


        public ReturnInfo SetScheduleType(string styp)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetChannel(int channel, bool isUpLink)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetCTSTxPower(double power)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetTRPEnv()
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetMeasEnv()
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetTISEnv(int? subframes, bool earlyDecide = true)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetBand(string duplexMode, string bandNum, string tddUlDlCfg, string ssf)
        {
            return new ReturnInfo();
        }


        public ReturnInfo SetULFrq(double frq)
        {
            return new ReturnInfo();
        }


        public ReturnInfo SetDLFrq(double frq)
        {
            return new ReturnInfo();
        }


        public ReturnInfo SetPMax(EnumModeType type, Double? pmax)
        {
            return new ReturnInfo();
        }


        public ReturnInfo SetENPMode(string mode)
        {
            return new ReturnInfo();
        }

        /// <summary>
        /// This int overload returns a ReturnInfo built with false, while the int? overload further
        /// down returns the no-argument result; which one runs depends on whether the caller passes
        /// an int or an int?.
        /// </summary>
        public ReturnInfo SetENPMargin(int Margin)
        {
            return new ReturnInfo(false);
        }

        public ReturnInfo OptimizePage()
        {
            return new ReturnInfo();
        }

        public ReturnInfo FinishPage()
        {
            return new ReturnInfo();
        }

        public ReturnInfo Reconnect()
        {
            return new ReturnInfo();
        }

        public ReturnInfo Detach()
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetENP(double ENP)
        {
            return new ReturnInfo();
        }

        public ReturnInfo ReadTrp(out double result, double enp = 15.0, double enpStep = 2.0)
        {
            // NextDouble in [0, 1) maps to (-160, -80]; a draw of 0.25 gives -100. The enp and
            // enpStep inputs play no part.
            result = new Random(DateTime.Now.Millisecond).NextDouble() * -80 - 80;
            return new ReturnInfo();
        }


        public bool MeasUETxOnce(out CMW500Reliability reliability, out double power)
        {
            // Always reports OK reliability and returns true, with power in the same (-160, -80]
            // range as ReadTrp.
            reliability = CMW500Reliability.OK;
            power = new Random(DateTime.Now.Millisecond).NextDouble() * -80 - 80;
            return true;
        }

        public ReturnInfo ReadBLER(out double bler, out double throughput)
        {
            // bler falls in [0, 10) and throughput is its complement to 100, so a bler of 3 gives
            // throughput 97, and throughput always stays above 90.
            bler = new Random(DateTime.Now.Millisecond).NextDouble() * 10;
            throughput = 100 - bler;
            return new ReturnInfo();
        }



        public ReturnInfo GetEisPwr(out double power)
        {
            // Same (-160, -80] range and millisecond seed as ReadTrp.
            power = new Random(DateTime.Now.Millisecond).NextDouble() * -80 - 80;
            return new ReturnInfo();
        }

        public ReturnInfo ReadTis(double throughputLoss, out double tispower)
        {
            // throughputLoss is ignored; the sensitivity level uses the same (-160, -80] range as
            // the other power readers.
            tispower = new Random(DateTime.Now.Millisecond).NextDouble() * -80 - 80;
            return new ReturnInfo();
        }


        /// <summary>
        /// Maps the long port names to their four-character short form; RF2OUT, RF4OUT and any
        /// other input, null included, fall to the default and give an empty string.
        /// </summary>
        protected string DecidePort(string port)
        {
            switch (port)
            {
                case "RF1COM":
                    return "RF1C";
                case "RF2COM":
                    return "RF2C";
                case "RF3COM":
                    return "RF3C";
                case "RF4COM":
                    return "RF4C";
                case "RF1OUT":
                    return "RF1O";
                case "RF3OUT":
                    return "RF3O";
                default:
                    return string.Empty;
            }
        }

        public ReturnInfo SetPort(string RXName, string TXName)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetPort(string pccSUX, string RXName, string TXName)
        {
            return new ReturnInfo();
        }

        /// <summary>
        /// Returns a ReturnInfo built with false, like SetExpectedPower and SetENPMargin(int),
        /// unlike the other setters.
        /// </summary>
        public ReturnInfo SetChannelHandoverMode(string mode)
        {
            return new ReturnInfo(false);
        }

        public ReturnInfo SetSSF(int? ssf)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetTDDUDConfig(int? TDDCfg)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetDLMACPad(bool? enable)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetKeepRRC(bool? enable)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetASE(string value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetRandomNumber(string value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetAlgorithm(string value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetOPCode(string value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetMilenage(bool? value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetNasSecu(bool? value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetAsSecu(bool? value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetAuthentication(bool? value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetMNC(string value)
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetMCC(string value)
        {
            return new ReturnInfo();
        }


        public ReturnInfo SetUplinkMode(string value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetBandwidth(string value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetExpectedPower(double? ep)
        {
            return new ReturnInfo(false);
        }


        public ReturnInfo SetUDCH(string type, string ulRBSize, string ulRBStart, string ulModulation, string ulTBS)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetUDTT(string type, string sum, string ulRBSize, string ulRBStart, string ulModulation, string dlTBS)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetSecurityKey(string value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetRMC_DL(string dlRBSize, string dlRBStart, string Modulation, string dlTBS)
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetRMC_UL(string ulRBSize, string ulRBStart, string Modulation, string dlTBS)
        {
            return new ReturnInfo();
        }

        /// <summary>
        /// These int? overloads mirror the string and double setters above and likewise accept any
        /// value, null included, with the no-argument result.
        /// </summary>
        public ReturnInfo SetOFFSET_Tw(int? value)
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetOFFSET_Rw(int? value)
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetOLNP(int? value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetCLTP(int? value)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetCommPara(bool MaxOnOff = true)
        {
            return new ReturnInfo();
        }

        public ReturnInfo GetENP(out double enp)
        {
            // Unlike the other readers, this Random uses the default constructor's seed; the
            // result falls in [-35, 35), so a draw of 0.5 gives 0.
            Random random = new Random();
            enp = random.NextDouble() * 70 - 35;

            return new ReturnInfo();
        }

        /// <summary>
        /// Returns true at once, so any wait on signaling ends on its first check.
        /// </summary>
        public bool WaitSignaling()
        {
            return true;
        }

        public ReturnInfo SetENPMargin(int? Margin)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetMNC(int? value)
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetMCC(int? value)
        {
            return new ReturnInfo();
        }


        public ReturnInfo SetBandwidth(int value)
        {
            return new ReturnInfo();
        }

        /// <summary>
        /// Gives an empty string for every modulation name, whatever is passed.
        /// </summary>
        public string ModulationCMDChengge(string Modulation)
        {

            return string.Empty;
        }

        public ReturnInfo SetTXMaxstep(double step )
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetTXMinstep(double step)
        {
            return new ReturnInfo();
        }

        public ReturnInfo SetPowerForTest(double power)
        {
            return new ReturnInfo();
        }
        public ReturnInfo SetPowerForConnect(double power)
        {
            return new ReturnInfo();
        }

        public ReturnInfo TisIsBLER(bool bler)
        {
            return new ReturnInfo();
        }
    }
}
