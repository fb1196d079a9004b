/*
 * Groups instrument command keys into three nested enums, one per instrument family. No member has
 * an explicit value, so each one takes its zero-based position within its own enum. Inserting or
 * reordering members shifts the number of every later member, and renaming a member changes the
 * text its ToString returns. Members of different enums can share a number, so a key means
 * something only together with its enum type.
 */
namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// 仪表指令的键; 每个键的 SCPI 文本在 Directive.ini 中, 由 CommonFunction.GetDirective 取得
    /// </summary>
    public static class EnumFunctionCMD
    {
        /// <summary>
        /// 安捷伦 E5071C 无源测试
        /// </summary>
        public enum Agilent5071CPassiveFunc
        {
            /// <summary>
            /// Twenty-three keys, so Init is 0 and Sweep_Type_Hold is 22; SetAverage through
            /// Command take 8 to 15.
            /// </summary>
            Init, Tovr, SweepType, SegmentTable, QSegmentTable, Fbw, SetPower, SetPowerSlope,
            SetAverage, SetAverageOrder, SetAverageAbort, SetAverageTimeout, ZEROING, FORMAT, SENSE, Command,
            OpCompleted, ReSetTrigger, Trigger_Channel, ClearAverage, SignalTriggerMeasurement, SWE_MEM, Sweep_Type_Hold,
        }

        /// <summary>
        /// R&amp;S CMW500 LTE 信令与测量
        /// </summary>
        public enum CMW500LTEFunc
        {
            /// <summary>
            /// The four preset keys take 0 to 3, so CMW500_Set_Signal_State is 4 and
            /// CMW500_Query_Conn_State is 8.
            /// </summary>
            CMW500_PreSet_Tw, CMW500_PreSet_Rw, CMW500_PreSet_OLNP, CMW500_PreSet_CLTP,
            CMW500_Set_Signal_State, CMW500_Query_Signal_State, CMW500_Reset, CMW500_Query_OPC,
            CMW500_Query_Conn_State, TEST_MODE_CALL_STATE, CMW500_Set_Conn_SigState,
            CMW500_Query_Duplex_Mode, CMW500_Set_Duplex_Mode, CMW500_Set_TDD_Config, MCU_TDD_SSF,
            CMW500_Query_Band, CMW500_Set_Band, CMW500_Set_Band_Follow,
            /// <summary>
            /// The seven UDEF_ keys take 18 to 24, right after CMW500_Set_Band_Follow at 17.
            /// </summary>
            UDEF_BAND_RESET, UDEF_FREQ_OFFSET, UDEF_BAND_INDICATOR, UDEF_UL_CHANNEL_MIN, UDEF_UL_CHANNEL_MAX, UDEF_DL_FREQ_MIN, UDEF_DL_CHANNEL_OFFSET,
            /// <summary>
            /// Set and Query variants are separate keys with their own values, for example
            /// CMW500_Set_Schedule_Type and CMW500_Query_Schedule_Type.
            /// </summary>
            CMW500_Set_Schedule_Type, CMW500_Query_Schedule_Type,
            CMW500_Set_UL_Channel, CMW500_Set_DL_Channel, CMW500_Query_UL_Channel, CMW500_Query_DL_Channel, CMW500_Query_Cell_State_All,
            CMW500_Set_UL_Frq, CMW500_Set_DL_Frq, CMW500_DL_SET_PWR_SingleChannel, CMW500_DL_QUERY_PWR_SingleChannel,
            TARGET_POWER_CHANGE, PSX1_MODE, PSX1_BOXW, CTS_PCC_SUB_BAND, CTS_UL_SCHDLTP,
            CSS_AUTH_STATE, CSS_SECU_NAS_IPR, CSS_SECU_AS_IPR, CSS_AUTH_ALGORITHM, CSS_AUTH_OP_STATE, CSS_AUTH_OP_CODE, CSS_AUTH_SECU_KEY, CSS_AUTH_RAND, CSS_IMSI,
            GSCN_MCC, GSCN_MNC_DIGITS, GSCN_MNC, GSCN_ACTS, CSP_INTRA_FREQ_REDIR_PRIO, CSP_LTE_REDIR_CDMA_MODE,
            CMW500_Query_ENP, CMW500_Set_ENP, CMW500_Set_Query_Session_Meas, CMW500_Set_Conn_Type, CMW500_Switch_Conn_SigSrc, CMW500_LTE_SIG1_Power_Control,
            CMW500_Set_MEAS_With_SSCH, CMW500_Set_MEAS_Subframe_Control, CMW500_Set_MEAS_MeasMode, CMW500_Set_MEAS_MeasLimit, CMW500_Setquery_MEAS_Postproc_I,
            CMW500_Set_MEAS_DFrame, CMW500_Set_MEAS_PCountInt, CMW500_Set_MEAS_UEPower, CMW500_SetQuery_MEAS_Trigger_MDirect, CMW500_SetQuery_MEAS_UEPType, CMW500_SetQuery_MEAS_UEPMCount,
            CMW500_Set_PCC_MEAS_EX_LPCM, CMW500_TXMContinual_Setting, POWER_LEVEL_CONTROL, POWER_LEVEL_CONTROL_TYPE, MAN_PLC_ENPM,
            CMW500_LTE_MultiEval_MeasMode, CMW500_LTE_MultiEval_PostEval_Enable, CMW500_LTE_MultiEval_PostEval_Number,
            CMW500_LTE_MultiEval_LimitSTOPCondition_LC, CMW500_LTE_MultiEval_LimitSTOPCondition_LS, CMW500_LTE_MultiEval_LimitSTOPCondition_RLV, CMW500_LTE_MultiEval_LimitSTOPCondition_MCON,
            CMW500_LTE_MultiEval_MeasControl_IdMTimer, LTE_SIG1_Power_Control_CHANGE_TP_1, LTE_SIG1_Power_Control_CHANGE_TP_2,
            CMW500_Query_MEAS_States, CMW500_Set_LTE_MEAS_TPUT_INST, CMW500_Query_LTE_MEAS_TPUT_INST, CMW500_Query_MEAS_UL_State,
            CMW500_Set_EX_ANT_LTE_SIG1, CMW500_SetQuery_PCC_EX_ANT, CMW500_Set_Bandwidth,
            /// <summary>
            /// These six keys close the enum, so a new key added after UL_RMC_OFFSET leaves every
            /// existing value where it is.
            /// </summary>
            UL_UDCH, UL_UDTT, DL_RMC, DL_RMC_OFFSET, UL_RMC, UL_RMC_OFFSET,
        }

        /// <summary>
        /// Keysight UXM E7515A LTE MIMO 及信道模拟 (CM)
        /// </summary>
        public enum UXMLTEMIMOFunc
        {
            /// <summary>
            /// SetStat is 0 as well, the same number as Init and CMW500_PreSet_Tw, so a bare cast
            /// value cannot tell these enums apart.
            /// </summary>
            SetStat, SetBHType, DUPMod, Setband, TADAPTUL, TSset, Setchann,
            ULALLOCON, ULALLOCSTS, ULALLOCMCS, DLALLOCON, DLALLOCSTS, DLALLOCMCS,
            SetSpowe, Settpcmode, SetEIPmod, GetEIPmode, SetEIPLev, CallDrop, CallDropT, AWGN, UEPOwCol, UEPOwL, UEPmaxL,
            Sasem, Settpc, DLAntCFG, TransMod, PADSCHS, PBDSCHS, DLHARQ, IntegrityAl, SetPowDynamic,
            Getstaiu, GetCallStat, StateTXMeas, Settptnum, Setctpt, DirTptM, StTptm, StTptms, FetchT,
            ChanSimul, ConfigMatrixEnable, ConfigPhi, ConfigApplyPhi, MetSRAngl, MiMoSTAccl, MiMoSReacl, MIMOSAWGNOn, MIMOSAWGNCoff,
            GetAWGNMatrix, SetAWGNPower, ConfigApplyUser, MiMoStFile, MiMoTxLApply, MiMoStTxLFile,
            FetchIca, FetchGain, FetchEcc, GetMatrixIlde, FetchChatrix, GetFFSigo, SetoFFsigo, SetChatrix, SetMatrix,
            R8ActiveDataA, R8ActiveDataB, R8ActiveDataOk, SetCellPower, SULMacREportON, SDLMacREportON, GETULREPORT, GETDLREPORT,
            HandControl, SetRFOutA1, SetRFOutA2, SetRFOutB1, SetRFOutB2, SetoffInTmrReg, SetHMeth,
            UERprt, Security, IMSITP, IMSI, ErRmip, Setremip, TSPCOnly, ERSPCOnly, SetTxAntPos, SetRxAntPos,
            GETDLRBStatus, GETULRBStatus, GETDLABRStatus, GETULABRStatus, GETDLABAIIcs, GETULABRIcs,
            /// <summary>
            /// MNCont and MNcont differ only in letter case. C# keeps them distinct, but a
            /// case-insensitive lookup such as Enum.Parse with ignoreCase set cannot separate them.
            /// </summary>
            GetManCo, ManCoL, MCLENGTH, LCMCLEG, LTbnd, Ltbdf, MNCont, MNcont, AuthKy, AuthK,
            /// <summary>
            /// AutenA/Autena and AutenkU/Autenku are also case-only pairs; the other neighbouring
            /// names here differ in spelling as well.
            /// </summary>
            AutenA, Autena, AutenkU, Autenku, AuttpO, Autty, AuthOV, Autho, AAMF, AMf, SsigAlg, SsigA,
        }
    }
}
