/*
 * Drives the arm with text commands over one GPIBNetwork session, and powers or stops it through
 * two bits on a PLC that the caller passes in. Connect only probes the controller: it opens and
 * closes the session once and records the result in state. Start must then open the session that
 * Prepare, Home, Move and the queries use, and Dispose closes it. Each motion command has a Wait
 * method that polls an arrival check through OverTime.RoundRobinCheck for up to MoveTimeout. Move
 * stores its target angles, and WaitMove compares them with readings from "ANGL?".
 */
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.DCL.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;
using S7.Net;
using System;
using System.Globalization;
using System.Net;

namespace GARDENOR.TelriTro.HAL.DCL.MiMoArm.KuKa
{
    /// <summary>
    /// KUKA 机械臂 (MIMO 探头). 控制器上的 KRL 程序经以太网 (EKI, TCP 端口 54600) 按行收发:
    /// "POSE HOME|PREP" 去原点 / 准备位, "POSE?" 当前姿态 (HOME, PREP, 运动中 BUSY);
    /// "ANGL phi,theta" 运动到角度 (度), "ANGL?" 当前角度. 上电和急停经滑轨的 PLC.
    /// Start 打开会话, Dispose 结束会话 (不断开设备)
    /// </summary>
    public class FunctionKuKa
    {
        public const int Port = 54600;
        /// <summary>
        /// Bit addresses in data block 1 of the PLC. SetStop always writes these two bits as
        /// opposites.
        /// </summary>
        public const string DrivesOn = "DB1.DBX2.2";
        public const string RobotStop = "DB1.DBX2.3";
        public const string PoseHome = "HOME";
        public const string PosePrepare = "PREP";

        /// <summary>
        /// 机械臂运动的超时 (ms)
        /// </summary>
        public const int MoveTimeout = 120000;

        /// <summary>
        /// Connect opens and closes this same instance, so the session that commands use has to be
        /// opened again by Start.
        /// </summary>
        private readonly GPIBNetwork gpib = new GPIBNetwork();
        private string address;
        /// <summary>
        /// These are the last targets sent by Move. WaitMove compares the reported angles with
        /// them, so WaitMove must follow the Move it waits for.
        /// </summary>
        private double targetPhi, targetTheta;

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool state;

        /// <summary>
        /// 检查控制器可以连接, 记下地址
        /// </summary>
        public ReturnInfo Connect(IPAddress addr)
        {
            // The address text of the IPAddress is joined with ":" and Port, so the port is always
            // 54600.
            address = addr + ":" + Port;
            ReturnInfo info = gpib.Open(address);
            // The session is closed straight away because Connect only checks that the controller
            // can be reached; state reflects that check.
            gpib.Close();
            state = info.isOK;
            return info;
        }

        public ReturnInfo Start()
        {
            return gpib.Open(address);
        }

        public ReturnInfo Dispose()
        {
            return gpib.Close();
        }

        /// <summary>
        /// 经 PLC 解除急停并给机械臂上电
        /// </summary>
        public ReturnInfo Init(Plc plc)
        {
            // Clearing the stop also sets the drives-on bit, because SetStop writes DrivesOn as
            // the inverse of RobotStop.
            return SetStop(plc, false);
        }

        /// <summary>
        /// 经 PLC 急停并给机械臂断电
        /// </summary>
        public ReturnInfo EmergencyStop(Plc plc)
        {
            return SetStop(plc, true);
        }

        public bool IsHome()
        {
            return IsPose(PoseHome);
        }

        public bool IsPrepare()
        {
            return IsPose(PosePrepare);
        }

        /// <summary>
        /// 当前 phi 与目标 phi 同号 (不需经准备位换向)
        /// </summary>
        public bool IsPhiSymbol(double phi)
        {
            // A failed or unparsable reading returns false. Math.Sign gives 0 for 0, so a current
            // phi of 0 matches only a target of 0. For example, a current phi of -30 and a target
            // of 45 give -1 and 1, so the result is false.
            return ReadAngle(out double current, out double _) && Math.Sign(current) == Math.Sign(phi);
        }

        public ReturnInfo Prepare()
        {
            return gpib.Control("POSE " + PosePrepare);
        }

        public ReturnInfo WaitPrepare()
        {
            return Wait(IsPrepare);
        }

        public ReturnInfo Home()
        {
            return gpib.Control("POSE " + PoseHome);
        }

        public ReturnInfo WaitHome()
        {
            return Wait(IsHome);
        }

        public ReturnInfo Move(double phi, double theta)
        {
            targetPhi = phi;
            targetTheta = theta;
            // The targets are stored before sending, so they change even if the command fails.
            return gpib.Control("ANGL {0},{1}", phi, theta);
        }

        public ReturnInfo WaitMove()
        {
            // Both sides are rounded to 3 decimals before CommonFunction.Contrast, so a reported
            // 29.9996 and a target of 30 both become 30.000. A failed read counts as not arrived,
            // and polling goes on.
            return Wait(() => ReadAngle(out double phi, out double theta) && CommonFunction.Contrast(Math.Round(phi, 3), Math.Round(targetPhi, 3)) && CommonFunction.Contrast(Math.Round(theta, 3), Math.Round(targetTheta, 3)));
        }

        private bool IsPose(string pose)
        {
            // Sends "POSE?" and passes the expected pose name to Decide. Because a moving arm
            // reports BUSY, this is false while the arm is in motion.
            return gpib.Decide("POSE?", pose);
        }

        private bool ReadAngle(out double phi, out double theta)
        {
            // The outputs start as NaN, and a failed query returns before they are changed.
            // Callers in this class use the return value, not the outputs, to detect failure.
            phi = theta = double.NaN;
            if (!gpib.Collect("ANGL?", out string angles, out string _))
                return false;
            // The reply must be exactly two comma-separated numbers parsed with the invariant
            // culture, so '.' is the decimal point whatever the system locale. For example,
            // "-30.5,45" gives phi -30.5 and theta 45.
            string[] values = angles.Split(',');
            return values.Length == 2
                && double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out phi)
                && double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out theta);
        }

        private static ReturnInfo SetStop(Plc plc, bool stop)
        {
            try
            {
                // RobotStop is written before DrivesOn. On stop, the stop bit is set before the
                // drives are turned off; on init, the drives come on only after the stop is
                // cleared. If the first write throws, the second is not attempted.
                plc.Write(RobotStop, stop);
                plc.Write(DrivesOn, !stop);
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.Message);
            }
        }

        private ReturnInfo Wait(Func<bool> arrived)
        {
            // The condition is mapped to 1 or 0 for RoundRobinCheck and bounded by MoveTimeout,
            // which is 120 s.
            return new OverTime().RoundRobinCheck(() => arrived() ? 1 : 0, MoveTimeout, 200);
        }
    }
}
