/*
 * Reads and writes the application SQLite database by reflection. Each row class's public instance
 * fields become the column list and the class name becomes the table name, so Select and Insert
 * build their SQL from the model type alone. Every call opens its own connection through
 * SqliteHelper, which creates the database from App.sql when the file is missing, and disposes it
 * before returning. DateTime values are stored as text in t_test_results.TimeFormat and parsed
 * back with the same format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GARDENOR.TelriTro.Base.Model.App;
using Microsoft.Data.Sqlite;

namespace GARDENOR.TelriTro.Dao.App
{
    /// <summary>
    /// 应用数据库 (SQLite): 任务, 功能, 仪表, 测试报告及其关联文件.
    /// 每张表对应 Base.Model.App 中同名的类, 列为类的公共字段
    /// </summary>
    public static class AppService
    {
        /// <summary>
        /// 表结构与固定数据 (随程序发布在数据文件夹)
        /// </summary>
        public const string SchemaFile = "App.sql";

        private static string dbPath;

        /// <summary>
        /// 数据库文件, 默认为当前目录的 Component/TelriTro.db; 不存在时按表结构创建
        /// </summary>
        public static string DbPath
        {
            // The default is computed on every read, so changing Environment.CurrentDirectory
            // moves it until a path is set. Setting null restores the default.
            get { return dbPath ?? Path.Combine(Environment.CurrentDirectory, "Component", "TelriTro.db"); }
            set { dbPath = value; }
        }

        #region 任务, 功能, 仪表

        public static void TaskItemsInsert(t_task_items taskItem)
        {
            Insert(taskItem);
        }

        public static t_task_items QueryTaskItembyId(string id)
        {
            return SelectById<t_task_items>(id);
        }

        /// <param name="id">功能与仪表组合的ID (模板ID)</param>
        public static t_func_meter_links QueryFuncMeterLink(string id)
        {
            return SelectById<t_func_meter_links>(id);
        }

        public static t_meters QueryMeter(string id)
        {
            return SelectById<t_meters>(id);
        }

        public static t_functions QueryFunction(string id)
        {
            return SelectById<t_functions>(id);
        }

        #endregion

        #region 测试报告

        public static List<t_test_results> ResultTestsSelect()
        {
            // An empty where clause leaves "SELECT ... FROM t_test_results " with no filter, so
            // this returns every report.
            return Select<t_test_results>(string.Empty);
        }

        /// <summary>
        /// 按报告ID查询报告; 没有时为 null
        /// </summary>
        public static t_test_results TestResultsSelect(string id)
        {
            return SelectById<t_test_results>(id);
        }

        public static void TestResultsInsert(t_test_results testResults)
        {
            Insert(testResults);
        }

        public static void TestResultsDelect(string id)
        {
            Execute("DELETE FROM t_test_results WHERE id = @p0", id);
        }

        public static void ResultLinksInsert(t_result_links resultLinks)
        {
            Insert(resultLinks);
        }

        public static void ResultLinksDelectWithResultID(string resultId)
        {
            Execute("DELETE FROM t_result_links WHERE result_id = @p0", resultId);
        }

        #endregion

        private static SqliteConnection Open()
        {
            return SqliteHelper.Open(DbPath, SchemaFile);
        }

        private static void Execute(string sql, params object[] args)
        {
            using (SqliteConnection connection = Open())
            {
                SqliteHelper.Execute(connection, sql, args);
            }
        }

        private static T SelectById<T>(string id) where T : new()
        {
            // Returns null when no row matches. If several rows match, it returns the first one
            // SQLite yields.
            return Select<T>("WHERE id = @p0", id).FirstOrDefault();
        }

        private static List<T> Select<T>(string where, params object[] args) where T : new()
        {
            // Only instance fields are mapped, so the createTime property and the const TimeFormat
            // on t_test_results are skipped. The same array sets the column order and the reader
            // index, so column i always fills fields[i].
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);
            // The where text is inserted verbatim, and values must go through args as @p0 and so
            // on.
            string sql = string.Format("SELECT {0} FROM {1} {2}", string.Join(", ", fields.Select(f => f.Name)), typeof(T).Name, where);
            using (SqliteConnection connection = Open())
            {
                return SqliteHelper.Query(connection, sql, reader =>
                {
                    T row = new T();
                    for (int i = 0; i < fields.Length; i++)
                    {
                        // A NULL column leaves the field at its default, for example null for a
                        // DateTime? create_time.
                        if (reader.IsDBNull(i))
                            continue;
                        // A nullable field such as DateTime? is converted to its underlying type,
                        // because Convert.ChangeType cannot target Nullable. An int field receives
                        // SQLite's 64-bit integer narrowed to int.
                        Type type = Nullable.GetUnderlyingType(fields[i].FieldType) ?? fields[i].FieldType;
                        object value = type == typeof(DateTime)
                            ? DateTime.ParseExact(reader.GetString(i), t_test_results.TimeFormat, CultureInfo.InvariantCulture)
                            : Convert.ChangeType(reader.GetValue(i), type, CultureInfo.InvariantCulture);
                        fields[i].SetValue(row, value);
                    }
                    return row;
                }, args);
            }
        }

        private static void Insert<T>(T row)
        {
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);
            // Parameter names follow field order, matching CreateCommand. For t_meters this gives
            // INSERT INTO t_meters (id, name) VALUES (@p0, @p1).
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", typeof(T).Name,
                string.Join(", ", fields.Select(f => f.Name)), string.Join(", ", fields.Select((f, i) => "@p" + i)));
            // A filled DateTime? boxes as DateTime, so it matches the pattern and is written in
            // TimeFormat for Select to parse back. A null field is bound as SQL NULL.
            Execute(sql, fields.Select(f => f.GetValue(row) is DateTime time ? time.ToString(t_test_results.TimeFormat, CultureInfo.InvariantCulture) : f.GetValue(row)).ToArray());
        }
    }
}
