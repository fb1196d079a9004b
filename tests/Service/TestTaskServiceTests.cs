/*
 * Checks that the shared TestTaskService singleton queues only templates whose id maps to a test.
 * A known passive template queues successfully, an unknown id returns a content error naming the
 * test ID, and a template without an id is rejected by AddTestObject and reported through
 * OnException. The handler is detached in finally because the singleton outlives this test.
 */
using System.Collections.Generic;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.TestProcess.Service;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Service
{
    /// <summary>
    /// 测试队列 (TestTaskService 为单例, 与改当前目录的测试同一集合, 不并行)
    /// </summary>
    [Collection("CurrentDirectory")]
    public class TestTaskServiceTests
    {
        /// <summary>
        /// 无源模板 (ZNB8): 两个频率, theta 90, phi 0 与 180
        /// </summary>
        public const string PassiveTemplate = "id: '001005001'\nmodeFreq: {frequency: '1900-2000:100'}\npublicPart:\n  range:\n"
            + "    theta: {start: 90, stop: 90, step: 30}\n    phi: {start: 0, stop: 180, step: 180}\n";

        [Fact]
        public void QueueTakesOnlyTemplatesWhoseIdHasATest()
        {
            TestTaskService service = TestTaskService.Factory;
            List<string> errors = new List<string>();
            // Records each event as "testID:msg" and returns null.
            TestTaskService.ExceptionHanlder handler = (msg, isContinue, testID, code) => { errors.Add(testID + ":" + msg); return null; };
            service.OnException += handler;
            try
            {
                // The known template is accepted.
                Assert.True(service.CreateNewTestQueue(new List<TestTemplatePara> { new TestTemplatePara { TestID = "p1", Content = PassiveTemplate } }).isOK);
                // The unknown id is reported through the returned message only.
                Assert.Equal("content error where testID = x1", service.CreateNewTestQueue(new List<TestTemplatePara> { new TestTemplatePara { TestID = "x1", Content = "id: '099099099'" } }).message);
                Assert.False(service.AddTestObject(new TestTemplatePara { TestID = "x2", Content = "name: no id" }).isOK);
                // Exactly one entry here shows that the x1 failure did not raise the event, while
                // the missing id did.
                Assert.Equal(new[] { "x2:Not found templateID" }, errors);
            }
            finally
            {
                // Detached, so later tests on the singleton do not append to this list.
                service.OnException -= handler;
            }
        }
    }
}
