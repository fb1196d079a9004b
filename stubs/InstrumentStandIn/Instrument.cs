// 仪器替身 (不是射频物理的模拟器): 在 TCP 端口上按行应答 SCPI.
// *IDN? 返回身份, *OPC? 返回 1, *RST 恢复初始设置, *CLS/*WAI 接受; "HEADER value" 记住, "HEADER?" 返回记住的值;
// 其余查询按设备的应答表 (Profile) 回答. 一行中以 ';' 分隔的多条命令依次处理.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace InstrumentStandIn
{
    /// <summary>
    /// 一台替身仪器: 一个监听端口, 所有连接共用一份设置
    /// </summary>
    public class Instrument : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Dictionary<string, string> memory = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Profile Profile { get; }

        public IPEndPoint EndPoint
        {
            get { return (IPEndPoint)listener.LocalEndpoint; }
        }

        /// <summary>
        /// VISA 地址, 如 "TCPIP0::127.0.0.1::5025::SOCKET"
        /// </summary>
        public string Address
        {
            get { return string.Format("TCPIP0::{0}::{1}::SOCKET", EndPoint.Address, EndPoint.Port); }
        }

        /// <summary>
        /// 收到的未知查询 (答了空行)
        /// </summary>
        public List<string> Unknown { get; } = new List<string>();

        /// <summary>
        /// 日志 (未知查询; Verbose 时每条收发)
        /// </summary>
        public TextWriter Log { get; set; }

        public bool Verbose { get; set; }

        public Instrument(Profile profile, IPEndPoint endPoint)
        {
            Profile = profile;
            Reset();
            listener = new TcpListener(endPoint);
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = profile.Name }.Start();
        }

        /// <summary>
        /// 按设备 ID 的应答表在 127.0.0.1 上开一台替身仪器 (端口 0 为任选空闲端口)
        /// </summary>
        public static Instrument Start(string deviceId, int port = 0)
        {
            Profile profile = Profile.Find(deviceId) ?? throw new ArgumentException("No profile for device " + deviceId);
            return new Instrument(profile, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// 记住的设置值; 没有时为 null
        /// </summary>
        public string this[string header]
        {
            get
            {
                lock (memory)
                {
                    return memory.TryGetValue(Command.Normalize(header), out string value) ? value : null;
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
                clients.ForEach(c => c.Close());
        }

        /// <summary>
        /// 处理收到的一行, 返回应答 (没有查询时为 null)
        /// </summary>
        public byte[] Handle(string line)
        {
            List<byte[]> replies = new List<byte[]>();
            lock (memory)
            {
                foreach (string part in line.Split(';').Where(p => p.Trim().Length > 0))
                {
                    Command command = Command.Parse(part);
                    // Any header other than *RST, *CLS and *WAI is stored with its argument
                    // unchecked, and *CLS is only accepted; a real SCPI instrument rejects unknown
                    // headers and bad values with an error, and *CLS clears its status registers.
                    if (command.IsQuery) replies.Add(Query(command));
                    else if (command.Header == "*RST") Reset();
                    else if (command.Header != "*CLS" && command.Header != "*WAI") memory[command.Header] = command.Argument;
                }
            }
            if (Verbose) Log?.WriteLine("{0} << {1}{2}", Profile.Name, line, replies.Count == 0 ? "" : " >> " + Encoding.ASCII.GetString(replies.SelectMany(r => r).Take(200).ToArray()));
            if (replies.Count == 0) return null;
            IEnumerable<byte> answer = replies[0];
            foreach (byte[] reply in replies.Skip(1)) answer = answer.Concat(new[] { (byte)';' }).Concat(reply);
            return answer.Concat(new[] { (byte)'\n' }).ToArray();
        }

        private byte[] Query(Command query)
        {
            // Answers 1 at once because nothing here runs in the background, whereas a real IEEE
            // 488.2 instrument answers *OPC? only when its pending operations are complete.
            if (query.Header == "*OPC?") return Encoding.ASCII.GetBytes("1");
            byte[] reply = Profile.Reply(query, memory);
            if (reply != null) return reply;
            if (query.Argument.Length == 0 && memory.TryGetValue(query.Header.TrimEnd('?'), out string value))
            {
                if (Profile.NumericBooleans && (value == "ON" || value == "OFF")) value = value == "ON" ? "1" : "0";
                return Encoding.ASCII.GetBytes(value);
            }
            if (query.Header == "*IDN?") return Encoding.ASCII.GetBytes("TelriTro,Stand-in " + Profile.Name + ",0,1.0");
            Unknown.Add(query.Text);
            Log?.WriteLine("{0}: unknown query {1}", Profile.Name, query.Text);
            // An unknown query gets an empty line as its answer; a real SCPI instrument sends no
            // reply and puts an undefined-header error in its error queue.
            return new byte[0];
        }

        private void Reset()
        {
            memory.Clear();
            foreach (KeyValuePair<string, string> setting in Profile.Initial) memory[setting.Key] = setting.Value;
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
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
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StringBuilder line = new StringBuilder();
                    int b;
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        if (b != '\n')
                        {
                            line.Append((char)b);
                            continue;
                        }
                        byte[] reply = Handle(line.ToString().TrimEnd('\r'));
                        line.Clear();
                        if (reply != null) stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // 连接已断开
            }
            lock (clients) clients.Remove(client);
        }
    }
}
