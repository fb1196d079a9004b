/*
 * Computes the key parameters for every frequency of a GTB data set and caches them as JSON in the
 * metadata's KeyValue string. If the cache is empty, the code queries the real and imaginary
 * results for each template frequency and runs the key value algorithm on them. It then gathers
 * every model, serializes the list, and stores it both in memory and through MetaUpdata under
 * "key_value". Later calls only deserialize that cached JSON as a list of T.
 */
using GARDENOR.TelriTro.Algorithm;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Base;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.Common
{
    public class KeyValueDataHelper
    {
        /// <summary>
        /// 获取所有频点的key参数
        /// </summary>
        public static bool TryCalcKeyValue<T>(GtbService gtbService, GtbDataModel gtbData, out List<IResultModel> dataList) where T: IResultModel
        {
            dataList = new List<IResultModel>();

            var data = gtbData.MetaModel.KeyValue;

            try
            {
                // An empty or null cache means the key values have not yet been computed for this
                // data set.
                if (string.IsNullOrEmpty(data))
                {
                    foreach (var freq in gtbData.TemplateModel.Freqs)
                    {
                        Dictionary<string, int> where = new Dictionary<string, int>();
                        where.Add("freq", (int)Math.Round(freq * gtbData.MetaModel.FreqScale));

                        List<string> fields = new List<string>() { "real", "imaginary" };
                        // Each pass overwrites ResultSet on the shared gtbData before passing it
                        // on, so after the loop ResultSet holds the last frequency's rows.
                        gtbData.ResultModel.ResultSet = gtbService.ResultsSelect(where, fields);

                        KeyData keyValue = new KeyData();
                        var retInfo = AlgService.CalcKeyValue(gtbData, out keyValue);
                        if (retInfo.isOK)
                        {
                            dataList.AddRange(keyValue.DataModelList);
                        }
                        else
                        {
                            // A failure on any frequency stops the loop and leaves dataList partly
                            // filled, and nothing is cached.
                            return false;
                        }
                    }

                    // The cache is written only after every frequency has succeeded.
                    data = JsonConvert.SerializeObject(dataList);
                    gtbData.MetaModel.KeyValue = data;
                    gtbService.MetaUpdata(new Meta() {name="key_value",value=data });
                }
                else
                {
                    // In the cached path, T must match the shape of the stored JSON; T is not used
                    // when computing.
                    var listTemp = JsonConvert.DeserializeObject<List<T>>(data);
                    foreach (var item in listTemp)
                    {
                        dataList.Add(item);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged to file only and reported as false.
                LogHelper.Test(LogLevel.Error, ex.ToString(), LogDisplay.File);
                return false;
            }
            
        }
    }
}
