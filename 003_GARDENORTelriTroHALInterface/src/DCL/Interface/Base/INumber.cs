namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base
{
    /// <summary>
    /// 设备编号 (与配置文件中的设备 ID 对应)
    /// </summary>
    public interface INumber
    {
        string GetDeviceID();
    }
}
