/*
 * Simulates a meter whose lifecycle calls only flip a flag or report success, while DataCaptureLog
 * fabricates a random gain trace. InitTemplate must run first to store the MeterParameter whose
 * freqBlocks (start, stop, step) drive capture. Each block gets random gains between 0.001 and
 * 0.999 at its step points. DivInterpolation then resamples each block on its own grid, and all
 * blocks merge into one frequency-sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.Agilent5071C
{
    public class Agilent5071CSimulator :   IMeterAgilent5071C
    {
        /// <summary>
        /// GetDeviceID returns this constant unchanged.
        /// </summary>
        public const string DeviceID = "2d79196e6b9cca08eb58d28e3c1a4cb6";
        public string GetDeviceID()
        {
            return DeviceID;
        }

        public Agilent5071CSimulator()
        {
        }

        /// <summary>
        /// Connect sets this to true and Dispose sets it to false; no other shown member reads it.
        /// </summary>
        public bool ConnStandard { get; set; }

        /// <summary>
        /// Stays null until InitTemplate runs; DataCaptureLog reads freqBlocks from it, so
        /// capturing earlier throws inside the try and is reported as a failed ReturnInfo.
        /// </summary>
        public MeterParameter MeterPara;

        /// <summary>
        /// builds a connection to the device.
        /// </summary>
        /// <param name="address">device address</param>
        /// <param name="port">device port</param>
        /// <param name="other">other optional parameters</param>
        /// <returns>connection is established, return true</returns>
        public ReturnInfo Connect(string address, int port, object other)
        {
            ConnStandard = true;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// disconnect with the open interface.
        /// </summary>
        public ReturnInfo Dispose()
        {
            ConnStandard = false;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// physical equipment is set to the initial state.
        /// </summary>
        /// <returns>if return void, return true</returns>
        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// Initializes the template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns></returns>
        public ReturnInfo InitTemplate(MeterParameter template)
        {
            MeterPara = template;
            return new ReturnInfo(true);
        }

        /// <summary>
        /// CMW270 is to set instrument to original status, and Agilent is to re-connect VCP port.
        /// </summary>
        /// <returns></returns>
        public ReturnInfo ReStart()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo DataCaptureLog(out SortedList<double, double> traceR1t)
        {
            ReturnInfo info = new ReturnInfo(true);
            traceR1t = new SortedList<double, double>();
            try
            {
                // Seeding from a fresh Guid hash keeps instances created in quick succession from
                // sharing a time-based seed and repeating values.
                Random ran = new Random(Guid.NewGuid().GetHashCode());
                int numOfPointInDivisions = 0;
                List<SortedList<double, double>> tracesR1t = new List<SortedList<double, double>>();
                foreach (var divisions in MeterPara.freqBlocks)
                {
                    SortedList<double, double> trace = new SortedList<double, double>();
                    SortedList<double, double> traceOut = new SortedList<double, double>();
                    // A zero or NaN step marks a single-point block: it gets one value at its
                    // start frequency.
                    if (divisions.Item3 == 0 || double.IsNaN(divisions.Item3))
                    {
                        trace.Add(divisions.Item1, ran.Next(1, 1000) / 1000.0);
                        numOfPointInDivisions++;
                        tracesR1t.Add(trace);
                        continue;
                    }
                    for (double i1 = divisions.Item1; i1 <= divisions.Item2; i1 += divisions.Item3, numOfPointInDivisions++)
                    {
                        // Rounding to four decimals feeds back into the accumulator, so 0.1 steps
                        // from 1.0 give keys 1.1, 1.2 rather than drifting sums.
                        i1 = Math.Round(i1, 4);
                        trace.Add(i1, ran.Next(1, 1000) / 1000.0);
                    }
                    tracesR1t.Add(trace);
                }
                for (int i = 0; i < MeterPara.freqBlocks.Count; i++)
                {
                    var divisions = MeterPara.freqBlocks[i];
                    // The test differs from the first pass because start equal to stop with a
                    // nonzero step also yields one point. A NaN step with start not equal to stop
                    // still reaches DivInterpolation, which returns its one-point list unchanged.
                    if (divisions.Item3 == 0 || divisions.Item1 == divisions.Item2)
                    {
                        // Blocks may overlap, so a later block's value replaces an earlier one at
                        // a shared frequency instead of throwing on Add.
                        if (traceR1t.ContainsKey(divisions.Item1))
                            traceR1t[divisions.Item1] = tracesR1t[i].Values[0];
                        else
                            traceR1t.Add(divisions.Item1, tracesR1t[i].Values[0]);
                        continue;
                    }
                    // A block whose start is above its stop leaves an empty trace, so this returns
                    // null and the Count access below throws into the catch.
                    var outinterpolation = DivInterpolation(tracesR1t[i], divisions.Item1, divisions.Item2, divisions.Item3);
                    for (int i1 = 0; i1 < outinterpolation.Count; i1++)
                    {
                        if (traceR1t.ContainsKey(outinterpolation.Keys[i1]))
                            traceR1t[outinterpolation.Keys[i1]] = outinterpolation.Values[i1];
                        else
                            traceR1t.Add(outinterpolation.Keys[i1], outinterpolation.Values[i1]);
                    }
                }
            }
            catch (Exception e)
            {
                // On failure traceR1t keeps whatever points were merged before the exception.
                info.isOK = false;
                info.message = e.StackTrace + e.Message;
            }
            if (traceR1t.Count > 0)
                LogHelper.Test(LogLevel.Warn, $"Freq : Gain >>> {traceR1t.Keys[0]} : {traceR1t.Values[0]}");
            return info;
        }

        /// <summary>
        /// Linearly resamples list1 onto start2..end2 by div2, assuming list1 is evenly spaced by
        /// its first two keys. For example, with keys 100 and 101 holding 0.2 and 0.6, fre 100.5
        /// gives startNum 0 and value 0.4.
        /// </summary>
        private SortedList<double, double> DivInterpolation(SortedList<double, double> list1, double start2, double end2, double div2)
        {
            if (list1.Count == 0)
                return null;
            if (list1.Count == 1)
                return list1;
            SortedList<double, double> list2 = new SortedList<double, double>();
            double value;
            double div1 = list1.Keys[1] - list1.Keys[0];
            double startfreq1 = list1.Keys.First();
            double endfreq1 = list1.Keys.Last();
            int numOfPoint1 = list1.Count;
            // The one-decimal rounding means a step under 0.05 rounds back to the same frequency,
            // so the second Add throws ArgumentException.
            for (double fre = start2; fre <= end2; fre = (double)Math.Round(fre + div2, 1))
            {
                if (list1.Keys.Contains(fre))
                    value = list1[fre];
                else
                {
                    int startNum = (int)Math.Floor((fre - startfreq1) / div1);
                    // Frequencies at or beyond the last source point take its value rather than
                    // being extrapolated.
                    if (startNum >= numOfPoint1 - 1)
                    {
                        value = list1.Values[numOfPoint1 - 1];
                    }
                    else
                    {
                        int endNum = startNum + 1;
                        double freq_1 = list1.Keys[startNum];
                        double freq_2 = list1.Keys[endNum];
                        double Value_1 = list1.Values[startNum];
                        double value_2 = list1.Values[endNum];
                        value = (value_2 - Value_1) * (fre - freq_1) / (freq_2 - freq_1) + Value_1;
                    }
                }
                list2.Add(fre, value);
            }
            return list2;
        }
    }
}
