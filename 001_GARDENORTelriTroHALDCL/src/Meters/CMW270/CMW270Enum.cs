/*
 * Groups the enumerations the meter code uses for test modes, scheduling, converter ports, cell
 * states, reliability codes, connection types and command names, with a further set nested in the
 * static class BT. CMW270Enum declares no members of its own, so each enum is reached through it,
 * as in CMW270Enum.TestMode.TRP. Most enums number their members implicitly from zero, so their
 * integer values follow declaration order, while Reliability, StopBits, BaudRate and LEPHY fix
 * their values explicitly.
 */
namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270
{
    public class CMW270Enum
    {
        /// <summary>
        /// Members take 0 through 26 in declaration order: TRP is 0 and TISBASE is 26. A mode
        /// inserted anywhere but at the end shifts the number of every mode after it.
        /// </summary>
        public enum TestMode
        {
            TRP,
            TIS,
            TRP8TIS,
            Log,          //Eval 专用，实际测量与 DAPP 类似   
            Phase,    //Eval 专用，实际测量与 DAPP 类似
            Log8Phase,            //Eval 专用，实际测量与 DAPP 类似
            Active1,
            Active2,
            EIRP,
            EIS,
            ICS,
            TIS8ICS,
            Real8Imag,
            Real,
            Imag,
            SWR,
            Quiet_Zone,
            EIRP8EIS,
            Desense,
            Device_Desense,
            TPT_TX,
            TPT_RX,
            TPT_TRX,
            ExpandPhase,
            GroupDelay,
            WIFIMIMO,
            TISBASE       //与 TIS 同样测量灵敏度 (CMW270BT)
        }

        public enum SchedulingType
        {
            ULRM,
            DLRM,
            UDEF
        }

        /// <summary>
        /// TX1 to RX4 alternate TX and RX on 0 to 7, TX11 to TX24 take 8 to 15, and RX11 to RX24
        /// take 16 to 23.
        /// </summary>
        public enum TXRXConverter
        {
            TX1,
            RX1,
            TX2,
            RX2,
            TX3,
            RX3,
            TX4,
            RX4,
            TX11,
            TX12,
            TX13,
            TX14,
            TX21,
            TX22,
            TX23,
            TX24,
            RX11,
            RX12,
            RX13,
            RX14,
            RX21,
            RX22,
            RX23,
            RX24
        }
        /// <summary>
        /// ILLEGAL is 0, so an unset Cell value reads as ILLEGAL.
        /// </summary>
        public enum Cell
        {
            ILLEGAL,
            ANY,
            ATT,
            CEST,
            ON,
            OFF,
            PEND,
            TBF
        }

        public enum SU
        {
            SUA1,
            SUA2,
            SUA3,
            SUA4,
            SUA012,
            SUA034,
            SUU1,
            SUU2,
            SUU3,
            SUU4,
            SUW,
            SUW1,
            SUW2,
            SUW3,
            SUW4
        }

        /// <summary>
        /// Values are explicit and leave gaps, so declaration order does not matter, and casting an
        /// integer such as 2 yields a value that matches no named member. ILLEGAL and ANY are the
        /// only negative members.
        /// </summary>
        public enum Reliability
        {
            ILLEGAL = -2,
            ANY = -1,
            OK = 0,
            MEASTMO = 1,
            OD = 3,
            UD = 4,
            TTMO = 6,
            AcqErr = 7,
            OoS = 8,
            RnA = 16,
            CNE = 19,
            CTNU = 20,
            CL = 21,
            RC = 26,
            UNIDERR = 102,
            StandardWrong = 70,
            BurstTypeWrong = 72
        }

        public enum ConnectionType
        {
            TEST,
            DAPP
        }

        /// <summary>
        /// Implicitly numbered 0 to 36. Names mix letter case, so matching them as strings, for
        /// example with Enum.Parse without ignoreCase, needs the exact spelling.
        /// </summary>
        public enum FunctionCMD
        {
            ORIGINATE,
            CALL_ISCONNECTED,
            CALL_STATE,
            CALL_POWer,
            QUERY_Power,
            CALL_POWer_UnConn,
            CALL_BAND,
            CALL_BCHannel,
            CALL_TXLevel,
            CALL_TCHannel,
            CALL_RCHannel,
            CALL_TCHannel_UnConn,
            CALL_IMSI,
            CALL_IMEI,
            AUTHEN_OFF,
            AUTHEN_ON,
            CFERRor_COUNt,
            INITIATE_CFERROR,
            INITiate_DONE,
            FETCH_CFERROR,
            TRIG,
            TRIG_SOUR,
            TraceWrite,
            AmpTrace,
            PhaseTrace,
            DuplexMode,
            OFFSET_Tr,
            OFFSET_Tw,
            OFFSET_Rr,
            OFFSET_Rw,
            OFFSET_Rr2,
            OFFSET_Rw2,
            CALL_TXMargin,
            CALL_TXLevel_Query,
            CALL_POWer_Query,
            CALL_BAND_Query,
            INITIATE_CFERROR_OFF
        }

        /// <summary>
        /// Static class that only nests enums, reached as CMW270Enum.BT.CellState and so on.
        /// </summary>
        public static class BT
        {
            public enum TestSystem
            {
                /// <summary>
                /// NULL is 0, so default(TestSystem) is NULL; BT_Classic and BT_LE follow as 1 and
                /// 2.
                /// </summary>
                NULL = 0,
                BT_Classic,
                BT_LE,
            }
            public enum OPMode
            {
                TestMode = 0,
                ConnectionMode,
                LETestMode,
                DirectTestMode,
                AdvertiserMode,
                StandAloneMode,
                RFTest,
                CNTest,
                LETMode,
            }

            /// <summary>
            /// Each value equals the count it names, so (int)StopBits.S2 gives 2 directly.
            /// </summary>
            public enum StopBits
            {
                S1 = 1,
                S2 = 2,
            }
            public enum BTTestMode
            {
                NULL = 0,
                Loopback,
                TxTest,
            }

            /// <summary>
            /// ON is 0, so an unset CellState reads as ON.
            /// </summary>
            public enum CellState
            {
                ON = 0,
                OFF,
                SBY,
                INQ,
                TCNN,
                TCON,
                CNN,
                CONN,
            }
            public enum BTBurstType
            {
                NULL = 0,
                BR,
                EDR,
                LE
            }
            public enum PacketType
            {
                NULL = 0,
                DH1,
                DH3,
                DH5,
                E21P,
                E23P,
                E25P,
                E31P,
                E33P,
                E35P,
            }

            /// <summary>
            /// Each value is the rate as an integer, so a cast gives it directly; for example,
            /// (int)BaudRate.B115k is 115200. The value, not the label, carries the rate, as B14K
            /// holds 14400.
            /// </summary>
            public enum BaudRate
            {
                B110 = 110,
                B300 = 300,
                B600 = 600,
                B12K = 1200,
                B24K = 2400,
                B48K = 4800,
                B96K = 9600,
                B14K = 14400,
                B19K = 19200,
                B28K = 28800,
                B38K = 38400,
                B57K = 57600,
                B115k = 115200,
                B234k = 230400,
                B460k = 460800,
                B500k = 500000,
                B576k = 576000,
                B921k = 921600,
                B1M = 1000000,
                B1M5 = 1152000,
                B2M = 2000000,
                B3M = 3000000,
                B3M5 = 3500000,
                B4M = 4000000
            }

            public enum LEPHY
            {
                LE1M = 0,
                LE2M = 1,
                LELR = 2
            }


            public enum LEPacketType
            {
                RFPHytest = 0,
                ADVertiser = 1
            }
        }
    }
}
