/*
 * Status values read back from the instrument. CellStat and Binary set explicit numbers, so an
 * integer reply casts straight to a member, while PCC uses the implicit values 0 to 3.
 */
namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// UXM 返回的状态值
    /// </summary>
    public static class UXMConstEnum
    {
        /// <summary>
        /// 小区状态
        /// </summary>
        public enum CellStat
        {
            Idle = 0,
            Connect = 1,
        }

        /// <summary>
        /// 开关量
        /// </summary>
        public enum Binary
        {
            OFF = 0,
            ON = 1,
        }

        /// <summary>
        /// A static holder whose only member is PCC.
        /// </summary>
        public static class Call
        {
            /// <summary>
            /// 主小区的呼叫状态
            /// </summary>
            public enum PCC
            {
                IDLE,
                CONN,
                REG,
                DISC,
            }
        }
    }
}
