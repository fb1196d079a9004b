using System;
using System.IO;

namespace GARDENOR.TelriTro.Base.Common
{
    /// <summary>
    /// 全局设置: 结果文件的存储比例 (存储值 = 数值 * 比例), 被测设备名称, 数据文件夹
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// 随程序发布的数据文件夹 (表结构, 固定数据, 路损表)
        /// </summary>
        public static string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        /// <summary>
        /// 结果值的比例
        /// </summary>
        public static int ResultScale = 1;

        /// <summary>
        /// theta (度) 的比例
        /// </summary>
        public static int ThetaScale = 100;

        /// <summary>
        /// phi (度) 的比例
        /// </summary>
        public static int PhiScale = 100;

        /// <summary>
        /// 频率 (MHz) 的比例
        /// </summary>
        public static int FreqScale = 1000;

        /// <summary>
        /// 被测设备型号
        /// </summary>
        public static string DutModelName = string.Empty;

        /// <summary>
        /// 被测设备项目名称
        /// </summary>
        public static string DutProjectName = string.Empty;
    }
}
