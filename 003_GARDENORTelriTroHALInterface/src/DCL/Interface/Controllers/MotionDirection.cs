namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers
{
    /// <summary>
    /// 转台旋转方向 (配置中 controllers[].extension.direction)
    /// </summary>
    public enum MotionDirection
    {
        CLOCKWISE = 0,
        ANTICLOCKWISE = 1,
    }
}
