using System;
using System.Linq;
using System.Reflection;
using GARDENOR.TelriTro.Base.Common.Attribute;

namespace GARDENOR.TelriTro.Base.Common
{
    /// <summary>
    /// 按模板ID创建对象: 在已加载的程序集中找标有该模板ID ([TID]) 的类
    /// </summary>
    public static class FactoryHelper
    {
        /// <summary>
        /// 找可赋给 baseType, 且 [TID] 含 templateID 的类; 没有时为 null
        /// </summary>
        public static Type FindTypeUseTID(Type baseType, string templateID)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                Type type = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && baseType.IsAssignableFrom(t)
                    && t.GetCustomAttributes<TIDAttribute>(false).Any(a => a.TemplateIDs.Contains(templateID)));
                if (type != null)
                    return type;
            }
            return null;
        }

        /// <summary>
        /// 创建 [TID] 含 templateID 的类的对象, 构造参数为 args (测试类为 testID, content); 没有这样的类时为 default(T)
        /// </summary>
        public static T CreateObjUseTID<T>(string templateID, params object[] args)
        {
            Type type = FindTypeUseTID(typeof(T), templateID);
            if (type == null)
                return default(T);
            return (T)Activator.CreateInstance(type, args);
        }
    }
}
