using System;
using System.Reflection;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.Base.Interface.ITestProcess
{
    /// <summary>
    /// 测试: 测试队列中的一项
    /// </summary>
    public interface ITest
    {
        /// <summary>
        /// 测试ID (任务表 t_task_items 的 id)
        /// </summary>
        string TestID { get; }

        /// <summary>
        /// 测试模板
        /// </summary>
        ITemplate Template { get; }
    }

    /// <summary>
    /// 测试前检查
    /// </summary>
    public interface ITestCheck
    {
        /// <summary>
        /// 解析模板, 检查连接, 测试序列与文件
        /// </summary>
        ReturnInfo TestCheck();
    }

    /// <summary>
    /// 测试信息
    /// </summary>
    public interface ITestInformation
    {
        TestStatus Status { get; }

        DateTime testStartTime { get; }

        EnumModeType TestMode { get; }

        /// <summary>
        /// 创建结果文件与数据库记录
        /// </summary>
        ReturnInfo Initialized();
    }

    /// <summary>
    /// 测试过程控制
    /// </summary>
    public interface ITestProcessCtrl
    {
        ReturnInfo StartTest();

        ReturnInfo Suspend();

        ReturnInfo Resume();

        ReturnInfo Cancel();

        ReturnInfo EmergencyStop();
    }

    /// <summary>
    /// 测试数据与状态事件
    /// </summary>
    public interface IDataAction
    {
        /// <summary>
        /// 每个测试点的原始数据
        /// </summary>
        event Action<RawDataArgs> RawData;

        /// <summary>
        /// 测试异常; 返回操作者的选择: null 无人处理, isOK 为 true 取消, 否则重试
        /// </summary>
        event Func<ExceptionArgs, ReturnInfo> TestException;

        /// <summary>
        /// 测试状态改变
        /// </summary>
        event Action<EndArgs> TestStatus;
    }

    /// <summary>
    /// 测试结果文件
    /// </summary>
    public interface IDataBaseProcess
    {
        /// <summary>
        /// 删除本次测试的结果文件夹
        /// </summary>
        void DeleteTestFile();
    }

    /// <summary>
    /// 测试功能 (测试类的标记)
    /// </summary>
    public interface ITestFunction
    {
    }

    /// <summary>
    /// 测试点
    /// </summary>
    public interface ITestPoint
    {
        /// <summary>
        /// 频率
        /// </summary>
        double Freq { get; }
    }

    /// <summary>
    /// 测试信息的扩展方法
    /// </summary>
    public static class TestInformationExtension
    {
        /// <summary>
        /// 按报告重新测试: 调用测试类自己的 InitiAnewTest(string), 测试类没有时返回失败
        /// </summary>
        /// <param name="test">测试</param>
        /// <param name="reportID">报告ID</param>
        public static ReturnInfo InitiAnewTest(this ITestInformation test, string reportID)
        {
            MethodInfo method = test.GetType().GetMethod("InitiAnewTest", new[] { typeof(string) });
            if (method == null || method.ReturnType != typeof(ReturnInfo))
            {
                return new ReturnInfo(false, 0, "The test not suppert this function");
            }
            return (ReturnInfo)method.Invoke(test, new object[] { reportID });
        }
    }
}
