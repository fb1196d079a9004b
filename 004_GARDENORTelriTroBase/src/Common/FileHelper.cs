/*
 * Copies and deletes test result files. If the source of a copy is the empty result template and
 * the template is missing, CopyFile first has GtbService create it, then overwrites the target. IO
 * and permission errors are written to the test log and reported as a false return.
 */
using System;
using System.IO;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;

namespace GARDENOR.TelriTro.Base.Common
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 复制文件 (覆盖). 空结果文件模板 Component/test.gtb 不存在时先按表结构创建
        /// </summary>
        /// <returns>是否成功</returns>
        public static bool CopyFile(string sourceFile, string targetFile)
        {
            try
            {
                // Full paths are compared, so a relative and an absolute spelling of the template
                // both match. Any other missing source reaches File.Copy, and the copy returns
                // false.
                if (!File.Exists(sourceFile) && Path.GetFullPath(sourceFile) == Path.GetFullPath(GtbService.TemplateFile))
                    GtbService.CreateFile(sourceFile);
                File.Copy(sourceFile, targetFile, true);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogHelper.Test(LogLevel.Error, string.Format("CopyFile {0} -> {1}: {2}", sourceFile, targetFile, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// 删除文件夹及其内容
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            // A missing folder does nothing, and the recursive delete also removes nested files
            // and subfolders.
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }
}
