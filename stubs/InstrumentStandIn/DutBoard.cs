// 仪器替身 (不是射频物理的模拟器): DUT 板 (驱动 DUTBoard). 二进制帧: 0xa5, 类型, 长度 (2 字节小端), 数据,
// 校验 (类型, 长度与数据各字节之和的低 8 位). 请求 REQ (0) 的数据为端口数 n, 以应答表中 "AIR? n" 的数
// (n 个功率, n 个相位, 隔离度) 答 AIR (1): n 与各数的 4 字节小端浮点; 校验错, 请求不对或表中没有时答 ERR (3) 与原因.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace InstrumentStandIn
{
    /// <summary>
    /// 一块替身 DUT 板: 一个监听端口
    /// </summary>
    public class DutBoard : IDisposable
    {
        public const byte Magic = 0xa5, Req = 0, Air = 1, Err = 3;

        /// <summary>
        /// 应答表的设备名 (Program 据此开 DUT 板而不是 SCPI 仪器)
        /// </summary>
        public const string ProfileName = "DUTBoard";

        private readonly TcpListener listener;

        public Profile Profile { get; }

        public IPEndPoint EndPoint
        {
            get { return (IPEndPoint)listener.LocalEndpoint; }
        }

        public DutBoard(Profile profile, IPEndPoint endPoint)
        {
            Profile = profile;
            listener = new TcpListener(endPoint);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // 监听已停止
                }
            }) { IsBackground = true, Name = profile.Name }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (BinaryReader reader = new BinaryReader(client.GetStream()))
            {
                try
                {
                    while (true)
                    {
                        if (reader.ReadByte() != Magic) continue;
                        byte[] head = reader.ReadBytes(3);
                        byte[] data = reader.ReadBytes(BitConverter.ToUInt16(head, 1));
                        string error = reader.ReadByte() != Sum(head.Concat(data)) ? "checksum" : head[0] != Req || data.Length != 1 ? "bad request" : null;
                        byte[] values = error == null ? Measure(data[0]) : null;
                        byte[] reply = values ?? Encoding.ASCII.GetBytes(error ?? "no data for " + data[0] + " ports");
                        byte[] frame = new[] { values == null ? Err : Air, (byte)reply.Length, (byte)(reply.Length >> 8) }.Concat(reply).ToArray();
                        byte[] bytes = new[] { Magic }.Concat(frame).Concat(new[] { Sum(frame) }).ToArray();
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                }
                catch (IOException)
                {
                    // 连接已断开
                }
            }
        }

        /// <summary>
        /// 应答表中 n 个端口的数据; 没有时为 null
        /// </summary>
        private byte[] Measure(byte ports)
        {
            byte[] text = Profile.Reply(Command.Parse("AIR? " + ports), new Dictionary<string, string>());
            if (text == null) return null;
            IEnumerable<float> values = Encoding.ASCII.GetString(text).Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture));
            return new[] { ports }.Concat(values.SelectMany(BitConverter.GetBytes)).ToArray();
        }

        private static byte Sum(IEnumerable<byte> bytes)
        {
            return (byte)bytes.Sum(b => b);
        }
    }
}
