using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.DCL.Controllers;
using GARDENOR.TelriTro.HAL.DCL.DUT;
using GARDENOR.TelriTro.HAL.DCL.Meters.UXM7515A;
using GARDENOR.TelriTro.HAL.DCL.MiMoArm.KuKa;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.Station;
using GARDENOR.TelriTro.Tests.Lal;
using InstrumentStandIn;
using Newtonsoft.Json;
using Xunit;
using StandIn = InstrumentStandIn.Program;

namespace GARDENOR.TelriTro.Tests.Mimo
{
    /// <summary>
    /// LTE MIMO 测试 (003007001) 经测试队列 (启动程序的运行类) 对替身仪器运行: UXM 与信道模拟器, KUKA 机械臂与滑轨, MIMO/SISO 开关, DUT 板
    /// </summary>
    public class LteMimoTests : IDisposable
    {
        /// <summary>
        /// 模板中 DUT 板的端口 (portNumber)
        /// </summary>
        private const int DutPort = 55417;

        private static readonly double[] Thetas = { 60, 90, 120 };
        private static readonly double[] AllPhis = { 0, 90, 180, 270 };

        private readonly string folder = Path.Combine(Path.GetTempPath(), "mimo-run-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The constructor switches the current directory to the temp folder, so the old one is
        /// kept to restore in Dispose.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly List<IDisposable> standIns;

        /// <summary>
        /// 写入仪器又读回的数在 1e-9 内相等
        /// </summary>
        private class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-9;

            /// <summary>
            /// A constant hash sends every pair to Equals. A value-based hash would split numbers
            /// that lie within 1e-9 of each other.
            /// </summary>
            public int GetHashCode(double d) => 0;
        }

        public LteMimoTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Component"));
            Environment.CurrentDirectory = folder;
            AppService.DbPath = Path.Combine(folder, "app.db");
            GtbService.CreateFile(GtbService.TemplateFile);

            // The address is passed in, so the DUT board can keep the fixed DutPort while the
            // other devices get free ports.
            object Device(string id, string name, string addr, object extension = null) => new
            {
                deviceInfo = new { ID = id, Name = name, Addr = addr, Simulator = false },
                extension = extension ?? new { },
            };
            string setting = Path.Combine(folder, "Setting.json");
            File.WriteAllText(setting, JsonConvert.SerializeObject(new
            {
                Equipment = new
                {
                    meters = new[] { Device(UXM7515A.DeviceID, "Keysight UXM E7515A", Local(FactoryDeviceTests.FreePort())) },
                    controllers = new[]
                    {
                        Device(SisoSwitch.DeviceID, "SISO switch", Local(FactoryDeviceTests.FreePort())),
                        Device(MiMoSwitch.DeviceID, "MIMO switch", Local(FactoryDeviceTests.FreePort())),
                        Device(DUTBoard.DeviceID, "DUT board", Local(DutPort)),
                        // 四条臂各一个回环地址 (固定端口 54600), 滑轨为内存中的 PLC
                        Device(MiMoArmKuka.DeviceID, "KUKA", Local(FactoryDeviceTests.FreePort()), Enumerable.Range(1, 4).SelectMany(i => new[]
                        {
                            new KeyValuePair<string, string>("Ch" + i + "Addr", "127.0.0.8" + i + ":" + FunctionKuKa.Port),
                            new KeyValuePair<string, string>("Ch" + i + "Slide", "127.0.0.8" + i),
                        }).ToDictionary(p => p.Key, p => p.Value)),
                    },
                },
                DependentFile = new { armMap = new { Path = Path.Combine(GlobalConfig.DataFolder, "ArmMap.txt") } },
                Network = new { cmFtpServer = "127.0.0.1:" + FactoryDeviceTests.FreePort() },
            }));
            standIns = StandIn.Start(setting, Path.Combine(folder, "ftp"), TextWriter.Null);
            CfgSetting.Load(setting);
        }

        public void Dispose()
        {
            FactoryDevice.Factory.DisposeAllDeviceConnect();
            standIns.ForEach(s => s.Dispose());
            Environment.CurrentDirectory = oldDirectory;
            AppService.DbPath = null;
            Directory.Delete(folder, true);
        }

        private static string Local(int port)
        {
            return "TCPIP0::127.0.0.1::" + port + "::SOCKET";
        }

        private Instrument StandInOf(string profile, string address = "127.0.0.1")
        {
            // The arms share a profile name, so the loopback address tells them apart. Other
            // devices sit on 127.0.0.1.
            return standIns.OfType<Instrument>().First(i => i.Profile.Name == profile && i.EndPoint.Address.ToString() == address);
        }

        /// <summary>
        /// 无源报告 (2655 MHz, theta 60-120, 给定的 phi, 两个极化): value(theta, phi, polar) 为 (实部, 虚部)
        /// </summary>
        private static void Report(string path, double[] phis, Func<double, double, Polar, double[]> value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            GtbService.CreateFile(path);
            using (GtbService gtb = new GtbService(path))
            {
                // The YAML phi range runs from the smallest to the largest given phi in steps of
                // 90, so a single phi gives a one-point range.
                gtb.MetaInsert(new GtbMetaModel
                {
                    Template = "id: '001005001'\nmodeFreq: {frequency: '2655'}\npublicPart:\n  range:\n    theta: {start: 60, stop: 120, step: 30}\n"
                        + $"    phi: {{start: {phis.Min()}, stop: {phis.Max()}, step: 90}}\n",
                    TemplateId = "001005001",
                    ResultScale = 1,
                    ThetaScale = 100,
                    PhiScale = 100,
                    FreqScale = 1000,
                }.GetMeta());
                // Writes one row per theta, phi and polarisation, with the two values from value
                // as the real and imaginary columns. All four phis give 3 x 4 x 2 = 24 rows, and a
                // single phi gives 6.
                gtb.ResultsInsert((from theta in Thetas from phi in phis from polar in new[] { Polar.Theta, Polar.Phi }
                                   select new Result { freq = 2655, polar = polar, theta = theta, phi = phi, columnValue = value(theta, phi, polar).ToList() }).ToList(),
                    new List<string> { "real", "imaginary" }, gtb.SelectScale());
            }
        }

        /// <summary>
        /// 运行模板; 检查测试成功, 报告完成, 结果文件与替身收到的设置 (每个天线一个远场方向图); 返回结果文件路径与输出
        /// </summary>
        private static int Run(string content, string answers, out string output)
        {
            // Operator feeds the scripted answers as input and collects everything printed. Its
            // input is ended only after the run returns.
            Station.Operator writer = new Station.Operator(answers);
            int exit = new QueueRunner(writer.Input, writer).Run(Station.StationRunTests.NewParas(content));
            writer.Input.End();
            output = writer.ToString();
            return exit;
        }

        private static string Template(string name)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mimo", name));
        }

        private string RunAndCheck(string template, string[] farFieldDiagrams, out string output)
        {
            int antennas = farFieldDiagrams.Length;
            int exit = Run(Template(template), string.Empty, out output);
            // Passing output as the assert message shows the whole run log when the exit code
            // isn't 0.
            Assert.True(exit == 0, output);
            Assert.Contains("(003007001): Successful", output);

            // Exactly one stored result is expected, with state 2. Its gtb lies under the temp
            // folder at the result's path and name.
            t_test_results report = AppService.ResultTestsSelect().Single();
            Assert.Equal(2, report.state);
            string gtbPath = Path.Combine(folder, report.path, report.name);
            using (GtbService gtb = new GtbService(gtbPath))
            {
                // The inverse matrix is stored as JSON in the metadata, and its column count must
                // equal the number of antennas.
                Dictionary<string, string> meta = gtb.MetaSelect().ToDictionary(m => m.name, m => m.value);
                Assert.Equal("003007001", meta["template_id"]);
                Assert.Equal(((int)GtbFileType.MIMO_FILE_TYPE).ToString(), meta["file_type"]);
                Complex[,] matrix = JsonConvert.DeserializeObject<Complex[,]>(meta["inverse_matrix_info"]);
                // Cast enumerates the 2D array row by row, so flattening each entry to real then
                // imaginary matches the emulator's coefficient string, compared within 1e-9.
                Assert.Equal(antennas, matrix.GetLength(1));
                // 信道模拟器最后写入的就是该逆矩阵
                Assert.Equal(matrix.Cast<Complex>().SelectMany(c => new[] { c.Real, c.Imaginary }),
                    StandInOf("UXM7515A")["FAD:MATR:COEF"].Split(',').Select(double.Parse), new Tolerance());
            }

            // 所用的近场报告拷入报告的 passive 文件夹; 方向图文件经 FTP 上传
            Assert.Equal(Enumerable.Range(0, antennas).Select(i => "ant" + i + ".gtb"), Directory.GetFiles(Path.Combine(folder, report.path, "passive")).Select(Path.GetFileName).OrderBy(n => n));
            // Collects the names of all .txt files under the FTP root at any depth. Splitting on
            // both separators keeps only the last path part.
            string[] uploaded = Directory.GetFiles(Path.Combine(folder, "ftp"), "*.txt", SearchOption.AllDirectories).Select(f => Path.GetFileName(f).Split('/', '\\').Last()).ToArray();
            // The sorted names must be the two BS antenna files followed by the far-field
            // diagrams, which sort after BS_ by name.
            Assert.Equal(new[] { "BS_Ant1.txt", "BS_Ant2.txt" }.Concat(farFieldDiagrams), uploaded.OrderBy(n => n));
            Assert.Equal("begin_<parameters>", File.ReadLines(Directory.GetFiles(Path.Combine(folder, "ftp"), farFieldDiagrams[0], SearchOption.AllDirectories).Single()).First());
            // The final SISO path and all four arms at home are checked after every successful
            // run.
            Assert.Equal("2,0", StandInOf("SisoSwitch")["ROUT:PATH"]);
            Assert.True(Enumerable.Range(1, 4).All(i => StandInOf("KUKA", "127.0.0.8" + i)["POSE"] == "HOME"));
            return gtbPath;
        }

        /// <summary>
        /// 2x2 的报告: 两个天线在 (theta 60, phi 90) 两个极化上幅度约 0.5, 主点在 Ch2 臂上, 交叉极化
        /// </summary>
        private void Reports2X2()
        {
            // Only theta 60, phi 90 gets 0.35, 0.36, a magnitude of about 0.502; every other point
            // gets 0.1, 0.05. Antenna 1 uses the reversed pairs, and both polarisations get the
            // same values.
            Func<double, double, double[]> near = (theta, phi) => theta == 60 && phi == 90 ? new[] { 0.35, 0.36 } : new[] { 0.1, 0.05 };
            Report(Path.Combine(folder, "NearField", "ant0.gtb"), AllPhis, (t, p, polar) => near(t, p));
            Report(Path.Combine(folder, "NearField", "ant1.gtb"), AllPhis, (t, p, polar) => Enumerable.Reverse(near(t, p)).ToArray());
            // Antenna 0 at theta 60, phi 90 gives 0.26 and 0.125. Report calls value within the
            // same iteration, so each closure sees its own i.
            for (int i = 0; i < 2; i++)
                Report(Path.Combine(folder, "FarField", "ant" + i + ".gtb"), AllPhis, (t, p, polar) => new[] { 0.2 + t / 1000, 0.1 * (i + 1) + p / 3600 });
        }

        [Fact]
        public void Mimo2X2FindsInverseMatrixAndMeasuresThroughputPerPoint()
        {
            Reports2X2();
            string gtbPath = RunAndCheck("LteMimo_2x2.yaml", new[] { "Far_Ant1.txt", "Far_Ant2.txt" }, out string output);

            // 每个 phi: 从 -20 dBm 每步降 5 dB, 吞吐量降到 55% 以下为止
            Assert.Matches(@"2655 MHz \w+ theta 0 phi 90: 40\.8", output);
            using (GtbService gtb = new GtbService(gtbPath))
            {
                var results = gtb.ResultsSelect(null);
                // Item4 of each result key is phi; the 2x2 run yields results at phi 0 and 90.
                Assert.Equal(new double[] { 0, 90 }, results.Keys.Select(k => k.Item4).OrderBy(p => p));
                Assert.All(results, r => Assert.Equal(Tuple.Create(40.8, -30.0), Tuple.Create(r.Value.real, r.Value.imaginary)));
            }
            Assert.Equal("X", StandInOf("MiMoSwitch")["MIMO:CH2:POL"]);
            Assert.Equal("0,-30", StandInOf("KUKA", "127.0.0.82")["ANGL"]);
        }

        [Fact]
        public void Mimo4X4FindsInverseMatrixAndMeasuresThroughputPerPoint()
        {
            // 天线 0, 1 的近场报告在 phi 0 (Ch1 臂), 天线 2, 3 的在 phi 180 (Ch3 臂): 两条臂各以交叉极化对两个天线
            for (int i = 0; i < 4; i++)
            {
                // Near-field values are 0.3 and 0.1 x i, so antenna 3 gives 0.3, 0.3. Each
                // near-field report has rows for its single phi only.
                Report(Path.Combine(folder, "NearField", "ant" + i + ".gtb"), new double[] { i < 2 ? 0 : 180 }, (t, p, polar) => new[] { 0.3, 0.1 * i });
                Report(Path.Combine(folder, "FarField", "ant" + i + ".gtb"), AllPhis, (t, p, polar) => new[] { 0.2 + t / 1000, 0.1 * (i + 1) + p / 3600 });
            }

            string gtbPath = RunAndCheck("LteMimo_4x4.yaml", Enumerable.Range(1, 4).Select(i => "Far_Ant4X4_" + i + ".txt").ToArray(), out string output);

            Assert.Matches(@"2655 MHz \w+ theta 0 phi 0: 40\.8", output);
            using (GtbService gtb = new GtbService(gtbPath))
                Assert.Equal(Tuple.Create(0.0, 40.8, -30.0), gtb.ResultsSelect(null).Select(r => Tuple.Create(r.Key.Item4, r.Value.real, r.Value.imaginary)).Single());
            Assert.Equal("X", StandInOf("MiMoSwitch")["MIMO:CH1:POL"]);
            Assert.Equal("X", StandInOf("MiMoSwitch")["MIMO:CH3:POL"]);
        }

        [Fact]
        public void MimoWithoutArmMapIsRefusedBeforeAnythingRuns()
        {
            // Changes the shared settings for this run only; the next test's constructor loads
            // them again from the file.
            CfgSetting.Setting.DependentFile.armMap.Path = Path.Combine(folder, "missing.txt");
            Assert.Equal(1, Run(Template("LteMimo_2x2.yaml"), string.Empty, out string output));
            Assert.Contains("failed its check", output);
            Assert.Contains("Robot map file not found", output);
            // A refusal at the check stage leaves no stored result and never creates the Result
            // folder.
            Assert.Empty(AppService.ResultTestsSelect());
            Assert.False(Directory.Exists(Path.Combine(folder, "Result")));
        }

        [Fact]
        public void MimoEndsFailedAndRemovesItsReportWhenNoPositionReachesTheIsolation()
        {
            // 信道隔离度约 47 dB (DUT 底噪): 要求 60 dB 时每个主点都不满足, 操作者取消
            Reports2X2();
            // Raising the required isolation from 20 to 60 in the template text makes every
            // position fail, and the scripted c cancels at the retry prompt.
            Assert.Equal(1, Run(Template("LteMimo_2x2.yaml").Replace("expectedIsolation: 20", "expectedIsolation: 60"), "c\n", out string output));
            Assert.Contains("All the position  get inverse matrix error", output);
            Assert.Contains("retry or cancel? [r/c] c", output);
            Assert.Contains("(003007001): Failed", output);
            Assert.Empty(AppService.ResultTestsSelect());
            // The run's own report folder is removed, while Result/LteMimo itself remains.
            Assert.Empty(Directory.GetDirectories(Path.Combine(folder, "Result", "LteMimo")));
            Assert.True(Enumerable.Range(1, 4).All(i => StandInOf("KUKA", "127.0.0.8" + i)["POSE"] == "HOME"));
        }
    }
}
