/*
 * Declares how a device is connected and released, with each step reporting a ReturnInfo.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base
{
    /// <summary>
    /// 设备连接
    /// </summary>
    public interface IConnect
    {
        ReturnInfo Connect(string address, int port = 0, object other = null);

        ReturnInfo Dispose();
    }
}
