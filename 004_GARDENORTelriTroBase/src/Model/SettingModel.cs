using System.Collections.Generic;

namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// 设置文件
    /// </summary>
    public class SettingModel
    {
        public EquipmentSetting Equipment = new EquipmentSetting();

        public DependentFileSetting DependentFile = new DependentFileSetting();

        /// <summary>
        /// 网络地址 (原先写在代码中): "cmFtpServer" 信道模拟器的 FTP 服务 (host:port); 仪表自己的参数 (如 CMW270 的 "DutIp") 在其 extension 中
        /// </summary>
        public Dictionary<string, string> Network = new Dictionary<string, string>();
    }

    /// <summary>
    /// 设备: 仪表与控制器
    /// </summary>
    public class EquipmentSetting
    {
        public List<MeterInfos> meters = new List<MeterInfos>();

        public List<ControllerInfos> controllers = new List<ControllerInfos>();
    }

    /// <summary>
    /// 一台设备的设置
    /// </summary>
    public class EquipmentInfos
    {
        public DeviceInfo deviceInfo;

        public DeviceExtension extension = new DeviceExtension();
    }

    /// <summary>
    /// 仪表
    /// </summary>
    public class MeterInfos : EquipmentInfos
    {
    }

    /// <summary>
    /// 控制器 (定位器, 转台, 开关, 机械臂, DUT 板)
    /// </summary>
    public class ControllerInfos : EquipmentInfos
    {
    }

    /// <summary>
    /// 设备ID (驱动的 DeviceID), 名称与地址
    /// </summary>
    public class DeviceInfo
    {
        public string ID;

        /// <summary>
        /// 名称; 仪表的名称与应用数据库 t_meters 的 name 相同 (按模板ID找仪表)
        /// </summary>
        public string Name;

        /// <summary>
        /// 地址, 如 "TCPIP0::127.0.0.1::5025::SOCKET"
        /// </summary>
        public string Addr;

        /// <summary>
        /// true: 用项目自己的模拟器类 (...Simulator) 代替驱动
        /// </summary>
        public bool Simulator;
    }

    /// <summary>
    /// 设备的附加设置 (名称 - 值), 如 UXM 信道模拟器的地址 "cmAddr"
    /// </summary>
    public class DeviceExtension : Dictionary<string, string>
    {
        /// <summary>
        /// 转台方向: "0" 与 phi 同向, 否则 phi 取 360 - phi
        /// </summary>
        public string direction
        {
            get { return Get(nameof(direction)); }
        }

        /// <summary>
        /// 取一项; 没有时为 null
        /// </summary>
        public string Get(string name)
        {
            return TryGetValue(name, out string value) ? value : null;
        }
    }

    /// <summary>
    /// 依赖的文件
    /// </summary>
    public class DependentFileSetting
    {
        /// <summary>
        /// MIMO 机械臂可达区域表
        /// </summary>
        public DependentFile armMap;
    }

    /// <summary>
    /// 文件路径
    /// </summary>
    public class DependentFile
    {
        public string Path;
    }
}
