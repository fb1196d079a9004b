/*
 * Appends timestamped lines to a daily system log file, and copies test messages into a test log
 * while one is open. Chosen messages also go to standard error. CreateTestLog and ShutDownTestLog
 * set and clear the shared test log path that Write reads. One lock orders file appends and
 * changes to that path across threads.
 */
using System;
using System.IO;
using System.Text;

namespace GARDENOR.TelriTro.HAL.Interface.Common
{
    /// <summary>
    /// 日志等级 (各文件的不同写法是同一等级的别名)
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Aliases share one value, so a level written into a line may print as any name bound to
        /// that value.
        /// </summary>
        Debug = 0,
        DEBUG = Debug,
        Progress = Debug,
        ToDo = Debug,
        PROCESS = Debug,
        Info = 1,
        INFO = Info,
        Information = Info,
        Warn = 2,
        WARN = Warn,
        Warning = Warn,
        Error = 3,
        ERROR = Error,
        Fatal = 4,
    }

    /// <summary>
    /// 日志显示位置 (各文件的不同写法是同一位置的别名)
    /// </summary>
    public enum LogDisplay
    {
        /// <summary>
        /// 只写日志文件
        /// </summary>
        File = 0,
        onlyInFile = File,
        Log = File,
        Record = File,
        TEST = File,
        False = File,

        /// <summary>
        /// 写日志文件并显示在控制台
        /// </summary>
        Console = 1,
        CONSOLE = Console,
        ConsoleOnly = Console,
        IDE = Console,
        Local = Console,
        Both = Console,
        BOTH = Console,
        FileConsole = Console,

        /// <summary>
        /// 写日志文件并显示给操作者 (本站为控制台)
        /// </summary>
        Form = 2,
        /// <summary>
        /// Write only checks for File, so Form values print to standard error exactly as Console
        /// values do.
        /// </summary>
        UI = Form,
        GuiOnly = Form,
        External = Form,
        CLIENT = Form,
        Upper = Form,
        WEB = Form,
        RichTextBox = Form,
        BLUE = Form,
    }

    /// <summary>
    /// 日志: 系统日志写在程序目录的 Log 文件夹, 测试日志写在测试结果文件夹
    /// </summary>
    public static class LogHelper
    {
        private static readonly object locker = new object();
        private static string testLogPath;

        /// <summary>
        /// 显示在控制台的最低等级
        /// </summary>
        public static LogLevel ConsoleLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// 系统日志文件夹
        /// </summary>
        public static string LogFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public static void Test(LogLevel level, string msg, LogDisplay display = LogDisplay.File)
        {
            Write(level, msg, display, true);
        }

        /// <summary>
        /// At the default ConsoleLevel of Info, these Debug messages reach standard error only
        /// after ConsoleLevel is lowered to Debug.
        /// </summary>
        public static void DebugSys(string msg, LogDisplay display = LogDisplay.File)
        {
            Write(LogLevel.Debug, msg, display, false);
        }

        /// <summary>
        /// Logged at Info with a Form display, so by default it appears on standard error as well
        /// as in the file.
        /// </summary>
        public static void DebugUpper(string msg, LogDisplay display = LogDisplay.Form)
        {
            Write(LogLevel.Info, msg, display, false);
        }

        /// <summary>
        /// 开始写测试日志
        /// </summary>
        /// <param name="testBasePath">测试结果文件夹</param>
        public static void CreateTestLog(string testBasePath)
        {
            lock (locker)
            {
                Directory.CreateDirectory(testBasePath);
                testLogPath = Path.Combine(testBasePath, "test.log");
            }
        }

        /// <summary>
        /// 结束写测试日志
        /// </summary>
        public static void ShutDownTestLog()
        {
            lock (locker)
            {
                testLogPath = null;
            }
        }

        private static void Write(LogLevel level, string msg, LogDisplay display, bool isTest)
        {
            // The timestamp is taken here and DateTime.Now is read again for the file name. A line
            // logged around midnight can therefore carry one day's time and land in the next day's
            // file.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, msg);
            lock (locker)
            {
                // IO and access errors while writing are swallowed, so logging does not fail the
                // caller, and the console line is still printed.
                try
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine, Encoding.UTF8);
                    if (isTest && testLogPath != null)
                        File.AppendAllText(testLogPath, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                if (display != LogDisplay.File && level >= ConsoleLevel)
                    System.Console.Error.WriteLine(line);
            }
        }
    }
}
