using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// 综测仪的 WLAN 功能 (WiFi 有源测试): 先设置属性与参数, 再打开信令, 每个测试点设信道, 连接 DUT 后读 EIRP 或 EIS
    /// </summary>
    public interface ICmw500Wifi
    {
        #region 模板参数
        string WifiSecurityMode { set; }

        /// <summary>
        /// 协议, 如 "802.11ac", "802.11ax"
        /// </summary>
        string WifiOtaBand { set; }

        /// <summary>
        /// 信道带宽 (MHz)
        /// </summary>
        int WifiBandWidth { set; }

        WifiDataRate WifiDataRateTisTag { set; }

        WifiDataRate WifiDataRateTrpTag { set; }

        /// <summary>
        /// 综测仪作为 AP (DUT 为 STA) 或作为 STA (DUT 为 AP)
        /// </summary>
        WifiOperationMode WifiOperationMode { set; }

        /// <summary>
        /// true: DUT 以 ACK 回应 (EIRP 取 ACK 的功率); false: 以 ping 包驱动 DUT 发射
        /// </summary>
        bool WifiIsAck { set; }

        /// <summary>
        /// ping 包类型 (WifiIsAck 为 false 时)
        /// </summary>
        string WifiPacketType { set; }

        int WifiPacketsInterval { set; }

        int WifiPacketsPayloadSize { set; }

        bool WifiEarlyDecide { set; }

        /// <summary>
        /// PER 风险门限 (%)
        /// </summary>
        double WifiBlerRiskThreshold { set; }

        bool WifiRateAutomatic { set; }

        /// <summary>
        /// PER 超时 (s)
        /// </summary>
        int WifiPERTestTimeout { set; }

        bool WifiBasicRateEnable { set; }

        bool WifiModulationFilterEnable { set; }
        #endregion

        #region 设置
        ReturnInfo WifiSetPort(string rxPort, string txPort, string auxPort);

        ReturnInfo WifiSetBand(string protocol, bool isTrp);

        /// <summary>
        /// 综测仪发射电平 (dBm)
        /// </summary>
        ReturnInfo WifiSetCallPower(double power);

        ReturnInfo WifiSetExternalAtt(double attIn, double attOut);

        /// <summary>
        /// 期望功率 (dBm)
        /// </summary>
        ReturnInfo WifiSetEnp(double enp);

        ReturnInfo WifiSetCommPara(string ssid, double enp, double attIn, double attOut, string packetGeneratorProtocol, int passLastDigit, string dhcp);

        ReturnInfo WifiSetMeasPara(bool isTrp);
        #endregion

        #region 信令与连接
        ReturnInfo WifiTurnOnSignal();

        ReturnInfo WifiTurnOffSignal();

        ReturnInfo WifiSetChannel(int channel, int np20Index, int np20Channel);

        ReturnInfo WifiReconnect();

        ReturnInfo WifiIsConnected(ref string message);
        #endregion

        #region 测量
        /// <summary>
        /// 按 PER 搜索灵敏度 (dBm): 从 initPower 以 step 下降到 PER 达 perMax, 再以 accuracy 回升到 PER 不超过 perMin
        /// </summary>
        ReturnInfo WifiReadEis(bool checkConnect, int maxPackets, int minPackets, double initPower, double step, double accuracy, double perMax, double perMin, ref double eis, int errCorrect);

        /// <summary>
        /// 读 EIRP (dBm)
        /// </summary>
        ReturnInfo WifiReadEirp(int powerStatisticCount, ref double eirp, int errCorrect);
        #endregion
    }
}
