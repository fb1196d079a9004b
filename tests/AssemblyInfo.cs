using Xunit;

// 测试共用静态状态 (当前目录, CfgSetting.Setting, AppService.DbPath, TestTaskService 单例, 固定端口), 故不并行运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]
