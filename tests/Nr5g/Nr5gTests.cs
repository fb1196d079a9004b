/*
 * Runs the NR SA and NSA templates end to end through QueueRunner against the instruments that
 * StandIn.Start launches, then checks the result files and the application database. The
 * constructor makes a fresh temporary folder the current directory and reserves one loopback port
 * per device by holding a TcpListener open. It writes those addresses into Setting.json, releases
 * the ports, starts the instruments from that file and loads the settings; Dispose undoes these
 * steps in reverse. Run queues templates with scripted operator answers, Result reads one
 * measurement point from a report's .gtb file, and Query reads the first column of a SQLite query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GARDENOR.TelriTro.Algorithm.GtbManage;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.DCL.Controllers;
using GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8000A;
using GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8821cAndAnritsu8000a;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.Station;
using InstrumentStandIn;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using GARDENOR.TelriTro.Tests.Station;
using Xunit;
using StandIn = InstrumentStandIn.Program;

namespace GARDENOR.TelriTro.Tests.Nr5g
{
    /// <summary>
    /// 5G NR FR1 SA (MT8000A) 与 NSA (MT8821C + MT8000A) 有源测试: 模板经测试队列 (启动程序的 QueueRunner) 对替身仪器运行,
    /// 在临时的当前目录中查结果文件 (.gtb) 与应用数据库
    /// </summary>
    [Collection("CurrentDirectory")]
    public class Nr5gTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor body changes the process-wide current directory, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// The "N" GUID format gives 32 hex digits without hyphens, so every test instance gets its
        /// own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "telritro-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Assigned only after the reserved ports are released; Dispose disposes these after the
        /// application's device connections are closed.
        /// </summary>
        private readonly List<IDisposable> standIns;
        /// <summary>
        /// Each listener keeps its port bound until just before StandIn.Start, so that no two
        /// devices receive the same port.
        /// </summary>
        private readonly List<TcpListener> freePorts = new List<TcpListener>();
        /// <summary>
        /// SaStandIn matches an instrument against this address to find the meter used by the SA
        /// tests.
        /// </summary>
        private readonly string saAddress;

        public Nr5gTests()
        {
            Directory.CreateDirectory(folder);
            // From here on, relative paths such as Setting.json and Result resolve inside the
            // temporary folder.
            Environment.CurrentDirectory = folder;
            // Reserved first so that the SA meter entry and the SaStandIn lookup share one
            // address.
            saAddress = Address();
            // Each call without addr reserves a new port; extension defaults to an empty object,
            // so every device entry has an extension key.
            object Device(string id, string name, object extension = null, string addr = null) =>
                new { deviceInfo = new { ID = id, Name = name, Addr = addr ?? Address() }, extension = extension ?? new { } };
            // Seven ports are reserved in total: one each for the SA meter, the NSA meter, its
            // nrAddr and the four controllers.
            File.WriteAllText("Setting.json", JsonConvert.SerializeObject(new
            {
                Equipment = new
                {
                    meters = new[]
                    {
                        Device(Anritsu8000A.DeviceID, "Anritsu MT8000A", addr: saAddress),
                        Device(Anritsu8821cAndAnritsu8000a.DeviceID, "Anritsu MT8821C + MT8000A", new { nrAddr = Address() }),
                    },
                    controllers = new[]
                    {
                        Device(PositionController.DeviceID, "Positioner"),
                        Device(Turntable.DeviceID, "Turntable", new { direction = "0" }),
                        Device(SisoSwitch.DeviceID, "SISO switch"),
                        Device(LinkControl.DeviceID, "Link control"),
                    },
                },
            }));
            // The ports must be released here, otherwise the instruments could not bind the
            // addresses just written.
            freePorts.ForEach(l => l.Stop());
            // Instrument output is discarded through TextWriter.Null.
            standIns = StandIn.Start("Setting.json", folder, TextWriter.Null);
            // Settings are loaded last, after the file exists and the instruments are listening.
            CfgSetting.Load("Setting.json");
        }

        public void Dispose()
        {
            // The application's connections are closed before the instruments behind them are
            // disposed.
            FactoryDevice.Factory.DisposeAllDeviceConnect();
            standIns.ForEach(s => s.Dispose());
            // The folder stops being the current directory before it is deleted; on Windows a
            // directory in use as the current directory cannot be removed.
            Environment.CurrentDirectory = oldDirectory;
            // The recursive delete also removes the results, databases and settings that the run
            // created.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// 一个空闲端口的地址; 端口保留到替身仪器启动前, 以免两台设备得到同一端口
        /// </summary>
        private string Address()
        {
            // Port 0 lets the operating system pick a free port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The listener stays open, so the next call cannot receive the same port.
            freePorts.Add(listener);
            return "TCPIP0::127.0.0.1::" + ((IPEndPoint)listener.LocalEndpoint).Port + "::SOCKET";
        }

        /// <summary>
        /// SA 测试所用的替身 MT8000A
        /// </summary>
        private Instrument SaStandIn => standIns.OfType<Instrument>().First(i => i.Address == saAddress);

        /// <summary>
        /// 运行 tests/Nr5g 中的模板, input 为异常时的选择 (r 重试, c 取消); 返回队列的退出码与打印
        /// </summary>
        private static Tuple<int, string> Run(string input, params string[] templates)
        {
            // One Operator supplies the scripted answers through Input and also collects
            // everything printed, so it serves as both input and output.
            Operator output = new Operator(input);
            // Templates are read from the Nr5g folder beside the test assembly and queued in the
            // order given, so the NSA LTE template runs before the NR one.
            int code = new QueueRunner(output.Input, output)
                .Run(StationRunTests.NewParas(templates.Select(t => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Nr5g", t))).ToArray()));
            // The answer input is ended only after the queue has returned.
            output.Input.End();
            return Tuple.Create(code, output.ToString());
        }

        /// <summary>
        /// 结果文件 (按名称的结尾, 如 "NR_TIS.gtb"): 类型与测量点 (频率, 极化, theta, phi) 的结果
        /// </summary>
        private static Tuple<int, double> Result(List<t_test_results> reports, string suffix, double freq, Polar polar, double theta, double phi)
        {
            // Single throws unless exactly one name ends with the suffix, so suffixes must be
            // distinct; "_TIS.gtb" would match both "_LTE_TIS.gtb" and "_NR_TIS.gtb", which is why
            // the NSA test uses longer suffixes.
            t_test_results report = reports.Single(r => r.name.EndsWith(suffix));
            Assert.Equal(2, report.state);
            // The result file lives at the report's path joined with its name.
            GtbDataModel gtb = GtbDataFactory.CreateInstance(Path.Combine(report.path, report.name));
            // The result set is keyed by (frequency, polarisation, theta, phi), and a point not in
            // the file throws. Rounding to three decimals lets values such as 21.5 - 10 compare
            // exactly as 11.5.
            return Tuple.Create((int)gtb.MetaModel.FileType, Math.Round(gtb.ResultModel.ResultSet[Tuple.Create(freq, polar, theta, phi)].real, 3));
        }

        /// <summary>
        /// Returns only column 0 of each row, boxed as SQLite reports it; INTEGER comes back as
        /// long, hence the 9L comparisons.
        /// </summary>
        private static List<object> Query(string database, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                List<object> values = new List<object>();
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read()) values.Add(reader.GetValue(0));
                return values;
            }
        }

        [Fact]
        public void SaTestWritesTrpAndTisResults()
        {
            // An empty answer string means no choices are scripted for exceptions.
            Tuple<int, string> run = Run(string.Empty, "FR1SaSiso.yaml");
            // The printed output becomes the failure message when the exit code is not 0.
            Assert.True(run.Item1 == 0, run.Item2);
            List<t_test_results> reports = AppService.ResultTestsSelect();
            // The one SA template yields two reports, one TRP and one TIS.
            Assert.Equal(2, reports.Count);
            // TRP: 21.5 dBm - 上行衰减 10 dB; TIS: 误块率搜索得 -94 dBm + 下行衰减 12 dB
            Assert.Equal(Tuple.Create(57345, 11.5), Result(reports, "_TRP.gtb", 3500, Polar.Theta, 90, 0));
            Assert.Equal(Tuple.Create(57347, -82.0), Result(reports, "_TIS.gtb", 3600, Polar.Phi, 90, 90));
            // Every report's key values must contain totalValue.
            Assert.All(reports, r => Assert.Contains("totalValue", GtbDataFactory.CreateInstance(Path.Combine(r.path, r.name)).MetaModel.KeyValue));
            // 结束时关闭 MT8000A 的呼叫与输出
            Assert.Equal("OFF", SaStandIn["LVL"]);
        }

        [Fact]
        public void NsaTestMeasuresTheLteAndTheNrLeg()
        {
            // NR 链路加载的无源报告 (无源测试的结果): 3500, 3600 MHz, theta 90, phi 0 与 180, 增益 -6.02 dB
            FileHelper.CopyFile(GtbService.TemplateFile, "passive.gtb");
            using (GtbService gtb = new GtbService("passive.gtb"))
            {
                // The template's own metadata is removed before the passive report's metadata is
                // inserted.
                gtb.MetaDeleteAll();
                gtb.MetaInsert(new GtbMetaModel { Template = "id: '001005001'\nmodeFreq: {frequency: '3500-3600:100'}", ResultScale = 1000, ThetaScale = 100, PhiScale = 100, FreqScale = 1000 }.GetMeta());
                // 2 frequencies × 2 phi × 2 polarisations = 8 rows, each with real part 0.5, and
                // 20·log10(0.5) ≈ -6.02 dB gives the gain stated above.
                gtb.ResultsInsert((from freq in new[] { 3500.0, 3600.0 } from phi in new[] { 0.0, 180.0 } from polar in new[] { Polar.Theta, Polar.Phi }
                                   select new Result { freq = freq, polar = polar, theta = 90, phi = phi, columnValue = new List<double> { 0.5, 0 } }).ToList(),
                    new List<string> { "real", "imaginary" }, gtb.SelectScale());
            }
            // Registers the file like a saved passive test, with state 2 and path "." (the current
            // temporary folder).
            AppService.TestResultsInsert(new t_test_results { id = "passive", name = "passive.gtb", path = ".", state = 2, create_time = DateTime.Now });

            // Both NSA templates go into one queue: LTE first, then NR.
            Tuple<int, string> run = Run(string.Empty, "FR1NsaSiso_LTE.yaml", "FR1NsaSiso_NR.yaml");
            Assert.True(run.Item1 == 0, run.Item2);
            // The passive row is excluded, so only the four new reports are counted.
            List<t_test_results> reports = AppService.ResultTestsSelect().Where(r => r.id != "passive").ToList();
            Assert.Equal(4, reports.Count);
            Assert.All(reports, r => Assert.Contains("totalValue", GtbDataFactory.CreateInstance(Path.Combine(r.path, r.name)).MetaModel.KeyValue));
            // LTE 锚点: TRP 23 dBm + 下行衰减 9 dB, TIS -98 dBm - 上行衰减 8 dB
            Assert.Equal(Tuple.Create(57345, 32.0), Result(reports, "_LTE_TRP.gtb", 1747.5, Polar.Theta, 90, 0));
            Assert.Equal(Tuple.Create(57347, -106.0), Result(reports, "_LTE_TIS.gtb", 1845, Polar.Phi, 90, 90));
            // NR (文件类型加第 2 位 NR 与第 0 位关联无源): TRP 21.5 + 12, TIS -94 - 10; 由无源方向图加载的全部角度
            Assert.Equal(Tuple.Create(57350, 33.5), Result(reports, "_NR_TRP.gtb", 3500, Polar.Theta, 90, 0));
            Assert.Equal(Tuple.Create(57352, -104.0), Result(reports, "_NR_TIS.gtb", 3600, Polar.Phi, 90, 180));
            t_test_results nrTis = reports.Single(r => r.name.EndsWith("_NR_TIS.gtb"));
            // The count covers the angles loaded from the passive pattern, not only the one
            // measured point.
            Assert.Equal(4, GtbDataFactory.CreateInstance(Path.Combine(nrTis.path, nrTis.name)).ResultModel.ResultSet.Count);
            // result_active holds exactly one row, the measured NR TIS value.
            Assert.Equal(new object[] { -104.0 }, Query(Path.Combine(nrTis.path, nrTis.name), "SELECT round(test_result, 3) FROM result_active"));
            // The passive report is copied into a "passive" subfolder beside the NR TIS report.
            Assert.True(File.Exists(Path.Combine(nrTis.path, "passive", "passive.gtb")));
            // The whole link table holds exactly two rows, both of type 9.
            Assert.Equal(new object[] { 9L, 9L }, Query(AppService.DbPath, "SELECT type FROM t_result_links"));
        }

        [Fact]
        public void SaTestIsCancelledWhenTheDutDoesNotConnect()
        {
            ((Anritsu8000A)FactoryDevice.Factory.GetMeterAnritsu8000A()).timeout = 500;
            // This command to the SA instrument keeps the DUT from connecting.
            SaStandIn.Handle("DUT OFF");

            // "c" cancels at the first exception.
            Tuple<int, string> run = Run("c", "FR1SaSiso.yaml");
            Assert.Equal(1, run.Item1);
            Assert.Contains("error 0: ConnectDUT Failing:Call state 1", run.Item2);
            Assert.Empty(AppService.ResultTestsSelect());
            // Directory.GetFiles throws if Result is missing, so this also requires the folder to
            // exist, with no .gtb files under it.
            Assert.Empty(Directory.GetFiles("Result", "*.gtb", SearchOption.AllDirectories));
        }
    }
}
