using System;
using System.Collections.Generic;
using System.Net;
using GARDENOR.TelriTro.HAL.DCL.Common;
using GARDENOR.TelriTro.HAL.DCL.MiMoArm.KuKa;
using GARDENOR.TelriTro.HAL.DCL.RobotArms.Abb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using Xunit;
using Dongle = GARDENOR.TelriTro.HAL.DCL.Dongle.Dongle;

namespace GARDENOR.TelriTro.Tests.Hal
{
    public class HalJobTests
    {
        [Fact]
        public void DongleGrantsNoFeatureWithoutDongle()
        {
            ReturnInfo info = Dongle.GetInstance().GetAuthorityInfo(out List<AuthorityInfo> features);
            Assert.False(info.isOK);
            Assert.Empty(features);
        }

        [Fact]
        public void OverTimePollsUntilDoneFailsOrTimesOut()
        {
            OverTime overTime = new OverTime();
            int polls = 0;
            // The poll returns 0 to keep waiting and 1 for done; it yields 0, 0, 1, so the check
            // ends after exactly 3 polls.
            Assert.True(overTime.RoundRobinCheck(() => ++polls < 3 ? 0 : 1, 5000, 10).isOK);
            Assert.Equal(3, polls);

            // A poll returning 2 ends the check with the hardware exception message.
            ReturnInfo failed = overTime.RoundRobinCheck(() => 2, 5000, 10);
            Assert.Equal("Hardware exception", failed.message);

            DateTime start = DateTime.Now;
            // Polls that never finish run out the 300 ms timeout, polling every 20, and report
            // code 100004. The elapsed time must be at least the timeout.
            ReturnInfo timeout = overTime.RoundRobinCheck(() => 0, 300, 20);
            Assert.False(timeout.isOK);
            Assert.Equal(100004, timeout.errorCode);
            Assert.Equal("overtime", timeout.message);
            Assert.InRange((DateTime.Now - start).TotalMilliseconds, 300, 3000);

            Assert.Equal(5000, overTime.TimeRequiredMove(0, 10, 6));
            Assert.Equal(15000, overTime.TimeRequiredMove(90, 0, 6));
            Assert.Equal(420000, overTime.TimeRequiredMove(0, 100000, 6));
        }

        [Fact]
        public void EveryInstrumentCommandHasADirective()
        {
            // Every value of every enum nested in EnumFunctionCMD must map to a non-blank
            // directive. The assert message names the enum and value that lack one.
            foreach (Type keys in typeof(EnumFunctionCMD).GetNestedTypes())
                foreach (Enum key in Enum.GetValues(keys))
                    Assert.False(string.IsNullOrWhiteSpace(CommonFunction.GetDirective(key)), keys.Name + "." + key);
            Assert.Equal("CONF:LTE:SIGN1:BAND OB{0}", CommonFunction.GetDirective(EnumFunctionCMD.CMW500LTEFunc.CMW500_Set_Band));
        }

        [Fact]
        public void AbbArmMovesThroughRapidHandshake()
        {
            RobotArmABB arm = new RobotArmABB();
            // Only the controller name differs between the two connects, and NoSuchIRC5 must fail.
            Assert.False(arm.Connect("NoSuchIRC5 / 127.0.0.1").isOK);
            Assert.True(arm.Connect("VirtualIRC5 / 127.0.0.1").isOK);
            Assert.True(arm.Init(2).isOK);
            Assert.Equal(7, arm.SpecificSpeed(arm.Speed));
            Assert.True(arm.Move(45, 3).isOK);
            // Move(45, 3) succeeds, but changing the second argument to 4 or the first to 120 must
            // fail.
            Assert.False(arm.Move(45, 4).isOK);
            Assert.False(arm.Move(120, 3).isOK);
            Assert.True(arm.Home().isOK);
            Assert.True(arm.Dispose().isOK);
        }

        [Fact]
        public void KukaConnectFailureIsReportedForEveryPosition()
        {
            MiMoArmKuka kuka = new MiMoArmKuka();
            // Arm connects to loopback are expected to fail at both Ch1 and L, while the slide
            // connect succeeds, since slides use an in-memory PLC.
            ReturnInfo info = kuka.Connect(Tuple.Create(EnumMiMoPosition.Ch1, EnumMiMoDevice.MiMoArm), IPAddress.Loopback);
            Assert.False(info.isOK);
            Assert.False(kuka.Connect(Tuple.Create(EnumMiMoPosition.L, EnumMiMoDevice.MiMoArm), IPAddress.Loopback).isOK);
            Assert.True(kuka.Connect(Tuple.Create(EnumMiMoPosition.Ch1, EnumMiMoDevice.MiMoSlide), IPAddress.Loopback).isOK);
        }
    }
}
