using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// CMW500 的 GPRS/EGPRS 分组数据功能 (GPRS 与 EGPRS 有源测试的设置)
    /// </summary>
    public interface ICmw500Egprs : ICmw500Gprs
    {
        /// <summary>
        /// 下行, 上行多时隙数和编码方案 (CS-1..CS-4, MCS-1..MCS-9)
        /// </summary>
        ReturnInfo InitParamGprs(int multislotDown, int multislotUp, string codingScheme);

        ReturnInfo SetCommonParaGprs();

        ReturnInfo SetCommonParaEgprs();

        ReturnInfo SetUplinkLevelGprs(double level);

        ReturnInfo SetMeasParaGprs();
    }
}
