// 仪器替身的一部分: UXM 信道模拟器 (CM) 的 FTP 服务, 接收上传的天线方向图文件, 存入一个文件夹.
// 只有最少的命令: USER PASS SYST PWD TYPE PASV MKD CWD STOR QUIT (被动模式, 任何用户名与密码).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace InstrumentStandIn
{
    /// <summary>
    /// 最小的 FTP 服务器
    /// </summary>
    public class FtpServer : IDisposable
    {
        private readonly TcpListener listener;

        /// <summary>
        /// 上传的文件存放处 (FTP 的根)
        /// </summary>
        public string Folder { get; }

        public IPEndPoint EndPoint
        {
            get { return (IPEndPoint)listener.LocalEndpoint; }
        }

        public FtpServer(IPEndPoint endPoint, string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            listener = new TcpListener(endPoint);
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "FTP" }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // 监听已停止
            }
        }

        private void Serve(TcpClient client)
        {
            string cwd = "/";
            TcpListener passive = null;
            try
            {
                using (client)
                using (StreamReader reader = new StreamReader(client.GetStream()))
                using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 TelriTro instrument stand-in FTP");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int space = line.IndexOf(' ');
                        string verb = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                        string arg = space < 0 ? string.Empty : line.Substring(space + 1);
                        string path = arg.StartsWith("/") ? arg : cwd.TrimEnd('/') + "/" + arg;
                        string local = Path.Combine(Folder, path.TrimStart('/'));
                        switch (verb)
                        {
                            case "USER": writer.WriteLine("331 Password required"); break;
                            case "PASS": writer.WriteLine("230 Logged in"); break;
                            case "SYST": writer.WriteLine("215 UNIX Type: L8"); break;
                            case "PWD": writer.WriteLine("257 \"" + cwd + "\""); break;
                            // TYPE is acknowledged and ignored: STOR below always writes the data
                            // byte for byte, whereas a standard FTP server converts line endings
                            // when ASCII type is chosen.
                            case "TYPE": writer.WriteLine("200 Type set"); break;
                            case "MKD":
                                // Directory.CreateDirectory also creates missing parent folders
                                // and does not fail on an existing folder, so MKD answers 257 in
                                // both cases, where common FTP servers answer 550.
                                Directory.CreateDirectory(local);
                                writer.WriteLine("257 \"" + path + "\" created");
                                break;
                            case "CWD":
                                if (Directory.Exists(local))
                                {
                                    cwd = path;
                                    writer.WriteLine("250 Directory changed");
                                }
                                else writer.WriteLine("550 No such directory");
                                break;
                            case "PASV":
                                passive = new TcpListener(((IPEndPoint)client.Client.LocalEndPoint).Address, 0);
                                passive.Start();
                                IPEndPoint data = (IPEndPoint)passive.LocalEndpoint;
                                writer.WriteLine("227 Entering Passive Mode ({0},{1},{2})", data.Address.ToString().Replace('.', ','), data.Port / 256, data.Port % 256);
                                break;
                            case "STOR":
                                writer.WriteLine("150 Opening data connection");
                                using (TcpClient dataClient = passive.AcceptTcpClient())
                                using (FileStream file = File.Create(local))
                                    dataClient.GetStream().CopyTo(file);
                                passive.Stop();
                                writer.WriteLine("226 Transfer complete");
                                break;
                            case "QUIT":
                                writer.WriteLine("221 Bye");
                                return;
                            default: writer.WriteLine("502 Command not implemented"); break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 连接已断开
            }
            finally
            {
                passive?.Stop();
            }
        }
    }
}
