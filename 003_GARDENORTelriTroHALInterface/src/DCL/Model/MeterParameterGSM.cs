namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// CMW270 GSM 仪表参数
    /// </summary>
    public class MeterParameterGSM
    {
    }
}
