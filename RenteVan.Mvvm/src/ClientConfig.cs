using System.IO;
using System.Xml;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 程序目录下的配置文件：config.xml，以及老版本的登录记录 login.xml（迁移到 YSClient.Config）
    /// </summary>
    public static class ClientConfig
    {
        private const string OldLoginFile = "login.xml";

        /// <summary>
        /// 读取程序目录下的XML文件，不存在或无法解析时为null
        /// </summary>
        public static XmlDocument GetXmlDocument(string name)
        {
            string path = Path.Combine(PublicResource.GetCurrentDirectory(), name);
            return File.Exists(path) ? PublicResource.ReadXmlDocument(path) : null;
        }

        public static string read_loginmode()
        {
            return ReadOldLogin("loginmode");
        }

        public static string read_closemode()
        {
            return ReadOldLogin("closemode");
        }

        public static string read_skincode()
        {
            return ReadOldLogin("skincode");
        }

        /// <summary>
        /// 老版本登录记录中的一项（根节点下同名元素的文字）
        /// </summary>
        private static string ReadOldLogin(string name)
        {
            var doc = PublicResource.ReadXmlDocument(PublicResource.GetFullPath(null, OldLoginFile));
            var node = doc == null || doc.DocumentElement == null ? null : doc.DocumentElement[name];
            return node == null ? string.Empty : node.InnerText;
        }
    }
}
