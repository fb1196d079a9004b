/*
 * Runs queued test objects one at a time on a background worker thread and relays their data,
 * exceptions and status to subscribers. A queue is built with CreateNewTestQueue or AddTestObject,
 * or rebuilt from a stored report by ContinueTest or AnewTest. RunTestQueue then starts TestTask,
 * which takes each test from the front and subscribes to its events. It starts or resumes the test
 * and blocks on resetEvent until Action_TestStatus sees a terminal status. The public control
 * methods act on the shared currentTest, testQueue, Status and per-test status map while that
 * thread runs. The single instance comes from Factory.
 */
using System;
using GARDENOR.TelriTro.Base;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.HAL.Interface.Common;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.TestProcess.Passive;
using System.Collections.Concurrent;

namespace GARDENOR.TelriTro.TestProcess.Service
{
    public class TestTaskService
    {
        /// <summary>
        /// Lazily created by Factory; obj is the lock that guards its creation.
        /// </summary>
        private static TestTaskService instance = null;
        private static readonly object obj = new object();
        public static TestTaskService Factory
        {
            get {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both passed the outer check from each
                // creating an instance.
                if (instance == null)
                {
                    lock (obj)
                    {
                        if (instance == null)
                        {
                            instance = new TestTaskService();
                        }
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// 测试间隔
        /// </summary>
        public static int TestInterval = 1000;

        /// <summary>
        /// Holds the worker thread; RunTestQueue creates a new one for every run.
        /// </summary>
        private Thread task = null;
        /// <summary>
        /// Pending tests in run order; index 0 runs next, which is why StartNext and SetNextTest
        /// reorder by moving a test to index 0.
        /// </summary>
        private List<ITest> testQueue = new List<ITest>();//这个是测试队列
        /// <summary>
        /// Receives whichever test was current each time Dequeue is called.
        /// </summary>
        private List<ITest> testOverQueue = new List<ITest>();//这个是测试结束队列
        /// <summary>
        /// Written by the worker thread and read by the control methods; the worker loop ends when
        /// Dequeue leaves this null.
        /// </summary>
        private ITest currentTest = null;//这个是当前测试
        /// <summary>
        /// Free is the only state in which a new queue can be built or run; TestTask sets Busy,
        /// while ClearQueue, the cancel paths, EmergencyStop, UpdataServiceInfo and TestTask's
        /// finally block set Free.
        /// </summary>
        public TestServiceStatus Status { get; set; }
        /// <summary>
        /// Starts unsignaled; TestTask resets it before each test and waits on it, and it is set on
        /// a terminal status report, by EmergencyStop and when the worker exits.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(false);
        /// <summary>
        /// 测试异常事件
        /// </summary>
        public event ExceptionHanlder OnException;
        /// <summary>
        /// 测试队列信息事件
        /// </summary>
        public event Action<TestServiceInfoArgs> OnServiceInfo;
        /// <summary>
        /// 测试所有状态上报
        /// </summary>
        public event TestStatusHanlder OnTestStatus;
        /// <summary>
        /// Returns a ReturnInfo so the handler's answer can be passed back to the test through
        /// Action_TestException.
        /// </summary>
        public delegate ReturnInfo ExceptionHanlder(string msg, bool isContinue, string testId, int errorCode);
        public delegate void TestStatusHanlder(string testID,string templateID, DateTime actionTime, TestStatus status);
        /// <summary>
        /// 传递原始数据绘图
        /// </summary>
        public event Action<RawDataArgs> DrawRawData;//用来绘制原始数据图形
        /// <summary>
        /// 测试服务实时信息数据
        /// </summary>
        private TestServiceInfoArgs testServiceInfo = new TestServiceInfoArgs();

        public static List<double> robotSection = new List<double>();
        public static double currentRobotSection = 3;
        /// <summary>
        /// 检测测试队列
        /// </summary>
        /// <param name="testID">测试ID</param>
        /// <returns></returns>
        public ReturnInfo CheckTestQueue(out string testID)
        {
            // Stays null unless a queued test fails its check.
            testID = null;
            ReturnInfo ri = new ReturnInfo(true);
            // An empty queue is reported as a failure with code 0 rather than as success.
            if (testQueue.Count == 0)
            {
                LogHelper.DebugUpper("CheckTestQueue error:found 0 test", LogDisplay.TEST);
                return new ReturnInfo(false, 0, "no test");
            }
            for (int i = 0; i < testQueue.Count; i++)
            {
                // Checks tests in queue order and stops at the first failure; for a queue A, B, C
                // where B fails, testID becomes B's ID and C is never checked.
                ri = (testQueue[i] as ITestCheck).TestCheck();
                if (!ri.isOK)
                {
                    testID = testQueue[i].TestID;
                    string msg = null;
                    Utils.GetErrorMsg(ri, ref msg);
                    LogHelper.DebugUpper("CheckTestQueue error:" + testID + ":" + msg, LogDisplay.TEST);
                    // The whole queue is discarded, not only the failing test, and Status returns
                    // to Free.
                    ClearQueue();
                    return ri;
                }
            }
            // Reached only when every queued test passed its check.
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 清空队列
        /// </summary>
        private void ClearQueue()
        {
            // The status map is cleared together with both queues, so IDs from a previous run do
            // not remain in the reported service info.
            testQueue.Clear();
            testOverQueue.Clear();
            testServiceInfo.TestStatus.Clear();
            // currentTest is left as it is; only the queues, the map and Status are reset.
            Status = TestServiceStatus.Free;
            LogHelper.DebugUpper("Clear test queue testServiceStatus is free", LogDisplay.TEST);
        }

        /// <summary>
        /// 获取测试模板
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private ITest GetTestObject(string content, string testID)
        {
            try
            {
                // The template ID is read from the content itself; a blank ID is reported through
                // OnException as non-continuable and yields null.
                string templateID = TemplateBase.GetTemplateID(content);
                if(!CommonFunction.IsNullOrWhiteSpace(templateID))
                {
                    // The test is built from the template ID, the test ID and the full content.
                    return FactoryHelper.CreateObjUseTID<ITest>(templateID, testID, content);
                }
                else
                {
                    string msg = "Not found templateID";
                    LogHelper.DebugUpper("GetTestObject error:" + msg, LogDisplay.TEST);
                    OnException?.Invoke(msg, false, testID, 0);
                    return null;
                }
            }
            catch(Exception ex)
            {
                // Any exception from parsing or creation is logged and reported; callers treat the
                // null result as a failure.
                LogHelper.DebugUpper("GetTestObject exception:" + ex.ToString(), LogDisplay.TEST);
                OnException?.Invoke(ex.Message, false, testID, 0);
                return null;
            }
        }
        /// <summary>
        /// 通过报告获取模板
        /// </summary>
        /// <param name="reportID"></param>
        /// <param name="content"></param>
        public ReturnInfo GetContentFromReport(string reportID, out string content)
        {
            // The report file path is the working directory combined with the record's path and
            // name.
            t_test_results model = AppService.TestResultsSelect(reportID); //从数据库读取报告数据
            // A missing record yields an empty file name, which fails File.Exists below, so a
            // missing record and a missing file give the same error.
            string fileName = model == null ? string.Empty : Path.Combine(Environment.CurrentDirectory, model.path, model.name);
            content = string.Empty;

            if (!File.Exists(fileName))
            {
                string msg = "Not found this report";
                LogHelper.DebugUpper("GetContentFromReport error:" + msg, LogDisplay.TEST);
                return new ReturnInfo(false, 0, msg);
            }
            // The report file is disposed right after reading; content is the value of the first
            // meta entry named "template", or null if none exists.
            using (GtbService gtbService = new GtbService(fileName))
            {
                content = gtbService.MetaSelect().FirstOrDefault(i => i.name == "template")?.value;
            }

            // Catches both a missing template entry and a blank one.
            if (CommonFunction.IsNullOrWhiteSpace(content))
            {
                string msg = "This template is null";
                LogHelper.DebugUpper("GetContentFromReport error:" + msg, LogDisplay.TEST);
                return new ReturnInfo(false, 0, msg);
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 从报告继续测试
        /// </summary>
        /// <param name="reportID"></param>
        /// <param name="testID"></param>
        /// <returns></returns>
        public ReturnInfo ContinueTest(string reportID, string testID)
        {
            ReturnInfo ri = new ReturnInfo(false);
            // A continuation is refused unless the service is Free.
            if (Status != TestServiceStatus.Free)
            {
                string strError = "Test factory is busy with test";
                LogHelper.DebugUpper("ContinueTest error:" + strError, LogDisplay.TEST);
                return new ReturnInfo(false, 0, strError);
            }
            else
            {
                // The queue is cleared before the report is read, so a failed lookup still leaves
                // an empty queue.
                ClearQueue();
                ri = GetContentFromReport(reportID, out string content);
                if (ri.isOK == false)
                {
                    return ri;
                }
                string templateID = TemplateBase.GetTemplateID(content);
                // Only these four template IDs can be continued, and all of them are handled by
                // PassiveTest.
                switch (templateID)
                {
                    case "001001001":
                    case "001005001":
                    case "001006001":
                    case "001011001":
                        {
                            // The test is created without template data and filled from the report
                            // under the given testID.
                            PassiveTest test = new PassiveTest(null, null);
                            ri = test.InitiContinueTest(reportID, testID);
                            if (ri.isOK == false)
                            {
                                return ri;
                            }
                            testQueue.Add(test);
                            testServiceInfo.TestStatus.Add(testID, TestStatus.Wait);
                            // The worker starts at once; the returned value reflects only whether
                            // the thread was started.
                            ri = RunTestQueue();
                        }
                        break;
                    default:
                        {
                            string strError = "The test not suppert this function or template is null";
                            LogHelper.DebugUpper("ContinueTest error:" + strError, LogDisplay.TEST);
                            return new ReturnInfo(false, 0, strError);
                        }
                }
                return ri;
            }
        }

        /// <summary>
        /// 重新开始测试
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Obsolete("废弃")]
        public ReturnInfo AnewTest(string id)
        {
            // Refused unless Free, as in the other queue-building paths.
            if (Status != TestServiceStatus.Free)
            {
                return new ReturnInfo(false, 0, "Test factory is busy with test");
            }

            ReturnInfo ri = GetContentFromReport(id, out string content);
            if (ri.isOK == false)
            {
                return ri;
            }

            // A fresh test ID is generated as a GUID in "N" format (32 hex digits, no hyphens).
            ITest test = GetTestObject(content, Guid.NewGuid().ToString("N"));
            if (test == null)
            {
                return new ReturnInfo(false, 0, "The test not suppert this function");
            }

            // Initialization from the report happens before ClearQueue, so a failure here leaves
            // the existing queue untouched, unlike ContinueTest.
            ri = (test as ITestInformation).InitiAnewTest(id);
            if (ri.isOK == false)
            {
                return ri;
            }
            // Only this one test is queued, and it runs immediately.
            ClearQueue();
            testQueue.Add(test);
            testServiceInfo.TestStatus.Add(test.TestID, TestStatus.Wait);
            return RunTestQueue();
        }

        /// <summary>
        /// 添加测试模板进入序列Test
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public ReturnInfo AddTestObject(TestTemplatePara para)
        {
            // Captured before the test is created, so the suspend and resume below are paired on
            // the same decision.
            bool isBusy = Status == TestServiceStatus.Busy;
            ITest test = GetTestObject(para.Content, para.TestID);
            if (test == null)
            {
                string error = "content error where testID = " + para.TestID;
                LogHelper.DebugUpper("AddTestObject error:" + error, LogDisplay.TEST);
                return new ReturnInfo(false, 0, error);
            }

            // While Busy, the current test is suspended while the queue and status map change,
            // then resumed; the new test is appended, so it runs after those already queued.
            if (isBusy)
                (currentTest as ITestProcessCtrl).Suspend();
            testQueue.Add(test);
            testServiceInfo.TestStatus.Add(para.TestID, TestStatus.Wait);
            if (isBusy)
                (currentTest as ITestProcessCtrl).Resume();
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 创建一个新队列
        /// </summary>
        /// <param name="paras"></param>
        /// <returns></returns>
        public ReturnInfo CreateNewTestQueue(List<TestTemplatePara> paras)
        {
            // New queues can only be built while no run is active.
            if (Status != TestServiceStatus.Free)
            {
                string strError = "Test factory is busy with test";
                LogHelper.DebugUpper("CreateNewTestQueue error:" + strError, LogDisplay.TEST);
                return new ReturnInfo(false, 0, strError);
            }
            // Starts from an empty queue and map so IDs from an earlier run cannot collide.
            ClearQueue();
            foreach (TestTemplatePara op in paras)
            {
                // Stops at the first bad template but keeps the entries already added; for [A, bad
                // B, C], A stays queued, B's error is returned and C is never read.
                ReturnInfo ri = AddTestObject(op);
                if (!ri.isOK)
                    return ri;
            }
            // Reached with an empty list of parameters; nothing has been queued.
            if (testQueue.Count == 0)
            {
                string strError = "no effective template";
                LogHelper.DebugUpper("CreateNewTestQueue error:" + strError, LogDisplay.TEST);
                return new ReturnInfo(false, 0, strError);
            }
            // The queue is only built here; nothing runs until RunTestQueue is called.
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 从队列获取测试模块，将队首元素移出队列
        /// </summary>
        /// <returns></returns>
        private ITest Dequeue()
        {
            //加入测试过的队列
            if (currentTest != null)
                testOverQueue.Add(currentTest);
            //获取当前队列第一个元素
            ITest test = testQueue.FirstOrDefault();
            //移出队列
            testQueue.Remove(test);
            // The previous current test is archived before the front is taken; on an empty queue
            // this returns null, Remove(null) changes nothing, and null ends TestTask's loop.
            return test;
        }

        /// <summary>
        /// 运行测试队列
        /// </summary>
        /// <returns></returns>
        public ReturnInfo RunTestQueue()
        {
            // Only Free is checked here; the thread itself sets Busy once it has dequeued the
            // first test.
            if (Status == TestServiceStatus.Free)
            {
                //创建线程
                task = new Thread(TestTask);
                // A background thread does not keep the process alive if the application exits
                // mid-run.
                task.IsBackground = true;//设置是否为后台线程
                task.Start();
                return new ReturnInfo(true);
            }
            else
            {
                string strError = "Test factory is busy with test";
                LogHelper.DebugUpper("RunTestQueue error:" + strError, LogDisplay.TEST);
                return new ReturnInfo(false, 0, strError);
            }
        }

        /// <summary>
        /// 测试任务
        /// </summary>
        private void TestTask()
        {
            try
            {
                // currentTest and Status are set on this thread, so control methods may still see
                // the previous values just after RunTestQueue returns.
                currentTest = this.Dequeue();
                Status = TestServiceStatus.Busy;
                testServiceInfo.Status = Status;
                while (currentTest != null)
                {
                    // Reset before each test so that a Set left over from the previous test cannot
                    // release the wait below early.
                    resetEvent.Reset();
                    IDataAction observe = currentTest as IDataAction;
                    // Handlers are attached per test and detached before the next Dequeue, so a
                    // finished test can no longer report into the service.
                    observe.RawData += this.Action_RawData;
                    observe.TestException += Action_TestException;
                    observe.TestStatus += Action_TestStatus;
                    // A test in Continue status was already loaded from a report by ContinueTest,
                    // so Initialized is skipped for it.
                    if ((currentTest as ITestInformation).Status != TestStatus.Continue)
                    {
                        ReturnInfo ri = (currentTest as ITestInformation).Initialized();
                        if (ri.isOK == false)
                        {
                            string errMsg = null;
                            Utils.GetErrorMsg(ri, ref errMsg);
                            string str = "Test initialized error:" + currentTest.TestID + ":" + errMsg;
                            LogHelper.DebugUpper(str, LogDisplay.TEST);
                            // A failed initialization is reported as non-continuable, the test
                            // file is deleted, the test is marked Failed and the service info is
                            // pushed, and the loop moves on without waiting on resetEvent.
                            Action_TestException(new ExceptionArgs(currentTest.TestID, str, false, (currentTest as ITestInformation).TestMode, 0));

                            (currentTest as IDataBaseProcess).DeleteTestFile();

                            testServiceInfo.TestStatus[currentTest.TestID] = TestStatus.Failed;
                            OnServiceInfo?.Invoke(testServiceInfo);
                            observe.RawData -= this.Action_RawData;
                            observe.TestException -= Action_TestException;
                            observe.TestStatus -= Action_TestStatus;
                            currentTest = Dequeue();
                            // Pauses for TestInterval between tests, here after a failed
                            // initialization.
                            CommonFunction.DoBusyWait(TestInterval);
                            continue;
                        }
                    }
                    ITestProcessCtrl control = currentTest as ITestProcessCtrl;
                    // A suspended test is resumed rather than started from the beginning.
                    if ((currentTest as ITestInformation).Status == TestStatus.Suspend)
                    {
                        control.Resume();
                    }
                    else
                    {
                        control.StartTest();
                    }
                    // The start is reported with the test's own start time rather than the current
                    // time.
                    OnTestStatus?.Invoke(currentTest.TestID, currentTest.Template.GetTemplateID(), (currentTest as ITestInformation).testStartTime, (currentTest as ITestInformation).Status);
                    // Blocks this thread until Action_TestStatus sees Successful, Failed, Defect
                    // or SuccessNext, or until EmergencyStop sets the event.
                    resetEvent.WaitOne();

                    observe.RawData -= this.Action_RawData;
                    observe.TestException -= Action_TestException;
                    observe.TestStatus -= Action_TestStatus;
                    // The finished test goes to testOverQueue, and the next test is taken from the
                    // front, which may have been reordered while waiting.
                    currentTest = Dequeue();
                    // Spaces consecutive tests by TestInterval, the same pause used after a failed
                    // initialization.
                    CommonFunction.DoBusyWait(TestInterval);
                }
                // Reached normally only when Dequeue has returned null.
                LogHelper.DebugUpper("all test end of run", LogDisplay.TEST);
            }
            catch (Exception ex)
            {
                // An exception ends the whole run; the tests still queued are dropped in the
                // finally block.
                LogHelper.DebugUpper(String.Format("test exception where testID = {0}:{1}", currentTest.TestID, ex), LogDisplay.TEST);
            }
            finally
            {
                // Runs on both normal and exceptional exit, so the service always returns to Free,
                // any waiter on resetEvent is released and the rest of the queue is discarded.
                Status = TestServiceStatus.Free;
                resetEvent.Set();
                testQueue.Clear();
                testServiceInfo.Status = Status;
                OnServiceInfo?.Invoke(testServiceInfo);
            }
        }

        /// <summary>
        /// 开始下一个测试，未测试或暂停的
        /// </summary>
        /// <returns></returns>
        public ReturnInfo StartNext()
        {
            // Returns failure when no test is running.
            if (currentTest == null)
                return new ReturnInfo(false);
            ITestProcessCtrl test = currentTest as ITestProcessCtrl;
            // Cancels the current test; TestTask advances only once resetEvent is set, which in
            // this class happens on a terminal status report, EmergencyStop or worker exit, and
            // then takes the queue's front.
            return test.Cancel();
        }

        /// <summary>
        /// 开始下一个测试，表示你需要重新进行测试
        /// </summary>
        /// <param name="testID"></param>
        /// <returns></returns>
        public ReturnInfo StartNext(string testID)
        {            
            // Moves the chosen test to the front, then cancels the current one; with queue [A, B,
            // C], StartNext("C") gives [C, A, B] and C runs next.
            ITest test = testQueue.FirstOrDefault(p => p.TestID == testID);
            if (test == null)
            {
                string error = "not found test where ID = " + testID;
                LogHelper.DebugUpper("StartNext error:" + error, LogDisplay.TEST);
                return new ReturnInfo(false, 0, error);
            }
            testQueue.Remove(test);
            testQueue.Insert(0, test);
            return StartNext();
        }

        /// <summary>
        /// 设置下一个测试,不需要重启测试
        /// </summary>
        /// <param name="testID"></param>
        /// <returns></returns>
        public ReturnInfo SetNextTest(string testID)
        {
            if (currentTest == null)
                return new ReturnInfo(false);
            ITestProcessCtrl ctrl = currentTest as ITestProcessCtrl;
            // The current test is paused only while the queue is reordered and is resumed on both
            // paths; it is not cancelled, so the chosen test runs after it finishes.
            ctrl.Suspend();
            ITest test = testQueue.FirstOrDefault(p => p.TestID == testID);
            if (test == null)
            {
                string error = "not found test where ID = " + testID;
                LogHelper.DebugUpper(" error:" + error, LogDisplay.TEST);
                ctrl.Resume();
                return new ReturnInfo(false, 0, error);
            }
            testQueue.Remove(test);
            testQueue.Insert(0, test);
            ctrl.Resume();
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 暂停测试
        /// </summary>
        public ReturnInfo SuspendTest()
        {
            if (currentTest == null)
                return new ReturnInfo(false);
            return (currentTest as ITestProcessCtrl).Suspend();
        }

        public ReturnInfo SuspendTest(string testID)
        {
            if (currentTest == null)
                return new ReturnInfo(false);
            // The result of Suspend is ignored; true is returned whenever the IDs match.
            if (testID == currentTest.TestID)
            {
                (currentTest as ITestProcessCtrl).Suspend();
                return new ReturnInfo(true);
            }
            else
            {
                LogHelper.DebugUpper("SuspendTest error:" + testID + " != currentTestID " + currentTest.TestID, LogDisplay.TEST);
                return new ReturnInfo(false);
            }
        }

        /// <summary>
        /// 恢复测试
        /// </summary>
        public ReturnInfo ResumeTest(string testID)
        {
            if (currentTest == null)
                return new ReturnInfo(false);
            // Resume applies only when the ID matches and the current test is actually suspended.
            if (testID == currentTest.TestID && (currentTest as ITestInformation).Status == TestStatus.Suspend)
            {
                (currentTest as ITestProcessCtrl).Resume();
                return new ReturnInfo(true);
            }
            else
            {
                LogHelper.DebugUpper("ResumeTest error:" + testID + " != currentTestID " + currentTest.TestID, LogDisplay.TEST);
                return new ReturnInfo(false);
            }
        }

        /// <summary>
        /// 终止测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CancelTest(string testID)
        {
            if (currentTest == null)
                return new ReturnInfo(false);
            // Only the running test can be cancelled by this method; queued tests are handled by
            // CancelTests.
            if (testID == currentTest.TestID)
            {
                (currentTest as ITestProcessCtrl).Cancel();
                // Status becomes Free when nothing is queued, even though the worker may still be
                // waiting for the cancelled test to finish.
                if (!testQueue.Any())
                {
                    Status = TestServiceStatus.Free;
                }
                return new ReturnInfo(true);
            }
            else
            {
                LogHelper.DebugUpper("CancelTest error:" + testID + " != currentTestID " + currentTest.TestID, LogDisplay.TEST);
                return new ReturnInfo(false);
            }
        }

        /// <summary>
        /// IDs not found in the queue are skipped; a removed queued test is marked Failed in the
        /// status map.
        /// </summary>
        public ReturnInfo CancelTests(params string[] testIDs)
        {
            // With no current test, only the queue is trimmed, and the updated service info is
            // pushed.
            if (currentTest == null)
            {
                foreach (string id in testIDs)
                {
                    ITest test = testQueue.FirstOrDefault(i => i.TestID == id);
                    if (test != null)
                    {
                        if (testQueue.Remove(test))
                        {
                            testServiceInfo.TestStatus[id] = TestStatus.Failed;
                        }
                    }
                }
                if (testQueue.Count == 0)
                {
                    Status = TestServiceStatus.Free;
                }
                testServiceInfo.Status = Status;
                UpdataServiceInfo();
            }
            else
            {
                bool isContainsCurrent = false;
                (currentTest as ITestProcessCtrl).Suspend();
                foreach (string id in testIDs)
                {
                    if (id == currentTest.TestID)
                    {
                        isContainsCurrent = true;
                        continue;
                    }
                    ITest test = testQueue.FirstOrDefault(i => i.TestID == id);
                    if (test != null)
                    {
                        if (testQueue.Remove(test))
                        {
                            testServiceInfo.TestStatus[id] = TestStatus.Failed;
                        }
                    }
                }
                (currentTest as ITestProcessCtrl).Resume();
                // X's own final status is not written here; it comes from the test's status
                // report.
                if (isContainsCurrent)
                {
                    (currentTest as ITestProcessCtrl).Cancel();
                }
            }
            // An empty queue after removal returns the service to Free on either branch.
            if (testQueue.Count == 0)
            {
                Status = TestServiceStatus.Free;
            }
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 终止所有测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CancelAllTests()
        {
            // Collects the current test's ID first, then every queued ID, and cancels them all
            // through CancelTests.
            List<string> ids = new List<string>();
            if (currentTest != null)
                ids.Add(currentTest.TestID);
            testQueue.ForEach(i => ids.Add(i.TestID));
            return CancelTests(ids.ToArray());
        }

        /// <summary>
        /// 紧急停止
        /// </summary>
        /// <returns></returns>
        public ReturnInfo EmergencyStop()
        {
            // Status goes to Free and the queue is emptied before the current test is stopped, so
            // once resetEvent is set the worker's Dequeue returns null and the loop ends.
            Status = TestServiceStatus.Free;
            foreach (ITest test in testQueue)
            {
                // Every queued test is marked Failed before the queue is dropped, so subscribers
                // see their final state.
                testServiceInfo.TestStatus[test.TestID] = TestStatus.Failed;
            }
            testQueue.Clear();
            testServiceInfo.Status = Status;
            if (currentTest != null)
                (currentTest as ITestProcessCtrl).EmergencyStop();
            // Releases the worker's wait whatever status the stopped test reports.
            resetEvent.Set();
            UpdataServiceInfo();
            return new ReturnInfo(true);
        }

        /// <summary>
        /// 更新ServiceInfo
        /// </summary>
        private void UpdataServiceInfo()
        {
            try
            {
                // Status becomes Free only when the queue is empty and there is either no current
                // test or it is in a terminal status.
                if (testQueue.Count == 0)
                {
                    if (currentTest == null)
                    {
                        Status = TestServiceStatus.Free;
                        testServiceInfo.Status = TestServiceStatus.Free;
                    }
                    else
                    {
                        TestStatus currentStatus = (currentTest as ITestInformation).Status;
                        // These are the same four terminal statuses that release resetEvent in
                        // Action_TestStatus.
                        if (currentStatus == TestStatus.Defect || currentStatus == TestStatus.Failed || currentStatus == TestStatus.Successful || currentStatus == TestStatus.SuccessNext)
                        {
                            Status = TestServiceStatus.Free;
                            testServiceInfo.Status = TestServiceStatus.Free;
                        }
                    }
                }
                // Service info is pushed on every call, whether or not anything changed.
                OnServiceInfo?.Invoke(testServiceInfo);
            }
            catch (Exception ex)
            {
                // Exceptions are logged here, including those from subscribers, and not passed on.
                LogHelper.DebugUpper(string.Format("UpdataServiceInfo error: {0}", ex), LogDisplay.TEST);
            }
        }

        private void Action_TestStatus(EndArgs obj)
        {
            // Status reports from any test other than the current one are ignored.
            if (obj.TestID == currentTest.TestID)
            {
                // The map is updated before subscribers are notified, so they see the new status.
                testServiceInfo.TestStatus[obj.TestID] = obj.Status;
                OnTestStatus?.Invoke(currentTest.TestID, currentTest.Template.GetTemplateID(), DateTime.Now, obj.Status);
                // A terminal status releases TestTask to move to the next test.
                if (obj.Status == TestStatus.Successful || obj.Status == TestStatus.Failed || obj.Status == TestStatus.Defect || obj.Status == TestStatus.SuccessNext)
                {                 
                    resetEvent.Set();
                }               
                // Recomputes Free/Busy and pushes the service info after every status change of
                // the current test.
                UpdataServiceInfo();
            }
        }

        private ReturnInfo Action_TestException(ExceptionArgs arg)
        {
            // Passes the subscriber's answer back to the test; with no subscriber the result is
            // null.
            return OnException?.Invoke(arg.Msg, arg.IsContinue, arg.TestID, arg.ErrorCode);
            
        }

        private void Action_RawData(RawDataArgs obj)
        {
            // Forwards raw data unchanged to any drawing subscriber.
            DrawRawData?.Invoke(obj);
        }

    }
}
