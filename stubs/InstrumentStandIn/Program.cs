// 仪器替身 (不是射频物理的模拟器) 的启动: mono InstrumentStandIn.exe <Setting.json> [FTP 文件夹] [-v]
// 配置文件中每台地址在 127.0.0.1 (回环) 上且 Simulator 为 false 的设备开一个端口, 按 deviceInfo.ID 选应答表;
// extension 中以 Addr 结尾的地址 (如 UXM 的信道模拟器 cmAddr) 用同一应答表; Network.cmFtpServer 开 FTP 服务.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using Newtonsoft.Json.Linq;

namespace InstrumentStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: InstrumentStandIn.exe <Setting.json> [ftp folder] [-v]");
                return 2;
            }
            List<IDisposable> servers = Start(args[0], args.Skip(1).FirstOrDefault(a => a != "-v") ?? "ftp", Console.Out, args.Contains("-v"));
            Console.WriteLine("{0} listeners; Ctrl+C to stop", servers.Count);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// 按配置文件开所有替身仪器与 FTP 服务
        /// </summary>
        public static List<IDisposable> Start(string settingFile, string ftpFolder, TextWriter log, bool verbose = false)
        {
            List<IDisposable> servers = new List<IDisposable>();
            JObject setting = JObject.Parse(File.ReadAllText(settingFile));
            foreach (JToken device in setting["Equipment"]?.Children<JProperty>().SelectMany(p => p.Value.Children()) ?? Enumerable.Empty<JToken>())
            {
                JToken info = device["deviceInfo"];
                if (info == null || (bool?)info["Simulator"] == true) continue;
                string id = (string)info["ID"];
                Profile profile = Profile.Find(id);
                IEnumerable<string> addresses = new[] { (string)info["Addr"] }.Concat(
                    (device["extension"] as JObject)?.Properties().Where(p => p.Name.EndsWith("Addr")).Select(p => (string)p.Value) ?? Enumerable.Empty<string>());
                foreach (IPEndPoint endPoint in addresses.Select(Loopback).Where(e => e != null))
                {
                    if (profile == null)
                    {
                        log.WriteLine("{0} ({1}): no profile in {2}", info["Name"], id, Profile.Folder);
                        break;
                    }
                    servers.Add(profile.Name == DutBoard.ProfileName ? new DutBoard(profile, endPoint) : (IDisposable)new Instrument(profile, endPoint) { Log = log, Verbose = verbose });
                    log.WriteLine("{0} ({1}) on {2}", info["Name"], profile.Name, endPoint);
                }
            }
            IPEndPoint ftp = Loopback((string)setting["Network"]?["cmFtpServer"]);
            if (ftp != null)
            {
                servers.Add(new FtpServer(ftp, ftpFolder));
                log.WriteLine("FTP on {0}, folder {1}", ftp, Path.GetFullPath(ftpFolder));
            }
            return servers;
        }

        private static IPEndPoint Loopback(string address)
        {
            if (!GPIBNetwork.ParseAddress(address, out string host, out int port) || !IPAddress.TryParse(host, out IPAddress ip) || !IPAddress.IsLoopback(ip))
                return null;
            return new IPEndPoint(ip, port);
        }
    }
}
