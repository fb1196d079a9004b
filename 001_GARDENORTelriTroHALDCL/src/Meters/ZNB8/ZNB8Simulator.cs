/*
 * Implements IMeterZNB8 with no instrument behind it. Connect and Dispose only flip ConnStandard,
 * and InitTemplate keeps the MeterParameter. DataCapture builds random real and imaginary lists
 * whose length follows that stored parameter, so InitTemplate has to run before any capture.
 * ResetCursor and Initialize do nothing and report success.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.ZNB8
{
    /// <summary>
    /// 矢量网络分析仪;simulator
    /// </summary>
    public class ZNB8Simulator : IMeterZNB8
    {
        public const string DeviceID = "d736f683b2de4d5cb6930bc96db";
        /// <summary>
        /// Set only by InitTemplate and null until then, so DataCapture throws
        /// NullReferenceException if it is called first.
        /// </summary>
        public MeterParameter meterParameter;

        public string GetDeviceID()
        {
            return DeviceID;
        }

        public ZNB8Simulator()
        {
        }

        public bool ConnStandard { get; set; }

        /// <summary>
        /// The address, port and other arguments are ignored, and the call always succeeds.
        /// </summary>
        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            ConnStandard = true;
            return new ReturnInfo(true);
        }

        public ReturnInfo Dispose()
        {
            ConnStandard = false;
            return new ReturnInfo(true);
        }

        public ReturnInfo InitTemplate(MeterParameter template)
        {
            meterParameter = template;
            return new ReturnInfo(true);
        }

        public ReturnInfo ResetCursor()
        {
            return new ReturnInfo(true);
        }

        /// <summary>
        /// T must be double, because the lists are built as List&lt;double&gt; and cast at the end;
        /// any other T throws InvalidCastException there. A thetaMode other than Multi or Single
        /// yields two empty lists.
        /// </summary>
        public ReturnInfo DataCapture<T>(out List<T> listReal, out List<T> listImag)
        {
            Random random = new Random();
            List<double> real = new List<double>();
            List<double> imag = new List<double>();
            double num = 0;
            if (meterParameter.thetaMode == EnumModeType.Multi)
            {
                for (int i = 0; i < meterParameter.thetaSum * meterParameter.polarNum * meterParameter.freq.Count; i++)
                {
                    // Random.Next(1, 1000) returns 1 to 999, so each value lies between 0.001 and
                    // 0.999 in steps of 0.001.
                    num = random.Next(1, 1000) / 1000.0;
                    real.Add(num);

                    num = random.Next(1, 1000) / 1000.0;
                    imag.Add(num);
                }

                // A trailing zero pair makes Multi output one point longer than the product. For
                // example, thetaSum 2, polarNum 2 and three frequencies give 12 random pairs plus
                // this one, 13 in all.
                real.Add(0);
                imag.Add(0);
            }
            else if (meterParameter.thetaMode == EnumModeType.Single)
            {
                for (int i = 0; i < meterParameter.freq.Count; i++)
                {
                    num = random.Next(1, 1000) / 1000.0;
                    real.Add(num);

                    num = random.Next(1, 1000) / 1000.0;
                    imag.Add(num);
                }
            }
            listReal = (List<T>)(object)real;
            listImag = (List<T>)(object)imag;

            return new ReturnInfo(true);
        }

        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true);
        }
    }
}
