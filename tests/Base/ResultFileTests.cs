/*
 * Builds small .gtb result files from a template copy inside a temporary current directory, then
 * checks what the reading and calculation code gets back. The constructor creates the folder and
 * makes it current; Dispose restores the old directory before deleting the folder. xUnit builds a
 * new instance per test, so each test starts with an empty folder, and the relative file names
 * land there. CreateGtb writes metadata before results, and the tests reopen each file with new
 * GtbService instances to read it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.GtbManage;
using GARDENOR.TelriTro.Algorithm.KeyValue;
using GARDENOR.TelriTro.Algorithm.KeyValue.ResultModel;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.TestProcess.Common;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Base
{
    /// <summary>
    /// 结果文件 (.gtb): 在临时的当前目录中由 Component/test.gtb 创建, 写入并读回
    /// </summary>
    [Collection("CurrentDirectory")]
    public class ResultFileTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is built, before the constructor changes the current
        /// directory.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "telritro-" + Guid.NewGuid().ToString("N"));

        public ResultFileTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// 由空模板复制结果文件并写入元数据与结果
        /// </summary>
        private static string CreateGtb(string name, string template, string target, List<Result> results)
        {
            // The copy provides the tables. Its old meta rows are then replaced rather than added
            // to.
            Assert.True(FileHelper.CopyFile(GtbService.TemplateFile, name));
            GtbMetaModel meta = new GtbGsmSisoMetaModel
            {
                Template = template,
                ResultScale = GlobalConfig.ResultScale,
                ThetaScale = GlobalConfig.ThetaScale,
                PhiScale = GlobalConfig.PhiScale,
                FreqScale = GlobalConfig.FreqScale,
                ActiveTestTarget = target,
            };
            using (GtbService gtb = new GtbService(name))
            {
                // Deleting all meta first leaves a single set of meta rows. Results are inserted
                // only after the new meta, so SelectScale runs with the scale values copied from
                // GlobalConfig already stored.
                gtb.MetaDeleteAll();
                gtb.MetaInsert(meta.GetMeta());
                gtb.ResultsInsert(results, new List<string> { "real", "imaginary" }, gtb.SelectScale());
            }
            return name;
        }

        /// <summary>
        /// One sample is keyed by frequency, polarization, theta and phi, with real and imaginary
        /// as the two value columns named in CreateGtb.
        /// </summary>
        private static Result Point(double freq, Polar polar, double theta, double phi, double real, double imaginary = 0)
        {
            return new Result { freq = freq, polar = polar, theta = theta, phi = phi, columnValue = new List<double> { real, imaginary } };
        }

        /// <summary>
        /// 无源报告: 1900, 1950, 2000 MHz, theta 90, phi 0 与 180, 两个极化
        /// </summary>
        private static string CreatePassiveReport()
        {
            // The range gives theta 90 only and phi 0 and 180, and the frequency entry spans 1900
            // to 2000 in steps of 50, matching the points written below.
            string template = "id: '001001001'\nmodeFreq:\n  frequency: 1900-2000:50\npublicPart:\n  range:\n"
                + "    theta: {start: 90, stop: 90, step: 30}\n    phi: {start: 0, stop: 180, step: 180}\n";
            List<Result> results = new List<Result>();
            foreach (double freq in new[] { 1900.0, 1950.0, 2000.0 })
            {
                // The values are the same at every frequency, so a reader gets the same numbers
                // whichever frequency it picks.
                results.Add(Point(freq, Polar.Theta, 90, 0, 0.1, 0.1));
                results.Add(Point(freq, Polar.Phi, 90, 0, 0.01, 0));
                results.Add(Point(freq, Polar.Theta, 90, 180, 0, 0.5));
                results.Add(Point(freq, Polar.Phi, 90, 180, 0, -0.05));
            }
            return CreateGtb("passive.gtb", template, null, results);
        }

        [Fact]
        public void ActiveResultFileGivesKeyValuesAndKeepsThem()
        {
            // Tx point 1950.1 refers to passive 1950 and Rx point 2140.1 to passive 2000. Samples
            // are written only at 1950.1.
            string template = "id: '005002001'\npublicPart:\n  testType: TRP&TIS\n  keyActivePoints:\n    patternResult: None\n    freqPoints:\n"
                + "    - {isEnabled: true, direction: Tx, rb: 1950.1, passive: 1950}\n    - {isEnabled: true, direction: Rx, rb: 2140.1, passive: 2000}\n";
            string path = CreateGtb("active.gtb", template, "TRP", new List<Result>
            {
                Point(1950.1, Polar.Theta, 90, 0, -10), Point(1950.1, Polar.Phi, 90, 0, -10),
                Point(1950.1, Polar.Theta, 90, 180, -20), Point(1950.1, Polar.Phi, 90, 180, -20),
            });
            using (GtbService gtb = new GtbService(path))
            {
                // Marks the file as an active report. The third argument is read back below as
                // Duration "60".
                gtb.MetaUpdate(100, 160, 60, (int)GtbFileType.activeReport);
                Assert.True(gtb.PathLossInsert(new List<PathLoss> { new PathLoss { freq = 2000, mode = EnumModeType.TRP, theta = 35, phi = 35.4 } }));
            }

            GtbDataModel data = GtbDataFactory.CreateInstance(path, false);
            // With target TRP, Freqs lists only the Tx frequency and leaves out 2140.1.
            Assert.Equal(new[] { 1950.1 }, data.TemplateModel.Freqs);
            Assert.Equal(GtbFileType.activeReport, data.MetaModel.FileType);
            Assert.Equal("60", data.MetaModel.Duration);
            using (GtbService gtb = new GtbService(path))
            {
                // Each stored value is read as dBm: -10 gives 0.1 mW per polarization, so 0.2 mW
                // at phi 0, and -20 gives 0.01 mW each, so 0.02 mW at phi 180.
                Assert.True(KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtb, data, out List<IResultModel> values));
                ActiveKeyValueResultModel keyValue = Assert.IsType<ActiveKeyValueResultModel>(Assert.Single(values));
                // TRP: (0.2 mW + 0.02 mW) / 2, 最大 EIRP 0.2 mW
                Assert.Equal(10 * Math.Log10(0.11), keyValue.totalValue, 6);
                Assert.Equal(10 * Math.Log10(0.2), keyValue.peakValue, 6);
            }

            // Reading the file again shows that the first calculation stored its key values in the
            // meta. Calculating from that state must give the same total.
            GtbDataModel stored = GtbDataFactory.CreateInstance(path, false);
            Assert.Contains("totalValue", stored.MetaModel.KeyValue);
            using (GtbService gtb = new GtbService(path))
            {
                Assert.True(KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtb, stored, out List<IResultModel> values));
                Assert.Equal(10 * Math.Log10(0.11), ((ActiveKeyValueResultModel)values.Single()).totalValue, 6);
            }
        }

        [Fact]
        public void DecimalFrequencyAndAnglesAreReadBackAsWritten()
        {
            // 乘以比例 (1000, 100, 100) 后略小于整数: 2049.7 MHz, theta 2.3, phi 4.6
            string path = CreateGtb("decimal.gtb", "id: '001001001'\n", null, new List<Result> { Point(2049.7, Polar.Theta, 2.3, 4.6, 1) });
            using (GtbService gtb = new GtbService(path))
                Assert.Equal(Tuple.Create(2049.7, Polar.Theta, 2.3, 4.6), gtb.ResultsSelect(null).Keys.Single());
        }

        [Fact]
        public void PassiveReportBecomesUxmAntFile()
        {
            string path = CreatePassiveReport();
            string antFile = Path.Combine(folder, "Far_Ant2.txt");

            // 1948 is not one of the written frequencies, but all three carry identical values, so
            // the output does not depend on how it is matched.
            Assert.True(UXM4GAntConvert.ToAntFile(2, 1948, path, antFile).isOK);

            string[] lines = File.ReadAllLines(antFile);
            Assert.Equal("begin_<parameters>", lines[0]);
            Assert.Contains("phi_inc 180", lines);
            string[] rows = lines.SkipWhile(l => l != "end_<parameters>").Skip(1).ToArray();
            // There is one data row per sampled direction at theta 90: phi 0 and phi 180.
            Assert.Equal(2, rows.Length);
            double[] first = rows[0].Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();
            // theta, phi, 增益 H (phi 极化), 增益 V (theta 极化), 相位 H, 相位 V
            Assert.Equal(new[] { 90, 0, -40, -16.9897, 0, 45 }, first.Select(v => Math.Round(v, 4)).ToArray());
        }

        [Fact]
        public void ActivePointIsReferredThroughPassiveGain()
        {
            string passive = CreatePassiveReport();
            double real = 0, imaginary = 0;
            // Turns -20 dB into the real and imaginary pair that ConverToTestResultData reads back
            // as testResult -20.
            Utils.ChangeLogPhaseToComplex(ref real, ref imaginary, -20);
            ConvertData.ConverToTestResultData(new Dictionary<Tuple<double, Polar, double, double>, IQResult>
            {
                { Tuple.Create(1950.1, Polar.Theta, 90.0, 180.0), new IQResult(real, imaginary) },
            }, out List<TestResultData> points);
            Assert.Equal(90, points[0].thetaAngle);
            Assert.Equal(180, points[0].phiAngle);

            // The point lies at theta 90, phi 180, where the passive theta sample at 1950 MHz is
            // 0+0.5j.
            ActiveCalcParam param = new ActiveCalcParam { passivePath = passive, testValue = points[0], type = EnumModeType.TRP, passiveFreq = 1950 };
            ActiveResultModel trp = ActiveResultCalc.CalcActiveResult(param);
            param.type = EnumModeType.TIS;
            ActiveResultModel tis = ActiveResultCalc.CalcActiveResult(param);

            // 无源增益 20*log10(0.5) = -6.02 dB
            Assert.Equal("TX", trp.direction);
            // TRP removes the passive gain: -20 - (-6.02) = -13.98. TIS adds it: -20 + (-6.02) =
            // -26.02.
            Assert.Equal(-20, trp.testResult, 6);
            Assert.Equal(-20 - 20 * Math.Log10(0.5), trp.powerRev, 6);
            Assert.Equal("RX", tis.direction);
            Assert.Equal(-20 + 20 * Math.Log10(0.5), tis.powerRev, 6);
        }

        /// <summary>
        /// 取消测试时写入结果的线程被中止 (Abort): 只出现 ThreadAbortException, 文件中只有整批的结果
        /// </summary>
        [Fact]
        public void AbortedResultsInsertLeavesWholeBatchesAndOnlyThreadAbort()
        {
            string path = CreateGtb("abort.gtb", "id: '001001001'", null, new List<Result>());
            // The fixed seed makes the 60 abort delays of 5 to 29 ms the same on every run.
            Random random = new Random(1);
            int batch = 0;
            for (int i = 0; i < 60; i++)
            {
                Exception error = null;
                Thread writer = new Thread(() =>
                {
                    try
                    {
                        using (GtbService gtb = new GtbService(path))
                        {
                            while (true)
                            {
                                // batch is shared by all writers and keeps rising, so every batch
                                // of 100 has its own theta and keys. The row count therefore grows
                                // by exactly 100 per finished batch.
                                batch++;
                                gtb.ResultsInsert(Enumerable.Range(0, 100).Select(f => Point(f, Polar.Phi, batch, 0, 1)).ToList(), new List<string> { "real", "imaginary" }, gtb.SelectScale());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // ThreadAbortException is caught and stored here, though the runtime
                        // raises it again when the catch ends, which ends the thread.
                        error = e;
                    }
                });
                writer.Start();
                Thread.Sleep(random.Next(5, 30));
                writer.Abort();
                // Join makes error final before it is read and keeps successive writers from
                // overlapping on the file.
                writer.Join();
                Assert.IsType<ThreadAbortException>(error);
            }
            using (GtbService gtb = new GtbService(path))
            {
                // A count that is a multiple of 100 shows that no aborted insert left part of a
                // batch behind.
                Assert.Equal(0, gtb.ResultsSelect(null).Count % 100);
            }
        }
    }
}
