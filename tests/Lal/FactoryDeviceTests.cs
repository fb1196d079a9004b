using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.DCL.Controllers;
using GARDENOR.TelriTro.HAL.DCL.DUT;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW500;
using GARDENOR.TelriTro.HAL.DCL.Meters.UXM7515A;
using GARDENOR.TelriTro.HAL.DCL.MiMoArm.KuKa;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using InstrumentStandIn;
using Newtonsoft.Json;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Lal
{
    /// <summary>
    /// 设备工厂: 按设置文件创建设备, 经替身仪器连接并交出; 暗室设备的命令到达替身.
    /// 改 CfgSetting.Setting 的测试都在 "Settings" 集合中, 不并行
    /// </summary>
    [Collection("Settings")]
    public class FactoryDeviceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "telritro-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> standIns;
        /// <summary>
        /// FactoryDevice.Factory is shared across tests, so its connections are closed in Dispose.
        /// </summary>
        private readonly FactoryDevice factory = FactoryDevice.Factory;

        public FactoryDeviceTests()
        {
            Directory.CreateDirectory(folder);
            AppService.DbPath = Path.Combine(folder, "app.db");
            // Builds one equipment entry with its own free local port in a socket resource string.
            // Simulator true makes the factory hand out the simulator class.
            object Device(string id, string name, bool simulator = false, object extension = null) => new
            {
                deviceInfo = new { ID = id, Name = name, Addr = "TCPIP0::127.0.0.1::" + FreePort() + "::SOCKET", Simulator = simulator },
                extension = extension ?? new { },
            };
            string file = Path.Combine(folder, "Setting.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(new
            {
                Equipment = new
                {
                    meters = new[]
                    {
                        Device(CMW500.DeviceID, "R&S CMW500"),
                        Device(UXM7515A.DeviceID, "Keysight UXM E7515A", true),
                    },
                    controllers = new[]
                    {
                        Device(PositionController.DeviceID, "Positioner"),
                        Device(Turntable.DeviceID, "Turntable", extension: new { direction = "1" }),
                        Device(SisoSwitch.DeviceID, "SISO switch"),
                        Device(LinkControl.DeviceID, "Link control"),
                        Device(MiMoSwitch.DeviceID, "MIMO switch"),
                        Device(DUTBoard.DeviceID, "DUT board"),
                        // 一个 MIMO 位置: 机械臂 (替身, 固定端口 54600) 与滑轨 PLC (S7.Net 替身, 内存中)
                        Device(MiMoArmKuka.DeviceID, "KUKA", extension: new { Ch2Addr = "127.0.0.71:" + FunctionKuKa.Port, Ch2Slide = "127.0.0.71" }),
                    },
                },
            }, Formatting.Indented));
            standIns = Program.Start(file, folder, TextWriter.Null);
            CfgSetting.Load(file);
        }

        public void Dispose()
        {
            factory.DisposeAllDeviceConnect();
            standIns.ForEach(s => s.Dispose());
            AppService.DbPath = null;
            Directory.Delete(folder, true);
        }

        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private Instrument StandIn(string name)
        {
            return standIns.OfType<Instrument>().First(i => i.Profile.Name == name);
        }

        [Fact]
        public void FactoryConnectsAndHandsOutConfiguredDevices()
        {
            Assert.True(factory.CheckAllDeviceConnect().isOK);

            Assert.IsType<CMW500>(factory.GetCmw500LteFunction());
            // The UXM entry has Simulator true, so the factory hands out UXM7515ASimulator instead
            // of the driver.
            Assert.IsType<UXM7515ASimulator>(factory.GetMeterUxm7515a());
            // Template IDs resolve to the same instances as the typed getters. An ID with no
            // configured meter gives null.
            Assert.Same(factory.GetCmw500LteFunction(), factory.GetMeterWithTemplateID("002002001"));
            Assert.Same(factory.GetMeterUxm7515a(), factory.GetMeterWithTemplateID("003007001"));
            Assert.Null(factory.GetMeterWithTemplateID("001001001"));
            // Looks up the configured entry by the device ID of the turntable handed out, so its
            // extension must carry the direction written above.
            Assert.Equal("1", CfgSetting.Setting.Equipment.controllers.First(i => i.deviceInfo.ID == factory.GetTurntable().GetDeviceID()).extension.direction);

            factory.GetMiMoArm().ConnectState(Tuple.Create(EnumMiMoPosition.Ch2, EnumMiMoDevice.MiMoArm), out bool arm);
            factory.GetMiMoArm().ConnectState(Tuple.Create(EnumMiMoPosition.Ch2, EnumMiMoDevice.MiMoSlide), out bool slide);
            Assert.True(arm && slide);

            // CMW500 作为 LTE 功能: 期望标称功率经驱动到达替身
            factory.GetCmw500LteFunction().Enp = 12;
            Assert.True(((CMW500)factory.GetCmw500LteFunction()).GetENP(out double enp).isOK);
            Assert.Equal(12, enp);
        }

        [Fact]
        public void ChamberDevicesReachTheStandIn()
        {
            Assert.True(factory.CheckAllDeviceConnect().isOK);

            Assert.True(factory.GetPositionController().PositioningMovement(30, 45).isOK);
            Assert.Equal("30", StandIn("PositionController")["POS:PHI"]);
            Assert.Equal("45", StandIn("PositionController")["POS:THET"]);
            Assert.True(factory.GetPositionController().Restart().isOK);
            Assert.Equal("0", StandIn("PositionController")["POS:THET"]);

            GPIBNetwork turntable = new GPIBNetwork();
            // A second connection to the turntable's address moves it to 90 directly, so Reset has
            // a real position to undo.
            turntable.Open(CfgSetting.Setting.Equipment.controllers.First(i => i.deviceInfo.ID == Turntable.DeviceID).deviceInfo.Addr);
            turntable.Control("TURN:POS 90");
            Assert.True(factory.GetTurntable().Reset().isOK);
            Assert.Equal("0", StandIn("Turntable")["TURN:POS"]);
            turntable.Close();

            Assert.True(factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.CTS_TIS, 0).isOK);
            Assert.Equal("1,0", StandIn("SisoSwitch")["ROUT:PATH"]);

            Assert.True(factory.GetLinkControl().SetPolar(Polar.Phi).isOK);
            Assert.False(factory.GetLinkControl().SetPolar(Polar.Total).isOK);
            Assert.Equal("H", StandIn("LinkControl")["POL"]);

            Assert.True(factory.GetMiMoSwitch().Init(MiMoSwitchMode.Mimo4X4).isOK);
            // Position BSV lands on the switch's channel 2, as the CH2 check shows.
            Assert.True(factory.GetMiMoSwitch().MimoPolarControl(new Dictionary<EnumMiMoPosition, MiMoAngle> { { EnumMiMoPosition.BSV, new MiMoAngle { polar = Polar.Cross } } }, 3500).isOK);
            Assert.Equal("4", StandIn("MiMoSwitch")["MIMO:MODE"]);
            Assert.Equal("3500", StandIn("MiMoSwitch")["MIMO:FREQ"]);
            Assert.Equal("X", StandIn("MiMoSwitch")["MIMO:CH2:POL"]);

            double[] rx = null;
            double isolation = 0;
            Assert.True(factory.GetDUT().GetActvData2X2(ref rx, ref isolation).isOK);
            Assert.Equal(new[] { -50.5, -53.25 }, rx);
            Assert.Equal(18.5, isolation);
            Assert.True(factory.GetDUT().GetActvData4X4(out double[] gains, out double[] phases).isOK);
            Assert.Equal(new double[] { -50.5, -51.5, -52.5, -53.5 }, gains);
            Assert.Equal(new double[] { 10, 20, 30, 40 }, phases);
        }

        [Fact]
        public void UnreachableDeviceFailsCheckAndItsCommands()
        {
            StandIn("Turntable").Dispose();
            Assert.Equal(903006, factory.CheckAllDeviceConnect().errorCode);
            Assert.False(factory.GetTurntable().Reset().isOK);
            // The DUT board's 4x4 read is also expected to fail after the failed check.
            Assert.False(factory.GetDUT().GetActvData4X4(out double[] _, out double[] _).isOK);
        }
    }
}
