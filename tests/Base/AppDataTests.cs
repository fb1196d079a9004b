/*
 * Checks the application database, template parsing, path-loss lookup and test-status values. The
 * two database tests point AppService.DbPath at a new temporary folder and delete that folder in a
 * finally block. They then set DbPath back to null, so each sees its own database and leaves no
 * file behind. The template, path-loss and status tests run without that setup.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GARDENOR.TelriTro.Algorithm.FileOperation;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.TestProcess.Common;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Base
{
    /// <summary>
    /// 应用数据库, 模板与路损表
    /// </summary>
    public class AppDataTests
    {
        [Fact]
        public void TaskAndReportRowsAreWrittenAndReadBack()
        {
            // The database file does not exist yet, and the meter, function and link rows queried
            // below are never inserted by the test, so they must already be present once
            // AppService opens the new path.
            AppService.DbPath = Path.Combine(Path.GetTempPath(), "telritro-" + Guid.NewGuid().ToString("N"), "app.db");
            try
            {
                AppService.TaskItemsInsert(new t_task_items { id = "task1", func_meter_id = "005002001" });
                // The lookup chain runs from task to func_meter_id, then to the link row, then to
                // its meter and function ids.
                t_func_meter_links link = AppService.QueryFuncMeterLink(AppService.QueryTaskItembyId("task1").func_meter_id);
                Assert.Equal("R&S CMW500", AppService.QueryMeter(link.meter_id).name);
                Assert.Equal("GsmSiso", AppService.QueryFunction(link.function_id).name);

                // The value has no fractional seconds. It must come back equal after
                // ResultTestsSelect returns createTime as text and DateTime.TryParse reads it.
                DateTime time = new DateTime(2024, 5, 6, 7, 8, 9);
                AppService.TestResultsInsert(new t_test_results { id = "r1", name = "a.gtb", func_meter_id = "005002001", path = "Result", state = 2, create_time = time });
                AppService.ResultLinksInsert(new t_result_links { id = "l1", name = "p.gtb", result_id = "r1", type = 4, path = "Result", create_time = time });
                Assert.Equal(2, AppService.TestResultsSelect("r1").state);
                Assert.True(DateTime.TryParse(AppService.ResultTestsSelect().Find(o => o.name == "a.gtb").createTime, out DateTime read));
                Assert.Equal(time, read);

                // Link rows are deleted by result id before the result row. After both deletions,
                // TestResultsSelect returns null for the missing id.
                AppService.ResultLinksDelectWithResultID("r1");
                AppService.TestResultsDelect("r1");
                Assert.Null(AppService.TestResultsSelect("r1"));
            }
            finally
            {
                // GetDirectoryName strips app.db, so the whole per-test folder is removed
                // recursively.
                Directory.Delete(Path.GetDirectoryName(AppService.DbPath), true);
                AppService.DbPath = null;
            }
        }

        [Fact]
        public void EveryTemplateIdHasFunctionAndMeterRows()
        {
            AppService.DbPath = Path.Combine(Path.GetTempPath(), "telritro-" + Guid.NewGuid().ToString("N"), "app.db");
            try
            {
                // Collects every template id named by TIDAttribute on any type in the two
                // assemblies, without duplicates. The Contains check keeps an empty list from
                // letting the loop pass with nothing checked.
                string[] ids = new[] { typeof(TemplateBase).Assembly, typeof(ConvertData).Assembly }.SelectMany(a => a.GetTypes())
                    .SelectMany(t => t.GetCustomAttributes<TIDAttribute>()).SelectMany(a => a.TemplateIDs).Distinct().ToArray();
                Assert.Contains("003007001", ids);
                foreach (string id in ids)
                {
                    // A missing link row makes the next line throw, which also fails the test.
                    t_func_meter_links link = AppService.QueryFuncMeterLink(id);
                    Assert.NotNull(AppService.QueryFunction(link.function_id));
                    Assert.NotNull(AppService.QueryMeter(link.meter_id));
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(AppService.DbPath), true);
                AppService.DbPath = null;
            }
        }

        [Fact]
        public void TemplateTextGivesTheModelOfItsId()
        {
            // The id selects the model type. unknownPart has no matching member and is skipped,
            // and the quoted '33' stays a string.
            string content = "id: '005002001'\npublicPart:\n  testType: TRP&TIS\n  rfInputRX: RF1COM\n  inputLevelforConnect: {option: Manual, value: -60.5}\n"
                + "  keyActivePoints:\n    freqPoints:\n    - {isEnabled: true, direction: Tx, rb: 897.6, conditions: [{turntableAngle: 30, antennaAngle: 90, antennaPolarization: phi}]}\n"
                + "privatePart:\n  txLevelforConnecting: '33'\nunknownPart: 1\n";

            GsmSisoCMW500DefalultModel model = Assert.IsType<GsmSisoCMW500DefalultModel>(TemplateBase.CreatNewModel(content));
            Assert.Equal("005002001", model.GetTemplateID());
            Assert.Equal(-60.5, model.publicPart.inputLevelforConnect.value);
            Assert.Equal(30, model.publicPart.keyActivePoints.freqPoints[0].conditions[0].turntableAngle);
            Assert.Equal("33", model.privatePart.txLevelforConnecting);
            // A model type's own CreatNewModel gives null for text whose id belongs to another
            // type.
            Assert.Null(GsmSisoAnritsu8821CDefalultModel.CreatNewModel(content));
            Assert.Equal("001001001", TemplateBase.GetTemplateID("id: '001001001'\nmodeFreq: {frequency: '900'}"));
            // The flow sequence is never closed, and the parse failure yields null rather than an
            // exception.
            Assert.Null(TemplateBase.CreatNewModel("id: [005002001"));
        }

        [Fact]
        public void PathLossIsTakenAtTheCalibratedFrequenciesAroundEachFrequencyOfEachLink()
        {
            Assert.True(VnaLoss.GetActiveFuzzyFreqLoss("005002001", EnumModeType.TRP | EnumModeType.TIS, new[] { 1950.1, 899, 1000 }.ToList(), out var losses, out double average).isOK);

            // Each frequency takes the calibrated points around it: 1950.1 gives 1800 and 2000,
            // 899 gives 800 and 1000, and 1000 gives 1000 itself. The shared 1000 is kept once per
            // mode, and the list comes out ascending.
            Assert.Equal(new[] { 800.0, 800, 1000, 1000, 1800, 1800, 2000, 2000 }, losses.Select(l => l.freq));
            // The combined flag is split into its two single modes, whose integer values are 4 and
            // 8.
            Assert.Equal(new[] { 4, 8 }, losses.Where(l => l.freq == 800).Select(l => (int)l.mode).OrderBy(m => m));
            Assert.False(VnaLoss.GetActiveFuzzyFreqLoss("005002001", EnumModeType.NONE, new[] { 900.0 }.ToList(), out losses, out average).isOK);
        }

        [Fact]
        public void EveryEndingStatusReleasesTheTestQueue()
        {
            TestStatus[] released = { TestStatus.Successful, TestStatus.Failed, TestStatus.Defect, TestStatus.SuccessNext };
            TestStatus[] endings =
            {
                TestStatus.Complete, TestStatus.Completed, TestStatus.complete, TestStatus.End, TestStatus.Finished, TestStatus.Finish, TestStatus.EndOfTestlNormal, TestStatus.Done,
                TestStatus.Error, TestStatus.error, TestStatus.Exception, TestStatus.ExceptionStop, TestStatus.Canceled, TestStatus.BadCaceled, TestStatus.IterationFail,
                TestStatus.Cancel, TestStatus.cancel, TestStatus.Cancle, TestStatus.ManuallyExit, TestStatus.Aborted, TestStatus.Break,
            };
            // Every ending name must equal one of the four released values, so code that checks
            // those four also catches each alias.
            Assert.All(endings, s => Assert.Contains(s, released));
            // 同一 switch 中出现的写法
            Assert.NotEqual(TestStatus.Cancel, TestStatus.Canceled);
            Assert.NotEqual(TestStatus.Canceled, TestStatus.BadCaceled);
            Assert.NotEqual(TestStatus.Failed, TestStatus.IterationFail);
            Assert.NotEqual(TestStatus.Wait, TestStatus.Continue);
            // Suspend and Pause are one value, so they cannot both be case labels in one switch.
            Assert.Equal(TestStatus.Suspend, TestStatus.Pause);
        }
    }
}
