/*
 * Sets up and runs the throughput part of an LTE MIMO test: it positions a MIMO arm and
 * polarization switch for a set of points, configures the meter and its antenna patterns, and
 * searches for a throughput start power. PositioningMovement groups the points by robot quadrant
 * and drives the arm before the switch. TPTInit sends a long, fixed sequence of meter settings,
 * converts and uploads antenna pattern files, and ends by turning on the call. GetTptStartPower
 * lowers output power step by step until throughput drops. The methods share class state such as
 * mimoModel, IsMimo4X4, CmFtpServer, rtsIM and TestSequences, and each stops at the first failing
 * ReturnInfo.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.TestProcess.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    [TID("003007001")]
    public partial class LteMimoTest : IDataAction, ITestCheck, IDataBaseProcess, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        /// <summary>
        /// Turns the measurement points into one MiMoAngle per robot quadrant, then moves the arm
        /// and sets the switch polarization. Each key supplies Item2 as the polarization, Item3 and
        /// Item4 as the robot mapping inputs, and Item1 (from the first point only) as the switch
        /// argument. The IQResult values are not read here.
        /// </summary>
        private ReturnInfo PositioningMovement(KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[] mimoPoints)
        {
            ReturnInfo ri;
            // Null and empty input both return the same error, code 200000, before any hardware is
            // touched.
            if (mimoPoints == null)
            {
                return new ReturnInfo(false, 200000, "Primary position error");
            }

            if (mimoPoints.Length == 0)
            {
                return new ReturnInfo(false, 200000, "Primary position error");
            }

            // Keyed by quadrant, so at most one angle entry exists per quadrant no matter how many
            // points map to it.
            Dictionary<EnumMiMoPosition, MiMoAngle> miMoAngles = new Dictionary<EnumMiMoPosition, MiMoAngle>();
            foreach (var item in mimoPoints)
            {
                // Two points can map to the same quadrant. That is the case the next branch
                // handles.
                var robotPosition = RobotMappingTable.GetRobotPosition(item.Key.Item3, item.Key.Item4);
                var quadrant = robotPosition.quadrant;
                // When a second point lands in a quadrant whose stored polarization is not Cross,
                // that polarization is changed to Cross. A quadrant that already holds Cross
                // cannot take another point, so the method fails with code 0.
                if (miMoAngles.ContainsKey(quadrant))
                {
                    var angle = miMoAngles[quadrant];
                    if (angle.polar != Polar.Cross)
                    {
                        angle.polar = Polar.Cross;
                    }
                    else
                    {
                        return new ReturnInfo(false, 0, "mimoPoints error");
                    }
                }
                else
                {
                    // The first point in a quadrant fixes that quadrant's angles. The robot's real
                    // theta and phi are scaled by 0.1, so for example a realtheta of 900 becomes
                    // 90.0, and the point's own polarization is kept.
                    miMoAngles.Add(quadrant, new MiMoAngle()
                    {
                        theta = robotPosition.realtheta * 0.1,
                        phi = robotPosition.realphi * 0.1,
                        polar = item.Key.Item2
                    });
                }
            }
            // The arm moves first. If the move fails, its ReturnInfo is returned and the switch is
            // never set.
            ri = FactoryDevice.Factory.GetMiMoArm().MoveArm(miMoAngles);
            if (!ri.isOK)
            {
                return ri;
            }
            // The polarization switch takes the whole quadrant map plus Item1 of the first point
            // only. Later points' Item1 values do not affect this call.
            ri = FactoryDevice.Factory.GetMiMoSwitch().MimoPolarControl(miMoAngles, mimoPoints.First().Key.Item1);

            if (!ri.isOK)
            {
                return ri;
            }

            return new ReturnInfo(true);
        }
        /// <summary>
        /// Configures the meter for a MIMO throughput call in strict order, and each call's failure
        /// is returned as is. The cell is turned off first, so every later setting is applied to an
        /// inactive cell. TurnOnCall is the last step. Any exception, including a bad frequency
        /// string in double.Parse or a missing config part, becomes code 400000 with the exception
        /// message.
        /// </summary>
        public ReturnInfo TPTInit()
        {
            ReturnInfo returnInfo;
            try
            {
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetCellStat(false);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetBHType("PBH");
                if (!returnInfo.isOK)
                    return returnInfo;

                // Duplex mode is sent as it stands, and the TDD-only steps further down depend on
                // the same string.
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetDuplexMode(mimoModel.publicPart.band.duplexMode);
                if (!returnInfo.isOK)
                    return returnInfo;

                // The band name loses its "Band" prefix, so "Band7" is sent as "7".
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetBand(mimoModel.publicPart.band.bandNum.Replace("Band", ""));
                if (!returnInfo.isOK)
                    return returnInfo;

                // A missing bandwidth falls back to 10.
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetBandWidth(mimoModel.publicPart.band.bandwidth ?? 10);
                if (!returnInfo.isOK)
                    return returnInfo;

                // The comparison ignores case, so "TDD" and "tdd" both get the UL/DL and special
                // subframe settings. For any other mode these two calls are skipped.
                if (mimoModel.publicPart.band.duplexMode.ToLower() == "tdd")
                {
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTDDULDLCfg(mimoModel.publicPart.tddULDLConfig);
                    if (!returnInfo.isOK)
                        return returnInfo;

                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTDDSSf(mimoModel.publicPart.tddSpecialSubframeConfiguration);
                    if (!returnInfo.isOK)
                        return returnInfo;
                }

                // A missing connect power falls back to -20. The same fallback is used again for
                // output power below and in GetTptStartPower.
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetPower((double)(mimoModel.publicPart.cellPowerForConnect ?? -20));
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTPCMode("UP");
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetEIPMode(true);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetAWGN("OFF");
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetMCC(mimoModel.publicPart.mcc);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetMNCLen(mimoModel.publicPart.mnc);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetPMax(mimoModel.publicPart.pmaxValue);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTPC(true);
                if (!returnInfo.isOK)
                    return returnInfo;

                // The downlink antenna configuration follows IsMimo4X4, which also picks the
                // antenna file branch below.
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetDLAntCfg(IsMimo4X4 ? "D4U4" : "D2U2");
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTransMode("TM3");
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetCMChannelModel(mimoModel.publicPart.stage2ChannelModel);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetPDSCHPA("DB0");
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetPDSCHPB("0");
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetDLHARQ("1");
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetDPOnOff(true);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetCallTimer(2);
                if (!returnInfo.isOK)
                    return returnInfo;

                // Local folder under the application base directory that holds the BS pattern
                // files and receives the converted far-field files.
                var strArrayPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Component", @"Directional_Diagram");
                // Relative path used both as the upload destination and as the suffix of the
                // meter-side load path.
                var strPath = @"\Directional_Diagram";


                // Creating the folder does not create the BS pattern files, so on a fresh folder
                // the BS_Ant1/BS_Ant2 existence checks below fail.
                Directory.CreateDirectory(strArrayPath);
                // The 4x4 branch handles four far-field antennas and the 2x2 branch handles two.
                // Both need the same two BS files.
                if (IsMimo4X4)
                {
                    #region MIMO4X4
                    string path = Path.Combine(strArrayPath, "BS_Ant1.txt");
                    string path02 = Path.Combine(strArrayPath, "BS_Ant2.txt");
                    string path21 = Path.Combine(strArrayPath, "Far_Ant4X4_1.txt");
                    string path22 = Path.Combine(strArrayPath, "Far_Ant4X4_2.txt");
                    string path23 = Path.Combine(strArrayPath, "Far_Ant4X4_3.txt");
                    string path24 = Path.Combine(strArrayPath, "Far_Ant4X4_4.txt");
                    string antPath = Path.Combine(strPath, "BS_Ant1.txt");
                    string antPath2 = Path.Combine(strPath, "BS_Ant2.txt");
                    string antPath21 = Path.Combine(strPath, "Far_Ant4X4_1.txt");
                    string antPath22 = Path.Combine(strPath, "Far_Ant4X4_2.txt");
                    string antPath23 = Path.Combine(strPath, "Far_Ant4X4_3.txt");
                    string antPath24 = Path.Combine(strPath, "Far_Ant4X4_4.txt");
                    // All input files are checked before any conversion or upload, so a missing
                    // file leaves the meter unchanged from this point on.
                    if (!File.Exists(path)) return new ReturnInfo(false, 0, "Ant1 file not found");
                    if (!File.Exists(path02)) return new ReturnInfo(false, 0, "Ant2 file not found");
                    // The far-field source paths come from the model, not from the local folder,
                    // and all four produce the same generic message.
                    if (!File.Exists(mimoModel.publicPart.antennaFiles.antenna0FarFieldFile.path)) return new ReturnInfo(false, 0, "Ant file not found");
                    if (!File.Exists(mimoModel.publicPart.antennaFiles.antenna1FarFieldFile.path)) return new ReturnInfo(false, 0, "Ant file not found");
                    if (!File.Exists(mimoModel.publicPart.antennaFiles.antenna2FarFieldFile.path)) return new ReturnInfo(false, 0, "Ant file not found");
                    if (!File.Exists(mimoModel.publicPart.antennaFiles.antenna3FarFieldFile.path)) return new ReturnInfo(false, 0, "Ant file not found");
                    // Each far-field file is converted for its antenna index (1 to 4) at the first
                    // rx frequency and written into the local folder. A conversion failure returns
                    // its ReturnInfo.
                    if (!(returnInfo = UXM4GAntConvert.ToAntFile(1, double.Parse(mimoModel.publicPart.band.rxValue[0].freq), mimoModel.publicPart.antennaFiles.antenna0FarFieldFile.path, path21)).isOK) return returnInfo;
                    if (!(returnInfo = UXM4GAntConvert.ToAntFile(2, double.Parse(mimoModel.publicPart.band.rxValue[0].freq), mimoModel.publicPart.antennaFiles.antenna1FarFieldFile.path, path22)).isOK) return returnInfo;
                    if (!(returnInfo = UXM4GAntConvert.ToAntFile(3, double.Parse(mimoModel.publicPart.band.rxValue[0].freq), mimoModel.publicPart.antennaFiles.antenna2FarFieldFile.path, path23)).isOK) return returnInfo;
                    if (!(returnInfo = UXM4GAntConvert.ToAntFile(4, double.Parse(mimoModel.publicPart.band.rxValue[0].freq), mimoModel.publicPart.antennaFiles.antenna3FarFieldFile.path, path24)).isOK) return returnInfo;
                    // Uploads all six files to CmFtpServer with the anonymous user and an empty
                    // password. The order is the two BS files, then the converted far-field files.
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path, antPath);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path02, antPath2);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path21, antPath21);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path22, antPath22);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path23, antPath23);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path24, antPath24);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    // The user antenna type is set after the uploads and before any LoadAntFile
                    // call.
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetAntTypeUser();
                    if (!returnInfo.isOK)
                        return returnInfo;
                    // Rx pattern slots 1 and 3 load BS_Ant1 and slots 2 and 4 load BS_Ant2. Each
                    // load path is the fixed shared-folder prefix plus the relative upload path.
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadAntFile(1, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadAntFile(2, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath2);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadAntFile(3, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadAntFile(4, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath2);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    // Only the 4x4 branch sets RxSPC on and, further down, TxSPC off.
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetRxSPC(true);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTxAntTypeUser();
                    if (!returnInfo.isOK)
                        return returnInfo;
                    // Tx slots 1 to 4 load the four converted far-field files in antenna order.
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadTxAntFile(1, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath21);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadTxAntFile(2, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath22);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadTxAntFile(3, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath23);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadTxAntFile(4, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath24);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTxSPC(false);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    // Antenna positions for Tx antennas 3 and 4 are set only in the 4x4 branch.
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTxAntPos(3, 2);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTxAntPos(4, 2);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    #endregion
                }
                else
                {
                    #region MIMO2X2
                    // Same flow as the 4x4 branch with two far-field files. It has no SPC or
                    // antenna position calls and does not load Rx slots 3 and 4.
                    string path = Path.Combine(strArrayPath, "BS_Ant1.txt");
                    string path02 = Path.Combine(strArrayPath, "BS_Ant2.txt");
                    string path21 = Path.Combine(strArrayPath, "Far_Ant1.txt");
                    string path22 = Path.Combine(strArrayPath, "Far_Ant2.txt");
                    string antPath = Path.Combine(strPath, "BS_Ant1.txt");
                    string antPath2 = Path.Combine(strPath, "BS_Ant2.txt");
                    string antPath21 = Path.Combine(strPath, "Far_Ant1.txt");
                    string antPath22 = Path.Combine(strPath, "Far_Ant2.txt");
                    if (!File.Exists(path)) return new ReturnInfo(false, 0, "Ant1 file not found");
                    if (!File.Exists(path02)) return new ReturnInfo(false, 0, "Ant2 file not found");
                    if (!File.Exists(mimoModel.publicPart.antennaFiles.antenna0FarFieldFile.path)) return new ReturnInfo(false, 0, "Ant file not found");
                    if (!File.Exists(mimoModel.publicPart.antennaFiles.antenna1FarFieldFile.path)) return new ReturnInfo(false, 0, "Ant file not found");
                    // Only antenna0 and antenna1 far-field files are converted, as indices 1 and
                    // 2.
                    if (!(returnInfo = UXM4GAntConvert.ToAntFile(1, double.Parse(mimoModel.publicPart.band.rxValue[0].freq), mimoModel.publicPart.antennaFiles.antenna0FarFieldFile.path, path21)).isOK) return returnInfo;
                    if (!(returnInfo = UXM4GAntConvert.ToAntFile(2, double.Parse(mimoModel.publicPart.band.rxValue[0].freq), mimoModel.publicPart.antennaFiles.antenna1FarFieldFile.path, path22)).isOK) return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path, antPath);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path02, antPath2);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path21, antPath21);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().UploadFile2CM(CmFtpServer, "anonymous", "", path22, antPath22);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetAntTypeUser();
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadAntFile(1, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadAntFile(2, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath2);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    // The user Tx antenna type is set after both Rx pattern loads, the same order
                    // as in the 4x4 branch.
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTxAntTypeUser();
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadTxAntFile(1, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath21);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().LoadTxAntFile(2, @"C:\ProgramData\Keysight\E7515A\Shared\" + antPath22);
                    if (!returnInfo.isOK)
                        return returnInfo;
                    #endregion
                }

                // Output power is set to the connect power, with a fallback of -20, after the
                // antenna patterns are loaded.
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetOutputPower((double)(mimoModel.publicPart.cellPowerForConnect ?? -20));
                if (!returnInfo.isOK)
                    return returnInfo;

                // The inverse matrix in rtsIM is applied after the patterns and power and before
                // the angle settings and the call.
                returnInfo = ApplyInverseMatrix(rtsIM);
                if (!returnInfo.isOK)
                    return returnInfo;

                // Fixed elevation, reference angle and phi values are set last, before the call is
                // turned on.
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetTxElev(90);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetRxElev(90);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetRefAngle(0);
                if (!returnInfo.isOK)
                    return returnInfo;

                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().SetPhi(0, 1000);
                if (!returnInfo.isOK)
                    return returnInfo;


                // The call is turned on only after every setting above has succeeded.
                returnInfo = FactoryDevice.Factory.GetMeterUxm7515a().TurnOnCall();
                if (!returnInfo.isOK)
                    return returnInfo;

                return new ReturnInfo(true);
            }
            catch (Exception e)
            {
                // Exceptions are caught only here, so an exception from any step above ends the
                // whole init with code 400000.
                return new ReturnInfo(false, 400000, e.Message);
            }
        }

        /// <summary>
        /// Finds a throughput start power by stepping the output power down from -10 in 1 dB steps
        /// at the first test point's phi. When throughput that was above 0.99 falls below 0.99, the
        /// result is the current power plus 5. For example, with TPT above 0.99 at -10, -11 and -12
        /// and below at -13, power becomes -8. Every other exit returns false with power left at
        /// -20.
        /// </summary>
        private ReturnInfo GetTptStartPower(out double power)
        {
            var testPoint = TestSequences[0] as LteMimoTestPoint;
            // The out value is set before any check, so callers get -20 on every failure path.
            power = -20;
            if (testPoint == null)
                return new ReturnInfo(false);

            LogHelper.Test(LogLevel.INFO, $"Start get TPT start power", LogDisplay.CLIENT);
            ReturnInfo resultData;
            double phiTarget = testPoint.PhiTarget;
            double delta = 1.0;
            // isExceedThreshold records whether any step has reached above 0.99. A drop below 0.99
            // counts as success only after that.
            double tptValue = double.NegativeInfinity;
            double current = -10;
            bool isExceedThreshold = false;
            // phiTarget is truncated to int. The return values of this call and the SetOutputPower
            // calls in the loop are not checked.
            FactoryDevice.Factory.GetMeterUxm7515a().SetPhi((int)phiTarget, 1000);
            while (true)
            {
                // Rounding to two decimals keeps the repeated 1.0 subtraction from building up
                // floating point error in the power sent to the meter.
                current = Math.Round(current, 2);
                FactoryDevice.Factory.GetMeterUxm7515a().SetOutputPower(current);
                CommonFunction.DoBusyWait(100);
                // On a lost connection the method reconnects. If reconnecting fails, TestErr
                // decides whether to retry the same power level or end the search.
                if (!FactoryDevice.Factory.GetMeterUxm7515a().IsConnected().isOK)
                {
                    resultData = FactoryDevice.Factory.GetMeterUxm7515a().ReConnect();
                    if (!resultData.isOK)
                    {
                        if (TestErr(resultData.errorCode, resultData.message).isOK) 
                        {
                            LogHelper.Test(LogLevel.INFO, "Try to connect again");
                            continue;
                        }
                        else
                        {
                            // Marks the test as broken and leaves the loop, which still restores
                            // connect power and returns false.
                            Status = Base.Interface.ITestProcess.TestStatus.Break;
                            LogHelper.Test(LogLevel.INFO, "Manual canel this point");
                            break;
                        }
                    }
                }


                CommonFunction.DoBusyWait(100);
                double tptNumerator = double.NaN;
                double tptDenominator = double.NaN;
                // The do-while reads throughput once and retries while it fails, so there are at
                // most four reads. The last read's numerator and denominator are used whatever its
                // status.
                int retryCount = 3;
                do
                {
                    resultData = FactoryDevice.Factory.GetMeterUxm7515a().ReadTPT(mimoModel.privatePart.tptPacketNumber.Value, out tptNumerator, out tptDenominator);
                }
                while (!resultData.isOK && retryCount-- > 0);

                // An invalid numerator or denominator ends the search with failure instead of
                // stepping further down.
                if (!CommonFunction.IsInvalidMeasuredResult(tptNumerator) && !CommonFunction.IsInvalidMeasuredResult(tptDenominator))
                    tptValue = Math.Round(tptNumerator / tptDenominator, 3);
                else
                {
                    break;
                }
                LogHelper.Test(LogLevel.INFO, $"When power = {current} get TPT:{tptValue}", LogDisplay.CLIENT);

                // A value of exactly 0.99 matches neither test, so the power simply steps down
                // again.
                if (tptValue > 0.99)
                {
                    isExceedThreshold = true;
                }

                // The first drop below 0.99 always ends the loop. It succeeds only if an earlier
                // step was above 0.99, so a first reading below 0.99 fails at once.
                if (tptValue < 0.99)
                {
                    if (isExceedThreshold)
                    {
                        // The power is restored to the connect level before the successful return,
                        // just as on the failure path.
                        power = current + 5;
                        FactoryDevice.Factory.GetMeterUxm7515a().SetOutputPower((double)(mimoModel.publicPart.cellPowerForConnect ?? -20));
                        return new ReturnInfo(true);
                    }
                    break;
                }
                // The loop has no lower power bound and ends only through one of the break or
                // return paths above.
                current -= delta;
            }
            // Failure path: connect power is restored and false is returned, and the out power
            // stays at -20.
            FactoryDevice.Factory.GetMeterUxm7515a().SetOutputPower((double)(mimoModel.publicPart.cellPowerForConnect ?? -20));
            return new ReturnInfo(false);
        }
    }
}
