/*
 * Polls a caller-supplied status function until it reports done (1) or error (2), or the time
 * budget runs out, and separately estimates a move timeout from distance and speed, clamped
 * between 5 s and 7 min; the two methods share no state.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using System.Diagnostics;
using System;

namespace GARDENOR.TelriTro.HAL.DCL.Common
{
    /// <summary>
    /// 超时处理
    /// </summary>
    public class OverTime
    {
        /// <summary>
        /// 轮询处理函数返回，如果超时返回超时报错，
        /// </summary>
        /// <param name="func"></param>
        /// <param name="totalTime"></param>
        /// <param name="intervalTime"></param>
        /// <returns></returns>
        public ReturnInfo RoundRobinCheck(Func<int> func, int totalTime, int intervalTime = 100)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();
            int values;
            ReturnInfo result;

            while (true)
            {
                // The null check sits inside the loop, so a null func returns error 100004 on the
                // first pass without any waiting.
                if (func == null)
                {
                    result = new ReturnInfo(100004, "func is null");
                    break;
                }
                // _0:运动中 1:运动完成 2:异常结束
                values = func();

                if (values == 1)
                {
                    result = new ReturnInfo(true, 0, null);
                    break;
                }
                else if (values == 2)
                {
                    result = new ReturnInfo(100004, "Hardware exception");
                    break;
                }

                // Time is checked only after func has run, so func is called at least once even
                // when totalTime is zero or negative; any value other than 1 or 2 keeps the loop
                // going.
                if (stopwatch.ElapsedMilliseconds > totalTime)
                {
                    result = new ReturnInfo(100004, "overtime");
                    break;
                }
                // The pause between polls means the total wait can exceed totalTime by up to one
                // pause plus one func call.
                CommonFunction.DoBusyWait(intervalTime);
            }
            stopwatch.Stop();
            return result;
        }

        /// <summary>
        /// 计算超时时间
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="speed"></param>
        /// <returns></returns>
        public int TimeRequiredMove(double start, double end, double speed)
        {
            // Result is in milliseconds: start 0, end 50, speed 5 gives |50/5|*1000 = 10000; a
            // move of 10 at speed 5 gives 2000, which is raised to 5000.
            int Timeout = (int)Math.Abs((end - start) / speed * 1000);
            //最少5秒超时
            if (Timeout < 5000) Timeout = 5000;
            //最大7分钟超时
            if (Timeout > 60000 * 7) Timeout = 60000 * 7;
            return Timeout;
        }
    }
}
