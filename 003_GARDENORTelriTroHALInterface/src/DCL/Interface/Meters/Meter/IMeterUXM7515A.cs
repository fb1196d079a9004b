/*
 * Keysight UXM E7515A contract for LTE MIMO OTA tests, in two groups. Cell and call control covers
 * RF output routing for the A1, A2, B1 and B2 ports, duplex, band, TDD setup, power control,
 * resource blocks and network security, and it reads throughput. Channel emulation covers the
 * channel model, AWGN, angles and user antenna patterns, uploads files to the emulator, reads
 * Imbs, and writes an inverse matrix given as a two-dimensional Complex array. Every call reports
 * through ReturnInfo.
 */
using System.Net;
using System.Numerics;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// Keysight UXM E7515A 及信道模拟 (LTE MIMO OTA 测试调用的功能)
    /// </summary>
    public interface IMeterUXM7515A : IMeter
    {
        #region 小区与呼叫
        ReturnInfo SetCellStat(bool onoff);

        ReturnInfo TurnOnCall();

        ReturnInfo TurnOffCall();

        ReturnInfo IsConnected();

        /// <summary>
        /// connectPower defaults to -20 when it is omitted.
        /// </summary>
        ReturnInfo ReConnect(double connectPower = -20);

        ReturnInfo RFOutA1(string rfName);

        ReturnInfo RFOutA2(string rfName);

        ReturnInfo RFOutB1(string rfName);

        ReturnInfo RFOutB2(string rfName);

        ReturnInfo SetBHType(string type);

        ReturnInfo SetDuplexMode(string type);

        ReturnInfo SetBand(string bandNumber);

        ReturnInfo SetBandWidth(double bandwidth);

        ReturnInfo SetTDDULDLCfg(int? cfg);

        ReturnInfo SetTDDSSf(string ssf);

        ReturnInfo SetPower(double power);

        ReturnInfo SetTPC(bool onoff);

        ReturnInfo SetTPCMode(string mode);

        ReturnInfo SetEIPMode(bool onoff);

        ReturnInfo SetPMax(int? pMax);

        ReturnInfo SetCallTimer(int? time);

        ReturnInfo SetDPOnOff(bool onoff);

        ReturnInfo SetDLAntCfg(string cfg);

        ReturnInfo SetTransMode(string mode);

        ReturnInfo SetPDSCHPA(string value);

        ReturnInfo SetPDSCHPB(string value);

        ReturnInfo SetDLHARQ(string value);

        /// <summary>
        /// Takes the same argument list as SetULRBInfo: an entry number, an allocation flag, RB
        /// start, RB size and qpskNum.
        /// </summary>
        ReturnInfo SetDLRBInfo(int num, bool isAlloc, int rbStart, int rbSize, int qpskNum);

        ReturnInfo SetULRBInfo(int num, bool isAlloc, int rbStart, int rbSize, int qpskNum);

        ReturnInfo SetTxSPC(bool on1off);

        ReturnInfo SetRxSPC(bool on1off);

        ReturnInfo SetUERprtOn(string UERprtOn);

        ReturnInfo SetDutIP(string BEID, string DutIP);

        ReturnInfo SetMCC(int? mcc);

        ReturnInfo SetMNC(int? mnc);

        ReturnInfo SetMNCLen(int? mnc);

        ReturnInfo SetAuthKey(string security);

        ReturnInfo SetAuthKeyValue(string AuthKeyValue);

        ReturnInfo SetAlgorithm(string Algorithm);

        ReturnInfo SetOperator(string Operator);

        ReturnInfo SetOpValue(string OpValue);

        ReturnInfo SetAMF(string AMF);

        ReturnInfo SetNASSecu(string NASSecu);

        /// <summary>
        /// 吞吐量 (Mbit/s)
        /// </summary>
        ReturnInfo ReadTPT(int tptPacketNumber, out double tpt, out double tptMax);
        #endregion

        #region 信道模拟
        ReturnInfo SetCMChannelModel(string cmModel);

        ReturnInfo SetAWGN(string value);

        ReturnInfo SetMtrxOn(bool onoff);

        /// <summary>
        /// applyDelay defaults to 1000 when it is omitted.
        /// </summary>
        ReturnInfo SetPhi(int phi, int applyDelay = 1000);

        ReturnInfo SetRefAngle(int angle);

        ReturnInfo SetTxElev(int angle);

        ReturnInfo SetRxElev(int angle);

        /// <summary>
        /// Takes an integer antenna index and a double position.
        /// </summary>
        ReturnInfo SetTxAntPos(int tx, double pos);

        ReturnInfo SetAntTypeUser();

        ReturnInfo SetTxAntTypeUser();

        /// <summary>
        /// Takes an antenna number and a path; LoadTxAntFile has the same signature.
        /// </summary>
        ReturnInfo LoadAntFile(int antNum, string path);

        ReturnInfo LoadTxAntFile(int antNum, string path);

        /// <summary>
        /// Takes the server endpoint as an IPEndPoint, a user name and password, and both fileName
        /// and remotefileName.
        /// </summary>
        ReturnInfo UploadFile2CM(IPEndPoint serverIpPort, string userName, string userPwd, string fileName, string remotefileName);

        ReturnInfo SetOutputPower(double power);

        ReturnInfo GetOutputPower(out double power);

        /// <summary>
        /// Imbs come back in an out double array whose length the interface does not fix.
        /// </summary>
        ReturnInfo GetImbs(out double[] imbs);

        /// <summary>
        /// 写入逆矩阵 (2x2 或 4x4)
        /// </summary>
        ReturnInfo ApplyInverseMatrix(Complex[,] im);

        /// <summary>
        /// 应用矩阵
        /// </summary>
        ReturnInfo SetApplyMatrix();

        /// <summary>
        /// 写入逆矩阵 (同 ApplyInverseMatrix)
        /// </summary>
        ReturnInfo WriteMatrix(Complex[,] im);

        /// <summary>
        /// 应用矩阵 (同 SetApplyMatrix)
        /// </summary>
        ReturnInfo ApplyMatrix();
        #endregion
    }
}
