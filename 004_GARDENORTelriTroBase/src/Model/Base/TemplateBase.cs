/*
 * Parses YAML template text in two passes. The first pass reads into TemplateBase to get id. If a
 * [TID]-marked TemplateBase subclass claims that id, the second pass reads the same text into that
 * subclass so its extra fields are filled.
 */
using System;
using GARDENOR.TelriTro.Base.Common;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace GARDENOR.TelriTro.Base.Model.Base
{
    /// <summary>
    /// 模板基类: 模板文本为 YAML, 由 id 选定模板类 (模板类标有 [TID])
    /// </summary>
    public class TemplateBase : ITemplate
    {
        /// <summary>
        /// Unmatched keys are ignored, so the first pass can read id from text written for a richer
        /// subclass without failing.
        /// </summary>
        private static readonly IDeserializer deserializer = new DeserializerBuilder().IgnoreUnmatchedProperties().Build();

        /// <summary>
        /// 模板ID
        /// </summary>
        public string id;

        public string GetTemplateID()
        {
            return id;
        }

        /// <summary>
        /// 模板文本中的模板ID; 文本有误时为 null
        /// </summary>
        public static string GetTemplateID(string content)
        {
            return Deserialize(content, typeof(TemplateBase))?.id;
        }

        /// <summary>
        /// 解析模板文本, 返回 id 对应的模板类的对象 (没有对应的模板类时为 TemplateBase); 文本有误时为 null
        /// </summary>
        public static TemplateBase CreatNewModel(string content)
        {
            TemplateBase model = Deserialize(content, typeof(TemplateBase));
            // When id is missing, no lookup happens and the base object is returned.
            Type type = model?.id == null ? null : FactoryHelper.FindTypeUseTID(typeof(TemplateBase), model.id);
            // The subclass found is assignable to TemplateBase, so the cast in Deserialize holds.
            return type == null ? model : Deserialize(content, type);
        }

        private static TemplateBase Deserialize(string content, Type type)
        {
            try
            {
                return (TemplateBase)deserializer.Deserialize(content, type);
            }
            catch (YamlException)
            {
                // Only YamlException becomes null. Other exceptions propagate to the caller.
                return null;
            }
        }
    }
}
