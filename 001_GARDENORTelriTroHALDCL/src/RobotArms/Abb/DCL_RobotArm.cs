/*
 * Controls an ABB robot controller through the ABB controller SDK, and exposes it as a rotating
 * arm. ABBNetwork scans the network, connects to the controller whose "name / IP" text matches,
 * logs on, and binds twelve num variables of MainModule in task T_ROB1. Its properties read those
 * variables live and write them under Rapid mastership. RobotArmABB builds its motion on them as a
 * handshake. MoveC waits until StartMove and EndMove both read -9999, writes new start and end
 * angles, then polls Flag_last until it reports the end angle. Home sets Flag to -1 and waits for
 * Flag_last to echo it. Calls must follow the order Connect, then Init, then Move or Home, because
 * MoveC refuses to run until a static state flag has been set.
 */
using ABB.Robotics.Controllers;
using ABB.Robotics.Controllers.Discovery;
using ABB.Robotics.Controllers.RapidDomain;
using GARDENOR.TelriTro.HAL.DCL.Common;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GARDENOR.TelriTro.HAL.DCL.RobotArms.Abb
{
    /// <summary>
    /// Holds one controller session plus handles to the RAPID variables that RobotArmABB reads and
    /// writes.
    /// </summary>
    public class ABBNetwork
    {
        /// <summary>
        /// Stays null until Connect finds a matching available controller, and is set back to null
        /// by Dispose. RobotArmABB uses it directly for mode checks, Start and Stop. While it is
        /// null those calls throw, and the callers turn the exception into an error result.
        /// </summary>
        public ABB.Robotics.Controllers.Controller controller = null;
        /// <summary>
        /// Static, so every instance shares one scanner. It is created on the first Connect and
        /// rescanned on every Connect.
        /// </summary>
        private static ABB.Robotics.Controllers.Discovery.NetworkScanner scanner = null;

        /// <summary>
        /// Working Num values. Each setter fills one from text and then assigns it to its RapidData
        /// handle. If a variable is not a num, its field keeps its default value.
        /// </summary>
        private ABB.Robotics.Controllers.RapidDomain.Num processFlag;
        private ABB.Robotics.Controllers.RapidDomain.Num processflag_last;
        private ABB.Robotics.Controllers.RapidDomain.Num processStartMove;
        private ABB.Robotics.Controllers.RapidDomain.Num processEndMove;
        private ABB.Robotics.Controllers.RapidDomain.Num processCPost1;
        private ABB.Robotics.Controllers.RapidDomain.Num processCPost2;
        private ABB.Robotics.Controllers.RapidDomain.Num processCPost3;
        private ABB.Robotics.Controllers.RapidDomain.Num processSpeedGrade;
        private ABB.Robotics.Controllers.RapidDomain.Num processphiAngle;
        private ABB.Robotics.Controllers.RapidDomain.Num processStartWobj;
        private ABB.Robotics.Controllers.RapidDomain.Num processEndWobj;
        private ABB.Robotics.Controllers.RapidDomain.Num processStepWobj;

        /// <summary>
        /// Handles to the controller variables. Each getter casts Value to Num on every read.
        /// </summary>
        private ABB.Robotics.Controllers.RapidDomain.RapidData flag = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData flag_last = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData startMove = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData endMove = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData cPost1 = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData cPost2 = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData cPost3 = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData speedGrade = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData phiAngle = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData startWobj = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData endWobj = null;
        private ABB.Robotics.Controllers.RapidDomain.RapidData stepWobj = null;


        public ABBNetwork()
        {

        }

        /// <summary>
        /// conStr must equal "{ControllerName} / {IPAddress}" exactly, with a space on each side of
        /// the slash. For example, a controller named R1 at address A matches only "R1 / A".
        /// </summary>
        public ReturnInfo Connect(string conStr)
        {
            try
            {
                if (scanner == null)
                {
                    scanner = new ABB.Robotics.Controllers.Discovery.NetworkScanner();
                }
                // Rescanning on every call means controllers that appeared since the last Connect
                // are found too.
                scanner.Scan();

                ControllerInfoCollection controllers = scanner.Controllers;
                foreach (ControllerInfo controllerInfo in controllers)
                {
                    if (conStr.Equals(string.Format("{0} / {1}", controllerInfo.ControllerName, controllerInfo.IPAddress)))
                    {
                        // A matching controller that is not Available is skipped. If no entry both
                        // matches and is available, the result is 100004.
                        if (controllerInfo.Availability == ABB.Robotics.Controllers.Availability.Available)
                        {
                            controller = ControllerFactory.CreateFrom(controllerInfo);

                            // Logon happens before InitDataStream, which reads the task and
                            // variables through this session.
                            controller.Logon(UserInfo.DefaultUser);
                            InitDataStream();

                            return new ReturnInfo(true);
                        }
                    }
                }

                return new ReturnInfo(100004, "Selected controller not available");


            }
            catch(Exception e)
            {
                // Any exception becomes a ReturnInfo, with its code from CodeList and the full
                // exception text as the message.
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }

        public ReturnInfo Dispose()
        {
            try
            {
                // If RAPID is still running, Flag is written to 0 before logging off. If Connect
                // never succeeded, controller is null and the exception lands in the catch below.
                if (controller.Rapid.ExecutionStatus == ABB.Robotics.Controllers.RapidDomain.ExecutionStatus.Running)
				{
                   Flag = 0;
				}

                controller.Logoff();
                controller.Dispose();
                // Cleared so that later calls fail through the null check instead of using a
                // disposed controller.
                controller = null;

                return new ReturnInfo(true);

            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());

            }
        }

        private void InitDataStream()
        {
            // The task is looked up by its fixed name. Every variable below is read from
            // MainModule in that task.
            ABB.Robotics.Controllers.RapidDomain.Task task = controller.Rapid.GetTask("T_ROB1");

            flag = task.GetRapidData("MainModule", "flag");
            // Only a num value is captured as the working Num. The same check is repeated for each
            // variable below.
            if (flag.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processFlag = (ABB.Robotics.Controllers.RapidDomain.Num)flag.Value;
            }

            flag_last = task.GetRapidData("MainModule", "flag_last");
            if (flag_last.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processflag_last = (ABB.Robotics.Controllers.RapidDomain.Num)flag_last.Value;
            }

            speedGrade = task.GetRapidData("MainModule", "SpeedGrade");
            if (speedGrade.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processSpeedGrade = (ABB.Robotics.Controllers.RapidDomain.Num)speedGrade.Value;
            }

            startMove = task.GetRapidData("MainModule", "StartMove");
            if (startMove.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processStartMove = (ABB.Robotics.Controllers.RapidDomain.Num)startMove.Value;
            }

            endMove = task.GetRapidData("MainModule", "EndMove");
            if (endMove.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processEndMove = (ABB.Robotics.Controllers.RapidDomain.Num)endMove.Value;
            }

            cPost1 = task.GetRapidData("MainModule", "CPost1");
            if (cPost1.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processCPost1 = (ABB.Robotics.Controllers.RapidDomain.Num)cPost1.Value;
            }

            cPost2 = task.GetRapidData("MainModule", "CPost2");
            if (cPost2.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processCPost2 = (ABB.Robotics.Controllers.RapidDomain.Num)cPost2.Value;
            }

            cPost3 = task.GetRapidData("MainModule", "CPost3");
            if (cPost3.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processCPost3 = (ABB.Robotics.Controllers.RapidDomain.Num)cPost3.Value;
            }

            phiAngle = task.GetRapidData("MainModule", "phiAngle");
            if (phiAngle.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processphiAngle = (ABB.Robotics.Controllers.RapidDomain.Num)phiAngle.Value;
            }

            startWobj = task.GetRapidData("MainModule", "startWobj");
            if (startWobj.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processStartWobj = (ABB.Robotics.Controllers.RapidDomain.Num)startWobj.Value;
            }

            endWobj = task.GetRapidData("MainModule", "endWobj");
            if (endWobj.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processEndWobj = (ABB.Robotics.Controllers.RapidDomain.Num)endWobj.Value;
            }

            stepWobj = task.GetRapidData("MainModule", "stepWobj");
            if (stepWobj.Value is ABB.Robotics.Controllers.RapidDomain.Num)
            {
                processStepWobj = (ABB.Robotics.Controllers.RapidDomain.Num)stepWobj.Value;
            }
        }

        #region Property
        /// <summary>
        /// The getter fetches the current controller value on each read. The setter turns the
        /// double into text, fills the working Num, and assigns it while holding Rapid mastership.
        /// The using block releases mastership right after the write.
        /// </summary>
        public double Flag
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(flag.Value)).Value;
            }

            set
            {
                processFlag.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    flag.Value = processFlag;
                }

            }
        }

        /// <summary>
        /// Polled by Home and MoveC to learn which position the controller reports as reached.
        /// </summary>
        public double Flag_last
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(flag_last.Value)).Value;
            }

            set
            {
                processflag_last.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    flag_last.Value = processflag_last;
                }

            }
        }

        /// <summary>
        /// MoveC waits for this and EndMove to both read -9999, then writes the new start angle
        /// here.
        /// </summary>
        public double StartMove
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(startMove.Value)).Value;
            }

            set
            {
                processStartMove.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    startMove.Value = processStartMove;
                }

            }
        }

        /// <summary>
        /// The target angle written by MoveC; MoveC treats the move as done once Flag_last matches
        /// this angle.
        /// </summary>
        public double EndMove
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(endMove.Value)).Value;
            }

            set
            {
                processEndMove.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    endMove.Value = processEndMove;
                }

            }
        }

        public double CPost1
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(cPost1.Value)).Value;
            }

            set
            {
                processCPost1.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    cPost1.Value = processCPost1;
                }

            }
        }

        public double CPost2
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(cPost2.Value)).Value;
            }

            set
            {
                processCPost2.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    cPost2.Value = processCPost2;
                }

            }
        }

        public double CPost3
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(cPost3.Value)).Value;
            }

            set
            {
                processCPost3.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    cPost3.Value = processCPost3;
                }

            }
        }

        /// <summary>
        /// Written by Init with the speed passed to it.
        /// </summary>
        public double SpeedGrade
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(speedGrade.Value)).Value;
            }

            set
            {
                processSpeedGrade.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    speedGrade.Value = processSpeedGrade;
                }

            }
        }

        /// <summary>
        /// Written by Move with the section value, not with the theta angle.
        /// </summary>
        public double PhiAngle
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(phiAngle.Value)).Value;
            }

            set
            {
                processphiAngle.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    phiAngle.Value = processphiAngle;
                }

            }
        }

        /// <summary>
        /// Read once by Init into RobotArmABB's cached fields, as are EndWobj and StepWobj.
        /// </summary>
        public double StartWobj
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(startWobj.Value)).Value;
            }

            set
            {
                processStartWobj.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    startWobj.Value = processStartWobj;
                }

            }
        }

        public double EndWobj
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(endWobj.Value)).Value;
            }

            set
            {
                processEndWobj.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    endWobj.Value = processEndWobj;
                }

            }
        }

        public double StepWobj
        {
            get
            {
                return ((ABB.Robotics.Controllers.RapidDomain.Num)(stepWobj.Value)).Value;
            }

            set
            {
                processStepWobj.FillFromString2(value.ToString());
                using (Mastership.Request(controller.Rapid))
                {
                    stepWobj.Value = processStepWobj;
                }

            }
        }
        #endregion

        /// <summary>
        /// In Auto mode, sets the first task's program pointer to routine main of MainModule while
        /// holding mastership. The manual-mode exception, and every other exception, is caught and
        /// discarded by the empty handlers. So this method never reports failure, and Init goes on
        /// to StartRapidProgram anyway.
        /// </summary>
        public void IniRoboProgram()
        {
            try
            {
                // Uses the first task in the returned array; it is not looked up by name here.
                ABB.Robotics.Controllers.RapidDomain.Task[] task = controller.Rapid.GetTasks();
                if(controller.OperatingMode == ControllerOperatingMode.Auto)
                {
                    using (Mastership.Request(controller.Rapid))
                    {
                        ABB.Robotics.Controllers.RapidDomain.ProgramPosition progpos = new ProgramPosition("MainModule", "main", new TextRange(20));
                        task[0].SetProgramPointer(progpos);
                    }
                    
                }
                else
                {
                    throw new System.Exception("Setting the program pointer is not allowed in manual mode from a remote client.");
                }
            }
            catch(InvalidOperationException)
            {

            }
            catch (Exception)
            {
   
            }
        }

        /// <summary>
        /// Starts RAPID execution while holding mastership, and only in Auto mode. Every exception,
        /// including the manual-mode one, is rethrown with the prefix "Mastership is held by
        /// another client." followed by the original message. Init catches that exception and
        /// returns it as an error.
        /// </summary>
        public void StartRapidProgram()
        {
            try
            {
                if (controller.OperatingMode == ControllerOperatingMode.Auto)
                {
                    using (Mastership.Request(controller.Rapid))
                    {
                        controller.Rapid.Start(true);
                    }

                }
                else
                {
                    throw new System.Exception("Automatic mode is required to start execution from a remote client.");
                }
            }
            catch (InvalidOperationException e)
            {
                throw new System.Exception("Mastership is held by another client." + e.Message);
            }
            catch (Exception e)
            {
                throw new System.Exception("Mastership is held by another client." + e.Message);
            }
        }
    }

    /// <summary>
    /// Arm driver built on ABBNetwork. Angles pass through the RAPID variables, and completion is
    /// found by polling.
    /// </summary>
    public class RobotArmABB : GARDENOR.TelriTro.HAL.Interface.DCL.Interface.IRobotArm, GARDENOR.TelriTro.HAL.Interface.DCL.Interface.IScanner, INumber, IConnect
    {
        public const string DeviceID = "7b088013d3d243ec8a3aeded3515800e";

        /// <summary>
        /// One ABBNetwork per arm instance. The scanner inside it is still shared across instances.
        /// </summary>
        private ABBNetwork ABBNet = null;

        /// <summary>
        /// Snapshots of the work-object values, taken from the controller in Init.
        /// </summary>
        private double startWobj2 = 0;
        private double endWobj2 = 0;
        private double stepWobj2 = 0;

        /// <summary>
        /// End angle of the last completed move, set to -200 by Init. MoveC uses it as the start
        /// point when computing the timeout for the next move.
        /// </summary>
        private double AngEndMoveed;
        /// <summary>
        /// Stored by Init. MoveC maps it through SpecificSpeed to get the timeout rate.
        /// </summary>
        private double speed;
        /// <summary>
        /// Static, so every RobotArmABB instance shares it. Connect sets it from its result, Init
        /// sets it on success, and a successful Dispose clears it. MoveC refuses to run while it is
        /// false.
        /// </summary>
        private static bool currentState = false;

        public string GetDeviceID()
        {
            return DeviceID;
        }



        public RobotArmABB()
        {
            ABBNet = new ABBNetwork();
        }

        public bool connStandard { get ; set; }
        public double Speed { get => speed;}


        public ReturnInfo Calibrate()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The address is used as ABBNetwork's match text; port and other are ignored. Any failure
        /// is replaced by a fixed 903002 result, so the error from ABBNetwork is not passed on.
        /// </summary>
        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {

            ReturnInfo info = ABBNet.Connect(address);
            currentState = info.isOK;

            if (!info.isOK)
                return new ReturnInfo(false, 903002, "trans0547");

            return info;
        }

        public ReturnInfo Dispose()
        {
            try
            {
                ReturnInfo info = ABBNet.Dispose();
                // A successful dispose clears the shared state. A failed one leaves it true,
                // because the controller may still be connected.
                currentState = !info.isOK;
                return info;

            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }

        }

        /// <summary>
        /// Resumes RAPID execution in continuous mode while holding mastership. Outside Auto mode
        /// it returns 100004 without touching the controller.
        /// </summary>
        public ReturnInfo Continue()
        {
            try
            {
                if(ABBNet.controller.OperatingMode == ControllerOperatingMode.Auto)
                {
                    using (Mastership.Request(ABBNet.controller.Rapid))
                    {
                        ABBNet.controller.Rapid.Start(RegainMode.Continue, ExecutionMode.Continuous);
                    }
                }
                else
                {
                    return new ReturnInfo(100004, "Automatic mode is required to start execution from a remote client.");
                }

                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }

        /// <summary>
        /// Quick-stops RAPID while holding mastership, and only in Auto mode. Pause calls this
        /// method, so the two behave the same.
        /// </summary>
        public ReturnInfo EmergencyStop()
        {
            try
            {
                if (ABBNet.controller.OperatingMode == ControllerOperatingMode.Auto)
                {
                    using (Mastership.Request(ABBNet.controller.Rapid))
                    {
                        ABBNet.controller.Rapid.Stop(StopMode.Quick);
                    }
                }
                else
                {
                    return new ReturnInfo(100004, "Automatic mode is required to start execution from a remote client.");
                }

                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }



        /// <summary>
        /// Reports success but leaves datas null, so callers must handle a null array.
        /// GetCalibrateDeviation does the same with deviations.
        /// </summary>
        public ReturnInfo GetAxisAngle(out string[] datas)
        {
            datas = null;

            return new ReturnInfo(true);
        }



        public ReturnInfo GetCalibrateDeviation(out string[] deviations)
        {
            deviations = null;

            return new ReturnInfo(true);
        }

        /// <summary>
        /// If Flag_last is not exactly 0, the arm first moves to angle 0 through MoveC(-9998, 0).
        /// Then Flag is set to -1, and Flag_last is polled until it also reads -1. A failed move or
        /// a timed-out poll returns that failure.
        /// </summary>
        public ReturnInfo Home()
        {
            try
            {
                ReturnInfo info;

                if (!ABBNet.Flag_last.Equals(0))
                {
                    info = MoveC(-9998, 0);
                    if (!info.isOK)
                        return info;
                }

                ABBNet.Flag = -1;
                // RoundRobinCheck repeats the check until it returns 1, with 60000 and 200 as its
                // limit and interval arguments; an unmet check ends in a failed result.
                info = new OverTime().RoundRobinCheck(
                        () => {
                            if (ABBNet.Flag_last.Equals(-1))
                                return 1;
                                else
                                return 0; },
                        60000,
                        200);
                if (!info.isOK)
                        return info;


                return new ReturnInfo(true);

            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }

        /// <summary>
        /// Turns the motors on if they are not on, sets the program pointer, and starts RAPID. It
        /// then resets Flag to 0, writes the speed to SpeedGrade, and caches the work-object
        /// values. powerController is ignored. currentState and the speed field are set only after
        /// every step succeeds; an exception returns an error and leaves them unchanged.
        /// </summary>
        public ReturnInfo Init(double speed, IPowerArm powerController = null)
        {
            try
            {
                if (!ABBNet.controller.State.Equals(ControllerState.MotorsOn))
                {
                    ABBNet.controller.State = ControllerState.MotorsOn;
                }

                ABBNet.IniRoboProgram();
                ABBNet.StartRapidProgram();

                // The first move after Init computes its timeout from -200 to the target angle.
                AngEndMoveed = -200;

                ABBNet.Flag = 0;

                ABBNet.SpeedGrade = speed;

                startWobj2 = ABBNet.StartWobj;
                endWobj2 = ABBNet.EndWobj;
                stepWobj2 = ABBNet.StepWobj;

                currentState = true;
                this.speed = speed;

                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }

        /// <summary>
        /// The section must be exactly 3 or 3.5, and any other value is rejected before anything is
        /// written. For example, Move(45, 3) writes PhiAngle 3, then runs MoveC(-9998, 45):
        /// StartMove becomes -9998, EndMove becomes 45, and the call waits for Flag_last to report
        /// 45.
        /// </summary>
        public ReturnInfo Move(double thetaAngle, double section)
        {
            try
            {
                if (section != 3 && section != 3.5)
                    return new ReturnInfo(false, 100004, "Section selection error");

                ABBNet.PhiAngle = section;

                ReturnInfo info;
                info = MoveC(-9998, thetaAngle);
                if (!info.isOK)
                    return info;

                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }

        public ReturnInfo Pause()
        {
            return EmergencyStop();
        }

        /// <summary>
        /// Requires currentState to be true, which means Connect or Init must have succeeded and no
        /// successful Dispose has happened since.
        /// </summary>
        private ReturnInfo MoveC(double AngStartMove, double AngEndMove)
        {
            try
            {
                if (!currentState)
                    return new ReturnInfo(100004, "Please restart the Mechanical arm");

                // The end angle must lie in the inclusive range -1 to 101.5. The start angle is
                // not range-checked.
                if (AngEndMove < -1 || AngEndMove > 101.5)
                    return new ReturnInfo(100004, "Manipulator movement out of range");

                if (AngStartMove.Equals(AngEndMove))
                    return new ReturnInfo(true);

                // New targets are written only after the controller side shows -9999 in both
                // StartMove and EndMove, so a pending pair is not overwritten.
                ReturnInfo info = new OverTime().RoundRobinCheck(() =>
                {
                    if (ABBNet.StartMove.Equals(-9999) && ABBNet.EndMove.Equals(-9999))
                        return 1;

                    return 0;
                }, 60000, 200);
                if (!info.isOK) { return info; }


                // The two values are written one after the other, each under its own mastership
                // request.
                ABBNet.StartMove = AngStartMove;
                ABBNet.EndMove = AngEndMove;

                // Done when Contrast finds Flag_last matching the end angle and not matching the
                // start angle. The timeout comes from TimeRequiredMove, using the previous end
                // angle, the new end angle and the mapped speed.
                info = new OverTime().RoundRobinCheck(
                    () =>
                    {
                        if (GARDENOR.TelriTro.HAL.Interface.Common.CommonFunction.Contrast(ABBNet.Flag_last, AngEndMove) && !GARDENOR.TelriTro.HAL.Interface.Common.CommonFunction.Contrast(ABBNet.Flag_last, AngStartMove))
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    },
                    new OverTime().TimeRequiredMove(AngEndMoveed, AngEndMove, this.SpecificSpeed(speed)),
                    200
                    );

                if (!info.isOK)
                    return info;

                // Updated only when a move completes, so after a timeout the next move still
                // computes its timeout from the last completed angle.
                AngEndMoveed = AngEndMove;

                return new ReturnInfo(true);

            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }

        }

        /// <summary>
        /// Maps speed grades to the rate used for timeouts: 1 gives 6, 2 gives 7, 3 gives 8, 4
        /// gives 10. Any other value, such as 0 or 2.5, falls to the default of 6.
        /// </summary>
        public double SpecificSpeed(double speed)
        {
            switch (speed)
            {
                case 1:
                    return 6;
                case 2:
                    return 7;
                case 3:
                    return 8;
                case 4:
                    return 10;
                default:
                    return 6;
            }
        }
    }
}
