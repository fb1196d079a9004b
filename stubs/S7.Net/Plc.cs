// 替身: S7.Net (S7netplus, 西门子 S7 PLC 通讯库). PLC 保存在内存中:
// 同一地址的 PLC 共用一块数据区, 写入的变量原样读回, 未写过的变量读为 0 / false.
using System;
using System.Collections.Generic;

namespace S7.Net
{
    /// <summary>
    /// CPU 型号
    /// </summary>
    public enum CpuType
    {
        S7200 = 0,
        S7300 = 10,
        S7400 = 20,
        S71200 = 30,
        S71500 = 40,
    }

    /// <summary>
    /// 一台 S7 PLC (内存中)
    /// </summary>
    public class Plc
    {
        private static readonly Dictionary<string, Dictionary<string, object>> memories = new Dictionary<string, Dictionary<string, object>>();
        private readonly string ip;
        private Dictionary<string, object> memory;

        public bool IsConnected
        {
            get { return memory != null; }
        }

        public Plc(CpuType cpu, string ip, short rack, short slot)
        {
            // CPU type, rack and slot are ignored: only the address selects the data area, which
            // Open shares with every Plc of the same address.
            this.ip = ip;
        }

        public void Open()
        {
            lock (memories)
            {
                if (!memories.TryGetValue(ip, out memory))
                    memories[ip] = memory = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }
        }

        public void Close()
        {
            memory = null;
        }

        /// <summary>
        /// 读变量, 如 "DB1.DBX0.0" (bool), "DB1.DBW2" (ushort)
        /// </summary>
        public object Read(string variable)
        {
            lock (memories)
            {
                if (Memory().TryGetValue(variable, out object value))
                    return value;
                return variable.ToUpperInvariant().Contains(".DBX") ? (object)false : (ushort)0;
            }
        }

        public void Write(string variable, object value)
        {
            lock (memories)
            {
                Memory()[variable] = value;
            }
        }

        private Dictionary<string, object> Memory()
        {
            if (memory == null)
                throw new InvalidOperationException("PLC " + ip + " is not connected");
            return memory;
        }
    }
}
