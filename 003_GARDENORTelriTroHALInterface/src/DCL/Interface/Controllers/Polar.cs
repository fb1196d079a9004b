namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers
{
    /// <summary>
    /// 极化方向 (各文件的不同写法是同一极化的别名)
    /// </summary>
    public enum Polar
    {
        /// <summary>
        /// Theta 极化 (主极化, 垂直)
        /// </summary>
        Theta = 0,
        THETA = Theta,
        theta = Theta,
        Co_polar = Theta,
        V = Theta,

        /// <summary>
        /// Phi 极化 (交叉极化, 水平)
        /// </summary>
        Phi = 1,
        PHI = Phi,
        phi = Phi,
        Cx_polar = Phi,

        /// <summary>
        /// 合成 (Theta + Phi), 不单独写入结果
        /// </summary>
        Total = 2,
        TOTAL = Total,
        total = Total,
        Ver = Total,
        NULL = Total,
        Yoz = Total,

        /// <summary>
        /// MIMO 探头 ±45° 交叉极化
        /// </summary>
        Cross = 3,
    }
}
