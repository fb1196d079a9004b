namespace GARDENOR.TelriTro.HAL.Interface.Common
{
    /// <summary>
    /// WLAN 数据速率 (DSSS/CCK/OFDM 以 Mbit/s 为值, 5.5 记为 5; 其后为 MCS)
    /// </summary>
    public enum WifiDataRate { D1MBit = 1, D2MBits = 2, C55Mbits = 5, C11Mbits = 11, BR12 = 6, BR34 = 9, QR12 = 12, QR34 = 18, Q1M12 = 24, Q1M34 = 36, Q6M23 = 48, Q6M34 = 54, MCS0 = 55, MCS1, MCS2, MCS3, MCS4, MCS5, MCS6, MCS7, MCS8, MCS9, MCS07, MCS08, MCS09, MCS10, MCS11, MCS12, MCS13, MCS14, MCS15 }
}
