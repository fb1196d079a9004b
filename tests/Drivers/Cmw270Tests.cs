using System.Collections.Generic;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.BT;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.EMTC;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.GSM;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.NB;
using GARDENOR.TelriTro.HAL.DCL.Meters.CMW270.WIFI;
using GARDENOR.TelriTro.HAL.Interface.Common;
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
            return Instrument.Start(CMW270Base.DeviceID);
        }

        private static void Measured(ReturnInfo info, double value, double expected)
        {
            Assert.True(info.isOK, info.message);
            Assert.Equal(expected, value, 6);
        }

        /// <summary>
        /// 模拟器的测量值是 -75..-10 之间的随机数
        /// </summary>
        private static void Simulated(ReturnInfo info, double value)
        {
            Assert.True(info.isOK, info.message);
            // `InRange` includes both bounds.
            Assert.InRange(value, -75, -10);
        }

        /// <summary>
        /// The constraint lets the LE test pass its own public part, which therefore derives from
        /// the Classic public part; the same instance is returned so callers can chain an override.
        /// </summary>
        private static T Fill<T>(T part) where T : MeterParameterBTClassic.PublicPart
        {
            part.testType = "TRP8TIS";
            part.operatingMode = "Test Mode";
            part.btestMode = "Loopback";
            part.burstType = "BR";
            part.packetType = "DH1";
            part.expectedPowerControl = "MAN";
            part.signalingUnit = "SUA1";
            // Cell power is the same for measuring and for connecting, so the test does not depend
            // on which one the driver applies.
            part.cellPower = -40;
            part.cellPowerforConnecting = -40;
            part.externalAttCTSIn = 0;
            part.externalAttCTSOut = 0;
            part.initalSearchPower = -70;
            part.thresholdPower = -30;
            part.worstEISThreshold = -60;
            // The frame counts, BER risk thresholds and step sizes each come as a minimum, middle
            // and maximum level.
            part.minimumframesforSearch = 10;
            part.middleframesforSearch = 50;
            part.maximumframesforSearch = 100;
            part.maximumBERRiskThreshold = 10;
            part.middleBERRiskThreshold = 1;
            part.minimumBERRiskThreshold = 0.1;
            part.maximumSearchStepSize = 5;
            part.middleSearchStepSize = 1;
            part.minimumSearchPrecision = 0.1;
            // A single channel with the same transmit and receive number and frequency, so each
            // capture covers one frequency.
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
                // The same port string is given for both port arguments.
                ReturnInfo ri = bt.InitTemplateBTClassic(model, "1.RF1COM", "1.RF1COM");
                Assert.True(ri.isOK, ri.message);
                Measured(bt.DataCapture(EnumModeType.EIRP, out double eirp), eirp, 5.2);
                Measured(bt.DataCapture(EnumModeType.EIS, out double eis), eis, -90.1);

                CMW270BTSimulator simulator = new CMW270BTSimulator();
                Assert.True(simulator.InitTemplateBTClassic(model, "1.RF1COM", "1.RF1COM").isOK);
                Simulated(simulator.DataCapture(EnumModeType.EIRP, out double simEirp), simEirp);
                // Both simulated readings go through the same range check, since the simulator
                // values are random.
                Simulated(simulator.DataCapture(EnumModeType.EIS, out double simEis), simEis);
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
                // `Fill` returns the part, so the LE test can override the Classic operating mode
                // after the shared values are set.
                Fill(model.publicPart).operatingMode = "Direct Test Mode";
                model.publicPart.lEPHY = "1M";
                model.publicPart.lELongRangeCodeScheme = "S8";
                model.publicPart.lESAPatternType = "1010101010";
                // The LE-only fields are set one by one after the shared Bluetooth fill.
                model.publicPart.leRXMode = "PER";
                model.publicPart.trpPacketType = "RFPH";
                model.publicPart.baudRate = "115200";
                model.publicPart.stopBits = "1";
                model.publicPart.hWInterface = "USB";
                model.publicPart.eUTCommProtocol = "HCI";
                model.publicPart.parity = "NONE";
                model.publicPart.protocol = "NONE";
                model.publicPart.autoresetEUT = "ON";
                ReturnInfo ri = bt.InitTemplateBTLE(model, "1.RF1COM", "1.RF1COM");
                Assert.True(ri.isOK, ri.message);
                Measured(bt.DataCapture(EnumModeType.EIRP, out double eirp), eirp, -2.5);
                Measured(bt.DataCapture(EnumModeType.EIS, out double eis), eis, -90.1);

                CMW270BTSimulator simulator = new CMW270BTSimulator();
                Assert.True(simulator.InitTemplateBTLE(model, "1.RF1COM", "1.RF1COM").isOK);
                Simulated(simulator.DataCapture(EnumModeType.EIRP, out double simEirp), simEirp);
                Simulated(simulator.DataCapture(EnumModeType.EIS, out double simEis), simEis);
            }
        }
    
        /// <summary>
        /// eMTC 与 NB-IoT 模板中同名的网络与灵敏度搜索参数
        /// </summary>
        private static void FillLteSearch(dynamic part)
        {
            part.testType = "TRP8TIS";
            part.mcc = "1";
            part.mnc = "1";
            part.integrityAlgorithm = "S3G";
            part.securityKey = "000102030405060708090A0B0C0D0E0F";
            // Maximum power and default expected power are integers here, while the risk
            // thresholds and search precision below use the same three-level pattern as the
            // Bluetooth fill.
            part.pmaxPower = 23;
            part.defaultExpectedPower = 15;
            part.externalAttCTSIn = 0;
            part.externalAttCTSOut = 0;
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
            // Both LTE-type tests share this one search setup.
            part.eisTailAllowed = false;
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
                FillLteSearch(part);
                // The eMTC-only fields are set after the shared LTE fill.
                part.eisBasedOn = "BLER";
                part.scheduleType = "RMC";
                part.uplinkModeforConnecting = "Closed Loop";
                part.ulModulation = "QPSK";
                part.dlModulation = "QPSK";
                part.ulTBS14_69 = 5;
                part.dlTBS14_69 = 5;
                part.additionalSpectrumEmission = "NS01";
                part.opc = "00000000000000000000000000000000";
                part.randomNumber = "EVEN";
                part.pmax = "ON";
                part.cellPowerRSEPREforConnecting = -80;
                part.totalSamplePoint = 1;
                part.handoverDelay = 100;
                part.initialSearchPowerRSEPRE = -100;
                part.earlyDecision = true;
                // Only band 3 is given, with one downlink and one uplink channel below.
                part.band.bandNum = "3";
                // 仪表发射 (下行) 与接收 (上行) 信道
                part.band.txValue.Add(new EMTCBandValue { chan = 1575, freq = 1842.5, ulRBSize = 6, ulRBStart = 0, dlRBSize = 6, dlRBStart = 0 });
                // The uplink entry repeats the same resource-block size and start as the downlink.
                part.band.rxValue.Add(new EMTCBandValue { chan = 19575, freq = 1747.5, ulRBSize = 6, ulRBStart = 0, dlRBSize = 6, dlRBStart = 0 });
                ReturnInfo ri = emtc.InitTemplate(model);
                Assert.True(ri.isOK, ri.message);
                Measured(emtc.DataCapture(EnumModeType.TRP, out double trp), trp, 20.5);
                // TIS is captured with the extra 5.0 argument, and the simulator below is called
                // the same way.
                Measured(emtc.DataCapture(EnumModeType.TIS, out double tis, 5.0), tis, -110.1);

                // The simulator is initialised without port arguments, as the eMTC driver is.
                CMW270EMTCSimulator simulator = new CMW270EMTCSimulator();
                Assert.True(simulator.InitTemplate(model).isOK);
                Simulated(simulator.DataCapture(EnumModeType.TRP, out double simTrp), simTrp);
                Simulated(simulator.DataCapture(EnumModeType.TIS, out double simTis, 5.0), simTis);

                // GSM 只有模拟器 (没有 CMW270 GSM 驱动), 同样的调用
                CMW270GSMSimulator gsm = new CMW270GSMSimulator();
                // The GSM simulator is initialised with an empty default model and still has to
                // succeed.
                Assert.True(gsm.InitTemplate(new MeterParameterGSM()).isOK);
                Simulated(gsm.DataCapture(EnumModeType.TRP, out double gsmTrp), gsmTrp);
                Simulated(gsm.DataCapture(EnumModeType.TIS, out double gsmTis, 5.0), gsmTis);
            }
        }

        [Fact]
        public void NbIotMeasuresTrpAndTis()
        {
            CMW270NBiot nb = new CMW270NBiot();
            using (Instrument standIn = Start())
            {
                // NB-IoT connects and initialises with ports like the Bluetooth driver, unlike the
                // eMTC driver.
                Assert.True(nb.Connect(standIn.Address, 0, null).isOK);
                MeterParameterNB model = new MeterParameterNB();
                MeterParameterNB.PublicPart part = model.publicPart;
                FillLteSearch(part);
                part.signalingUnit = "SUA1";
                part.accelerateSearchStrategy = "None";
                // A user-defined schedule with explicit uplink and downlink subcarrier, MCS and
                // resource settings.
                part.scheduleType = "UDEF";
                part.ulSubcarriersNumber = 1;
                part.ulStartSubcarrier = 0;
                part.ulMCSIndex = 0;
                part.ulResourceUnits = 1;
                part.dlSubcarriersNumber = 12;
                part.dlStartSubcarrier = 0;
                part.dlMCSIndex = 0;
                part.dlSubframes = 1;
                part.nrsEPRE = -80;
                part.nrsEPREforConnecting = -80;
                part.initialSearchNRSEPRE = -100;
                part.band.bandNum = "Band8";
                // The same channel and frequency are used for transmit and receive.
                part.band.txValue.Add(new NBChannelInfo { chan = 3625, freq = 942.5 });
                part.band.rxValue.Add(new NBChannelInfo { chan = 3625, freq = 942.5 });
                ReturnInfo ri = nb.InitTemplate(model, "1.RF1COM", "1.RF1COM");
                Assert.True(ri.isOK, ri.message);
                // NB-IoT is read with the `GET_EIRP` and `GET_EIS` modes rather than `TRP` and
                // `TIS`.
                Measured(nb.DataCapture(EnumModeType.GET_EIRP, out double trp), trp, 19.5);
                Measured(nb.DataCapture(EnumModeType.GET_EIS, out double tis, 5.0), tis, -120.1);

                CMW270NBSimulator simulator = new CMW270NBSimulator();
                // The NB-IoT simulator's init fails until a confirm function is assigned; the
                // lambda answers every question true, and the second init succeeds.
                Assert.False(simulator.InitTemplate(model, "1.RF1COM", "1.RF1COM").isOK);
                Assert.True(simulator.AssignConfirmFunction(question => true).isOK);
                Assert.True(simulator.InitTemplate(model, "1.RF1COM", "1.RF1COM").isOK);
                Simulated(simulator.DataCapture(EnumModeType.GET_EIRP, out double simTrp), simTrp);
                Simulated(simulator.DataCapture(EnumModeType.GET_EIS, out double simTis, 5.0), simTis);
            }
        }

        [Fact]
        public void WifiMeasuresEirpAndEis()
        {
            CMW270WIFI wifi = new CMW270WIFI();
            using (Instrument standIn = Start())
            {
                Assert.True(wifi.Connect(standIn.Address, 0, null).isOK);
                MeterParameterWIFI model = new MeterParameterWIFI();
                MeterParameterWIFI.PublicPart part = model.publicPart;
                // The WLAN model is filled field by field because it shares no fill helper with
                // the other standards.
                part.testType = "TRP8TIS";
                part.trpDataRate = "1";
                part.tisDataRate = "11";
                part.testMethod = "Classic Search";
                part.signalingUint = "SUA1";
                part.operationMode = "AP";
                // A 20 MHz channel width with the 802.11b band and channel 1 set below.
                part.operationChannelWidth = "BW20";
                part.guardInterval = "LGI";
                part.frequencyOffset = "0";
                part.ackEirp = "false";
                part.rateAutoMatic = "false";
                part.enforceExpectedPowerSelfAdapt = "false";
                part.basicrateEnable = "false";
                part.modulationFilterEnable = "false";
                part.macAddress = "001122334455";
                part.ssid = "TelriTro";
                part.dhcp = "ON";
                part.ipAddressStack = "IPV4";
                part.ipAddressDestination = "192.168.0.2";
                part.subnetMask = "255.255.255.0";
                part.defaultGateway = "192.168.0.1";
                part.dnsServer = "192.168.0.1";
                part.securityMode = "Disable";
                // The password stays empty because the security mode is disabled.
                part.password = "";
                part.packetGenetatorProtocol = "ICMP";
                part.packetGeneratorStateForPER = "ON";
                part.pingPacketsType = "ICMP";
                part.pingPacketsInterval = 20;
                part.pingPayloadSize = 100;
                part.ackPacketsInterval = 20;
                part.ackPayloadSize = 100;
                part.perPacketsInterval = 20;
                part.perPayloadSize = 100;
                part.perACKMethod = "Sync";
                part.perACKPoll = 10;
                part.perTestTimeout = 10;
                // The power fields below include the template's expected nominal power of 15,
                // which the second init replaces from the setting.
                part.txBurstPower = -40;
                part.expectedNominalPower = 15;
                part.enpGap = 0;
                part.externalAttCtsIn = 0;
                part.externalAttCtsOut = 0;
                part.powerReferencePower = 15;
                part.triggerThreshold = -30;
                part.powerStatisticCount = 1;
                part.powerAverageLength = 1;
                part.modulationStatisticCount = 1;
                part.spectrumStatisticCount = 1;
                part.fdacRxTable = "";
                part.fdacTxTable = "";
                part.maximumPERRiskThreshold = 10;
                part.middlePERRiskThreshold = 5;
                part.minimumPERRiskThreshold = 1;
                part.maximumSearchStepSize = 5;
                part.middleSearchStepSize = 1;
                // Here the smallest search level is a step size named `minimumSearchStepSize`,
                // whereas the other standards call it `minimumSearchPrecision`.
                part.minimumSearchStepSize = 0.1;
                part.minimumnumberofPacketsforSearch = 100;
                part.middlenumberofPacketsforSearch = 300;
                part.maximumnumberofPacketsforSearch = 1000;
                part.band.bandNum = "802.11b";
                part.band.bandDetails.Add(new WIFIChannelInfo { txChNum = 1, txFreq = 2412, rxChNum = 1, rxFreq = 2412 });
                ReturnInfo ri = wifi.InitTemplate(model, "1.RF1COM", "1.RF1COM");
                Assert.True(ri.isOK, ri.message);
                // WLAN is read with the `CMW_EIRP` and `CMW_EIS` modes.
                Measured(wifi.DataCapture(EnumModeType.CMW_EIRP, out double eirp), eirp, 16.5);
                Measured(wifi.DataCapture(EnumModeType.CMW_EIS, out double eis), eis, -85.1);

                CMW270WIFISimulator simulator = new CMW270WIFISimulator();
                Assert.True(simulator.InitTemplate(model, "1.RF1COM", "1.RF1COM").isOK);
                // The simulator checks use the same modes as the driver.
                Simulated(simulator.DataCapture(EnumModeType.CMW_EIRP, out double simEirp), simEirp);
                Simulated(simulator.DataCapture(EnumModeType.CMW_EIS, out double simEis), simEis);

                // 802.11ax (非 6e) 用信道所在的 2.4 GHz 频带; 设置中给出的 TRP/TIS 期望功率代替模板的
                SettingModel setting = CfgSetting.Setting;
                // The global setting is replaced with a fresh model and restored in `finally`, so
                // later code sees the original setting even if an assertion fails.
                CfgSetting.Setting = new SettingModel();
                // The collection initializer adds the two keys to the `extension` dictionary the
                // new meter entry already holds, giving both expected powers as "20".
                CfgSetting.Setting.Equipment.meters.Add(new MeterInfos { deviceInfo = new DeviceInfo { ID = CMW270Base.DeviceID }, extension = { ["Expected_TRP_Nominal_Power"] = "20", ["Expected_TIS_Nominal_Power"] = "20" } });
                try
                {
                    // Only the band changes; the same channel 1 at 2412 stays in the model.
                    part.band.bandNum = "802.11ax";
                    ri = wifi.InitTemplate(model, "1.RF1COM", "1.RF1COM");
                    Assert.True(ri.isOK, ri.message);
                    Assert.Equal("B24Ghz", standIn["CONFigure:WLAN:SIGN1:RFSettings:BAND"]);
                    // The expected power sent is "20", the setting's value, where the template
                    // says 15.
                    Assert.Equal("20", standIn["CONFigure:WLAN:MEAS:RFSettings:ENPower"]);
                }
                finally
                {
                    CfgSetting.Setting = setting;
                }
            }
        }
    }
}
