// 仪器替身 (不是射频物理的模拟器): UXM 信道模拟器到 DUT 板的空口, 只是 Devices/OverTheAir.txt 中的一个固定线性信道.
// 同一配置启动的 UXM 最后写入的矩阵 M (FAD:MATR:COEF: n x n 复数按行, 行为信道模拟器端口, 列为流; n = 2 或 4)
// 经 "CHANNEL? n" 的信道 H (n x n 复数按行, 行为 DUT 端口, 列为信道模拟器端口) 到达 DUT, 加 "NOISE?" 的底噪 (dB):
// DUT 端口 i 的功率 (dB) 为 10 lg (Σ_s |(HM)[i,s]|² + 底噪), 相位 (度) 为流 0 的 arg (HM)[i,0],
// 隔离度 (dB) 为各端口自身的流与其余流之比的最小值. 没有该信道或矩阵时 DUT 板用自己应答表中的固定数.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace InstrumentStandIn
{
    public static class OverTheAir
    {
        public const string Matrix = "FAD:MATR:COEF";

        /// <summary>
        /// n 个端口的 DUT 应答 "n 个功率, n 个相位, 隔离度"; 没有信道或矩阵时为 null
        /// </summary>
        /// <param name="instruments">与 DUT 板同一配置启动的仪器</param>
        public static byte[] Reply(IEnumerable<Instrument> instruments, byte ports)
        {
            string file = Path.Combine(Profile.Folder, "OverTheAir.txt");
            if (!File.Exists(file)) return null;
            Profile air = Profile.Load(file);
            Complex[,] h = ToMatrix(air.Reply(Command.Parse("CHANNEL? " + ports), new Dictionary<string, string>()), ports);
            // 信道模拟器的矩阵: 写过的 (与应答表初始值不同的) 优先
            Complex[,] m = instruments.Where(i => i[Matrix] != null).OrderBy(i => i.Profile.Initial.TryGetValue(Matrix, out string initial) && initial == i[Matrix] ? 1 : 0)
                .Select(i => ToMatrix(Encoding.ASCII.GetBytes(i[Matrix]), ports)).FirstOrDefault(x => x != null);
            if (h == null || m == null) return null;
            double noise = Math.Pow(10, double.Parse(Encoding.ASCII.GetString(air.Reply(Command.Parse("NOISE?"), new Dictionary<string, string>())), CultureInfo.InvariantCulture) / 10);

            var power = new double[ports];
            var phase = new double[ports];
            double isolation = double.MaxValue;
            for (int i = 0; i < ports; i++)
            {
                double[] streams = new double[ports];
                Complex first = Complex.Zero;
                for (int s = 0; s < ports; s++)
                {
                    Complex y = Complex.Zero;
                    for (int p = 0; p < ports; p++) y += h[i, p] * m[p, s];
                    streams[s] = y.Magnitude * y.Magnitude;
                    if (s == 0) first = y;
                }
                power[i] = 10 * Math.Log10(streams.Sum() + noise);
                phase[i] = first.Phase * 180 / Math.PI;
                isolation = Math.Min(isolation, 10 * Math.Log10((streams[i] + noise) / (streams.Sum() - streams[i] + noise)));
            }
            return new[] { ports }.Concat(power.Concat(phase).Concat(new[] { isolation }).SelectMany(v => BitConverter.GetBytes((float)v))).ToArray();
        }

        /// <summary>
        /// "re,im,re,im,..." (按行) 转为 n x n 复数矩阵; 个数不对时为 null
        /// </summary>
        private static Complex[,] ToMatrix(byte[] text, int n)
        {
            if (text == null) return null;
            double[] v = Encoding.ASCII.GetString(text).Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length != 2 * n * n) return null;
            var matrix = new Complex[n, n];
            for (int k = 0; k < n * n; k++) matrix[k / n, k % n] = new Complex(v[2 * k], v[2 * k + 1]);
            return matrix;
        }
    }
}
