namespace GARDENOR.TelriTro.TestProcess.Bds
{
    #region << 使用声明 >>

    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Description: PieceNormalParameter<br />
    /// Create Time: 2020-12-26 17:52:46
    /// </summary>
    public class PieceNormalParameter
    {
        /// <summary>
        /// 等待结果超时时间
        /// </summary>
        public int waitForRefixTimeout;
        /// <summary>
        /// 输出衰减值
        /// </summary>
        public double outputAttenuation;
        /// <summary>
        /// 测试使用的卫星PRNS
        /// </summary>
        public List<int> numberPRNs;
    }
    /// <summary>
    /// Description: ReadPieceParameter<br />
    /// Create Time: 2020-12-26 17:52:46
    /// </summary>
    public class ReadPieceParameter
    {
        /// <summary>
        /// 采样个数
        /// </summary>
        public int sampleNumber;
        /// <summary>
        /// 卫星目标C/N0获取尝试次数
        /// </summary>
        public int patternSNRAttemptTimes;
        /// <summary>
        /// 测试使用的卫星PRNS
        /// </summary>
        public List<int> numberPRNs;
        /// <summary>
        /// 是否进行异常值检测
        /// </summary>
        public bool isCheck;
        /// <summary>
        /// 判断值
        /// </summary>
        public double judgmentValue;
        /// <summary>
        ///允许超出范围 eg.: 0.11
        /// </summary>
        public double outlierLimit;
        /// <summary>
        /// 允许重复性偏差C/N0
        /// </summary>
        public double repeatabilityOffsetCN0;
    }
    /// <summary>
    /// Description: MappingPowerToCN<br />
    /// Create Time: 2020-12-26 17:52:46
    /// </summary>
    public class MappingPowerToCN
    {
        /// <summary>
        /// 测试信号强度
        /// </summary>
        public double power;
        /// <summary>
        /// 对应时读到的CN值
        /// </summary>
        public double cn;
    }

    /// <summary>
    /// Description: SelfAdaptionTestParameter<br />
    /// Create Time: 2020-12-26 17:52:46
    /// </summary>
    public class SelfAdaptionTestParameter
    {
        /// <summary>
        /// 初始信号强度
        /// </summary>
        public double initialPower;
        /// <summary>
        /// 设置最大自适应信号
        /// </summary>
        public double maxAelfAdapt;
    }
    /// <summary>
    /// Description: LinearizationTestParameter<br />
    /// Create Time: 2020-12-26 17:52:46
    /// </summary>
    public class LinearizationTestParameter
    {
        /// <summary>
        /// 采样个数
        /// </summary>
        public int sampleNumber;
        /// <summary>
        /// 功率改变后延时
        /// </summary>
        public double changeDelay;
        /// <summary>
        /// 每一步步长
        /// </summary>
        public double powerStep;
        /// <summary>
        /// 总共几步 总长=powerStep*rangeNumber
        /// </summary>
        public int rangeNumber;
        /// <summary>
        /// 测试使用的卫星PRNS
        /// </summary>
        public List<int> numberPRNs;
    }

    /// <summary>
    /// Description: StepSearchParameter<br />
    /// Create Time: 2020-12-26 17:52:46
    /// </summary>
    public class StepSearchParameter
    {
        /// <summary>
        /// 测试模式
        /// </summary>
        public string testMode;
        /// <summary>
        /// 捕获及阈值测试——起始搜索C/N0
        /// </summary>
        public double startSearchCN;
        /// <summary>
        /// 灵敏度搜索————测试信号变化延时
        /// </summary>
        public double powerChangeDelay;
        /// <summary>
        /// 灵敏度搜索——尝试获取数据的次数
        /// </summary>
        public int fixAttemptTimes;
        /// <summary>
        /// 灵敏度搜索——功率恢复至初始值后延时
        /// </summary>
        public double powerChangeToInitialDelay;
        /// <summary>
        /// dBm 灵敏度搜索——粗略步长
        /// </summary>
        public double coarseSearchStep;
        /// <summary>
        /// dBm 灵敏度搜索——灵敏度精度
        /// </summary>
        public double sensitivitySearchAccuracy;
        /// <summary>
        /// 二分法搜索范围——采样测试点上方总采样次数
        /// </summary>
        public int largeStepCoun;
        /// <summary>
        /// 二分法搜索范围——采样测试点上方总采样次数
        /// </summary>
        public int smallStepCoun;
        /// <summary>
        /// 搜索二分法单边搜索点
        /// </summary>
        public int searchPositionCount;
        /// <summary>
        /// 每个搜索点尝试测试次数
        /// </summary>
        public int sensitivitySearchRepetition;
        /// <summary>
        /// 每次搜索结束后信号回退步长
        /// </summary>
        public int sensitivitySearchPowerBack;
        /// <summary>
        /// 测试使用的卫星PRNS
        /// </summary>
        public List<int> numberPRNs;
        /// <summary>
        /// 允许超出范围 eg.: 0.11
        /// </summary>
        public double outlierLimit;
        /// <summary>
        /// Cod冷启动——等待结果超时时间
        /// </summary>
        public int coldRestartTimeout;
        /// <summary>
        /// 灵敏度搜索——成功率(200 * 0.9 /100)
        /// </summary>
        public int successRateEIS;
        /// <summary>
        /// EMI单星测试通过卫星比例
        /// </summary>
        public int successRate;
        /// <summary>
        /// 是否冷启动
        /// </summary>
        public bool isColdStart;
    }


    /// <summary>
    /// Description: RepeatScenariol<br />
    /// Create Time: 2020-12-26 17:52:46
    /// </summary>
    public class RepeatScenariol
    {
        /// <summary>
        /// 测试使用的卫星PRNS
        /// </summary>
        public List<int> numberPRNs;
        /// <summary>
        /// 循环测试场景间隔
        /// </summary>
        public int repeatScenarioInterval;
        /// <summary>
        /// 重放验证延时时间
        /// </summary>
        public int replayScenarioDelay;
        /// <summary>
        /// 初始功率设置
        /// </summary>
        public double initialPower;
    }
}
