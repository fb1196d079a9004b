using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// 加密狗授权的功能
    /// </summary>
    public class AuthorityFunName
    {
        /// <summary>
        /// 功能名, 值为加密狗中的功能 ID
        /// </summary>
        public enum EnumName
        {
            Passive = 1,
            ActiveSiso = 2,
            LteMimo = 3,
            Gnss = 4,

            /// <summary>
            /// 开发调试 (模拟狗不授予)
            /// </summary>
            Develop = 999,
        }
    }

    /// <summary>
    /// 一项授权功能
    /// </summary>
    public class AuthorityInfo
    {
        public AuthorityFunName.EnumName functionName;

        /// <summary>
        /// 授权开始日期
        /// </summary>
        public string curTime;

        /// <summary>
        /// 授权结束日期
        /// </summary>
        public string endTime;

        public bool bIsOverTime;
        public bool bIsEnable;
    }

    /// <summary>
    /// 授权检查结果
    /// </summary>
    public class AuthorityEventArgs : EventArgs
    {
        public bool IsAuthorized { get; }

        public List<AuthorityInfo> Infos { get; }

        public AuthorityEventArgs(bool isAuthorized, List<AuthorityInfo> infos)
        {
            IsAuthorized = isAuthorized;
            Infos = infos;
        }
    }
}
