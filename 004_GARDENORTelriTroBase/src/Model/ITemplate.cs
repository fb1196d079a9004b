/*
 * Contract for a test template that can report its template ID.
 */
namespace GARDENOR.TelriTro.Base.Model
{
    /// <summary>
    /// 测试模板
    /// </summary>
    public interface ITemplate
    {
        string GetTemplateID();
    }
}
