using System.Threading;
using GARDENOR.TelriTro.HAL.DCL.Amplifier;
using GARDENOR.TelriTro.HAL.DCL.RFSwitch;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using InstrumentStandIn;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Drivers
{
    /// <summary>
    /// 放大器与射频开关: 经替身仪器收发命令
    /// </summary>
    public class ChamberDeviceTests
    {
        [Fact]
        public void AmplifierSwitchesBothPortsOnlyWhenConnected()
        {
            using (Instrument standIn = Instrument.Start(AmplifierPAS60680B.DeviceID))
            {
                foreach (IAmplifier amplifier in new IAmplifier[] { new AmplifierPAS60680B(), new AmplifierPAS60680BSimulator() })
                {
                    Assert.False(amplifier.ConnectTwoPorts("OUTP1 ON", "OUTP2 OFF").isOK);
                    Assert.True(((IConnect)amplifier).Connect(standIn.Address).isOK);
                    Assert.True(amplifier.ConnectTwoPorts("OUTP1 ON", "OUTP2 OFF").isOK);
                    Assert.True(((IConnect)amplifier).Dispose().isOK);
                    Assert.False(amplifier.ConnectState);
                }
                System.Threading.SpinWait.SpinUntil(() => standIn["OUTP2"] != null, 2000); // 命令不等应答: 等替身处理完
                Assert.Equal("ON", standIn["OUTP1"]);
                Assert.Equal("OFF", standIn["OUTP2"]);
            }
        }

        [Fact]
        public void RFSwitchSetsDpdtAndSp4tPaths()
        {
            using (Instrument standIn = Instrument.Start(RFSwitchSMAKM3.DeviceID))
            {
                IRFSwitch rfSwitch = new RFSwitchSMAKM3();
                Assert.False(rfSwitch.SwitchDPDTPort("DPDT 2").isOK);
                Assert.True(((IConnect)rfSwitch).Connect(standIn.Address).isOK);
                Assert.True(rfSwitch.SwitchDPDTPort("DPDT 2").isOK);
                Assert.True(rfSwitch.SwitchSP4TPort("SP4T 3").isOK);
                Assert.True(((IConnect)rfSwitch).Dispose().isOK);
                // SpinUntil gives up after 2 s and its result is ignored; a timeout shows up as a
                // failed Equal below.
                SpinWait.SpinUntil(() => standIn["SP4T"] != null, 2000);
                Assert.Equal("2", standIn["DPDT"]);
                Assert.Equal("3", standIn["SP4T"]);
            }
        }
    }
}
