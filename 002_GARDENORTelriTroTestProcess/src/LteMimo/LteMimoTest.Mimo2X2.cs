/*
 * Calibrates a 2×2 MIMO link by building a complex weighting matrix for the two inputs, and finds
 * pairs of matching robot positions whose IQ reports suit such a test. GetMatrix2X2 drives the
 * calibration. It sends single-input stimuli through ApplyInverseMatrix and reads both DUT
 * receiver powers to measure relative gains. It then sweeps the phase of input 1 to extract
 * relative phases, inverts and scales the resulting matrix, and rescales columns until
 * VerifyBalance2X2 reports a balance within threshold. VerifyIsolation2X2 supplies the final
 * isolation figure. Every measurement step changes the matrix currently applied to the hardware,
 * so the steps depend on running in this order.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    public partial class LteMimoTest : IDataAction, ITestCheck,
        IDataBaseProcess, ITestFunction, ITestInformation, ITest, ITestProcessCtrl {
        /// <summary>
        /// Loads two reachable-area tables from dbfile1 and dbfile2 and pairs entries whose
        /// positions match. It keeps pairs whose averaged IQ magnitude is near 0.5 and returns up
        /// to resultSum of them in result. On success the returned list is never empty: an empty
        /// selection returns failure code 200000. An exception returns failure with an empty list,
        /// while the earlier failure paths leave result null.
        /// </summary>
        public ReturnInfo GetPrimaryPosition2X2(string dbfile1, string dbfile2, double freq, int resultSum, out List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]> result)
        {
            try
            {
                List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]> AMs;

                Dictionary<Tuple<double, Polar, double, double>, IQResult> areaInfo1, areaInfo2;

                result = null;

                // Each table is fetched independently; a failure on either is returned unchanged,
                // with result still null.
                var ret = RobotMappingTable.SelectReachableArea(dbfile1, freq, out areaInfo1);
                if (!ret.isOK) return ret;
                ret = RobotMappingTable.SelectReachableArea(dbfile2, freq, out areaInfo2);
                if (!ret.isOK) return ret;

                List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]> keyValuePairs = new List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();
                var listArea1 = areaInfo1.ToList();

                var listArea2 = areaInfo2.ToList();

                // Both tables need at least one entry, because the next check reads the first key
                // of each.
                if (listArea1.Count == 0 || listArea2.Count == 0)
                {
                    var msg = $"GetPrimaryPosition2X2 robot location unreachable";
                    LogHelper.Test(LogLevel.Error, msg, LogDisplay.File);
                    return new ReturnInfo(false, 0, msg);
                }

                // Only the first entry of each table is compared for the Item1 frequency value,
                // not every entry.
                if(Utils.AllDifferent(listArea1.First().Key.Item1, listArea2.First().Key.Item1))
                {
                    var msg = $"GetPrimaryPosition2X2 passive report frequency inconsistency";
                    LogHelper.Test(LogLevel.Error, msg, LogDisplay.File);
                    return new ReturnInfo(false, 0, msg);
                }
                listArea1.ForEach(Mak =>
                {
                    // Theta is compared modulo 180, so angles 30 and 210 count as the same
                    // position. Phi, Item3 and Item4 must be exactly equal, so values that differ
                    // by any floating-point amount do not pair.
                    var ss = from a in listArea2
                             where PolarCoordinate.Of(a.Key.Item2).Theta % 180 == PolarCoordinate.Of(Mak.Key.Item2).Theta % 180
                             && PolarCoordinate.Of(a.Key.Item2).Phi == PolarCoordinate.Of(Mak.Key.Item2).Phi
                             && a.Key.Item3 == Mak.Key.Item3 //可能存在误差
                             && a.Key.Item4 == Mak.Key.Item4
                             select a;



                    // An entry is paired only when exactly one match exists in the second table.
                    // Entries with no match or several matches are dropped silently.
                    if (ss.Count() == 1)
                    {
                        var _ss = ss.First();

                        KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[] comb =
                            new KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[2] { Mak, _ss };

                        keyValuePairs.Add(comb);
                    }

                });

                AMs = new List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();
                try
                {
                    keyValuePairs.ForEach(ss =>
                    {
                        var ss1 = ss.Average(_ss => _ss.Value.I);
                        var ss2 = ss.Average(_ss => _ss.Value.Q);
                        var abse = new Complex(ss1, ss2).Magnitude;

                        // This keeps pairs whose magnitude lies strictly between 0.4 and 0.6; the
                        // 0.5 from the example above passes.
                        if (Math.Abs(abse - 0.5) < 0.1)
                        {
                            AMs.Add(ss);
                        }
                    });
                }
                catch (Exception error)
                {
                    // Any exception raised while averaging or filtering the pairs is reported as
                    // misaligned report data.
                    var msg = $"GetPrimaryPosition2X2: The report data is not aligned";
                    LogHelper.Test(LogLevel.Error, msg, LogDisplay.File);
                    LogHelper.Test(LogLevel.Error, error.Message, LogDisplay.Console);
                    return new ReturnInfo(false, 0, msg);
                }


                // The inner lambda ignores its own element, so each element of the pair yields the
                // same sum and the average equals that sum. The sort key is the total squared
                // distance between (-I, -Q) and (Item3, Item4) over both entries, with the
                // smallest first.
                AMs = AMs.OrderBy(o => o.Average(ss =>
                {
                    return o.Sum(_ss =>
                    {
                        var ss1 = -_ss.Value.I;
                        var ss2 = -_ss.Value.Q;
                        return Math.Pow(ss1 - _ss.Key.Item3, 2) + Math.Pow(ss2 - _ss.Key.Item4, 2);
                    });
                })).ToList();


                // This keeps the resultSum closest pairs, or all of them if fewer exist. A
                // resultSum of zero yields an empty list and therefore the not-found failure
                // below.
                AMs = AMs.GetRange(0, Math.Min(resultSum, AMs.Count));


                // The survivors are re-sorted by the summed distance of (Item3, Item4) from the
                // origin. The final order therefore follows position, not IQ fit.
                AMs = AMs.OrderBy(o => o.Average(ss =>
                {
                    return o.Sum(_ss =>
                    {
                        return Math.Sqrt(
                            Math.Pow(_ss.Key.Item3, 2) + Math.Pow(_ss.Key.Item4, 2)
                            );
                    });
                })).ToList();




                result = AMs;

                if(result.Count == 0)
                {
                    return new ReturnInfo(false, 200000, $"Not found primary position");
                }

                return new ReturnInfo();
            }
            catch (Exception e)
            {
                // The catch-all returns an empty list rather than null, unlike the early-return
                // failure paths.
                result = new List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();
                return new ReturnInfo(false, 0, e.Message);
            }
        }



        /// <summary>
        /// Applies ideal_im, reads one set of receiver powers in dB, and returns balance as
        /// Receiver[0] minus Receiver[1] in dB. balancePower is the dB value of the mean linear
        /// amplitude of the receivers, so the code assumes order 2. The isolation value from the
        /// DUT is read but not returned.
        /// </summary>
        private ReturnInfo VerifyBalance2X2(Complex[,] ideal_im, int order, int readReceiverPowerNum, out double balance,
            out double balancePower)
        {
            balance = 0;
            balancePower = 0;

            Complex[,] InverseMatrix = new Complex[order, order];

            var Receiver = new double[order];

            // The matrix must be on the hardware before the DUT read, since the read measures its
            // effect.
            var ret = ApplyInverseMatrix(ideal_im);
            if (!ret.isOK) return ret;

            double Isolation = 0;

            if (HAL.LAL.DeviceControl.FactoryDevice.Factory.GetDUT().GetActvData2X2(ref Receiver, ref Isolation).isOK)
            {
                balance = 0;
                balancePower = 0;
                // The powers are summed as linear amplitudes (factor 20) rather than in dB. For
                // example, -6 dB and -6 dB average back to -6 dB, not -12.
                for (int i = 0; i < order; i++)
                {
                    // 先将功率转为W
                    balancePower += Utils.LogToReal(Receiver[i], 20);
                }

                balance = Receiver[0] - Receiver[1];
                balancePower = Utils.RealToLog(balancePower / order, 20);


                return new ReturnInfo();
            }
            else
            {
                return new ReturnInfo(false, 0, "Verify balance error");
            }
        }

        /// <summary>
        /// Measures isolation once for each column of ideal_im by driving only that column. For
        /// column j, isols[j] is the smallest margin Receiver[j] minus Receiver[k] over all other
        /// receivers k.
        /// </summary>
        private ReturnInfo VerifyIsolation2X2(Complex[,] ideal_im, int order, int readReceiverPowerNum,
            out double[] isols)
        {
            ReturnInfo ret;
            Complex[,] InverseMatrix = new Complex[order, order];

            var Receiver = new double[order];

            isols = new double[order];

            // InverseMatrix starts all zero, and each pass fills one column and clears it
            // afterwards. As a result, exactly one column is active whenever ApplyInverseMatrix is
            // called.
            for (int j = 0; j < order; j++)
            {
                for (int i = 0; i < order; i++)
                    InverseMatrix[i, j] = ideal_im[i, j];

                ret = ApplyInverseMatrix(InverseMatrix);
                if (!ret.isOK) return new ReturnInfo(false, 0, "Verify Isolation error");

                double Tolerance = 0;

                // 读取DUT
                if (HAL.LAL.DeviceControl.FactoryDevice.Factory.GetDUT().GetActvData2X2(ref Receiver, ref Tolerance).isOK)
                {
                    // This starts at double.MaxValue so the first k that differs from j always
                    // sets the minimum. For example, with j = 0 and receivers at -10 and -40 dBm,
                    // the isolation is 30 dB.
                    double isolation = double.MaxValue;

                    for (int i = 0; i < order; i++) LogHelper.Test(LogLevel.Debug, $"Receiver {i} power:{Receiver[i]}dB");


                    for (int k = 0; k < order; k++)
                    {
                        if (j != k)
                        {
                            if (isolation > Receiver[j] - Receiver[k])
                            {
                                isolation = Receiver[j] - Receiver[k];
                                LogHelper.Test(LogLevel.Debug, $"Receiver[{j}] - Receiver[{k}] = {Receiver[j] - Receiver[k]}dBm");
                            }
                        }
                    }

                    isols[j] = isolation;

                    LogHelper.Test(LogLevel.Debug, $"Isolation:{isols[j]:0.##}dB");


                    // Clearing column j here keeps it from leaking into the next column's
                    // measurement. A failed read returns before clearing, so the partially filled
                    // matrix is simply discarded.
                    for (int i = 0; i < order; i++)
                        InverseMatrix[i, j] = Complex.Zero;
                }
                else
                {
                    return new ReturnInfo(false, 0, "DUT data error");
                }
            }

            return new ReturnInfo();
        }



        /// <summary>
        /// Computes the calibrated 2×2 inverse matrix. Step 1 measures gains, step 2 measures
        /// phases, then the code inverts, normalises, balances the columns and measures isolation.
        /// On any device failure it returns early with InverseMatrix possibly null, isolation NaN,
        /// and balance at whatever was last measured.
        /// </summary>
        private ReturnInfo GetMatrix2X2(double pwrThld, int phaseStepNum, int readReceiverPowerNum, out Complex[,] InverseMatrix, out double isolation,
            out double balance,
            out double balancePower)
        {
            const int order = 2;

            InverseMatrix = null;
            //定义基础变量
            Complex[,] Ax = new Complex[order, order];
            Complex[,] ideal_im = new Complex[order, order];
            Complex[,] ideal_m = new Complex[order, order];
            Complex[,] InverseMatrix2 = new Complex[order, order];

            isolation = double.NaN;

            double AngleStep = 1; // 角度步进值
            double AngleNum = phaseStepNum * AngleStep; //角度范围
            // Integer division gives the phase step in degrees. For example, 36 steps give 10°,
            // while a phaseStepNum that does not divide 360 leaves the sweep short of a full turn.
            int AngleStep2 = 360 / phaseStepNum;
            double cos = 0;
            double sin = 0;
            double[,] A = new double[order, order]; //各通道相对0通道增益比值，大小与方阵阶数相同
            double[,] omega = new double[order, order]; //各通道相对0通道相位差矩阵，大小与方阵阶数相同
            double[,] omega1 = new double[order, order]; //各通道相对0通道相位差矩阵，大小与方阵阶数相同
            double[] Receiver = new double[order];
            double[] Receivers = new double[order];
            double[,] rawData = new double[order, phaseStepNum]; //各通道测试差拍功率大小矩阵，仅存储信号差拍部分，大小与方阵阶数相同
            double[] Raw = new double[phaseStepNum];
            double maxValue_InverseMatrix = -10000; // 矩阵最大值
            double EstimatedTimeSpan = 13; // 每次数据读取时间
            double EstimatedTime = 13; // 总预估时间

            double Isolation = 0; // 隔离度


            balance = 0;
            balancePower = 0;


            // The measurement count is phaseStepNum rounds for each non-reference input plus one
            // per input in step 1. For example, phaseStepNum 36 gives (36 + 2) × 13 = 494 s, which
            // is logged as 8:14.
            EstimatedTime = (phaseStepNum * (order - 1) + order) * EstimatedTimeSpan; // 顺便来计算一下一共需要花的时间
            LogHelper.Test(LogLevel.Debug, "Now start the inverse matrix debugging!");
            LogHelper.Test(LogLevel.Debug, string.Format("This debugging needs to be measured {0} times, each time takes {1} seconds, so the total estimated time-consuming: {2}:{3}", phaseStepNum * (order - 1) + order, EstimatedTimeSpan, Math.Floor(EstimatedTime / 60), Math.Floor(EstimatedTime % 60)));



            // The meter is reconnected only when it reports not connected, and a failed reconnect
            // aborts the calibration.
            if (!HAL.LAL.DeviceControl.FactoryDevice.Factory.GetMeterUxm7515a().IsConnected().isOK)
            {
                var ret2 = HAL.LAL.DeviceControl.FactoryDevice.Factory.GetMeterUxm7515a().ReConnect(-10);
                if (!ret2.isOK) return ret2;
            }

            ReturnInfo ret;


            #region 第一步，获取各通道相对0号通道信号ak的值
            // Each input Num2 is driven alone through the first column with unit amplitude. The
            // resulting powers fill column Num2 of A, and the entry is reset to zero at the end so
            // the next input is measured alone.
            for (int Num2 = 0; Num2 < order; Num2++)
            {
                ideal_m[Num2, 0] = Complex.One;
                ret = ApplyInverseMatrix(ideal_m);
                if (!ret.isOK) return new ReturnInfo(false, 0, "Apply inverse matrix error in process 1");

                for (int j = 0; j < order; j++) Receivers[j] = 0;

                // Readings are averaged in the linear amplitude domain and converted back to dB
                // afterwards. readReceiverPowerNum must be positive, or the division below is by
                // zero.
                for (int Num = 0; Num < readReceiverPowerNum; Num++)
                {
                    double Isolation2 = 0;
                    if (HAL.LAL.DeviceControl.FactoryDevice.Factory.GetDUT().GetActvData2X2(ref Receiver, ref Isolation2).isOK)
                    {
                        for (int i = 0; i < order; i++)
                        {
                            Receivers[i] += Utils.LogToReal(Receiver[i], 20);
                            LogHelper.Test(LogLevel.Debug, $"Num[{Num}]:Receiver[{i}]: {Receiver[i]:0.##} dBm");
                        }
                    }
                    else
                    {
                        // On a failed read, ConnectDUT is called before returning; its result is
                        // not used. The phase sweep below returns without this call.
                        ret = ConnectDUT();
                        return new ReturnInfo(false, 0, "DUT data error");
                    }
                }


                for (int i = 0; i < order; i++)
                {
                    Receiver[i] = Utils.RealToLog(Receivers[i] / readReceiverPowerNum, 20);
                }

                for (int i = 0; i < order; i++)
                {
                    A[i, Num2] = Receiver[i];
                    LogHelper.Test(LogLevel.Debug, $"Receiver[{i}]: {Receiver[i]:0.##} dBm");
                    LogHelper.Test(LogLevel.Debug, $"Ak({i},{Num2}):10^({A[i, Num2]:0.##})/20");
                }

                ideal_m[Num2, 0] = Complex.Zero;
            }


            //归一化Ak矩阵
            for (int i = 0; i < order; i++)
            {
                for (int j = 0; j < order; j++)
                {
                    // Every entry is converted from dB to linear amplitude. A[0,0] is converted
                    // first and skipped, so the divisions that follow use its linear value. For
                    // example, -6 dB becomes 0.501 and -12 dB becomes 0.251, which normalises to
                    // about 0.5.
                    A[i, j] = Math.Pow(10, A[i, j] / 20);
                    if (i == 0 && j == 0)
                    {
                        continue;
                    }
                    else
                    {
                        A[i, j] = A[i, j] / A[0, 0];
                    }
                }
            }

            // A[0,0] is forced to exactly 1 as the gain reference for input 0.
            A[0, 0] = 1;
            #endregion
            // Input 0 stays on at unit amplitude during the whole phase sweep. It gives the
            // reference signal that each rotated input beats against.
            ideal_m[0, 0] = Complex.One;
            #region //第二步，输出uj，智能旋转，获取各通道相位差
            for (int Num2 = 1; Num2 < order; Num2++)
            {
                LogHelper.Test(LogLevel.Debug, string.Format("This is the {0}th rotation vector method, the remaining {1} times", Num2, order - 1 - Num2));

                for (int m = 0; m < phaseStepNum; m++)
                {
                    LogHelper.Test(LogLevel.Debug, $"CurrentPhase:{m * AngleStep2}");

                    cos = Math.Cos(Utils.DegreeToRadian(m * AngleStep2));
                    sin = Math.Sin(Utils.DegreeToRadian(m * AngleStep2));

                    // Input Num2 is driven with the unit phasor e^(i·m·AngleStep2°) while input 0
                    // is held fixed, so the receiver power traces a beat pattern across m.
                    ideal_m[Num2, 0] = new Complex(cos, sin); // 发移向量
                    //应用方阵逆
                    ret = ApplyInverseMatrix(ideal_m);
                    if (!ret.isOK) return new ReturnInfo(false, 0, "Apply inverse matrix error in process 1 get ak matrix");

                    for (int i = 0; i < order; i++) Receivers[i] = 0;

                    for (int Num = 0; Num < readReceiverPowerNum; Num++)
                    {
                        double Isolation2 = 0;
                        // 读取DUT
                        if (HAL.LAL.DeviceControl.FactoryDevice.Factory.GetDUT().GetActvData2X2(ref Receiver, ref Isolation2).isOK)
                        {
                            for (int i = 0; i < order; i++)
                            {
                                Receivers[i] += Utils.LogToReal(Receiver[i], 20);
                                LogHelper.Test(LogLevel.Debug, $"Num[{Num}]:Receiver[{i}]: {Receiver[i]:0.##} dBm");
                            }
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "DUT data error");
                        }
                    }


                    for (int i = 0; i < order; i++)
                    {
                        Receiver[i] = Utils.RealToLog(Receivers[i] / readReceiverPowerNum, 20);

                    }


                    for (int i = 0; i < order; i++)
                    {
                        LogHelper.Test(LogLevel.Debug, $"Receiver[{i}]: {Receiver[i]:0.##} dBm");
                        // The averaged dB reading is stored as linear amplitude, the same
                        // conversion used for A in step 1.
                        rawData[i, m] = Math.Pow(10, Receiver[i] / 20); // 记录差拍
                    }
                }


                //dft

                for (int i = 0; i < order; i++)
                {
                    for (int j = 0; j < phaseStepNum; j++)
                    {
                        Raw[j] = rawData[i, j];
                    }

                    // The phase of the beat pattern from Utils.GetPhaseFromDft is negated and kept
                    // in radians in omega1, which is the value used for the matrix. omega holds
                    // only a degree copy for logging.
                    omega1[i, Num2] = -Utils.GetPhaseFromDft(Raw, phaseStepNum);
                    omega[i, Num2] = Utils.RadianToDegree(omega1[i, Num2]);
                    LogHelper.Test(LogLevel.Debug, $"omega[{i}, {Num2}]:{omega[i, Num2]:0.##} deg");
                }

                // Each swept input is switched off before the next one, but ideal_m[0,0] stays at
                // one.
                ideal_m[Num2, 0] = Complex.Zero;
            }
            #endregion

            // Column 0 is real, because input 0 is the phase reference. Other columns combine gain
            // A[i,j] with phase omega1[i,j] as A·e^(iω).
            for (int i = 0; i < order; i++)
            {
                for (int j = 0; j < order; j++)
                {
                    if (j == 0)
                    {
                        InverseMatrix2[i, j] = A[i, j];
                    }
                    else
                    {
                        cos = Math.Cos(omega1[i, j]);
                        sin = Math.Sin(omega1[i, j]);
                        InverseMatrix2[i, j] = new Complex(A[i, j], 0) * new Complex(cos, sin);
                    }
                }
            }

            // The measured gain/phase matrix is inverted with Utils.Inverse to give the weighting
            // matrix.
            InverseMatrix = Utils.Inverse(InverseMatrix2);
            maxValue_InverseMatrix = -10000;
            // Every entry is divided by the largest magnitude, so the biggest weight becomes
            // exactly 1. For example, a peak magnitude of 2.5 scales every entry by 0.4.
            for (int i = 0; i < order; i++)
            {
                for (int j = 0; j < order; j++)
                {
                    if (maxValue_InverseMatrix < InverseMatrix[i, j].Magnitude)
                    {
                        maxValue_InverseMatrix = InverseMatrix[i, j].Magnitude;
                    }
                }
            }
            for (int i = 0; i < order; i++)
            {
                for (int j = 0; j < order; j++)
                {
                    InverseMatrix[i, j] /= maxValue_InverseMatrix;
                }
            }


            LogHelper.Test(LogLevel.Debug, "The ideal inverse matrix: ");
            for (int i = 0; i < order; i++)
            {
                for (int j = 0; j < order; j++)
                {
                    LogHelper.Test(LogLevel.Debug, $"[{i},{j}]: {InverseMatrix[i, j].Real} + i * {InverseMatrix[i, j].Imaginary}");
                }
            }



            #region //验证平衡度
            // The first balance check uses the freshly normalised matrix; the loop below runs only
            // when |balance| exceeds pwrThld.
            ret = VerifyBalance2X2(InverseMatrix, order, readReceiverPowerNum, out balance, out balancePower);

            if (!ret.isOK) return ret;
            #endregion

            // 反复调节到符合特定要求为止
            while (Math.Abs(balance) > pwrThld)
            {
                // Each pass scales one whole column by the linear ratio 10^(balance/20). For
                // example, balance +6 dB gives about 1.995, and column 0 is divided by it. The
                // loop ends only when a remeasured balance falls within pwrThld or a measurement
                // fails.
                for (int i = 0; i < order; i++)
                {
                    double x_in;
                    if (Utils.GE(Math.Pow(10, balance / 20), 1))
                    {
                        x_in = Math.Pow(10, balance / 20);
                        InverseMatrix[i, 0] /= x_in;
                    }
                    else
                    {
                        x_in = Math.Pow(10, balance / 20);
                        // For negative balance the ratio is below 1, so column 1 is multiplied by
                        // it. For example, -6 dB gives about 0.501. Both branches only shrink
                        // entries, so no magnitude rises above the normalised 1.
                        InverseMatrix[i, 1] *= x_in;
                    }
                }

                LogHelper.Test(LogLevel.Debug, "The ideal inverse matrix: ");
                for (int i = 0; i < order; i++)
                {
                    for (int j = 0; j < order; j++)
                    {
                        LogHelper.Test(LogLevel.Debug, $"[{i},{j}]: {InverseMatrix[i, j].Real} + i * {InverseMatrix[i, j].Imaginary}");
                    }
                }


                ret = VerifyBalance2X2(InverseMatrix, order, readReceiverPowerNum, out balance, out balancePower);
                if (!ret.isOK) return ret;
            }

            LogHelper.Test(LogLevel.Debug, "Inverse matrix debugging is complete!");

            // Isolation is measured with the final balanced matrix. The reported figure is the
            // worst (smallest) margin across both columns.
            ret = VerifyIsolation2X2(InverseMatrix, order, readReceiverPowerNum, out var isols);

            if (!ret.isOK) return ret;

            isolation = isols.Min();

            return new ReturnInfo();
        }



    }
}
