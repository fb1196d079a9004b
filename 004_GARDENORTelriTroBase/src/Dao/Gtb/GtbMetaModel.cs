using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GARDENOR.TelriTro.Base.Model;

namespace GARDENOR.TelriTro.Dao.Gtb
{
    /// <summary>
    /// 结果文件类型: 技术的基础码 + 第 0 位 加载无源方向图 + 第 1 位 TIS (+ 第 2 位 子类型, 如 WiFi Station, NR)
    /// (各测试文件的不同写法是同一类型的别名)
    /// </summary>
    public enum GtbFileType
    {
        /// <summary>
        /// LTE: 8193 不加载, 8194 加载
        /// </summary>
        TRP = 0x2001,
        TIS = 0x2002,

        /// <summary>
        /// WiFi
        /// </summary>
        TRP_COMP = 0x3001,
        TRP_LOADED = 0x3002,
        TIS_COMP = 0x3003,
        TIS_LOADED = 0x3004,

        /// <summary>
        /// 经典蓝牙
        /// </summary>
        Active_None = 0x4001,
        Active_Load = 0x4002,
        Active_Mask = 0x4003,
        Active_Mask_Load = 0x4004,

        /// <summary>
        /// LTE MIMO
        /// </summary>
        MIMO_FILE_TYPE = 0x5001,

        /// <summary>
        /// GSM, GPRS, EGPRS, CDMA2000: 有源报告
        /// </summary>
        activeReport = 0xA001,
        ACTIVE = activeReport,
        Actvie = activeReport,
        GtbCalibrate = activeReport,

        /// <summary>
        /// GSM, GPRS, EGPRS, CDMA2000: 加载无源方向图的有源报告
        /// </summary>
        activeRelevanceReport = 0xA002,
        ACTIVE_RELEVANCE = activeRelevanceReport,
        Relevance = activeRelevanceReport,
        GtbRelevance = activeRelevanceReport,
    }

    /// <summary>
    /// 结果文件的元数据: 每个属性为一条 meta, 名称为属性名的小写下划线形式 (FreqScale -> freq_scale)
    /// </summary>
    public class GtbMetaModel
    {
        public string Instrument { get; set; }
        public string FunctionId { get; set; }
        public string FunctionName { get; set; }

        /// <summary>
        /// 开始时间 (Unix 秒)
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }

        /// <summary>
        /// 时长 (秒)
        /// </summary>
        public string Duration { get; set; }
        public string Description { get; set; }
        public int ResultScale { get; set; }
        public int ThetaScale { get; set; }
        public int PhiScale { get; set; }
        public int FreqScale { get; set; }

        /// <summary>
        /// 模板文本
        /// </summary>
        public string Template { get; set; }
        public string TemplateId { get; set; }
        public string TemplateTestType { get; set; }
        public string ModelName { get; set; }
        public string ProjectName { get; set; }

        /// <summary>
        /// 关键值 (JSON)
        /// </summary>
        public string KeyValue { get; set; }

        /// <summary>
        /// 加载的无源报告的模板文本
        /// </summary>
        public string ActiveRelevanceTemplate { get; set; }

        /// <summary>
        /// "TRP" 或 "TIS"
        /// </summary>
        public string ActiveTestTarget { get; set; }
        public GtbFileType FileType { get; set; }

        /// <summary>
        /// 全部元数据
        /// </summary>
        public List<Meta> GetMeta()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new Meta { name = MetaName(p.Name), value = Convert.ToString(p.PropertyType.IsEnum ? (int)p.GetValue(this) : p.GetValue(this)) ?? string.Empty })
                .ToList();
        }

        /// <summary>
        /// 由元数据读出 (没有的元数据取默认值)
        /// </summary>
        public static GtbMetaModel Load(List<Meta> metas)
        {
            GtbMetaModel model = new GtbMetaModel();
            foreach (PropertyInfo property in typeof(GtbMetaModel).GetProperties())
            {
                string value = metas.FirstOrDefault(m => m.name == MetaName(property.Name))?.value;
                if (string.IsNullOrEmpty(value))
                    continue;
                if (property.PropertyType == typeof(string))
                    property.SetValue(model, value);
                else if (property.PropertyType.IsEnum)
                    property.SetValue(model, Enum.ToObject(property.PropertyType, int.Parse(value)));
                else
                    property.SetValue(model, int.Parse(value));
            }
            return model;
        }

        /// <summary>
        /// 属性名对应的元数据名: FreqScale -> freq_scale
        /// </summary>
        public static string MetaName(string propertyName)
        {
            return Regex.Replace(propertyName, "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();
        }
    }

    public class GtbGsmSisoMetaModel : GtbMetaModel
    {
    }

    public class GtbGprsSisoMetaModel : GtbMetaModel
    {
    }

    public class GtbEgprsSisoMetaModel : GtbMetaModel
    {
    }

    public class GtbCdma2kSisoMetaModel : GtbMetaModel
    {
    }

    public class GtbLteSisoMetaModel : GtbMetaModel
    {
    }

    public class GtbWifiSisoMetaModel : GtbMetaModel
    {
        /// <summary>
        /// "AccessPoint" 或 "Station"
        /// </summary>
        public string OperationMode { get; set; }
    }

    public class GtbBtSisoMetaModel : GtbMetaModel
    {
    }

    public class GtbNsaSisoMetaModel : GtbMetaModel
    {
    }

    public class GtbSASisoMetaModel : GtbMetaModel
    {
    }

    public class GtbLteMimoMetaModel : GtbMetaModel
    {
        /// <summary>
        /// 逆矩阵信息 (JSON)
        /// </summary>
        public string InverseMatrixInfo { get; set; }
    }
}
