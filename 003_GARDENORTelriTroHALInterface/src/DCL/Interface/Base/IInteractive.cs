namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base
{
    /// <summary>
    /// 需要操作者确认的设备 (由测试流程给出确认函数)
    /// </summary>
    public interface IInteractive
    {
    }
}
