/*
 * Marks a class with one or more template IDs, and the attribute may be repeated on a class.
 * FactoryHelper picks a concrete class when any of these lists holds the requested ID.
 */
using System;

namespace GARDENOR.TelriTro.Base.Common.Attribute
{
    /// <summary>
    /// 类处理的模板ID ([TID("005004001", "005002001")])
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class TIDAttribute : System.Attribute
    {
        /// <summary>
        /// 模板ID
        /// </summary>
        public string[] TemplateIDs { get; }

        public TIDAttribute(params string[] templateIDs)
        {
            TemplateIDs = templateIDs;
        }
    }
}
