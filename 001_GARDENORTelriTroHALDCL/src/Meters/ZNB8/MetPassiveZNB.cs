/*
 * Drives a network analyzer over a GPIB session to capture complex trace data. InitTemplate must
 * run first: it stores the MeterParameter, resets the instrument, rebuilds one trace named Trc1
 * with the template's trace type, selects binary 64-bit output, and builds a segmented sweep whose
 * layout depends on thetaMode. In Softmode1 the analyzer takes an external trigger per point
 * across segments for each theta step, frequency and polarization. In Softmode2 continuous sweep
 * is off, and DataCapture starts each sweep through Trigger before reading. DataCapture splits the
 * interleaved trace values into real and imaginary lists. InitTemplate, ResetCursor, Trigger and
 * the list overload of DataCapture return exceptions as ReturnInfo instead of throwing.
 */
using System;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.ZNB8
{
    public class MetPassiveZNB : IMeterZNB8
    {
        public const string DeviceID = "d736f683b2de4d5cb6930bc96db";
        public string GetDeviceID()
        {
            return DeviceID;
        }

        /// <summary>
        /// get/set whether load standard instrument. For stand mode, set it true; for production mode, set it false
        /// </summary>
        public bool ConnStandard { get; set; }

        /// <summary>
        /// 仪表参数
        /// </summary>
        public MeterParameter MeterPara { get; set; }

        /// <summary>
        /// Created in the constructor and opened by Connect; every instrument command in this class
        /// goes through it.
        /// </summary>
        private GPIBNetwork gpib = null;

        public MetPassiveZNB()
        {
            gpib = new GPIBNetwork();
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="address">IP</param>
        /// <param name="port">Port</param>
        /// <param name="other">Other info</param>
        /// <returns>return value</returns>
        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            // Only the address is used; port and other are ignored.
            if (!gpib.Open(address).isOK)
            { return new ReturnInfo(false, 903005, "trans0530"/*Can not connect meter. Please check the configuration.*/); }

            return new ReturnInfo(true);
        }

        /// <summary>
        /// dispose 
        /// </summary>
        /// <returns>return value</returns>
        public ReturnInfo Dispose()
        {
            return gpib.Close();
        }

        /// <summary>
        /// initialize meter
        /// </summary>
        /// <returns>return value</returns>
        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true);
        }

        public ReturnInfo InitTemplate(MeterParameter template)
        {
            try
            {
                // Stored first, so DataCapture can still read thetaMode if a later command in this
                // method throws.
                MeterPara = template;
                gpib.Control("*RST");
                // Waits for the reset to finish before reconfiguring; the reply is discarded.
                gpib.Collect<string>("*OPC?", out _);
                string trcName = "Trc1";

                //复位测试界面为默认
                gpib.Control("CALC:PAR:DEL '" + trcName + "'");
                gpib.Control("CALC:PAR:DEF '" + trcName + "'," + template.traceType);
                gpib.Control("CALC:PAR:SEL '" + trcName + "'");
                gpib.Control("DISP:WIND:STAT ON");
                gpib.Control("DISP:WIND:TRAC1:FEED '" + trcName + "'");
                // Selects 64-bit binary floats in swapped byte order, the layout that DataCapture
                // reads back as a double array.
                gpib.Control("FORM REAL,64");
                gpib.Control("FORM:BORD SWAP");

                
                if (template.thetaMode == EnumModeType.Softmode1)
                {
                    gpib.Control("TRIG:SOUR EXT");
                    gpib.Control("TRIG:LINK 'POIN'");
                    int index = 1;
                    //设定扫描模式为复数段扫描
                    gpib.Control("SEGM:INS:SEL DWEL");

                    // Defines one segment per theta step, frequency and polarization, numbered
                    // from 1. Example: thetaSum 2, three frequencies and polarNum 2 give segments
                    // 1 to 12.
                    for (int i = 0; i < template.thetaSum; i++)
                    {
                        for (int j = 0; j < template.freq.Count; j++)
                        {
                            for(int k=0; k<template.polarNum; k++)
                            {
                                // Start and stop are the same frequency with one point, so each
                                // segment measures a single point at template.power and
                                // template.iFBW.
                                gpib.Control(string.Format("SEGM{0}:DEF {1}MHZ,{2}MHZ,1,{3},0,0,{4}",
                                    index++, template.freq[j], template.freq[j],
                                    template.power, template.iFBW));
                            }
                        }
                    }

                    // Adds one more segment at the last frequency, so the example above ends with
                    // 13 segments. An empty freq list throws here, and the catch returns an error.
                    gpib.Control(string.Format("SEGM{0}:DEF {1}MHZ,{2}MHZ,1,{3},0,0,{4}",
                                    index++, template.freq[template.freq.Count-1], template.freq[template.freq.Count-1],
                                    template.power, template.iFBW));
                }
                else if(template.thetaMode == EnumModeType.Softmode2)
                {
                    // Continuous sweep is off, so each sweep in this mode starts from the INIT
                    // sent by Trigger.
                    gpib.Control("INIT:CONT OFF");
                    
                    int index = 1;
                    //设定扫描模式为复数段扫描
                    gpib.Control("SEGM:INS:SEL DWEL");
                    // One segment per frequency only; theta steps and polarizations are not
                    // repeated.
                    for (int i = 0; i < template.freq.Count; i++)
                    {
                        gpib.Control(string.Format("SEGM{0}:DEF {1}MHZ,{2}MHZ,1,{3},0,0,{4}",
                                index++, template.freq[i], template.freq[i],
                                template.power, template.iFBW));
                    }
                }

                // Applied in every mode. For a mode other than Softmode1 or Softmode2, no segment
                // has been defined before this point.
                gpib.Control("SWE:TYPE SEGM");
                gpib.Control("SYST:DISP:UPD OFF");

                return new ReturnInfo(true);
            }
            catch(Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }

        /// <summary>
        /// reset cursor
        /// </summary>
        /// <returns>return value</returns>
        public ReturnInfo ResetCursor()
        {
            try
            {
                // Switches the trigger source to manual and then back to external.
                gpib.Control("TRIG:SOUR MAN");
                gpib.Control("TRIG:SOUR EXT");

                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }

        /// <summary>
        /// do meter trigger
        /// </summary>
        /// <returns>return value</returns>
        public ReturnInfo Trigger()
        {
            try
            {
                // INIT starts a sweep and *OPC? waits for it to finish. A null reply is turned
                // into error 200001.
                gpib.Control("INIT");
                string returtStr;
                gpib.Collect<string>("*OPC?", out returtStr);
                if (returtStr == null)
                {
                    return new ReturnInfo(200001, "Setting the program pointer is not allowed in manual mode from a remote client.");
                }
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }

     
        /// <summary>
        /// capture data
        /// </summary>
        /// <typeparam name="T">data type</typeparam>
        /// <param name="testType">test mode</param>
        /// <param name="t">capture data</param>
        /// <returns>return value</returns>
        public ReturnInfo DataCapture<T>(EnumModeType testType, out T t)
        {
            t = default(T);
            // Only Softmode1 and Softmode2 are handled, and T must be exactly List<double>[]. Any
            // other case returns failure and leaves t at its default.
            if (testType == EnumModeType.Softmode2 || testType== EnumModeType.Softmode1)
            {
                if (!typeof(T).Equals(typeof(List<double>[])))
                { return new ReturnInfo(false); }

                List<double>[] resultArr = new List<double>[2];
                // Index 0 receives the real parts and index 1 the imaginary parts. The inner call
                // decides whether to trigger from MeterPara.thetaMode, not from testType.
                ReturnInfo ret = DataCapture<double>(out resultArr[0], out resultArr[1]);
                t = (T)(object)resultArr;
                return ret;
            }
            else
            {
                return new ReturnInfo(false);
            }
        }

        public ReturnInfo DataCapture<T>(out List<T> listReal, out List<T> listImag)
        {
            listReal = null;
            listImag = null;
            // Only double is accepted, because the casts through object below depend on it. Both
            // lists stay null on any failure.
            if (!typeof(T).Equals(typeof(double)))
            { return new ReturnInfo(100004, "only double type supported by Prober.list<T>."); }

            List<double> reallist = new List<double>();
            List<double> imaglist = new List<double>();
            try
            {
                double[] buffList = default(double[]);
                string strErrMsg = default;
                // MeterPara must have been set by InitTemplate; if it is null, the resulting
                // exception is caught and returned as an error.
                if (MeterPara.thetaMode == EnumModeType.Softmode2)
                {
                    ReturnInfo tn = Trigger();
                    if (!tn.isOK)
                    {
                        return tn;
                    }
                }
                // Fills buffList with the interleaved trace data. A false result returns the error
                // text under code 100004.
                var arrInfo = gpib.CollectBlockData<double>("CALC:DATA? SDATA", ref buffList, ref strErrMsg);
                if (arrInfo)
                {
                    // Values arrive as real and imaginary pairs: r0, i0, r1, i1 and so on. Six
                    // values give three points; the integer division drops an odd trailing value.
                    for (int i = 0; i < buffList.Length / 2; i++)
                    {
                        reallist.Add(buffList[i * 2]);
                        imaglist.Add(buffList[(i * 2) + 1]);
                    }
                    listReal = (List<T>)(object)(reallist);
                    listImag = (List<T>)(object)(imaglist);
                }
                else
                {
                    return new ReturnInfo(100004, strErrMsg);
                }
               
                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.ToString());
            }
        }
        public ReturnInfo SetMeterTestPara(EnumModeType testType, object obj)
        {
            // Ignores both arguments and always reports success.
            return new ReturnInfo(true);
        }
    }
}
