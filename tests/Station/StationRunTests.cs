using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.Station;
using GARDENOR.TelriTro.TestProcess.Service;
using GARDENOR.TelriTro.Tests.Lal;
using GARDENOR.TelriTro.Tests.Service;
using InstrumentStandIn;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Station
{
    /// <summary>
    /// 经启动程序的运行代码 (授权检查之后) 对替身仪器运行无源测试: 随程序发布的设置 (端口改为空闲端口), 临时的当前目录
    /// </summary>
    [Collection("CurrentDirectory")]
    public class StationRunTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes directory and restored in `Dispose`; the
        /// collection attribute keeps these tests from running in parallel with others in the same
        /// collection.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "telritro-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> standIns;
        /// <summary>
        /// The same shared factory instance that `QueueRunner` uses, so handlers added here see the
        /// runner's tests.
        /// </summary>
        private readonly TestTaskService service = TestTaskService.Factory;
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Kept in a field so `Dispose` can unsubscribe the handler from the shared service.
        /// </summary>
        private Action<RawDataArgs> hold;
        /// <summary>
        /// Released only by the failed-point test; elsewhere a held test stays paused until the
        /// queue is stopped or cancelled.
        /// </summary>
        private readonly ManualResetEvent release = new ManualResetEvent(false);

        /// <summary>
        /// 无源模板 (ZNB8): 2 个频率, theta 90, phi 0 与 180: 4 个测试点, 8 个结果
        /// </summary>
        private const string Template = TestTaskServiceTests.PassiveTemplate;

        public StationRunTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            // Every "host::port" entry for the loopback host gets a free port, e.g. "::1234"
            // becomes "::" plus whatever `FreePort` returns.
            string setting = Regex.Replace(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GARDENOR.TelriTro.Station.Program.SettingFile)),
                @"127\.0\.0\.1::\d+", m => "127.0.0.1::" + FactoryDeviceTests.FreePort());
            File.WriteAllText("Setting.json", setting);
            standIns = InstrumentStandIn.Program.Start("Setting.json", folder, TextWriter.Null);
            CfgSetting.Load("Setting.json");
            // With a zero interval, `Execute` waits only 100 ms after the queue ends.
            TestTaskService.TestInterval = 0;
        }

        public void Dispose()
        {
            service.DrawRawData -= hold;
            FactoryDevice.Factory.DisposeAllDeviceConnect();
            standIns.ForEach(s => s.Dispose());
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(folder, true);
        }

        private Instrument StandIn(string name) => standIns.OfType<Instrument>().First(i => i.Profile.Name == name);

        /// <summary>
        /// 队列的模板: 测试ID 为 t1, t2 ...
        /// </summary>
        private static List<TestTemplatePara> Paras(params string[] contents)
        {
            // The ID comes from the position, e.g. the third content gets "t3".
            return contents.Select((c, i) => new TestTemplatePara { Content = c, TestID = "t" + (i + 1) }).ToList();
        }

        /// <summary>
        /// 同启动程序: 每个模板一个新的测试ID
        /// </summary>
        internal static List<TestTemplatePara> NewParas(params string[] contents)
        {
            return contents.Select(c => new TestTemplatePara { Content = c, TestID = Guid.NewGuid().ToString("N") }).ToList();
        }

        /// <summary>
        /// 报告中已测的 (频率, 极化, theta, phi)
        /// </summary>
        private static List<Tuple<double, Polar, double, double>> Results(t_test_results report)
        {
            // The report path is relative to the current directory, here the temporary folder.
            using (GtbService gtb = new GtbService(Path.Combine(Environment.CurrentDirectory, report.path, report.name)))
            {
                return gtb.ResultsSelect(null).Keys.ToList();
            }
        }

        /// <summary>
        /// 每个测试的第一个测试点的原始数据上报时, 把测试停在那里, 直到 release (每 50 ms 醒一次, 使中止能到达)
        /// </summary>
        private BlockingCollection<string> HoldFirstPoints()
        {
            BlockingCollection<string> held = new BlockingCollection<string>();
            HashSet<string> seen = new HashSet<string>();
            hold = args =>
            {
                // `seen.Add` is false for a test already held, so only each test's first raw-data
                // event pauses.
                if (!seen.Add(args.TestID)) return;
                held.Add(args.TestID);
                // The wait runs on the service thread that raised the event, so the test's
                // measuring stops here.
                while (!release.WaitOne(50)) { }
            };
            service.DrawRawData += hold;
            return held;
        }

        [Fact]
        public void ExampleTemplateRunsToACompleteReport()
        {
            string content = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "Passive_ZNB8.yaml"));

            // With empty input the reader ends at once, so no command is run and any prompt would
            // count as cancel.
            Assert.Equal(0, new QueueRunner(new StringReader(""), output).Run(Paras(content)));

            t_test_results report = Assert.Single(AppService.ResultTestsSelect());
            Assert.Equal(2, report.state);
            // The only Successful line for template "001005001" gives the test ID, and its task
            // record must carry that template ID.
            Assert.Equal("001005001", AppService.QueryTaskItembyId(Assert.Single(Regex.Matches(output.ToString(), @"test (\w+) \(001005001\): Successful").Cast<Match>()).Groups[1].Value).func_meter_id);
            // 3 个频率 x 3 个 theta x 4 个 phi x 2 个极化
            Assert.Equal(72, Results(report).Distinct().Count());
            // One printed raw-data line for each of the 72 results.
            Assert.Equal(72, Regex.Matches(output.ToString(), @"MHz (Theta|Phi) theta").Count);
            Assert.Contains("report " + report.id + ": " + Path.Combine(folder, report.path, report.name) + " (complete)", output.ToString());
            using (GtbService gtb = new GtbService(Path.Combine(folder, report.path, report.name)))
            {
                // 替身读数 0.5 - 0.25j, 计入 theta 路损 34.5 dB (路损表 TRP 1800 MHz)
                var first = gtb.ResultsSelect(new Dictionary<string, int> { { "freq", 1710000 }, { "polar", 0 }, { "theta", 3000 }, { "phi", 0 } }).Single().Value;
                // A 34.5 dB path loss scales by 10^(34.5/20) ≈ 53.088, giving about 26.54 for the
                // real part and about −13.27 for the imaginary part.
                Assert.Equal(0.5 * Math.Pow(10, 34.5 / 20), first.real, 6);
                Assert.Equal(-0.25 * Math.Pow(10, 34.5 / 20), first.imaginary, 6);
            }
            Assert.Equal("270", StandIn("PositionController")["POS:PHI"]);
            Assert.Equal("0", StandIn("PositionController")["POS:THET"]);
            Assert.Equal("H", StandIn("LinkControl")["POL"]);

            Assert.True(service.GetContentFromReport(report.id, out string stored).isOK);
            // The template content stored in the report equals the file that was run.
            Assert.Equal(content, stored);
            // The message is compared exactly as the service returns it.
            Assert.Equal("The test not suppert this function", service.AnewTest(report.id).message);
        }

        [Fact]
        public void InterruptedReportContinuesAtItsFirstUnmeasuredPoint()
        {
            BlockingCollection<string> held = HoldFirstPoints();
            Task<int> run = Task.Run(() => new QueueRunner(new StringReader(""), output).Run(Paras(Template)));
            // Waits up to 10 s for t1 to reach its first point, then removes the hold so later
            // points are not paused before the stop.
            Assert.True(held.TryTake(out string _, 10000));
            service.DrawRawData -= hold;
            Assert.True(service.EmergencyStop().isOK);
            // The last status after the stop is not a success, so the exit code is 1.
            Assert.Equal(1, run.Result);

            t_test_results report = Assert.Single(AppService.ResultTestsSelect());
            // State 1 is printed as unfinished, since `Execute` calls only state 2 complete.
            Assert.Equal(1, report.state);
            Assert.Contains("(unfinished, continue with: Station.exe continue " + report.id + ")", output.ToString());
            // Only the first point's two results were stored before the stop.
            Assert.Equal(2, Results(report).Count);

            StringWriter continued = new StringWriter();
            Assert.Equal(0, new QueueRunner(new StringReader(""), continued).Continue(report.id));
            Assert.Equal(2, AppService.TestResultsSelect(report.id).state);
            // After continuing, all 4 points and 8 distinct results are present.
            Assert.Equal(8, Results(report).Distinct().Count());
            // Only the remaining 3 points, with 2 results each, print raw data.
            Assert.Equal(6, Regex.Matches(continued.ToString(), " MHz ").Count);
            Assert.Contains("1900 MHz Phi theta 90 phi 0", continued.ToString());

            // An unknown report ID fails in `start`, so `Execute` prints "not started" and returns
            // 1.
            Assert.Equal(1, new QueueRunner(new StringReader(""), output).Continue("nosuchreport"));
            Assert.Contains("not started: 0: Not found this report", output.ToString());
        }

        [Fact]
        public void QueueControlsSuspendReorderAndCancelTests()
        {
            BlockingCollection<string> held = HoldFirstPoints();
            List<string> started = new List<string>();
            Dictionary<string, List<TestStatus>> statuses = new Dictionary<string, List<TestStatus>>();
            TestTaskService.TestStatusHanlder onStatus = (testID, templateID, time, status) =>
            {
                lock (statuses)
                {
                    // `started` records the order in which tests send their first status event.
                    if (!statuses.ContainsKey(testID)) { statuses[testID] = new List<TestStatus>(); started.Add(testID); }
                    statuses[testID].Add(status);
                }
            };
            service.OnTestStatus += onStatus;
            TypedInput input = new TypedInput();
            // add 的相对路径相对于启动时的目录 (程序另在程序目录工作)
            Directory.CreateDirectory("typed");
            File.WriteAllText(Path.Combine("typed", "added.yaml"), Template);
            try
            {
                // 命令键入启动程序的输入, 同操作员
                Task<int> run = Task.Run(() => new QueueRunner(input, output, Path.GetFullPath("typed")).Run(Paras(Template, Template, Template, Template)));
                Assert.True(held.TryTake(out string current, 10000));
                Assert.Equal("t1", current);
                // t2 is not suspended, so `resume t2` fails, and `next x` names no test; `next t3`
                // then `startnext` moves t3 ahead of t2.
                input.Type("suspend t1", "resume t2", "resume t1", "next x", "next t3", "startnext");

                Assert.True(held.TryTake(out current, 10000));
                Assert.Equal("t3", current);
                // The added template becomes a new test with a GUID ID; `startnext x` fails, and
                // `startnext t4` starts t4.
                input.Type("add added.yaml", "startnext x", "startnext t4");

                Assert.True(held.TryTake(out current, 10000));
                Assert.Equal("t4", current);
                // `help` is unknown, so it prints the command list; `cancel t2 t4` uses the
                // multi-ID cancel, which releases t4 and lets the added test start.
                input.Type("cancel t2", "help", "cancel t2 t4");

                Assert.True(held.TryTake(out current, 10000));
                // Cancelling every test ends the queue with no success, so the exit code is 1.
                input.Type("cancelall");
                Assert.Equal(1, run.Result);
                // 队列结束后没有当前测试: 命令失败; 服务抛出的异常也作为命令的失败打印, 程序不停
                input.Type("next t1", "add missing.yaml");
                input.End();
                Assert.True(input.Read.WaitOne(10000));
            }
            finally
            {
                input.End();
                service.OnTestStatus -= onStatus;
            }
            // The last Wait line for the template is the added test's, since `InsertTask` prints
            // it after the four initial ones.
            string added = Regex.Matches(output.ToString(), @"test (\w+) \(001005001\): Wait").Cast<Match>().Last().Groups[1].Value;
            // t2 never starts: it was reordered behind t3 and cancelled before its turn.
            Assert.Equal(new[] { "t1", "t3", "t4", added }, started);
            Assert.Equal("001005001", AppService.QueryTaskItembyId(added).func_meter_id);
            Assert.All(started, id => Assert.Equal(TestStatus.Defect, statuses[id].Last()));
            Assert.Contains(TestStatus.Suspend, statuses["t1"]);
            // Each started test leaves its own unfinished report file.
            Assert.Equal(4, AppService.ResultTestsSelect().Where(r => r.state == 1).Select(r => r.path).Distinct().Count());
            // 命令的打印: 失败的命令与命令列表
            string[] printed = output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => !Regex.IsMatch(l, @"^(\d|test |report |$)")).ToArray();
            Assert.Equal(new[] { "resume t2: failed", "next x: not found test where ID = x", "startnext x: not found test where ID = x", "cancel t2: failed", QueueRunner.Commands }, printed.Take(5));
            Assert.Equal("next t1: failed", printed[5]);
            Assert.StartsWith("add missing.yaml: Could not find file", printed[6]);
        }

        [Fact]
        public void QueueCheckStopsAtABadTemplate()
        {
            // The second template fails the queue check, so nothing runs and no report is created.
            Assert.Equal(1, new QueueRunner(new StringReader(""), output).Run(Paras(Template, "id: '001005001'\nmodeFreq: {frequency: '1900'}\n")));

            Assert.Contains("test t2 failed its check", output.ToString());
            Assert.Contains("not started: 0: content is not passive template content", output.ToString());
            // The failed check leaves no test in the queue.
            Assert.Equal("no test", service.CheckTestQueue(out string _).message);
            Assert.Empty(AppService.ResultTestsSelect());
        }

        [Fact]
        public void FailedPointIsRetriedOrCancelledFromInput()
        {
            BlockingCollection<string> held = HoldFirstPoints();
            // The scripted input answers the first prompt with retry and the second with cancel.
            Operator output = new Operator("r\nc\n");
            Task<int> run = Task.Run(() => new QueueRunner(output.Input, output).Run(Paras(Template)));
            Assert.True(held.TryTake(out string _, 10000));
            StandIn("PositionController").Dispose();
            release.Set();
            Assert.Equal(1, run.Result);

            // The same point fails twice: once before the retry answer and once before the cancel
            // answer.
            Assert.Equal(2, Regex.Matches(output.ToString(), @"test t1 error 903006: .*, theta:90, phi:0\}").Count);
            Assert.Contains("retry or cancel? [r/c] r", output.ToString());
            Assert.Contains("retry or cancel? [r/c] c", output.ToString());
            Assert.Contains("test t1 (001005001): Defect", output.ToString());
            // Only the first point's two results were stored before the cancel.
            Assert.Equal(2, Results(Assert.Single(AppService.ResultTestsSelect())).Count);
        }

        [Fact]
        public void E5071CTraceInDecibelsIsStoredAsComplexGain()
        {
            // The same passive template with its template ID changed to "001001001".
            Assert.Equal(0, new QueueRunner(new StringReader(""), output).Run(Paras(Template.Replace("001005001", "001001001"))));

            // 替身读数 -20.5 dB, 计入 theta 路损 35 dB (路损表 TRP 2000 MHz)
            Assert.Contains("2000 MHz Theta theta 90 phi 180: " + Math.Pow(10, 14.5 / 20).ToString("G6") + " 0", output.ToString());
            Assert.Equal(8, Results(Assert.Single(AppService.ResultTestsSelect())).Count);
        }
    }
}
