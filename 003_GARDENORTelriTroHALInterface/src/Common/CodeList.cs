/*
 * Maps caught exceptions to the numeric error codes carried in ReturnInfo.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace GARDENOR.TelriTro.HAL.Interface.Common
{
    /// <summary>
    /// 错误码表
    /// </summary>
    public static class CodeList
    {
        /// <summary>
        /// 未知错误
        /// </summary>
        public const int Common_UnknownError = 200000;

        /// <summary>
        /// 超时
        /// </summary>
        public const int Common_Timeout = 100004;

        /// <summary>
        /// 通讯错误
        /// </summary>
        public const int Common_Communication = 903005;

        /// <summary>
        /// 参数错误
        /// </summary>
        public const int Common_Argument = 400004;

        /// <summary>
        /// 由异常得到错误码
        /// </summary>
        public static int GetFunctionErrorCode(this Exception e)
        {
            // Checked in order: timeouts give 100004, socket and IO errors give 903005, and
            // argument, format and cast errors give 400004 (ArgumentNullException included, as a
            // subclass of ArgumentException). Anything else gives 200000.
            if (e is TimeoutException) return Common_Timeout;
            if (e is SocketException || e is IOException) return Common_Communication;
            if (e is ArgumentException || e is FormatException || e is InvalidCastException) return Common_Argument;
            return Common_UnknownError;
        }
    }
}
