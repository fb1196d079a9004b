// 替身: ABB PC SDK 的 ABB.Robotics.Controllers. 一台保存在内存中的 IRC5 控制器 (见 RapidDomain.cs),
// 网络扫描只发现它 (名称 VirtualIRC5, 地址 127.0.0.1).
using System;
using System.Collections.Generic;
using System.Net;
using ABB.Robotics.Controllers.RapidDomain;

namespace ABB.Robotics.Controllers
{
    public enum Availability
    {
        Unknown,
        Available,
        Unavailable,
    }

    public enum ControllerOperatingMode
    {
        Init,
        AutoChange,
        ManualReducedSpeed,
        ManualFullSpeed,
        Auto,
    }

    public enum ControllerState
    {
        Init,
        MotorsOff,
        MotorsOn,
        GuardStop,
        EmergencyStop,
    }

    /// <summary>
    /// 网络上找到的控制器
    /// </summary>
    public class ControllerInfo
    {
        public string ControllerName { get; internal set; }

        public IPAddress IPAddress { get; internal set; }

        public Availability Availability { get; internal set; }

        internal Controller Controller { get; set; }
    }

    public class ControllerInfoCollection : List<ControllerInfo>
    {
    }

    public class UserInfo
    {
        public static readonly UserInfo DefaultUser = new UserInfo();
    }

    public static class ControllerFactory
    {
        public static Controller CreateFrom(ControllerInfo info)
        {
            // Returns the same in-memory controller on every call, so every caller shares one set
            // of RAPID data, whereas the SDK builds a connected controller object.
            return info.Controller;
        }
    }

    /// <summary>
    /// 控制器 (内存中): 自动模式, 一个 RAPID 任务 T_ROB1
    /// </summary>
    public class Controller : IDisposable
    {
        public Rapid Rapid { get; } = new Rapid();

        public ControllerOperatingMode OperatingMode { get; } = ControllerOperatingMode.Auto;

        public ControllerState State { get; set; } = ControllerState.MotorsOff;

        public void Logon(UserInfo user)
        {
        }

        public void Logoff()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 对 RAPID 的写权限
    /// </summary>
    public sealed class Mastership : IDisposable
    {
        public static Mastership Request(Rapid rapid)
        {
            // Always granted, and Dispose releases nothing, whereas the SDK request fails while
            // another client holds mastership.
            return new Mastership();
        }

        public void Dispose()
        {
        }
    }
}

namespace ABB.Robotics.Controllers.Discovery
{
    /// <summary>
    /// 网络扫描: 只发现内存中的控制器
    /// </summary>
    public class NetworkScanner
    {
        private static readonly ControllerInfo virtualController = new ControllerInfo
        {
            ControllerName = "VirtualIRC5",
            IPAddress = IPAddress.Loopback,
            Availability = Availability.Available,
            Controller = new Controller(),
        };

        public ControllerInfoCollection Controllers { get; } = new ControllerInfoCollection();

        public void Scan()
        {
            Controllers.Clear();
            Controllers.Add(virtualController);
        }
    }
}
