/*
 * Device types and getters for the MT8000A SA meter and the MT8821C plus MT8000A NSA pair; neither
 * type gets a simulator builder.
 */
using System.Linq;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8000A;
using GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8821cAndAnritsu8000a;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8000a.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821cAndAnritsu8000a.Function;

namespace GARDENOR.TelriTro.HAL.LAL.DeviceControl
{
    /// <summary>
    /// 设备工厂: 5G NR 测试仪表 (Anritsu MT8000A; MT8821C + MT8000A)
    /// </summary>
    public partial class FactoryDevice
    {
        private static readonly DeviceType anritsu8000a = new DeviceType(Anritsu8000A.DeviceID, () => new Anritsu8000A());

        /// <summary>
        /// NSA 系统: 设置的地址为 MT8821C, extension 的 "nrAddr" 为 MT8000A
        /// </summary>
        private static readonly DeviceType anritsuNsa = new DeviceType(Anritsu8821cAndAnritsu8000a.DeviceID,
            () => new Anritsu8821cAndAnritsu8000a(CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == Anritsu8821cAndAnritsu8000a.DeviceID)?.extension.Get("nrAddr")));

        public IAnritsu8000aSA GetMeterAnritsu8000A() => Get<IAnritsu8000aSA>(anritsu8000a);

        /// <summary>
        /// The NSA builder reads settings when it runs, not when the type loads. It takes the first
        /// configured meter with the NSA device ID and passes its "nrAddr" extension, or null if
        /// that meter or key is missing. Each meter checked must have deviceInfo set.
        /// </summary>
        public IAr8820cAndAr8000aNsa GetAr8820cAndAr8000aNsaFunction() => Get<IAr8820cAndAr8000aNsa>(anritsuNsa);
    }
}
