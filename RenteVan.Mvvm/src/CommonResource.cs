/*
 * Keeps the client's shared static state (window type, logged-in user, selected server) and offers
 * extension helpers built on it. GetServer turns a machine id into a MachineInfo according to
 * MainWindowType: type 0 gives none, type 1 gives SelectServer, and other types search the server
 * groups cached by MultiServerMainViewModel. User listing, path conversion, online checks and the
 * creation, reloading and clearing of per-machine view models all start from that lookup.
 * Separately, first-activation markers are kept in config\firstactive.xml, and request bodies are
 * built as encoded JSON carrying the user's access token.
 */
using GalaSoft.MvvmLight.Messaging;
using JRpc;
using JRpc.RpcTest;
using JRpc.ServerBaseInfo;
using JRpc.UnixSysInfoUser;
using JRpc.WinSysInfoUser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 公共资源文件
    /// </summary>
    public static class CommonResource
    {
        /// <summary>
        /// 主窗体类型
        /// 0：代表服务器端主窗体
        /// 1：代表写字楼主窗体
        /// 2：代表服务器端管理员主窗体
        /// 3：登录界面
        /// </summary>
        public static int MainWindowType { get; set; }

        /// <summary>
        /// 当前登录用户
        /// </summary>
        public static MultiUserInfo MultiUser { get; set; }

        /// <summary>
        /// Cached after the first read and never reset, so a later change of MultiUser keeps the
        /// old folder name.
        /// </summary>
        private static string multiUserFolder;
        /// <summary>
        /// 当前登录用户文件夹
        /// </summary>
        public static string MultiUserFolder
        {
            get
            {
                // MultiUser must be set before the first read, because the getter dereferences it
                // to hash the user name.
                if (string.IsNullOrEmpty(multiUserFolder))
                    multiUserFolder = XmlFile.GetStringMD5(CommonResource.MultiUser.userName);
                return multiUserFolder;
            }
        }

        /// <summary>
        /// 登录界面是否加载完毕
        /// </summary>
        public static bool IsLoginFrameLoaded { get; set; }

        /// <summary>
        /// 当前选择的机子
        /// </summary>
        public static MachineInfo SelectServer { get; set; }

        /// <summary>
        /// 客户端标识
        /// </summary>
        public static string[] hids
        {
            get
            {
                // Returns null rather than throwing when no server is selected; ServerKey below
                // follows the same rule.
                if (SelectServer == null)
                    return null;
                return SelectServer.hids;
            }
        }

        /// <summary>
        /// 服务器标识
        /// </summary>
        public static string ServerKey
        {
            get
            {
                if (SelectServer == null)
                    return null;
                return SelectServer.newMachineId;
            }
        }

        /// <summary>
        /// 重置服务器信息
        /// </summary>
        /// <param name="server"></param>
        public static void ResetServerInfo(this MachineInfo server)
        {
            // Type 0 keeps no selected server, so there is nothing to reset.
            if (MainWindowType == 0)
            {
                return;
            }

            // In type 1 the given machine simply becomes the selected server.
            if (MainWindowType == 1)
            {
                SelectServer = server;
                return;
            }

            // Other window types look the machine up by newMachineId in the cached server groups.
            MultiServerMainViewModel msmVM = MultiServerMainViewModel.CreateInstance();
            if (msmVM.CacheLstServer == null)
                return;

            ServerGroup sg = msmVM.CacheLstServer.Where(A => A.promotionMachineList.FirstOrDefault(U => U.newMachineId == server.newMachineId) != null).FirstOrDefault();
            if (sg == null)
                return;
            MachineInfo tmp_server = sg.promotionMachineList.Where(A => A.newMachineId == server.newMachineId).FirstOrDefault();
        }

        /// <summary>
        /// 获取当前服务器
        /// </summary>
        /// <param name="machineId"></param>
        /// <returns></returns>
        public static MachineInfo GetServer(this string machineId)
        {
            // An empty id returns null before the window type is checked.
            if (string.IsNullOrEmpty(machineId))
                return null;

            if (MainWindowType == 0)
                return null;

            // Type 1 ignores the id: any non-empty id yields the same SelectServer.
            if (MainWindowType == 1)
                return SelectServer;

            MultiServerMainViewModel msmVM = MultiServerMainViewModel.CreateInstance();
            if (msmVM.CacheLstServer == null)
                return null;

            // Takes the first group whose non-null machine list holds the id. Example: groups
            // A{m1} and B{m2,m3} with id "m3" select B.
            ServerGroup sg = msmVM.CacheLstServer.Where(A => A.promotionMachineList != null && A.promotionMachineList.Where(U => U.newMachineId == machineId).FirstOrDefault() != null).FirstOrDefault();
            if (sg == null || sg.promotionMachineList == null || sg.promotionMachineList.Count == 0)
                return null;

            // From the chosen group, returns the machine with that id, e.g. m3.
            return sg.promotionMachineList.Where(A => A.newMachineId == machineId).FirstOrDefault();
        }

        /// <summary>
        /// 获取所有用户账户
        /// </summary>
        /// <param name="machineId"></param>
        public static List<WinSysUserInfo> GetAllSysUsers(this string machineId)
        {
            // The list always begins with a pseudo-entry with uid "-1" standing for all users, so
            // callers get at least one item even when the server cannot be found.
            List<WinSysUserInfo> uis = new List<WinSysUserInfo>();
            uis.Add(new WinSysUserInfo()
            {
                uid = "-1",
                uname = "所有用户",
                desc = "对所有用户进行设置"
            });

            MachineInfo server = machineId.GetServer();
            if (server == null)
                return uis;
            // For Windows servers the RPC call is handed the same list, after the pseudo-entry.
            if (server.ServerOS == OSType.ePLANTFORM_WINDOWS)
            {
                WinSysInfoUser win_server = new WinSysInfoUser();
                win_server.call_get_all_user_info(server.hids, uis);
            }
            // For Linux servers users arrive in a separate list and are mapped: pw_uid becomes uid
            // text, pw_name the name and pw_shell the description. They are added only when the
            // call reports success.
            if (server.ServerOS == OSType.ePLANTFORM_LINUX)
            {
                UnixSysInfoUser unix_server = new UnixSysInfoUser();
                List<UnixSysUserData> unix_users = new List<UnixSysUserData>();
                bool succ = unix_server.call_get_users_info(server.hids, unix_users, needUidZero: true);
                if (succ)
                    unix_users.ForEach(A => uis.Add(new WinSysUserInfo()
                        {
                            uid = A.pw_uid.ToString(),
                            uname = A.pw_name,
                            desc = A.pw_shell
                        }));
            }
            return uis;
        }

        /// <summary>
        /// 客户端版本（程序集版本）
        /// </summary>
        public static string GetClientVer()
        {
            // GetEntryAssembly can return null when no managed entry point exists, so this
            // library's assembly is used instead.
            var assembly = System.Reflection.Assembly.GetEntryAssembly() ?? typeof(CommonResource).Assembly;
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// 客户端升级地址（config.xml 中 client_update_url）
        /// </summary>
        public static string GetClientUpdtUrl()
        {
            return PublicResource.ReadConfigVar("client_update_url");
        }

        /// <summary>
        /// Built once when the class is first used, from the current directory at that moment.
        /// </summary>
        private static string JFirstActivePath = PublicResource.GetCurrentDirectory() + "\\config\\firstactive.xml";
        /// <summary>
        /// 检测该模块是否第一次被激活
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static bool IsFirstActive(this string nodeName)
        {
            // An empty name or a missing file both count as not recorded. The result is true only
            // once SaveFirstActive has stored a node of that name under the root function element.
            if (string.IsNullOrEmpty(nodeName))
                return false;
            if (!File.Exists(JFirstActivePath))
                return false;
            XmlDocument doc = new XmlDocument();
            doc.Load(JFirstActivePath);
            // nodeName is used as an XPath step, so it must be a valid element name; otherwise
            // SelectSingleNode throws here, outside any try.
            XmlNode XNFun = doc.SelectSingleNode("function/" + nodeName);
            if (XNFun != null)
                return true;
            return false;
        }

        /// <summary>
        /// 保存该模块被首次激活
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static bool SaveFirstActive(this string nodeName)
        {
            // Any exception, such as an invalid element name or a file I/O error, turns into
            // false.
            try
            {
                if (string.IsNullOrEmpty(nodeName))
                    return false;
                XmlDocument doc = new XmlDocument();
                XmlNode XNFun = null;
                // An existing file is loaded and its root reused; otherwise a new document gets a
                // declaration and a fresh function root.
                if (File.Exists(JFirstActivePath))
                {
                    doc.Load(JFirstActivePath);
                    XNFun = doc.SelectSingleNode("function");
                }
                else
                {
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
                    XNFun = doc.CreateElement("function");
                }
                // A node that already exists also returns false, so false means either "already
                // saved" or failure.
                XmlNode XNode = XNFun.SelectSingleNode(nodeName);
                if (XNode != null)
                    return false;
                // The marker element holds a CDATA section with the text true.
                XNode = doc.CreateElement(nodeName);
                XNode.AppendChild(doc.CreateCDataSection("true"));
                XNFun.AppendChild(XNode);
                // For a new document this attaches the root after the declaration, before the file
                // is written.
                doc.AppendChild(XNFun);
                doc.Save(JFirstActivePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 路径转换
        /// </summary>
        /// <param name="para">windows路径</param>
        /// <returns></returns>
        public static string LinuxConvert(this string para, string machineId = "", bool isAbsolute = true)
        {
            // Null or empty input comes back unchanged, as it does when no server can be resolved.
            if (string.IsNullOrEmpty(para))
                return para;

            MachineInfo server = null;
            if (string.IsNullOrEmpty(machineId))
                server = CommonResource.SelectServer;
            else
                server = machineId.GetServer();
            if (server == null)
                return para;
            // Windows targets: "C:/a//b" becomes "C:\a\\b" after the first replace, then "C:\a\b"
            // after doubled backslashes collapse.
            if (server.ServerOS == OSType.ePLANTFORM_WINDOWS)
            {
                para = para.Replace("/", "\\");
                para = para.Replace("\\\\", "\\");
                return para;
            }

            #region ++首先是替换/
            // Other targets: "\data\\log" becomes "/data//log", then "/data/log". Each Replace is
            // a single pass, so only one level of doubling collapses.
            para = para.Replace("\\", "/");
            para = para.Replace("//", "/");
            // Absolute mode adds a leading slash when it is missing, so "data/log" becomes
            // "/data/log". Relative mode strips it instead, giving "data/log".
            if (isAbsolute)//绝对路径
            {
                if (para.IndexOf("/") != 0)
                    para = "/" + para;
            }
            else
            {
                if (para.IndexOf('/') == 0)
                    para = para.Substring(1);
                if (para.IndexOf('\\') == 0)
                    para = para.Substring(1);
            }
            #endregion
            return para;
        }

        /// <summary>
        /// Http分解字符串
        /// </summary>
        /// <returns></returns>
        public static string ConvertPostString(bool token = true)
        {
            // Passing null sends a body that holds only the token, or an empty string when token
            // is false.
            return ConvertPostString(null, token);
        }

        /// <summary>
        /// Object数组专程Http分解字符串
        /// </summary>
        /// <returns></returns>
        public static string ConvertPostString(this List<KeyValue> para, bool token = true)
        {
            // With token true the token is inserted at index 0 of the caller's own list, so the
            // caller's list is changed.
            if (para == null)
                para = new List<KeyValue>();
            if (token)
            {
                para.Insert(0, new KeyValue()
                {
                    Key = "token",
                    Value = MultiUser.accessToken
                });
            }
            if (para == null || para.Count == 0)
                return string.Empty;
            string postString = "";
            para.ForEach(delegate(KeyValue A)
            {
                // A Tag of "0" writes the value raw, e.g. "id":5; any other Tag quotes it, e.g.
                // "name":"x".
                if (A.Tag != null && A.Tag.ToString() == "0")
                {
                    postString += "\"" + A.Key + "\":" + A.Value + ",";
                }
                else
                {
                    postString += "\"" + A.Key + "\":\"" + A.Value + "\",";
                }
            });
            // Dropping the last comma and adding braces gives text such as {"token":"abc","id":5}.
            postString = postString.TrimEnd(new char[] { ',' });
            postString = "{" + postString + "}";
            postString = JsonHelper.Base64Encrypt(postString);
            // Percent-escaping keeps reserved characters in the encoded text intact as the form
            // value named message.
            postString = Uri.EscapeDataString(postString);
            postString = "message=" + postString;           
            return postString;
        }

        #region ++创建用户界面
        /// <summary>
        /// 检测服务器是否在线
        /// </summary> 
        public static void IsServerOnLine(string machineId, bool isResetCloundState,Action<KeyValue> callBack)
        {
            string tmp_machineId = machineId;
            MachineInfo tmp_server = tmp_machineId.GetServer();
            // With no server, the callback runs at once on the calling thread with Value "0".
            if (tmp_server == null)
            {
                if (callBack != null)                
                        callBack(new KeyValue() { Key = tmp_machineId, Value = "0" });
                return;
            }

            // The try covers only creating and starting the worker. The RPC itself runs on a
            // worker thread.
            try
            {
                BackgroundWorker backW = new BackgroundWorker();
                backW.DoWork += delegate(object sender, DoWorkEventArgs e)
                {
                    //rpc调用
                    bool isOnLine = RpcTestCall.is_server_online(tmp_server.hids, tmp_server.session, isResetCloundState);
                    // The result is posted to the UI thread, so the callback runs there later,
                    // with Value "1" for online and "0" otherwise. Application.Current must exist.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (callBack != null)
                            callBack(new KeyValue() { Key = tmp_machineId, Value = isOnLine?"1":"0" , Tag = "通道选择器没有找到指定通道" });
                    }));
                };
                backW.RunWorkerAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 创建服务器界面
        /// </summary>
        /// <param name="machineId"></param>
        public static void CreateServerVM(string machineId = "", Action callBack = null)
        {
            // An empty id falls back to the selected server's key. Every early exit still runs the
            // callback, so callers can rely on it firing.
            if (string.IsNullOrEmpty(machineId))
                machineId = CommonResource.ServerKey;
            if (string.IsNullOrEmpty(machineId))
            {
                if (callBack != null)
                    callBack();
                return;
            }
            MachineInfo tmp_server = machineId.GetServer();
            if (tmp_server == null)
            {
                if (callBack != null)
                    callBack();
                return;
            }
            // The updater view model is created even for servers that later turn out to be
            // offline.
            if (tmp_server.ServerUpdt == null)
                tmp_server.ServerUpdt = UpdtViewModel.CreateInstance(tmp_server.newMachineId);
            // Only onlineStatus 1 continues; InitStatus true means the view models were already
            // built.
            if (tmp_server.onlineStatus != 1)
            {
                if (callBack != null)
                    callBack();
                return;
            }
            //如果服务器已经初始化过则不需要再次初始化
            if (tmp_server.InitStatus)
            {
                if (callBack != null)
                    callBack();
                return;
            }

            ServerFilterViewModel sfVM = ServerFilterViewModel.CreateInstance(tmp_server);
            if (sfVM == null)
            {
                if (callBack != null)
                    callBack();
                return;
            }
            tmp_server.InitStatus = false;
            // Once the filter view model has loaded, the per-machine view models are built.
            // ComputeInfo and WebSite are built only in window types 0 and 1. InitStatus becomes
            // true only after all succeed; if one throws, the error is logged and the callback
            // does not run.
            sfVM.AsyncLoaded(delegate()
            {
                try
                {
                    FuncMeunViewModel.CreateInstance(tmp_server.newMachineId);
                    OftenFunViewModel.CreateInstance(tmp_server.newMachineId);
                    if (tmp_server.ServerUpdt == null)
                        tmp_server.ServerUpdt = UpdtViewModel.CreateInstance(tmp_server.newMachineId);
                    if (MainWindowType == 0 || MainWindowType == 1)
                    {
                        ComputeInfoViewModel.CreateInstance(tmp_server.newMachineId);
                        WebSiteViewModel.CreateInstance(tmp_server.newMachineId);
                    }
                    XmlDocumentViewModel.CreateInstance(tmp_server.newMachineId);
                    NotifyViewModel.CreateInstance(tmp_server.newMachineId);
                    tmp_server.InitStatus = true;
                    //通知界面重新刷新
                    if (callBack != null)
                        callBack();
                }
                catch (Exception ex)
                {

                    //记录日志
                    FileOperate.ConsoleLog(ex);
                }
            });

        }

        /// <summary>
        /// 重新加载服务器的用户界面菜单
        /// </summary>
        public static void ReloadVM(string machineId = "", List<string> excepVMFullName = null, Action callBack = null)
        {
            // Uses the same id fallback and early callbacks as CreateServerVM, but makes no online
            // or InitStatus check.
            if (string.IsNullOrEmpty(machineId))
                machineId = CommonResource.ServerKey;
            if (string.IsNullOrEmpty(machineId))
            {
                if (callBack != null)
                    callBack();
                return;
            }
            MachineInfo tmp_server = machineId.GetServer();
            if (tmp_server == null)
            {
                if (callBack != null)
                    callBack();
                return;
            }
            ServerFilterViewModel sfVM = ServerFilterViewModel.CreateInstance(tmp_server.newMachineId);
            if (sfVM == null)
            {
                if (callBack != null)
                    callBack();
                return;
            }
            // After the filter loads, both version queries are started, the cached view models
            // reload, and ViewModelFactory reloads the rest except the full names in
            // excepVMFullName. Then the callback runs.
            sfVM.AsyncLoaded(delegate()
            {
                if (tmp_server.ServerUpdt == null)
                    tmp_server.ServerUpdt = UpdtViewModel.CreateInstance(tmp_server.newMachineId);
                tmp_server.ServerUpdt.AsyncGetServerNowVersion();
                tmp_server.ServerUpdt.AsyncGetServerNewVersion();
                ComputeInfoViewModel.Reload(tmp_server.newMachineId);
                WebSiteViewModel.Reload(tmp_server.newMachineId);
                XmlDocumentViewModel.Reload(tmp_server.newMachineId);
                ViewModelFactory.ReloadViewModel(tmp_server.newMachineId, excepVMFullName);
                //通知界面重新刷新
                if (callBack != null)
                    callBack();
            });
        }

        /// <summary>
        /// 清除服务器相关数据
        /// </summary>
        public static void ClearServerVM(string machineId)
        {
            // Falls back to the selected server key. The id is never empty at the Remove calls, so
            // each one drops only this machine's entries and never clears a whole cache.
            if (string.IsNullOrEmpty(machineId))
                machineId = CommonResource.ServerKey;
            if (string.IsNullOrEmpty(machineId))
            {
                return;
            }
            ComputeInfoViewModel.Remove(machineId);
            FuncMeunViewModel.Remove(machineId);
            NotifyViewModel.Remove(machineId);
            OftenFunViewModel.Remove(machineId);
            ScanViewModel.Remove(machineId);
            ServerFilterViewModel.Remove(machineId);
            UpdtViewModel.Remove(machineId);
            WebSiteViewModel.Remove(machineId);
            XmlDocumentViewModel.Remove(machineId);

            ViewModelFactory.ClearViewModel(null, machineId);
        }
        #endregion
    }
}
