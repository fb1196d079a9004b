/*
 * Loads SCPI command text from the embedded INI resource once, on the first lookup, and returns it
 * by enum value. LoadDirectives stores each entry as "Section.Key", and GetDirective builds the
 * same key from the enum's type name and value name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GARDENOR.TelriTro.HAL.Interface.Common
{
    /// <summary>
    /// 公共函数: 仪表指令
    /// </summary>
    public static partial class CommonFunction
    {
        /// <summary>
        /// 指令文件 (嵌入的资源): [指令枚举名] 下每行 "键 = SCPI 文本", 文本中 {0}..{n} 为参数
        /// </summary>
        public const string DirectiveFile = "Directive.ini";

        /// <summary>
        /// Lazy's default thread-safe mode runs the loader once, even when several threads look up
        /// at the same time.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string>> directives = new Lazy<Dictionary<string, string>>(LoadDirectives);

        /// <summary>
        /// 取指令键对应的 SCPI 文本 (以 string.Format 填入参数); 没有时返回 null
        /// </summary>
        /// <param name="cmd">EnumFunctionCMD 中的键</param>
        public static string GetDirective(Enum cmd)
        {
            // A line "Key = *RST" under section "[S]" is found for a value named Key of an enum
            // type named S. An unknown key yields null.
            directives.Value.TryGetValue(cmd.GetType().Name + "." + cmd, out string directive);
            return directive;
        }

        private static Dictionary<string, string> LoadDirectives()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            using (Stream stream = typeof(CommonFunction).Assembly.GetManifestResourceStream(DirectiveFile))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string section = string.Empty;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Blank lines and lines starting with ';' are skipped. Entries before any
                    // section get keys that start with ".".
                    if (line.Length == 0 || line.StartsWith(";"))
                        continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int equal = line.IndexOf('=');
                    // equal > 0 skips lines with an empty key. A key repeated within a section
                    // keeps its last value.
                    if (equal > 0)
                        result[section + "." + line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
                }
            }
            return result;
        }
    }
}
