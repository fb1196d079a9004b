/*
 * Holds working state for the LTE MIMO test. The first part is an FTP endpoint built from network
 * settings each time it is read. The rest is scratch buffers and result storage for the four-area
 * combination search. GetFourAreaCombination overwrites vs and vs1 for each candidate it checks
 * and adds accepted area sets to combination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.HAL.CCL.GPIB;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    public partial class LteMimoTest
    {
        /// <summary>
        /// UXM 信道模拟器的 FTP 服务 (设置 Network 的 "cmFtpServer": "host:port"), 方向图文件上传至此
        /// </summary>
        private IPEndPoint CmFtpServer
        {
            get
            {
                // The address is parsed again on every read. IPAddress.Parse accepts only an IP
                // literal, so a host name in the setting makes the getter throw.
                GPIBNetwork.ParseAddress(CfgSetting.Setting.Network["cmFtpServer"], out string host, out int port);
                return new IPEndPoint(IPAddress.Parse(host), port);
            }
        }

        #region 快速测试项: 四个区间组合 (GetFourAreaCombination) 的工作数据

        /// <summary>
        /// 四个区间的位置编码
        /// </summary>
        private double[] vs = new double[4];

        /// <summary>
        /// 四个区间的 (theta, phi)
        /// </summary>
        private double[][] vs1 = Enumerable.Range(0, 4).Select(i => new double[2]).ToArray();

        /// <summary>
        /// 第四个天线的可达区间
        /// </summary>
        private List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>> listArea4 = new List<KeyValuePair<Tuple<double, Polar, double, double>, IQResult>>();

        /// <summary>
        /// 找到的组合
        /// </summary>
        private Dictionary<string, KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]> combination = new Dictionary<string, KeyValuePair<Tuple<double, Polar, double, double>, IQResult>[]>();

        #endregion
    }
}
