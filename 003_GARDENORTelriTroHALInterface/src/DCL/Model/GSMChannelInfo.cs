namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// GSM 测试信道
    /// </summary>
    public class GSMChannelInfo
    {
    }
}
