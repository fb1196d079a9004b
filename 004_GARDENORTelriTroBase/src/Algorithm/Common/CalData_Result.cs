/*
 * Calibration outcome enum; its only member, CalibrationSucceeded, has value 0.
 */
namespace GARDENOR.TelriTro.Algorithm.Common
{
    /// <summary>
    /// 校准结果
    /// </summary>
    public enum CalData_Result
    {
        CalibrationSucceeded,
    }
}
