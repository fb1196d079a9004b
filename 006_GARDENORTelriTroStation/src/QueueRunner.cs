/*
 * Drives one test queue from a text console. `Run` or `Continue` go through `Execute`, which
 * subscribes to the service events, starts the service and a background input reader, and blocks
 * until the service reports itself free. Status, raw data and error events are written to a
 * synchronized writer, and the last status seen for each test decides the exit code. Each input
 * line is either a queue command or, while `OnException` is waiting, the answer to its
 * retry/cancel prompt. The volatile `prompting` flag and the `answers` collection are the state
 * shared between the service's event thread and the reader thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.TestProcess.Service;

namespace GARDENOR.TelriTro.Station
{
    /// <summary>
    /// 运行测试队列 (在授权检查之后): 打印状态, 原始数据, 异常与结果文件; 输入的每一行是队列的一个命令, 异常时的选择 (重试或取消) 也读自输入
    /// </summary>
    public class QueueRunner
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        /// <summary>
        /// The service is the shared factory instance, so `Execute` removes its handlers in
        /// `finally`; otherwise a later runner on the same service would also receive this one's
        /// events.
        /// </summary>
        private readonly TestTaskService service = TestTaskService.Factory;
        /// <summary>
        /// Set only by `OnServiceInfo` when the service reports `Free`, and reset at the start of
        /// each `Execute` so an earlier set cannot end the wait at once.
        /// </summary>
        private readonly ManualResetEvent queueEnd = new ManualResetEvent(false);
        /// <summary>
        /// Keyed by test ID and holding only the latest status of each test; `Execute` reads it to
        /// choose the exit code.
        /// </summary>
        private readonly Dictionary<string, TestStatus> lastStatus = new Dictionary<string, TestStatus>();
        /// <summary>
        /// 提示等待时读到的行: 提示的回答
        /// </summary>
        private readonly BlockingCollection<string> answers = new BlockingCollection<string>();
        /// <summary>
        /// Volatile because it is written on the service's event thread in `OnException` and read
        /// on the reader thread in `ReadCommands`.
        /// </summary>
        private volatile bool prompting;
        /// <summary>
        /// 启动时的当前目录: add 的相对路径相对于它, 同 run 的模板
        /// </summary>
        private readonly string directory;

        /// <summary>
        /// 队列的命令
        /// </summary>
        public const string Commands = "commands: add <template.yaml> | suspend [<testID>] | resume <testID> | next <testID> | startnext [<testID>] | cancel <testID>... | cancelall | stop";

        public QueueRunner(TextReader input, TextWriter output, string directory = null)
        {
            this.input = input;
            // Synchronized because the event handlers and the reader thread write to it at the
            // same time.
            this.output = TextWriter.Synchronized(output);
            // A null directory falls back to the current directory at construction time.
            this.directory = directory ?? Environment.CurrentDirectory;
        }

        /// <summary>
        /// 每个模板一条任务记录 (t_task_items) 与一个测试, 检查后运行队列直到结束
        /// </summary>
        /// <returns>0 全部测试成功, 否则 1</returns>
        public int Run(List<TestTemplatePara> paras)
        {
            // Task records are written before the queue is created, so every printed test ID has
            // its record even when the check or the start fails.
            paras.ForEach(InsertTask);
            return Execute(() =>
            {
                // Create, check, then run, stopping at the first failure; a failed check prints
                // the failing test ID and returns that result, which `Execute` prints as "not
                // started".
                ReturnInfo ri = service.CreateNewTestQueue(paras);
                if (!ri.isOK) return ri;
                ri = service.CheckTestQueue(out string testID);
                if (!ri.isOK) output.WriteLine("test {0} failed its check", testID);
                return ri.isOK ? service.RunTestQueue() : ri;
            });
        }

        /// <summary>
        /// 测试的任务记录 (t_task_items); 打印测试ID, 供命令使用
        /// </summary>
        private void InsertTask(TestTemplatePara para)
        {
            // A template whose ID cannot be read is stored and printed with an empty template ID.
            string templateID = TemplateBase.GetTemplateID(para.Content) ?? string.Empty;
            AppService.TaskItemsInsert(new t_task_items { id = para.TestID, func_meter_id = templateID });
            output.WriteLine("test {0} ({1}): {2}", para.TestID, templateID, Name(TestStatus.Wait));
        }

        /// <summary>
        /// 从报告继续中断的测试 (无源测试)
        /// </summary>
        /// <returns>0 测试成功, 否则 1</returns>
        public int Continue(string reportID)
        {
            // The report being continued is passed to `Execute` so it counts as part of this run
            // and is printed again at the end; a fresh GUID goes to the service as the second
            // argument.
            return Execute(() => service.ContinueTest(reportID, Guid.NewGuid().ToString("N")), reportID);
        }

        /// <summary>
        /// 开始并等到队列结束, 然后打印本次的报告 (新的报告与继续的报告)
        /// </summary>
        private int Execute(Func<ReturnInfo> start, string reportID = null)
        {
            // Snapshot of the report IDs that exist before the run, taken before the handlers are
            // attached; only reports missing from it are printed afterwards.
            HashSet<string> before = new HashSet<string>(AppService.ResultTestsSelect().Select(r => r.id).Where(id => id != reportID));
            service.OnTestStatus += OnTestStatus;
            service.DrawRawData += OnRawData;
            service.OnException += OnException;
            service.OnServiceInfo += OnServiceInfo;
            try
            {
                queueEnd.Reset();
                // If the start fails, the background reader is never started, and the `finally`
                // block still removes the handlers.
                ReturnInfo ri = start();
                if (!ri.isOK)
                {
                    string msg = null;
                    Utils.GetErrorMsg(ri, ref msg);
                    output.WriteLine("not started: " + msg);
                    return 1;
                }
                // The reader runs as a background thread, so a `ReadLine` still blocked after the
                // queue ends does not keep the process alive.
                new Thread(ReadCommands) { IsBackground = true }.Start();
                queueEnd.WaitOne();
                // 队列线程在最后一个测试之后还等待一个测试间隔才退出
                Thread.Sleep(TestTaskService.TestInterval + 100);
                foreach (t_test_results report in AppService.ResultTestsSelect().Where(r => !before.Contains(r.id)))
                {
                    // The report location is resolved against the current directory, which
                    // `Program` has set to the program directory.
                    output.WriteLine("report {0}: {1} ({2})", report.id, Path.Combine(Environment.CurrentDirectory, report.path, report.name),
                        report.state == 2 ? "complete" : "unfinished, continue with: Station.exe continue " + report.id);
                }
                // Example: final statuses {t1: Successful, t2: SuccessNext} give 0, while any
                // other status, or no status event at all, gives 1.
                return lastStatus.Count > 0 && lastStatus.Values.All(s => s == TestStatus.Successful || s == TestStatus.SuccessNext) ? 0 : 1;
            }
            finally
            {
                service.OnTestStatus -= OnTestStatus;
                service.DrawRawData -= OnRawData;
                service.OnException -= OnException;
                service.OnServiceInfo -= OnServiceInfo;
            }
        }

        private void OnServiceInfo(TestServiceInfoArgs info)
        {
            // Every other service status is ignored; only `Free` ends the wait in `Execute`.
            if (info.Status == TestServiceStatus.Free)
                queueEnd.Set();
        }

        private void OnTestStatus(string testID, string templateID, DateTime actionTime, TestStatus status)
        {
            lastStatus[testID] = status;
            output.WriteLine("{0:HH:mm:ss} test {1} ({2}): {3}", actionTime, testID, templateID, Name(status));
        }

        private void OnRawData(RawDataArgs args)
        {
            // Each measured point prints on its own line, with values in "G6" format, e.g.
            // 0.123456789 prints as 0.123457.
            foreach (TestResultData data in args.Data)
                output.WriteLine("  {0} MHz {1} theta {2} phi {3}: {4}", data.freq, Name(data.polar), data.thetaAngle, data.phiAngle, string.Join(" ", data.values.Select(v => v.ToString("G6"))));
        }

        /// <summary>
        /// 枚举值的名称: 各个写法中第一个声明的
        /// </summary>
        private static string Name(Enum value)
        {
            // `First` throws `InvalidOperationException` when the value matches no declared
            // member, such as an undefined numeric value.
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).First(f => f.GetValue(null).Equals(value)).Name;
        }

        private ReturnInfo OnException(string msg, bool isContinue, string testID, int errorCode)
        {
            output.WriteLine("test {0} error {1}: {2}", testID, errorCode, msg);
            // An error that cannot be continued is only printed; null is returned without any
            // prompt.
            if (!isContinue)
                return null;
            // The flag is raised before the prompt is written, so the next line the reader gets is
            // routed to `answers` rather than run as a command.
            prompting = true;
            output.Write("retry or cancel? [r/c] ");
            // Blocks the service's thread until the reader supplies a line; after `CompleteAdding`
            // at end of input, `TryTake` returns false and leaves `answer` null.
            answers.TryTake(out string answer, Timeout.Infinite);
            prompting = false;
            output.WriteLine(answer);
            // The flag is false only for an answer that starts with r or R after trimming, e.g. "
            // Retry"; "c", an empty line or end of input all give true.
            return new ReturnInfo(answer == null || !answer.Trim().StartsWith("r", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 唯一读输入者: 提示等待时, 下一行是它的回答, 否则是一个命令; 输入结束后, 提示取消
        /// </summary>
        private void ReadCommands()
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (prompting)
                    answers.Add(line);
                else
                    Command(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            // Releases an `OnException` prompt that is still waiting, so end of input counts as a
            // cancel rather than a hang.
            answers.CompleteAdding();
        }

        /// <summary>
        /// 执行一个命令, 测试ID 同运行所打印的; 失败时打印其信息 (没有当前测试时, 服务的部分命令抛出异常; 读不到的模板也是)
        /// </summary>
        private void Command(string[] words)
        {
            // Blank lines and lines of only spaces or tabs are ignored.
            if (words.Length == 0) return;
            // Only the second word is taken as the ID; `cancel` alone uses all words after the
            // verb.
            string id = words.Length > 1 ? words[1] : null;
            ReturnInfo ri;
            try
            {
                switch (words[0])
                {
                    // The `when id != null` guards send `add`, `resume`, `next` or `cancel`
                    // without an argument to `default`, which prints the command list.
                    case "add" when id != null: ri = Add(id); break;
                    case "suspend": ri = id == null ? service.SuspendTest() : service.SuspendTest(id); break;
                    case "resume" when id != null: ri = service.ResumeTest(id); break;
                    case "next" when id != null: ri = service.SetNextTest(id); break;
                    case "startnext": ri = id == null ? service.StartNext() : service.StartNext(id); break;
                    // One ID goes to `CancelTest`; two or more go together to `CancelTests`.
                    case "cancel" when id != null: ri = words.Length == 2 ? service.CancelTest(id) : service.CancelTests(words.Skip(1).ToArray()); break;
                    case "cancelall": ri = service.CancelAllTests(); break;
                    case "stop": ri = service.EmergencyStop(); break;
                    // Unknown verbs print the command list and return before `ri` is checked, so
                    // they are not reported as failures.
                    default: output.WriteLine(Commands); return;
                }
            }
            catch (Exception e)
            {
                // Exceptions, including a missing template file in `Add`, become a failed result,
                // so the reader loop keeps running.
                ri = new ReturnInfo(false, 0, e.Message);
            }
            if (!ri.isOK)
                output.WriteLine("{0}: {1}", string.Join(" ", words), string.IsNullOrEmpty(ri.message) ? "failed" : ri.message);
        }

        /// <summary>
        /// 把模板加入队列: 一个新的测试ID 与一条任务记录, 同 run; 然后检查队列 (测试在检查时读模板与路损)
        /// </summary>
        private ReturnInfo Add(string file)
        {
            // `Path.Combine` returns `file` unchanged when it is rooted; otherwise it resolves
            // against the start directory. `ReadAllText` throws for a missing file before any task
            // record is written.
            TestTemplatePara para = new TestTemplatePara { Content = File.ReadAllText(Path.Combine(directory, file)), TestID = Guid.NewGuid().ToString("N") };
            InsertTask(para);
            ReturnInfo ri = service.AddTestObject(para);
            // The queue is checked only when the add succeeded; the test ID the check reports is
            // discarded.
            return ri.isOK ? service.CheckTestQueue(out string _) : ri;
        }
    }
}
