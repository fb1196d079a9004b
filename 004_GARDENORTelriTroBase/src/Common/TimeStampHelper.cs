using System;

namespace GARDENOR.TelriTro.Base.Common
{
    /// <summary>
    /// 时间戳
    /// </summary>
    public static class TimeStampHelper
    {
        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 时间转为 Unix 时间戳 (秒)
        /// </summary>
        public static int ConvertDateTimeInt(DateTime time)
        {
            return (int)(time.ToUniversalTime() - unixEpoch).TotalSeconds;
        }
    }
}
