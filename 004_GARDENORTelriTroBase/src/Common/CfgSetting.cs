using System.IO;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.Base.Common
{
    /// <summary>
    /// 设备设置 (站点的 Config/Setting.json)
    /// </summary>
    public static class CfgSetting
    {
        public static SettingModel Setting { get; set; } = new SettingModel();

        /// <summary>
        /// 读设置文件 (YAML; JSON 也是 YAML)
        /// </summary>
        public static void Load(string settingFile)
        {
            Setting = YamlHelper.Deserializer<SettingModel>(File.ReadAllText(settingFile));
        }
    }
}
