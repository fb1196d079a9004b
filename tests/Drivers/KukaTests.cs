using System;
using System.Collections.Generic;
using System.Net;
using GARDENOR.TelriTro.HAL.DCL.MiMoArm.KuKa;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using InstrumentStandIn;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Drivers
{
    /// <summary>
    /// KUKA MIMO 机械臂 (替身仪器, 端口 54600) 与滑轨 (S7.Net 替身中的 PLC)
    /// </summary>
    public class KukaTests
    {
        [Fact]
        public void KukaArmMovesOnlyOnMovedSlideAndHomesBoth()
        {
            // 每条臂一个回环地址; 127.0.0.1 上留给 "连不上" 的测试
            IPAddress address = IPAddress.Parse("127.0.0.2");
            Tuple<EnumMiMoPosition, EnumMiMoDevice> arm = Tuple.Create(EnumMiMoPosition.L, EnumMiMoDevice.MiMoArm);
            Tuple<EnumMiMoPosition, EnumMiMoDevice> slide = Tuple.Create(EnumMiMoPosition.L, EnumMiMoDevice.MiMoSlide);
            List<EnumMiMoPosition> left = new List<EnumMiMoPosition> { EnumMiMoPosition.L };
            Dictionary<EnumMiMoPosition, MiMoAngle> angles = new Dictionary<EnumMiMoPosition, MiMoAngle> { { EnumMiMoPosition.L, new MiMoAngle { phi = -30, theta = 45.5 } } };
            using (Instrument standIn = new Instrument(Profile.Find(MiMoArmKuka.DeviceID), new IPEndPoint(address, FunctionKuKa.Port)))
            {
                IMiMoArm kuka = new MiMoArmKuka();
                Assert.True(kuka.Connect(arm, address).isOK);
                Assert.True(kuka.Connect(slide, address).isOK);
                Assert.True(kuka.Init(slide).isOK);
                Assert.True(kuka.Init(arm).isOK);
                Assert.True(kuka.MiMoPower(new Dictionary<EnumMiMoPosition, bool> { { EnumMiMoPosition.L, true } }).isOK);

                // MoveArm before any MoveSlide is refused, with a message that carries the
                // position [L].
                Assert.Equal("please Slide Move first [L]", kuka.MoveArm(angles).message);
                Assert.True(kuka.MoveSlide(left).isOK);
                Assert.True(kuka.MoveArm(angles).isOK);
                Assert.Equal("-30,45.5", standIn["ANGL"]);
                Assert.True(kuka.IsHomeSlideArm(left, out List<EnumMiMoPosition> notHome).isOK);
                // Both slide and arm have moved, so L is still reported as not home.
                Assert.Equal(left, notHome);

                Assert.True(kuka.HomeSlide(left).isOK);
                Assert.Equal("HOME", standIn["POSE"]);
                Assert.True(kuka.IsHomeSlideArm(left, out notHome).isOK);
                Assert.Empty(notHome);
                Assert.True(kuka.EmergencyStop(left).isOK);
                Assert.True(kuka.ConnectState(arm, out bool connected).isOK);
                Assert.True(connected);
            }
        }
    }
}
