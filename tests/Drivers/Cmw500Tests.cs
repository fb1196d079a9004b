using GARDENOR.TelriTro.HAL.DCL.Meters.CMW500;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using InstrumentStandIn;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Drivers
{
    /// <summary>
    /// CMW500 LTE: 小区设置, 呼叫, TRP, TIS (按 BLER 搜索灵敏度), BLER
    /// </summary>
    public class Cmw500Tests
    {
        /// <summary>
        /// Signalling is turned on before ToConnectDUT, and the channel and TRP environment are set
        /// only after the call step. Each step asserts its own isOK, so a failure points at the
        /// exact command.
        /// </summary>
        private static void SetUpCell(IMeterCMW500 meter)
        {
            Assert.True(meter.SetPowerForConnect(-55).isOK);
            Assert.True(meter.SetPowerForTest(-60).isOK);
            Assert.True(meter.SetTXMinstep(0.1).isOK);
            Assert.True(meter.SetENPMode("MAN").isOK);
            Assert.True(meter.SetENP(18).isOK);
            Assert.True(meter.SetBand("FDD", "Band3", "0", "0").isOK);
            Assert.True(meter.SetScheduleType("User defined Channel").isOK);
            Assert.True(meter.SetMCC(1).isOK);
            Assert.True(meter.SetPort("RF1COM", "RF1COM").isOK);
            Assert.True(meter.TisIsBLER(true).isOK);
            Assert.True(meter.SetMeasEnv().isOK);
            Assert.True(meter.TurnOnSignal().isOK);
            Assert.True(meter.ToConnectDUT(out string state).isOK);
            Assert.True(meter.SetChannel(19575, true).isOK);
            Assert.True(meter.SetTRPEnv().isOK);
        }

        [Fact]
        public void Cmw500MeasuresTrpTisAndBler()
        {
            CMW500 meter = new CMW500();
            using (Instrument standIn = Instrument.Start(meter.GetDeviceID()))
            {
                Assert.True(meter.Connect(standIn.Address).isOK);
                SetUpCell(meter);
                Assert.Equal("OB3", standIn["CONF:LTE:SIGN1:BAND"]);
                Assert.Equal("UDCH", standIn["CONF:LTE:SIGN1:CONN:STYP"]);
                // ConnectState is expected to read CEST once the setup's connect step has
                // succeeded.
                Assert.Equal("CEST", meter.ConnectState);

                Assert.True(meter.DataCapture(EnumModeType.TRP, out double trp).isOK);
                Assert.Equal(21.3, trp);
                Assert.True(meter.ReadBLER(out double bler, out double throughput).isOK);
                Assert.Equal(0, bler);
                Assert.Equal(100, throughput);

                // 小区功率从 -60 dBm 起, 1 dB 粗搜后 0.1 dB 细搜: -100.0 是最后一个无误块的电平
                Assert.True(meter.SetChannel(1575, false).isOK);
                Assert.True(meter.SetTISEnv(200).isOK);
                Assert.True(meter.DataCapture(EnumModeType.TIS, out double tis, 5.0).isOK);
                Assert.Equal(-100.0, tis, 6);
                // After the search the downlink level reads -55, the SetPowerForConnect value, not
                // the last searched level.
                Assert.Equal("-55", standIn["CONF:LTE:SIGN1:DL:RSEP:LEV"]);
                // A second TIS capture without the 5.0 argument is expected to fail.
                Assert.False(meter.DataCapture(EnumModeType.TIS, out tis).isOK);
                Assert.True(meter.Dispose().isOK);
            }

            CMW500Simulator simulator = new CMW500Simulator();
            SetUpCell(simulator);
            Assert.True(simulator.DataCapture(EnumModeType.TRP, out double simTrp).isOK);
            Assert.InRange(simTrp, -75, -10);
            Assert.True(simulator.DataCapture(EnumModeType.TIS, out double simTis, 5.0).isOK);
            Assert.InRange(simTis, -75, -10);
            Assert.True(simulator.ReadBLER(out double simBler, out double simThroughput).isOK);
            Assert.Equal(100, simBler + simThroughput, 6);
        }
    }
}
