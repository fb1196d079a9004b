using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;

namespace GARDENOR.TelriTro.TestProcess.Common
{
    /// <summary>
    /// Test result that also carries the active measurement result model.
    /// </summary>
    public class TestResultDataActive : TestResultData
    {
        public ActiveResultModel activeResultModel;
    }
}
