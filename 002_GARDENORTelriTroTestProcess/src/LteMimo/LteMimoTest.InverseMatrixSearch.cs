/*
 * Searches for and verifies a 4x4 complex correction matrix from device measurements, and runs a
 * throughput sweep that steps output power down. GetMatrix4X4 measures per-port gain and phase
 * under an identity matrix and merges them into a complex matrix. It then has an external routine
 * choose port pairs, and calls RotationPhase4X4 on those pairs to record received power while one
 * matrix entry turns in fixed phase steps. The recorded grids go to the vector-rotation routine,
 * which returns the matrix that Verify4X4 scores for isolation. GetInverseMatrix tries candidate
 * positions in order until the isolation target is met and leaves the winning matrix in the rtsIM
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using System.Numerics;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using System.IO;
using static GARDENOR.TelriTro.HAL.Interface.Common.CommonFunction;
using ReturnInfo = GARDENOR.TelriTro.HAL.Interface.Common.ReturnInfo;
using TestStatusType = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;
using static GARDENOR.TelriTro.Algorithm.MatlabFunction.MatlabMimoFunction;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    public partial class LteMimoTest : IDataAction, ITestCheck, IDataBaseProcess, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        /// <summary>
        /// For each row of col2col, a pair of matrix indices, fills one 8x4 grid mYv[mYv_Count] and
        /// then advances mYv_Count. Grid rows 0 and 1 hold power with only the second and then only
        /// the first index enabled. Rows 2 onward hold one row per phase step with both indices
        /// enabled. Since the grid has 8 rows, phaseStepNum must be at most 6; for example
        /// 60-degree steps give 6 and fill rows 2..7. The caller's mYv must have room for one grid
        /// per col2col row.
        /// </summary>
        private ReturnInfo RotationPhase4X4(List<int> rows, int[,] col2col, double[,] a_Mag, int phaseStepNum, int readReceiverPowerNum, ref double[][,] mYv, ref int mYv_Count)
        {
            // The log reads three col2col rows, so col2col must have at least three rows even
            // though the loop uses GetLength(0).
            LogHelper.Test(LogLevel.DEBUG, string.Format("col2col:[({0},{1}),({2},{3}),({4},{5})]", col2col[0, 0], col2col[0, 1], col2col[1, 0], col2col[1, 1], col2col[2, 0], col2col[2, 1]));

            var temp_1 = Complex.One;
            var temp_0 = Complex.Zero;
            int[] array = { 0, 1, 2, 3 };
            int curG, i;
            bool[,] t = null;
            double phaseStep = 360.0 / phaseStepNum;
            // Identity coefficients, applied before the first sub-field and reapplied after each
            // one, so every sub-field starts from the same device state.
            var imOld = BuildInverseMatrix_4x4(new Complex[] { temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0 });
            ApplyInverseMatrix(imOld);
            for (int subFieldIndex = 0; subFieldIndex < col2col.GetLength(0); subFieldIndex++)//分场循环
            {
                var vG = new List<double>(2);
                var v_g0 = new List<double>(4);
                var v_g1 = new List<double>(4);

                int j = 0;

                while (j < rows.Count)
                {
                    // Averages the gain of each of the two selected columns over the given rows,
                    // converting each magnitude with factor 20 first.
                    v_g0.Add(Utils.RealToLog(a_Mag[rows[j], col2col[subFieldIndex, 0]], 20));
                    v_g1.Add(Utils.RealToLog(a_Mag[rows[j], col2col[subFieldIndex, 1]], 20));
                    j++;
                }
                vG.AddRange(new double[] { v_g0.Average(), v_g1.Average() });
                LogHelper.Test(LogLevel.DEBUG, string.Format("before YG: {0}, {1}", vG[0], vG[1]));
                var vGDif = vG[0] - vG[1];
                var tempInverseMatrix = BuildInverseMatrix_4x4(new Complex[] { temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0 });
                // Pairs within 1 of each other are both driven at unity. Otherwise the stronger
                // column's entry is attenuated by the difference so the two start balanced. For
                // example, averages of -10 and -13 give a difference of 3, so the first index gets
                // LogToReal(-3, 20) and the second gets one. Only column 0 of the temporary matrix
                // is changed; the rows are the col2col indices.
                if (Math.Abs(vGDif) > 1)
                {
                    if (vG[0] > vG[1])
                    {
                        tempInverseMatrix[col2col[subFieldIndex, 0], 0] = new Complex(Utils.LogToReal(-Math.Abs(vGDif), 20), 0);
                        tempInverseMatrix[col2col[subFieldIndex, 1], 0] = temp_1;
                    }
                    else
                    {
                        tempInverseMatrix[col2col[subFieldIndex, 0], 0] = temp_1;
                        tempInverseMatrix[col2col[subFieldIndex, 1], 0] = new Complex(Utils.LogToReal(-Math.Abs(vGDif), 20), 0);
                    }
                }
                else
                {
                    tempInverseMatrix[col2col[subFieldIndex, 0], 0] = temp_1;
                    tempInverseMatrix[col2col[subFieldIndex, 1], 0] = temp_1;
                }
                mYv[mYv_Count] = new double[8, 4];
                i = 0;
                var phasePower = new double[4][];
                // curG runs 1 then 0, so grid row 0 is the second index alone and row 1 is the
                // first index alone. i carries on past these two rows into the phase steps.
                for (curG = 1; curG >= 0; curG--)
                {
                    t = new bool[4, 4];
                    for (int Tx = 0; Tx < 4; Tx++)
                    {
                        // The mask enables the selected matrix row across all four columns.
                        t[col2col[subFieldIndex, curG], Tx] = true;
                        phasePower[Tx] = new double[readReceiverPowerNum];
                    }

                    if (!SetTxPath(tempInverseMatrix, t).isOK)
                        LogHelper.Test(LogLevel.DEBUG, "Tx path unknown.");

                    EatData();

                    // Each of the readReceiverPowerNum samples waits 50 ms and stores all four
                    // port gains converted to linear. A single failed DUT read aborts the whole
                    // search.
                    for (int k = 0; k < readReceiverPowerNum; k++)
                    {
                        DoBusyWait(50);
                        if (FactoryDevice.Factory.GetDUT().GetActvData4X4(out double[] vGG, out double[] vP).isOK)
                        {
                            LogHelper.Test(LogLevel.DEBUG, string.Format("G0:{0:F3},P0:{1:F3},G1:{2:F3},P1:{3:F3},G2:{4:F3},P2:{5:F3},G3:{6:F3},P3:{7:F3}", vGG[0], vP[0], vGG[1], vP[1], vGG[2], vP[2], vGG[3], vP[3]));
                            for (int UePort = 0; UePort < 4; UePort++)
                            {
                                phasePower[UePort][k] = Utils.LogToReal(vGG[UePort], 20);
                            }
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "DUT data error");
                        }
                    }
                    // Guards a readReceiverPowerNum of zero, where Enumerable.Average would throw
                    // on the empty sample arrays.
                    if (phasePower[0].Length == 0)
                        return new ReturnInfo(false, 0, "Get ue power average error");
                    foreach (int value in array)
                    {
                        mYv[mYv_Count][i, value] = phasePower[value].Average();
                    }
                    // vG is reused here to hold the mean over all ports for each single-index
                    // measurement.
                    vG[i] = phasePower.Average(lst => lst.Average());
                    LogHelper.Test(LogLevel.DEBUG, string.Format("Y{0}G{1}=[{2},{3},{4},{5}]", subFieldIndex + 1, i + 1, mYv[mYv_Count][i, 0], mYv[mYv_Count][i, 1], mYv[mYv_Count][i, 2], mYv[mYv_Count][i, 3]));
                    i++;
                }

                ApplyInverseMatrix(imOld);

                t = new bool[4, 4];
                // Both indices of the pair are enabled together for the phase sweep.
                for (int UePort = 0; UePort < 4; UePort++)
                {
                    t[col2col[subFieldIndex, 0], UePort] = true;
                    t[col2col[subFieldIndex, 1], UePort] = true;
                }
                var aoa = Utils.DegreeToRadian(phaseStep);
                // phsRot has unit magnitude and angle phaseStep. Multiplying the entry by it after
                // each measurement makes step k measure at k times phaseStep from the balanced
                // starting value.
                var phsRot = new Complex(Math.Cos(aoa), Math.Sin(aoa));
                for (int AoA = 0; AoA < phaseStepNum; AoA++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        phasePower[k] = new double[readReceiverPowerNum];
                    }
                    SetTxPath(tempInverseMatrix, t);
                    EatData();
                    for (int m = 0; m < readReceiverPowerNum; m++)
                    {
                        DoBusyWait(50);
                        if (FactoryDevice.Factory.GetDUT().GetActvData4X4(out double[] vGG, out double[] vP).isOK)
                        {
                            LogHelper.Test(LogLevel.DEBUG, string.Format("G0:{0:F3},P0:{1:F3},G1:{2:F3},P1:{3:F3},G2:{4:F3},P2:{5:F3},G3:{6:F3},P3:{7:F3}", vGG[0], vP[0], vGG[1], vP[1], vGG[2], vP[2], vGG[3], vP[3]));
                            for (int ue = 0; ue < 4; ue++)
                            {
                                phasePower[ue][m] = Utils.LogToReal(vGG[ue], 20);
                            }
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "DUT data error");
                        }
                    }
                    if (phasePower[0].Length == 0)
                        return new ReturnInfo(false, 0, "Get ue power average error");
                    foreach (int value in array)
                    {
                        mYv[mYv_Count][i, value] = phasePower[value].Average();
                    }
                    i++;
                    // Only the first index of the pair is rotated; the second stays fixed as the
                    // reference.
                    tempInverseMatrix[col2col[subFieldIndex, 0], 0] *= phsRot;
                }
                mYv_Count++;
                ApplyInverseMatrix(imOld);
            }
            return new ReturnInfo();
        }

        /// <summary>
        /// Evens received power and phase across the four matrix columns, making at most two
        /// measurement passes. Pass 0 measures and stops if the imbalance is within pwrTuneThld.
        /// Otherwise it scales each column of im in place and pass 1 remeasures. If pass 1 is
        /// worse, the pass 0 matrix and totals are restored. All out values start as NaN so that an
        /// early failure leaves them unset.
        /// </summary>
        private ReturnInfo AdjustPower4X4(Complex[,] im, int readReceiverPowerNum, double pwrTuneThld, out double imbalance, out double rcvPwrRef, out double pathloss, out double filessOutPwr)
        {
            imbalance = double.NaN;
            rcvPwrRef = double.NaN;
            pathloss = double.NaN;
            filessOutPwr = double.NaN;

            var UeImpedanceComp = new double[4];
            var imForAdjustPower = new Complex[16];
            double[][] rxPowerdBm = new double[4][];
            double[][] rxPhase = new double[4][];
            double[][] powerPhase = new double[2][];
            double[] avgPowerPhase = new double[2];
            double[] tempTotalPowerPhase = new double[2];
            // Slot 1 starts at MaxValue so that, when pass 0 converges, Min() reports the pass 0
            // imbalance.
            double[] pwrImbList = new double[2] { 0, double.MaxValue };

            double minValue = double.MaxValue;

            double firstFilesPower = 0, firstFilesOutPwr = 0, tempFilesOutPwr = 0;
            int minPortS = 0;
            Complex[,] firstIm = null;
            //测两次，第一次看能不能收敛，如果可以就不做第二次了
            for (int num = 0; num < 2; num++)
            {
                powerPhase[0] = new double[4];
                powerPhase[1] = new double[4];
                tempTotalPowerPhase = new double[2];
                for (int port = 0; port < 4; port++)
                {
                    rxPowerdBm = Utils.ForeachFunc(rxPowerdBm, (power) => power = new double[readReceiverPowerNum]);
                    rxPhase = Utils.ForeachFunc(rxPhase, (phase) => phase = new double[readReceiverPowerNum]);
                    // Builds a coefficient set from column port of im only: flat positions 0, 4, 8
                    // and 12 take im[0..3, port] and every other position is zero, so one column
                    // is measured at a time.
                    for (int i = 0; i < imForAdjustPower.Length; i++)
                    {
                        if (i % 4 == 0)
                            imForAdjustPower[i] = im[i / 4, port];
                        else
                            imForAdjustPower[i] = Complex.Zero;
                    }
                    ApplyInverseMatrix(BuildInverseMatrix_4x4(imForAdjustPower));

                    EatData();

                    for (int loop = 0; loop < readReceiverPowerNum; loop++)
                    {
                        DoBusyWait(50);
                        if (FactoryDevice.Factory.GetDUT().GetActvData4X4(out double[] vGG, out double[] vP).isOK)
                        {
                            LogHelper.Test(LogLevel.DEBUG, string.Format("G0:{0},P0:{1},G1:{2},P1:{3},G2:{4},P2:{5},G3:{6},P3:{7}", vGG[0], vP[0], vGG[1], vP[1], vGG[2], vP[2], vGG[3], vP[3]));
                            for (int ue = 0; ue < 4; ue++)
                            {
                                rxPowerdBm[ue][loop] = Utils.LogToReal(vGG[ue], 20);
                                rxPhase[ue][loop] = vP[ue];
                            }
                        }
                        else
                        {
                            return new ReturnInfo(false, 0, "DUT data error");
                        }
                        DoBusyWait(50);
                    }
                    if (rxPowerdBm[port].Length == 0)
                        return null;
                    // Only the reading at the UE port equal to the current column is kept. Power
                    // is averaged linearly and phase with a circular average.
                    powerPhase[0][port] = rxPowerdBm[port].Average();

                    powerPhase[1][port] = Utils.Avg_Cir(rxPhase[port]);

                    tempTotalPowerPhase[1] += powerPhase[1][port];
                    // Per-port compensation from the meter; a failed read or a short array falls
                    // back to zeros.
                    if (!FactoryDevice.Factory.GetMeterUxm7515a().GetImbs(out UeImpedanceComp).isOK)
                    {
                        UeImpedanceComp = new double[4];
                    }
                    if (UeImpedanceComp.Length < 4)
                    {
                        UeImpedanceComp = new double[4];
                    }
                    // Scales power by the compensation with factor 10, then converts the phase to
                    // radians for the correction step.
                    powerPhase[0][port] = Utils.LogToReal(UeImpedanceComp[port], 10) * powerPhase[0][port];
                    powerPhase[1][port] = Utils.DegreeToRadian(powerPhase[1][port]);
                    tempTotalPowerPhase[0] += powerPhase[0][port];
                    // Tracks the weakest column, which becomes the reference that every other
                    // column is pulled down to.
                    if (minValue > powerPhase[0][port])
                    {
                        minValue = powerPhase[0][port];
                        minPortS = port;
                    }
                }

                // Meter output power, with the configured test cell power as fallback, is used
                // later for the path-loss figure.
                if (!FactoryDevice.Factory.GetMeterUxm7515a().GetOutputPower(out tempFilesOutPwr).isOK)
                {
                    tempFilesOutPwr = mimoModel.publicPart.cellPowerForTest.Value;
                }
                // Imbalance is the spread between the strongest and weakest compensated column
                // powers, converted with factor 10.
                pwrImbList[num] = Utils.RealToLog(powerPhase[0].Max(), 10) - Utils.RealToLog(powerPhase[0].Min(), 10);

                LogHelper.Test(LogLevel.DEBUG, string.Format("Virtual Cable Imbalance: {0:F2}", pwrImbList[num]));

                if (num == 0)
                {
                    // For example, with a threshold of 0.5, an imbalance of 0.3 stops here after
                    // one pass, while 1.2 saves the pass 0 state and goes on to correct.
                    if (Math.Abs(pwrImbList[num]) <= pwrTuneThld)
                    {
                        break;
                    }
                    else
                    {
                        firstFilesPower = tempTotalPowerPhase[0];
                        firstFilesOutPwr = tempFilesOutPwr;
                        // A clone of im, since im itself is rescaled below and must be restorable.
                        firstIm = (Complex[,])im.Clone();
                    }
                }
                else
                {
                    if (pwrImbList[1] > pwrImbList[0])
                    {
                        tempTotalPowerPhase[0] = firstFilesPower;
                        tempFilesOutPwr = firstFilesOutPwr;
                        // Copies the saved pass 0 values back into the caller's im array; both
                        // arrays have the same 4x4 shape.
                        Array.Copy(firstIm, im, im.Length);
                        LogHelper.Test(LogLevel.DEBUG, "Correction discarded.");
                    }
                    break;
                }
                for (int j = 0; j < 4; j++)
                {
                    // Scales column j by the amplitude ratio to the weakest column and rotates it
                    // by their phase difference. For example, a reference power of 1 and a column
                    // power of 4 give tempA = 0.5, which scales the column's power by a quarter.
                    double tempA = Math.Sqrt(powerPhase[0][minPortS] / powerPhase[0][j]);
                    double tempP = powerPhase[1][minPortS] - powerPhase[1][j];
                    Complex temp = new Complex(tempA * Math.Cos(tempP), tempA * Math.Sin(tempP));
                    for (int i = 0; i < 4; i++)
                        im[i, j] *= temp;
                }
            }
            imbalance = pwrImbList.Min();
            // The reference is the mean linear power of the four columns, and path loss is output
            // power minus this value.
            rcvPwrRef = Utils.RealToLog(tempTotalPowerPhase[0] / 4, 10);
            pathloss = tempFilesOutPwr - rcvPwrRef;
            LogHelper.Test(LogLevel.DEBUG, string.Format("Overall Tx/Rx: {0:F2}/{1:F2}", tempFilesOutPwr, rcvPwrRef));
            filessOutPwr = tempFilesOutPwr;
            return new ReturnInfo();
        }

        /// <summary>
        /// Measures the starting matrix and lets DivideSelMimo4X4 pick the port layout. It then
        /// records rotation grids for two groups of three port pairs and passes them with the
        /// measured matrix to VectorRotationDBMimo4X4. Verify4X4 then measures isolation for the
        /// returned matrix. When matchPhase is set, two fixed reference pairs are also swept before
        /// and after the main sweeps, and their grids are written out for comparison. balance and
        /// balancePower are returned as 0.
        /// </summary>
        private ReturnInfo GetMatrix4X4(double pwrThld, int phaseStepNum, int readReceiverPowerNum, out Complex[,] InverseMatrix, out double isolation, out double balance, out double balancePower, bool matchPhase = false)
        {
            InverseMatrix = null;
            isolation = double.NaN;
            balance = 0;
            balancePower = 0;

            var pathName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mimo Test Output File");
            double[][,] mYv = null;
            int mYv_Count = 0;
            var result = new ReturnInfo(false, 0, null);

            var temp_1 = Complex.One;
            var temp_0 = Complex.Zero;
            Complex[,] im;
            double[,] vGain = new double[4, 4];

            var inverseMatrix = BuildInverseMatrix_4x4(new Complex[] { temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0, temp_1, temp_0, temp_0, temp_0 });
            // Measurement under identity coefficients gives the raw magnitude and phase per
            // element, which Merge_4x4 combines into complex im.
            if (!(result = GetUEInfo4X4(inverseMatrix, readReceiverPowerNum, out double[,] a_Mag, out double[,] a_Pha)).isOK)
            {
                return result;
            }
            if (!(result = Merge_4x4(a_Mag, a_Pha, out im)).isOK)
            {
                return result;
            }
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // vGain first holds magnitudes converted with factor 20, the form
                    // DivideSelMimo4X4 takes.
                    vGain[i, j] = Utils.RealToLog(im[i, j].Magnitude, 20);
                }
            }

            if (!(result = DivideSelMimo4X4(vGain, out double[,] x_EV, out double x_K, out int nMIMOX4_Y)).isOK)
            {
                return result;
            }

            int[] nMIMOX4_C = new int[4];
            // Splits the four-digit layout code into decimal digits; for example 1342 gives 1, 3,
            // 4, 2.
            nMIMOX4_C[0] = nMIMOX4_Y / 1000;
            nMIMOX4_C[1] = nMIMOX4_Y % 1000 / 100;
            nMIMOX4_C[2] = nMIMOX4_Y % 100 / 10;
            nMIMOX4_C[3] = nMIMOX4_Y % 10;
            int[] nMIMOX4_M = { 2, 2 };
            int vMsgNum = nMIMOX4_M.Length;
            int nAntCnt = 0;
            // Six grids: two groups of three pairs each from the main loop.
            mYv = new double[6][,];

            List<int> nMIMOX4_Count = new List<int>();
            int[,] vMimoX4_M1 = new int[3, 2];
            int[,] vMimoX4_M2 = new int[3, 2];
            double[][,] testY4X4;
            double[][,] ZtestY4X4;
            testY4X4 = new double[2][,];
            ZtestY4X4 = new double[2][,];
            testY4X4[0] = new double[8, 4];
            testY4X4[1] = new double[8, 4];
            ZtestY4X4[0] = new double[8, 4];
            ZtestY4X4[1] = new double[8, 4];
            List<int> rows = new List<int>();
            rows.Add(0);
            rows.Add(1);
            rows.Add(2);
            rows.Add(3);
            // Reference pairs (3,2) and (3,1) are zero-based and correspond to the files labelled
            // Tx4-Tx3 and Tx4-Tx2. The third row stays (0,0).
            vMimoX4_M2[0, 0] = 3;
            vMimoX4_M2[0, 1] = 2;
            vMimoX4_M2[1, 0] = 3;
            vMimoX4_M2[1, 1] = 1;
            double[][,] tempMYv = new double[6][,];

            if (matchPhase)
            {
                mYv_Count = 0;
                // First reference sweep; grid 0 goes to testY4X4[0] and grid 1 to ZtestY4X4[0].
                if (!(result = RotationPhase4X4(rows, vMimoX4_M2, vGain, phaseStepNum, readReceiverPowerNum, ref mYv, ref mYv_Count)).isOK)
                {
                    return result;
                }
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        testY4X4[0][i, j] = mYv[0][i, j];
                        ZtestY4X4[0][i, j] = mYv[1][i, j];
                    }
                }
            }


            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // vGain now holds linear magnitudes, which RotationPhase4X4 converts itself
                    // before averaging.
                    vGain[i, j] = im[i, j].Magnitude;
                }
            }
            mYv_Count = 0;
            for (int nIdx = 0; nIdx < vMsgNum; nIdx++)
            {
                nMIMOX4_Count.Clear();
                for (int j = 0; j < nMIMOX4_M[nIdx]; j++)
                {
                    // Turns each digit into a zero-based index, consuming two digits per group.
                    nMIMOX4_Count.Add(nMIMOX4_C[nAntCnt] - 1);
                    nAntCnt++;
                }
                for (int i = 0; i < 3; i++)
                {
                    // Each x_EV entry is a two-digit pair code, truncated to int; for example 23
                    // becomes the zero-based pair (1,2).
                    vMimoX4_M1[i, 0] = (int)x_EV[nIdx, i] / 10 - 1;
                    vMimoX4_M1[i, 1] = (int)x_EV[nIdx, i] % 10 - 1;
                }
                // mYv_Count is not reset between groups, so the first group fills grids 0..2 and
                // the second fills 3..5.
                if (!(result = RotationPhase4X4(rows, vMimoX4_M1, vGain, phaseStepNum, readReceiverPowerNum, ref mYv, ref mYv_Count)).isOK)
                {
                    return result;
                }
            }
            if (matchPhase)
            {
                for (int i = 0; i < 6; i++)
                {
                    // Snapshot of the six main grids, because the second reference sweep below
                    // writes over grids 0..2.
                    tempMYv[i] = new double[8, 4];
                    for (int j = 0; j < 8; j++)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            tempMYv[i][j, k] = mYv[i][j, k];
                        }
                    }
                }
                mYv_Count = 0;
                // Second reference sweep after the main sweeps; comparing it with the first shows
                // drift over the measurement.
                if (!(result = RotationPhase4X4(rows, vMimoX4_M2, vGain, phaseStepNum, readReceiverPowerNum, ref mYv, ref mYv_Count)).isOK)
                {
                    return result;
                }
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        testY4X4[1][i, j] = mYv[0][i, j];
                        ZtestY4X4[1][i, j] = mYv[1][i, j];
                    }
                }
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            // Restores the main grids so the vector-rotation step sees the main
                            // sweeps and not the reference sweep.
                            mYv[i][j, k] = tempMYv[i][j, k];
                        }
                    }
                }
                if (!Directory.Exists(pathName))
                    Directory.CreateDirectory(pathName);

                string str_cif_1 = "Tx4-Tx2";
                // TrimEnd removes any trailing backslash before the folder path is passed on.
                string str_cif_2 = pathName.TrimEnd('\\');

                VectorCompareMimo4X4(ZtestY4X4[0], ZtestY4X4[1], str_cif_1, str_cif_2);
                string str_cif_3 = "Tx4-Tx3";
                string str_cif_4 = pathName.TrimEnd('\\');
                VectorCompareMimo4X4(testY4X4[0], testY4X4[1], str_cif_3, str_cif_4);
            }

            double[,] trueForwardVolt_re = null, trueForwardVolt_im = null;
            Split_4x4(im, out trueForwardVolt_re, out trueForwardVolt_im);
            if (!Directory.Exists(pathName))
                Directory.CreateDirectory(pathName);
            // Gets the real and imaginary parts of the corrected matrix from the recorded grids,
            // the layout data and the measured starting matrix.
            if (!(result = VectorRotationDBMimo4X4(mYv, x_EV, nMIMOX4_Y, trueForwardVolt_re, trueForwardVolt_im, pathName.TrimEnd('\\'), out double outVector_iso1, out double outVector_bp, out double[,] outMatrix_re, out double[,] outMatrix_im, out double outMatrix_bal)).isOK)
            {
                return result;
            }

            if (!(result = Merge_4x4(outMatrix_re, outMatrix_im, out InverseMatrix)).isOK)
            {
                return result;
            }

            PrintInverseMatrix(InverseMatrix, "Inverse Matrix:");

            // Isolation comes from Verify4X4 measuring under the new matrix; GetInverseMatrix
            // compares it with the expected value.
            if (!(result = Verify4X4(InverseMatrix, readReceiverPowerNum, out isolation)).isOK)
            {
                return result;
            }

            return new ReturnInfo();
        }

        /// <summary>
        /// Throughput sweep at one angle. It starts at startPower and lowers the output by
        /// powerStep on each pass, recording each point, until the measured-to-maximum ratio falls
        /// below 0.55. For example, a ratio of 0.9 at -50 is recorded and the sweep continues to
        /// -51; a ratio of 0.4 at -55 is recorded and ends the sweep.
        /// </summary>
        private ReturnInfo TestTPT(LteMimoTestPoint testPoint, double startPower)
        {
            LogHelper.Test(LogLevel.DEBUG, "Start Normal Throughput Test...");
            ReturnInfo result;
            double phi_tgt = testPoint.PhiTarget;
            double powerStep = mimoModel.publicPart.powerStep.Value;
            // The counter is declared outside the power loop, so the retries it allows are shared
            // across the whole sweep, not granted per step.
            int repeatTime = 3;
            LogHelper.Test(LogLevel.DEBUG, string.Format("=========== Rotate to: {0} ==========", phi_tgt));

            double tputMeasured, pwr = startPower;
            FactoryDevice.Factory.GetMeterUxm7515a().SetPhi((int)phi_tgt, 1000);
            while (true)
            {
                pwr = Math.Round(pwr, 2);
                FactoryDevice.Factory.GetMeterUxm7515a().SetOutputPower(pwr);

                DoBusyWait(100);
                if (!FactoryDevice.Factory.GetMeterUxm7515a().IsConnected().isOK)
                {
                    result = FactoryDevice.Factory.GetMeterUxm7515a().ReConnect(-20);
                    if (!result.isOK)
                    {
                        // If TestErr does not return OK, the loop repeats at the same power to
                        // retry the connection; an OK result marks the point cancelled and returns
                        // the failing reconnect result.
                        if (!TestErr(result.errorCode, result.message).isOK)
                        {
                            LogHelper.Test(LogLevel.DEBUG, "Try to connect again");

                            continue;
                        }
                        else
                        {
                            Status = TestStatusType.Cancel;
                            LogHelper.Test(LogLevel.DEBUG, "Manual canel this point");

                            return result;
                        }
                    }
                }
                DoBusyWait(100);
                double uplinkTpt = double.NaN;
                double maxUplinkTpt = double.NaN;
                do
                {
                    result = FactoryDevice.Factory.GetMeterUxm7515a().ReadTPT(mimoModel.privatePart.tptPacketNumber.Value, out uplinkTpt, out maxUplinkTpt);
                    LogHelper.Test(LogLevel.DEBUG, string.Format("tpt:{0},tptmax:{1}", uplinkTpt, maxUplinkTpt));

                } while (!result.isOK && repeatTime-- > 0);
                // An invalid reading from either value counts as zero throughput, which ends the
                // sweep without recording that point.
                if (!IsInvalidMeasuredResult(uplinkTpt) && !IsInvalidMeasuredResult(maxUplinkTpt))
                    tputMeasured = Math.Round(uplinkTpt / maxUplinkTpt, 3);
                else
                    tputMeasured = 0;

                if (tputMeasured < 0.55)
                {
                    // The point that ends the sweep is still recorded when its ratio is above
                    // zero.
                    if (tputMeasured > 0)
                    {
                        LogHelper.Test(LogLevel.DEBUG, string.Format("{0:0.##}({1:0.##}),{2}::TPT {3:0.##}", pwr, pwr, phi_tgt, tputMeasured));
                        OnRawData(
                                    testPoint.Freq,
                                    testPoint.PhiTarget,
                                    Math.Round(pwr, 3),
                                    Math.Round(tputMeasured * 100, 3));
                    }
                    break;
                }

                LogHelper.Test(LogLevel.DEBUG, string.Format("{0:0.##}({1:0.##}),{2}::TPT {3:0.##}", pwr, pwr, phi_tgt, tputMeasured));
                OnRawData(
                            testPoint.Freq,
                            testPoint.PhiTarget,
                            Math.Round(pwr, 3),
                            Math.Round(tputMeasured * 100, 3));

                pwr -= powerStep;
            }
            // Restores the connect-level cell power, or -20 when none is configured.
            FactoryDevice.Factory.GetMeterUxm7515a().SetOutputPower((double)(mimoModel.publicPart.cellPowerForConnect ?? -20));
            return new ReturnInfo();
        }

        /// <summary>
        /// Tries each candidate position in list order. For each, it moves there, computes a 4x4 or
        /// 2x2 matrix, and stops at the first whose isolation is valid and at least the expected
        /// value. The matrix is delivered through the rtsIM field; the InverseMatrix out parameter
        /// stays null. primary holds the accepted position.
        /// </summary>
        private ReturnInfo GetInverseMatrix(ref List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]> primaryPsitions, out KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[] primary, out Complex[,] InverseMatrix, out double isolation)
        {
            InverseMatrix = null;
            isolation = 0;
            primary = null;
            ReturnInfo result;
            foreach (KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[] primaryPsition in primaryPsitions)
            {
                // A failed move ends the search at once, unlike a failed or weak matrix, which
                // moves on to the next position.
                if (!(result = PositioningMovement(primaryPsition)).isOK)
                {
                    return result;
                }
                double balance = double.NaN;
                double balancePower = double.NaN;
                if (IsMimo4X4)
                {
                    // The step count is 360 divided by the search angle; for example an angle of
                    // 60 gives 6 phase steps.
                    result = GetMatrix4X4(mimoModel.publicPart.expectedIsolation.Value, 360 / mimoModel.publicPart.stage1SearchAngle.Value, mimoModel.publicPart.matrixSamplingAverage.Value, out rtsIM, out isolation, out balance, out balancePower, false);

                }
                else
                {
                    result = GetMatrix2X2(mimoModel.publicPart.expectedIsolation.Value, 360 / mimoModel.publicPart.stage1SearchAngle.Value, mimoModel.publicPart.matrixSamplingAverage.Value, out rtsIM, out isolation, out balance, out balancePower);

                }
                if (result.isOK)
                {
                    if (IsInvalidMeasuredResult(isolation))
                    {
                        LogHelper.Test(LogLevel.WARN, string.Format("The expected isolation can not be satisfied.isolation:{0:F3}", isolation));
                        rtsIM = null;
                        continue;
                    }
                    if (!Utils.GE(isolation, mimoModel.publicPart.expectedIsolation.Value))
                    {
                        LogHelper.Test(LogLevel.WARN, string.Format("The expected isolation can not be satisfied.isolation:{0:F3}", isolation));
                        rtsIM = null;
                        continue;
                    }

                    primary = primaryPsition;
                    break;
                }
                // Reached only when the matrix call failed, because both successful outcomes
                // either continue or break above.
                LogHelper.Test(LogLevel.WARN, result.message);
                rtsIM = null;
            }
            // rtsIM is non-null only when a position was accepted, so null here means every
            // candidate failed.
            if (rtsIM == null)
                return new ReturnInfo(false, 0, "All the position  get inverse matrix error");
            return new ReturnInfo();
        }
    }
}
