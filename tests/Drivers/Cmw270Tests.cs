using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.BT;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.EMTC;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using InstrumentStandIn;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Drivers
{
    /// <summary>
    /// CMW270: 各制式 InitTemplate 之后测 TRP 与 TIS
    /// </summary>
    public class Cmw270Tests
    {
        private static Instrument Start()
        {
            Instrument standIn = Instrument.Start(CMW270Base.DeviceID);
            standIn.Log = new System.IO.StreamWriter("/tmp/cmw270.log") { AutoFlush = true }; standIn.Verbose = true;
            return standIn;
        }

        private static T Fill<T>(T part) where T : MeterParameterBTClassic.PublicPart
        {
            part.testType = "TRP8TIS";
            part.operatingMode = "Test Mode";
            part.btestMode = "Loopback";
            part.burstType = "BR";
            part.packetType = "DH1";
            part.expectedPowerControl = "MAN";
            part.signalingUnit = "SUA1";
            part.cellPower = -40;
            part.cellPowerforConnecting = -40;
            part.externalAttCTSIn = 0;
            part.externalAttCTSOut = 0;
            part.initalSearchPower = -70;
            part.thresholdPower = -30;
            part.worstEISThreshold = -60;
            part.minimumframesforSearch = 10;
            part.middleframesforSearch = 50;
            part.maximumframesforSearch = 100;
            part.maximumBERRiskThreshold = 10;
            part.middleBERRiskThreshold = 1;
            part.minimumBERRiskThreshold = 0.1;
            part.maximumSearchStepSize = 5;
            part.middleSearchStepSize = 1;
            part.minimumSearchPrecision = 0.1;
            part.band.bandDetails.Add(new BTChannelInfo { txChNum = 39, txFreq = 2441, rxChNum = 39, rxFreq = 2441 });
            return part;
        }

        [Fact]
        public void BtClassicMeasuresEirpAndEis()
        {
            CMW270BT bt = new CMW270BT();
            using (Instrument standIn = Start())
            {
                Assert.True(bt.Connect(standIn.Address, 0, null).isOK);
                MeterParameterBTClassic model = new MeterParameterBTClassic();
                Fill(model.publicPart);
                var ri = bt.InitTemplateBTClassic(model, "1.RF1COM", "1.RF1COM");
                Assert.True(ri.isOK, ri.message);
                ri = bt.DataCapture(EnumModeType.EIRP, out double eirp);
                Assert.True(ri.isOK, ri.message);
                Assert.Equal(5.2, eirp, 6);
                ri = bt.DataCapture(EnumModeType.EIS, out double eis);
                Assert.True(ri.isOK, ri.message);
                Assert.Equal(-90.1, eis, 6);
            }
        }
    
        [Fact]
        public void BtLeMeasuresEirpAndEis()
        {
            CMW270BT bt = new CMW270BT();
            using (Instrument standIn = Start())
            {
                Assert.True(bt.Connect(standIn.Address, 0, null).isOK);
                MeterParameterBTLE model = new MeterParameterBTLE();
                Fill(model.publicPart).operatingMode = "Direct Test Mode";
                model.publicPart.lEPHY = "1M";
                model.publicPart.lELongRangeCodeScheme = "S8";
                model.publicPart.lESAPatternType = "1010101010";
                model.publicPart.leRXMode = "PER";
                model.publicPart.trpPacketType = "RFPH";
                model.publicPart.baudRate = "115200";
                model.publicPart.stopBits = "1";
                model.publicPart.hWInterface = "USB";
                model.publicPart.eUTCommProtocol = "HCI";
                model.publicPart.parity = "NONE";
                model.publicPart.protocol = "NONE";
                model.publicPart.autoresetEUT = "ON";
                var ri = bt.InitTemplateBTLE(model, "1.RF1COM", "1.RF1COM");
                Assert.True(ri.isOK, ri.message);
                ri = bt.DataCapture(EnumModeType.EIRP, out double eirp);
                Assert.True(ri.isOK, ri.message);
                Assert.Equal(-2.5, eirp, 6);
                ri = bt.DataCapture(EnumModeType.EIS, out double eis);
                Assert.True(ri.isOK, ri.message);
                Assert.Equal(-90.1, eis, 6);
            }
        }
    
        [Fact]
        public void EmtcMeasuresTrpAndTis()
        {
            CMW270EMTC emtc = new CMW270EMTC();
            using (Instrument standIn = Start())
            {
                Assert.True(emtc.Connect(standIn.Address, 0, null).isOK);
                MeterParameterEMTC model = new MeterParameterEMTC();
                MeterParameterEMTC.PublicPart part = model.publicPart;
                part.testType = "TRP8TIS";
                part.eisBasedOn = "BLER";
                part.scheduleType = "RMC";
                part.uplinkModeforConnecting = "Closed Loop";
                part.ulModulation = "QPSK";
                part.dlModulation = "QPSK";
                part.ulTBS14_69 = 5;
                part.dlTBS14_69 = 5;
                part.additionalSpectrumEmission = "NS01";
                part.mcc = "1";
                part.mnc = "1";
                part.integrityAlgorithm = "S3G";
                part.opc = "00000000000000000000000000000000";
                part.securityKey = "000102030405060708090A0B0C0D0E0F";
                part.randomNumber = "EVEN";
                part.pmax = "ON";
                part.pmaxPower = 23;
                part.cellPowerRSEPREforConnecting = -80;
                part.defaultExpectedPower = 15;
                part.externalAttCTSIn = 0;
                part.externalAttCTSOut = 0;
                part.totalSamplePoint = 1;
                part.handoverDelay = 100;
                part.initialSearchPowerRSEPRE = -100;
                part.worstEISThreshold = -60;
                part.maximumBLERorTLRiskThreshold = 10;
                part.middleBLERorTLRiskThreshold = 5;
                part.minimumBLERorTLRiskThreshold = 1;
                part.maximumSearchStepSize = 5;
                part.middleSearchStepSize = 1;
                part.minimumSearchPrecision = 0.1;
                part.minimumnumberofsubframesforSearch = 200;
                part.middlenumberofsubframesforSearch = 600;
                part.maximumnumberofsubframesforSearch = 1200;
                part.earlyDecision = true;
                part.eisTailAllowed = false;
                part.band.bandNum = "3";
                // 仪表发射 (下行) 与接收 (上行) 信道
                part.band.txValue.Add(new EMTCBandValue { chan = 1575, freq = 1842.5, ulRBSize = 6, ulRBStart = 0, dlRBSize = 6, dlRBStart = 0 });
                part.band.rxValue.Add(new EMTCBandValue { chan = 19575, freq = 1747.5, ulRBSize = 6, ulRBStart = 0, dlRBSize = 6, dlRBStart = 0 });
                var ri = emtc.InitTemplate(model);
                Assert.True(ri.isOK, ri.message);
                ri = emtc.DataCapture(EnumModeType.TRP, out double trp);
                Assert.True(ri.isOK, ri.message);
                Assert.Equal(20.5, trp, 6);
                ri = emtc.DataCapture(EnumModeType.TIS, out double tis, 5.0);
                Assert.True(ri.isOK, ri.message);
                Assert.Equal(-110.1, tis, 6);
            }
        }
    }
}
