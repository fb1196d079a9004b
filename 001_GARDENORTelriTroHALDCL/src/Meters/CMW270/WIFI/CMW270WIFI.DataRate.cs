/*
 * Translates a requested WiFi data rate into CMW270 signalling and analysis settings by sending
 * SCPI-style command strings through gpib.Control. SetdataRate optionally restricts the basic-rate
 * tables first. It then restricts the DSSS, OFDM, OMCS or VHTC rate table to the one chosen rate
 * and sends the command that GetCmd returns for "RXRATE". SetdataRateFilter reads the shared
 * modFilter field and maps the same rates to modulation names. It passes each name to
 * SetModFilter, which sends either that name or "ALL". Both rate methods report success through a
 * ReturnInfo that starts as not OK; an unlisted rate leaves it not OK and sets a message.
 */
using System;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
    /// <summary>
    /// CMW270_WIFI
    /// </summary>
    public partial class CMW270WIFI : CMW270Base, IMeterCMW270WIFI
    {
        /// <summary>
        /// Sends the instrument commands for one data rate in a fixed order: the PER rate if
        /// isPerAck is set, then the optional basic-rate restriction, then the per-rate table and
        /// RXRATE commands. It returns isOK true for every rate the switch lists, and false with a
        /// message for any other.
        /// </summary>
        private ReturnInfo SetdataRate(WifiDataRate dRate)
        {
            // ret stays not OK unless execution reaches the end of the switch, so the default
            // branch only has to fill in the message.
            ReturnInfo ret = new ReturnInfo(false);

            // SetPerDataRate receives the same rate before any SRATes command is sent, and its
            // result does not change ret.
            if (isPerAck)
                SetPerDataRate(dRate);

            // ToUpper makes the match case-insensitive, so "true" and "True" both enable this
            // block, as does any longer string that contains TRUE. A null basicrateEnable throws
            // NullReferenceException here, before any rate command is sent.
            if (wifiModel.publicPart.basicrateEnable.ToUpper().Contains("TRUE")) //BasicRate设置（11b/g/gn模式下的 11Mbps,5.5Mbps,2Mbps or 1Mbps 于所有模式下无影响）
            {
                //11g/gn模式的情况下，限制为OFDM速率
                if (wifiModel.publicPart.band.bandNum.Contains("802.11g") ||
                    wifiModel.publicPart.band.bandNum.Contains("802.11gn"))
                {
                    // Contains is a substring test, so a bandNum of "802.11gn" satisfies this
                    // block and also the OFDM block below. In that case both the DSSS and the OFDM
                    // tables are reduced to their first entry.
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf MANDatory,DISabled,DISabled,DISabled",
                        signalNum));
                    // The pause after each configuration command gives the instrument time before
                    // the next command arrives; the same DoBusyWait(100) follows every command in
                    // this block.
                    CommonFunction.DoBusyWait(100);
                }

                //11an/gn/ac模式的情况下，限制为OFDM速率
                if (wifiModel.publicPart.band.bandNum.Contains("802.11an") ||
                    wifiModel.publicPart.band.bandNum.Contains("802.11gn") ||
                    wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                {
                    // The OFDM table has eight entries, in contrast to the four of the DSSS table.
                    // Only the first stays MANDatory and the rest are DISabled.
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf MANDatory,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled",
                        signalNum));
                    CommonFunction.DoBusyWait(100);
                    // Sets the measurement burst type to MIXed. The command does not depend on
                    // signalNum, so it is the same for every signalling instance.
                    gpib.Control("CONFigure:WLAN:MEAS:ISIGnal:BTYPe MIXed");
                    CommonFunction.DoBusyWait(100);
                }
            }

            // Each case sends one SRATes table with a single entry enabled, then usually RXRATE.
            // This switch runs after the basic-rate block, so its table command is the last one
            // sent for that table. Example: with basic rate on, band 802.11g and dRate BR34,
            // DSSSconf is first set to MANDatory,DISabled,DISabled,DISabled. OFDMconf is then set
            // with only its second entry MANDatory.
            switch (dRate)
            {
                #region The number of available data rates limited to 1Mbit/s - Support All IQXel Plus
                case WifiDataRate.D1MBit: //'下面速率设置都是0.33 版本才会用到的,给Wibro/Wimax使用的,pe版本都不会应用到
                    // The four DSSSconf positions follow the order of the four DSSS cases below,
                    // from 1 to 11 Mbit/s. The DSSS cases send no RXRATE command.
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf MANDatory,DISabled,DISabled,DISabled",
                        signalNum));
                    break;
                #endregion

                #region The number of available data rates limited to 2Mbit/s - Support All IQXel Plus
                case WifiDataRate.D2MBits:
                    // The single MANDatory entry moves one position to the right for each higher
                    // DSSS rate; here it is in the second position.
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf DISabled,MANDatory,DISabled,DISabled",
                        signalNum));
                    break;
                #endregion

                #region The number of available data rates limited to 5.5Mbit/s  - Support All IQXel Plus
                case WifiDataRate.C55Mbits:
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf DISabled,DISabled,MANDatory,DISabled",
                        signalNum));
                    break;
                #endregion

                #region The number of available data rates limited to 11Mbit/s  - Support All IQXel Plus
                case WifiDataRate.C11Mbits:
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:DSSSconf DISabled,DISabled,DISabled,MANDatory",
                        signalNum));
                    break;
                #endregion

                #region The number of available data rates limited to 6Mbit/s  - Support All IQXel Plus
                case WifiDataRate.BR12:
                    // The eight OFDMconf positions follow the order of the eight OFDM cases, BR12
                    // through Q6M34, as the region titles give them from 6 to 54 Mbit/s.
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf MANDatory,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled",
                        signalNum));
                    // Unlike the MCS7 to MCS9 cases, this passes the enum value itself as the
                    // RXRATE argument, not a literal string.
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 9Mbit/s  - Support All IQXel Plus
                case WifiDataRate.BR34:
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,MANDatory,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled",
                        signalNum));
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 12Mbit/s  - Support All IQXel Plus
                case WifiDataRate.QR12:
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,MANDatory,DISabled,DISabled,DISabled,DISabled,DISabled",
                        signalNum));
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 18Mbit/s  - Support All IQXel Plus
                case WifiDataRate.QR34:
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,MANDatory,DISabled,DISabled,DISabled,DISabled",
                        signalNum));
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 24Mbit/s  - Support All IQXel Plus
                case WifiDataRate.Q1M12:
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,MANDatory,DISabled,DISabled,DISabled",
                        signalNum));
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 36Mbit/s - Support All IQXel Plus
                case WifiDataRate.Q1M34:
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,DISabled,MANDatory,DISabled,DISabled",
                        signalNum));
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 48Mbit/s - Support All IQXel Plus
                case WifiDataRate.Q6M23:
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,MANDatory,DISabled",
                        signalNum));
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 54Mbit/s - Support All IQXel Plus
                case WifiDataRate.Q6M34:
                    // The last of the eight OFDM positions is the only MANDatory one for the
                    // highest OFDM rate.
                    gpib.Control(string.Format(
                        "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OFDMconf DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,DISabled,MANDatory",
                        signalNum));
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region he number of available data rates limited to 6.5Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS0:
                    // The MCS cases choose the table by band. A bandNum containing 802.11ax or
                    // 802.11ac selects the VHTC setting; any other band selects the eight-entry
                    // OMCSconf table.
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        // Under 802.11ax or 802.11ac, every case from MCS0 through MCS7 sends this
                        // same MC07 value. Only the OMCSconf branch differs from one case to the
                        // next.
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum));
                    }
                    else
                    {
                        // In OMCSconf the single SUPPorted position is the MCS index plus one.
                        // MCS0 is the first position and MCS7 the eighth.
                        gpib.Control(string.Format(
                            "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf SUPPorted,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported",
                            signalNum));
                    }

                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 13Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS1:
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum));
                    }
                    else
                    {
                        gpib.Control(string.Format(
                            "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,SUPPorted,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported",
                            signalNum));
                    }

                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 19.5Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS2:
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum));
                    }
                    else
                    {
                        gpib.Control(string.Format(
                            "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,SUPPorted,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported",
                            signalNum));
                    }

                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 26Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS3:
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum));
                    }
                    else
                    {
                        gpib.Control(string.Format(
                            "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,SUPPorted,NOTSupported,NOTSupported,NOTSupported,NOTSupported",
                            signalNum));
                    }

                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 39Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS4:
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum));
                    }
                    else
                    {
                        gpib.Control(string.Format(
                            "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,SUPPorted,NOTSupported,NOTSupported,NOTSupported",
                            signalNum));
                    }

                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 52Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS5:
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum));
                    }
                    else
                    {
                        gpib.Control(string.Format(
                            "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,SUPPorted,NOTSupported,NOTSupported",
                            signalNum));
                    }

                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 58.5Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS6:
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum));
                    }
                    else
                    {
                        gpib.Control(string.Format(
                            "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,SUPPorted,NOTSupported",
                            signalNum));
                    }

                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                #region The number of available data rates limited to 65Mbit/s - Support 3100/3200
                case WifiDataRate.MCS7:
                case WifiDataRate.MCS07:
                    // MCS7 and MCS07 share one body, so both produce identical commands.
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC07", signalNum));
                    }
                    else
                    {
                        gpib.Control(string.Format(
                            "CONFigure:WLAN:SIGN{0}:CONNection:SRATes:OMCSconf NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,NOTSupported,SUPPorted",
                            signalNum));
                    }

                    // The literal "MCS7" makes the RXRATE argument the same whether the caller
                    // passed MCS7 or MCS07.
                    gpib.Control(GetCmd("RXRATE"), "MCS7");
                    break;
                #endregion

                #region The number of available data rates limited to 72--802.11ac模式,8<Nss<9 - Support 3100/3200
                case WifiDataRate.MCS8:
                case WifiDataRate.MCS08:
                    // MCS8 has no OMCSconf branch. For bands other than 802.11ax and 802.11ac,
                    // only the RXRATE command is sent.
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC08", signalNum));
                    }

                    // The literal "MCS8" unifies the RXRATE argument for MCS8 and MCS08, as the
                    // MCS7 case does.
                    gpib.Control(GetCmd("RXRATE"), "MCS8");
                    break;
                #endregion

                #region The number of available data rates limited to 72--802.11ac模式,九<Nss<10 - Support 3100/3200
                case WifiDataRate.MCS9:
                case WifiDataRate.MCS09:
                    // MCS9 follows the same pattern as MCS8. VHTC MC09 goes only to 802.11ax or
                    // 802.11ac bands, and RXRATE always receives "MCS9".
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax") ||
                        wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC09", signalNum));
                    }

                    gpib.Control(GetCmd("RXRATE"), "MCS9");
                    break;
                #endregion

                #region The number of available data rates limited to 72.1--802.11ac模式,10<Nss<11
                case WifiDataRate.MCS10:
                case WifiDataRate.MCS11:
                    // Only an 802.11ax bandNum sends a VHTC setting here, and it sends MC09. An
                    // 802.11ac bandNum gets no rate-table command for MCS10 or MCS11.
                    if (wifiModel.publicPart.band.bandNum.Contains("802.11ax"))
                    {
                        gpib.Control(string.Format("CONF:WLAN:SIGN{0}:CONN:SRAT:VHTC MC09", signalNum));
                    }

                    // The enum is passed directly, so MCS10 and MCS11 give different RXRATE
                    // arguments even though they share the VHTC value.
                    gpib.Control(GetCmd("RXRATE"), dRate);
                    break;
                #endregion

                // An unlisted rate returns at once with the message set. The PER and basic-rate
                // commands above have already been sent by then.
                default:
                    ret.message = "Wifi TRP dataRate is error";
                    return ret;
            }

            // Reached only through a break from a listed case.
            ret.isOK = true;
            return ret;
        }

        //for CMW270/500 自己增加的方法，如果想要使用请自行调用,这个方法是WLAN CI Siganal Analysis page--Short control--Waveform analysis Filter param
        private ReturnInfo SetdataRateFilter(WifiDataRate dRate)
        {
            // Chooses a modulation name for the rate and hands it to SetModFilter together with
            // the modFilter field. Whether the filter is applied or reset to "ALL" is therefore
            // decided by the state of modFilter when this runs.
            ReturnInfo ret = new ReturnInfo(false);

            // The OFDM rates share names in pairs: BR12 and BR34 give BPSK, QR12 and QR34 give
            // QPSK, the Q1M pair gives QAM16 and the Q6M pair gives QAM64. The DSSS rates each get
            // their own name.
            switch (dRate)
            {
                #region The number of available data rates limited to 1Mbit/s - Support All IQXel Plus
                case WifiDataRate.D1MBit: //'下面速率设置都是0.33 版本才会用到的,给Wibro/Wimax使用的,pe版本都不会应用到
                    // Every listed case passes modFilter unchanged. When modFilter is false, the
                    // chosen name is ignored and "ALL" is sent.
                    SetModFilter("DBPS", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 2Mbit/s - Support All IQXel Plus
                case WifiDataRate.D2MBits:
                    SetModFilter("DQPS", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 5.5Mbit/s  - Support All IQXel Plus
                case WifiDataRate.C55Mbits:
                    // The two CCK rates use separate names, CCK5_5 and CCK11, so the filter can
                    // tell them apart.
                    SetModFilter("CCK5_5", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 11Mbit/s  - Support All IQXel Plus
                case WifiDataRate.C11Mbits:
                    SetModFilter("CCK11", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 6Mbit/s  - Support All IQXel Plus
                case WifiDataRate.BR12:
                    SetModFilter("BPSK", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 9Mbit/s  - Support All IQXel Plus
                // BR34 uses the same filter as BR12, so switching between these two rates sends an
                // identical ModFilter command.
                case WifiDataRate.BR34:
                    SetModFilter("BPSK", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 12Mbit/s  - Support All IQXel Plus
                case WifiDataRate.QR12:
                    SetModFilter("QPSK", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 18Mbit/s  - Support All IQXel Plus
                case WifiDataRate.QR34:
                    SetModFilter("QPSK", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 24Mbit/s  - Support All IQXel Plus
                case WifiDataRate.Q1M12:
                    SetModFilter("QAM16", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 36Mbit/s - Support All IQXel Plus
                case WifiDataRate.Q1M34:
                    SetModFilter("QAM16", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 48Mbit/s - Support All IQXel Plus
                case WifiDataRate.Q6M23:
                    SetModFilter("QAM64", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 54Mbit/s - Support All IQXel Plus
                case WifiDataRate.Q6M34:
                    SetModFilter("QAM64", modFilter);
                    break;
                #endregion

                #region he number of available data rates limited to 6.5Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS0:
                    // MCS0 maps to BPSK, the same filter name as the lowest OFDM rate.
                    SetModFilter("BPSK", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 13Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS1:
                 // MCS1 and MCS2 both map to QPSK, MCS3 and MCS4 to QAM16, and MCS5 through MCS7
                 // to QAM64.
                 SetModFilter("QPSK", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 19.5Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS2:
                    SetModFilter("QPSK", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 26Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS3:
                    SetModFilter("QAM16", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 39Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS4:
                    SetModFilter("QAM16", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 52Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS5:
                    SetModFilter("QAM64", modFilter);
                   break;
                #endregion

                #region The number of available data rates limited to 58.5Mbit/s - Support All IQXel Plus
                case WifiDataRate.MCS6:
                    SetModFilter("QAM64", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 65Mbit/s - Support 3100/3200
                case WifiDataRate.MCS7:
                    SetModFilter("QAM64", modFilter);
                    break;
                // MCS07 has its own case but sends the same QAM64 filter as MCS7.
                case WifiDataRate.MCS07:
                    SetModFilter("QAM64", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 72--802.11ac模式,8<Nss<9 - Support 3100/3200
                case WifiDataRate.MCS8:
                case WifiDataRate.MCS08:
                    // MCS8, MCS9 and their two-digit aliases are the only rates mapped to QAM256.
                    SetModFilter("QAM256", modFilter);
                    break;
                #endregion

                #region The number of available data rates limited to 72--802.11ac模式,九<Nss<10 - Support 3100/3200
                case WifiDataRate.MCS9:
                case WifiDataRate.MCS09:
                    SetModFilter("QAM256", modFilter);
                    break;
                #endregion

                // MCS10 and MCS11 are not listed here, so they take this branch. They send no
                // filter command and return not OK, even though SetdataRate accepts them.
                default:
                    ret.message = "Wifi TRP dataRate is error";
                    return ret;
            }

            // Reached only after one SetModFilter call has been made.
            ret.isOK = true;
            return ret;
        }

        /// <summary>
        /// 设置Filter,配合SetdataRateFilter一起使用
        /// </summary>
        /// <param name="argModFilter">速率</param>
        /// <param name="enModFilter">enable or disable</param>
        private void SetModFilter(string argModFilter, bool enModFilter)
        {
            // Both branches send the command that GetCmd returns for "ModFilter" and differ only
            // in the argument. Example: ("QAM64", false) sends "ALL" and never uses "QAM64".
            if (enModFilter)
                gpib.Control(GetCmd("ModFilter"), argModFilter);
            else
                gpib.Control(GetCmd("ModFilter"), "ALL");
            // The pause follows both branches, so every SetModFilter call takes at least one
            // DoBusyWait(100), whichever argument it sent.
            CommonFunction.DoBusyWait(100);
        }
    }
}
