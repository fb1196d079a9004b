// 替身: GARDENOR.Secure_Lyra 的 BitDog (读取授权加密狗).
// 这里没有插入加密狗: 每个调用都失败 (返回 null 或 false), 从不授予任何功能.
using System;
using System.Collections.Generic;

namespace GARDENOR.Secure_Lyra
{
    /// <summary>
    /// 授权加密狗 (未插入)
    /// </summary>
    public static class BitDog
    {
        /// <summary>
        /// 加密狗中的功能 ID 及是否为按时间授权; 没有加密狗时为 null
        /// </summary>
        public static List<int> GetAllFID(out List<bool> expiredFlags)
        {
            expiredFlags = null;
            return null;
        }

        /// <summary>
        /// 各功能的剩余天数; 没有加密狗时为 null
        /// </summary>
        public static List<double?> GetFtrLeftDays(List<int> fids)
        {
            return null;
        }

        /// <summary>
        /// 功能的授权开始时间; 没有加密狗时失败
        /// </summary>
        public static bool ReadTime(int fid, ref DateTime start)
        {
            return false;
        }
    }
}
