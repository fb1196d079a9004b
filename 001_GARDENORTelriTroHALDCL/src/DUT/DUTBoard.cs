/*
 * Reads per-port received power, phase and isolation from a DUT board over one TcpClient, using
 * the framed protocol described in the class summary. Connect replaces any existing connection.
 * Request sends one REQ and parses one AIR reply, and the public readers unpack that reply for two
 * or four ports. All use of the connection is serialised on locker, and Close runs only while that
 * lock is held. Without a prior successful Connect, the null client throws inside Request's try
 * block, and this is reported as a data error.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;

namespace GARDENOR.TelriTro.HAL.DCL.DUT
{
    /// <summary>
    /// DUT 板: 经 TCP 读 DUT 上报的各接收端口的功率与相位.
    /// 帧: MAGIC, 类型 (LTEActvMsgType), 长度 (2 字节, 小端), 数据, 校验 (类型, 长度与数据各字节之和 &amp; MASK).
    /// 请求 REQ 的数据为端口数 n (2 或 4); 应答 AIR 的数据为 n, n 个功率 (dB), n 个相位 (度), 隔离度 (dB), 均为 4 字节小端浮点;
    /// 出错时应答 ERR, 数据为 ASCII 的原因
    /// </summary>
    public partial class DUTBoard : IDut, IConnect
    {
        public const string DeviceID = "c19ae883afbb4eb1b15da74d1f2d48a9";

        /// <summary>
        /// 连接与读写超时 (ms)
        /// </summary>
        public int timeout = 5000;

        private readonly object locker = new object();
        private TcpClient client;

        /// <summary>
        /// 连接 DUT 板: address 为 IP (port 给出端口) 或 "host:port"
        /// </summary>
        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            lock (locker)
            {
                Close();
                string host = address;
                // The address is parsed as host:port only when port is 0. A non-zero port uses
                // address unchanged as the host.
                if (port == 0 && !GPIBNetwork.ParseAddress(address, out host, out port))
                    return new ReturnInfo(false, 903005, "Invalid DUT address: " + address);
                try
                {
                    client = new TcpClient { NoDelay = true, ReceiveTimeout = timeout, SendTimeout = timeout };
                    // The connect attempt is bounded by timeout through Wait. A false result or
                    // any exception falls through to Close and a failure result.
                    if (client.ConnectAsync(host, port).Wait(timeout))
                        return new ReturnInfo(true);
                }
                catch (Exception)
                {
                }
                Close();
                return new ReturnInfo(false, 903005, "DUT Connect Fail: " + host + ":" + port);
            }
        }

        public ReturnInfo Dispose()
        {
            lock (locker)
            {
                Close();
                return new ReturnInfo(true);
            }
        }

        public ReturnInfo GetActvData2X2(ref double[] rxPowerDbm, ref double isolation)
        {
            // The 2x2 reader keeps only gains and isolation, and it overwrites the ref arguments
            // only on success.
            ReturnInfo ri = Request(2, out double[] gains, out double[] _, out double iso);
            if (ri.isOK)
            {
                rxPowerDbm = gains;
                isolation = iso;
            }
            return ri;
        }

        public ReturnInfo GetActvData4X4(out double[] gainsDb, out double[] phasesDeg)
        {
            return Request(4, out gainsDb, out phasesDeg, out double _);
        }

        /// <summary>
        /// 发 REQ, 读 AIR
        /// </summary>
        private ReturnInfo Request(int ports, out double[] gains, out double[] phases, out double isolation)
        {
            gains = null;
            phases = null;
            isolation = 0;
            lock (locker)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (stream.DataAvailable) stream.ReadByte();
                    // Bytes left over from an earlier exchange are drained before this send, so
                    // the next frame read belongs to this request.
                    Send(stream, LTEActvMsgType.REQ, new[] { (byte)ports });
                    byte[] data = Receive(stream, out LTEActvMsgType type);
                    if (type == LTEActvMsgType.ERR)
                        return new ReturnInfo(false, 903007, "DUT error: " + Encoding.ASCII.GetString(data));
                    // AIR data must be one count byte plus 2n+1 four-byte floats. For 4 ports that
                    // is 1 + 4 × 9 = 37, which equals 5 + 8 × 4.
                    if (type != LTEActvMsgType.AIR || data.Length != 5 + 8 * ports || data[0] != ports)
                        return new ReturnInfo(false, 903007, "DUT data error");
                    // Value i is read at offset 1 + 4i. The first n values are gains, the next n
                    // are phases, and index 2n is isolation.
                    float[] values = Enumerable.Range(0, 2 * ports + 1).Select(i => BitConverter.ToSingle(data, 1 + 4 * i)).ToArray();
                    gains = values.Take(ports).Select(v => (double)v).ToArray();
                    phases = values.Skip(ports).Take(ports).Select(v => (double)v).ToArray();
                    isolation = values[2 * ports];
                    return new ReturnInfo(true);
                }
                catch (Exception e)
                {
                    return new ReturnInfo(false, 903007, "DUT data error: " + e.Message);
                }
            }
        }

        private static void Send(Stream stream, LTEActvMsgType type, byte[] data)
        {
            // Length is written low byte first. For example, REQ for 4 ports gives bytes MAGIC,
            // type, 1, 0, then the data byte 4, followed by the checksum appended below.
            byte[] frame = new[] { (byte)LTEActvMsgType.MAGIC, (byte)type, (byte)data.Length, (byte)(data.Length >> 8) }.Concat(data).ToArray();
            frame = frame.Concat(new[] { Checksum(frame) }).ToArray();
            stream.Write(frame, 0, frame.Length);
        }

        private static byte[] Receive(Stream stream, out LTEActvMsgType type)
        {
            // Any bytes before the next MAGIC are skipped, which resynchronises on a frame start.
            while (ReadByte(stream) != (int)LTEActvMsgType.MAGIC) { }
            byte[] head = { (byte)LTEActvMsgType.MAGIC, ReadByte(stream), ReadByte(stream), ReadByte(stream) };
            type = (LTEActvMsgType)head[1];
            // The payload length is head[2] | head[3] << 8; for example, bytes 37, 0 give 37
            // payload bytes read one at a time.
            byte[] frame = head.Concat(Enumerable.Range(0, head[2] | head[3] << 8).Select(i => ReadByte(stream))).ToArray();
            // A checksum mismatch throws, and Request's catch reports it as a data error.
            if (ReadByte(stream) != Checksum(frame))
                throw new InvalidDataException("checksum");
            return frame.Skip(4).ToArray();
        }

        /// <summary>
        /// 校验: MAGIC 之后各字节之和 &amp; MASK
        /// </summary>
        private static byte Checksum(byte[] frame)
        {
            // The sum skips the MAGIC byte and covers type, both length bytes and data, so Send
            // and Receive use the same rule.
            return (byte)(frame.Skip(1).Sum(b => b) & (int)LTEActvMsgType.MASK);
        }

        private static byte ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            // Stream.ReadByte returns -1 at end of stream. Turning that into an IOException keeps
            // the MAGIC search from spinning on a closed connection.
            if (b < 0) throw new IOException("Connection closed by the DUT");
            return (byte)b;
        }

        private void Close()
        {
            // The null-conditional call lets this run before any connection has been made.
            client?.Close();
            client = null;
        }
    }
}
