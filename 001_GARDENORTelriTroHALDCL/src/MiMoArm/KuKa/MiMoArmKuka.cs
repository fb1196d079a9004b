/*
 * Drives paired arm and slide devices, one pair per position, by keeping a dictionary of device
 * objects keyed by (position, device kind) that Connect fills and every other method looks up. Arm
 * operations follow one pattern: Start each arm, check that the slide at the same position reports
 * IsMove, issue a command to every device, then wait on every device, and finally Dispose the
 * arms. Slide-only operations skip Start and Dispose. Errors come back as ReturnInfo values.
 * Exceptions, including missing dictionary keys, are caught and turned into error results rather
 * than thrown.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARDENOR.TelriTro.HAL.DCL.MiMoArm.KuKa
{
    public class MiMoArmKuka : Interface.DCL.Interface.IMiMoArm
    {
        public const string DeviceID = "8167e5375a7e4e4ba6e98d5394d4ca36";
        /// <summary>
        /// Holds FunctionKuKa instances under MiMoArm keys and FunctionSlide instances under
        /// MiMoSlide keys. The methods below cast with "as", so an entry must match its key's
        /// device kind. A missing key throws KeyNotFoundException, which each public method's catch
        /// turns into an error result.
        /// </summary>
        private Dictionary<Tuple<EnumMiMoPosition, EnumMiMoDevice>, object> devicesExample = new Dictionary<Tuple<EnumMiMoPosition, EnumMiMoDevice>, object>();
        /// <summary>
        /// Connect device
        /// </summary>
        /// <param name="device"> Which Device</param>
        /// <param name="addr"> ip</param>
        /// <returns></returns>
        public ReturnInfo Connect(Tuple<EnumMiMoPosition, EnumMiMoDevice> device, System.Net.IPAddress addr)
        {
            // Connect stores a new device object under the key before connecting, replacing any
            // earlier one. If the connection fails, the new object stays stored.
            try
            {
                ReturnInfo rInfo;
                switch (device.Item2)
                {
                    case EnumMiMoDevice.MiMoArm:
                        devicesExample[device] = new FunctionKuKa();
                        // On failure the device's error code is kept, but the message is replaced
                        // with a position-specific string. Positions outside the four listed
                        // return the device's own result unchanged.
                        if (!(rInfo = (devicesExample[device] as FunctionKuKa).Connect(addr)).isOK)
                        {
                            switch (device.Item1)
                            {
                                case EnumMiMoPosition.Single: return new ReturnInfo(false, rInfo.errorCode, "trans0548");
                                case EnumMiMoPosition.L: return new ReturnInfo(false, rInfo.errorCode, "trans0549");
                                case EnumMiMoPosition.R: return new ReturnInfo(false, rInfo.errorCode, "trans0550");
                                case EnumMiMoPosition.Table: return new ReturnInfo(false, rInfo.errorCode, "trans0551");
                                default: return rInfo;
                            }
                        }
                        break;
                    case EnumMiMoDevice.MiMoSlide:
                        devicesExample[device] = new FunctionSlide();
                        if (!(rInfo = (devicesExample[device] as FunctionSlide).Connect(addr)).isOK)
                        {
                            switch (device.Item1)
                            {
                                case EnumMiMoPosition.Single: return new ReturnInfo(false, rInfo.errorCode, "trans0552");
                                case EnumMiMoPosition.L: return new ReturnInfo(false, rInfo.errorCode, "trans0553");
                                case EnumMiMoPosition.R: return new ReturnInfo(false, rInfo.errorCode, "trans0554");
                                case EnumMiMoPosition.Table: return new ReturnInfo(false, rInfo.errorCode, "trans0555");
                                default: return rInfo;
                            }
                        }
                        break;
                    // MiMoRotate creates no device and falls through to the success result, so
                    // later lookups for that key find nothing.
                    case EnumMiMoDevice.MiMoRotate: break;
                    default: return new ReturnInfo(100004, "EnumMiMoDevice can't find");
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this catch uses the fixed code 100004 instead of
                // CodeList.GetFunctionErrorCode.
                return new ReturnInfo(false, 100004, ex.ToString());
            }
        }
        /// <summary>
        /// Disponse device
        /// </summary>
        /// <param name="device"> Which Device</param>
        /// <returns></returns>
        public ReturnInfo Dispose(Tuple<EnumMiMoPosition, EnumMiMoDevice> device)
        {
            try
            {
                // An unknown device counts as success here. The entry is not removed after
                // Dispose, so ConnectState and later lookups still find the object.
                if (devicesExample.ContainsKey(device))
                {
                    ReturnInfo rInfo;
                    switch (device.Item2)
                    {
                        case EnumMiMoDevice.MiMoArm:
                            if (!(rInfo = (devicesExample[device] as FunctionKuKa).Dispose()).isOK) return rInfo;
                            break;
                        case EnumMiMoDevice.MiMoSlide:
                            if (!(rInfo = (devicesExample[device] as FunctionSlide).Dispose()).isOK) return rInfo;
                            break;
                        case EnumMiMoDevice.MiMoRotate: break;
                        default: return new ReturnInfo(100004, "EnumMiMoDevice can't find");
                    }
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }

        /// <summary>
        /// Each dictionary key is a position, and its value is the power flag sent to the slide at
        /// that position. Processing stops at the first failed slide, so slides later in
        /// enumeration order are left untouched.
        /// </summary>
        public ReturnInfo MiMoPower(Dictionary<EnumMiMoPosition, bool> powers)
        {
            try
            {
                ReturnInfo rInfo;
                foreach (var item in powers)
                {
                    if (!(rInfo = (devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item.Key, EnumMiMoDevice.MiMoSlide)] as FunctionSlide).Power(item.Value)).isOK) return rInfo;
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        public ReturnInfo Init(Tuple<EnumMiMoPosition, EnumMiMoDevice> device)
        {
            try
            {
                // Both the requested device and the slide at the same position must be connected,
                // even when the slide itself is being initialised. The arm's Init reads the
                // slide's plc member.
                if(!devicesExample.ContainsKey(device) || !devicesExample.ContainsKey(new Tuple<EnumMiMoPosition, EnumMiMoDevice>(device.Item1,EnumMiMoDevice.MiMoSlide)))
                    return new ReturnInfo(100004, "device is null");

                ReturnInfo rInfo;
                FunctionKuKa kuka;
                FunctionSlide slide;
                switch (device.Item2)
                {
                    case EnumMiMoDevice.MiMoArm:
                        kuka = (devicesExample[device] as FunctionKuKa);
                        slide = (devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(device.Item1, EnumMiMoDevice.MiMoSlide)] as FunctionSlide);
                        // The arm is started before Init and disposed right after it, so it is not
                        // left started once this call succeeds.
                        kuka.Start();
                        if (!(rInfo = kuka.Init(slide.plc)).isOK) return rInfo;
                        kuka.Dispose();
                        break;
                    case EnumMiMoDevice.MiMoSlide:
                        slide = (devicesExample[device] as FunctionSlide);
                        if (!(rInfo = slide.Init()).isOK) return rInfo;
                        break;
                    case EnumMiMoDevice.MiMoRotate: break;
                    default: return new ReturnInfo(100004, "EnumMiMoDevice can't find");
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        public ReturnInfo EmergencyStop(List<EnumMiMoPosition> positions)
        {
            try
            {
                ReturnInfo rInfo;
                ReturnInfo result = new ReturnInfo(true);
                FunctionKuKa kuka;
                FunctionSlide slide;
                // Unlike the other batch methods, this keeps going after a failure so that every
                // listed arm and slide still gets its stop command. Only the first failure is
                // kept. For example, if the L arm fails and the R slide fails too, the L arm's
                // result is returned.
                foreach (var item in positions)
                {
                    kuka = (devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoArm)] as FunctionKuKa);
                    slide = (devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoSlide)] as FunctionSlide);
                    // The arm stop uses the slide's plc and runs before the slide stop, with the
                    // arm disposed between the two calls.
                    kuka.Start();
                    if (!(rInfo = kuka.EmergencyStop(slide.plc)).isOK && result.isOK) result = rInfo;
                    kuka.Dispose();
                    if (!(rInfo = slide.EmergencyStop()).isOK && result.isOK) result = rInfo;
                }
                return result;
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        public ReturnInfo ConnectState(Tuple<EnumMiMoPosition, EnumMiMoDevice> device, out bool state)
        {
            // state is false when the device was never connected or is MiMoRotate. The return
            // value is still success in those cases.
            state = false;
            try
            {
                if (devicesExample.ContainsKey(device))
                {
                    switch (device.Item2)
                    {
                        case EnumMiMoDevice.MiMoArm: state = (devicesExample[device] as FunctionKuKa).state; break;
                        case EnumMiMoDevice.MiMoSlide: state = (devicesExample[device] as FunctionSlide).state; break;
                        case EnumMiMoDevice.MiMoRotate: break;
                        default: return new ReturnInfo(100004, "EnumMiMoDevice can't find");
                    }
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        public ReturnInfo HomeArm(List<EnumMiMoPosition> positions)
        {
            try
            {
                ReturnInfo rInfo;
                List<FunctionKuKa> functionKukas = new List<FunctionKuKa>();
                List<FunctionKuKa> functionKukaPrepare = new List<FunctionKuKa>();
                foreach (var item in positions)
                {
                    functionKukas.Add(devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoArm)] as FunctionKuKa);
                }
                foreach (var item in functionKukas)
                {
                    if (!(rInfo = item.Start()).isOK) return rInfo;
                }

                // All arms must be started before this check. It fails with the names of every
                // position whose slide has not reported IsMove.
                if (!(rInfo = IsSlideMoves(positions)).isOK) return rInfo;

                //check  soft prepare pos
                foreach (var item in functionKukas)
                {
                    // Only arms in neither the prepare nor the home state get a Prepare step
                    // first. Arms already at prepare or home go straight to Home.
                    if (!item.IsPrepare() && !item.IsHome())
                    {
                        functionKukaPrepare.Add(item);
                    }
                }
                // Each stage sends its command to all selected arms before waiting on any of them.
                // Each wait loop therefore runs only after every arm has its command.
                foreach (var item in functionKukaPrepare)
                {
                    if (!(rInfo = item.Prepare()).isOK) return rInfo;
                }
                foreach (var item in functionKukaPrepare)
                {
                    if (!(rInfo = item.WaitPrepare()).isOK) return rInfo;
                }
                foreach (var item in functionKukas)
                {
                    if (!(rInfo = item.Home()).isOK) return rInfo;
                }
                foreach (var item in functionKukas)
                {
                    if (!(rInfo = item.WaitHome()).isOK) return rInfo;
                }
                // Dispose runs only when every earlier step succeeds.
                foreach (var item in functionKukas)
                {
                    if (!(rInfo = item.Dispose()).isOK) return rInfo;
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        public ReturnInfo HomeSlide(List<EnumMiMoPosition> positions)
        {
            try
            {
                ReturnInfo rInfo;

                List<FunctionSlide> functionSlides = new List<FunctionSlide>();
                foreach (var item in positions)
                {
                    functionSlides.Add(devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoSlide)] as FunctionSlide);
                }
                //Home Arm
                List<EnumMiMoPosition> armHomes;
                // armHomes lists the positions where neither the slide nor the arm reports home.
                // Those arms are homed through HomeArm before any slide homes. For example, with
                // positions L and R where only R's slide is home, HomeArm is called for L alone.
                if (!(rInfo = IsHomeSlideArm(positions, out armHomes)).isOK) return rInfo;
                if (armHomes.Count != 0)
                {
                    if (!(rInfo = HomeArm(armHomes)).isOK) return rInfo;
                }
                // Home is sent to every slide first, then each one is waited on in turn.
                foreach (var item in functionSlides)
                {
                    if (!(rInfo = item.Home()).isOK) return rInfo;
                }
                foreach (var item in functionSlides)
                {
                    if (!(rInfo = item.WaitHome()).isOK) return rInfo;
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        public ReturnInfo IsHomeSlideArm(List<EnumMiMoPosition> positions, out List<EnumMiMoPosition> correctArm)
        {
            // correctArm starts empty, so callers get an empty list rather than null even when the
            // method fails.
            correctArm = new List<EnumMiMoPosition>();
            try
            {
                ReturnInfo rInfo;
                List<string> name = new List<string>();
                // Keyed by position, so a position listed twice makes Add throw. The exception is
                // caught and returned as an error result.
                Dictionary<EnumMiMoPosition, Tuple<FunctionSlide, FunctionKuKa>> functions = new Dictionary<EnumMiMoPosition, Tuple<FunctionSlide, FunctionKuKa>>();
                foreach (var item in positions)
                {
                    FunctionSlide slide = devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoSlide)] as FunctionSlide;
                    FunctionKuKa kuka = devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoArm)] as FunctionKuKa;
                    functions.Add(item, new Tuple<FunctionSlide, FunctionKuKa>(slide, kuka));
                }
                foreach (var item in functions)
                {
                    // Arms are started here so that IsHome can be queried, and disposed again at
                    // the end. An arm is selected only when both its slide and the arm itself are
                    // away from home.
                    if (!(rInfo = item.Value.Item2.Start()).isOK) return rInfo;
                }
                foreach (var item in functions)
                {
                    if (!item.Value.Item1.IsHome() && !item.Value.Item2.IsHome())
                    {
                        correctArm.Add(item.Key);
                    }
                }
                foreach (var item in functions)
                {
                    if (!(rInfo = item.Value.Item2.Dispose()).isOK) return rInfo;
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        /// <summary>
        /// Each entry gives the target angle for the arm at that position. phi and theta go to
        /// Move, and polar goes to SwitchPolar afterwards.
        /// </summary>
        public ReturnInfo MoveArm(Dictionary<EnumMiMoPosition, MiMoAngle> armAngles)
        {
            try
            {
                ReturnInfo rInfo;
                List<FunctionKuKa> functionKuka = new List<FunctionKuKa>();
                Dictionary<EnumMiMoPosition, Tuple<FunctionKuKa, MiMoAngle>> armAngleDevices = new Dictionary<EnumMiMoPosition, Tuple<FunctionKuKa, MiMoAngle>>();
                foreach (var item in armAngles)
                {
                    FunctionKuKa kuka = devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item.Key, EnumMiMoDevice.MiMoArm)] as FunctionKuKa;
                    armAngleDevices.Add(item.Key, new Tuple<FunctionKuKa, MiMoAngle>(kuka, item.Value));
                }
                foreach (var item in armAngleDevices)
                {
                    if (!(rInfo = item.Value.Item1.Start()).isOK) return rInfo;
                }
                if (!(rInfo = IsSlideMoves(armAngleDevices.Keys.ToList())).isOK) return rInfo;
                foreach (var item in armAngleDevices)
                {
                    var kuka = item.Value.Item1;
                    var armAngle = item.Value.Item2;
                    // A Prepare step is inserted when the arm is at home, or when IsPhiSymbol
                    // reports false for the target phi. Otherwise the arm moves directly.
                    if (kuka.IsHome() || !kuka.IsPhiSymbol(armAngle.phi))
                    {
                        functionKuka.Add(kuka);
                    }
                }
                foreach (var item in functionKuka)
                {
                    if (!(rInfo = item.Prepare()).isOK) return rInfo;
                }
                foreach (var item in functionKuka)
                {
                    if (!(rInfo = item.WaitPrepare()).isOK) return rInfo;
                }
                // Move is sent to every arm before waiting on any arm, and all arms are disposed
                // only after every wait succeeds.
                foreach (var item in armAngleDevices)
                {
                    if (!(rInfo = item.Value.Item1.Move(item.Value.Item2.phi, item.Value.Item2.theta)).isOK) return rInfo;
                }
                foreach (var item in armAngleDevices)
                {
                    if (!(rInfo = item.Value.Item1.WaitMove()).isOK) return rInfo;
                }
                foreach (var item in armAngleDevices)
                {
                    if (!(rInfo = item.Value.Item1.Dispose()).isOK) return rInfo;
                }
                // The polar values come from the original armAngles, in its enumeration order, and
                // are passed on after the arms have been disposed.
                Dictionary<EnumMiMoPosition, Interface.DCL.Interface.Controllers.Polar> polars = new Dictionary<EnumMiMoPosition, Interface.DCL.Interface.Controllers.Polar>();
                foreach (var item in armAngles)
                {
                    polars.Add(item.Key, item.Value.polar);
                }
                rInfo = SwitchPolar(polars);
                if (!rInfo.isOK) return rInfo;
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }

        /// <summary>
        /// No slide-state check or Start and Dispose step is involved. Every listed slide is told
        /// to Move, and then each is waited on in turn.
        /// </summary>
        public ReturnInfo MoveSlide(List<EnumMiMoPosition> positions)
        {
            try
            {
                ReturnInfo rInfo;
                List<FunctionSlide> functionSlides = new List<FunctionSlide>();
                foreach (var item in positions)
                {
                    functionSlides.Add(devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoSlide)] as FunctionSlide);
                }
                foreach (var item in functionSlides)
                {
                    if (!(rInfo = item.Move()).isOK) return rInfo;
                }
                foreach (var item in functionSlides)
                {
                    if (!(rInfo = item.WaitMove()).isOK) return rInfo;
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        /// <summary>
        /// Currently returns success for any input without using polars.
        /// </summary>
        public ReturnInfo SwitchPolar(Dictionary<EnumMiMoPosition, Interface.DCL.Interface.Controllers.Polar> polars)
        {
            try
            {
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        /// <summary>
        /// Unlike HomeArm and MoveArm, every listed arm gets Prepare, whatever its current state.
        /// </summary>
        public ReturnInfo PrepareArm(List<EnumMiMoPosition> positions)
        {
            try
            {
                ReturnInfo rInfo;
                List<FunctionKuKa> functions = new List<FunctionKuKa>();
                foreach (var item in positions)
                {
                    functions.Add(devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoArm)] as FunctionKuKa);
                }
                foreach (var item in functions)
                {
                    if (!(rInfo = item.Start()).isOK) return rInfo;
                }
                if (!(rInfo = IsSlideMoves(positions)).isOK) return rInfo;
                foreach (var item in functions)
                {
                    if (!(rInfo = item.Prepare()).isOK) return rInfo;
                }
                foreach (var item in functions)
                {
                    if (!(rInfo = item.WaitPrepare()).isOK) return rInfo;
                }
                foreach (var item in functions)
                {
                    if (!(rInfo = item.Dispose()).isOK) return rInfo;
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        /// <summary>
        /// This method has no try block, so a missing slide key throws to the caller, whose catch
        /// converts it. The returned error names every position whose slide has not moved, not just
        /// the first one.
        /// </summary>
        private ReturnInfo IsSlideMoves(List<EnumMiMoPosition> positions)
        {
            List<string> name = new List<string>();
            foreach (var item in positions)
            {
                if (!(devicesExample[new Tuple<EnumMiMoPosition, EnumMiMoDevice>(item, EnumMiMoDevice.MiMoSlide)] as FunctionSlide).IsMove())
                {
                    name.Add(item.ToString());
                }
            }
            // For positions L and R where only R's slide has not moved, the message ends with
            // "[R]". With both unmoved, it ends with "[L,R]".
            if (name.Count != 0) return new ReturnInfo(100004, "please Slide Move first [" + string.Join(",", name) + "]");
            return new ReturnInfo(true);
        }
    }
}
