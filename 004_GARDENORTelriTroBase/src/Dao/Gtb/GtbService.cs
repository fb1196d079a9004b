/*
 * Wraps one SQLite .gtb result file in a connection that stays open for the object's lifetime,
 * with reads and writes on the meta, results, result_active and pathloss tables. Metadata is
 * stored as name/value text. SelectScale reads the scale entries so that ResultsSelect can divide
 * the stored integer frequency and angles, and the result columns, back to real units.
 * ResultsInsert multiplies by a scale the caller passes, so a round trip only matches when that
 * scale equals the one written in meta. Close or Dispose releases the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using Microsoft.Data.Sqlite;

namespace GARDENOR.TelriTro.Dao.Gtb
{
    /// <summary>
    /// 结果文件 (.gtb, SQLite): 元数据 meta, 结果 results, 有源结果 result_active, 路损 pathloss
    /// </summary>
    public class GtbService : IDisposable
    {
        /// <summary>
        /// 表结构 (随程序发布在 Data 文件夹)
        /// </summary>
        public const string SchemaFile = "Gtb.sql";

        /// <summary>
        /// Set by the constructor and shared by every query; Close sets it to null.
        /// </summary>
        private SqliteConnection connection;

        /// <summary>
        /// 空结果文件模板: 当前目录的 Component/test.gtb, 每个结果文件由它复制
        /// </summary>
        public static string TemplateFile => Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb");

        /// <summary>
        /// 打开结果文件 (须已存在)
        /// </summary>
        public GtbService(string gtbPath)
        {
            // Opens without a schema file, so the tables are the ones already in the file.
            connection = SqliteHelper.Open(gtbPath);
        }

        /// <summary>
        /// 按表结构创建空结果文件
        /// </summary>
        public static void CreateFile(string gtbPath)
        {
            // Opened with the schema only to create the file and its tables, then closed at once.
            // Callers then open it with the constructor.
            SqliteHelper.Open(gtbPath, SchemaFile).Dispose();
        }

        #region meta

        /// <summary>
        /// A NULL value comes back as null. GtbMetaModel.Load skips null or empty values, so the
        /// property keeps its default.
        /// </summary>
        public List<Meta> MetaSelect()
        {
            return SqliteHelper.Query(connection, "SELECT name, value FROM meta", r => new Meta { name = r.GetString(0), value = r.IsDBNull(1) ? null : r.GetString(1) });
        }

        public void MetaInsert(List<Meta> metas)
        {
            // Runs one insert per element, binding @p0 and @p1 from the array built for that
            // element.
            SqliteHelper.ExecuteEach(connection, "INSERT INTO meta (name, value) VALUES (@p0, @p1)", metas, m => new object[] { m.name, m.value });
        }

        public void MetaDeleteAll()
        {
            // Together with MetaInsert, this lets the whole metadata set be replaced.
            SqliteHelper.Execute(connection, "DELETE FROM meta");
        }

        /// <summary>
        /// 按名称更新一条元数据 (没有时插入)
        /// </summary>
        public void MetaUpdata(Meta meta)
        {
            // INSERT OR REPLACE replaces an existing row only when the new row conflicts with a
            // unique or primary key of meta; otherwise it adds a row.
            SqliteHelper.Execute(connection, "INSERT OR REPLACE INTO meta (name, value) VALUES (@p0, @p1)", meta.name, meta.value);
        }

        /// <summary>
        /// 测试结束时更新开始, 结束时间, 时长 (秒) 与文件类型
        /// </summary>
        public void MetaUpdate(int startTime, int endTime, int duration, int fileType)
        {
            // The keys are property names that MetaName converts, for example StartTime becomes
            // start_time. The file type is stored as its integer, matching how GetMeta writes
            // enums and how Load parses them.
            Dictionary<string, int> values = new Dictionary<string, int>
            {
                { nameof(GtbMetaModel.StartTime), startTime },
                { nameof(GtbMetaModel.EndTime), endTime },
                { nameof(GtbMetaModel.Duration), duration },
                { nameof(GtbMetaModel.FileType), fileType },
            };
            SqliteHelper.ExecuteEach(connection, "INSERT OR REPLACE INTO meta (name, value) VALUES (@p0, @p1)", values,
                v => new object[] { GtbMetaModel.MetaName(v.Key), v.Value.ToString() });
        }

        /// <summary>
        /// 元数据中的比例; 没有时为 1
        /// </summary>
        public ResultScale SelectScale()
        {
            // Load leaves missing scales at 0. Math.Max turns 0 or a negative value into 1, so the
            // divisions in ResultsSelect never divide by zero.
            GtbMetaModel model = GtbMetaModel.Load(MetaSelect());
            return new ResultScale
            {
                result = Math.Max(model.ResultScale, 1),
                theta = Math.Max(model.ThetaScale, 1),
                phi = Math.Max(model.PhiScale, 1),
                freq = Math.Max(model.FreqScale, 1),
            };
        }

        #endregion

        #region results

        /// <summary>
        /// 查询结果: where 为列名与存储值 (如 "freq" 为频率 * 频率比例), fields 为结果列 (默认 real, imaginary)
        /// </summary>
        /// <returns>(频率, 极化, theta, phi) - 结果</returns>
        public Dictionary<Tuple<double, Polar, double, double>, IQResult> ResultsSelect(Dictionary<string, int> where, List<string> fields = null)
        {
            fields = fields ?? new List<string> { "real", "imaginary" };
            // Meta is queried again on every call.
            ResultScale scale = SelectScale();
            // Only column names are spliced into the SQL, after passing through
            // SqliteHelper.Column; the where values are bound as parameters.
            string sql = "SELECT freq, polar, theta, phi" + string.Concat(fields.Select(f => ", " + SqliteHelper.Column(f))) + " FROM results";
            // A null or empty where returns every row. Parameter @pi pairs with the i-th value
            // because a Dictionary enumerates Keys and Values in the same order.
            if (where != null && where.Count > 0)
                sql += " WHERE " + string.Join(" AND ", where.Keys.Select((k, i) => SqliteHelper.Column(k) + " = @p" + i));
            List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>> rows = SqliteHelper.Query(connection, sql, r =>
            {
                // Stored integers are cast to double before dividing, to avoid integer division:
                // 1950500 / 1000 gives 1950.5.
                Tuple<double, Polar, double, double> key = new Tuple<double, Polar, double, double>((double)r.GetInt64(0) / scale.freq, (Polar)r.GetInt32(1), (double)r.GetInt64(2) / scale.theta, (double)r.GetInt64(3) / scale.phi);
                IQResult value = new IQResult();
                // Any field other than "imaginary" is written to real, so with more than two
                // fields the later ones overwrite real.
                for (int i = 0; i < fields.Count; i++)
                {
                    // A NULL column reads as 0; any other value is divided by the result scale.
                    double v = r.IsDBNull(4 + i) ? 0 : r.GetDouble(4 + i) / scale.result;
                    if (fields[i] == "imaginary") value.imaginary = v;
                    else value.real = v;
                }
                return new KeyValuePair<Tuple<double, Polar, double, double>, IQResult>(key, value);
            }, where == null ? new object[0] : where.Values.Cast<object>().ToArray());
            Dictionary<Tuple<double, Polar, double, double>, IQResult> results = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
            // The indexer keeps the last row for a repeated key instead of throwing.
            rows.ForEach(row => results[row.Key] = row.Value);
            return results;
        }

        /// <summary>
        /// 写入结果: 频率, 角度与结果列按比例存储
        /// </summary>
        public void ResultsInsert(List<Result> results, List<string> columnNames, ResultScale resultScale)
        {
            // @p0 to @p3 hold the key columns, and @p4 onward hold one value per column name, so
            // columnValue must have as many entries as columnNames.
            string sql = "INSERT INTO results (freq, polar, theta, phi" + string.Concat(columnNames.Select(c => ", " + SqliteHelper.Column(c)))
                + ") VALUES (@p0, @p1, @p2, @p3" + string.Concat(columnNames.Select((c, i) => ", @p" + (i + 4))) + ")";
            // Frequency and angles are scaled and rounded to int, using Math.Round's default
            // rounding to even: theta 22.5 with scale 100 becomes 2250. Result values are scaled
            // but not rounded.
            SqliteHelper.ExecuteEach(connection, sql, results, r => new object[]
                {
                    (int)Math.Round(r.freq * resultScale.freq), (int)r.polar, (int)Math.Round(r.theta * resultScale.theta), (int)Math.Round(r.phi * resultScale.phi)
                }.Concat(r.columnValue.Select(v => (object)(v * resultScale.result))).ToArray());
        }

        public void ResultActiveInsert(List<ActiveResultModel> results)
        {
            // Unlike results, frequency and angles are stored unscaled; only polar is converted to
            // its integer.
            SqliteHelper.ExecuteEach(connection, "INSERT INTO result_active (direction, rb_freq, polar, theta, phi, meter_raw_data, meter_reading, meter_att, test_result, power_rev)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", results,
                r => new object[] { r.direction, r.rbFreq, (int)r.polar, r.thetaAngle, r.phiAngle, r.meterRawData, r.meterReading, r.meterAtt, r.testResult, r.powerRev });
        }

        #endregion

        #region pathloss

        public void PathLossDelete()
        {
            SqliteHelper.Execute(connection, "DELETE FROM pathloss");
        }

        public bool PathLossInsert(List<PathLoss> pathLosses)
        {
            // A null list returns false without touching the file.
            if (pathLosses == null)
                return false;
            try
            {
                SqliteHelper.ExecuteEach(connection, "INSERT INTO pathloss (freq, mode, theta, phi) VALUES (@p0, @p1, @p2, @p3)", pathLosses,
                    p => new object[] { p.freq, (int)p.mode, p.theta, p.phi });
                return true;
            }
            catch (SqliteException)
            {
                // Only SqliteException is turned into false; any other exception propagates.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// 关闭文件 (可重复调用)
        /// </summary>
        public void Close()
        {
            connection?.Dispose();
            // Setting the field to null makes a second Close a no-op through ?.
            connection = null;
        }

        public void Dispose()
        {
            // Lets using blocks close the file.
            Close();
        }
    }
}
