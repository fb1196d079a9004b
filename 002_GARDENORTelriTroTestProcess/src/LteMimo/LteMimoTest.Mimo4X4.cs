/*
 * Picks robot positions from four antenna mapping databases and measures and checks a 4x4 complex
 * path matrix on the DUT. GetPrimaryPosition4X4 crosses the reachable entries of four database
 * files at one frequency and keeps fully calibrated quadruples. It then filters them by frequency
 * and leading AMAM value and ranks them by balance and by how well AMAM and AMPM agree against the
 * global Ap and Pp curves. The matrix helpers build complex matrices indexed [output, input],
 * write ZeroComplex4x4 on the diagonal of any input or output without a nonzero path, and hand the
 * result to ApplyInverseMatrix. GetUEInfo4X4 drives one row at a time and averages DUT gain and
 * phase readings into real and imaginary parts. Verify4X4 drives each input, derives isolation
 * from the readings and always restores a fixed matrix at the end.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Numerics;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    /// <summary>
    /// FDD MIMO校准
    /// </summary>
    public partial class LteMimoTest : IDataAction, ITestCheck, IDataBaseProcess, ITestFunction
    {
        /// <summary>
        /// Returns at most resultSum quadruples of database entries, one per file in file order,
        /// best first; on success the list is never empty. Work grows with the product of the four
        /// list sizes, since every combination is visited.
        /// </summary>
        public ReturnInfo GetPrimaryPosition4X4(string dbfile1, string dbfile2, string dbfile3, string dbfile4, double freq, int resultSum, out List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]> result)
        {
            try
            {
                // result stays null on every early failure return below; only the outer catch
                // replaces it with an empty list.
                result = null;

                #region DB Info Query

                // Each file is queried at the same frequency; the first failure is returned
                // unchanged and the remaining files are not queried.
                var retInfo = RobotMappingTable.SelectReachableArea(dbfile1, freq, out var areaInfo1);
                if (!retInfo.isOK) return retInfo;

                retInfo = RobotMappingTable.SelectReachableArea(dbfile2, freq, out var areaInfo2);
                if (!retInfo.isOK) return retInfo;

                retInfo = RobotMappingTable.SelectReachableArea(dbfile3, freq, out var areaInfo3);
                if (!retInfo.isOK) return retInfo;

                retInfo = RobotMappingTable.SelectReachableArea(dbfile4, freq, out var areaInfo4);
                if (!retInfo.isOK) return retInfo;

                #endregion

                var Locations = new Dictionary<decimal, KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();

                var listArea1 = areaInfo1.ToList();
                var listArea2 = areaInfo2.ToList();
                var listArea3 = areaInfo3.ToList();
                var listArea4 = areaInfo4.ToList();

                // Any empty area would make the cross product empty, so it is rejected up front;
                // this also keeps the First() calls below from throwing.
                if (listArea1.Count == 0 || listArea2.Count == 0 || listArea3.Count == 0 || listArea4.Count == 0)
                {
                    string str = "GetPrimaryPosition4X4 robot location unreachable";
                    LogHelper.Test(LogLevel.Error, str, LogDisplay.FileConsole);
                    return new ReturnInfo(false, 0, str, new object[0]);
                }

                // Only the first entry of each list is compared here; the frequency of each
                // combination is checked again against freq after pairing.
                if (Utils.AllDifferent(new double[4]
                {
                    listArea1.First().Key.Item1,
                    listArea2.First().Key.Item1,
                    listArea3.First().Key.Item1,
                    listArea4.First().Key.Item1
                }))
                {
                    string str = "GetPrimaryPosition4X4 passive report frequency inconsistency";
                    LogHelper.Test(LogLevel.Error, str, LogDisplay.FileConsole);
                    return new ReturnInfo(false, 0, str, new object[0]);
                }

                // vs and vs1 are scratch buffers shared by the lambdas below and overwritten on
                // every iteration; vs1[i] holds Rho and Theta of the position from file i+1. Reuse
                // works because List.ForEach runs the lambdas one after another.
                var vs = new double[4];
                var vs1 = new double[4][];
                for (int idx = 0; idx < 4; ++idx)
                {
                    vs1[idx] = new double[2];
                }
                listArea1.ForEach(
                    area1 =>
                    {
                        listArea2.ForEach(
                            area2 =>
                            {
                                // Slots 0 and 1 are filled at the second nesting level, before the
                                // inner loops, so they stay valid for every area3 and area4
                                // visited under this pair.
                                vs1[0][0] = PolarCoordinate.Of(area1.Key.Item2).Rho; vs1[0][1] = PolarCoordinate.Of(area1.Key.Item2).Theta;
                                vs1[1][0] = PolarCoordinate.Of(area2.Key.Item2).Rho; vs1[1][1] = PolarCoordinate.Of(area2.Key.Item2).Theta;

                                listArea3.ForEach(
                                    area3 =>
                                    {
                                        vs1[2][0] = PolarCoordinate.Of(area3.Key.Item2).Rho; vs1[2][1] = PolarCoordinate.Of(area3.Key.Item2).Theta;

                                        listArea4.ForEach(
                                            area4 =>
                                            {
                                                vs1[3][0] = PolarCoordinate.Of(area4.Key.Item2).Rho; vs1[3][1] = PolarCoordinate.Of(area4.Key.Item2).Theta;
                                                // Only quadruples whose four entries all report the
                                                // CalibrationSucceeded status, compared as strings,
                                                // are considered.
                                                if (((string)area1.Value.CalStatus == CalData_Result.CalibrationSucceeded.ToString()) &&
                                                    ((string)area2.Value.CalStatus == CalData_Result.CalibrationSucceeded.ToString()) &&
                                                    ((string)area3.Value.CalStatus == CalData_Result.CalibrationSucceeded.ToString()) &&
                                                    ((string)area4.Value.CalStatus == CalData_Result.CalibrationSucceeded.ToString()))
                                                {
                                                    // p_key is position 2 relative to position 1, and
                                                    // p_value is position 4 relative to position 3; the
                                                    // key below is the rounded difference of these two.
                                                    var p_key = new PolarCoordinate(vs1[1][0], vs1[1][1], true) - new PolarCoordinate(vs1[0][0], vs1[0][1], true);
                                                    var p_value = new PolarCoordinate(vs1[3][0], vs1[3][1], true) - new PolarCoordinate(vs1[2][0], vs1[2][1], true);

                                                    // Rounding to two decimals (Math.Round defaults to
                                                    // round-half-to-even) groups near-identical
                                                    // differences: 0.123 and 0.118 both give 0.12.
                                                    // Within a group only the last quadruple in loop
                                                    // order is kept, because the indexer overwrites the
                                                    // earlier entry.
                                                    var p_key_value = new decimal(Math.Round(p_key - p_value, 2));

                                                    if (Locations.ContainsKey(p_key_value))
                                                        Locations[p_key_value] = new KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[4]
                                                        {area1, area2, area3, area4};
                                                    else
                                                        Locations.Add(p_key_value, new KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[4]
                                                        {area1, area2, area3, area4});
                                                }
                                            }
                                            );
                                    }
                                    );
                            }
                            );
                    }
                    );

                var combinations = Locations.Values.ToList();
                var AMs = new List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();

                // Any exception in this filter, for example First() on an empty AMAM list, aborts
                // the whole search with the alignment error rather than skipping the offending
                // quadruple.
                try
                {
                    combinations.ForEach(
                        (AT) =>
                        {
                            // The first AMAM X of each path is truncated toward zero, so 12.9 and
                            // 12.1 both become 12 before the AllDifferent test.
                            vs[0] = (int)AT[0].Value.AMAM.First().X;
                            vs[1] = (int)AT[1].Value.AMAM.First().X;
                            vs[2] = (int)AT[2].Value.AMAM.First().X;
                            vs[3] = (int)AT[3].Value.AMAM.First().X;
                            // A quadruple is kept only when all four frequencies equal freq
                            // exactly and Utils.AllDifferent returns false for the four truncated
                            // values.
                            if (!(new double[4] { AT[0].Key.Item1, AT[1].Key.Item1, AT[2].Key.Item1, AT[3].Key.Item1 }.Any(d => !d.Equals(freq)) ||
                            Utils.AllDifferent(vs)
                            )) AMs.Add(AT);
                        });
                }
                catch (Exception e)
                {
                    string str = "GetPrimaryPosition4X4: The report data is not aligned";
                    LogHelper.Test(LogLevel.Error, str, LogDisplay.FileConsole);
                    LogHelper.Test(LogLevel.Error, e.Message, LogDisplay.File);
                    return new ReturnInfo(false, 0, str, new object[0]);
                }

                if (AMs.Count == 0)
                {
                    // The same status code is returned if ranking later leaves no result.
                    return new ReturnInfo(false, 0x30d40, "Not found valid data, try to use different antenna files");
                }

                // The first ranking looks only at the first path's CalData, which must be a
                // Polarspace_3P; otherwise the cast throws and the outer catch returns. Candidates
                // are sorted by ascending mean of squared Balance Rho, and the best 20 are kept.
                AMs = AMs.OrderBy((Item) => ((Polarspace_3P)((IQResult)Item[0].Value).CalData).Balance.Average(P => Math.Pow(P.Rho, 2)
                )).ToList();

                AMs = AMs.GetRange(0, Math.Min(20, AMs.Count));

                // The second ranking scores each quadruple by the average, over its four paths, of
                // the absolute gap between the mean AMAM curve index and the mean AMPM curve
                // index, smaller first. OrderBy is stable, so ties keep the balance order.
                AMs = AMs.OrderBy((Item) => Item.Average((GARDENORPath) =>
                {
                    var Cnt = GARDENORPath.Value.AMAM.Count;

                    var Polars = GARDENORPath.Value.AMPM.Select((P) => new PolarCoordinate(P.X, P.Y, true));


                    // AMAls shifts each AMAM X by a running sum of truncated deviations from the
                    // mean. For X = 10.6, 20, 30.4 the mean is 20.33, the truncated deviations are
                    // -9, 0, 10, the running sum is -9, -9, 1, and AMAls is 1.6, 11, 31.4. ToList
                    // forces the Select, so SumAm ends at the total, here 1, which DAp uses.
                    decimal ASum = GARDENORPath.Value.AMAM.Select((A) => (decimal)A.X).Sum(), SumAm = 0;
                    var AMAls = GARDENORPath.Value.AMAM.Select((A) => (decimal)A.X + (SumAm += (int)((decimal)A.X - ASum / Cnt))).ToList();


                    // The window is widened to multiples of ten: a minimum of 1.6 gives MinAx 0
                    // and a maximum of 31.4 gives MaxAx 40; a maximum already on a multiple, such
                    // as 30, still moves up to 40.
                    var MinAx = (int)AMAls.Min(); MinAx -= MinAx % 10;
                    var MaxAx = ((int)AMAls.Max()); MaxAx = MaxAx - MaxAx % 10 + 10;

                    // DAp holds the in-window Ap curve X values, truncated and shifted by the same
                    // SumAm as AMAls; DPp holds the in-window Pp curve X values, truncated and
                    // unshifted.
                    List<int> DAp = GlobalCalibration.Ap_Curve.Where((AP) => AP.X <= MaxAx && AP.X >= MinAx).Select((A) => (int)A.X + (int)SumAm).ToList(),
                    DPp = GlobalCalibration.Pp_Curve.Where((AP) => AP.X <= MaxAx && AP.X >= MinAx).Select((A) => (int)A.X).ToList();

                    // Intersect keeps only the AMAls values that equal a DAp integer exactly and
                    // drops duplicates, so a fractional entry such as 1.6 falls out. AMPM points
                    // survive when their truncated Rho appears in DPp.
                    AMAls = AMAls.Intersect(DAp.Select((D) => (decimal)D)).ToList();
                    Polars = Polars.Where((P) => DPp.Contains((int)P.Rho));

                    // Each surviving value is replaced by its position in the filtered curve list
                    // (IndexOf finds the first match), so the score compares positions along the
                    // curves rather than raw values.
                    var Sum = AMAls.Sum((I) => DAp.IndexOf((int)I));

                    var PSum = Polars.Sum((P) => DPp.IndexOf((int)P.Rho));

                    return Math.Abs((Sum * 1.0 / AMAls.Count) - (PSum * 1.0 / Polars.Count()));
                })).ToList();

                // A negative resultSum makes GetRange throw, which the outer catch turns into a
                // failure with an empty list; a resultSum of 0 leads to the 'Not found primary
                // position' failure below.
                AMs = AMs.GetRange(0, Math.Min(resultSum, AMs.Count));

                result = AMs;

                if (result.Count == 0)
                {
                    return new ReturnInfo(false, 0x30d40, "Not found primary position");
                }

                return new ReturnInfo(true, 0, null, new object[0]);
            }
            catch (Exception ex)
            {
                result = new List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        /// <summary>
        /// Builds a 4x4 matrix from up to 16 values in row-major order: value k goes to row k / 4
        /// and column k % 4, and missing values become zero. idxRow and idxColumn are bit masks of
        /// the rows and columns holding any entry that Utils.NE reports as nonzero. A column with
        /// none gets ZeroComplex4x4 on its diagonal, then each such row does too; a cell set in the
        /// column pass is not recorded in idxRow, so it may be written again. Example: values only
        /// at 0, 4, 8 and 12 fill column 0, so diagonals 1 to 3 get ZeroComplex4x4.
        /// </summary>
        private Complex[,] BuildInverseMatrix_4x4(params Complex[] row1st)
        {
            int idxRow = 0;
            int idxColumn = 0;
            int fstIdx = 0;

            Complex[,] full_matrix = new Complex[4, 4];
            for (int corInputIdx = 0; corInputIdx < 4; corInputIdx++)
            {
                for (int corOutputIdx = 0; corOutputIdx < 4; corOutputIdx++)
                {
                    fstIdx = corOutputIdx * 4 + corInputIdx;
                    full_matrix[corOutputIdx, corInputIdx] = fstIdx < row1st.Length ? row1st[fstIdx] : Complex.Zero;

                    if (Utils.NE(full_matrix[corOutputIdx, corInputIdx].Real, 0d) || Utils.NE(full_matrix[corOutputIdx, corInputIdx].Imaginary, 0d))
                    {
                        idxRow |= 1 << corOutputIdx;
                        idxColumn |= 1 << corInputIdx;
                    }
                }

                // single input does not have an path, input to output isolated
                if ((idxColumn & (1 << corInputIdx)) == 0)
                    full_matrix[corInputIdx, corInputIdx] = ZeroComplex4x4;
            }

            // Exist lower input power or input isolated
            for (int corOutputIdx = 0; corOutputIdx < 4; corOutputIdx++)
                if ((idxRow & (1 << corOutputIdx)) == 0)
                    full_matrix[corOutputIdx, corOutputIdx] = ZeroComplex4x4;

            return full_matrix;
        }

        /// <summary>
        /// Measures a 4x4 complex matrix one input at a time, taking readReceiverPowerNum DUT
        /// readings spaced by DoBusyWait(50) after EatData. Each output's gains, converted with
        /// LogToReal using 20, are averaged, and the phases are averaged with Avg_Cir. Each pair
        /// becomes reals[output, input] and imags[output, input], the layout Merge_4x4 reads. A
        /// readReceiverPowerNum of zero makes Average throw, which the catch reports as a DUT data
        /// error.
        /// </summary>
        private ReturnInfo GetUEInfo4X4(Complex[,] im, int readReceiverPowerNum, out double[,] reals, out double[,] imags)
        {
            reals = new double[4, 4];
            imags = new double[4, 4];

            ReturnInfo retInfo = null;

            try
            {
                for (int corInput = 0; corInput < 4; corInput++)
                {
                    bool[,] switchOn;
                    double[][] arrPower;
                    double[][] arrPhase;
                    double[] Gains = null;
                    double[] Phases = null;

                    switchOn = new bool[4, 4];
                    arrPower = new double[4][];
                    arrPhase = new double[4][];
                    for (int i = 0; i < 4; i++)
                    {
                        arrPower[i] = new double[readReceiverPowerNum];
                        arrPhase[i] = new double[readReceiverPowerNum];
                        // Only row corInput of the switch matrix is enabled, so SetTxPath passes
                        // through im[corInput, *] and isolates the other rows.
                        switchOn[corInput, i] = true;
                    }

                    retInfo = SetTxPath(im, switchOn);
                    if (!retInfo.isOK)
                    {
                        reals = null;
                        imags = null;
                        return new ReturnInfo(false, 0, "DUT data error:set tx path error");
                    }

                    EatData();
                    for (int dataIdx = 0; dataIdx < readReceiverPowerNum; dataIdx++)
                    {
                        CommonFunction.DoBusyWait(50);

                        if (FactoryDevice.Factory.GetDUT().GetActvData4X4(out Gains, out Phases).isOK)
                        {
                            LogHelper.Test(LogLevel.Debug, $"G0:{Gains[0]:F3},P0:{Phases[0]:F3},G1:{Gains[1]:F3},P1:{Phases[1]:F3},G2:{Gains[2]:F3},P2:{Phases[2]:F3},G3:{Gains[3]:F3},P3:{Phases[3]:F3}",
                                LogDisplay.FileConsole);

                            for (int corOutput = 0; corOutput < 4; corOutput++)
                            {
                                arrPower[corOutput][dataIdx] = Utils.LogToReal(Gains[corOutput], 20d);
                                arrPhase[corOutput][dataIdx] = Phases[corOutput];
                            }
                        }
                        else
                        {
                            // On this path reals and imags keep the values already measured
                            // instead of being set to null, so callers must check the returned
                            // status.
                            retInfo = new ReturnInfo(false, 0, "DUT data error");
                            return retInfo;
                        }
                    }

                    for (int corOutput = 0; corOutput < 4; corOutput++)
                    {
                        var avgPower = arrPower[corOutput].Average();
                        // The phase average in degrees is converted to radians for Cos and Sin,
                        // turning average magnitude and phase into a complex value.
                        var avgPhase = Utils.Avg_Cir(arrPhase[corOutput]);
                        var phaseRad = Utils.DegreeToRadian(avgPhase);

                        reals[corOutput, corInput] = avgPower * Math.Cos(phaseRad);
                        imags[corOutput, corInput] = avgPower * Math.Sin(phaseRad);
                    }
                }
            }
            catch (Exception ex)
            {
                reals = null;
                imags = null;
                return new ReturnInfo(false, 0, $"DUT data error:{ex.Message}");
            }

            return new ReturnInfo(true, 0, null, new object[0]);
        }

        /// <summary>
        /// Copies the cells of im whose switchmatrix flag is set and zeroes the rest; a row with no
        /// flag set gets ZeroComplex4x4 on its diagonal. The masked matrix is passed to
        /// ApplyInverseMatrix and its result returned; mismatched dimensions fail before anything
        /// is applied.
        /// </summary>
        private ReturnInfo SetTxPath(Complex[,] im, bool[,] switchmatrix)
        {
            if (im.GetLength(0) == switchmatrix.GetLength(0) && im.GetLength(1) == switchmatrix.GetLength(1))
            {
                int row = im.GetLength(0);
                int column = im.GetLength(1);
                Complex[,] full_matrix = new Complex[row, column];

                for (int corInput = 0; corInput < row; corInput++)
                {
                    bool flg = true;
                    for (int outputPortIdx = 0; outputPortIdx < column; outputPortIdx++)
                    {
                        if (switchmatrix[corInput, outputPortIdx])
                        {
                            full_matrix[corInput, outputPortIdx] = im[corInput, outputPortIdx];
                            flg = false;
                        }
                        else
                        {
                            full_matrix[corInput, outputPortIdx] = Complex.Zero;
                        }
                    }

                    // single input does not have an path, input to output isolated
                    if (flg)
                        full_matrix[corInput, corInput] = ZeroComplex4x4;
                }

                return ApplyInverseMatrix(full_matrix);
            }
            else
            {
                return new ReturnInfo(false, 0, "switchmatrix error");
            }
        }

        /// <summary>
        /// Splits a complex matrix into its real and imaginary parts cell by cell. It reads indices
        /// 0 to 3 in both dimensions, so a smaller matrix throws; otherwise it always reports
        /// success.
        /// </summary>
        private ReturnInfo Split_4x4(Complex[,] matrix, out double[,] rm, out double[,] vm)
        {
            rm = new double[4, 4];
            vm = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    rm[i, j] = matrix[i, j].Real;
                    vm[i, j] = matrix[i, j].Imaginary;
                }
            }
            return new ReturnInfo(true, 0, null, new object[0]);
        }

        /// <summary>
        /// Reverses Split_4x4 for matrices laid out [output, input], then applies the same
        /// empty-column and empty-row diagonal marking as BuildInverseMatrix_4x4. A matrix measured
        /// by GetUEInfo4X4 with a dead input or output therefore comes back with ZeroComplex4x4 on
        /// that diagonal. Always reports success.
        /// </summary>
        private ReturnInfo Merge_4x4(double[,] reals, double[,] imags, out Complex[,] im)
        {
            int idxRow = 0;
            int idxColumn = 0;

            Complex[,] matrix = new Complex[4, 4];
            for (int inputPortIdx = 0; inputPortIdx < 4; inputPortIdx++)
            {
                for (int outputPortIdx = 0; outputPortIdx < 4; outputPortIdx++)
                {
                    matrix[outputPortIdx, inputPortIdx] = new Complex(reals[outputPortIdx, inputPortIdx], imags[outputPortIdx, inputPortIdx]);

                    if (Utils.NE(reals[outputPortIdx, inputPortIdx], 0d) || Utils.NE(imags[outputPortIdx, inputPortIdx], 0d))
                    {
                        idxRow |= 1 << outputPortIdx;
                        idxColumn |= 1 << inputPortIdx;
                    }
                }

                // single input does not have an path, input to output isolated
                if ((idxColumn & (1 << inputPortIdx)) == 0)
                    matrix[inputPortIdx, inputPortIdx] = ZeroComplex4x4;
            }

            // Exist lower input power or input isolated
            for (int outputPortIdx = 0; outputPortIdx < 4; outputPortIdx++)
                if ((idxRow & (1 << outputPortIdx)) == 0)
                    matrix[outputPortIdx, outputPortIdx] = ZeroComplex4x4;

            im = matrix;
            return new ReturnInfo(true, 0, null, new object[0]);
        }

        /// <summary>
        /// Checks a matrix by driving each input in turn and measuring leakage to the other
        /// outputs. Readings are averaged after LogToReal with 10 and turned back with RealToLog.
        /// Each of the other three outputs gives one sample, twelve in all. The finally block
        /// reapplies a matrix with ones in column 0 on every exit, including exceptions and early
        /// returns, and its status is ignored.
        /// </summary>
        private ReturnInfo Verify4X4(Complex[,] im, int readReceiverPowerNum, out double isolation)
        {
            isolation = double.NaN;
            try
            {
                Complex[] row1st = new Complex[16];

                List<double> isoSample = new List<double>(16);
                double iso = 0d;
                double[] refPower = new double[4];

                double[] Gains = null, Phases = null;
                double[][] arrPower = new double[4][];
                for (int i = 0; i < 4; i++)
                {
                    arrPower[i] = new double[readReceiverPowerNum];
                }

                for (int corInput = 0; corInput < 4; corInput++)
                {
                    // Indices 0, 4, 8 and 12 start each row, so row1st[i] = im[i / 4, corInput]
                    // puts the input's column of im into column 0; every other value stays zero.
                    for (int i = 0; i < row1st.Length; i++)
                    {
                        if (i % 4 == 0)
                            row1st[i] = im[i / 4, corInput];
                        else
                            row1st[i] = Complex.Zero;
                    }

                    // The status of ApplyInverseMatrix is not checked here; readings start right
                    // after.
                    ApplyInverseMatrix(BuildInverseMatrix_4x4(row1st));

                    EatData();
                    for (int dataIdx = 0; dataIdx < readReceiverPowerNum; dataIdx++)
                    {
                        CommonFunction.DoBusyWait(50);

                        if (FactoryDevice.Factory.GetDUT().GetActvData4X4(out Gains, out Phases).isOK)
                        {
                            LogHelper.Test(LogLevel.Debug, $"G0:{Gains[0]:F3},P0:{Phases[0]:F3},G1:{Gains[1]:F3},P1:{Phases[1]:F3},G2:{Gains[2]:F3},P2:{Phases[2]:F3},G3:{Gains[3]:F3},P3:{Phases[3]:F3}",
                                LogDisplay.FileConsole);

                            for (int corOutput = 0; corOutput < 4; corOutput++)
                            {
                                arrPower[corOutput][dataIdx] = Utils.LogToReal(Gains[corOutput], 10d);
                            }
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "DUT data error");
                        }
                    }

                    refPower[0] = Utils.RealToLog(arrPower[0].Average(), 10d);
                    refPower[1] = Utils.RealToLog(arrPower[1].Average(), 10d);
                    refPower[2] = Utils.RealToLog(arrPower[2].Average(), 10d);
                    refPower[3] = Utils.RealToLog(arrPower[3].Average(), 10d);
                    for (int sidx = 0; sidx < 4; sidx++)
                    {
                        if (arrPower[sidx].Length == 0)
                            return null;

                        if (sidx != corInput)
                        {
                            // The sample is the driven output's level minus another output's
                            // level, so a larger value means that output is weaker relative to
                            // output corInput.
                            iso = refPower[corInput] - refPower[sidx];
                            isoSample.Add(iso);
                            LogHelper.Test(LogLevel.Debug, $"Isolation {corInput}-{sidx}: {iso:F3}",
                                LogDisplay.FileConsole);
                        }
                    }
                }

                // The average is taken on the LogToReal values of the samples and converted back,
                // so it differs from the arithmetic mean of the twelve samples; the minimum is
                // only logged. isolation stays NaN on any failure before this line.
                isolation = Utils.RealToLog(isoSample.Average(_iso => Utils.LogToReal(_iso, 10d)), 10d);
                LogHelper.Test(LogLevel.Debug, $"Isolation Min: {isoSample.Min():F3}",
                    LogDisplay.FileConsole);
                LogHelper.Test(LogLevel.Debug, $"Isolation Avg: {isolation:F3}", LogDisplay.FileConsole);

                return new ReturnInfo(true, 0, null, new object[0]);
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
            finally
            {
                ApplyInverseMatrix(BuildInverseMatrix_4x4(
                    1, 0, 0, 0,
                    1, 0, 0, 0,
                    1, 0, 0, 0,
                    1, 0, 0, 0
                    ));
            }
        }
    }
}
