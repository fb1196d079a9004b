// 仪器替身 (不是射频物理的模拟器): 一种设备的应答表, 读自 Devices/<设备>.txt.
//
// 文件格式 (每行一条, # 开头为注释, 命令头不分大小写, 开头的 ':' 忽略):
//   name: CMW500                         设备名 (*IDN? 未在表中时用它)
//   ids: <deviceInfo.ID> [<ID> ...]       本表服务的设备 ID (配置文件中的 deviceInfo.ID)
//   booleans: 1/0                        记住的 ON/OFF 查询时答 1/0 (SCPI 布尔值的应答形式)
//   HEADER value                         初始设置 (*RST 后也恢复), 其查询 "HEADER?" 返回 value, 直到再被设置
//   QUERY? = answer                      固定应答 (优先于记住的设置值)
//   QUERY? when HEADER < 10 = answer     条件应答: HEADER 记住的值 < > = != 比较成立时用 (按文件顺序取第一条)
//   QUERY? = block 0.5,-0.25 x COUNT     IEEE-488.2 块 (#n<长度> 小端 double), 数值重复 COUNT 次
//   QUERY? = list -20,0 x COUNT          同上, 但为逗号分隔的文本
// COUNT: 数字; "SEGM#:DEF" 记住的匹配命令头的个数 (# 为数字); "HEADER[9/3]" 记住的 HEADER 值中
// 第 9, 12, 15 ... 个字段 (从 0 数) 之和.
// 未在表中又未设置过的查询答空行, 并记入 Unknown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace InstrumentStandIn
{
    /// <summary>
    /// 一种设备的应答表
    /// </summary>
    public class Profile
    {
        private class Answer
        {
            public string Condition, Op, Value, Text;
        }

        private readonly Dictionary<string, List<Answer>> answers = new Dictionary<string, List<Answer>>();

        public string Name { get; private set; }

        public List<string> Ids { get; } = new List<string>();

        /// <summary>
        /// 记住的 ON/OFF 查询时答 1/0
        /// </summary>
        public bool NumericBooleans { get; private set; }

        /// <summary>
        /// 初始设置: 命令头 - 值
        /// </summary>
        public Dictionary<string, string> Initial { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 应答表所在的文件夹 (程序旁的 Devices; 测试的影子复制不带它, 故用 CodeBase)
        /// </summary>
        public static string Folder
        {
            get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(Profile).Assembly.CodeBase).LocalPath), "Devices"); }
        }

        public static Profile Load(string file)
        {
            Profile profile = new Profile { Name = Path.GetFileNameWithoutExtension(file) };
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("name:")) profile.Name = line.Substring(5).Trim();
                else if (line.StartsWith("ids:")) profile.Ids.AddRange(line.Substring(4).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries));
                else if (line.StartsWith("booleans:")) profile.NumericBooleans = line.EndsWith("1/0");
                else if (line.Contains(" = ")) profile.AddAnswer(line);
                else
                {
                    Command set = Command.Parse(line);
                    profile.Initial[set.Header] = set.Argument;
                }
            }
            return profile;
        }

        /// <summary>
        /// 按设备 ID 找应答表; 没有时返回 null
        /// </summary>
        public static Profile Find(string deviceId)
        {
            return Directory.GetFiles(Folder, "*.txt").Select(Load).FirstOrDefault(p => p.Ids.Contains(deviceId, StringComparer.OrdinalIgnoreCase));
        }

        private void AddAnswer(string line)
        {
            Answer answer = new Answer();
            Match when = Regex.Match(line, @"^(.*?)\s+when\s+(\S+?)\s*(!=|<|>|=)\s*(\S+)\s+=\s+(.*)$");
            Match plain = Regex.Match(line, @"^(.*?)\s+=\s+(.*)$");
            if (when.Success)
            {
                answer.Condition = Command.Normalize(when.Groups[2].Value);
                answer.Op = when.Groups[3].Value;
                answer.Value = when.Groups[4].Value;
                answer.Text = when.Groups[5].Value.Trim();
            }
            else answer.Text = plain.Groups[2].Value.Trim();
            string key = Command.Parse((when.Success ? when : plain).Groups[1].Value).Text;
            if (!answers.TryGetValue(key, out List<Answer> list)) answers[key] = list = new List<Answer>();
            list.Add(answer);
        }

        /// <summary>
        /// 查询的应答 (文本或块数据); 表中没有时返回 null
        /// </summary>
        public byte[] Reply(Command query, IDictionary<string, string> memory)
        {
            if (!answers.TryGetValue(query.Text, out List<Answer> list)) return null;
            Answer answer = list.FirstOrDefault(a => a.Condition != null && Holds(a, memory)) ?? list.FirstOrDefault(a => a.Condition == null);
            return answer == null ? null : Render(answer.Text, memory);
        }

        private static bool Holds(Answer answer, IDictionary<string, string> memory)
        {
            if (!memory.TryGetValue(answer.Condition, out string value)) return false;
            value = value.Trim('"', '\'');
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double a)
                && double.TryParse(answer.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double b))
                return answer.Op == "<" ? a < b : answer.Op == ">" ? a > b : (answer.Op == "=") == (a == b);
            bool equal = string.Equals(value, answer.Value, StringComparison.OrdinalIgnoreCase);
            return answer.Op == "=" ? equal : answer.Op == "!=" && !equal;
        }

        private static byte[] Render(string text, IDictionary<string, string> memory)
        {
            Match repeat = Regex.Match(text, @"^(block|list)\s+(\S+)\s+x\s+(\S+)$");
            if (!repeat.Success) return Encoding.ASCII.GetBytes(text);
            double[] values = repeat.Groups[2].Value.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            int count = Count(repeat.Groups[3].Value, memory);
            IEnumerable<double> all = Enumerable.Repeat(values, count).SelectMany(v => v);
            if (repeat.Groups[1].Value == "list")
                return Encoding.ASCII.GetBytes(string.Join(",", all.Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            byte[] data = all.SelectMany(BitConverter.GetBytes).ToArray();
            string length = data.Length.ToString(CultureInfo.InvariantCulture);
            return Encoding.ASCII.GetBytes("#" + length.Length + length).Concat(data).ToArray();
        }

        private static int Count(string expression, IDictionary<string, string> memory)
        {
            if (int.TryParse(expression, out int count)) return count;
            Match fields = Regex.Match(expression, @"^(.+)\[(\d+)/(\d+)\]$");
            if (fields.Success)
            {
                if (!memory.TryGetValue(Command.Normalize(fields.Groups[1].Value), out string value)) return 0;
                string[] parts = value.Split(',');
                int sum = 0;
                for (int i = int.Parse(fields.Groups[2].Value); i < parts.Length; i += int.Parse(fields.Groups[3].Value))
                    sum += (int)double.Parse(parts[i], CultureInfo.InvariantCulture);
                return sum;
            }
            Regex header = new Regex("^" + Regex.Escape(Command.Normalize(expression)).Replace("\\#", @"\d+") + "$");
            return memory.Keys.Count(header.IsMatch);
        }
    }

    /// <summary>
    /// 一条 SCPI 命令: 命令头 (大写, 去掉开头的 ':') 与参数
    /// </summary>
    public class Command
    {
        public string Header { get; private set; }

        public string Argument { get; private set; }

        public bool IsQuery
        {
            get { return Header.EndsWith("?"); }
        }

        /// <summary>
        /// 命令头与参数 (查询表的键)
        /// </summary>
        public string Text
        {
            get { return Argument.Length == 0 ? Header : Header + " " + Argument.ToUpperInvariant(); }
        }

        public static string Normalize(string header)
        {
            return header.Trim().TrimStart(':').ToUpperInvariant();
        }

        public static Command Parse(string text)
        {
            text = Regex.Replace(text.Trim(), @"\s+", " ");
            int space = text.IndexOf(' ');
            // Headers are compared as exact upper-case text, so the short and long SCPI forms of
            // one header, such as FREQ and FREQUENCY, are different keys here, where a real
            // instrument treats them as the same command.
            return new Command
            {
                Header = Normalize(space < 0 ? text : text.Substring(0, space)),
                // 仪器回答参数时逗号两侧不带空格
                Argument = space < 0 ? string.Empty : Regex.Replace(text.Substring(space + 1).Trim(), @"\s*,\s*", ","),
            };
        }
    }
}
