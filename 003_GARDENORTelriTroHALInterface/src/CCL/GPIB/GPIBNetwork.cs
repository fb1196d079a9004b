/*
 * Sends SCPI text to an instrument over a raw TCP socket. Open parses the address, connects within
 * Timeout and keeps one client and stream, which all later calls share until Close or the next
 * Open drops them. Control only writes, Collect writes a query and converts one reply line to T,
 * and CollectBlockData unpacks an IEEE-488.2 definite-length block into numbers. Each public call
 * that touches the stream holds one lock, so a command and its reply never interleave with another
 * thread's. Before a successful Open, Write and ReadByte throw IOException and the caller reports
 * failure.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.CCL.GPIB
{
    /// <summary>
    /// VISA 会话 (TCP/IP SOCKET): 写 SCPI 命令 (以换行结束), 读回应 (文本或 IEEE-488.2 块数据)
    /// 地址: "TCPIP0::127.0.0.1::5025::SOCKET", "TCPIP0::127.0.0.1::INSTR" (端口 5025) 或 "127.0.0.1:5025"
    /// </summary>
    public class GPIBNetwork
    {
        /// <summary>
        /// 仪器的 SCPI 原始套接字端口
        /// </summary>
        public const int DefaultPort = 5025;

        /// <summary>
        /// Serializes Open, Close and every read and write on the shared stream.
        /// </summary>
        private readonly object locker = new object();
        private TcpClient client;
        private NetworkStream stream;

        /// <summary>
        /// 读写超时 (ms)
        /// </summary>
        public int Timeout { get; set; } = 10000;

        /// <summary>
        /// 当前打开的地址
        /// </summary>
        public string Address { get; private set; }

        public bool IsOpen
        {
            // Connected reflects the last socket operation, so a peer that has gone away can still
            // read as open until an I/O call fails.
            get { return client != null && client.Connected; }
        }

        /// <summary>
        /// 解析地址得到主机和端口
        /// </summary>
        public static bool ParseAddress(string address, out string host, out int port)
        {
            // The port defaults to DefaultPort. False is returned only for a blank address, or for
            // a "::" address that lacks a TCPIP prefix or a host part.
            host = null;
            port = DefaultPort;
            if (string.IsNullOrWhiteSpace(address)) return false;
            address = address.Trim();
            if (address.IndexOf("::", StringComparison.Ordinal) >= 0)
            {
                string[] parts = address.Split(new[] { "::" }, StringSplitOptions.None);
                if (!parts[0].StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase) || parts.Length < 2) return false;
                host = parts[1];
                if (parts.Length > 2 && int.TryParse(parts[2], out int p)) port = p;
                return true;
            }
            int colon = address.LastIndexOf(':');
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out int p2))
            {
                host = address.Substring(0, colon);
                port = p2;
                return true;
            }
            host = address;
            return true;
        }

        public ReturnInfo Open(string address)
        {
            lock (locker)
            {
                try
                {
                    CloseSession();
                    if (!ParseAddress(address, out string host, out int port))
                        return new ReturnInfo(903005, "Invalid VISA address: " + address);
                    TcpClient tcp = new TcpClient { NoDelay = true };
                    IAsyncResult ar = tcp.BeginConnect(host, port, null, null);
                    // Waiting on the async handle caps the connect time at Timeout. EndConnect
                    // then rethrows any connect error into the catch.
                    if (!ar.AsyncWaitHandle.WaitOne(Timeout) || !tcp.Connected)
                    {
                        tcp.Close();
                        return new ReturnInfo(903005, "Open " + address + " timeout");
                    }
                    tcp.EndConnect(ar);
                    client = tcp;
                    stream = tcp.GetStream();
                    Address = address;
                    return new ReturnInfo(true, 0, "Open " + address + " OK");
                }
                catch (Exception e)
                {
                    CloseSession();
                    return new ReturnInfo(903005, "Open " + address + " failed: " + e.Message);
                }
            }
        }

        public ReturnInfo Close()
        {
            lock (locker)
            {
                CloseSession();
                return new ReturnInfo(true, 0, "Close OK");
            }
        }

        /// <summary>
        /// 写命令, cmdFmt 以 string.Format 填入参数
        /// </summary>
        public ReturnInfo Control(string cmdFmt, params object[] args)
        {
            lock (locker)
            {
                try
                {
                    if (cmdFmt == null) return new ReturnInfo(400004, "Command is null");
                    Write(Format(cmdFmt, args));
                    return new ReturnInfo(true);
                }
                catch (Exception e)
                {
                    // GetFunctionErrorCode gives 903005 for a missing session or a socket error,
                    // and 400004 for a bad format string.
                    return new ReturnInfo(e.GetFunctionErrorCode(), e.Message);
                }
            }
        }

        /// <summary>
        /// 写查询命令并读回应, 转为 T
        /// </summary>
        public bool Collect<T>(string cmdFmt, out T value, params object[] args)
        {
            return Collect(Format(cmdFmt, args), out value, out string _);
        }

        public bool Collect<T>(string cmd, out T value, out string errMsg)
        {
            value = default(T);
            errMsg = null;
            lock (locker)
            {
                try
                {
                    if (cmd == null)
                    {
                        errMsg = "Command is null";
                        return false;
                    }
                    Write(cmd);
                    // One line is read per query. Further reply lines stay unread until
                    // Collect(ref raw) reads them or the next Write discards them.
                    string text = ReadLine();
                    return TryConvert(text, out value, out errMsg);
                }
                catch (Exception e)
                {
                    errMsg = e.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// 不写命令, 再读一段回应
        /// </summary>
        public bool Collect(ref string raw)
        {
            lock (locker)
            {
                try
                {
                    raw = ReadLine();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 查询并与期望值比较
        /// </summary>
        public bool Decide(string query, string expected)
        {
            // Whitespace and enclosing quotes are stripped and case is ignored, so a quoted reply
            // of ON matches expected "on". Any query failure gives false.
            return Collect(query, out string value, out string _) &&
                string.Equals(value.Trim().Trim('"'), expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 写查询命令并读 IEEE-488.2 块数据 (#n长度 数据), 数据为小端 64 位 (或 32 位) 数
        /// </summary>
        public bool CollectBlockData<T>(string cmd, ref T[] data, ref string errMsg)
        {
            lock (locker)
            {
                try
                {
                    Write(cmd);
                    byte[] block = ReadBlock();
                    // float and int are read as 4-byte items, and any other T as an 8-byte double
                    // that is then converted. A 16-byte block gives 2 doubles or 4 floats.
                    int size = typeof(T) == typeof(float) || typeof(T) == typeof(int) ? 4 : 8;
                    T[] values = new T[block.Length / size];
                    for (int i = 0; i < values.Length; i++)
                    {
                        object v;
                        if (typeof(T) == typeof(float)) v = BitConverter.ToSingle(block, i * size);
                        else if (typeof(T) == typeof(int)) v = BitConverter.ToInt32(block, i * size);
                        else v = Convert.ChangeType(BitConverter.ToDouble(block, i * size), typeof(T), CultureInfo.InvariantCulture);
                        values[i] = (T)v;
                    }
                    data = values;
                    return true;
                }
                catch (Exception e)
                {
                    errMsg = e.Message;
                    return false;
                }
            }
        }

        private static string Format(string cmdFmt, object[] args)
        {
            // Without args the text goes out as is, so braces in an argument-free command are not
            // parsed as placeholders. With args, the invariant culture writes 1.5 as "1.5".
            if (cmdFmt == null || args == null || args.Length == 0) return cmdFmt;
            return string.Format(CultureInfo.InvariantCulture, cmdFmt, args);
        }

        private static bool TryConvert<T>(string text, out T value, out string errMsg)
        {
            value = default(T);
            errMsg = null;
            text = text.Trim();
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                // Strings come back trimmed, and enums match by name ignoring case. Integer types
                // go through double and Math.Round, so "+1.00000E+01" gives 10 and 2.5 gives 2.
                // Bools are true only for "1", "ON" or "TRUE"; any other text gives false, not an
                // error. Other types parse as double and are converted.
                if (type == typeof(string)) value = (T)(object)text;
                else if (type.IsEnum) value = (T)Enum.Parse(type, text.Trim('"'), true);
                else if (type == typeof(int) || type == typeof(long) || type == typeof(short))
                    value = (T)Convert.ChangeType(Math.Round(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture)), type, CultureInfo.InvariantCulture);
                else if (type == typeof(bool)) value = (T)(object)(text == "1" || text.Equals("ON", StringComparison.OrdinalIgnoreCase) || text.Equals("TRUE", StringComparison.OrdinalIgnoreCase));
                else value = (T)Convert.ChangeType(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e)
            {
                errMsg = string.Format("Cannot convert \"{0}\" to {1}: {2}", text, type.Name, e.Message);
                return false;
            }
        }

        private void Write(string cmd)
        {
            // Past this check, bytes already waiting, such as a late or unread reply, are
            // discarded so that the next read belongs to this command.
            if (stream == null) throw new IOException("Session is not open");
            while (stream.DataAvailable) stream.ReadByte();
            byte[] bytes = Encoding.ASCII.GetBytes(cmd.EndsWith("\n") ? cmd : cmd + "\n");
            stream.WriteTimeout = Timeout;
            stream.Write(bytes, 0, bytes.Length);
        }

        private int ReadByte()
        {
            if (stream == null) throw new IOException("Session is not open");
            stream.ReadTimeout = Timeout;
            int value = stream.ReadByte();
            if (value < 0) throw new IOException("Connection closed by the instrument");
            return value;
        }

        private string ReadLine()
        {
            StringBuilder sb = new StringBuilder();
            // NetworkStream reports a read timeout as an IOException wrapping a SocketException.
            // It is rethrown as TimeoutException, which GetFunctionErrorCode maps to the timeout
            // code.
            try
            {
                int b;
                while ((b = ReadByte()) != '\n') sb.Append((char)b);
            }
            catch (IOException e) when (e.InnerException is SocketException)
            {
                throw new TimeoutException("Read timeout", e);
            }
            return sb.ToString().TrimEnd('\r');
        }

        private byte[] ReadBlock()
        {
            // Bytes before '#' are skipped. Header "#3016" means 3 length digits, "016", so 16
            // data bytes follow; "#0" gives an empty block.
            int b = ReadByte();
            while (b != '#') b = ReadByte();
            int digits = ReadByte() - '0';
            int length = 0;
            for (int i = 0; i < digits; i++) length = length * 10 + (ReadByte() - '0');
            byte[] block = new byte[length];
            int read = 0;
            while (read < length)
            {
                // Read may return fewer bytes than asked, so it loops until the declared length is
                // filled.
                int n = stream.Read(block, read, length - read);
                if (n <= 0) throw new IOException("Connection closed by the instrument");
                read += n;
            }
            // One trailing byte, normally the terminator, is consumed if it has already arrived.
            // If it comes later, the next Write discards it.
            if (stream.DataAvailable) ReadByte();
            return block;
        }

        /// <summary>
        /// Disposal errors are ignored and the fields are cleared anyway, so this can run
        /// repeatedly, even on a session that was never opened.
        /// </summary>
        private void CloseSession()
        {
            try
            {
                stream?.Dispose();
                client?.Close();
            }
            catch (Exception)
            {
            }
            stream = null;
            client = null;
        }
    }
}
