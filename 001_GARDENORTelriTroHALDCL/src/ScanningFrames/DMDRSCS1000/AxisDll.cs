/*
 * Declares the managed entry points into the native library AxisDll.dll, so C# code can call it
 * directly. Each static extern method binds to the native export with the same name, uses the
 * cdecl convention and returns the native uint result unchanged. Results come back through out
 * parameters or through float arrays the caller allocates. The class keeps no state of its own, so
 * whatever sysID and motorNum select, and anything shared between calls, lives inside the native
 * library. Nothing in these declarations enforces an order of calls; sequencing is left to callers
 * and the native side.
 */
namespace GARDENOR.TelriTro.HAL.DCL.ScanningFrames.DMDRSCS1000
{
    /// <summary>
    /// With no fields, every call goes straight to the native library and nothing is cached on the
    /// managed side, so reading a value twice makes two native calls. The runtime loads AxisDll.dll
    /// on the first call into any of these methods, not when the class is first referenced. A
    /// missing library therefore surfaces as DllNotFoundException on that call, and a missing
    /// export as EntryPointNotFoundException.
    /// </summary>
    public static class AxisDll
    {
        /// <summary>
        /// The runtime cannot check a declaration against the native prototype, so count, order and
        /// width of parameters must match it exactly. A mismatch does not fail cleanly; it misreads
        /// arguments or results. Under cdecl the caller removes the arguments after the call, so
        /// the declared list also sets what is cleaned up. The uint return is handed back raw, and
        /// checking it is left to every caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_SysInit(uint sysNum);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_SysClose();

        /// <summary>
        /// The answer arrives in the out uint, separate from the uint return value, so a caller has
        /// two numbers to inspect after this call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_IsSysInit(out uint isSysInit);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_AxisNumInit(uint sysID, uint axisNum);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_AxisClose(uint sysID);

        /// <summary>
        /// The out uint is passed as a pointer to the caller's variable. C# treats it as assigned
        /// after the call whether or not the native side actually wrote to it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_AxisNumGet(uint sysID, out uint axisNums);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_IsAxisInit(uint sysID, out uint isAxisInit);

        /// <summary>
        /// Port and baud cross as plain 32-bit unsigned values with no range check on this side.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_ConComConnect(uint sysID, uint port, uint baud);

        /// <summary>
        /// With no CharSet given, lan_IP is marshalled as a null-terminated ANSI buffer that is
        /// released when the call returns, so the native side must not keep that pointer. A null
        /// string arrives as a null pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_ConLanConnect(uint sysID, string lan_IP, uint lan_Port);

        /// <summary>
        /// Unlike the Cac_ functions, this takes no sysID; its single uint a is passed as is.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint GetWriteNum(uint a);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_ConDisConnect(uint sysID);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_ConIsConnect(uint sysID, out uint isConnect);

        /// <summary>
        /// Each Cac_PsSet call sends one value for one pair of sysID and motorNum. Values cross as
        /// 32-bit floats, so a double in caller code is narrowed first: for example, 0.1 arrives as
        /// about 0.100000001490116.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetMaxSpd(uint sysID, uint motorNum, float maxSpd);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetMaxAcc(uint sysID, uint motorNum, float maxAcc);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetRunAcc(uint sysID, uint motorNum, float runAcc);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetEncoder(uint sysID, uint motorNum, float encoder);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetRatio(uint sysID, uint motorNum, float ratio);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetUnitLen(uint sysID, uint motorNum, float unitLen);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetGap(uint sysID, uint motorNum, float gap);

        /// <summary>
        /// Enable and disable are separate exports, and each takes its own uint argument rather
        /// than sharing a single flag.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetCheckEnable(uint sysID, uint motorNum, uint enable);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetCheckDisable(uint sysID, uint motorNum, uint disable);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetMaxPosition(uint sysID, uint motorNum, float maxPosition);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetMaxPosition1(uint sysID, uint motorNum, float maxPosition1);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetMinPosition(uint sysID, uint motorNum, float minPosition);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetMinPosition1(uint sysID, uint motorNum, float minPosition1);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetResetSpd(uint sysID, uint motorNum, float resetSpd);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetResetOffset(uint sysID, uint motorNum, float resetOffset);

        /// <summary>
        /// start, stop and interval are matched purely by position, so swapping two float arguments
        /// still compiles. No check here that they form an ordered range.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetPulse(uint sysID, uint motorNum, float start, float stop, float interval);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetPulseActive(uint sysID, uint motorNum, uint active);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSaveParam(uint sysID, uint motorNum);

        /// <summary>
        /// The four float arrays are blittable, so they are pinned and passed as pointers to their
        /// first elements. cnt travels separately and is never compared with any array length, so
        /// each array needs at least as many elements as the native side reads for that cnt. A null
        /// array arrives as a null pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsSetCompensate(uint sysID, uint motorNum, uint cnt, float[] posMeaArry, float[] negMeaArry, float[] posRef, float[] negRef);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsCompenCMD(uint sysID, uint motorNum);

        /// <summary>
        /// Here the arrays are filled by the callee. Because blittable arrays are pinned rather
        /// than copied, any writes the native side makes are visible to the caller after return.
        /// The caller must allocate every array beforehand and make it large enough, since the
        /// marshaller neither sizes nor grows them. The out cnt reports how many entries the call
        /// handed back.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PsCallCompensate(uint sysID, uint motorNum, out uint cnt, float[] posMeaArry, float[] negMeaArry, float[] posRef, float[] negRef);

        /// <summary>
        /// Each Cac_PqGet function returns one value through its out parameter. Reading several
        /// values this way costs one native call each, whereas Cac_PqGetAllSysParam delivers
        /// fourteen in a single call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetMaxAcc(uint sysID, uint motorNum, out float maxAcc);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetRunAcc(uint sysID, uint motorNum, out float runAcc);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetEncoder(uint sysID, uint motorNum, out float encoder);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetRatio(uint sysID, uint motorNum, out float ratio);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetUnitLen(uint sysID, uint motorNum, out float unitLen);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetGap(uint sysID, uint motorNum, out float gap);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetPosPos(uint sysID, uint motorNum, out float posPos);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetPosSpd(uint sysID, uint motorNum, out float posSpd);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetCheckEnable(uint sysID, uint motorNum, out uint enable);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetRebackEndPos(uint sysID, uint motorNum, out float rebackEndPos);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetRebackSpd(uint sysID, uint motorNum, out float rebackSpd);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetRebackStartPos(uint sysID, uint motorNum, out float rebackStartPos);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetRebackCircle(uint sysID, uint motorNum, out float rebackCircle);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetStepPos(uint sysID, uint motorNum, out float stepPos);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetStepSpd(uint sysID, uint motorNum, out float stepSpd);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetHardPuleStartPos(uint sysID, uint motorNum, out float hardPulseStartPos);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetHardPuleEndPos(uint sysID, uint motorNum, out float hardPulseEndPos);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetHardPuleInterval(uint sysID, uint motorNum, out float hardPulseInterval);

        /// <summary>
        /// This is the one hard-pulse getter whose out parameter is a uint rather than a float.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetHardPuleNum(uint sysID, uint motorNum, out uint hardPulseNum);

        /// <summary>
        /// The fourteen out parameters are matched only by position: thirteen floats, then the uint
        /// checkState. Inserting, dropping or reordering one here shifts every later value into the
        /// wrong variable without any error. Its list has no posPos, posSpd, reback or hard-pulse
        /// values, so those still need their own getters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetAllSysParam(uint sysID, uint motorNum, out float encoder, out float ratio, out float unitLen, out float gap, out float maxPos, out float maxPos1, out float minPos, out float minPos1, out float maxSpd, out float maxAcc, out float runAcc, out float resetSpd, out float resetOffset, out uint checkState);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetPosition(uint sysID, uint motorNum, out float position);

        /// <summary>
        /// The result comes back packed into a single uint. This declaration carries no layout for
        /// it, so nothing should be decoded from its bits without the native definition.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetLimitStates(uint sysID, uint motorNum, out uint limitStates);

        /// <summary>
        /// By default each out bool is marshalled as a four-byte Win32 BOOL, and any nonzero value
        /// reads as true. The four flags are matched by position: pLimit, nLimit, zeroLimit, then
        /// hardPulse.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetLimitState(uint sysID, uint motorNum, out bool pLimit, out bool nLimit, out bool zeroLimit, out bool hardPulse);

        /// <summary>
        /// state, like startFail and stop below, is a raw uint; the meaning of its values is not
        /// given by these declarations.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetMoveState(uint sysID, uint motorNum, out uint state);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetLastStartFail(uint sysID, uint motorNum, out uint startFail);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetLastStop(uint sysID, uint motorNum, out uint stop);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetMaxPosition(uint sysID, uint motorNum, out float maxPosition);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetMaxPosition1(uint sysID, uint motorNum, out float maxPosition1);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetMinPosition(uint sysID, uint motorNum, out float minPosition);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetMinPosition1(uint sysID, uint motorNum, out float minPosition1);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetResetSpd(uint sysID, uint motorNum, out float resetSpd);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetResetOffset(uint sysID, uint motorNum, out float resetOffset);

        /// <summary>
        /// This export has no Cac_ prefix but the same sysID, motorNum and out shape as the
        /// getters. Binding is by exact method name, so renaming this or any other method here,
        /// without adding an EntryPoint, breaks the link at the first call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint GetVelocity(uint sysID, uint motorNum, out float velocity);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetSpeed(uint sysID, uint motorNum, out float speed);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_PqGetMaxSpd(uint sysID, uint motorNum, out float maxSpd);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_MovHome(uint sysID, uint motorNum);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_MovStopEmg(uint sysID, uint motorNum);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_MovStopDec(uint sysID, uint motorNum);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_MovSetZero(uint sysID, uint motorNum);

        /// <summary>
        /// Argument order is distance, then speed; Cac_MovMoveTo takes the same order.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_MovMove(uint sysID, uint motorNum, float distance, float speed);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_MovMoveTo(uint sysID, uint motorNum, float distance, float speed);

        /// <summary>
        /// circle is the only signed int input in this class. start, stop and speed are positional
        /// floats, so start and stop can be swapped without any compile error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_MovReback(uint sysID, uint motorNum, float start, float stop, float speed, int circle);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_MovDot(uint sysID, uint motorNum, float speed);

        /// <summary>
        /// Each Cac_SynMov function ends with an out float moved, returned alongside the uint
        /// result. Here the four floats before it are matched by position: speedZero, speedReset,
        /// posZero, posReset.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_SynMovHome1(uint sysID, uint motorNum, float speedZero, float speedReset, float posZero, float posReset, out float moved);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_SynMovHome2(uint sysID, uint motorNum, out float moved);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_SynMovStopEmg(uint sysID, uint motorNum, out float moved);

        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_SynMovStopDec(uint sysID, uint motorNum, out float moved);

        /// <summary>
        /// speed comes before distance, the reverse of Cac_MovMoveTo and Cac_MovMove. Because both
        /// are floats, swapped arguments compile silently: a call written as (10, 200) meaning
        /// distance 10 at speed 200 actually passes speed 10 and distance 200.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_SynMovMoveTo(uint sysID, uint motorNum, float speed, float distance, out float moved);

        /// <summary>
        /// The same speed-then-distance order as Cac_SynMovMoveTo applies here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint Cac_SynMovMove(uint sysID, uint motorNum, float speed, float distance, out float moved);

        /// <summary>
        /// Only motorNum is passed, with no sysID, unlike the Cac_Mov functions.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint HandPulse(uint motorNum);

        /// <summary>
        /// Like any method here, calling this first makes the runtime load AxisDll.dll, so a
        /// missing library or export shows up on this call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint TestDLLIsUseful(uint a);

        /// <summary>
        /// The out value is a signed int with no sysID or motorNum, so a negative result stays
        /// negative and is not reinterpreted as a large unsigned number.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint GetBuffNum(out int a);

        /// <summary>
        /// The count comes back as a signed int per sysID and motorNum pair, separate from the uint
        /// return value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint GetUnRefreshNum(uint sysID, uint motorNum, out int temp_UnRefreshNum);

        /// <summary>
        /// The out int carries no unit in this declaration, so any conversion of it to a time span
        /// belongs to callers that know the native definition.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AxisDll.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint GetTime(out int time);

    }

    
}
