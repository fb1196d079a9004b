using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.HAL.DCL.Controllers
{
    /// <summary>
    /// SISO 射频开关: "ROUT:PATH 通路,序号", 通路为 SisoSwitchTest 的值 (0 TRP, 1 TIS, 2 LTE MIMO)
    /// </summary>
    public class SisoSwitch : ControllerBase, ISisoSwitch
    {
        public const string DeviceID = "ee6314eb3842496ea20aee127cef8e31";

        public ReturnInfo SetSwitchLink(SisoSwitchTest link, double index = 0)
        {
            return Set("ROUT:PATH {0},{1}", (int)link, index);
        }
    }
}
