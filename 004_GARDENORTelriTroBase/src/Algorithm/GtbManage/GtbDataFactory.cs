using GARDENOR.TelriTro.Algorithm.Model;

namespace GARDENOR.TelriTro.Algorithm.GtbManage
{
    /// <summary>
    /// 读结果文件
    /// </summary>
    public static class GtbDataFactory
    {
        /// <param name="gtbPath">结果文件</param>
        /// <param name="loadResults">是否读入全部结果</param>
        public static GtbDataModel CreateInstance(string gtbPath, bool loadResults = true)
        {
            return new GtbDataModel(gtbPath, loadResults);
        }
    }

    /// <summary>
    /// GPRS 单探头结果文件
    /// </summary>
    public class GtbDataGprsSiso : GtbDataModel
    {
        public GtbDataGprsSiso(string gtbPath, bool loadResults) : base(gtbPath, loadResults)
        {
        }
    }

    /// <summary>
    /// EGPRS 单探头结果文件
    /// </summary>
    public class GtbDataEgprsSiso : GtbDataModel
    {
        public GtbDataEgprsSiso(string gtbPath, bool loadResults) : base(gtbPath, loadResults)
        {
        }
    }

    /// <summary>
    /// 经典蓝牙单探头结果文件
    /// </summary>
    public class GtbDataBtClassicSiso : GtbDataModel
    {
        public GtbDataBtClassicSiso(string gtbPath, bool loadResults) : base(gtbPath, loadResults)
        {
        }
    }

    /// <summary>
    /// 5G NR FR1 SA 单探头结果文件
    /// </summary>
    public class GtbDataFR1Sa : GtbDataModel
    {
        public GtbDataFR1Sa(string gtbPath, bool loadResults) : base(gtbPath, loadResults)
        {
        }
    }

    /// <summary>
    /// 5G NR FR1 NSA 单探头结果文件
    /// </summary>
    public class GtbDataFR1Nsa : GtbDataModel
    {
        public GtbDataFR1Nsa(string gtbPath, bool loadResults) : base(gtbPath, loadResults)
        {
        }
    }
}
