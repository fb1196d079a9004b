using System;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.HAL.DCL.Meters.Agilent5071C;
using GARDENOR.TelriTro.HAL.DCL.Meters.ZNB8;
using GARDENOR.TelriTro.HAL.DCL.Meters.ZND8;
using GARDENOR.TelriTro.HAL.DCL.Meters.ZVB8;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using InstrumentStandIn;
using Xunit;

namespace GARDENOR.TelriTro.Tests.Drivers
{
    /// <summary>
    /// 网络分析仪的无源扫描: 驱动经替身仪器, 模拟器不经替身
    /// </summary>
    public class PassiveMeterTests
    {
        /// <summary>
        /// Each row is one driver/simulator pair. Only the driver is connected; the simulator works
        /// unconnected.
        /// </summary>
        public static IEnumerable<object[]> RSMeters()
        {
            yield return new object[] { new MetPassiveZNB(), new ZNB8Simulator() };
            yield return new object[] { new MetPassiveZND(), new ZND8Simulator() };
            yield return new object[] { new MetPassiveZVB(), new ZVB8Simulator() };
        }

        [Theory]
        [MemberData(nameof(RSMeters))]
        public void RSMeterReadsOnePointPerSegment(IMeterRSPassive meter, IMeterRSPassive simulator)
        {
            using (Instrument standIn = Instrument.Start(meter.GetDeviceID()))
            {
                Assert.True(meter.Connect(standIn.Address).isOK);
                foreach (IMeterRSPassive m in new[] { meter, simulator })
                {
                    // 3 个 theta x 2 个频点 x 2 个极化, 再加一个结束段
                    MeterParameter multi = new MeterParameter { traceType = "S21", thetaMode = EnumModeType.Multi, thetaSum = 3, freq = new List<double> { 700, 800 }, polarNum = 2, power = -10, iFBW = 1000 };
                    Assert.True(m.InitTemplate(multi).isOK);
                    Assert.True(m.ResetCursor().isOK);
                    Assert.True(m.DataCapture(out List<double> real, out List<double> imag).isOK);
                    Assert.Equal(13, real.Count);
                    Assert.Equal(13, imag.Count);

                    MeterParameter single = new MeterParameter { traceType = "S11", thetaMode = EnumModeType.Single, freq = new List<double> { 700, 800 }, power = -10, iFBW = 1000 };
                    Assert.True(m.InitTemplate(single).isOK);
                    Assert.True(m.DataCapture(out real, out imag).isOK);
                    Assert.Equal(2, real.Count);
                    if (m == meter)
                    {
                        Assert.Equal(new[] { 0.5, 0.5 }, real);
                        Assert.Equal(new[] { -0.25, -0.25 }, imag);
                    }
                    else Assert.All(real.Concat(imag), v => Assert.InRange(v, 0.001, 0.999));
                }
                Assert.Equal("'Trc1',S11", standIn["CALC:PAR:DEF"]);
                Assert.True(meter.Dispose().isOK);
            }
        }

        [Fact]
        public void E5071CReadsTraceOnRequestedGrid()
        {
            MeterPassive5071C meter = new MeterPassive5071C();
            using (Instrument standIn = Instrument.Start(meter.GetDeviceID()))
            {
                Assert.True(meter.Connect(standIn.Address, 0, null).isOK);
                foreach (IMeterAgilent5071C m in new IMeterAgilent5071C[] { meter, new Agilent5071CSimulator() })
                {
                    MeterParameter template = new MeterParameter { traceType = "S21", iFBW = 1000, power = 0, averageFactor = 1 };
                    // Each block is (start, stop, step): 700 to 710 by 5 gives 700, 705 and 710,
                    // and 800 to 800 with step 0 gives the single point 800.
                    template.freqBlocks.Add(Tuple.Create(700.0, 710.0, 5.0));
                    template.freqBlocks.Add(Tuple.Create(800.0, 800.0, 0.0));
                    Assert.True(m.InitTemplate(template).isOK);
                    Assert.True(m.ReStart().isOK);
                    Assert.True(m.DataCaptureLog(out SortedList<double, double> trace).isOK);
                    Assert.Equal(new[] { 700.0, 705, 710, 800 }, trace.Keys);
                    if (m == meter) Assert.All(trace.Values, v => Assert.Equal(-20.5, v));
                }
                // The last fields hold start, stop and point count per block, 700E6 to 710E6 with
                // 3 points and 800E6 to 800E6 with 1, so frequencies are sent scaled by 1E6. The 2
                // before them matches the two blocks.
                Assert.Equal("5,0,0,0,0,0,2,700E6,710E6,3,800E6,800E6,1", standIn[":SENS1:SEGM:DATA"]);
            }
        }
    }
}
