using System;
using System.Collections.Generic;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface
{
    /// <summary>
    /// 加密狗 (软件授权)
    /// </summary>
    public interface IDongle
    {
        /// <summary>
        /// 定时报告授权检查结果
        /// </summary>
        event Action<AuthorityEventArgs> Authority;

        /// <summary>
        /// 读取加密狗中授权的功能
        /// </summary>
        ReturnInfo GetAuthorityInfo(out List<AuthorityInfo> listInfo);
    }
}
