/*
 * Wraps Microsoft.Data.Sqlite for both the result files and the application database. Open creates
 * a missing database from a schema script. Execute and Query bind positional arguments as @p0, @p1
 * and so on, and ExecuteEach runs a batch of rows in one transaction. Callers own the connection
 * Open returns and must dispose it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GARDENOR.TelriTro.Base.Common;
using Microsoft.Data.Sqlite;

namespace GARDENOR.TelriTro.Dao
{
    /// <summary>
    /// SQLite 访问: 结果文件 (.gtb) 与应用数据库共用
    /// </summary>
    internal static class SqliteHelper
    {
        /// <summary>
        /// 打开数据库; 文件不存在时按数据文件夹中的表结构 schemaFile 创建
        /// </summary>
        public static SqliteConnection Open(string path, string schemaFile = null)
        {
            // A file is created only when a schema is given. Without one, a missing file makes
            // Open throw, because ReadWrite mode does not create files.
            bool create = schemaFile != null && !File.Exists(path);
            if (create)
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // With pooling off, disposing the connection closes the file handle instead of
            // returning it to a pool.
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false,
            }.ToString());
            connection.Open();
            if (create)
                Execute(connection, File.ReadAllText(Path.Combine(GlobalConfig.DataFolder, schemaFile)));
            return connection;
        }

        /// <summary>
        /// 执行语句, 参数依次为 @p0, @p1 ...
        /// </summary>
        public static int Execute(SqliteConnection connection, string sql, params object[] args)
        {
            using (SqliteCommand command = CreateCommand(connection, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在一个事务中对每一项执行语句
        /// 事务在 finally 中执行: 取消测试时的线程中止 (Abort) 推迟到事务结束之后, 文件中是全部行或没有一行
        /// </summary>
        public static void ExecuteEach<T>(SqliteConnection connection, string sql, IEnumerable<T> items, Func<T, object[]> args)
        {
            try { }
            finally
            {
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    foreach (T item in items)
                    {
                        Execute(connection, sql, args(item));
                    }
                    // Commit comes after the last row. If any row throws, the transaction is
                    // disposed without commit and every row in the batch rolls back.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// 查询, 每行由 read 转为对象
        /// </summary>
        public static List<T> Query<T>(SqliteConnection connection, string sql, Func<SqliteDataReader, T> read, params object[] args)
        {
            List<T> rows = new List<T>();
            using (SqliteCommand command = CreateCommand(connection, sql, args))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(read(reader));
                }
            }
            return rows;
        }

        /// <summary>
        /// 列名 (加引号)
        /// </summary>
        public static string Column(string name)
        {
            // Embedded quotes are doubled, so a"b becomes "a""b".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, object[] args)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                // A null argument is bound as DBNull.Value, so it reaches SQL as NULL.
                command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
