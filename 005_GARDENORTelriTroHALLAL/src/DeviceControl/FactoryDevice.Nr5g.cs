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
        private Anritsu8000A anritsu8000A;
        private Anritsu8821cAndAnritsu8000a anritsuNsa;

        /// <summary>
        /// MT8000A (5G NR SA)
        /// </summary>
        public IAnritsu8000aSA GetMeterAnritsu8000A()
        {
            return anritsu8000A ?? (anritsu8000A = new Anritsu8000A());
        }

        /// <summary>
        /// MT8821C + MT8000A (5G NR NSA)
        /// </summary>
        public IAr8820cAndAr8000aNsa GetAr8820cAndAr8000aNsaFunction()
        {
            return anritsuNsa ?? (anritsuNsa = new Anritsu8821cAndAnritsu8000a());
        }
    }
}
