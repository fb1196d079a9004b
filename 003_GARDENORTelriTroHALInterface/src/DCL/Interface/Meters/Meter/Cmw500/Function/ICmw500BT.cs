using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function
{
    /// <summary>
    /// 综测仪的经典蓝牙功能 (BT 有源测试): 先设置参数, 再打开信令, 每个测试点连接 DUT, 设信道与测量环境后读 EIRP 或 EIS
    /// </summary>
    public interface ICmw500BT
    {
        BTTestType BtTestType { set; }

        BTBurstType BtBurstType { set; }

        #region 设置
        /// <summary>
        /// 综测仪发射电平 (dBm)
        /// </summary>
        ReturnInfo BTSetCallPower(double power);

        ReturnInfo BTSetExternalAtt(double attIn, double attOut);

        ReturnInfo BTSetPort(string rxPort, string txPort, string auxPort);

        ReturnInfo BtSetBand();

        ReturnInfo BTSetOpMode();

        ReturnInfo BTSetBurstType();

        ReturnInfo BTSetCommPara(string packetType);

        /// <summary>
        /// 期望功率控制: "AUTO"/"ULPC" 自动, 其他为手动
        /// </summary>
        ReturnInfo BTSetEnpMode(string mode);

        ReturnInfo BTSetEnp(double enp);
        #endregion

        #region 信令与连接
        ReturnInfo BTTurnOnSignal();

        ReturnInfo BTTurnOffSignal();

        ReturnInfo BTReconnect();

        ReturnInfo BTIsConnected(out string state);
        #endregion

        #region 测量
        ReturnInfo BTSetChannel(CMW500BTTestMode testMode, int dlChannel, int ulChannel, bool isTrp);

        /// <summary>
        /// 接收测量环境; 超时以秒计
        /// </summary>
        ReturnInfo BTSetTISEnv(double powerMeasureTimeout, double berTimeout);

        /// <summary>
        /// 发射测量环境; 超时以秒计
        /// </summary>
        ReturnInfo BTSetTRPEnv(double powerMeasureTimeout, double berTimeout);

        /// <summary>
        /// 按 BER 搜索灵敏度 (dBm): 从 initPower 以 step 下降到 BER 超过 berRisk, 再以 precision 下降到 BER 超过 berThreshold
        /// </summary>
        ReturnInfo BTReadEis(bool checkConnect, int maxFrames, int minFrames, double initPower, double step, double precision, double berTimeout, double berRisk, double berThreshold, out double eis);

        /// <summary>
        /// 读 EIRP (dBm), 取 count 次测量的平均
        /// </summary>
        ReturnInfo BTReadEirp(out double eirp, int count = 10);
        #endregion
    }
}
