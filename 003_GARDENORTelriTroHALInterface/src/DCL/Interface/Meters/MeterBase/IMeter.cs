/*
 * Combines INumber and IConnect with a ConnStandard flag and an Initialize call returning
 * ReturnInfo.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase
{
    /// <summary>
    /// 仪表
    /// </summary>
    public interface IMeter : INumber, IConnect
    {
        bool ConnStandard { get; set; }

        ReturnInfo Initialize();
    }
}
