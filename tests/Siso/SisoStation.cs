/*
 * Sets up the single-probe station for a test: a temporary current directory, an application
 * database inside it, and one started Instrument for each meter and controller. Setting.json is
 * written with each instrument's address and then loaded. Dispose closes the application's
 * connections, disposes the instruments, restores the directory, DataFolder and DbPath, and
 * deletes the folder. CreatePassiveReport writes a passive .gtb file with given frequencies and
 * rows and registers it in the application database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.DCL.Controllers;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using InstrumentStandIn;
using Newtonsoft.Json;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Siso
{
    /// <summary>
    /// 单探头有源测试的站: 临时的当前目录与应用数据库, 设置文件中的仪表与暗室设备各是一台替身仪器 (任选空闲端口)
    /// </summary>
    public abstract class SisoStation : IDisposable
    {
        /// <summary>
        /// Captured at construction, before the directory and data folder are changed, so Dispose
        /// can restore them.
        /// </summary>
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string oldDataFolder = GlobalConfig.DataFolder;
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "telritro-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled in the order the devices are written: meters first, then controllers.
        /// </summary>
        protected readonly List<Instrument> standIns = new List<Instrument>();

        /// <param name="meters">仪表: 设备ID 与名称 (应用数据库 t_meters 中的名称)</param>
        protected SisoStation(params Tuple<string, string>[] meters)
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            // Set before anything writes application rows, so they all go into this test's folder.
            AppService.DbPath = Path.Combine(folder, "app.db");
            // Each call starts the instrument for that device ID and writes its Address into the
            // device entry.
            object Device(string id, string name, object extension = null)
            {
                standIns.Add(Instrument.Start(id));
                return new { deviceInfo = new { ID = id, Name = name, Addr = standIns.Last().Address, Simulator = false }, extension = extension ?? new { } };
            }
            File.WriteAllText("Setting.json", JsonConvert.SerializeObject(new
            {
                Equipment = new
                {
                    meters = meters.Select(m => Device(m.Item1, m.Item2)).ToArray(),
                    controllers = new[]
                    {
                        Device(PositionController.DeviceID, "Positioner"),
                        Device(Turntable.DeviceID, "Turntable", new { direction = "0" }),
                        Device(SisoSwitch.DeviceID, "SISO switch"),
                        Device(LinkControl.DeviceID, "Link control"),
                    },
                },
            }));
            // Settings are loaded after every instrument has been started.
            CfgSetting.Load("Setting.json");
        }

        public void Dispose()
        {
            // Connections are closed before the instruments behind them are disposed.
            FactoryDevice.Factory.DisposeAllDeviceConnect();
            standIns.ForEach(s => s.Dispose());
            Environment.CurrentDirectory = oldDirectory;
            GlobalConfig.DataFolder = oldDataFolder;
            // The database path is cleared once the folder is about to be deleted.
            AppService.DbPath = null;
            Directory.Delete(folder, true);
        }

        protected Instrument StandIn(string name)
        {
            // First throws if no instrument has this profile name.
            return standIns.First(i => i.Profile.Name == name);
        }

        /// <summary>
        /// 无源报告 (如无源测试所存, 并以报告ID "passive" 登记在应用数据库): 模板的频率 frequency, 频率 freqs 的结果行 rows
        /// </summary>
        protected static void CreatePassiveReport(string file, string frequency, IEnumerable<double> freqs, Func<double, Result[]> rows)
        {
            string path = Path.GetDirectoryName(file);
            // For "passive.gtb" the directory name is empty, so nothing is created and "." is
            // registered as the path.
            if (path != string.Empty) Directory.CreateDirectory(path);
            // CopyFile must report success before the copy is edited.
            Assert.True(FileHelper.CopyFile(GtbService.TemplateFile, file));
            // Scales come from GlobalConfig, so the stored values use the same scaling as the
            // application's own files.
            GtbMetaModel meta = new GtbMetaModel
            {
                Template = "id: '001005001'\nmodeFreq: {frequency: '" + frequency + "'}\n",
                ResultScale = GlobalConfig.ResultScale,
                ThetaScale = GlobalConfig.ThetaScale,
                PhiScale = GlobalConfig.PhiScale,
                FreqScale = GlobalConfig.FreqScale,
            };
            using (GtbService gtb = new GtbService(file))
            {
                gtb.MetaDeleteAll();
                gtb.MetaInsert(meta.GetMeta());
                // SelectMany generates the rows for each frequency, in the order freqs gives them.
                gtb.ResultsInsert(freqs.SelectMany(rows).ToList(), new List<string> { "real", "imaginary" }, gtb.SelectScale());
            }
            // Registered under the fixed id "passive", with state 2 and a fixed creation time.
            AppService.TestResultsInsert(new t_test_results { id = "passive", name = Path.GetFileName(file), func_meter_id = "001005001", path = path == string.Empty ? "." : path, state = 2, create_time = new DateTime(2024, 1, 2) });
        }
    }
}
