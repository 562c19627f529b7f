/*
 * Polls each server for warning records, turns them into WarningWindowEx items tagged with a
 * function category and a hint, and broadcasts them to the UI through the MvvmLight messenger.
 * CreateInstance keeps one view model per machine id. Its constructor wires the QueryLog result
 * and completion events, then either queries at once (main window type 1) or starts a 10-second
 * timer; every completed query re-arms that timer, so polling continues while the server is
 * online. Results pass through QueryMsg_show_warning_window, which for window types 2 and 3 drops
 * types listed in the stored key set, converts each record with Convert and sends the batch on the
 * UI thread. A static warning-type table built by SetNotifyType and a key set kept in
 * NotifyEnable.ini are shared by all instances, and Dispose or Remove only suspend instances,
 * which CreateInstance resumes.
 */
namespace RenteVan.Mvvm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Windows;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;

    using JRpc.QueryLog;
    using System.Timers;

    public class NotifyViewModel : YSViewModelBase
    {
        /// <summary>
        /// File name that GetEnableNotifyKeys and SetEnableNotifyKeys both join with
        /// CommonResource.MultiUserFolder, so the stored key list lives in one per-user file.
        /// </summary>
        const string EnabelNotifyName = "NotifyEnable.ini";

        /// <summary>
        /// Holds at most one instance per machineId because CreateInstance reuses any match;
        /// entries are never taken out, even by Remove, so a suspended instance can be resumed
        /// later.
        /// </summary>
        static System.Collections.Generic.List<NotifyViewModel> CacheInstance;
        /// <summary>
        /// Warning-type table filled once by SetNotifyType and shared by all instances; read it
        /// through CacheNotifyType, which builds it first if needed.
        /// </summary>
        static System.Collections.Generic.List<NotifyType> cacheNotifyType;

        /// <summary>
        /// Stored key list; null means it has not been loaded yet. GetEnableNotifyTypes reads this
        /// field directly, so until GetEnableNotifyKeys or SetEnableNotifyKeys has run it counts as
        /// empty.
        /// </summary>
        static System.Collections.Generic.List<string> CacheEnableNotifyKeys;

        #region 实例化

        public static System.Collections.Generic.List<NotifyType> CacheNotifyType
        {
            get
            {
                // Builds the table on first access, so static callers can use this property before
                // any instance exists.
                SetNotifyType();

                // The cached list is passed through JsonHelper.Encrypt and Decrypt on every get
                // instead of being handed out directly; Convert reads this property up to fifteen
                // times per warning, so each read repeats the round trip.
                var back = JsonHelper.Decrypt<System.Collections.Generic.List<NotifyType>>(JsonHelper.Encrypt(cacheNotifyType));
                return back;
            }
        }

        /// <summary>
        /// Set once in the constructor; CreateInstance and Remove use it as the cache key.
        /// </summary>
        string _machineId;
        public string machineId
        {
            get
            {
                return this._machineId;
            }
            private set
            {
                this._machineId = value;
            }
        }

        /// <summary>
        /// The single poll timer of this instance; Async_QueryMsg and DisposeTimer keep at most one
        /// alive at a time.
        /// </summary>
        System.Timers.Timer tmp_timer;

        /// <summary>
        /// Stays null when the server has no hids, which turns off polling and makes the result
        /// handler return early.
        /// </summary>
        JRpc.QueryLog.QueryLog QueryMsg { get; set; }

        /// <summary>
        /// Set by Dispose and cleared by CreateInstance; both the result handler and the timer tick
        /// check it, which pauses the instance without tearing it down.
        /// </summary>
        bool isSuspend = false;

        /// <summary>
        /// Private so that instances come only from CreateInstance and stay unique per machineId.
        /// </summary>
        private NotifyViewModel(string machineId)
        {
            if (string.IsNullOrEmpty(machineId)) { return; }

            // Makes sure the type table exists before any result reaches Convert.
            SetNotifyType();

            // Assigned before the server check, so an instance whose server has no hids is still
            // cached under its id.
            this.machineId = machineId;

            var tmp_server = CommonResource.GetServer(machineId);
            if (tmp_server == null || tmp_server.hids == null || tmp_server.hids.Length == 0) { return; }

            QueryMsg = new JRpc.QueryLog.QueryLog();

            QueryMsg.show_warning_window += QueryMsg_show_warning_window;
            // The completion event re-arms the timer after each query, which turns single calls
            // into a repeating poll every 10 seconds.
            QueryMsg.show_warning_window_end += (d, e) =>
            {
                Async_QueryMsg();
            };

            //主窗口类型为1时立即获取数据，否则通过定时器获取
            if (CommonResource.MainWindowType == 1)
            {
                // Type 1 queries at once; the completion event above then starts the timer cycle.
                QueryMsg.call_show_warning_window_async(tmp_server.hids, null);
            }
            else
            {
                // Other window types wait one full interval before the first query.
                Async_QueryMsg();
            }
        }

        /// <summary>
        /// Uses the current server key from CommonResource.
        /// </summary>
        public static NotifyViewModel CreateInstance()
        {
            return CreateInstance(CommonResource.ServerKey);
        }

        /// <summary>
        /// Returns null for an empty id. Otherwise returns the cached instance for that id or
        /// builds and caches a new one, then clears isSuspend so an instance suspended by Dispose
        /// or Remove starts handling results again.
        /// </summary>
        public static NotifyViewModel CreateInstance(string machineId)
        {
            if (string.IsNullOrEmpty(machineId)) { return null; }

            if (CacheInstance == null)
            {
                CacheInstance = new System.Collections.Generic.List<NotifyViewModel>();
            }

            // First match wins; the cache never holds two instances with the same id, because new
            // ones are added only when no match is found.
            var back = CacheInstance.Where(A => A.machineId == machineId).FirstOrDefault();

            if (back == null)
            {
                back = new NotifyViewModel(machineId);
                CacheInstance.Add(back);
            }

            // A live timer of a suspended instance keeps ticking, so clearing the flag is enough
            // for polling to start again.
            back.isSuspend = false;
            return back;
        }

        #endregion

        /// <summary>
        /// Runs as the QueryLog result callback. It drops the batch when the instance is suspended,
        /// the call failed (ec must convert to true) or no records came back.
        /// </summary>
        void QueryMsg_show_warning_window(WarningWindow[] info, ECR ec, object user_param)
        {
            if (this.isSuspend || QueryMsg == null || !(bool)ec || info == null || info.Length == 0) { return; }

            var tmp_server = CommonResource.GetServer(machineId);
            if (tmp_server == null) { return; }

            var tmp_lst = info.ToList();

            //窗口类型为2或3时，过滤掉已设置的告警类型
            if (CommonResource.MainWindowType == 2 || CommonResource.MainWindowType == 3)
            {
                // Type names in the table are lowercased by GetEnableNotifyTypes, so each record
                // type is lowercased before matching. GetEnableNotifyTypes runs again for every
                // record.
                tmp_lst.RemoveAll((A) =>
                {
                    return GetEnableNotifyTypes().Contains(A.type.ToLower());
                });
            }

            if (tmp_lst == null || tmp_lst.Count == 0) { return; }

            var tmpLst = new System.Collections.Generic.List<WarningWindowEx>();
            // Skips records missing type, time or desc, and records that Convert turns into null
            // after an exception.
            foreach (var item in tmp_lst)
            {
                if (item == null || string.IsNullOrEmpty(item.type) || string.IsNullOrEmpty(item.time) || string.IsNullOrEmpty(item.desc)) { continue; }

                var tmp_warning = Convert(item);
                if (tmp_warning == null) { continue; }

                tmpLst.Add(tmp_warning);
            }

            // An empty batch sends nothing, so listeners get only non-empty updates.
            if (tmpLst == null || tmpLst.Count == 0) { return; }

            // The send is marshalled onto the WPF UI thread through the application Dispatcher, so
            // receivers can touch bound collections.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // With the three-argument MvvmLight form, the server is the Sender, the serialized
                // list travels as Target and the notification text is "0"; only receivers
                // registered with the OnNotifyChange token get it.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<NotificationMessage>(new NotificationMessage(tmp_server,
                    JsonHelper.Encrypt(tmpLst), "0"), eNotifyType.OnNotifyChange.ToString());

            }));
        }

        /// <summary>
        /// 服务器处理完信息后，通过定时器（10秒）再次获取信息。
        /// 只有服务器在线时，才执行获取操作。
        /// </summary>
        void Async_QueryMsg()
        {
            // Drops any earlier timer first, so repeated completion events never leave two timers
            // polling one server.
            DisposeTimer();
            if (QueryMsg == null) { return; }

            tmp_timer = new System.Timers.Timer();
            // 10000 ms, which is the 10-second interval in the summary above.
            tmp_timer.Interval = 10000;
            tmp_timer.Elapsed += (d, e) =>
            {
                // A tick while suspended returns without disposing the timer. Because
                // System.Timers.Timer auto-resets by default, it ticks again 10 s later and
                // resumes once CreateInstance clears the flag.
                if (this.isSuspend) { return; }

                var tmp_server = CommonResource.GetServer(machineId);
                if (tmp_server == null) { return; }

                // An offline server also keeps the timer alive. For example, offline from 0 s to
                // 35 s, the ticks at 10, 20 and 30 s return, and the query goes out at 40 s.
                if (tmp_server.onlineStatus != 1) { return; }

                // The timer is dropped before the query, so no tick fires while a call is in
                // flight; the completion event builds a new one.
                DisposeTimer();
                QueryMsg.call_show_warning_window_async(tmp_server.hids, null);
            };
            tmp_timer.Start();
        }

        void DisposeTimer()
        {
            // Setting the field to null below is what lets this check and Async_QueryMsg tell
            // whether a timer exists.
            if (tmp_timer == null) return;

            tmp_timer.Enabled = false;
            tmp_timer.Stop();
            tmp_timer.Close();
            tmp_timer.Dispose();
            tmp_timer = null;
        }

        /// <summary>
        /// Copies the record, adds the source text and then sorts it into the first matching
        /// function category, in the fixed order below. Returns null when the server is gone or
        /// anything throws.
        /// </summary>
        WarningWindowEx Convert(WarningWindow para)
        {
            try
            {
                var tmp_server = CommonResource.GetServer(machineId);
                if (para == null || tmp_server == null) { return null; }

                var back = new WarningWindowEx
                {
                    type = para.type,
                    time = para.time,
                    desc = para.desc,
                    Server = tmp_server
                };

                // Windows other than type 1 show the server name and store it in FromIP. Type 1
                // shows the IP with any port removed.
                if (CommonResource.MainWindowType != 1)
                {
                    back.FromIP = tmp_server.name;
                    back.from = string.Format("此信息来自 {0}", tmp_server.name);
                }
                else
                {
                    if (string.IsNullOrEmpty(tmp_server.ip) || tmp_server.ip.IndexOf(":") == -1)
                    {
                        back.from = string.Format("此信息来自 {0}", tmp_server.ip);
                    }
                    else
                    {
                        back.from = string.Format("此信息来自 {0}", tmp_server.ip.Split(':')[0]);
                    }
                }

                var tmp_lst = new System.Collections.Generic.List<string>();

                // Each block matches the lowercased record type against the lowercased names of
                // one category and returns on the first hit. A type in no category falls through
                // to the final line.
                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Web_Security && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Web_Security;
                    back.propose = "您可以根据实际需要，开启或关闭一些规则。";
                    // Prefixes the fixed hint; the same pattern in each block leaves an empty hint
                    // as "".
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                // This narrower list holds only Web_Security entries with State 1, which ConvertEx
                // gives to the two keys 01101 and 01102.
                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Web_Security && A.State == 1 && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Web_Security;
                    back.propose = "如果您认为此文件是误报，可以将此文件设置为忽略。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Web_Components && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    // Web_Components and System_OS set IsShowNav to false instead of IsShowRemind.
                    back.IsShowNav = false;
                    back.FuncType = FunctionType.Web_Components;
                    back.propose = "如果是您页面中调用的组件，可以在规则列表中关闭单条规则。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Web_Redirect && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Web_Redirect;
                    back.propose = "您的后台已经被设置重定向，可以通过已定义的新后台地址访问。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Web_WordFilter && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Web_WordFilter;
                    back.propose = "自定义的敏感词可以设置不再拦截，并且您可以增加自定义的敏感词。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Web_Flow_CC && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Web_Flow_CC;
                    back.propose = "若您的网站流量大，可尝试修改触发条件，提高请求次数。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Web_Flow_Leech && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Web_Flow_Leech;
                    back.propose = "如果是您信任的站点，可通过设置“受信任域名”，允许引用资源。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Web_Flow_MultiDown && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Web_Flow_MultiDown;
                    back.propose = "通过在页面中设置每个访问用户最大线程数，可提高用户下载速率，但会更大的消耗网站带宽。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.System_Login && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.System_Login;
                    back.propose = "通过设置登录防护规则，可有效抵御黑客暴力破解您的服务器密码。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.System_OS && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowNav = false;
                    back.FuncType = FunctionType.System_OS;
                    back.propose = "已禁止将账户加入到管理员组，若要执行此操作，可暂时关闭操作系统加固功能。";
                    back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                    return back;
                }

                // The monitor categories return without a hint, so propose keeps whatever default
                // WarningWindowEx gives it.
                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Monitor_System_CPU && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();
                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Monitor_System_CPU;
                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Monitor_System_Memory && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();

                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Monitor_System_Memory;

                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Monitor_System_Disk && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();

                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    // Disk and the IIS, Apache and Nginx site categories set only FuncType and
                    // leave IsShowRemind untouched.
                    back.FuncType = FunctionType.Monitor_System_Disk;

                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Monitor_System_Network && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();

                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.IsShowRemind = true;
                    back.FuncType = FunctionType.Monitor_System_Network;

                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Monitor_Web_IISSite && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();

                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.FuncType = FunctionType.Monitor_Web_IISSite;

                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Monitor_Web_IISPool && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();

                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.FuncType = FunctionType.Monitor_Web_IISPool;

                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Monitor_Web_ApacheSite && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();

                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.FuncType = FunctionType.Monitor_Web_ApacheSite;

                    return back;
                }

                tmp_lst = CacheNotifyType.Where(A => A.FType == FunctionType.Monitor_Web_NginxSite && !string.IsNullOrEmpty(A.Name)).Select(A => A.Name.ToLower()).ToList();

                if (tmp_lst != null && tmp_lst.Count > 0 && tmp_lst.Contains(back.type.ToLower()))
                {
                    back.FuncType = FunctionType.Monitor_Web_NginxSite;

                    return back;
                }

                // Reached only by types outside every category; a null or empty propose becomes
                // "".
                back.propose = string.IsNullOrEmpty(back.propose) ? "" : ("提示：" + back.propose);
                return back;
            }
            catch (Exception ex)
            {
                // Logs both the exception and the serialized record, then returns null, which the
                // caller skips.
                FileOperate.ConsoleLog(ex);
                FileOperate.ConsoleLog(JsonHelper.ToJsonString(para));

                return null;
            }
        }

        /// <summary>
        /// 初始化告警类型列表
        /// </summary>
        static void SetNotifyType()
        {
            // Runs once per process: a non-empty table is left as it is, so every later call is a
            // no-op.
            if (cacheNotifyType != null && cacheNotifyType.Count > 0) { return; }

            cacheNotifyType = new System.Collections.Generic.List<NotifyType>();
            System.Collections.Generic.List<NotifyType> tmpLst = null;
            System.Collections.Generic.List<KeyValue> tmpTypes = null;

            //Web防护日志
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "01001",Value = "畸形文件"},
                new KeyValue{ Key = "01002",Value = "文件解析漏洞"},

                new KeyValue{ Key = "01003",Value = "防应用程序漏洞"},
                new KeyValue{ Key = "01004",Value = "防溢出"},
                new KeyValue{ Key = "01005",Value = "防SQL注入"},
                new KeyValue{ Key = "01006",Value = "防XSS攻击"},
                new KeyValue{ Key = "01007",Value = "防文件下载"},
                new KeyValue{ Key = "01008",Value = "防非法请求"},
                new KeyValue{ Key = "01009",Value = "HTTP请求防护"},
                new KeyValue{ Key = "01010",Value = "HTTP响应内容保护"}
            };
            // Each group becomes NotifyType entries holding the key, the display name and the
            // category passed here. State stays 0 except for the group right below.
            tmpLst = ConvertEx(tmpTypes, FunctionType.Web_Security);
            cacheNotifyType.AddRange(tmpLst);

            //网页浏览实时防护
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "01101",Value = "网页浏览实时防护"},
                new KeyValue{ Key = "01102",Value = "浏览实时防护"}
            };
            // The only group given State 1; Convert's second Web_Security check filters on that
            // value.
            tmpLst = ConvertEx(tmpTypes, FunctionType.Web_Security, 1);
            cacheNotifyType.AddRange(tmpLst);

            //服务器组件安全拦截
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue { Key = "02001", Value = "Web安全沙箱" }
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Web_Components);
            cacheNotifyType.AddRange(tmpLst);

            //后台防护日志
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue { Key = "03001", Value = "后台防护" }
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Web_Redirect);
            cacheNotifyType.AddRange(tmpLst);

            //敏感词拦截日志
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "04001",Value = "敏感词过滤"},
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Web_WordFilter);
            cacheNotifyType.AddRange(tmpLst);

            //CC防护日志
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "05001",Value = "CC攻击"},
                new KeyValue{ Key = "05002",Value = "网络通信"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Web_Flow_CC);
            cacheNotifyType.AddRange(tmpLst);

            //网络防盗链
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "06001",Value = "防盗链"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Web_Flow_Leech);
            cacheNotifyType.AddRange(tmpLst);

            //防多线程下载
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "07001",Value = "防多线程下载"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Web_Flow_MultiDown);
            cacheNotifyType.AddRange(tmpLst);

            //登录防护
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "08001",Value = "登录防护"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.System_Login);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "09001",Value = "系统账户防护"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.System_OS);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "10001",Value = "CPU监控"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Monitor_System_CPU);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "10002",Value = "内存监控"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Monitor_System_Memory);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "11001",Value = "磁盘监控"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Monitor_System_Disk);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "12001",Value = "网络流量监控"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Monitor_System_Network);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "13001",Value = "IIS站点监控"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Monitor_Web_IISSite);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "14001",Value = "IIS应用程序池监控"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Monitor_Web_IISPool);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "15001",Value = "Apache站点监控"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Monitor_Web_ApacheSite);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue{ Key = "16001",Value = "其他站点监控"}
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.Monitor_Web_NginxSite);
            cacheNotifyType.AddRange(tmpLst);

            // The three server-event entries are in the table but have no matching block in
            // Convert, so records of those types keep no FuncType.
            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                    new KeyValue { Key = "20001", Value = "服务器上线通知" }
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.OnServerOnLine);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue { Key = "20002", Value = "服务器下线通知" }
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.OnServerOffLine);
            cacheNotifyType.AddRange(tmpLst);

            tmpTypes = new System.Collections.Generic.List<KeyValue>()
            {
                new KeyValue { Key = "20003", Value = "服务器更新通知" }
            };
            tmpLst = ConvertEx(tmpTypes, FunctionType.OnServerUpdtNotify);
            cacheNotifyType.AddRange(tmpLst);
        }

        /// <summary>
        /// Loads the key list lazily from the per-user file and caches it. A missing file, empty
        /// content or content that fails to decode all leave an empty list cached, so the file is
        /// read at most once until SetEnableNotifyKeys replaces the cache.
        /// </summary>
        public static System.Collections.Generic.List<string> GetEnableNotifyKeys()
        {
            if (CacheEnableNotifyKeys != null)
            {
                return CacheEnableNotifyKeys;
            }

            CacheEnableNotifyKeys = new List<string>();

            var tmpFile = PublicResource.GetFullPath(CommonResource.MultiUserFolder, EnabelNotifyName);
            if (!File.Exists(tmpFile)) { return CacheEnableNotifyKeys; }

            var tmpJson = FileOperate.Read(tmpFile);
            if (string.IsNullOrEmpty(tmpJson)) { return CacheEnableNotifyKeys; }

            // Decrypt can yield null, so the check below turns that into an empty list.
            CacheEnableNotifyKeys = JsonHelper.Decrypt<System.Collections.Generic.List<string>>(tmpJson);
            if (CacheEnableNotifyKeys == null)
            {
                CacheEnableNotifyKeys = new List<string>();
            }

            return CacheEnableNotifyKeys;
        }

        /// <summary>
        /// Maps the cached keys to lowercased type names from the table. For example, keys
        /// ["05001","16001"] give ["cc攻击","网站性能监控"].
        /// </summary>
        public static System.Collections.Generic.List<string> GetEnableNotifyTypes()
        {
            var tmpLst = new System.Collections.Generic.List<string>();
            if (CacheEnableNotifyKeys == null || CacheEnableNotifyKeys.Count == 0) { return tmpLst; }

            // Key 16001 maps to a fixed label instead of its table name, so records reporting that
            // label are matched against it.
            tmpLst = CacheNotifyType
                .Where(A => CacheEnableNotifyKeys.Contains(A.Key)).Select(A => (A.Key == "16001") ? "网站性能监控" : (A.Name.ToLower()))
                .ToList();

            return tmpLst;
        }

        /// <summary>
        /// Uses an exact, case-sensitive Contains on lowercased names, so callers must pass the
        /// name already lowercased. It returns false whenever the key list is empty or not yet
        /// loaded.
        /// </summary>
        public static bool IsEnableNotify(string tmp_name)
        {
            var tmpLst = GetEnableNotifyTypes();
            if (tmpLst == null || tmpLst.Count == 0)
            {
                return false;
            }

            return tmpLst.Contains(tmp_name);
        }

        /// <summary>
        /// A null or empty list is saved as an empty string, which GetEnableNotifyKeys later reads
        /// as no keys. The cache changes only when FileOperate.Save returns true, and after that
        /// the caller's list object itself is the cache.
        /// </summary>
        public static bool SetEnableNotifyKeys(System.Collections.Generic.List<string> tmp_keys)
        {
            var tmpJson = string.Empty;

            if (tmp_keys != null && tmp_keys.Count > 0)
            {
                tmpJson = JsonHelper.Encrypt(tmp_keys);
            }

            var tmpFile = PublicResource.GetFullPath(CommonResource.MultiUserFolder, EnabelNotifyName);

            var back = FileOperate.Save(tmpFile, tmpJson);
            if (back)
            {
                CacheEnableNotifyKeys = tmp_keys;
            }

            // A successful save of null leaves the cache as an empty list instead of null, so it
            // still counts as loaded.
            if (CacheEnableNotifyKeys == null)
            {
                CacheEnableNotifyKeys = new List<string>();
            }

            return back;
        }

        /// <summary>
        /// Builds one NotifyType per key/value pair, all sharing the given category and state;
        /// tmp_state defaults to 0.
        /// </summary>
        static System.Collections.Generic.List<NotifyType> ConvertEx(System.Collections.Generic.List<KeyValue> tmp_lst_types, FunctionType tmp_type, int tmp_state = 0)
        {
            var tmp_lst = new System.Collections.Generic.List<NotifyType>();

            tmp_lst_types.ForEach(A =>
            {
                tmp_lst.Add(new NotifyType
                {
                    Key = A.Key,
                    Name = A.Value,
                    FType = tmp_type,
                    State = tmp_state
                });
            });

            return tmp_lst;
        }
        #region Dispose

        /// <summary>
        /// Only sets isSuspend. The timer, the QueryLog subscriptions and the cache entry all stay,
        /// so CreateInstance can resume this same instance later.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            isSuspend = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// 释放指定服务器的实例；未指定服务器时，释放全部实例。
        /// </summary>
        public static void Remove(string machineId = "")
        {
            if (CacheInstance == null || CacheInstance.Count == 0) { return; }

            if (string.IsNullOrEmpty(machineId))
            {
                // Dispose does not remove entries from CacheInstance, so the loop runs over an
                // unchanged list.
                for (int i = CacheInstance.Count - 1; i >= 0; i--)
                {
                    CacheInstance[i].Dispose();
                }
            }
            else
            {
                // Picks the first instance whose id matches, or one whose id was never set, and
                // suspends only that one.
                var tmp_page = CacheInstance.Where(A => string.IsNullOrEmpty(A.machineId) || A.machineId == machineId).FirstOrDefault();
                if (tmp_page == null) { return; }

                tmp_page.Dispose();
            }
        }

        #endregion

    }
}
