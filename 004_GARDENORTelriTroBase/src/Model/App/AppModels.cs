using System;

namespace GARDENOR.TelriTro.Base.Model.App
{
    /// <summary>
    /// 测试任务
    /// </summary>
    public class t_task_items
    {
        /// <summary>
        /// 测试ID
        /// </summary>
        public string id;

        public string func_meter_id;
    }

    /// <summary>
    /// 功能与仪表的组合 (id 为模板ID)
    /// </summary>
    public class t_func_meter_links
    {
        public string id;

        public string function_id;

        public string meter_id;
    }

    /// <summary>
    /// 仪表
    /// </summary>
    public class t_meters
    {
        public string id;

        public string name;
    }

    /// <summary>
    /// 测试功能
    /// </summary>
    public class t_functions
    {
        public string id;

        public string name;
    }

    /// <summary>
    /// 测试报告: 一个结果文件
    /// </summary>
    public class t_test_results
    {
        /// <summary>
        /// 报告ID
        /// </summary>
        public string id;

        /// <summary>
        /// 结果文件名
        /// </summary>
        public string name;

        public string func_meter_id;

        /// <summary>
        /// 结果文件夹 (相对于当前目录)
        /// </summary>
        public string path;

        /// <summary>
        /// 1 测试中, 2 完成
        /// </summary>
        public int state;

        public DateTime? create_time;

        /// <summary>
        /// 创建时间的文本
        /// </summary>
        public string createTime => create_time?.ToString(TimeFormat);

        /// <summary>
        /// 应用数据库中的时间格式
        /// </summary>
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
    }

    /// <summary>
    /// 报告的关联文件
    /// </summary>
    public class t_result_links
    {
        public string id;

        public string name;

        /// <summary>
        /// 报告ID
        /// </summary>
        public string result_id;

        public int type;

        /// <summary>
        /// 文件夹 (相对于当前目录)
        /// </summary>
        public string path;

        public DateTime? create_time;
    }
}
