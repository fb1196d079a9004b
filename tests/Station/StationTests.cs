/*
 * Calls Station.exe's Main with "run" and the shipped passive template. Without a licence, Main
 * returns 3 and writes "No licence" to standard error. Dispose restores the current directory
 * captured at construction.
 */
using System;
using System.IO;
using GARDENOR.TelriTro.Station;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Station
{
    /// <summary>
    /// 启动程序 Station.exe (改当前目录)
    /// </summary>
    [Collection("CurrentDirectory")]
    public class StationTests : IDisposable
    {
        private readonly string oldDirectory = Environment.CurrentDirectory;

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
        }

        [Fact]
        public void StartRefusesWithoutLicence()
        {
            // The error writer is swapped and then restored in finally, so later tests write to
            // the real console again.
            TextWriter oldError = Console.Error;
            StringWriter error = new StringWriter();
            Console.SetError(error);
            try
            {
                Assert.Equal(3, Program.Main(new[] { "run", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "Passive_ZNB8.yaml") }));
            }
            finally
            {
                Console.SetError(oldError);
            }
            Assert.StartsWith("No licence", error.ToString());
        }
    }
}
