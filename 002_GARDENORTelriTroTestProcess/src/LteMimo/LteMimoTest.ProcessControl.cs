/*
 * Builds the test points for an LTE MIMO angle sweep from a parsed template and controls the
 * background thread that runs the test. CreateTemplate must come first: it stores the content,
 * checks the template id and builds mimoModel, which CreateSequences then reads to fill
 * TestSequences. StartTest runs Launch on a worker thread guarded by isWorkerRun. Suspend, Resume,
 * EmergencyStop and Cancel act on that same thread and update Status, and each except Cancel
 * raises the TestStatus event with the new state.
 */
using System;
using System.Threading;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using TestStatusType = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;


namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    [TID("003007001")]
    public partial class LteMimoTest : IDataAction, ITestCheck, IDataBaseProcess, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
        {
        /// <summary>
        ///  Create test points and test parameters
        /// </summary>
        /// <returns>ReturnInfo</returns>
            public ReturnInfo CreateSequences()
            {
                // mimoModel is assigned only by CreateTemplate, so calling this first returns a
                // failure.
                if (mimoModel == null)
                    return new ReturnInfo(false, 0, "Template not initialization");
            
                // When CommonFunction.Contrast holds for start and stop and the step is zero,
                // exactly one point is added at the start angle and the loop is not entered.
                if (CommonFunction.Contrast(mimoModel.publicPart.angularCoordinatorSetupStage2Phi.start.Value, mimoModel.publicPart.angularCoordinatorSetupStage2Phi.stop.Value) && mimoModel.publicPart.angularCoordinatorSetupStage2Phi.step.Value == 0)
                {
                    // The frequency comes from the first rx entry only, and double.Parse throws
                    // here if that text is not a number.
                    var item = new LteMimoTestPoint()
                    {
                        Freq = double.Parse(mimoModel.publicPart.band.rxValue[0].freq),
                        PhiTarget = mimoModel.publicPart.angularCoordinatorSetupStage2Phi.start.Value,
                    };
                    //add test point
                    TestSequences.Add(item);
                }
                else
                {
                    // Both the counter and the stop value are rounded to 2 decimals, so float
                    // drift cannot drop the last angle; for example, a step of 0.1 gives 0.1 + 0.2
                    // = 0.30000000000000004, which is kept as 0.3. With start 0, stop 90 and step
                    // 30, the points are 0, 30, 60 and 90.
                    for (double i = mimoModel.publicPart.angularCoordinatorSetupStage2Phi.start.Value; 
                         i <= Math.Round(mimoModel.publicPart.angularCoordinatorSetupStage2Phi.stop.Value, 2);
                         i = Math.Round(i + mimoModel.publicPart.angularCoordinatorSetupStage2Phi.step.Value, 2))
                    {
                        var item = new LteMimoTestPoint()
                        {
                            Freq = double.Parse(mimoModel.publicPart.band.rxValue[0].freq),
                            PhiTarget = i,
                        };
                        //add test point
                        TestSequences.Add(item);
                    }
                }
                

                // The list is empty when start is above stop, and this is reported as failure code
                // 300000. Points are appended to TestSequences, which this method does not clear.
                if (TestSequences.Count == 0)
                    return new ReturnInfo(false, 300000);
           
                return new ReturnInfo(true, 0);
                
                
            }
            
        /// <summary>
        /// Create new Test Template 
        /// </summary>
        /// <param name="content">The Content of Tempalte</param>
        /// <returns>ReturnInfo</returns>
            public ReturnInfo CreateTemplate(string content)
            {
                

                // The content is stored before the id check, so it is replaced even when the
                // template is rejected below.
                templateContent = content;
                // The content is parsed once through TemplateBase only to read its id, then parsed
                // again below into the model for that id.
                var tid = TemplateBase.CreatNewModel(content).id;
                switch (tid)
                {
                    case "003007001":
                        mimoModel = LteMimoUXM7515ADefaultModel.CreatNewModel(content);
                        break;
                    // Any other id is rejected, and mimoModel keeps its earlier value.
                    default :
                        return new ReturnInfo(false, 0, "content is not active template content");
                        
                }
                if (mimoModel == null)
                    return new ReturnInfo (false, 0, "content error");
                // This template always runs in angle-search mode.
                TestMode = EnumModeType.AngleSearch;
                return new ReturnInfo(true,0);
            }
         
            public ReturnInfo StartTest()
            {
                try
                {
                    if (!isWorkerRun)
                    {
                        // The finally clears isWorkerRun whether Launch returns or throws, so
                        // StartTest can be called again afterwards.
                        testWorker = new Thread(() => { try { Launch(); } finally { isWorkerRun = false; } });
                        
                        
                        testWorker.IsBackground = true;
                        // The flag is set before Start. If it were set after, a worker that
                        // finished at once could clear it first, and the flag would then stay true
                        // for good.
                        isWorkerRun = true;
                        testWorker.Start();
                        this.Status = TestStatusType.Testing;
                        LogHelper.Test(LogLevel.Info, "PrcessCtrl:StartTest");
                        TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                        
                        return new ReturnInfo(true, 0);
                    }
                    // A second call while the worker is running is refused.
                    return new ReturnInfo(false, 0, "Test was start");
                }
                catch (Exception e)
                {
                    return new ReturnInfo(false, 0, e.Message);
                }

            }

            /// <summary>
            /// Stop Test Immediately
            /// </summary>
            /// <returns></returns>
            public ReturnInfo EmergencyStop()
            {
                if (testWorker == null)
                    return new ReturnInfo(false, 0);
                this.Status = TestStatusType.Stopped;
                // Abort is retried until the thread is no longer alive. Once an Abort call returns
                // normally, the loop breaks without waiting for the thread to end. There is no
                // retry limit here, unlike in Cancel.
                while (testWorker.IsAlive)
                {
                    try
                    {
                        testWorker.Abort();
                    }
                    catch (ThreadAbortException)
                    {
                        // ignored
                    }
                    catch (Exception)
                    {
                        // When Abort throws other than ThreadAbortException and the thread is
                        // suspended, it is resumed and the code waits 50 ms before trying again.
                        if ((testWorker.ThreadState & System.Threading.ThreadState.Suspended) == System.Threading.ThreadState.Suspended)
                        {
                            testWorker?.Resume();
                        }
            
                        CommonFunction.DoBusyWait(50);
                        continue;
                    }
                    break;
                }
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:EmergencyStop");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo(true, 0);

            }

            /// <summary>
            ///  Test Suspend ---> Start
            /// </summary>
            /// <returns></returns>
            public ReturnInfo Resume()
            {
                try
                {
                    if (testWorker == null)
                        return new ReturnInfo(false, 0);
                    this.Status = TestStatusType.Testing;
                    // Thread.Resume throws if the thread is not suspended. That exception is
                    // caught below and returned as the failure message.
                    testWorker.Resume();
                    LogHelper.Test(LogLevel.Info, "PrcessCtrl:Resume");
                    TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                    return new ReturnInfo(true, 0);
                }
                catch (Exception e)
                {
                    return new ReturnInfo(false, 0, e.Message);
                }
            }
            /// <summary>
            /// Cancel Test
            /// </summary>
            /// <returns></returns>
            public ReturnInfo Cancel()
            {
                if (testWorker == null)
                    return new ReturnInfo (false, 0);
                // This method follows the same abort-and-retry pattern as EmergencyStop, but stops
                // after at most 100 attempts of about 50 ms each.
                int wait_count = 100;
                while (testWorker.IsAlive && wait_count-- > 0)
                {
                    try
                    {
                        testWorker.Abort();
                    }
                    catch (ThreadAbortException)
                    {
                        // ignored
                    }
                    catch (Exception)
                    {
                        if ((testWorker.ThreadState & System.Threading.ThreadState.Suspended) == System.Threading.ThreadState.Suspended)
                        {
                            testWorker?.Resume();
                        }
            
                        CommonFunction.DoBusyWait(50);
                        continue;
                    }
                    break;
                }

                // Success is reported whenever wait_count is non-zero. If the thread had already
                // ended, wait_count stays at 100; a break on the first try leaves 99.
                if (wait_count != 0)
                {
                    LogHelper.Test(LogLevel.Info, "PrcessCtrl:Cancel");
                    // Status becomes Aborted, but unlike the other control methods, no TestStatus
                    // event is raised.
                    Status = TestStatusType.Aborted;
                }

                return new ReturnInfo (wait_count != 0, 0);
            }

            /// <summary>
            /// Testing ---> Suspend
            /// </summary>
            /// <returns></returns>
            public ReturnInfo Suspend()
            {
                try
                {
                    if (testWorker == null)
                        return new ReturnInfo (false, 0);
                    // Status is set before Thread.Suspend is called. If Suspend throws, for
                    // example because the thread is not running, the message is returned as a
                    // failure.
                    this.Status = TestStatusType.Suspend;
                    testWorker?.Suspend();
                   
                    LogHelper.Test(LogLevel.Info, "PrcessCtrl:Suspend");
                    TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                    return new ReturnInfo (true, 0);
                }
                catch (Exception e)
                {
                    return new ReturnInfo (false, 0, e.Message);
                }
            }
        }
}
