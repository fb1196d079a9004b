// 替身: ABB PC SDK 的 ABB.Robotics.Controllers.RapidDomain. 内存中的 RAPID 程序 (任务 T_ROB1, 模块 MainModule)
// 执行 RobotArmABB 的握手: StartMove/EndMove 都写入后运动到 EndMove, flag_last = EndMove, 两者复位为 -9999;
// flag = -1 时回原点, flag_last = -1. 运动即时完成.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ABB.Robotics.Controllers.RapidDomain
{
    public enum ExecutionStatus
    {
        Unknown,
        Running,
        Stopped,
    }

    public enum RegainMode
    {
        Regain,
        Continue,
        Clear,
    }

    public enum ExecutionMode
    {
        Continuous,
        Cycle,
    }

    public enum StopMode
    {
        Cycle,
        Instruction,
        Stop,
        Quick,
    }

    public interface IRapidData
    {
    }

    /// <summary>
    /// RAPID num
    /// </summary>
    public struct Num : IRapidData
    {
        public double Value { get; set; }

        public void FillFromString2(string value)
        {
            Value = double.Parse(value, CultureInfo.CurrentCulture);
        }
    }

    public class TextRange
    {
        public TextRange(int line)
        {
        }
    }

    public class ProgramPosition
    {
        public ProgramPosition(string module, string routine, TextRange range)
        {
        }
    }

    /// <summary>
    /// 一个 RAPID 变量
    /// </summary>
    public class RapidData
    {
        private readonly Rapid rapid;
        private readonly string name;

        internal RapidData(Rapid rapid, string name)
        {
            this.rapid = rapid;
            this.name = name;
        }

        public IRapidData Value
        {
            get { return new Num { Value = rapid.Get(name) }; }
            set { rapid.Set(name, ((Num)value).Value); }
        }
    }

    public class Task
    {
        private readonly Rapid rapid;

        internal Task(Rapid rapid)
        {
            this.rapid = rapid;
        }

        public RapidData GetRapidData(string module, string name)
        {
            // The module argument is ignored and every task shares one variable table, so any name
            // in that table resolves; the SDK looks the symbol up in the named module.
            return new RapidData(rapid, name);
        }

        /// <summary>
        /// Does nothing here; the SDK moves the task's program pointer.
        /// </summary>
        public void SetProgramPointer(ProgramPosition position)
        {
        }
    }

    /// <summary>
    /// RAPID 执行 (内存中的程序)
    /// </summary>
    public class Rapid
    {
        private const double Idle = -9999;
        private readonly object locker = new object();
        private readonly Dictionary<string, double> data = new Dictionary<string, double>
        {
            { "flag", 0 }, { "flag_last", 0 }, { "SpeedGrade", 1 }, { "StartMove", Idle }, { "EndMove", Idle },
            { "CPost1", 0 }, { "CPost2", 0 }, { "CPost3", 0 }, { "phiAngle", 3 }, { "startWobj", 0 }, { "endWobj", 100 }, { "stepWobj", 1 },
        };

        public ExecutionStatus ExecutionStatus { get; private set; } = ExecutionStatus.Stopped;

        public Task GetTask(string name)
        {
            return new Task(this);
        }

        public Task[] GetTasks()
        {
            return new[] { new Task(this) };
        }

        public void Start(bool checkPP)
        {
            ExecutionStatus = ExecutionStatus.Running;
            Run();
        }

        public void Start(RegainMode regainMode, ExecutionMode executionMode)
        {
            Start(true);
        }

        public void Stop(StopMode stopMode)
        {
            ExecutionStatus = ExecutionStatus.Stopped;
        }

        internal double Get(string name)
        {
            lock (locker)
            {
                if (!data.TryGetValue(name, out double value))
                    throw new ArgumentException("No RAPID data " + name);
                return value;
            }
        }

        internal void Set(string name, double value)
        {
            lock (locker)
            {
                Get(name);
                data[name] = value;
            }
            // Each write runs one program cycle at once, so a move has finished before Set
            // returns; on a real controller, RAPID runs on its own and a write only changes the
            // data.
            Run();
        }

        /// <summary>
        /// 程序的一个循环
        /// </summary>
        private void Run()
        {
            lock (locker)
            {
                if (ExecutionStatus != ExecutionStatus.Running)
                    return;
                if (data["StartMove"] != Idle && data["EndMove"] != Idle)
                {
                    data["flag_last"] = data["EndMove"];
                    data["StartMove"] = data["EndMove"] = Idle;
                }
                if (data["flag"] == -1)
                {
                    data["flag_last"] = -1;
                    data["flag"] = 0;
                }
            }
        }
    }
}
