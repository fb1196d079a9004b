/*
 * Moves the slide between two positions by writing a target to the PLC position word and polling
 * the word back. Connect creates and opens an S7-1200 Plc (rack 0, slot 1) and keeps it in the
 * public plc field, which can be passed to FunctionKuKa's Init and EmergencyStop; every other
 * method needs Connect to have created it. Commands go through Do, which turns exceptions into a
 * ReturnInfo and updates state. Home and Move are followed by WaitHome and WaitMove, which pause
 * 500 ms and then poll until the word equals the requested position or MoveTimeout passes.
 */
using GARDENOR.TelriTro.HAL.DCL.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;
using S7.Net;
using System;
using System.Net;

namespace GARDENOR.TelriTro.HAL.DCL.MiMoArm.KuKa
{
    /// <summary>
    /// MIMO 滑轨: 由 S7 PLC 驱动, 两个位置 (原点 / 伸出).
    /// 位置字 DB1.DBW0: PC 写入目标位置, PLC 运动中写 0, 到位后写回到达的位置;
    /// DB1.DBX2.0 电源, DB1.DBX2.1 急停. 同一 PLC 也给机械臂上电和急停 (见 FunctionKuKa)
    /// </summary>
    public class FunctionSlide
    {
        public const string Position = "DB1.DBW0";
        public const string PowerOn = "DB1.DBX2.0";
        public const string Stop = "DB1.DBX2.1";
        /// <summary>
        /// These are values of the position word. While the slide moves the word holds 0, so IsHome
        /// and IsMove are both false mid-move.
        /// </summary>
        public const ushort PositionHome = 1;
        public const ushort PositionMoved = 2;

        /// <summary>
        /// 滑轨运动的超时 (ms)
        /// </summary>
        public const int MoveTimeout = 60000;

        public Plc plc;

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool state;

        public ReturnInfo Connect(IPAddress addr)
        {
            try
            {
                // Exceptions from construction or Open are caught below and reported with an error
                // code derived from the exception.
                plc = new Plc(CpuType.S71200, addr.ToString(), 0, 1);
                plc.Open();
                state = plc.IsConnected;
                // Code 903002 covers the case where Open returns without throwing but IsConnected
                // is false.
                return state ? new ReturnInfo(true) : new ReturnInfo(903002, "Slide PLC " + addr + " is not connected");
            }
            catch (Exception ex)
            {
                state = false;
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        public ReturnInfo Dispose()
        {
            // Passing false marks the slide as disconnected once Close succeeds.
            return Do(() => plc.Close(), false);
        }

        public ReturnInfo Power(bool on)
        {
            return Do(() => plc.Write(PowerOn, on), true);
        }

        /// <summary>
        /// 解除急停
        /// </summary>
        public ReturnInfo Init()
        {
            return Do(() => plc.Write(Stop, false), true);
        }

        public ReturnInfo EmergencyStop()
        {
            return Do(() => plc.Write(Stop, true), true);
        }

        public bool IsHome()
        {
            // Read failures throw rather than returning false. Convert.ToUInt16 turns the object
            // that Read returns into the position word.
            return Convert.ToUInt16(plc.Read(Position)) == PositionHome;
        }

        /// <summary>
        /// 是否已伸出
        /// </summary>
        public bool IsMove()
        {
            return Convert.ToUInt16(plc.Read(Position)) == PositionMoved;
        }

        public ReturnInfo Home()
        {
            // PositionHome is a ushort, which matches the word size of DBW0.
            return Do(() => plc.Write(Position, PositionHome), true);
        }

        public ReturnInfo WaitHome()
        {
            return Wait(IsHome);
        }

        public ReturnInfo Move()
        {
            return Do(() => plc.Write(Position, PositionMoved), true);
        }

        public ReturnInfo WaitMove()
        {
            return Wait(IsMove);
        }

        private ReturnInfo Do(Action action, bool connected)
        {
            try
            {
                action();
                // Any successful command sets state to the caller's value: true for writes and
                // false for Dispose. A failure leaves state unchanged.
                state = connected;
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        private ReturnInfo Wait(Func<bool> arrived)
        {
            // 给 PLC 一个扫描周期接收目标位置
            CommonFunction.DoBusyWait(500);
            // The check is an equality test against the requested value, and it is bounded by
            // MoveTimeout, which is 60 s.
            return new OverTime().RoundRobinCheck(() => arrived() ? 1 : 0, MoveTimeout, 200);
        }
    }
}
