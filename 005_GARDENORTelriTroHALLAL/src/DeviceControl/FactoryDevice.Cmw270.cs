/*
 * Each DeviceType pairs a builder for the CMW270 WLAN or Bluetooth driver with a builder for its
 * simulator. The two getters return these through the CMW500 WiFi and BT function interfaces via
 * Get.
 */
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.BT;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;

namespace GARDENOR.TelriTro.HAL.LAL.DeviceControl
{
    /// <summary>
    /// CMW270 的 WLAN 与蓝牙功能 (同一设备ID的两种设备)
    /// </summary>
    public partial class FactoryDevice
    {
        private static readonly DeviceType cmw270Wifi = new DeviceType(CMW270Base.DeviceID, () => new CMW270WIFI(), () => new CMW270WIFISimulator());
        private static readonly DeviceType cmw270BT = new DeviceType(CMW270Base.DeviceID, () => new CMW270BT(), () => new CMW270BTSimulator());

        public ICmw500Wifi GetCmw500WifiFunction() => Get<ICmw500Wifi>(cmw270Wifi);

        public ICmw500BT GetCmw500BTFunction() => Get<ICmw500BT>(cmw270BT);
    }
}
