namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers
{
    /// <summary>
    /// MIMO 开关模式
    /// </summary>
    public enum MiMoSwitchMode
    {
        Mimo2X2 = 2,
        Mimo4X4 = 4,
    }
}
