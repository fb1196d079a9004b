/*
 * Shared helpers that drive an instrument through a GPIBNetwork. One writes a numeric setting and
 * confirms it by reading it back, retrying if needed. The other polls the receive level reported
 * by the UE and converts it to dBm.
 */
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.DCL.Common
{
    /// <summary>
    /// 综测仪驱动共用的命令操作
    /// </summary>
    public static class MeterCommand
    {
        /// <summary>
        /// 设置 "header value" 并以 "header?" 回读确认
        /// </summary>
        public static ReturnInfo SetAndCheck(GPIBNetwork gpib, string header, double value)
        {
            // At most ten rounds of write, 50 ms wait and read-back. The method returns on the
            // first round whose read-back Contrast accepts, and reports failure after all ten.
            for (int t = 0; t < 10; t++)
            {
                gpib.Control(header + " {0}", value);
                CommonFunction.DoBusyWait(50);
                if (gpib.Collect(header + "?", out double read) && CommonFunction.Contrast(read, value))
                    return new ReturnInfo(true);
            }
            return new ReturnInfo(false, 0, header + " setting maybe failed.");
        }

        /// <summary>
        /// UE 上报的接收电平 RXLEV (0..63) 换算为 dBm; delay (ms) 后读, 直到 timeout (ms)
        /// </summary>
        public static ReturnInfo ReadRxLevel(GPIBNetwork gpib, string query, int timeout, int delay, out double rssi)
        {
            CommonFunction.DoBusyWait(delay);
            int rxlev = -1;
            // rxlev starts at -1, so a failed or negative read counts as not yet done. On success,
            // for example RXLEV 40 gives 40 - 111 = -71 dBm; otherwise rssi is NaN.
            ReturnInfo ret = new OverTime().RoundRobinCheck(() => gpib.Collect(query, out rxlev) && rxlev >= 0 ? 1 : 0, timeout);
            rssi = ret.isOK ? rxlev - 111 : double.NaN;
            return ret;
        }
    }
}
