/*
 * Event argument and parameter types for the test process. RawDataArgs, ExceptionArgs and EndArgs
 * set get-only properties once in their constructors, and each carries the test ID and mode with
 * its payload. TestServiceInfoArgs and TestTemplatePara are settable carriers that the caller
 * fills in.
 */
using System;
using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.Base.Interface.ITestProcess
{
    /// <summary>
    /// 原始数据事件参数
    /// </summary>
    public class RawDataArgs : EventArgs
    {
        /// <summary>
        /// The caller's list is kept by reference, so later changes to it are visible to handlers.
        /// </summary>
        public List<TestResultData> Data { get; }

        /// <summary>
        /// 测试已用时间
        /// </summary>
        public TimeSpan Elapsed { get; }

        public EnumModeType TestMode { get; }

        public string TestID { get; }

        /// <summary>
        /// 报告ID (t_test_results 的 id)
        /// </summary>
        public string ReportID { get; }

        /// <summary>
        /// 附加数据
        /// </summary>
        public object Extra { get; }

        /// <summary>
        /// Extra defaults to null when the raiser has nothing extra to attach.
        /// </summary>
        public RawDataArgs(List<TestResultData> data, TimeSpan elapsed, EnumModeType testMode, string testID, string reportID, object extra = null)
        {
            Data = data;
            Elapsed = elapsed;
            TestMode = testMode;
            TestID = testID;
            ReportID = reportID;
            Extra = extra;
        }
    }

    /// <summary>
    /// 测试异常事件参数
    /// </summary>
    public class ExceptionArgs : EventArgs
    {
        public string TestID { get; }

        public string Msg { get; }

        /// <summary>
        /// 是否可以继续 (重试)
        /// </summary>
        public bool IsContinue { get; }

        public EnumModeType TestMode { get; }

        public int ErrorCode { get; }

        /// <summary>
        /// The isContinue value is what lets a handler choose to retry rather than only cancel.
        /// </summary>
        public ExceptionArgs(string testID, string msg, bool isContinue, EnumModeType testMode, int errorCode)
        {
            TestID = testID;
            Msg = msg;
            IsContinue = isContinue;
            TestMode = testMode;
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// 测试状态事件参数
    /// </summary>
    public class EndArgs : EventArgs
    {
        public TestStatus Status { get; }

        public EnumModeType TestMode { get; }

        public string TestID { get; }

        /// <summary>
        /// Since the Status aliases share values, handlers see only the underlying value. For
        /// example, Canceled and Failed both arrive as 3.
        /// </summary>
        public EndArgs(TestStatus status, EnumModeType testMode, string testID)
        {
            Status = status;
            TestMode = testMode;
            TestID = testID;
        }
    }

    /// <summary>
    /// 测试服务信息: 服务状态与每个测试的状态
    /// </summary>
    public class TestServiceInfoArgs : EventArgs
    {
        /// <summary>
        /// Unlike the event args, Status is settable so one instance can be filled in step by step.
        /// </summary>
        public TestServiceStatus Status { get; set; }

        /// <summary>
        /// 测试ID - 测试状态
        /// </summary>
        public Dictionary<string, TestStatus> TestStatus { get; } = new Dictionary<string, TestStatus>();
    }

    /// <summary>
    /// 加入测试队列的模板
    /// </summary>
    public class TestTemplatePara
    {
        /// <summary>
        /// 模板文本 (YAML)
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 测试ID (t_task_items 的 id)
        /// </summary>
        public string TestID { get; set; }
    }
}
