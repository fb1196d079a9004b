namespace GARDENOR.TelriTro.Base.Interface.ITestProcess
{
    /// <summary>
    /// 测试状态 (各测试文件的不同写法是同一状态的别名).
    /// 测试结束于 Successful, Failed, Defect 或 SuccessNext, TestTaskService 在这些状态释放队列;
    /// 同一 switch 中需区分的写法取不同的结束值.
    /// </summary>
    public enum TestStatus
    {
        /// <summary>
        /// 等待测试 (初始状态)
        /// </summary>
        Wait = 0,

        /// <summary>
        /// 测试中
        /// </summary>
        Running = 1,
        Start = Running,
        Started = Running,
        Test = Running,
        runing = Running,
        Testing = Running,
        Continue = Running,

        /// <summary>
        /// 正常结束 (值与 t_test_results.state 的完成值 2 相同)
        /// </summary>
        Successful = 2,
        Complete = Successful,
        Completed = Successful,
        complete = Successful,
        End = Successful,
        Finished = Successful,
        Finish = Successful,
        EndOfTestlNormal = Successful,
        Done = Successful,

        /// <summary>
        /// 异常结束
        /// </summary>
        Failed = 3,
        Error = Failed,
        error = Failed,
        Exception = Failed,
        ExceptionStop = Failed,
        /// <summary>
        /// LteSiso 的异常结束; WifiSiso, LteMimo 的取消 (LteSiso 的 switch 要求与 Cancel 不同)
        /// </summary>
        Canceled = Failed,

        /// <summary>
        /// 取消结束
        /// </summary>
        Defect = 4,
        Cancel = Defect,
        cancel = Defect,
        Cancle = Defect,
        ManuallyExit = Defect,
        Aborted = Defect,
        Break = Defect,
        /// <summary>
        /// LteMimo 迭代失败 (LteMimo 的 switch 要求与 Done, Failed 不同)
        /// </summary>
        IterationFail = Defect,
        /// <summary>
        /// WifiSiso 的异常结束 (WifiSiso 的 switch 要求与 Canceled 不同)
        /// </summary>
        BadCaceled = Defect,

        /// <summary>
        /// 成功, 继续下一个测试
        /// </summary>
        SuccessNext = 5,

        /// <summary>
        /// 暂停
        /// </summary>
        Suspend = 6,
        Suspended = Suspend,
        Pause = Suspend,
        pause = Suspend,
        TestPause = Suspend,

        /// <summary>
        /// 急停
        /// </summary>
        EmergencyStop = 7,
        emergencyStop = EmergencyStop,
        Emergency = EmergencyStop,
        Paused = EmergencyStop,
        Stop = EmergencyStop,
        Stopped = EmergencyStop,
    }

    /// <summary>
    /// 测试服务状态
    /// </summary>
    public enum TestServiceStatus
    {
        Free = 0,
        Busy = 1,
    }
}
