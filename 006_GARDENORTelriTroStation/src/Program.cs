/*
 * Checks the command line and reads every template file named after `run`. It then moves the
 * current directory to the program folder and loads the settings from there. It checks the dongle
 * licence and hands the queue to `QueueRunner`. Exit code 2 means bad usage or an unreadable
 * template, 3 means no licensed feature, and any other code is the runner's result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.HAL.DCL.Dongle;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.Station
{
    /// <summary>
    /// 启动: mono Station.exe run &lt;模板.yaml&gt;... | continue &lt;报告ID&gt;
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 设置文件 (相对于程序目录)
        /// </summary>
        public const string SettingFile = "Config/Setting.json";

        public static int Main(string[] args)
        {
            // Both verbs need at least one argument after them; `continue` uses only `args[1]` and
            // ignores any further arguments.
            if (args.Length < 2 || (args[0] != "run" && args[0] != "continue"))
            {
                Console.Error.WriteLine("usage: mono Station.exe run <template.yaml>... | continue <reportID>");
                return 2;
            }
            List<string> contents;
            try
            {
                // Templates are read while the current directory is still the user's, so relative
                // paths resolve there; for `continue` the list stays null and is never touched.
                contents = args[0] == "run" ? args.Skip(1).Select(File.ReadAllText).ToList() : null;
            }
            catch (IOException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }

            // 结果 (Result), 应用数据库与空结果文件 (Component) 都在程序目录
            string userDirectory = Environment.CurrentDirectory;
            // From here on, relative paths such as `SettingFile` resolve against the program
            // directory, not the directory the user started from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            CfgSetting.Load(SettingFile);
            AppService.ResultTestsSelect();

            ReturnInfo licence = Dongle.GetInstance().GetAuthorityInfo(out List<AuthorityInfo> features);
            // A reply that is OK but lists no feature is refused just like a failed query.
            if (!licence.isOK || features.Count == 0)
            {
                Console.Error.WriteLine("No licence: the GARDENOR dongle reports no licensed feature. Nothing was run.");
                return 3;
            }

            QueueRunner runner = new QueueRunner(Console.In, Console.Out, userDirectory);
            // Each template gets a fresh GUID in "N" format (32 hex digits, no dashes) as its test
            // ID, which is the ID printed and accepted by the queue commands.
            return args[0] == "run"
                ? runner.Run(contents.Select(c => new TestTemplatePara { Content = c, TestID = Guid.NewGuid().ToString("N") }).ToList())
                : runner.Continue(args[1]);
        }
    }
}
