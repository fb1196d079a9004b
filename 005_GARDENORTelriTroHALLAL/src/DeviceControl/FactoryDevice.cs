using System;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;

namespace GARDENOR.TelriTro.HAL.LAL.DeviceControl
{
    /// <summary>
    /// 设备工厂: 按设置文件创建, 连接并提供各设备 (驱动或其模拟器)
    /// </summary>
    public partial class FactoryDevice
    {
        private static readonly Lazy<FactoryDevice> factory = new Lazy<FactoryDevice>(() => new FactoryDevice());

        public static FactoryDevice Factory => factory.Value;

        public ReturnInfo CheckAllDeviceConnect() => throw new NotImplementedException();

        public ReturnInfo DisposeAllDeviceConnect() => throw new NotImplementedException();

        public IMeter GetMeterWithTemplateID(string templateID) => throw new NotImplementedException();

        public IMeterUXM7515A GetMeterUxm7515a() => throw new NotImplementedException();

        public IPositionController GetPositionController() => throw new NotImplementedException();

        public ITurntable GetTurntable() => throw new NotImplementedException();

        public ISisoSwitch GetSisoSwitch() => throw new NotImplementedException();

        public ILinkControl GetLinkControl() => throw new NotImplementedException();

        public IMiMoSwitch GetMiMoSwitch() => throw new NotImplementedException();

        public IDut GetDUT() => throw new NotImplementedException();

        public IMiMoArm GetMiMoArm() => throw new NotImplementedException();
    }
}
