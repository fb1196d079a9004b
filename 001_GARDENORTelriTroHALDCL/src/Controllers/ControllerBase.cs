/*
 * Base class for chamber devices, each holding its own GPIBNetwork: Connect opens it and Dispose
 * closes it. Set writes a command and then blocks on an *OPC? query, so a switch change has
 * finished before it returns. Move reads each axis's current angle to size a timeout, sends all
 * targets, and then polls every axis until each one is within Tolerance.
 */
using System;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.DCL.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;

namespace GARDENOR.TelriTro.HAL.DCL.Controllers
{
    /// <summary>
    /// 暗室控制器 (定位器, 转台, 射频开关, 极化): 经 GPIBNetwork 按行收发命令.
    /// 开关: 设置后以 "*OPC?" 等到切换完毕. 运动轴: "轴 角度" 设目标角度, "轴?" 读当前角度; 轮询到各轴都到位为止
    /// </summary>
    public abstract class ControllerBase : IConnect
    {
        /// <summary>
        /// 到位的容差 (度)
        /// </summary>
        public const double Tolerance = 0.1;

        /// <summary>
        /// 估计运动超时所用的转速 (度/秒)
        /// </summary>
        public const double Speed = 6;

        protected readonly GPIBNetwork gpib = new GPIBNetwork();

        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            if (!gpib.Open(address).isOK)
                return new ReturnInfo(false, 903006, GetType().Name + " Connect Fail: " + address);

            return new ReturnInfo(true);
        }

        public ReturnInfo Dispose()
        {
            return gpib.Close();
        }

        /// <summary>
        /// 写设置命令, 以 "*OPC?" 等到执行完毕
        /// </summary>
        protected ReturnInfo Set(string cmdFmt, params object[] args)
        {
            ReturnInfo ri = gpib.Control(cmdFmt, args);
            // The *OPC? query is sent only after a successful write. A failed write is returned
            // unchanged, and a missing reply to the query becomes a failure.
            if (ri.isOK && !gpib.Collect("*OPC?", out int _))
                return new ReturnInfo(false, 903006, GetType().Name + " no answer to *OPC?");

            return ri;
        }

        /// <summary>
        /// 各轴同时运动到目标角度, 等到全部到位
        /// </summary>
        protected ReturnInfo Move(params (string axis, double target)[] moves)
        {
            OverTime overTime = new OverTime();
            int timeout = 0;
            foreach (var move in moves)
            {
                // Axes move together, so the timeout is the largest per-axis estimate from
                // TimeRequiredMove at Speed. If reading an axis fails, the method returns before
                // the later axes are commanded, but earlier axes may already be moving.
                if (!gpib.Collect(move.axis + "?", out double start))
                    return new ReturnInfo(false, 903006, GetType().Name + " read " + move.axis + " Fail");
                timeout = Math.Max(timeout, overTime.TimeRequiredMove(start, move.target, Speed));
                ReturnInfo ri = gpib.Control(move.axis + " {0}", move.target);
                if (!ri.isOK) return ri;
            }
            // The check returns 2 when a read fails, 0 while any axis is outside Tolerance (44.85
            // against a target of 45 is 0.15 away), and 1 when all axes are in place.
            return overTime.RoundRobinCheck(() =>
            {
                foreach (var move in moves)
                {
                    if (!gpib.Collect(move.axis + "?", out double now)) return 2;
                    if (Math.Abs(now - move.target) > Tolerance) return 0;
                }
                return 1;
            }, timeout);
        }
    }
}
