/*
 * Runs the LTE, WiFi and BT templates through QueueRunner on the station that SisoStation sets up
 * with two meters. Each test instance first writes passive.gtb and registers it as "passive".
 * AssertReports then checks the report rows, metadata, results, active rows, path loss and link
 * rows. The failure tests cover a DUT that does not join, a path loss table that does not cover
 * the template, and a cancel during the run; each expects exit code 1 and no leftover reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GARDENOR.TelriTro.Algorithm.FileOperation;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW500;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.Station;
using GARDENOR.TelriTro.TestProcess.Service;
using InstrumentStandIn;
using Microsoft.Data.Sqlite;
using GARDENOR.TelriTro.Tests.Station;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Siso
{
    /// <summary>
    /// DisableParallelization makes xUnit run this collection alone, not alongside other
    /// collections.
    /// </summary>
    [CollectionDefinition("Siso", DisableParallelization = true)]
    public class SisoCollection
    {
    }

    /// <summary>
    /// LTE, WiFi, BT 单探头有源测试: 模板经启动程序的运行路径 (QueueRunner, TestTaskService) 对替身仪器运行.
    /// 当前目录, 应用数据库与设置都换成临时的, 不与其他测试并行
    /// </summary>
    [Collection("Siso")]
    public class SisoRunTests : SisoStation
    {
        /// <summary>
        /// The two meters are passed as (device ID, name) pairs.
        /// </summary>
        public SisoRunTests() : base(Tuple.Create(CMW500.DeviceID, "R&S CMW500"), Tuple.Create(CMW270Base.DeviceID, "R&S CMW270"))
        {
            // xUnit builds a new instance per test, so each test gets its own passive report in
            // its own folder.
            CreatePassiveReport();
        }

        /// <summary>
        /// 无源报告 passive.gtb (如无源测试所存, 并登记在应用数据库): theta 90, phi 0 与 180, 两个极化的增益 0 dB 或 -6 dB,
        /// 及合成极化 (加载的结果不含合成极化)
        /// </summary>
        private static void CreatePassiveReport()
        {
            // The same string serves as the template frequency and, through FreqChg, as the
            // frequencies the rows are generated for.
            const string frequency = "1950,2140,2412,2441,5180";
            // Six rows for each of the 5 frequencies gives 30 rows. Magnitude 1 is 0 dB and
            // magnitude 0.5, whether real or imaginary, is about -6 dB; the Total rows at
            // magnitude 1.1 are the ones left out on load.
            CreatePassiveReport("passive.gtb", frequency, FreqChgHelper.FreqChg(frequency), freq => new[]
            {
                new Result { freq = freq, polar = Polar.Theta, theta = 90, phi = 0, columnValue = new List<double> { 1, 0 } },
                new Result { freq = freq, polar = Polar.Phi, theta = 90, phi = 0, columnValue = new List<double> { 0.5, 0 } },
                new Result { freq = freq, polar = Polar.Theta, theta = 90, phi = 180, columnValue = new List<double> { 0, 0.5 } },
                new Result { freq = freq, polar = Polar.Phi, theta = 90, phi = 180, columnValue = new List<double> { 0, 1 } },
                new Result { freq = freq, polar = Polar.Total, theta = 90, phi = 0, columnValue = new List<double> { 1.1, 0 } },
                new Result { freq = freq, polar = Polar.Total, theta = 90, phi = 180, columnValue = new List<double> { 0, 1.1 } },
            });
        }

        /// <summary>
        /// 运行模板 (Siso 文件夹中的文件, 可替换其中的文本), 异常时依次回答 answers; 返回退出码与打印
        /// </summary>
        private static Tuple<int, string> Run(string template, string answers = "", TextWriter output = null, string from = null, string to = null)
        {
            Operator screen = new Operator(answers);
            // Printed text comes from screen unless the caller passes its own writer.
            output = output ?? screen;
            string content = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Siso", template));
            // Replace changes every occurrence, for example "ssid: TelriTro" to "ssid: Elsewhere".
            int code = new QueueRunner(screen.Input, output).Run(StationRunTests.NewParas(from == null ? content : content.Replace(from, to)));
            screen.Input.End();
            return Tuple.Create(code, output.ToString());
        }

        private static List<object[]> Query(string db, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + db))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                List<object[]> rows = new List<object[]>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        // GetValues fills one array slot per column.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }

        /// <summary>
        /// 测试的报告 (除无源报告)
        /// </summary>
        private static List<t_test_results> Reports(string templateId)
        {
            // The name prefix excludes passive.gtb, and ordering by name puts TIS before TRP.
            return AppService.ResultTestsSelect().Where(r => r.name.StartsWith(templateId)).OrderBy(r => r.name).ToList();
        }

        /// <summary>
        /// 运行成功: 每点一个原始数据; TRP, TIS 各一个完成的报告与结果文件 (元数据, 结果, 路损; 加载时一个有源行 = 读数 - 外部衰减);
        /// 结果中 TRP 的最大与 TIS 的最小为测量点的值; 各文件有自己的类型与关键值; 加载时 (linkType 非 0) 无源报告复制到各方向并登记
        /// </summary>
        private static void AssertReports(Tuple<int, string> run, string templateId, double trp, double tis, GtbFileType trpType, GtbFileType tisType, int rows, int linkType)
        {
            Assert.True(run.Item1 == 0, run.Item2);
            // Exactly two printed lines must contain " MHz ".
            Assert.Equal(2, run.Item2.Split('\n').Count(l => l.Contains(" MHz ")));
            List<t_test_results> reports = Reports(templateId);
            // Takes 3 characters starting 7 from the end; for example, "x_TIS.gtb" gives "TIS".
            Assert.Equal(new[] { "TIS", "TRP" }, reports.Select(r => r.name.Substring(r.name.Length - 7, 3)));
            foreach (t_test_results report in reports)
            {
                bool isTrp = report.name.EndsWith("TRP.gtb");
                string file = Path.Combine(report.path, report.name);
                Assert.Equal(2, report.state);
                using (GtbService gtb = new GtbService(file))
                {
                    // Metadata rows become a name→value dictionary; a duplicate name would throw.
                    Dictionary<string, string> meta = gtb.MetaSelect().ToDictionary(m => m.name, m => m.value);
                    Assert.Equal(templateId, meta["template_id"]);
                    Assert.Equal(isTrp ? "TRP" : "TIS", meta["active_test_target"]);
                    List<double> results = gtb.ResultsSelect(null).Values.Select(v => v.real).ToList();
                    Assert.Equal(rows, results.Count);
                    // TRP is checked against the maximum result and TIS against the minimum, to 6
                    // decimal places.
                    Assert.Equal(isTrp ? trp : tis, isTrp ? results.Max() : results.Min(), 6);
                    // file_type is stored as the decimal text of the enum's integer value.
                    Assert.Equal(((int)(isTrp ? trpType : tisType)).ToString(), meta["file_type"]);
                    Assert.Contains("totalValue", meta["key_value"]);
                }
                // 有源行只随加载的方向图写入
                List<object[]> active = Query(file, "SELECT direction, test_result FROM result_active");
                // There is one active row when linkType is nonzero and none otherwise.
                Assert.Equal(linkType == 0 ? 0 : 1, active.Count);
                active.ForEach(a => Assert.Equal(isTrp ? "TX" : "RX", a[0]));
                active.ForEach(a => Assert.Equal(isTrp ? trp : tis, (double)a[1], 6));
                Assert.NotEmpty(Query(file, "SELECT * FROM pathloss"));
            }
            List<object[]> links = Query(AppService.DbPath, "SELECT result_id, type, path, name FROM t_result_links");
            // Only links whose result_id belongs to these reports are counted: one per report when
            // loaded, none otherwise.
            Assert.Equal(linkType == 0 ? 0 : 2, links.Count(l => reports.Any(r => r.id == (string)l[0])));
            foreach (object[] link in links.Where(l => reports.Any(r => r.id == (string)l[0])))
            {
                // type is read back as long.
                Assert.Equal(linkType, (long)link[1]);
                Assert.True(File.Exists(Path.Combine((string)link[2], (string)link[3])));
            }
        }

        [Fact]
        public void LteSisoRunsEndToEnd()
        {
            // EIRP 21.3 dBm; EIS: 替身在 RS EPRE 低于 -100 dBm/15kHz 时误块, 灵敏度为全带宽功率 -72 dBm; 加减上下行衰减
            AssertReports(Run("LteSiso.yaml"), "002002001", 21.3 - 1, -72 + 2, (GtbFileType)8194, (GtbFileType)8194, 4, 2);
        }

        [Fact]
        public void WifiApAndStaRunEndToEnd()
        {
            // AP: EIRP 为 ACK 功率 12.5 dBm; EIS 从 -60 dBm 以 5 dB 降到丢包 (-90), 回 -85 后以 0.5 dB 回升, 取 -84.5 + 0.25
            AssertReports(Run("WifiAp.yaml"), "013002001", 12.5 - 2, -84.25 + 1, GtbFileType.TRP_LOADED, GtbFileType.TIS_LOADED, 4, 11);
            // STA: EIRP 为 DSSS 调制测量 16.5 dBm; 文件类型加 STA 位
            AssertReports(Run("WifiSta.yaml"), "014002001", 16.5 - 2, -84.25 + 1, GtbFileType.TRP_COMP + 4, GtbFileType.TIS_COMP + 4, 1, 0);
            // The operation_mode metadata comes from the first report of each id, which is the TIS
            // report after ordering.
            Assert.Equal(new[] { "AccessPoint", "Station" }, new[] { "013002001", "014002001" }.Select(id =>
            {
                using (GtbService gtb = new GtbService(Path.Combine(Reports(id)[0].path, Reports(id)[0].name)))
                    return gtb.MetaSelect().Find(m => m.name == "operation_mode").value;
            }));
        }

        [Fact]
        public void BtSisoRunsEndToEnd()
        {
            // EIRP 5.2 dBm; EIS: 低于 -90 dBm 误码, 细搜以 0.5 dB 下降到第一个误码电平 -90.5
            AssertReports(Run("BtSiso.yaml"), "011002001", 5.2 - 2, -90.5 + 1, GtbFileType.Active_Load, GtbFileType.Active_Mask_Load, 4, 10);
        }

        [Fact]
        public void WifiDutThatDoesNotJoinIsRetriedThenCanceled()
        {
            // DUT 只加入 TelriTro: 网络名不同时连不上, 重试一次后取消; 报告行与结果文件夹都删除
            Tuple<int, string> run = Run("WifiAp.yaml", "r\nc\n", from: "ssid: TelriTro", to: "ssid: Elsewhere");
            Assert.Equal(1, run.Item1);
            // Two failures are printed: the first attempt and the retry.
            Assert.Equal(2, Regex.Matches(run.Item2, "error 0: ConnectDUT Failing:IDLE").Count);
            Assert.Empty(Reports("013002001"));
            // GetFileSystemEntries throws if the folder is missing, so the folder must still exist
            // but be empty.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine("Result", "WifiApSiso")));
        }

        [Fact]
        public void PathLossTableThatDoesNotCoverTheTemplateStopsTheCheck()
        {
            // 路损表只校准到 1000 MHz: 测试在检查时失败, 不运行也不写结果
            Directory.CreateDirectory("Data");
            // The table has rows only for 800 and 1000 MHz, for both TRP and TIS.
            File.WriteAllText(Path.Combine("Data", VnaLoss.TableFile), "TRP,800,30,30\nTRP,1000,31,31\nTIS,800,30,30\nTIS,1000,31,31\n");
            // Dispose restores the previous DataFolder.
            GlobalConfig.DataFolder = Path.Combine(Environment.CurrentDirectory, "Data");
            Tuple<int, string> run = Run("BtSiso.yaml");
            Assert.Equal(1, run.Item1);
            Assert.Contains("not started: 300003", run.Item2);
            // The Result folder is never created.
            Assert.False(Directory.Exists("Result"));
        }

        [Fact]
        public async Task CancelDuringTheRunRemovesTheReports()
        {
            // 第一个点测完后取消 (中止测试线程): 测试以取消结束, 报告行与结果文件夹都删除
            StringWriter text = new StringWriter();
            // Run writes from a background task while the test polls, so writes are synchronised.
            TextWriter output = TextWriter.Synchronized(text);
            // The synchronised wrapper's methods lock on the wrapper itself, so locking output
            // keeps each read from overlapping a write.
            Func<string> printed = () => { lock (output) return text.ToString(); };
            // Running the queue on another task lets the test cancel while it is still running.
            Task<Tuple<int, string>> run = Task.Run(() => Run("LteSiso.yaml", output: output));
            // Waits up to 60000 ms for the first measured point to be printed.
            Assert.True(SpinWait.SpinUntil(() => printed().Contains(" MHz "), 60000));
            // The test ID comes from the first "test <id> " in the output.
            Assert.True(TestTaskService.Factory.CancelTest(Regex.Match(printed(), @"test (\w+) ").Groups[1].Value).isOK);
            Assert.Equal(1, (await run).Item1);
            // Only the first point was measured before the cancel.
            Assert.Single(printed().Split('\n'), l => l.Contains(" MHz "));
            Assert.Empty(Reports("002002001"));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine("Result", "LteSiso")));
        }
    }
}
