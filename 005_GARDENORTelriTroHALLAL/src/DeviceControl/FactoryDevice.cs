/*
 * Keeps one shared factory that turns the equipment list of the current setting into driver or
 * simulator objects and hands them out by interface. Each static DeviceType field adds itself to
 * DeviceType.All while the class initializes, so that registry is complete before the Devices
 * property first matches setting entries against it by device ID. Devices rebuilds its list,
 * disposing the old objects, whenever CfgSetting.Setting refers to a different object. Creating a
 * device does not connect it, so callers run CheckAllDeviceConnect before using what the getters
 * return, and DisposeAllDeviceConnect when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.DCL.Controllers;
using GARDENOR.TelriTro.HAL.DCL.DUT;
using GARDENOR.TelriTro.HAL.DCL.Meters.Agilent5071C;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW500;
using GARDENOR.TelriTro.HAL.DCL.Meters.UXM7515A;
using GARDENOR.TelriTro.HAL.DCL.Meters.ZNB8;
using GARDENOR.TelriTro.HAL.DCL.Meters.ZND8;
using GARDENOR.TelriTro.HAL.DCL.Meters.ZVB8;
using GARDENOR.TelriTro.HAL.DCL.MiMoArm.KuKa;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using Cmw500 = GARDENOR.TelriTro.HAL.DCL.Meters.CMW500.CMW500;
using Uxm7515a = GARDENOR.TelriTro.HAL.DCL.Meters.UXM7515A.UXM7515A;

namespace GARDENOR.TelriTro.HAL.LAL.DeviceControl
{
    /// <summary>
    /// 设备工厂: 按设置文件 (CfgSetting.Setting.Equipment) 创建, 连接并提供各设备 (驱动或其模拟器).
    /// 一种设备由一个静态 DeviceType 字段登记 (设备ID, 驱动, 模拟器), 其 Get...() 为 Get&lt;接口&gt;(字段);
    /// 设置中列出的设备才创建 (该设备ID登记的每一种各一个), 设置换了时重新创建
    /// </summary>
    public partial class FactoryDevice
    {
        /// <summary>
        /// Lazy delays construction until Factory is first read; by then every static DeviceType
        /// field below has already run, because the static initializers finish before any static
        /// member is used.
        /// </summary>
        private static readonly Lazy<FactoryDevice> factory = new Lazy<FactoryDevice>(() => new FactoryDevice());

        public static FactoryDevice Factory => factory.Value;

        #region 设备种类

        /// <summary>
        /// 一种设备: 设备ID (驱动的 DeviceID), 创建驱动, 创建模拟器 (没有模拟器时为 null)
        /// </summary>
        private sealed class DeviceType
        {
            /// <summary>
            /// Filled by the constructor in creation order. Devices keeps this order when several
            /// kinds share one device ID.
            /// </summary>
            public static readonly List<DeviceType> All = new List<DeviceType>();

            public readonly string ID;
            public readonly Func<object> Create, CreateSimulator;

            /// <summary>
            /// A null createSimulator means an entry flagged Simulator in the setting still gets
            /// the real driver.
            /// </summary>
            public DeviceType(string id, Func<object> create, Func<object> createSimulator = null)
            {
                ID = id;
                Create = create;
                CreateSimulator = createSimulator;
                All.Add(this);
            }
        }

        /// <summary>
        /// Declaration order is registration order, so the kinds matching one setting entry are
        /// created, and later connected, in this order.
        /// </summary>
        private static readonly DeviceType cmw500 = new DeviceType(Cmw500.DeviceID, () => new Cmw500(), () => new CMW500Simulator());
        private static readonly DeviceType uxm7515a = new DeviceType(Uxm7515a.DeviceID, () => new Uxm7515a(), () => new UXM7515ASimulator());
        private static readonly DeviceType agilent5071c = new DeviceType(MeterPassive5071C.DeviceID, () => new MeterPassive5071C(), () => new Agilent5071CSimulator());
        private static readonly DeviceType znb8 = new DeviceType(MetPassiveZNB.DeviceID, () => new MetPassiveZNB(), () => new ZNB8Simulator());
        private static readonly DeviceType znd8 = new DeviceType(MetPassiveZND.DeviceID, () => new MetPassiveZND(), () => new ZND8Simulator());
        private static readonly DeviceType zvb8 = new DeviceType(MetPassiveZVB.DeviceID, () => new MetPassiveZVB(), () => new ZVB8Simulator());
        /// <summary>
        /// The controllers register no simulator, so Create is used for them whatever the Simulator
        /// flag says.
        /// </summary>
        private static readonly DeviceType positionController = new DeviceType(PositionController.DeviceID, () => new PositionController());
        private static readonly DeviceType turntable = new DeviceType(Turntable.DeviceID, () => new Turntable());
        private static readonly DeviceType sisoSwitch = new DeviceType(SisoSwitch.DeviceID, () => new SisoSwitch());
        private static readonly DeviceType linkControl = new DeviceType(LinkControl.DeviceID, () => new LinkControl());
        private static readonly DeviceType miMoSwitch = new DeviceType(MiMoSwitch.DeviceID, () => new MiMoSwitch());
        private static readonly DeviceType dut = new DeviceType(DUTBoard.DeviceID, () => new DUTBoard());
        private static readonly DeviceType miMoArm = new DeviceType(MiMoArmKuka.DeviceID, () => new MiMoArmKuka());

        #endregion

        /// <summary>
        /// 按设置创建的一台设备 (同一设备ID可有几种设备, 如同一台仪表的几种功能, 各自连接)
        /// </summary>
        private sealed class Device
        {
            public EquipmentInfos info;
            public DeviceType type;
            public object instance;
        }

        /// <summary>
        /// Holds one entry per setting entry and matching DeviceType. A setting entry whose ID
        /// matches no DeviceType adds nothing here, only a log line.
        /// </summary>
        private readonly List<Device> devices = new List<Device>();
        /// <summary>
        /// The setting object the list was built from. It is compared by reference, so replacing
        /// CfgSetting.Setting causes a rebuild, but editing the same object in place does not.
        /// </summary>
        private SettingModel setting;

        /// <summary>
        /// 设置中列出的各设备
        /// </summary>
        private List<Device> Devices
        {
            get
            {
                // The lock covers only the check and the rebuild. Callers enumerate the returned
                // shared list after the lock is released.
                lock (devices)
                {
                    // Before the first build this field is null, so if CfgSetting.Setting is also
                    // null the empty list is returned.
                    if (setting == CfgSetting.Setting) return devices;
                    setting = CfgSetting.Setting;
                    // Old instances are disposed before they are dropped; their ReturnInfo results
                    // are ignored here.
                    devices.ForEach(item => DisposeDevice(item));
                    devices.Clear();
                    // Meters come before controllers, so connecting and lookups reach meters
                    // first.
                    foreach (EquipmentInfos info in setting.Equipment.meters.Concat<EquipmentInfos>(setting.Equipment.controllers))
                    {
                        List<DeviceType> types = DeviceType.All.Where(i => i.ID == info.deviceInfo.ID).ToList();
                        if (types.Count == 0)
                            LogHelper.DebugSys("FactoryDevice: no driver for device " + info.deviceInfo.Name + " (" + info.deviceInfo.ID + ")");
                        devices.AddRange(types.Select(type => new Device
                        {
                            info = info,
                            type = type,
                            instance = info.deviceInfo.Simulator && type.CreateSimulator != null ? type.CreateSimulator() : type.Create(),
                        }));
                    }
                    return devices;
                }
            }
        }

        /// <summary>
        /// 按种类取设备; 设置中没有时为 null
        /// </summary>
        private T Get<T>(DeviceType type) where T : class
        {
            // Takes the first entry of that kind. The result is also null when that instance does
            // not implement T.
            return Devices.FirstOrDefault(i => i.type == type)?.instance as T;
        }

        #region 连接

        /// <summary>
        /// 按设置的地址连接所有设备 (UXM 的信道模拟器地址为 extension 的 "cmAddr")
        /// </summary>
        public ReturnInfo CheckAllDeviceConnect()
        {
            // Stops at the first failure and returns it; devices connected before that one stay
            // connected.
            foreach (Device item in Devices)
            {
                ReturnInfo ri;
                if (item.instance is IMiMoArm arm)
                    ri = ForEachArmDevice(item.info, (device, addr) => arm.Connect(device, addr));
                else
                    ri = ((IConnect)item.instance).Connect(item.info.deviceInfo.Addr, 0, item.info.extension.Get("cmAddr"));
                if (!ri.isOK)
                {
                    LogHelper.DebugSys("Connect " + item.info.deviceInfo.Name + " failed: " + ri.message);
                    return ri;
                }
            }
            return new ReturnInfo(true);
        }

        public ReturnInfo DisposeAllDeviceConnect()
        {
            ReturnInfo result = new ReturnInfo(true);
            foreach (Device item in Devices)
            {
                ReturnInfo ri = DisposeDevice(item);
                // Keeps going after a failure so every device is still disposed. If several fail,
                // only the last failure is returned.
                if (!ri.isOK) result = ri;
            }
            return result;
        }

        /// <summary>
        /// 断开一台设备 (MIMO 机械臂: 各位置的机械臂与滑轨)
        /// </summary>
        private static ReturnInfo DisposeDevice(Device item)
        {
            // An arm entry is disposed position by position and stops at the first position that
            // fails.
            if (item.instance is IMiMoArm arm)
                return ForEachArmDevice(item.info, (device, addr) => arm.Dispose(device));
            return ((IConnect)item.instance).Dispose();
        }

        /// <summary>
        /// MIMO 机械臂各位置的设备: extension 中 "位置Addr" 为机械臂的地址, "位置Slide" 为滑轨 PLC 的地址, 如 "Ch1Addr", "Ch1Slide"
        /// </summary>
        private static ReturnInfo ForEachArmDevice(EquipmentInfos info, Func<Tuple<EnumMiMoPosition, EnumMiMoDevice>, IPAddress, ReturnInfo> action)
        {
            foreach (var item in info.extension)
            {
                // For example, "Ch1Addr" splits into "Ch1" and "Addr", and "Ch1Slide" into "Ch1"
                // and "Slide". A key is used only when its prefix parses as an EnumMiMoPosition,
                // which Enum.TryParse also allows for a numeric prefix.
                Match key = Regex.Match(item.Key, "^(.+)(Addr|Slide)$");
                if (!key.Success || !Enum.TryParse(key.Groups[1].Value, out EnumMiMoPosition position)) continue;
                // Only the host part of the value is used and the port is dropped. IPAddress.Parse
                // throws when the host is not an IP literal.
                GPIBNetwork.ParseAddress(item.Value, out string host, out int _);
                ReturnInfo ri = action(Tuple.Create(position, key.Groups[2].Value == "Addr" ? EnumMiMoDevice.MiMoArm : EnumMiMoDevice.MiMoSlide), IPAddress.Parse(host));
                // The first failing position ends the loop, and later extension entries are not
                // visited.
                if (!ri.isOK) return ri;
            }
            return new ReturnInfo(true);
        }

        #endregion

        #region 设备

        /// <summary>
        /// 模板所用的仪表: 应用数据库中模板ID (t_func_meter_links 的 id) 所连的仪表 (t_meters) 的名称, 与设置的 deviceInfo.Name 相同者; 没有时为 null
        /// </summary>
        public IMeter GetMeterWithTemplateID(string templateID)
        {
            // A missing link or meter record gives null instead of an error.
            t_func_meter_links link = AppService.QueryFuncMeterLink(templateID);
            t_meters meter = link == null ? null : AppService.QueryMeter(link.meter_id);
            if (meter == null) return null;

            // Names match without regard to case. When several entries share the name, the first
            // one in Devices order that implements IMeter is returned.
            return Devices.Where(i => string.Equals(i.info.deviceInfo.Name, meter.name, StringComparison.OrdinalIgnoreCase)).Select(i => i.instance).OfType<IMeter>().FirstOrDefault();
        }

        /// <summary>
        /// Each getter returns null when the setting lists no such device, so callers must check
        /// the result before using it.
        /// </summary>
        public IMeterUXM7515A GetMeterUxm7515a() => Get<IMeterUXM7515A>(uxm7515a);

        public ICmw500Lte GetCmw500LteFunction() => Get<ICmw500Lte>(cmw500);

        public IPositionController GetPositionController() => Get<IPositionController>(positionController);

        public ITurntable GetTurntable() => Get<ITurntable>(turntable);

        public ISisoSwitch GetSisoSwitch() => Get<ISisoSwitch>(sisoSwitch);

        public ILinkControl GetLinkControl() => Get<ILinkControl>(linkControl);

        public IMiMoSwitch GetMiMoSwitch() => Get<IMiMoSwitch>(miMoSwitch);

        public IDut GetDUT() => Get<IDut>(dut);

        public IMiMoArm GetMiMoArm() => Get<IMiMoArm>(miMoArm);

        #endregion
    }
}
