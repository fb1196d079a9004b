/*
 * Sets the control frame rates of a WLAN signalling connection by sending text commands through
 * gpib, with the arguments chosen from a WifiDataRate value. SetCtrlFrameRate reads class state
 * and changes none of it. That state is the mfrEnable and dfrEnable flags, the signalNum index,
 * the gpib connection, and the band name and channel width in wifiModel. For each listed rate it
 * sends an MFRControl/MFDef pair when mfrEnable is set and a DFRControl/DFD pair when dfrEnable is
 * set, calls CommonFunction.DoBusyWait(100) and reports success. A rate it does not list returns a
 * failed ReturnInfo with a message, without sending any command.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using System;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI
{
	public partial class CMW270WIFI : CMW270Base, IMeterCMW270WIFI, IMeterCMW270, IMeter, INumber, IConnect, IInteractive
	{
		/// <summary>
		/// Returns a ReturnInfo whose isOK becomes true only when dRate matches a case. If both
		/// flags are false, a matched rate sends no command but still waits and returns success, so
		/// success means the rate was accepted, not that anything was configured.
		/// </summary>
		private ReturnInfo SetCtrlFrameRate(WifiDataRate dRate)
		{
			// Starts as a failure so the default branch can return it with only a message added.
			ReturnInfo returnInfo = new ReturnInfo(isOK: false);
			// text is used only in the DFD command of the MCS cases. It stays "HTM" unless the
			// band name contains "802.11ac", which switches it to "VHT". For example, a band name
			// of "802.11ac 5G" gives VHT and "802.11n" keeps HTM. The check is case-sensitive, and
			// a null bandNum throws here before any command goes out.
			string text = "HTM";
			if (wifiModel.publicPart.band.bandNum.Contains("802.11ac"))
			{
				text = "VHT";
			}
			// The cases split into two groups. The non-MCS rates (D1MBit through Q6M34) send NHT
			// in both definitions and a fixed BW20 in DFD. The MCS rates send HTM in MFDef, and
			// text plus the model's channel width in DFD.
			switch (dRate)
			{
			case WifiDataRate.D1MBit:
				// In every case the MFR pair is sent before the DFR pair. The two flags are tested
				// separately, so either pair, both pairs or neither may go out.
				if (mfrEnable)
				{
					// signalNum is written straight into the command path, so signalNum 1 gives
					// "CONFigure:WLAN:SIGN1:CONNection:...".
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,D1MBit");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,D1MBit");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,D1MBit");
					// The DFD bandwidth for these rates is always BW20, whatever
					// operationChannelWidth holds.
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,D1MBit");
				}
				// Each matched case ends with the same DoBusyWait(100) after its commands and
				// before the switch exits.
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.D2MBits:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,D2MBits");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,D2MBits");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,D2MBits");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,D2MBits");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.C55Mbits:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,C55Mbits");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,C55Mbits");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,C55Mbits");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,C55Mbits");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.C11Mbits:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,C11Mbits");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,C11Mbits");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,C11Mbits");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,C11Mbits");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.BR12:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,BR12");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,BR12");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,BR12");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,BR12");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.BR34:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,BR34");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,BR34");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,BR34");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,BR34");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.QR12:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,QR12");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,QR12");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,QR12");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,QR12");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.QR34:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,QR34");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,QR34");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,QR34");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,QR34");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.Q1M12:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,Q1M12");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,Q1M12");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,Q1M12");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,Q1M12");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.Q1M34:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,Q1M34");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,Q1M34");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,Q1M34");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,Q1M34");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.Q6M23:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,Q6M23");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,Q6M23");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,Q6M23");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,Q6M23");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.Q6M34:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,Q6M34");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,NHT,Q6M34");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,Q6M34");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,NHT,BW20,Q6M34");
				}
				CommonFunction.DoBusyWait(100);
				break;
			// MCS0 sends the token "MCS" rather than "MCS0". With signalNum 1, an 802.11ac band
			// and operationChannelWidth 40, the DFD line becomes
			// "CONFigure:WLAN:SIGN1:CONNection:DFD ENABle,VHT,BW40,MCS".
			case WifiDataRate.MCS0:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS");
					// MFDef always sends HTM, even when text has been switched to VHT for the DFD
					// command below.
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS");
					// The width value is written after "BW" exactly as it converts to a string, so
					// the model must hold a value the instrument accepts as a bandwidth suffix.
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.MCS1:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS1");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS1");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS1");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS1");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.MCS2:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS2");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS2");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS2");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS2");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.MCS3:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS3");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS3");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS3");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS3");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.MCS4:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS4");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS4");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS4");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS4");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.MCS5:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS5");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS5");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS5");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS5");
				}
				CommonFunction.DoBusyWait(100);
				break;
			case WifiDataRate.MCS6:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS6");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS6");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS6");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS6");
				}
				CommonFunction.DoBusyWait(100);
				break;
			// MCS7 and MCS07 share one case, so both produce identical commands with the MCS7
			// token.
			case WifiDataRate.MCS7:
			case WifiDataRate.MCS07:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS7");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS7");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS7");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS7");
				}
				CommonFunction.DoBusyWait(100);
				break;
			// MCS8 and MCS08 share this case. The MFRControl and MFDef commands carry MCS7, while
			// DFRControl and DFD carry MCS8, so the two frame-rate settings end up with different
			// MCS values.
			case WifiDataRate.MCS8:
			case WifiDataRate.MCS08:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS7");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS7");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS8");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS8");
				}
				CommonFunction.DoBusyWait(100);
				break;
			// MCS9 and MCS09 follow the same pattern: MCS7 in the MFR pair and MCS9 in the DFR
			// pair.
			case WifiDataRate.MCS9:
			case WifiDataRate.MCS09:
				if (mfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFRControl ENABle,MCS7");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:MFDef ENABle,HTM,MCS7");
				}
				if (dfrEnable)
				{
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFRControl ENABle,MCS9");
					gpib.Control($"CONFigure:WLAN:SIGN{signalNum}:CONNection:DFD ENABle,{text},BW{wifiModel.publicPart.operationChannelWidth},MCS9");
				}
				CommonFunction.DoBusyWait(100);
				break;
			// Any other WifiDataRate value lands here. It returns isOK false with a message, sends
			// no command and skips the wait.
			default:
				returnInfo.message = "Wifi Control Frame dataRate is error";
				return returnInfo;
			}
			// Reached only through a matched case's break, after its commands and wait have
			// completed.
			returnInfo.isOK = true;
			return returnInfo;
		}
	}
}
