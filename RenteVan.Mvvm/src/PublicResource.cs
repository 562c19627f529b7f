using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 公共资源与通用方法。
    /// Settings come from config.xml next to the program: //rentevan/Process/Data/var (SystemVer,
    /// TestMode) and //rentevan/OEM/var (OEMConfig property names). Fields hold no WPF types, so the
    /// class loads where WPF does not.
    /// </summary>
    public static class PublicResource
    {
        private const string ConfigFile = "config.xml";

        private static OEMConfig jClientOEM;
        private static Mutex loginMutex;

        /// <summary>
        /// Raised when the second password has been reset; the login view model clears its copy.
        /// </summary>
        public static event EventHandler OnResetPasswordAgain;

        #region 配置

        /// <summary>
        /// OEM配置，读取config.xml中的OEM节点，缺省时为默认值
        /// </summary>
        public static OEMConfig JClientOEM
        {
            get
            {
                if (jClientOEM == null)
                {
                    var oem = new OEMConfig();
                    var doc = ClientConfig.GetXmlDocument(ConfigFile);
                    var nodes = doc == null ? null : doc.SelectNodes("//rentevan/OEM/var");
                    if (nodes != null)
                    {
                        foreach (XmlNode node in nodes)
                        {
                            var prop = typeof(OEMConfig).GetProperty(node.Attributes["name"].Value);
                            if (prop != null && prop.CanWrite)
                                prop.SetValue(oem, System.Convert.ChangeType(node.Attributes["value"].Value, prop.PropertyType));
                        }
                    }
                    jClientOEM = oem;
                }
                return jClientOEM;
            }
        }

        /// <summary>
        /// 系统版本："1" 为政府版，其余为标准版
        /// </summary>
        public static string SystemVer
        {
            get { return ReadConfigVar("SystemVer") ?? "0"; }
        }

        /// <summary>
        /// 测试模式（config.xml 中 TestMode 为 1）
        /// </summary>
        public static bool IsTestMode()
        {
            return ReadConfigVar("TestMode") == "1";
        }

        internal static string ReadConfigVar(string name)
        {
            var doc = ClientConfig.GetXmlDocument(ConfigFile);
            var node = doc == null ? null : doc.SelectSingleNode("//rentevan/Process/Data/var[@name='" + name + "']");
            return node == null || node.Attributes["value"] == null ? null : node.Attributes["value"].Value;
        }

        /// <summary>
        /// 默认标题
        /// </summary>
        public static string DefaultTitle
        {
            get { return JClientOEM.Title; }
        }

        /// <summary>
        /// 默认标题图标：OEM的图标地址，未配置时为空
        /// </summary>
        public static ImageSource DefaultTitleICO
        {
            get
            {
                if (string.IsNullOrEmpty(JClientOEM.TitleImageUrl))
                    return null;
                try
                {
                    return new BitmapImage(new Uri(JClientOEM.TitleImageUrl, UriKind.RelativeOrAbsolute));
                }
                catch (Exception ex)
                {
                    FileOperate.ConsoleLog(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// 功能对应的服务端XML配置路径（菜单项的XmlPath）
        /// </summary>
        public static string GetXmlPath(FunctionType type)
        {
            var menu = FuncMeunViewModel.CreateInstance();
            var func = menu == null ? null : menu.GetMeun(type);
            return func == null ? null : func.XmlPath;
        }

        #endregion

        #region 窗体

        /// <summary>
        /// 控件所在的窗体
        /// </summary>
        public static BaseWindow GetBaseWindow(this FrameworkElement element)
        {
            if (element == null)
                return null;
            return Window.GetWindow(element) as BaseWindow;
        }

        /// <summary>
        /// 关闭控件所在的对话框并给出结果
        /// </summary>
        public static void Close(this FrameworkElement element, bool result)
        {
            var window = GetBaseWindow(element);
            if (window is MvvmModelDlg)
                ((MvvmModelDlg)window).DialogResult = result;
            else if (window != null)
                window.Close();
        }

        /// <summary>
        /// 重新启动客户端（如服务器重启后需要重新登录）
        /// </summary>
        public static void RunClient(string message)
        {
            MessageBox.Show(message);
            ReleaseMutex();
            Process.Start(Assembly.GetEntryAssembly().Location);
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 打开浏览器
        /// </summary>
        public static void OpenBrower(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                FileOperate.ConsoleLog(ex);
            }
        }

        /// <summary>
        /// 同一登录对象只允许一个客户端登录
        /// </summary>
        public static bool CreateMutex(string name)
        {
            ReleaseMutex();
            bool createdNew;
            loginMutex = new Mutex(true, name, out createdNew);
            return createdNew;
        }

        public static void ReleaseMutex()
        {
            if (loginMutex == null)
                return;
            try
            {
                loginMutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
            }
            loginMutex.Dispose();
            loginMutex = null;
        }

        public static bool run_proc_and_wait_exit(string exe, string args, string dir)
        {
            try
            {
                var proc = Process.Start(new ProcessStartInfo(Path.Combine(dir, exe), args) { WorkingDirectory = dir });
                proc.WaitForExit();
                return proc.ExitCode == 0;
            }
            catch (Exception ex)
            {
                FileOperate.ConsoleLog(ex);
                return false;
            }
        }

        #endregion

        #region 文件与路径

        public static string GetCurrentDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        /// <summary>
        /// 客户端数据文件路径：程序目录下data\[folder\]path，目录不存在时创建
        /// </summary>
        public static string GetFullPath(string folder, string path)
        {
            string dir = Path.Combine(GetCurrentDirectory(), "data", folder ?? string.Empty);
            string full = Path.Combine(dir, path.TrimStart('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return full;
        }

        public static string GetTempPath(string name)
        {
            return Path.Combine(Path.GetTempPath(), name);
        }

        public static string GetNewGuid()
        {
            return Guid.NewGuid().ToString();
        }

        public static XmlDocument ReadXmlDocument(string path)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(path);
                return doc;
            }
            catch (Exception ex)
            {
                FileOperate.ConsoleLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 文件编码：按BOM判断，无BOM时为系统默认编码
        /// </summary>
        public static Encoding GetEncoding(string path)
        {
            using (var reader = new StreamReader(path, Encoding.Default, true))
            {
                reader.Peek();
                return reader.CurrentEncoding;
            }
        }

        public static XmlNode GetChildNodeByText(XmlNode parent, string text)
        {
            return parent.ChildNodes.Cast<XmlNode>().FirstOrDefault(A => A.InnerText == text);
        }

        /// <summary>
        /// 是否含有XML特殊字符
        /// </summary>
        public static bool IsXmlExcept(string text)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOfAny(new[] { '<', '>', '&', '\'', '"' }) >= 0;
        }

        #endregion

        #region 转换

        /// <summary>
        /// 云中心返回结果转换
        /// </summary>
        public static HttpsResult Convert(JResult result)
        {
            if (result == null || !result.Result)
                return new HttpsResult { errorcode = "-1", errormeg = result == null ? string.Empty : result.Message };
            return JsonHelper.FromJsonString<HttpsResult>(result.Message)
                ?? new HttpsResult { errorcode = "-1", errormeg = result.Message };
        }

        /// <summary>
        /// 深拷贝（序列化后反序列化）
        /// </summary>
        public static T Copy<T>(T source)
        {
            return JsonHelper.FromJsonString<T>(JsonHelper.ToJsonString(source));
        }

        public static string ReplaceString(string text, List<string> olds, string replacement)
        {
            foreach (var old in olds)
                text = text.Replace(old, replacement);
            return text;
        }

        public static string MatchServerVersion(string version)
        {
            return string.IsNullOrWhiteSpace(version) ? "-" : version.Trim();
        }

        public static string ConvertText(long count)
        {
            return count.ToString("N0");
        }

        /// <summary>
        /// 保留指定位数的小数（截断）
        /// </summary>
        public static double SubDouble(double value, int digits)
        {
            double pow = Math.Pow(10, digits);
            return Math.Floor(value * pow) / pow;
        }

        public static string ConvertToKmgtpe(long bytes)
        {
            if (bytes == 0)
                return "0";
            if (bytes < 1024)
            { return bytes + " B"; }
            int place = (int)(Math.Log(bytes) / Math.Log(1024));
            return String.Format("{0:F1} {1}B", bytes / Math.Pow(1024, place), "KMGTPE"[place - 1]);
        }

        public static DateTime ConvertToDateTime(long seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// IP地址转整数（a.b.c.d → a*2^24+b*2^16+c*2^8+d），无效地址为0
        /// </summary>
        public static long ConvertIPToInt(string ip)
        {
            var parts = (ip ?? string.Empty).Trim().Split('.');
            byte b;
            if (parts.Length != 4 || parts.Any(A => !byte.TryParse(A, out b)))
                return 0;
            return parts.Aggregate(0L, (sum, part) => sum * 256 + byte.Parse(part));
        }

        public static string ConvertIntToString(long ip)
        {
            return string.Format("{0}.{1}.{2}.{3}", (ip >> 24) & 0xFF, (ip >> 16) & 0xFF, (ip >> 8) & 0xFF, ip & 0xFF);
        }

        /// <summary>
        /// 从描述文字中取出域名
        /// </summary>
        public static string GetMatchDomain(string text)
        {
            var match = Regex.Match(text ?? string.Empty, @"(?:[a-zA-Z0-9](?:[a-zA-Z0-9\-]*[a-zA-Z0-9])?\.)+[a-zA-Z]{2,}");
            return match.Success ? match.Value : string.Empty;
        }

        #endregion
    }
}
