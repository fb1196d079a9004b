/*
 * Drives a measuring instrument through a GPIBNetwork connection, with command text taken from
 * CommonFunction.GetDirective. Connect opens the address. InitTemplate stores the MeterParameter
 * and sends setup commands, including a segment sweep built from freqBlocks. DataCaptureLog
 * triggers one sweep and reads back two values per point. InitTemplate must run before
 * DataCaptureLog: it sets pointCount, which tells GetTrace2 how much data to wait for, and
 * MeterPara, whose freqBlocks map the returned values back to frequencies before DivInterpolation
 * regrids each block onto its nominal step.
 */
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.Agilent5071C
{
    /// <summary>
    /// 安捷伦 5071C 矢量.
    /// </summary>
    public class MeterPassive5071C : IMeterAgilent5071C
    {
        #region DeviceId
        public const string DeviceID = "2d79196e6b9cca08eb58d28e3c1a4cb6";

        public string GetDeviceID()
        {
            return DeviceID;
        }
        #endregion

        public bool ConnStandard { get; set; }

        public MeterParameter MeterPara { get; set; }

        #region
        private GPIBNetwork gpib = null;
        /// <summary>
        /// Total sweep points summed over all freqBlocks by InitTemplate; GetTrace2 keeps reading
        /// until it has twice this many comma-separated values.
        /// </summary>
        private int pointCount = 0;

        #endregion
        public MeterPassive5071C()
        {
            gpib = new GPIBNetwork();
        }

        public ReturnInfo Connect(string address, int port, object other)
        {
            // Only the address is used; port and other are ignored, and an open failure maps to
            // code 903005 with message "trans0590".
            if (!gpib.Open(address).isOK)
            {
                return new ReturnInfo(false, 903005, "trans0590");
            }
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo Dispose()
        {
            return gpib.Close();
        }

        /// <summary>
        /// Sends nothing to the instrument; the real setup happens in InitTemplate.
        /// </summary>
        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo InitTemplate(MeterParameter template)
        {
            ReturnInfo result = new ReturnInfo(false, 0, null);
            try
            {
                // The template is stored before any command is sent, so MeterPara holds it even if
                // a later step fails.
                MeterPara = template;

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.Init)
                                        , MeterPara.traceType);
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.Tovr)
                                        , 1);
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SweepType)
                                        , "MLOG");

                // The segment command starts with the block count; each block then appends its
                // start, its stop and a point count, with frequencies sent with an E6 suffix.
                string cmd = string.Format(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SegmentTable), MeterPara.freqBlocks.Count);

                int pointsNum = 0;
                this.pointCount = 0;
                foreach (var freqBlock in MeterPara.freqBlocks)
                {
                    // A step of zero, or one smaller than 1e-6 in size, makes a single-point
                    // block.
                    if (freqBlock.Item3 == 0 || Math.Abs(freqBlock.Item3) < 0.000001)
                    {
                        pointsNum = 1;
                    }
                    else
                    {
                        // Example: a block from 1000 to 1010 with step 2.5 gives 10/2.5+1 = 5
                        // points and appends ",1000E6,1010E6,5"; step 3 gives (int)3.33+1 = 4
                        // points, the last at 1009, so the stop value is not reached.
                        pointsNum = (int)((freqBlock.Item2 - freqBlock.Item1) / freqBlock.Item3) + 1;
                    }
                    this.pointCount += pointsNum;
                    cmd += string.Format(",{0}E6,{1}E6,{2}", freqBlock.Item1, freqBlock.Item2, pointsNum);
                }
                gpib.Control(cmd);

                // An empty or failed segment-table reply ends setup with isOK false, before the
                // bandwidth, power and averaging commands are sent.
                bool bRet = gpib.Collect<string>(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.QSegmentTable), out string segments, out string tMsg);
                if (!bRet || string.IsNullOrWhiteSpace(segments))
                {
                    result.message = "Failed reading segment table from instrument," + tMsg;
                    return result;
                }

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.Fbw),
                                        MeterPara.iFBW);

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SetPower),
                                        this.MeterPara.power);

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SetPowerSlope),
                                        "ON");

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SetAverage),
                                        this.MeterPara.averageFactor);

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SetAverageOrder),
                                       10);

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SetAverageAbort),
                       0);

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SetAverageTimeout),
                       10);
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.ZEROING),
                                        "ON");
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.FORMAT),
                                        "ASC");
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SENSE),
                                        "SEGM");
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.Command),
                                        "BUS");

                // isOK is whether this final operation-complete query could be read; the reply
                // text in count is not inspected.
                result.isOK = gpib.Collect<string>(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.OpCompleted), out string count, out string error);
                result.message = error;
            }
            catch (Exception ex)
            {
                result.isOK = false;
                // Errors come back as text rather than as exceptions, with the stack trace placed
                // before the exception message.
                result.message = ex.StackTrace + ex.Message;
            }
            return result;
        }

        public ReturnInfo ReStart()
        {
            ReturnInfo result = new ReturnInfo(false, 0, null);
            try
            {
                // Resets the trigger, then waits on one operation-complete query whose read result
                // becomes isOK.
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.ReSetTrigger));

                result.isOK = gpib.Collect<string>(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.OpCompleted), out string count, out string error);
                result.message = error;
            }
            catch (Exception ex)
            {
                result.isOK = false;
                result.message = ex.StackTrace + ex.Message;
            }
            return result;
        }

        public ReturnInfo DataCaptureLog(out SortedList<double, double> trace1)
        {
            ReturnInfo result = new ReturnInfo(true, 0, null);
            trace1 = null;

            try
            {
                // The sweep gets ten seconds; on timeout the method returns without reading data
                // and trace1 stays null.
                result = Trigger(10 * 1000);
                if (!result.isOK)
                {
                    return result;
                }
                result = GetTrace2(out trace1, out SortedList<double, double> trace2);

                if (!result.isOK)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.isOK = false;
                result.message = ex.StackTrace + ex.Message;
            }
            return result;
        }

        private ReturnInfo Trigger(int timeOut = 10 * 1000)
        {
            ReturnInfo result = new ReturnInfo(true, 0, null);

            try
            {

                // Order matters: enable the channel trigger, clear averaging, then fire one
                // measurement, and only then start polling for completion.
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SetPowerSlope), "ON");
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.Trigger_Channel), "ON");
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.ClearAverage));
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SignalTriggerMeasurement));

                bool stop = false;
                // Polling runs in a task so that Wait can enforce timeOut; the loop ends on a
                // reply of "+1" or "1", or when the captured stop flag is set after a timeout.
                Task task = Task.Run(() =>
                {
                    string value = string.Empty;
                    while (value != "+1" && value != "1" && !stop)
                    {
                        CommonFunction.DoBusyWait(5);
                        gpib.Collect<string>(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.OpCompleted), out value);
                    }
                });
                // On timeout the method returns before SWE_MEM and Sweep_Type_Hold are sent.
                if (!task.Wait(timeOut))
                {
                    stop = true;
                    result.isOK = false;
                    result.message = "Sweep timeout, result may be incorrect";
                    return result;
                }

                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.SWE_MEM));

                //Recover Sweep mode to Hold/Continue, In order to free up the instrument resources
                gpib.Control(CommonFunction.GetDirective(EnumFunctionCMD.Agilent5071CPassiveFunc.Sweep_Type_Hold));

            }
            catch (Exception ex)
            {
                result.isOK = false;
                result.message = ex.StackTrace + ex.Message;
            }
            return result;
        }

        private ReturnInfo GetTrace2(out SortedList<double, double> trace1, out SortedList<double, double> trace2)
        {
            ReturnInfo result = new ReturnInfo(true, 0, null);
            trace1 = new SortedList<double, double>();
            trace2 = new SortedList<double, double>();
            string _back = "";
            try
            {
                string data = "";
                string[] values;
                do
                {
                    // Chunks are joined before splitting, so a number cut between two reads is
                    // rebuilt; e.g. 201 points need 402 fields, and with pointCount 0 a single
                    // read ends the loop.
                    gpib.Collect(ref _back);
                    data += _back;
                    values = data.Split(',');
                } while (values.Length < this.pointCount * 2);

                int index = 0;
                List<SortedList<double, double>> trace1s = new List<SortedList<double, double>>();
                List<SortedList<double, double>> trace2s = new List<SortedList<double, double>>();
                foreach (var freqBlocks in MeterPara.freqBlocks)
                {
                    var freqValue1List = new SortedList<double, double>();
                    var freqValue2List = new SortedList<double, double>();
                    // Values come in pairs per point: point n puts values[2n] into trace1 and
                    // values[2n+1] into trace2, and index keeps counting across blocks.
                    if (freqBlocks.Item3 == 0 || double.IsNaN(freqBlocks.Item3))
                    {
                        freqValue1List.Add(freqBlocks.Item1, double.Parse(values[index * 2]));
                        freqValue2List.Add(freqBlocks.Item1, double.Parse(values[index * 2 + 1]));
                        ++index;
                    }
                    else
                    {
                        // Each frequency is rounded to 4 decimals and written back into freq, so
                        // rounding error does not build up over the additions; 1000 to 1010 by 2.5
                        // gives keys 1000, 1002.5, 1005, 1007.5 and 1010, matching the 5 points
                        // sent.
                        for (double freq = freqBlocks.Item1; freq <= freqBlocks.Item2; freq += freqBlocks.Item3, ++index)
                        {
                            freq = Math.Round(freq, 4);
                            freqValue1List.Add(freq, double.Parse(values[index * 2]));
                            freqValue2List.Add(freq, double.Parse(values[index * 2 + 1]));
                        }
                    }

                    trace1s.Add(freqValue1List);
                    trace2s.Add(freqValue2List);
                }

                // Merges the blocks into one list per trace; where blocks share a frequency, the
                // later block's value replaces the earlier one.
                for (int i = 0; i < MeterPara.freqBlocks.Count; ++i)
                {
                    var freqBlocks = MeterPara.freqBlocks[i];
                    // Single-point blocks, and blocks whose start equals stop, add only their
                    // first value at the start frequency.
                    if (freqBlocks.Item3 == 0 || freqBlocks.Item1 == freqBlocks.Item2)
                    {
                        if (trace1.ContainsKey(freqBlocks.Item1))
                            trace1[freqBlocks.Item1] = trace1s[i].Values[0];
                        else
                            trace1.Add(freqBlocks.Item1, trace1s[i].Values[0]);

                        if (trace2.ContainsKey(freqBlocks.Item1))
                            trace2[freqBlocks.Item1] = trace2s[i].Values[0];
                        else
                            trace2.Add(freqBlocks.Item1, trace2s[i].Values[0]);
                    }
                    else
                    {
                        // Other blocks are resampled onto start, start+step and so on up to stop;
                        // when that grid matches the measured keys, as in the 2.5 example, the
                        // values pass through unchanged.
                        var trace = DivInterpolation(trace1s[i], freqBlocks.Item1, freqBlocks.Item2, freqBlocks.Item3);
                        for (int j = 0; j < trace.Count; ++j)
                        {
                            if (trace1.ContainsKey(trace.Keys[j]))
                                trace1[trace.Keys[j]] = trace.Values[j];
                            else
                                trace1.Add(trace.Keys[j], trace.Values[j]);
                        }

                        trace = DivInterpolation(trace2s[i], freqBlocks.Item1, freqBlocks.Item2, freqBlocks.Item3);
                        for (int j = 0; j < trace.Count; ++j)
                        {
                            if (trace2.ContainsKey(trace.Keys[j]))
                                trace2[trace.Keys[j]] = trace.Values[j];
                            else
                                trace2.Add(trace.Keys[j], trace.Values[j]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.isOK = false;
                result.message = ex.StackTrace + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Resamples list1 onto a grid from start2 to end2 in steps of div2, rounding each grid key
        /// to 6 decimals and interpolating linearly between neighbours. Neighbours are located by
        /// assuming list1's keys are evenly spaced at the gap between its first two keys. An empty
        /// list returns null, and a one-entry list is returned as is, without regard to the grid.
        /// </summary>
        private SortedList<double, double> DivInterpolation(SortedList<double, double> list1, double start2, double end2, double div2)
        {
            if (list1.Count == 0)
                return null;
            else if (list1.Count == 1)
                return list1;

            SortedList<double, double> tempDic = new SortedList<double, double>();
            double interpValue;
            double div1 = list1.Keys[1] - list1.Keys[0];
            double start1 = list1.Keys.First();
            double end1 = list1.Keys.Last();
            int _count = list1.Count;
            // interpolation
            for (double axis = start2; axis <= end2; axis = (double)Math.Round(axis + div2, 6))
            {
                if (list1.Keys.Contains(axis))
                {
                    interpValue = list1[axis];
                }
                else
                {
                    // The left neighbour is found by arithmetic rather than search: keys 1000,
                    // 1003, 1006 (div1 3) and axis 1004 give floor(4/3) = 1, so the neighbours are
                    // 1003 and 1006 and the value lies one third of the way between theirs.
                    int idxClose = (int)Math.Floor((axis - start1) / div1);

                    // Grid points at or past the last key take the last value instead of
                    // extrapolating.
                    if (idxClose >= _count - 1)
                    {
                        interpValue = list1.Values[_count - 1];
                    }
                    else
                    {
                        int idxRight = idxClose + 1;
                        double freqClose, freqRight;
                        double feakClose, feakRIght;
                        freqClose = list1.Keys[idxClose];
                        freqRight = list1.Keys[idxRight];
                        feakClose = list1.Values[idxClose];
                        feakRIght = list1.Values[idxRight];
                        interpValue = (feakRIght - feakClose) * (axis - freqClose)
                            / (freqRight - freqClose) + feakClose;
                    }
                }
                tempDic.Add(axis, interpValue);
            }
            return tempDic;
        }
    }

}
