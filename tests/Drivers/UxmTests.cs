using System.IO;
using System.Net;
using System.Numerics;
using GARDENOR.TelriTro.HAL.DCL.Meters.UXM7515A;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using InstrumentStandIn;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Drivers
{
    /// <summary>
    /// UXM E7515A 与信道模拟器: 连接, 呼叫建立, 吞吐量, 矩阵, 天线方向图上传
    /// </summary>
    public class UxmTests
    {
        /// <summary>
        /// The entries reach the emulator as real,imaginary pairs in row order.
        /// </summary>
        private static readonly Complex[,] Matrix = { { new Complex(0.5, 0.1), new Complex(0.2, 0) }, { new Complex(0, -0.2), new Complex(0.7, 0) } };

        private static void SetUpCall(IMeterUXM7515A uxm)
        {
            Assert.True(uxm.SetDuplexMode("FDD").isOK);
            Assert.True(uxm.SetBand("1").isOK);
            Assert.True(uxm.SetBandWidth(10).isOK);
            Assert.True(uxm.SetMCC(1).isOK);
            Assert.True(uxm.SetPMax(23).isOK);
            Assert.True(uxm.SetDLRBInfo(0, true, 0, 50, 27).isOK);
            Assert.True(uxm.SetCMChannelModel("Static").isOK);
            Assert.True(uxm.SetOutputPower(-60).isOK);
            Assert.True(uxm.TurnOnCall().isOK);
            Assert.True(uxm.IsConnected().isOK);
            Assert.True(uxm.ReConnect().isOK);
        }

        [Fact]
        public void UxmCallsMeasuresThroughputAndWritesMatrix()
        {
            UXM7515A uxm = new UXM7515A();
            string folder = Path.Combine(Path.GetTempPath(), "TelriTroFtp" + System.Guid.NewGuid().ToString("N"));
            using (Instrument meter = Instrument.Start(uxm.GetDeviceID()))
            using (Instrument cm = Instrument.Start(uxm.GetDeviceID()))
            using (FtpServer ftp = new FtpServer(new IPEndPoint(IPAddress.Loopback, 0), folder))
            {
                Assert.True(uxm.Connect(meter.Address, 0, cm.Address).isOK);
                SetUpCall(uxm);
                Assert.Equal("BW10", meter["BSE:CONF:LTE:CELL1:DL:BW"]);
                Assert.Equal("SMIM", cm["FAD:CHAN:MOD"]);

                Assert.True(uxm.ReadTPT(2000, out double tpt, out double tptMax).isOK);
                Assert.Equal(75.3, tpt, 6);
                Assert.Equal(98.1, tptMax, 6);

                Assert.True(uxm.ApplyInverseMatrix(Matrix).isOK);
                // Row 0 gives 0.5,0.1 and 0.2,0; row 1 gives 0,-0.2 and 0.7,0.
                Assert.Equal("0.5,0.1,0.2,0,0,-0.2,0.7,0", cm["FAD:MATR:COEF"]);
                // 关掉衰落器 1: 矩阵第一列置零
                Assert.True(uxm.AlterFaderState(1, 0).isOK);
                // Entries (0,0) and (1,0) become 0,0 while the second column is kept.
                Assert.Equal("0,0,0.2,0,0,0,0.7,0", cm["FAD:MATR:COEF"]);
                Assert.True(uxm.GetImbs(out double[] imbs).isOK);
                Assert.Equal(new[] { 0, 0.5, -0.3, 0.1 }, imbs);

                string local = Path.Combine(folder, "local.txt");
                File.WriteAllText(local, "0,0,-3.5");
                // The FTP endpoint uses the server's bound port, since the server was started on
                // port 0. The remote path is relative to the served folder, so the file lands in
                // folder/Ant.
                Assert.True(uxm.UploadFile2CM(new IPEndPoint(IPAddress.Loopback, ftp.EndPoint.Port), "anonymous", "", local, Path.Combine("Ant", "BS_Ant1.txt")).isOK);
                Assert.Equal("0,0,-3.5", File.ReadAllText(Path.Combine(folder, "Ant", "BS_Ant1.txt")));
                Assert.True(uxm.LoadAntFile(1, Path.Combine("Ant", "BS_Ant1.txt")).isOK);
                Assert.True(uxm.Dispose().isOK);
            }
            // Deletion waits until after the using block, so the FTP server is disposed before its
            // folder is removed.
            Directory.Delete(folder, true);

            UXM7515ASimulator simulator = new UXM7515ASimulator();
            Assert.True(simulator.Connect("127.0.0.1", 0, "127.0.0.1").isOK);
            SetUpCall(simulator);
            Assert.True(simulator.SetPhi(30).isOK);
            Assert.True(simulator.ReadTPT(2000, out double simTpt, out double simTptMax).isOK);
            Assert.InRange(simTpt, 20, 100);
            Assert.Equal(100, simTptMax);
            Assert.True(simulator.ApplyInverseMatrix(Matrix).isOK);
        }
    }
}
