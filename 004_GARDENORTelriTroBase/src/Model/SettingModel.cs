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
    /// 仪表
    /// </summary>
    public class MeterInfos
    {
        public DeviceInfo deviceInfo;
    }

    /// <summary>
    /// 控制器 (定位器, 转台, 开关)
    /// </summary>
    public class ControllerInfos
    {
        public DeviceInfo deviceInfo;

        public ControllerExtension extension;
    }

    /// <summary>
    /// 设备ID (驱动的 DeviceID) 与地址
    /// </summary>
    public class DeviceInfo
    {
        public string ID;

        /// <summary>
        /// 地址, 如 "TCPIP0::127.0.0.1::5025::SOCKET"
        /// </summary>
        public string Addr;
    }

    /// <summary>
    /// 控制器的附加设置
    /// </summary>
    public class ControllerExtension
    {
        /// <summary>
        /// 转台方向: "0" 与 phi 同向, 否则 phi 取 360 - phi
        /// </summary>
        public string direction;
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
