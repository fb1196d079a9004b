/*
 * Implements the IMeterUXM7515A meter contract without touching any instrument. Each method here
 * that returns ReturnInfo builds the same ReturnInfo(true, 0, null), and the query methods fill
 * their out parameters with generated numbers instead of measurements. Most readings come from one
 * shared formula that maps a fresh Random draw into the range -120 to -20 with three decimals. The
 * only state is the power and tptRandom fields: SetOutputPower and SetPhi write them, and ReadTPT
 * reads them to shape a throughput curve. A caller wanting a controlled throughput should
 * therefore call SetOutputPower and SetPhi before ReadTPT; the other setters and commands record
 * nothing, so their order has no effect.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;
using System.Net;
using System.Numerics;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.UXM7515A
{
    public partial class UXM7515ASimulator : IMeterUXM7515A
    {
        #region 常量

        /// <summary>
        /// Fixed identifier returned by GetDeviceID. Being const, its value is compiled into any
        /// assembly that references it, so changing it also requires rebuilding those callers.
        /// </summary>
        public const string DeviceID = "d736f683b2de4d5cb6930bc96af";

        #endregion

        #region Property

        public string GetDeviceID()
        {
            return DeviceID;
        }

        /// <summary>
        /// 是否为标准链路
        /// </summary>
        public bool ConnStandard { set; get; }

        #endregion

        #region Method

        #region IMeter 接口实现

        /// <summary>
        /// Fader and matrix commands keep no state: the arguments are not stored, so no later query
        /// can reflect what was applied here.
        /// </summary>
        public ReturnInfo AlterFaderState(int fdr, int state)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo ApplyInverseMatrix(Complex[,] im)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo ApplyInverseMatrix(Complex[,] im, int state)
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// Neither Connect overload opens a link or validates the address, and IsConnected further
        /// down gives the same result whether or not Connect was called.
        /// </summary>
        public ReturnInfo Connect(string gpibAddress, bool isCM)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// lastTxMeas uses the shared reading formula: NextDouble() lies in [0, 1), times -100
        /// gives (-100, 0], and minus 20 gives (-120, -20], rounded to 3 decimals. A draw of 0.25
        /// yields -45.0.
        /// </summary>
        public ReturnInfo CorrectUplinkStatus(out double lastTxMeas, double inPwr = 10)
        {
            lastTxMeas = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            return new ReturnInfo(true ,0 ,null);
        }

        /// <summary>
        /// Nothing is held open, so calling Dispose repeatedly, or before Connect, yields the same
        /// result.
        /// </summary>
        public ReturnInfo Dispose()
        {
            return new ReturnInfo(true, 0, null);
        }



        /// <summary>
        /// Builds a 2x2 matrix with every element equal to Complex.One, i.e. 1 + 0i, and returns it
        /// as the string produced by YamlHelper.Serializer rather than as the array; callers must
        /// parse that text to get the values back.
        /// </summary>
        public ReturnInfo GetAWGNMatrix(out string matrix)
        {
            Complex[,] c = new Complex[2, 2];
            c[0, 0] = Complex.One;
            c[0, 1] = Complex.One;
            c[1, 0] = Complex.One;
            c[1, 1] = Complex.One;
            matrix = YamlHelper.Serializer(c);
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// Like the other single readings, ECC, gain, output power and R12 are each drawn from a
        /// new Random instance, so no setter influences them.
        /// </summary>
        public ReturnInfo GetECC(out double ecc)
        {
            ecc = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo GetGain(out double gain)
        {
            gain = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo GetImbs(out double[] imb)
        {
            imb = new double[4];
            imb[0] = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            // Elements 1 to 3 are chained: each seed is the previous element truncated toward
            // zero, so -45.678 seeds with -45. Random uses the absolute value of a negative seed,
            // so that behaves as seed 45. As a result imb[1] to imb[3] depend only on the integer
            // part of imb[0], and two calls whose first element shares an integer part give
            // identical remaining elements.
            imb[1] = Math.Round(new Random((int)imb[0]).NextDouble() * -100 - 20, 3);
            imb[2] = Math.Round(new Random((int)imb[1]).NextDouble() * -100 - 20, 3);
            imb[3] = Math.Round(new Random((int)imb[2]).NextDouble() * -100 - 20, 3);
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// The value is random and unrelated to the power stored by SetOutputPower, so setting a
        /// power and reading it back does not return that power.
        /// </summary>
        public ReturnInfo GetOutputPower(out double power)
        {
            power = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo GetProtocolEmbeddedData(string testFileModel, out LTEActiveData activeData)
        {
            Random r = new Random();
            // Symbol takes r.Next(), a non-negative int below int.MaxValue. The four double fields
            // each use the shared -120 to -20 formula with their own Random.
            activeData = new LTEActiveData
            {
                Symbol = r.Next(),
                PARcv = Math.Round(new Random().NextDouble() * -100 - 20, 3),
                SARcv = Math.Round(new Random().NextDouble() * -100 - 20, 3),
                PSARPhase = Math.Round(new Random().NextDouble() * -100 - 20, 3),
                Interval = Math.Round(new Random().NextDouble() * -100 - 20, 3)
            };
            return new ReturnInfo(true, 0, null); ;
        }





        public ReturnInfo GetR12(out double r12)
        {
            r12 = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo Initialize()
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo IntraLTEHandover(int cell)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo IsConnected()
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo LoadAntFile(int antNum, string path)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo LoadTxAntFile(int antNum, string path)
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// Throughput follows an arctangent curve of power + 80 + tptRandom scaled by 0.2, and
        /// tptMax is always 100. With the default power = 0 and tptRandom = 0 the argument is 16,
        /// and atan(16) ≈ 1.508 gives about 120.3 before clamping, so an unconfigured instance
        /// reports 100.
        /// </summary>
        public ReturnInfo ReadTPT(int tptPacketNumber, out double tpt, out double tptMax)
        {
            tptMax = 100;
            // Worked values with tptRandom = 0: power -80 gives atan(0) = 0 and tpt 60; power -75
            // gives atan(1) ≈ 0.785 and tpt ≈ 91.4; power -100 gives atan(-4) ≈ -1.326 and tpt ≈
            // 7.0. Since atan stays inside (-π/2, π/2), the raw value stays between about -2.8 and
            // 122.8.
            tpt = (Math.Atan((power + 80 + tptRandom) * 0.2) + 1) * 40 + 20;
            tpt = tpt > 100 ? 100 : tpt;
            // This runs after the clamp, so any power below -120 forces 0 regardless of tptRandom.
            // Exactly -120 still goes through the curve, giving about 2.1 with tptRandom = 0.
            if (power < -120) tpt = 0;
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo ReConnect(double connectPower = -20)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetAntTypeUser()
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetASEM(int aes)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetAWGN(string value)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetAWGNPower(double power)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetAWGNOn(bool onoff)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetBand(string bandNumber)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetBandWidth(double bw)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetBHType(string type)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetCallDrop(bool onoff)
        {
            return new ReturnInfo(true, 0, null);
        }



        public ReturnInfo SetCallTimer(int? time)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetCellStat(bool onoff)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetCMChannelModel(string cmModel)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetDLAntCfg(string cfg)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetDLHARQ(string value)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetDLMCS(int sum, int dLMCS)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetDLRB(int sum, int dLStart, int dLSize)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetDLSFrame(int sum, string value)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetDPOnOff(bool onoff)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetDuplexMode(string type)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetEIPMode(bool onoff)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetMCC(int? mcc)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetMNCLen(int? mnc)
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// Last value passed to SetOutputPower; ReadTPT reads it as the main input of the
        /// throughput curve.
        /// </summary>
        private double power = 0;
        /// <summary>
        /// Offset written by SetPhi and added to power in ReadTPT, which shifts the throughput
        /// curve along the power axis. It starts at 0.
        /// </summary>
        private double tptRandom = 0;

        /// <summary>
        /// Storing the value is the only effect: the next ReadTPT uses it, while GetOutputPower
        /// does not.
        /// </summary>
        public ReturnInfo SetOutputPower(double power)
        {
            this.power = power;
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetPDSCHPA(string value)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetPDSCHPB(string value)
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// Derives tptRandom from the clock alone. The seed is the current millisecond, so s can
        /// take only 1000 distinct values. Two decimal digits of the scaled number are picked by
        /// the current millisecond and combined into a small integer, and then a fraction is added,
        /// giving an offset of roughly -20 to 20 for ReadTPT.
        /// </summary>
        public ReturnInfo SetPhi(int phi, int applyDelay = 1000)
        {
            // 生成一个[0,1)的浮点数
            double s = new Random(DateTime.Now.Millisecond).NextDouble();
            // 将[0,1)转换为整数
            uint v = (uint)(s * 1e10);
            // 获取当前时间的 毫秒
            int t = DateTime.Now.Millisecond;
            // 百位
            int hundreds = t / 100;
            // 个位
            int units = t % 10;

            // 获取相应的数字
            uint highDigit = (v / (uint)Math.Pow(10, hundreds)) % 10;
            // With millisecond 345, hundreds = 3 and units = 5. For v = 1234567890, highDigit is
            // (v / 1000) % 10 = 7 and lowDigit is (v / 100000) % 10 = 5.
            uint lowDigit = (v / (uint)Math.Pow(10, units)) % 10;

            // 拼接
            int combined = (int)highDigit * 10 + (int)lowDigit - 50;
            // Continuing the example, combined is 7 * 10 + 5 - 50 = 25. The fraction takes (s -
            // 0.5) scaled by 1e10 modulo 10; C# keeps the sign of the dividend, so it lies in
            // (-10, 10) and is negative whenever s < 0.5.
            double fraction = ((s - 0.5) * 1e10) % 10;

            // Values beyond ±10 are folded with %, which also keeps the sign, so 25 becomes 5 and
            // -37 becomes -7. Values from -10 to 10 pass through unchanged, so this part ends in
            // -10..10.
            tptRandom = Math.Abs(combined) > 10 ? combined % 10 : combined;
            // Adding the fraction rounded to two decimals puts the final offset strictly between
            // -20 and 20. In ReadTPT each unit of tptRandom moves the curve exactly as one unit of
            // extra power would.
            tptRandom += Math.Round(fraction, 2);

            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetPMax(int? pMax)
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// Unlike SetOutputPower, this setter does not touch the power field, so it has no effect
        /// on ReadTPT.
        /// </summary>
        public ReturnInfo SetPower(double power)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetRCHannel(int channel)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetRefAngle(int angle)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetRRCSecu(int integrity)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetRxElev(int angle)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetTDDSSf(string ssf)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetTDDULDLCfg(int? cfg)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetTPC(bool onoff)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetTPCMode(string mode)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetTPTPacketNumber(int tptPacketNumber)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetTransMode(string mode)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetTxAntTypeUser()
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetTxElev(int angle)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetULMCS(int sum, int ulMCS)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetULRB(int sum, int ulStart, int ulSize)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetULSFrame(int sum, string value)
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// Each of main, sub and phase is drawn independently from the shared formula. Phase is
        /// therefore a value in [-120, -20], like the power-style readings, rather than a separate
        /// angle range.
        /// </summary>
        public ReturnInfo SoundOut(Complex[,] im, string testFileModel, out double main, out double sub, out double phase)
        {
            main = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            sub = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            phase = Math.Round(new Random().NextDouble() * -100 - 20, 3);
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo TurnOffBackupCell()
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo TurnOffCall()
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo TurnOnBackupCell()
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo TurnOnCall()
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// No file transfer takes place, and the endpoint, user name and password are neither
        /// checked nor stored.
        /// </summary>
        public ReturnInfo UploadFile2CM(IPEndPoint serverIpPort, string userName, string userPwd, string fileName, string remotefileName)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo UseIM(bool onoff)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo RFOutA1(string rfName)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo RFOutA2(string rfName)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo RFOutB1(string rfName)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo RFOutB2(string rfName)
        {
            return new ReturnInfo(true, 0, null);
        }
        /// <summary>
        /// This and the security and identity setters that follow (IMSI, keys, algorithm, operator
        /// values) store nothing, so no later query can reveal what was set.
        /// </summary>
        public ReturnInfo SetInActTimer(string inActTimer)           //一致性的RRCUE测试
        {
            return new ReturnInfo(true, 0, null); ;
        }

        public ReturnInfo SetHMethod()
        {
            return new ReturnInfo(true, 0, null); ;
        }

        public ReturnInfo SetMNC(int? mnc)
        {
            return new ReturnInfo(true, 0, null); ;
        }

        public ReturnInfo SetUERprtOn(string UERprtOn)
        {
            return new ReturnInfo(true, 0, null); ;
        }

        public ReturnInfo SetSecurity(string security)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetSecurityKey(string security)
        {
            return new ReturnInfo(true, 0, null); ;
        }

        public ReturnInfo SetIMSIType(string IMSIType)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetIMSI(string IMSI)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetAlgorithm(string Algorithm)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetAuthKey(string AuthKey)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetAuthKeyValue(string KeyK)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetOperator(string Operator)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetOpValue(string OpValue)
        {
            return new ReturnInfo(true, 0, null);
        }
        
        public ReturnInfo SetAMF(string AMF)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetRRCSecu(string RRCSecu)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetNASSecu(string NASSecu)
        {
            return new ReturnInfo(true, 0, null);
        }
        /// <summary>
        /// Both identifiers are ignored and no network address is parsed, so malformed input still
        /// yields the same ReturnInfo.
        /// </summary>
        public ReturnInfo SetDutIP(string BEID, string DutIP)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetMtrxOn(bool onoff)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetAWGNCovState(string mode) 
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetApplyMatrix()
        {
            return new ReturnInfo(true, 0, null);
        }
        public ReturnInfo SetAWGNState(bool state)
        {
            return new ReturnInfo(true, 0, null);
        }
        public ReturnInfo SetUlMacPad(bool isOpen)
        {
            return new ReturnInfo(true, 0, null);
        }
        public ReturnInfo SetDlMacPad(bool isOpen)
        {
            return new ReturnInfo(true, 0, null);
        }
        /// <summary>
        /// Resource-block values are not validated: rbStart and rbSize may overlap or exceed any
        /// bandwidth without changing the outcome.
        /// </summary>
        public ReturnInfo SetDLRBInfo(int num, bool isAlloc, int rbStart, int rbSize, int qpskNum)
        {
            return new ReturnInfo(true, 0, null);
        }
        public ReturnInfo SetULRBInfo(int num, bool isAlloc, int rbStart, int rbSize, int qpskNum)
        {
            return new ReturnInfo(true, 0, null);
        }


        public ReturnInfo SetTxSPC(bool on1off)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetRxSPC(bool on1off)
        {
            return new ReturnInfo(true, 0, null);
        }

        /// <summary>
        /// Antenna positions are not recorded, so readings such as SoundOut and GetGain are not
        /// influenced by them.
        /// </summary>
        public ReturnInfo SetTxAntPos(int tx, double pos)
        {
            return new ReturnInfo(true, 0, null);
        }

        public ReturnInfo SetRxAntPos(int rx, double pos)
        {
            return new ReturnInfo(true, 0, null);
        }

        #endregion

        #endregion
    }
}
