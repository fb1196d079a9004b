using System;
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
    /// 运行测试队列 (在授权检查之后): 打印状态, 原始数据, 异常与结果文件; 异常时的选择 (重试或取消) 读自输入
    /// </summary>
    public class QueueRunner
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly TestTaskService service = TestTaskService.Factory;
        private readonly ManualResetEvent queueEnd = new ManualResetEvent(false);
        private readonly Dictionary<string, TestStatus> lastStatus = new Dictionary<string, TestStatus>();

        public QueueRunner(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        /// <summary>
        /// 每个模板一条任务记录 (t_task_items) 与一个测试, 检查后运行队列直到结束
        /// </summary>
        /// <returns>0 全部测试成功, 否则 1</returns>
        public int Run(List<TestTemplatePara> paras)
        {
            paras.ForEach(p => AppService.TaskItemsInsert(new t_task_items { id = p.TestID, func_meter_id = TemplateBase.GetTemplateID(p.Content) ?? string.Empty }));
            return Execute(() =>
            {
                ReturnInfo ri = service.CreateNewTestQueue(paras);
                if (!ri.isOK) return ri;
                ri = service.CheckTestQueue(out string testID);
                if (!ri.isOK) output.WriteLine("test {0} failed its check", testID);
                return ri.isOK ? service.RunTestQueue() : ri;
            });
        }

        /// <summary>
        /// 从报告继续中断的测试 (无源测试)
        /// </summary>
        /// <returns>0 测试成功, 否则 1</returns>
        public int Continue(string reportID)
        {
            return Execute(() => service.ContinueTest(reportID, Guid.NewGuid().ToString("N")), reportID);
        }

        /// <summary>
        /// 开始并等到队列结束, 然后打印本次的报告 (新的报告与继续的报告)
        /// </summary>
        private int Execute(Func<ReturnInfo> start, string reportID = null)
        {
            HashSet<string> before = new HashSet<string>(AppService.ResultTestsSelect().Select(r => r.id).Where(id => id != reportID));
            service.OnTestStatus += OnTestStatus;
            service.DrawRawData += OnRawData;
            service.OnException += OnException;
            service.OnServiceInfo += OnServiceInfo;
            try
            {
                queueEnd.Reset();
                ReturnInfo ri = start();
                if (!ri.isOK)
                {
                    string msg = null;
                    Utils.GetErrorMsg(ri, ref msg);
                    output.WriteLine("not started: " + msg);
                    return 1;
                }
                queueEnd.WaitOne();
                // 队列线程在最后一个测试之后还等待一个测试间隔才退出
                Thread.Sleep(TestTaskService.TestInterval + 100);
                foreach (t_test_results report in AppService.ResultTestsSelect().Where(r => !before.Contains(r.id)))
                {
                    output.WriteLine("report {0}: {1} ({2})", report.id, Path.Combine(Environment.CurrentDirectory, report.path, report.name),
                        report.state == 2 ? "complete" : "unfinished, continue with: Station.exe continue " + report.id);
                }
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
            foreach (TestResultData data in args.Data)
                output.WriteLine("  {0} MHz {1} theta {2} phi {3}: {4}", data.freq, Name(data.polar), data.thetaAngle, data.phiAngle, string.Join(" ", data.values.Select(v => v.ToString("G6"))));
        }

        /// <summary>
        /// 枚举值的名称: 各个写法中第一个声明的
        /// </summary>
        private static string Name(Enum value)
        {
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).First(f => f.GetValue(null).Equals(value)).Name;
        }

        private ReturnInfo OnException(string msg, bool isContinue, string testID, int errorCode)
        {
            output.WriteLine("test {0} error {1}: {2}", testID, errorCode, msg);
            if (!isContinue)
                return null;
            output.Write("retry or cancel? [r/c] ");
            string answer = input.ReadLine();
            output.WriteLine(answer);
            return new ReturnInfo(answer == null || !answer.Trim().StartsWith("r", StringComparison.OrdinalIgnoreCase));
        }
    }
}
