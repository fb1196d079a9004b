namespace GARDENOR.TelriTro.HAL.Interface.Common
{
    /// <summary>
    /// 函数返回信息: 是否成功, 错误码, 信息 (多为翻译表的键, 如 "trans0099")
    /// </summary>
    public class ReturnInfo
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool isOK;

        /// <summary>
        /// 错误码, 成功时为 0
        /// </summary>
        public int errorCode;

        /// <summary>
        /// 信息
        /// </summary>
        public string message;

        /// <summary>
        /// 附加标记, 如 "Cancel"
        /// </summary>
        public string infos;

        /// <summary>
        /// 信息的格式化参数
        /// </summary>
        public object[] args;

        /// <summary>
        /// 成功
        /// </summary>
        public ReturnInfo()
        {
            isOK = true;
        }

        public ReturnInfo(bool isOK, int errorCode = 0, string message = null, params object[] args)
        {
            this.isOK = isOK;
            this.errorCode = errorCode;
            this.message = message;
            this.args = args;
        }

        public ReturnInfo(bool isOK, string message, string infos)
        {
            this.isOK = isOK;
            this.message = message;
            this.infos = infos;
        }

        /// <summary>
        /// 失败
        /// </summary>
        public ReturnInfo(int errorCode, string message, params object[] args) : this(false, errorCode, message, args)
        {
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", isOK ? "OK" : "NG", errorCode, message);
        }
    }
}
