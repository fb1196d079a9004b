using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Hal
{
    public class GPIBNetworkTests
    {
        [Fact]
        public void QueryReadsTextAndBlockAnswers()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task server = Task.Run(() =>
            {
                using (TcpClient c = listener.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    byte[] buf = new byte[256];
                    s.Read(buf, 0, buf.Length);
                    byte[] answer = Encoding.ASCII.GetBytes("-12.5\n");
                    s.Write(answer, 0, answer.Length);
                    s.Read(buf, 0, buf.Length);
                    byte[] block = new byte[16];
                    System.BitConverter.GetBytes(1.5).CopyTo(block, 0);
                    System.BitConverter.GetBytes(-2.0).CopyTo(block, 8);
                    byte[] head = Encoding.ASCII.GetBytes("#216");
                    s.Write(head, 0, head.Length);
                    s.Write(block, 0, block.Length);
                    s.WriteByte((byte)'\n');
                }
            });
            GPIBNetwork gpib = new GPIBNetwork();
            Assert.True(gpib.Open("TCPIP0::127.0.0.1::" + port + "::SOCKET").isOK);
            Assert.True(gpib.Collect("SOUR:POW?", out double power));
            Assert.Equal(-12.5, power);
            double[] data = null;
            string err = null;
            Assert.True(gpib.CollectBlockData("CALC:DATA? SDATA", ref data, ref err));
            Assert.Equal(new[] { 1.5, -2.0 }, data);
            gpib.Close();
            server.Wait();
            listener.Stop();
        }
    }
}
