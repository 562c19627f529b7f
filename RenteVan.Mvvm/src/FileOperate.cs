using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 文件读写与日志
    /// </summary>
    public static class FileOperate
    {
        /// <summary>
        /// 写调试日志（异常、文字），null 不写
        /// </summary>
        public static void ConsoleLog(object message)
        {
            if (message == null)
                return;
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, message));
        }

        /// <summary>
        /// 保存文本，目录不存在时创建
        /// </summary>
        public static bool Save(string path, string text)
        {
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(path, text ?? string.Empty, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                ConsoleLog(ex);
                return false;
            }
        }

        /// <summary>
        /// 读取文本，文件不存在或读取失败时为空串
        /// </summary>
        public static string Read(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : string.Empty;
            }
            catch (Exception ex)
            {
                ConsoleLog(ex);
                return string.Empty;
            }
        }
    }
}
