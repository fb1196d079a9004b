using Xunit;

// 测试改进程的公共状态 (当前目录, 设置, 应用数据库, 测试队列与设备工厂的单例): 不并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]
