/*
 * Stands in for the meter without hardware: every operation reports success at once, and the only
 * state kept is the ConnStandard flag, which Connect raises and Dispose clears.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System.Collections.Concurrent;
namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270
{
    public class CMW270BaseSimulator : IMeterCMW270
    {
        /// <summary>
        /// Fixed identifier returned by GetDeviceID and inherited by derived simulators.
        /// </summary>
        public const string DeviceID = "60a59369514dedcdcf9efea273adf351";
        MeterParameterWIFI wifiModel;
        public string GetDeviceID() => DeviceID;
        public bool ConnStandard { get; set; }

        /// <summary>
        /// Address, port and the extra argument are ignored, so any input, null included, succeeds.
        /// </summary>
        public ReturnInfo Connect(string address, int port, object other)
        {
            ConnStandard = true;
            return new ReturnInfo(true);
        }

        public ReturnInfo Dispose()
        {
            ConnStandard = false;
            return new ReturnInfo(true);
        }

        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo Restart()
        {
            return new ReturnInfo(true);
        }
    }
}
