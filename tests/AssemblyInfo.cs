using Xunit;

// 测试共用静态状态 (设置, 应用数据库, 当前目录, 设备工厂), 逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]
