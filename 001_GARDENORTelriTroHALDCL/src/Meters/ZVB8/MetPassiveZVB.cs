/*
 * Controls a vector network analyzer over GPIB by sending SCPI commands through a GPIBNetwork
 * built in the constructor. After Connect opens the bus, InitTemplate resets the instrument, sets
 * up trace Trc1 with 64-bit binary output and programs a segmented sweep from the MeterParameter,
 * storing it in MeterPara. DataCapture then reads interleaved real/imaginary values, calling
 * Trigger first when the stored mode is Single. ResetCursor re-arms the external-trigger sequence
 * for Multi mode. Most methods catch exceptions and hand them back as ReturnInfo error codes.
 */
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.ZVB8
{
    public class MetPassiveZVB : IMeterZVB8
    {
        public const string DeviceID = "d736f683b2de4d5cb6930bc96dc";

        public string GetDeviceID()
        {
            return DeviceID;
        }

        public bool ConnStandard { get; set; }
        public MeterParameter MeterPara { get; set; }
        /// <summary>
        /// One session made in the constructor and shared by every call; Dispose closes it.
        /// </summary>
        private GPIBNetwork gpib = null;

        public MetPassiveZVB()
        {
            gpib = new GPIBNetwork();
        }

        /// <summary>
        /// Port and other are unused. A failed open gives code 903005.
        /// </summary>
        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            if (gpib.Open(address).isOK == false) return new ReturnInfo(false, 903005, "trans0528");
            return new ReturnInfo(true);
        }

        public ReturnInfo Dispose()
        {
            return gpib.Close();
        }

        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo InitTemplate(MeterParameter template)
        {
            try
            {
                MeterPara = template;
                gpib.Control("*RST");
                string resp;
                // Waiting on *OPC? after *RST ensures the reset has finished before the trace and
                // segment commands are sent.
                gpib.Collect("*OPC?", out resp);

                string traceName = "Trc1";
                /////////////////////初始化Network analyzer，建立trace
                gpib.Control("CALC:PAR:DEL '" + traceName + "'");
                // Trc1 is redefined to measure template.traceType, then selected and shown in
                // window 1; this is the trace CALC:DATA? returns in DataCapture.
                gpib.Control("CALC:PAR:DEF '" + traceName + "'," + template.traceType);
                gpib.Control("CALC:PAR:SEL '" + traceName + "'");
                gpib.Control("DISP:WIND:STAT ON");
                gpib.Control("DISP:WIND:TRAC1:FEED '" + traceName + "'");
                // 64-bit binary reals arrive in DataCapture as a double[] via CollectBlockData.
                gpib.Control("FORM REAL,64");
                gpib.Control("FORM:BORD SWAP");            //修改数据交付模式
                /////////////////////初始化矢网模式
                if (template.thetaMode == EnumModeType.Multi)
                {
                    // Multi mode waits for an external trigger at each point, so the sweep
                    // advances only as outside triggers arrive.
                    gpib.Control("TRIG:SOUR EXT");
                    gpib.Control("TRIG:LINK 'POIN'");          //使点与点触发联动

                    // Segments are numbered from 1, incremented after each SEGM definition.
                    int segment = 1;
                    gpib.Control("SEGM:INS:SEL DWEL");

                    // Loop order sets the order of the returned points: theta, then frequency,
                    // then polarization. With thetaSum 3, one frequency and polarNum 2 there are 6
                    // segments, each at that frequency.
                    for (int i = 0; i < template.thetaSum; i++)                                       //设置分段：频率 功率 延迟 采集带宽 时间 结束postion时间
                    {
                        for (int j = 0; j < template.freq.Count; j++)
                        {
                            for (int k = 0; k < template.polarNum; k++)
                            {
                                // With segment 1, freq 2000, power 0 and iFBW 1000, this sends
                                // "SEGM1:DEF 2000MHZ,2000MHZ,1,0,0,0,1000", making start and stop
                                // equal.
                                gpib.Control(string.Format("SEGM{0}:DEF {1}MHZ,{2}{3},1,{4},0,0,{5}", segment++, template.freq[j], template.freq[j], "MHZ", template.power, template.iFBW));
                            }
                        }
                    }
                    // Reading freq[Count - 1] throws ArgumentOutOfRangeException on an empty list,
                    // which the catch turns into an error result. This adds one segment past
                    // thetaSum × freq.Count × polarNum.
                    gpib.Control(string.Format("SEGM{0}:DEF {1}MHZ,{2}{3},1,{4},0,0,{5}", segment++, template.freq[template.freq.Count - 1], template.freq[template.freq.Count - 1], "MHZ", template.power, template.iFBW));                                                                                                              //最后一个segment设置：实际无用，只是用来关闭采集。
                }
                else if (template.thetaMode == EnumModeType.Single)
                {
                    // With continuous sweep off, data only changes when Trigger sends INIT, which
                    // DataCapture calls in this mode.
                    gpib.Control("INIT:CONT OFF");
                    int segment = 1;
                    gpib.Control("SEGM:INS:SEL DWEL");


                    for (int j = 0; j < template.freq.Count; j++)                                       //设置分段：频率 功率 延迟 采集带宽 时间 结束postion时间
                    {
                        gpib.Control(string.Format("SEGM{0}:DEF {1}MHZ,{2}{3},1,{4},0,0,{5}", segment++, template.freq[j], template.freq[j], "MHZ", template.power, template.iFBW));
                    }
                }

                // The segmented sweep type is chosen once every segment is defined. Display
                // updates are disabled for remote operation.
                gpib.Control("SWE:TYPE SEGM");
                gpib.Control("SYST:DISP:UPD OFF");
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                // Exceptions, such as a null template after *RST has already gone out, become a
                // CodeList.GetFunctionErrorCode value plus the exception text.
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }

        /// <summary>
        /// Used with the Multi setup: EXT goes last so the sweep is left waiting for external
        /// triggers.
        /// </summary>
        public ReturnInfo ResetCursor()
        {
            try
            {
                //切换扫描模式，复位程序指针到当前待测量segment
                gpib.Control("TRIG:SOUR MAN");
                //切回外部触发
                gpib.Control("TRIG:SOUR EXT");

                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }
        /// <summary>
        /// INIT runs one sweep, and the *OPC? reply arrives when it has completed, so the following
        /// read sees fresh data. A null reply returns code 200001.
        /// </summary>
        public ReturnInfo Trigger()
        {
            try
            {
                gpib.Control("INIT");
                string resp;
                gpib.Collect("*OPC?", out resp);
                if (resp == null)
                    return new ReturnInfo(200001, "Setting the program pointer is not allowed in manual mode from a remote client.");
                else
                    return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }
        /// <summary>
        /// testType is only checked to be Multi or Single, while the capture follows
        /// MeterPara.thetaMode. T must be List&lt;double&gt;[]. Index 0 receives real values and
        /// index 1 imaginary values, and both stay null if the inner capture fails.
        /// </summary>
        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t)
        {
            if (testType != EnumModeType.Multi && testType != EnumModeType.Single)
            {
                t = default(T);
                return new ReturnInfo(false);

            }
            if (!typeof(T).Equals(typeof(List<double>[])))
            {
                t = default(T);
                return new ReturnInfo(false, 0, "T is not List<double>[]");
            }

            List<double>[] d = new List<double>[2];
            var ret = this.DataCapture(out d[0], out d[1]);
            t = (T)(object)d;
            return ret;
        }
        /// <summary>
        /// Only T = double is accepted, and anything else returns code 100004 with null lists.
        /// InitTemplate must have set MeterPara, or the null access ends in the catch.
        /// </summary>
        public ReturnInfo DataCapture<T>(out List<T> listReal, out List<T> listImag)
        {
            listReal = null;
            listImag = null;

            List<double> real;
            List<double> imag;
            double[] data = null;
            string resp = null;

            if (!typeof(T).Equals(typeof(double)))
                return new ReturnInfo(100004, "only double type supported by Prober.list<T>.");
            real = new List<double>();
            imag = new List<double>();
            try
            {
                // Only Single mode triggers and waits for a new sweep. Multi mode reads what the
                // externally triggered sweep has already collected.
                if (MeterPara.thetaMode == EnumModeType.Single)
                {
                    var retu = this.Trigger();
                    if (retu.isOK == false)
                    {
                        return retu;
                    }
                }

                if (gpib.CollectBlockData("CALC:DATA? SDATA", ref data, ref resp))
                {
                    // Each point is a real value followed by its imaginary value: {1.0, -0.5, 0.2,
                    // 0.7} splits into real {1.0, 0.2} and imag {-0.5, 0.7}. Integer division
                    // drops an unpaired last value.
                    for (int i = 0; i < data.Length / 2; i++)
                    {
                        real.Add(data[i * 2]);
                        imag.Add(data[i * 2 + 1]);
                    }

                    listReal = (List<T>)(object)real;
                    listImag = (List<T>)(object)imag;
                }
                else
                {
                    // Both lists remain null, and resp is passed back as the message under code
                    // 100004.
                    return new ReturnInfo(100004, resp);
                }
                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(e), e.ToString());
            }
        }
        /// <summary>
        /// Ignores its arguments and always reports success.
        /// </summary>
        public ReturnInfo SetMeterTestPara(EnumModeType testType, object obj)
        {
            return new ReturnInfo(true);
        }
    }
}
