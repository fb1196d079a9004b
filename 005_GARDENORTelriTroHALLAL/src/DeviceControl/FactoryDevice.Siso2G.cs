/*
 * Exposes 2G and CDMA2000 meter functions. Four getters ask Get for different interfaces over the
 * single cmw500 device type. Four more ask for the matching interfaces over the MT8821C device
 * type, which has no simulator builder.
 */
using GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8821C;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;

namespace GARDENOR.TelriTro.HAL.LAL.DeviceControl
{
    /// <summary>
    /// GSM, GPRS, EGPRS, CDMA2000 测试的仪表功能: CMW500 (与 LTE 同一台, 同一个对象) 与 Anritsu MT8821C
    /// </summary>
    public partial class FactoryDevice
    {
        private static readonly DeviceType anritsu8821c = new DeviceType(Anritsu8821C.DeviceID, () => new Anritsu8821C());

        public ICmw500Gsm GetCmw500GsmFunction() => Get<ICmw500Gsm>(cmw500);

        public ICmw500Gprs GetCmw500GprsFunction() => Get<ICmw500Gprs>(cmw500);

        public ICmw500Egprs GetCmw500EgprsFunction() => Get<ICmw500Egprs>(cmw500);

        public ICmw500Cdma2k GetCmw500Cdma2kFunction() => Get<ICmw500Cdma2k>(cmw500);

        /// <summary>
        /// These four getters share anritsu8821c and differ only in the interface type passed to
        /// Get.
        /// </summary>
        public IAnritsu8821cGsm GetAnritsu8821cGsmFunction() => Get<IAnritsu8821cGsm>(anritsu8821c);

        public IAnritsu8821cGprs GetAnritsu8821cGprsFunction() => Get<IAnritsu8821cGprs>(anritsu8821c);

        public IAnritsu8821cEgprs GetAnritsu8821cEgprsFunction() => Get<IAnritsu8821cEgprs>(anritsu8821c);

        public IAnritsu8821cCdma2k GetAnritsu8821cCdma2kFunction() => Get<IAnritsu8821cCdma2k>(anritsu8821c);
    }
}
