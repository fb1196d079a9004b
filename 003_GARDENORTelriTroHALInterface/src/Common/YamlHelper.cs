using YamlDotNet.Serialization;

namespace GARDENOR.TelriTro.HAL.Interface.Common
{
    /// <summary>
    /// YAML 序列化 (模板文本为 YAML)
    /// </summary>
    public static class YamlHelper
    {
        /// <summary>
        /// 对象转为 YAML 文本
        /// </summary>
        public static string Serializer(object obj)
        {
            return new SerializerBuilder().Build().Serialize(obj);
        }

        /// <summary>
        /// YAML 文本转为对象
        /// </summary>
        public static T Deserializer<T>(string yaml)
        {
            return new DeserializerBuilder().IgnoreUnmatchedProperties().Build().Deserialize<T>(yaml);
        }

        /// <summary>
        /// 模板文本转为参数对象, 只取 T 中有的字段
        /// </summary>
        public static T DeserializerParam<T>(string yaml)
        {
            return Deserializer<T>(yaml);
        }
    }
}
