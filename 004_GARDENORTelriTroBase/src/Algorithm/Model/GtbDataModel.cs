using System;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.Algorithm.Model
{
    /// <summary>
    /// 结果文件 (.gtb) 的内容: 元数据, 模板中的频率, 结果
    /// </summary>
    public class GtbDataModel
    {
        public GtbMetaModel MetaModel { get; }

        public GtbTemplateModel TemplateModel { get; }

        public GtbResultModel ResultModel { get; } = new GtbResultModel();

        /// <summary>
        /// 读结果文件
        /// </summary>
        /// <param name="gtbPath">结果文件</param>
        /// <param name="loadResults">是否读入全部结果</param>
        public GtbDataModel(string gtbPath, bool loadResults = true)
        {
            using (GtbService service = new GtbService(gtbPath))
            {
                MetaModel = GtbMetaModel.Load(service.MetaSelect());
                TemplateModel = new GtbTemplateModel { Freqs = GetFreqs(MetaModel) };
                if (loadResults)
                    ResultModel.ResultSet = service.ResultsSelect(null);
            }
        }

        /// <summary>
        /// 元数据模型的全部元数据
        /// </summary>
        public static List<Meta> InitMeta(GtbMetaModel metaModel)
        {
            return metaModel.GetMeta();
        }

        /// <summary>
        /// 模板中的测试频率: 有源模板为本文件方向 (TRP: Tx, TIS: Rx) 的启用频点, 无源模板为 modeFreq.frequency
        /// </summary>
        private static List<double> GetFreqs(GtbMetaModel meta)
        {
            if (string.IsNullOrWhiteSpace(meta.Template))
                return new List<double>();
            KeyActivePoints keyActivePoints = YamlHelper.Deserializer<ActiveTemplate>(meta.Template)?.publicPart?.keyActivePoints;
            if (keyActivePoints?.freqPoints != null)
            {
                string direction = meta.ActiveTestTarget == "TIS" ? "Rx" : "Tx";
                return keyActivePoints.freqPoints.Where(p => p.isEnabled && p.rb.HasValue && string.Equals(p.direction, direction, StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.rb.Value).Distinct().ToList();
            }
            return FreqChgHelper.FreqChg(YamlHelper.DeserializerParam<TemplateParam>(meta.Template)?.modeFreq?.frequency);
        }

        /// <summary>
        /// 有源模板中读频点的部分
        /// </summary>
        private class ActiveTemplate
        {
            public SisoPublicPart publicPart;
        }
    }

    /// <summary>
    /// 结果文件的模板信息
    /// </summary>
    public class GtbTemplateModel
    {
        /// <summary>
        /// 测试频率 (MHz)
        /// </summary>
        public List<double> Freqs;
    }

    /// <summary>
    /// 结果文件的结果
    /// </summary>
    public class GtbResultModel
    {
        /// <summary>
        /// (频率, 极化, theta, phi) - 结果
        /// </summary>
        public Dictionary<Tuple<double, Polar, double, double>, IQResult> ResultSet;
    }

    /// <summary>
    /// 方向图各点的幅度
    /// </summary>
    public class GridTestData
    {
        /// <summary>
        /// (频率, 极化, theta, phi) - 幅度 (dB)
        /// </summary>
        public Dictionary<Tuple<double, Polar, double, double>, double> resultSetAmplitude = new Dictionary<Tuple<double, Polar, double, double>, double>();
    }

    /// <summary>
    /// 关键值 (序列化为 JSON 存入结果文件的 key_value)
    /// </summary>
    public interface IResultModel
    {
    }

    /// <summary>
    /// 一个频率的关键值
    /// </summary>
    public class KeyData
    {
        public List<IResultModel> DataModelList = new List<IResultModel>();
    }
}
