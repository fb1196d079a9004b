using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface
{
    /// <summary>
    /// DUT 板: 读 DUT 上报的各端口接收功率与相位
    /// </summary>
    public interface IDut
    {
        ReturnInfo GetActvData2X2(ref double[] rxPowerDbm, ref double isolation);

        ReturnInfo GetActvData4X4(out double[] gainsDb, out double[] phasesDeg);
    }
}
