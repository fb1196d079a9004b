/*
 * Computes key values for one active TRP or TIS result. It drops the Total-polarization entries,
 * sums the remaining polarizations for each angle pair in linear units, averages those sums with
 * sin weights, and converts the average and the peak back to log units. KeyData receives one
 * entry, and ReturnInfo carries either success or an error code.
 */
using System;
using System.Linq;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.KeyValue.ResultModel;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.Algorithm
{
    /// <summary>
    /// 关键值计算
    /// </summary>
    public static class AlgService
    {
        /// <summary>
        /// 有源结果 (一个频率, 结果实部为各极化的 EIRP/EIS, dBm) 的关键值:
        /// TRP 为各点 EIRP (两极化之和) 按 sin(theta) 加权的平均, TIS 为各点 EIS 倒数 (两极化之和) 加权平均的倒数;
        /// 另有最大 EIRP 或最小 EIS
        /// </summary>
        public static ReturnInfo CalcKeyValue(GtbDataModel data, out KeyData keyData)
        {
            // Assigned first because it is an out parameter, so either early return hands the
            // caller an empty KeyData.
            keyData = new KeyData();
            string target = data.MetaModel.ActiveTestTarget;
            if (target != "TRP" && target != "TIS")
                return new ReturnInfo(false, 400004, "Not an active result file");
            // A null ResultSet becomes null here through ?., and the next check treats that the
            // same as an empty list.
            var results = data.ResultModel.ResultSet?.Where(r => r.Key.Item2 != Polar.Total).ToList();
            if (results == null || results.Count == 0)
                return new ReturnInfo(false, 300000, "No result data");

            bool isTis = target == "TIS";
            // 每个角度: 两极化的线性功率之和 (TIS 为倒数之和)
            var points = results.GroupBy(r => Tuple.Create(r.Key.Item3, r.Key.Item4))
                .Select(g => new
                {
                    weight = Math.Sin(Utils.DegreeToRadian(g.Key.Item1)),
                    power = g.Sum(r => isTis ? 1 / Utils.LogToReal(r.Value.real) : Utils.LogToReal(r.Value.real)),
                }).ToList();
            double weightSum = points.Sum(p => p.weight);
            // Uses the plain mean when the weights add up to about zero. With points at 0 and 90
            // degrees the weights are 0 and 1, so the result is the 90-degree point's power.
            double average = weightSum > Utils.Epsilon ? points.Sum(p => p.weight * p.power) / weightSum : points.Average(p => p.power);
            // For TIS the largest reciprocal sum belongs to the point with the lowest EIS.
            double peak = points.Max(p => p.power);

            keyData.DataModelList.Add(new ActiveKeyValueResultModel
            {
                freq = results[0].Key.Item1,
                target = target,
                totalValue = isTis ? -Utils.RealToLog(average) : Utils.RealToLog(average),
                peakValue = isTis ? -Utils.RealToLog(peak) : Utils.RealToLog(peak),
            });
            return new ReturnInfo();
        }
    }
}
