using System;
using System.Linq;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.BT
{
    /// <summary>
    /// Meter advanced function.
    /// </summary>
    public partial class CMW270BTSimulator:CMW270BaseSimulator, IMeterCMW270BT
    {
        /// <summary>
        /// Set by the InitTemplate methods. tSys stays NULL until one of them runs, and
        /// CheckIfSupportCurrentTest passes every test while it is NULL.
        /// </summary>
        MeterParameterBTClassic classicModel;
        MeterParameterBTLE leModel;
        CMW270Enum.TestMode tMode = CMW270Enum.TestMode.TRP;
        CMW270Enum.BT.TestSystem tSys = CMW270Enum.BT.TestSystem.NULL;

        /// <summary>
        /// Init template of BT-Classic testing.
        /// </summary>
        /// <param name="btModel">template of BT-Classic testing</param>
        /// <returns>yes:return true; no:return false.</returns>
        public ReturnInfo InitTemplateBTClassic(MeterParameterBTClassic btModel, string ulInsPort, string dlInsPort)
        {
            ReturnInfo returnInfo = new ReturnInfo(false);
            // The model and tSys are stored before parsing and checking, so they stay in place
            // even when the template is rejected.
            classicModel = btModel;
            tSys = CMW270Enum.BT.TestSystem.BT_Classic;
            // Enum.Parse is case-sensitive and throws if testType names no TestMode member. The
            // exception is not caught here.
            tMode = (CMW270Enum.TestMode)Enum.Parse(typeof(CMW270Enum.TestMode), classicModel.publicPart.testType);
            returnInfo = CheckIfSupportCurrentTest();
            if (!returnInfo.isOK)
            {
                return returnInfo;
            }

            return new ReturnInfo(true);
        }
        /// <summary>
        /// Init template of BT-LE testing.
        /// </summary>
        /// <param name="btModel">template of BT-LE testing</param>
        /// <returns>yes:return true; no:return false.</returns>
        public ReturnInfo InitTemplateBTLE(MeterParameterBTLE btModel, string ulInsPort, string dlInsPort)
        {
            ReturnInfo returnInfo = new ReturnInfo(false);
            leModel = btModel;
            tSys = CMW270Enum.BT.TestSystem.BT_LE;
            // Same parsing rule as the Classic template, and LE templates never fail the support
            // check.
            tMode = (CMW270Enum.TestMode)Enum.Parse(typeof(CMW270Enum.TestMode), leModel.publicPart.testType);
            returnInfo = CheckIfSupportCurrentTest();
            if (!returnInfo.isOK)
            {
                return returnInfo;
            }
            return new ReturnInfo(true);
        }
        /// <summary>
        /// send short command to set instrument about communication standard.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns>
        public ReturnInfo SetCommPara()
        {
            return new ReturnInfo(true);
        }
        /// <summary>
        /// control DUT enter the state which user assign.
        /// </summary>
        /// <param name="state">final state of DUT</param>
        /// <returns>yes:return true; no:return false.</returns>
        public ReturnInfo ToConnectDUT(out string state)
        {
            // The simulated DUT always reports the same state string.
            state = "CEST";
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Measurement function.
        /// </summary>
        /// <param name="testType">pre-defined test item-setting command。</param>
        /// <param name="t">capture data</param>
        /// <param name="para">other optional parameters</param>
        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t, params object[] para)
        {
            // Only double is produced. Any other T returns a failure with t left at its default.
            if (!(typeof(T).Equals(typeof(Double))))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not double");
            }

            var random = new Random(Guid.NewGuid().GetHashCode());
            // The cast goes through object because a generic T cannot convert from double
            // directly. NextDouble is in [0, 1), so the result is in (-75, -10].
            t = (T)(object)(random.NextDouble() * 65 * (-1) - 10);
            return new ReturnInfo(true);
        }


        /// <summary>
        /// finish page(BT classic).
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo FinishPage()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo GetENP(out double enp)
        {
            // NextDouble in [0, 1) maps to [-35, 35).
            enp = new Random(Guid.NewGuid().GetHashCode()).NextDouble() * 70 - 35;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Measure UE Tx power once.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo MeasUETxOnce(out double power, out int pktLenth, out int reliability)
        {
            // Packet length and reliability are always reported as 0.
            reliability = 0;
            pktLenth = 0;
            // NextDouble * -80 is in (-80, 0], so power falls in (-160, -80].
            power = new Random(Guid.NewGuid().GetHashCode()).NextDouble() * -80 - 80;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// optimize page.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo OptimizePage()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Release and re-connect instrument and port.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo Reconnect()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Turn off bluetooth point.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo RingOff()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Set instrument fr-band.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo SetBand()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Set communication channel, and get corresponding RF parameters.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo SetChannel(BTChannelInfo channelInfo)
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Set CTS Tx power.
        /// </summary>
        /// <param name="power">power</param>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo SetCTSTxPower(double power)
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo SetENP(double enp)
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Start bluetooth discoverable, msptdl.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo StartCall()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Turn off CMW270 RF signal.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo TurnOffSignal(int timeout = 120000)
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Turn on CMW270 RF signal.
        /// </summary>
        /// <returns>yes:return true; no:return false.</returns> 
        public ReturnInfo TurnOnSignal(int timeout = 120000)
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// This function is to confirm instrument whether support the current test.
        /// </summary>
        /// <returns></returns>
        ReturnInfo CheckIfSupportCurrentTest()
        {
            ReturnInfo info = new ReturnInfo(true);
            if (this.tSys == CMW270Enum.BT.TestSystem.BT_Classic)
            {
                if (this.tMode == CMW270Enum.TestMode.TRP)
                {
                    return info;
                }
                else
                {
                    switch (classicModel.publicPart.operatingMode.ToUpper())
                    {
                        case "CONNECTION":
                            info.isOK = false;
                            info.message = "CMW270 don't support TIS test with Standard = Classic，Operating mode = Connection mode.";
                            break;
                        case "TEST MODE":
                            if (classicModel.publicPart.btestMode.ToUpper().Contains("TXTEST"))
                            {
                                info.isOK = false;
                                info.message = "CMW270 don't support TIS test with Standard = Classic, Operating mode = Test Mode, Test mode = Tx test.";
                            }
                            break;
                    }
                }
            }
            return info;
        }
    }
}
