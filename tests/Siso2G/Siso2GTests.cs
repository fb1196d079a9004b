using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8821C;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW500;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.Station;
using GARDENOR.TelriTro.TestProcess.Gsm;
using GARDENOR.TelriTro.TestProcess.Service;
using InstrumentStandIn;
using Microsoft.Data.Sqlite;
using GARDENOR.TelriTro.Tests.Siso;
using GARDENOR.TelriTro.Tests.Station;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Siso2G
{
    /// <summary>
    /// GSM, GPRS, EGPRS, CDMA2000 有源测试: 模板 (Siso2G/*.yaml) 经测试队列在替身仪器与暗室设备上运行,
    /// 结果关联无源报告 Passive/Passive.gtb (800, 1000, 1800 MHz; theta 90, phi 0 与 180).
    /// 改设置, 当前目录与测试队列: 与其他单探头运行测试同在不并行的 "Siso" 集合
    /// </summary>
    [Collection("Siso")]
    public class Siso2GTests : SisoStation
    {
        /// <summary>
        /// The base class gets both meter device ids with their display names. The passive report's
        /// four directions at theta 90 are the four full-sphere results that each active report is
        /// later expected to hold.
        /// </summary>
        public Siso2GTests() : base(Tuple.Create(CMW500.DeviceID, "R&S CMW500"), Tuple.Create(Anritsu8821C.DeviceID, "Anritsu MT8821C"))
        {
            // 无源测试的报告: 登记在应用数据库中
            CreatePassiveReport("Passive/Passive.gtb", "800-1800:200", new[] { 800.0, 1000.0, 1800.0 }, f => new[]
            {
                new Result { freq = f, polar = Polar.Theta, theta = 90, phi = 0, columnValue = new List<double> { 0.5, 0 } },
                new Result { freq = f, polar = Polar.Phi, theta = 90, phi = 0, columnValue = new List<double> { 0.1, 0 } },
                new Result { freq = f, polar = Polar.Theta, theta = 90, phi = 180, columnValue = new List<double> { 0.25, 0 } },
                new Result { freq = f, polar = Polar.Phi, theta = 90, phi = 180, columnValue = new List<double> { 0.5, 0 } },
            });
        }

        /// <summary>
        /// 模板文件, id 换为 templateId
        /// </summary>
        private static string Template(string file, string templateId)
        {
            // The file is read from the build output directory, so the current directory, which
            // the base class changes, does not matter here.
            string content = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Siso2G", file));
            // The file's id is the first three digits of templateId followed by "002001". For
            // "005004001", "id: '005002001'" becomes "id: '005004001'". For "005002001" the text
            // stays the same.
            return content.Replace("id: '" + templateId.Substring(0, 3) + "002001'", "id: '" + templateId + "'");
        }

        /// <summary>
        /// Returns every row as an array of doubles, one entry per column. Each column is read with
        /// GetDouble, so the SQL must select numeric columns only.
        /// </summary>
        private static List<double[]> Query(string path, string sql)
        {
            // With pooling off, the connection really closes when it is disposed, so no pooled
            // connection keeps the file open afterwards.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                List<double[]> rows = new List<double[]>();
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetDouble).ToArray());
                return rows;
            }
        }

        /// <summary>
        /// Each row gives the yaml file, the template id, the result folder, the expected TRP
        /// reading, the expected sensitivity and the expected traffic channel. The middle digits
        /// "004" select the MT8821C and "002" the CMW500. A leading "008" marks CDMA2000.
        /// </summary>
        [Theory]
        [InlineData("Gsm.yaml", "005002001", "GsmSiso", 30.5, -104.0, "698")]
        [InlineData("Gsm.yaml", "005004001", "GsmSiso", 31.2, -106.0, "698")]
        [InlineData("Gprs.yaml", "006002001", "GprsSiso", 30.5, -104.0, "62")]
        [InlineData("Gprs.yaml", "006004001", "GprsSiso", 31.2, -106.0, "62")]
        [InlineData("Egprs.yaml", "007002001", "EgprsSiso", 30.5, -104.0, "62")]
        [InlineData("Egprs.yaml", "007004001", "EgprsSiso", 31.2, -106.0, "62")]
        [InlineData("Cdma2k.yaml", "008002001", "Cdma2kSiso", 23.4, -105.0, "384")]
        [InlineData("Cdma2k.yaml", "008004001", "Cdma2kSiso", 31.2, -104.0, "384")]
        public void TemplateRunsTrpAndTisIntoResultFiles(string file, string templateId, string function, double txPower, double sensitivity, string channel)
        {
            StringWriter output = new StringWriter();
            // The input is empty, so no operator commands are read. NewParas gives the template a
            // fresh GUID test id. The runner's output is used as the failure message for each
            // assertion.
            int exitCode = new QueueRunner(new StringReader(string.Empty), output).Run(StationRunTests.NewParas(Template(file, templateId)));
            Assert.True(exitCode == 0, output.ToString());

            // Reports are matched by template id, and each run should add exactly one TRP and one
            // TIS report. State 2 is the state that the other station tests expect for a complete
            // report.
            List<t_test_results> reports = AppService.ResultTestsSelect().Where(r => r.func_meter_id == templateId).ToList();
            Assert.True(2 == reports.Count, output.ToString());
            Assert.All(reports, r => Assert.Equal(2, r.state));
            foreach (t_test_results report in reports)
            {
                string path = Path.Combine(report.path, report.name);
                // The stored path is relative: Result, then the function folder, then a name
                // starting with templateId and "_".
                Assert.StartsWith(Path.Combine("Result", function, templateId + "_"), path);
                // A name ending in "_TRP.gtb" is taken as TRP, and any other name as TIS.
                string target = report.name.EndsWith("_TRP.gtb") ? "TRP" : "TIS";
                // The printed line joins folder with the relative path, while the gtb file below
                // is opened through the relative path.
                Assert.Contains("report " + report.id + ": " + Path.Combine(folder, path) + " (complete)", output.ToString());
                using (GtbService gtb = new GtbService(path))
                {
                    List<Meta> meta = gtb.MetaSelect();
                    Assert.Equal(templateId, meta.Single(m => m.name == "template_id").value);
                    Assert.Equal(target, meta.Single(m => m.name == "active_test_target").value);
                    Assert.Equal(((int)GtbFileType.activeRelevanceReport).ToString(), meta.Single(m => m.name == "file_type").value);
                    Assert.Contains("totalValue", meta.Single(m => m.name == "key_value").value);
                }
                // 关联的无源报告: 复制到结果旁并登记 (GSM, GPRS, EGPRS 类型 4, CDMA2000 类型 7)
                Assert.True(File.Exists(Path.Combine(report.path, "passive", "Passive.gtb")));
                // The report id is placed in the SQL as a string literal, and exactly one link row
                // is expected. Ids starting "008" expect type 7 and all others type 4.
                Assert.Equal(templateId.StartsWith("008") ? 7 : 4, Query(AppService.DbPath, "SELECT type FROM t_result_links WHERE result_id = '" + report.id + "'").Single()[0]);

                // 测量点: 读数 (dBm) 与扣除 (TRP) 或加上 (TIS) 外部衰减后的结果
                double[] point = Query(path, "SELECT meter_reading, test_result FROM result_active").First();
                // Values are rounded to 6 decimals before the comparison. Example: for 005002001,
                // TRP expects {30.5, 29.5} and TIS expects {-104.0, -102.5}.
                Assert.Equal(target == "TRP" ? new[] { txPower, txPower - 1.0 } : new[] { sensitivity, sensitivity + 1.5 }, point.Select(v => Math.Round(v, 6)));
                // 全球面结果: 无源方向图的 4 个点 (两个极化, phi 0 与 180)
                Assert.Equal(4, Query(path, "SELECT real FROM results").Count);
                Assert.NotEmpty(Query(path, "SELECT freq FROM pathloss"));
            }

            // 仪表: 业务信道为模板的信道, 测试后小区功率回到连接电平
            Instrument meter = StandIn(templateId.Substring(3, 3) == "004" ? "MT8821C" : "CMW500");
            string rat = templateId.StartsWith("008") ? "CONF:CDMA:SIGN1:" : "CONF:GSM:SIGN1:";
            // The MT8821C uses the key "CHAN". On the CMW500 the key is
            // "CONF:GSM:SIGN1:RFS:CHAN:TCH", or "CONF:CDMA:SIGN1:RFS:CHAN" for CDMA2000.
            Assert.Equal(channel, meter[meter.Profile.Name == "MT8821C" ? "CHAN" : rat + (rat.Contains("CDMA") ? "RFS:CHAN" : "RFS:CHAN:TCH")]);
            // CDMA2000 expects a final cell level of -60 and the other technologies -65. The key
            // is "OLVL" on the MT8821C and "RFS:LEV:TCH" or "RFP:CDMA" under the CMW500 prefix.
            Assert.Equal(templateId.StartsWith("008") ? "-60" : "-65", meter[meter.Profile.Name == "MT8821C" ? "OLVL" : rat + (rat.Contains("CDMA") ? "RFP:CDMA" : "RFS:LEV:TCH")]);
            // MT8821C: 输入电平由测试值 (28 或 23 dBm) 自适应到测得的功率
            if (meter.Profile.Name == "MT8821C")
                Assert.Equal("31", meter["ILVL"]);
        }

        /// <summary>
        /// The test object is built directly with id "t1" and never enters a queue. Regex.Replace
        /// with count 1 changes only the first "rb: 1800", so the second one stays inside the
        /// table. TestCheck must then report error code 300003.
        /// </summary>
        [Fact]
        public void TemplatePartlyOutsideThePathLossTableFailsItsCheck()
        {
            // Tx 点 300 MHz 在路损表 (400 MHz 起) 之外, Rx 点 1800 MHz 在表内
            string content = new Regex("rb: 1800").Replace(Template("Gsm.yaml", "005002001"), "rb: 300", 1);
            GsmSisoTest test = new GsmSisoTest("t1", content);
            Assert.Equal(300003, test.TestCheck().errorCode);
        }

        [Fact]
        public void TestEndsFailedWhenTheChamberIsLostBeforeTheStart()
        {
            // The shared factory service is used. Both handlers are removed in finally so that
            // later tests do not see them.
            TestTaskService service = TestTaskService.Factory;
            ManualResetEvent failed = new ManualResetEvent(false);
            // The event is set only on the Failed status. Other statuses are ignored.
            TestTaskService.TestStatusHanlder onStatus = (testID, templateID, time, status) => { if (status == TestStatus.Failed) failed.Set(); };
            // The exception handler returns null for every call.
            TestTaskService.ExceptionHanlder onException = (msg, isContinue, testID, code) => null;
            service.OnTestStatus += onStatus;
            service.OnException += onException;
            try
            {
                string content = Template("Gsm.yaml", "005004001");
                // Test t2 is registered as a task item under the template id before its queue is
                // created.
                AppService.TaskItemsInsert(new t_task_items { id = "t2", func_meter_id = "005004001" });
                Assert.True(service.CreateNewTestQueue(new List<TestTemplatePara> { new TestTemplatePara { TestID = "t2", Content = content } }).isOK);
                Assert.True(service.CheckTestQueue(out string _).isOK);
                StandIn("SisoSwitch").Dispose();
                Assert.True(service.RunTestQueue().isOK);

                // 测试结束 (失败) 时队列放行; 队列线程还等待一个测试间隔才退出
                Assert.True(failed.WaitOne(30000));
                // One test interval plus 100 ms lets the queue thread exit before the results are
                // checked and before the handlers are removed.
                Thread.Sleep(TestTaskService.TestInterval + 100);
                Assert.DoesNotContain(AppService.ResultTestsSelect(), r => r.func_meter_id == "005004001");
                // A missing Result/GsmSiso folder also passes, because only gtb files beneath it
                // fail the check.
                Assert.False(Directory.Exists(Path.Combine("Result", "GsmSiso")) && Directory.EnumerateFiles(Path.Combine("Result", "GsmSiso"), "*.gtb", SearchOption.AllDirectories).Any());
            }
            finally
            {
                service.OnTestStatus -= onStatus;
                service.OnException -= onException;
            }
        }
    }
}
