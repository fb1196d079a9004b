/*
 * Runs an LTE MIMO throughput test. Before a run it checks the template, devices and arm mapping
 * file, creates a result folder, and opens a GTB database copied from a component template. Each
 * measured point is kept in testResultMimos and also raised through RawData. When the run
 * completes, the database meta, inverse-matrix info and result rows are written, and enabled
 * near-field files are copied. InitFile must run before EndTestWriteDB, because the latter reads
 * the first DBPath entry, testResults and testStartTime that CreateResultFile sets up. Failed runs
 * delete their records and result folder.
 */
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using static GARDENOR.TelriTro.HAL.LAL.DeviceControl.FactoryDevice;
using GARDENOR.TelriTro.TestProcess.Common.Model;
using Newtonsoft.Json;
using System.Linq;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Numerics;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using TestStatusType = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    [TID("003007001")]
    public partial class LteMimoTest : IDataAction, ITestCheck, IDataBaseProcess, ITestFunction
    {
        /// <summary>
        /// Relative folder "Result/&lt;function name&gt;/&lt;template id&gt;_&lt;timestamp&gt;" set
        /// by CreateResultFile; DeleteTestFile and CopyPassiveRepot build on it.
        /// </summary>
        private string testBasePath;
        /// <summary>
        /// A 32-character hex GUID (format "N") created by InitFile; it keys the test result
        /// record, its file links and every raw-data event.
        /// </summary>
        public string reportID;
        private Thread testWorker;

        /// <summary>
        /// Raised once per measured point by OnRawData.
        /// </summary>
        public event Action<RawDataArgs> RawData;
        /// <summary>
        /// Raised by both TestErr overloads; the handler's ReturnInfo tells the returning overload
        /// how to proceed.
        /// </summary>
        public event Func<ExceptionArgs, ReturnInfo> TestException;
        public event Action<EndArgs> TestStatus;

        /// <summary>
        /// Logs the error and raises TestException with the caller's ifCont flag; any handler
        /// result is discarded.
        /// </summary>
        public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
        {
            LogHelper.Test(LogLevel.Error, Inf);
            TestException?.Invoke(new ExceptionArgs(TestID, Inf, ifCont, TestMode, ErrorCode));
        }

        /// <summary>
        /// Always passes ifCont as true and returns the handler's answer, which is null when
        /// nothing is subscribed.
        /// </summary>
        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            LogHelper.Test(LogLevel.Error, Inf);
            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, TestMode, ErrorCode));
        }

        /// <summary>
        /// Wraps one point in a single-item list with throughput as the only entry of values, and
        /// stores it for the final database write before notifying listeners; elapsed time is sent
        /// as zero.
        /// </summary>
        private void OnRawData(double freq, double phi, double power, double tpt)
        {
            var dataList = new List<TestResultData>();
            var data = new TestResultDataLteMimo();
            data.values = new List<double>();
            data.freq = freq;
            data.phiAngle = phi;
            data.power = power;
            data.values.Add(tpt);
            dataList.Add(data);
            OnSaveRawData(freq, phi, power, tpt);
            RawData?.Invoke(new RawDataArgs(dataList, default(TimeSpan), TestMode, TestID, reportID, null));
        }

        #region 复写父类
        /// <summary>
        /// Checks all device links first. It then finds the meter bound to the current template and
        /// looks up its address among the configured meters by device ID. It returns the meter's
        /// connect result, or error 903005 when no configured address matches.
        /// </summary>
        public ReturnInfo CheckConnect()
        {
            var ret = Factory.CheckAllDeviceConnect();
            if (!ret.isOK) return ret;

            var meter = Factory.GetMeterWithTemplateID(Template.GetTemplateID());
            if (meter == null)
                return new ReturnInfo(false, 0, "trans0579");

            var info = CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == meter.GetDeviceID());
            if (info == null)
                return new ReturnInfo(false, 903005, "Not found address where deviceID = " + meter.GetDeviceID());

            return meter.Connect(info.deviceInfo.Addr);
        }

        public ReturnInfo CheckFile()
        {
            // Loads the arm mapping table from the dependent-file path in the settings and passes
            // on its failure unchanged.
            var ret = RobotMappingTable.SetSingleMapFile(CfgSetting.Setting.DependentFile.armMap.Path);
            if (!ret.isOK) return ret;

            return new ReturnInfo(true, 0);
        }

        public ReturnInfo CheckHardware()
        {
            return new ReturnInfo(true, 0);
        }

        public ReturnInfo CheckTemplate()
        {
            // Template validation is the building of the test sequences from the loaded template.
            return CreateSequences();
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first failure. CreateTemplate must come
        /// first, because CheckConnect reads the template ID and CheckTemplate builds sequences
        /// from it.
        /// </summary>
        public ReturnInfo TestCheck()
        {
            var ret = CreateTemplate(templateContent);
            if (!ret.isOK)
            {
                return ret;
            }
            ret = CheckConnect();
            if (!ret.isOK)
            {
                return ret;
            }
            ret = CheckTemplate();
            if (!ret.isOK)
            {
                return ret;
            }
            ret = CheckFile();
            if (!ret.isOK)
            {
                return ret;
            }
            ret = CheckHardware();
            if (!ret.isOK)
            {
                return ret;
            }
            return new ReturnInfo(true, 0);
        }
        #endregion
        #region 数据处理



        /// <summary>
        /// Appends the point to testResultMimos, which EndTestWriteDB turns into database rows; it
        /// always reports success.
        /// </summary>
        private ReturnInfo OnSaveRawData(double freq, double phi, double power, double throughput)
        {
            ResultMimo resultMimo = new ResultMimo();
            resultMimo.freq = freq;
            resultMimo.phi = phi;
            resultMimo.power = power;
            resultMimo.throughput = throughput;
            testResultMimos.Add(resultMimo);
            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// The test log and every non-null database are closed, then a 2500 ms busy wait runs
        /// before the folder is deleted recursively.
        /// </summary>
        public void DeleteTestFile()
        {
            LogHelper.ShutDownTestLog();

            foreach (var gtb in DBObj.Values)
            {
                gtb?.Close();
            }
            CommonFunction.DoBusyWait(2500);

            if (Directory.Exists(testBasePath))
            {
                Directory.Delete(testBasePath, true);
            }
        }

        /// <summary>
        /// Only Done, Failed and IterationFail are handled; any other status leaves the database
        /// and records untouched.
        /// </summary>
        public void EndTestWriteDB(DateTime endTime, TestStatus status)
        {
            switch (status)
            {
                case TestStatusType.Done:
                    int startTimeMs = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    int endTimeMs = TimeStampHelper.ConvertDateTimeInt(endTime);
                    // Duration is the difference of the two converted stamps, e.g. start 1000 and
                    // end 1600 give 600 in the same unit.
                    int duration = endTimeMs - startTimeMs;

                    // The first DBPath entry is the "mimo" file registered by CreateResultFile.
                    DBObj[DBPath.First().Key].MetaUpdate(startTimeMs, endTimeMs, duration, (int)GtbFileType.MIMO_FILE_TYPE);

                    var resultScale = DBObj[DBPath.First().Key].SelectScale();

                    // Only the "inverse_matrix_info" meta row is rewritten, and only when
                    // GetInverseMatrix succeeds, i.e. when rtsIM has been set.
                    DBObj[DBPath.First().Key].MetaSelect()
                        .ForEach(m => { if (m.name == "inverse_matrix_info" && GetInverseMatrix(out m.value).isOK) DBObj[DBPath.First().Key].MetaUpdata(m); });

                    // 每个测试点一行: 交叉极化, theta 90 (水平面), real 为吞吐量 (%), imaginary 为小区功率 (dBm)
                    var results = new List<Result>();
                    testResultMimos
                        .ForEach(r =>
                        {
                            results.Add(new Result { freq = r.freq, polar = Polar.Cross, theta = 90, phi = r.phi, columnValue = new List<double> { r.throughput, r.power } });
                        });
                    // The column order matches columnValue: real takes throughput and imaginary
                    // takes power.
                    DBObj[DBPath.First().Key].ResultsInsert(results, new List<string> { "real", "imaginary" }, resultScale);
                    DBObj[DBPath.First().Key].Close();

                    // The stored state changes from the initial 1 to the final status before the
                    // record is inserted.
                    testResults.state = (int)status;
                    AppService.TestResultsInsert(testResults);

                    // 填充被动测试报告
                    CopyPassiveRepot();
                    break;
                case TestStatusType.Failed:
                case TestStatusType.IterationFail:
                    // A failed run removes its result record and links by reportID, closes the
                    // database, then deletes the folder that holds the GTB file.
                    AppService.TestResultsDelect(reportID);
                    AppService.ResultLinksDelectWithResultID(reportID);
                    LogHelper.ShutDownTestLog();
                    DBObj[DBPath.First().Key].Close();
                    if (Directory.Exists(Path.GetDirectoryName(DBPath.First().Value)))
                        FileHelper.DeleteDirectory(Path.GetDirectoryName(DBPath.First().Value));
                    break;
            }
        }

        /// <summary>
        /// Sets testStartTime, which EndTestWriteDB later uses for the duration. The folder and
        /// file names use a 14-digit year-to-second stamp.
        /// </summary>
        public void CreateResultFile()
        {
            var taskItem = AppService.QueryTaskItembyId(TestID);
            testStartTime = DateTime.Now;
            string cur_time = testStartTime.ToString("yyyyMMddHHmmss");
            var func_meter = AppService.QueryFuncMeterLink(taskItem.func_meter_id);
            var meter = AppService.QueryMeter(func_meter.meter_id);
            var func = AppService.QueryFunction(func_meter.function_id);

            testBasePath =
                Path.Combine("Result", func.name, $@"{mimoModel.id}_{cur_time}");
            if (!Directory.Exists(testBasePath))
                Directory.CreateDirectory(testBasePath);

            // The database path is absolute, while testBasePath stays relative to the current
            // directory.
            var testFile = Path.Combine(Environment.CurrentDirectory, testBasePath, $@"{mimoModel.id}_{cur_time}.gtb");
            LogHelper.CreateTestLog(testBasePath);

            var orTestFile = Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb");

            // If copying the template database fails, no "mimo" entry is added, and InitFile
            // reports that as a failure.
            if (!FileHelper.CopyFile(orTestFile, testFile))
                return;

            // Start and end are both the start time and duration is "0" until EndTestWriteDB
            // updates them; InverseMatrixInfo starts empty and is filled only if a matrix is known
            // at the end.
            var gtbMetaModel = new GtbLteMimoMetaModel()
            {
                Instrument = meter.name,
                FunctionId = func.id,
                FunctionName = func.name,
                StartTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString(),
                EndTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString(),
                Duration = "0",
                Description = "",
                ResultScale = GlobalConfig.ResultScale,
                ThetaScale = GlobalConfig.ThetaScale,
                PhiScale = GlobalConfig.PhiScale,
                FreqScale = GlobalConfig.FreqScale,
                Template = templateContent,
                TemplateId = mimoModel.id,
                FileType = GtbFileType.MIMO_FILE_TYPE,
                TemplateTestType = "MIMO" + mimoModel.publicPart.antennaConfiguration,
                InverseMatrixInfo = string.Empty,
                ModelName = GlobalConfig.DutModelName,
                ProjectName = GlobalConfig.DutProjectName,
                KeyValue = "",
            };

            DBPath.Add("mimo", testFile);
            var gtb = new GtbService(testFile);
            // Meta rows inherited from the copied template file are cleared before the new meta
            // set is inserted.
            gtb.MetaDeleteAll();
            gtb.MetaInsert(GtbDataModel.InitMeta(gtbMetaModel));
            DBObj["mimo"] = gtb;
            testResults.id = reportID;
            testResults.name = Path.GetFileName(testFile);
            testResults.path = testBasePath;
            // State 1 marks an unfinished result; EndTestWriteDB overwrites it when the run is
            // done.
            testResults.state = 1;
            testResults.func_meter_id = taskItem.func_meter_id;
            testResults.create_time = testStartTime;
        }

        /// <summary>
        /// Copies the near-field file of each enabled antenna (up to four) into the "passive"
        /// subfolder and records a link for each copy.
        /// </summary>
        private ReturnInfo CopyPassiveRepot()
        {
            var passiveResultPath = Path.Combine(testBasePath, "passive");
            Directory.CreateDirectory(passiveResultPath);

            // fromFilePath and toFilePath are filled in step, so index i pairs a source with its
            // destination.
            var fromFilePath = new List<string>(4);
            var toFilePath = new List<string>(4);

            if (mimoModel.publicPart.antennaFiles.antenna0NearFieldFile.isEnabled)
            {
                fromFilePath.Add(mimoModel.publicPart.antennaFiles.antenna0NearFieldFile.path);
                toFilePath.Add(Path.Combine(Environment.CurrentDirectory, testBasePath, "passive",
                    Path.GetFileName(mimoModel.publicPart.antennaFiles.antenna0NearFieldFile.path)));
            }

            if (mimoModel.publicPart.antennaFiles.antenna1NearFieldFile.isEnabled)
            {
                fromFilePath.Add(mimoModel.publicPart.antennaFiles.antenna1NearFieldFile.path);
                toFilePath.Add(Path.Combine(Environment.CurrentDirectory, testBasePath, "passive",
                    Path.GetFileName(mimoModel.publicPart.antennaFiles.antenna1NearFieldFile.path)));
            }

            if (mimoModel.publicPart.antennaFiles.antenna2NearFieldFile.isEnabled)
            {
                fromFilePath.Add(mimoModel.publicPart.antennaFiles.antenna2NearFieldFile.path);
                toFilePath.Add(Path.Combine(Environment.CurrentDirectory, testBasePath, "passive",
                    Path.GetFileName(mimoModel.publicPart.antennaFiles.antenna2NearFieldFile.path)));
            }

            if (mimoModel.publicPart.antennaFiles.antenna3NearFieldFile.isEnabled)
            {
                fromFilePath.Add(mimoModel.publicPart.antennaFiles.antenna3NearFieldFile.path);
                toFilePath.Add(Path.Combine(Environment.CurrentDirectory, testBasePath, "passive",
                    Path.GetFileName(mimoModel.publicPart.antennaFiles.antenna3NearFieldFile.path)));
            }

            for (int i = 0; i < fromFilePath.Count; i++)
            {
                string toPath = toFilePath[i];
                // Name clashes are avoided by numbering from the original name each time, e.g.
                // "a.gtb" becomes "a_1.gtb", then "a_2.gtb" if that exists too.
                int reNameNumber = 1;
                while (true)
                {
                    if (File.Exists(toPath))
                    {
                        toPath = toFilePath[i].Replace(".gtb", $"_{reNameNumber++}.gtb");
                    }
                    else
                    {
                        break;
                    }
                }

                // The link path is the destination folder with the current-directory prefix and
                // its backslash stripped, leaving a path relative to the application folder.
                var resultLinks = new t_result_links()
                {
                    id = Guid.NewGuid().ToString("N"),
                    name = Path.GetFileName(toPath),
                    type = (int)LinkgFileType.GtbSourceFileType,
                    path = Path.GetDirectoryName(toPath).Replace(Environment.CurrentDirectory + "\\", ""),
                    result_id = reportID,
                    create_time = testStartTime
                };
                // The link record is inserted first, then the file is copied.
                AppService.ResultLinksInsert(resultLinks);

                FileHelper.CopyFile(fromFilePath[i], toPath);
            }

            return new ReturnInfo(true, 0);
        }
        #endregion

        #region 初始化

        /// <summary>
        /// Each call makes a new reportID; success is judged only by whether CreateResultFile
        /// registered the "mimo" database.
        /// </summary>
        public ReturnInfo InitFile()
        {
            reportID = Guid.NewGuid().ToString("N");
            CreateResultFile();
            if (!DBPath.Any(p => p.Key == "mimo"))
                return new ReturnInfo(false, 0, "Create result file failed");
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Only the DUT is connected, using the UE IP and the template's port, and the method
        /// always reports success.
        /// </summary>
        public ReturnInfo ConnectAll()
        {
            ((IConnect)Factory.GetDUT())
                .Connect(mimoModel.publicPart.ueIP, mimoModel.publicPart.portNumber.Value);

            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// The DUT is disposed before all other device connections, and only the result of the
        /// latter is returned.
        /// </summary>
        public ReturnInfo DisposeAll()
        {
            ((IConnect)Factory.GetDUT()).Dispose();
            var ret = Factory.DisposeAllDeviceConnect();
            return ret;
        }

        #endregion

        #region MIMO

        /// <summary>
        /// matrix stays empty on any failure; with no matrix stored (rtsIM null) the call fails
        /// without logging.
        /// </summary>
        public ReturnInfo GetInverseMatrix(out string matrix)
        {
            matrix = string.Empty;

            if (rtsIM == null)
                return new ReturnInfo(false, 0);

            try
            {
                matrix = JsonConvert.SerializeObject(rtsIM);
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                LogHelper.DebugUpper("GetInverseMatrix error:" + e.Message);
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        /// <summary>
        /// A blank string fails at once; otherwise the JSON is read as a two-dimensional Complex
        /// array into rtsIM, and parse errors are logged and returned.
        /// </summary>
        public ReturnInfo SetInverseMatrix(string matrix)
        {
            if (CommonFunction.IsNullOrWhiteSpace(matrix))
                return new ReturnInfo(false, 0);

            try
            {
                rtsIM = JsonConvert.DeserializeObject<Complex[,]>(matrix);
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                LogHelper.DebugUpper("SetInverseMatrix error:" + e.Message);
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        public ReturnInfo IniLowerMachine()
        {
            // Any configuration other than exactly "2x2" is treated as 4x4, since Equals is
            // case-sensitive.
            IsMimo4X4 = !mimoModel.publicPart.antennaConfiguration.Equals("2x2");
            Status = TestStatusType.Running;
            // The test point position restarts at zero for each new run.
            TestPointPlace = 0;
            var allMiMoCh = new List<EnumMiMoPosition>() { EnumMiMoPosition.Ch1, EnumMiMoPosition.Ch2, EnumMiMoPosition.Ch3, EnumMiMoPosition.Ch4 };
            // 机械臂只在滑轨伸出时运动: 先伸出滑轨再回零机械臂
            var ret = Factory.GetMiMoArm().MoveSlide(allMiMoCh);
            if (!ret.isOK) return ret;
            ret = Factory.GetMiMoArm().HomeArm(allMiMoCh);
            if (!ret.isOK) return ret;
            ret = Factory.GetMiMoArm().HomeSlide(allMiMoCh);
            if (!ret.isOK) return ret;

            // The slides are extended again after homing so they end in the position where the arm
            // may move.
            ret = Factory.GetMiMoArm().MoveSlide(allMiMoCh);
            if (!ret.isOK) return ret;

            // The switch is set to the LTE-A link on index 0 as the last setup step, and every
            // step stops the sequence at its first failure.
            ret = Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.SisoSwitchLteA, 0);
            if (!ret.isOK) return ret;

            return new ReturnInfo(true, 0);
        }

        /// <summary>
        /// The matrix is written to the meter and then applied, with 100 ms waits after each step.
        /// It is logged only when applying succeeds, and the final 500 ms wait runs in either case.
        /// </summary>
        public ReturnInfo ApplyInverseMatrix(Complex[,] im)
        {
            if (im == null)
                return new ReturnInfo(false, 0);

            var ret = Factory.GetMeterUxm7515a().WriteMatrix(im);
            if (!ret.isOK) return ret;

            CommonFunction.DoBusyWait(100);

            ret = Factory.GetMeterUxm7515a().ApplyMatrix();

            CommonFunction.DoBusyWait(100);

            if (ret.isOK)
            {
                LogHelper.Test(LogLevel.Info, "Inverse Matrix applied:");
                PrintInverseMatrix(im, "");
            }
            CommonFunction.DoBusyWait(500);
            return ret;
        }

        /// <summary>
        /// Prints one line per row with each element as (real,imag) to three decimals, e.g.
        /// "[(1.000,0.000) , (0.000,-0.500)]"; an empty tip skips the header line.
        /// </summary>
        public void PrintInverseMatrix(Complex[,] im, string tip = "Inverse Matrix:")
        {
            if (!CommonFunction.IsNullOrWhiteSpace(tip))
                LogHelper.Test(LogLevel.Info, tip);

            for (int row = 0; row < im.GetLength(0); row++)
            {
                LogHelper.Test(LogLevel.Info,
                    "[" + string.Join(" , ", Enumerable.Range(0, im.GetLength(1)).Select(col => $@"({im[row, col].Real:F3},{im[row, col].Imaginary:F3})")) + "]");
            }
        }

        /// <summary>
        /// Loops until the meter reconnects, then connects the DUT and returns success.
        /// </summary>
        private ReturnInfo ConnectDUT()
        {
            while (true)
            {
                var retFirstConn = Factory.GetMeterUxm7515a().ReConnect(-20);
                if (retFirstConn.isOK)
                {
                    ((IConnect) Factory.GetDUT()).Connect(mimoModel.publicPart.ueIP,
                        mimoModel.publicPart.portNumber.Value);
                    return new ReturnInfo(true, 0);
                }

                // On a meter failure the error handler decides. A not-OK answer logs a message and
                // retries, while an OK answer marks the test Failed, calls Finish and returns the
                // meter's failure.
                if (!TestErr(retFirstConn.errorCode, retFirstConn.message).isOK)
                {
                    LogHelper.Test(LogLevel.Info, "ReConnect DUT", LogDisplay.Upper);
                }
                else
                {
                    Status = TestStatusType.Failed;
                    Finish();
                    return retFirstConn;
                }
            }
        }

        #endregion
    }
}
