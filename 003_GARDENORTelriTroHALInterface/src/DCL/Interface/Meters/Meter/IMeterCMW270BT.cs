namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter
{
    /// <summary>
    /// CMW270 蓝牙 (Classic/LE) 功能
    /// </summary>
    public interface IMeterCMW270BT : IMeterCMW270
    {
    }
}
