/*
 * Keeps one shared view model for the multi-server screen. It loads server groups from the cloud
 * center into CacheLstServer, and it builds ItemSource for the UI from JSON round-trip copies of
 * those groups. The machine lists of the ItemSource copies start empty and are filled on demand
 * from the cache. Group and server actions post a request through JWebClient and change the local
 * lists only in the completion callback, after errorcode "0". NotifyPropertyChanged then
 * recomputes the per-group counts and broadcasts MVVM Light messages keyed by eNotifyType names.
 * Cloud online and offline events flip a machine's status, batch actions log one line per machine,
 * and attack counts are fetched again every 600000 ms.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// Instances come only from CreateInstance because the constructor is private. Group id "-1" is
    /// the default group, which is always present in the cache after a load. Group id "-2" is the
    /// "all servers" group, which exists only in ItemSource and whose counts are totals over the
    /// other groups.
    /// </summary>
    public class MultiServerMainViewModel : YSViewModelBase
    {
        #region 静态变量
        /// <summary>
        /// Holds the single instance. The field is static so that the static GetLstServer can read
        /// the cache without being given an instance.
        /// </summary>
        private static MultiServerMainViewModel cacheVM = null;
        /// <summary>
        /// 缓存的服务器分组集合
        /// </summary>
        public List<ServerGroup> CacheLstServer { get; private set; }
        private static string key = PublicResource.GetNewGuid();
        #endregion

        #region 界面数据对象
        /// <summary>
        /// Set from Application.Current in the constructor, so the constructor needs a running WPF
        /// application. System.Timers callbacks run off the UI thread, and they use this dispatcher
        /// to get back onto it before touching bound properties or collections.
        /// </summary>
        private System.Windows.Threading.Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// 随机攻击数，用于TIPS提示
        /// </summary>
        public long SubAttackCountExt { get; private set; }
        /// <summary>
        /// 随机攻击数 云端web日志
        /// </summary>
        private string subAttackCount = "-";
        /// <summary>
        /// The text form of the total attack count. It stays "-" until the first successful fetch
        /// and goes back to "-" when a fetch fails. SubAttackCountExt holds the matching raw
        /// number.
        /// </summary>
        public string SubAttackCount { get { return subAttackCount; } set { if (this.subAttackCount != value) { this.subAttackCount = value; RaisePropertyChanged("SubAttackCount"); } } }
        /// <summary>
        /// 今日攻击数，用于TIPS提示
        /// </summary>
        public long TodayAttackCountExt { get; private set; }
        /// <summary>
        /// 今日攻击数 云端web日志
        /// </summary>
        private string todayAttackCount = "-";
        /// <summary>
        /// The text form of today's count. It is set together with TodayAttackCountExt by
        /// weblog_count_userId_async and falls back to "-" on any failure.
        /// </summary>
        public string TodayAttackCount { get { return todayAttackCount; } set { if (this.todayAttackCount != value) { this.todayAttackCount = value; RaisePropertyChanged("TodayAttackCount"); } } }

        /// <summary>
        /// 服务器分组集合
        /// </summary>
        private ObservableCollection<ServerGroup> itemSource;
        /// <summary>
        /// The groups shown in the UI. Their machine lists are not the cache's lists: they start
        /// empty and are filled by SetSelectGroup, AddToSubItems and AddToOnLineSubItems. openCount
        /// and subCount on these copies are always recomputed from the cache, never from the UI
        /// lists.
        /// </summary>
        public ObservableCollection<ServerGroup> ItemSource
        {
            get { return itemSource; }
            set
            {
                // A change is raised only when a different collection is assigned. Changes to the
                // items inside the collection reach bindings through ObservableCollection itself.
                if (itemSource != value)
                {
                    itemSource = value;
                    RaisePropertyChanged("ItemSource");
                }
            }
        }
        /// <summary>
        /// 选中的服务器分组数据
        /// </summary>
        private ServerGroup selectGroup;
        /// <summary>
        /// The setter always stores the value and raises the change. The selection message is sent
        /// only when the group id actually changes or either side has no id.
        /// </summary>
        public ServerGroup SelectGroup
        {
            get { return selectGroup; }
            set
            {
                // Both ids are read before the field is overwritten, so the comparison sees the
                // old selection and the new one.
                string strSelectGroupId = this.selectGroup == null ? "" : this.selectGroup.id;
                string strValueGroupId = value == null ? "" : value.id;
                selectGroup = value;
                RaisePropertyChanged("SelectGroup");

                #region 发消息
                // Skips the message only when both ids are non-empty and equal. For example, going
                // from "-1" to "-1" sends nothing, while going from null to "-1" sends
                // OnSelectGroupChanged with "-1".
                if (!string.IsNullOrEmpty(strSelectGroupId) && !string.IsNullOrEmpty(strValueGroupId) && strSelectGroupId == strValueGroupId)
                {
                    return;
                }

                // A null group (or one not found by SetSelectGroup) sends the empty id.
                NotifyPropertyChanged(true, strValueGroupId, strValueGroupId, strValueGroupId, eNotifyType.OnSelectGroupChanged.ToString());
                #endregion
            }
        }
        /// <summary>
        /// 多服务器操作日志
        /// </summary>
        private ObservableCollection<string> operateLog;
        /// <summary>
        /// Holds the text lines written by the batch actions through AddOperateLog. Each line
        /// starts with a time stamp in yyyy-MM-dd HH:mm:ss form.
        /// </summary>
        public ObservableCollection<string> OperateLog
        {
            get { return operateLog; }
            set
            {
                if (operateLog != value)
                {
                    operateLog = value;
                    RaisePropertyChanged("OperateLog");
                }
            }
        }
        /// <summary>
        /// 是否显示遮罩层
        /// </summary>
        private bool showMask;
        /// <summary>
        /// Bound to the busy overlay. It is a plain flag, not a counter, so when operations
        /// overlap, whichever one reaches EndAsync first hides the overlay.
        /// </summary>
        public bool ShowMask { get { return showMask; } set { if (this.showMask != value) { this.showMask = value; RaisePropertyChanged("ShowMask"); } } }
        #endregion

        #region 构造函数、静态函数
        /// <summary>
        /// Subscribes to the cloud login events, creates both collections, starts the first group
        /// load and starts attack-count polling. Dispatcher is assigned before weblog_count_userId
        /// runs because that method's timer callback uses it.
        /// </summary>
        private MultiServerMainViewModel()
        {
            // CreateInstance builds the object only when cacheVM is null, so on that path this
            // guard never returns.
            if (cacheVM != null)
            {
                return;
            }

            #region 构造缓存数据
            Dispatcher = Application.Current.Dispatcher;

            YSCloudLogin ycl = YSCloudLogin.CreateInstance();
            ycl.OnServerOnLine += OnCloudServerOnLine;
            ycl.OnServerOffLine += OnCloudServerOffLine;

            CacheLstServer = new List<ServerGroup>();

            ItemSource = new ObservableCollection<ServerGroup>();
            OperateLog = new ObservableCollection<string>();

            GetGroupFormCloud();
            weblog_count_userId();
            #endregion
        }

        /// <summary>
        /// Creates the instance lazily on first use, with no locking, so the first call is expected
        /// to come from the UI thread. Every later call returns the same object.
        /// </summary>
        public static MultiServerMainViewModel CreateInstance()
        {
            if (cacheVM == null)
            {
                cacheVM = new MultiServerMainViewModel();
            }

            return cacheVM;
        }

        /// <summary>
        /// 从云端获取组数据
        /// </summary>
        /// <param name="isRefer">是否需要通知刷新界面，默认：false</param>
        bool isLoadCloud = false;
        /// <summary>
        /// Clears both lists straight away and rebuilds them inside the GetServers callback, so the
        /// screen shows no groups while the request is in flight. With isRefer true, the rebuild
        /// ends with a CloudServerRefresh message.
        /// </summary>
        private void GetGroupFormCloud(bool isRefer = false)
        {
            // The flag is cleared only at the end of the GetServers callback. A second call made
            // while a load is in flight is therefore dropped, not queued, and
            // NotifyItemSourceChanged also checks this flag.
            if (isLoadCloud)
            {
                return;
            }

            isLoadCloud = true;

            // The overlay stays up until EndAsync runs near the end of the GetServers callback.
            BeginAsync();
            #region 构造缓存数据
            #region 清理缓存数据
            if (CacheLstServer == null)
            {
                CacheLstServer = new List<ServerGroup>();
            }

            if (CacheLstServer.Count > 0)
            {
                // Every cached machine id is passed to CommonResource.ClearServerVM before its
                // list is emptied. ToList takes a snapshot so that ForEach does not walk the
                // collection that is about to be cleared.
                for (int i = (CacheLstServer.Count - 1); i >= 0; i--)
                {
                    if (CacheLstServer[i].promotionMachineList != null && CacheLstServer[i].promotionMachineList.Count > 0)
                    {
                        CacheLstServer[i].promotionMachineList.ToList().ForEach(A => { CommonResource.ClearServerVM(A.newMachineId); });
                        CacheLstServer[i].promotionMachineList.Clear();
                    }
                }

                CacheLstServer.Clear();
            }

            if (ItemSource == null)
            {
                ItemSource = new ObservableCollection<ServerGroup>();
            }
            ItemSource.Clear();
            #endregion

            GetServers((HttpsResult httpResult) =>
            {
                // The cache is reset to an empty list first, so a failed request still leaves a
                // usable cache that holds only the default group added below.
                CacheLstServer = new List<ServerGroup>();
                if (httpResult.errorcode == "0")
                {
                    // data has already been cut down by GetServers to the outer JSON array, so it
                    // deserializes straight into the group list.
                    CacheLstServer = JsonHelper.FromJsonString<List<ServerGroup>>(httpResult.data.ToString());
                }
                else
                {
                    FileOperate.ConsoleLog(string.Format("云中心获取数据失败：{0}({1})", httpResult.errorcode, httpResult.errormeg));
                }

                // Makes sure the default group "-1" always exists. A server copy of it only gets
                // its name overwritten, while a missing one is created empty and put first.
                ServerGroup tmpServerGroup = CacheLstServer.Where(A => A.id == "-1").FirstOrDefault();
                if (tmpServerGroup == null)
                {
                    tmpServerGroup = new ServerGroup();
                    tmpServerGroup.id = "-1";
                    tmpServerGroup.name = "默认分组";
                    tmpServerGroup.promotionMachineList = new ObservableCollection<MachineInfo>();

                    CacheLstServer.Insert(0, tmpServerGroup);
                }
                else
                {
                    tmpServerGroup.name = "默认分组";
                }

                // The loop walks from last to first and inserts each copy at index 0, so
                // ItemSource keeps the cache order. For example, the cache [A,B,C] yields C, then
                // B,C, then A,B,C, and the "-2" group is placed in front later.
                for (int i = CacheLstServer.Count - 1; i >= 0; i--)
                {
                    // A missing list is replaced by an empty one so that the Count and Where calls
                    // here, and in every later method, can rely on a non-null list.
                    if (CacheLstServer[i].promotionMachineList == null)
                    {
                        CacheLstServer[i].promotionMachineList = new ObservableCollection<MachineInfo>();
                    }

                    if (CacheLstServer[i].promotionMachineList.Count > 0)
                    {
                        #region 根据linux 和 windows 分组
                        // OrderBy after OrderByDescending re-sorts the whole sequence. Because
                        // LINQ ordering is stable, the result is grouped by ServerOS, and within
                        // one OS online machines come before offline ones. GetCacheSource sorts
                        // the other way round.
                        CacheLstServer[i].promotionMachineList = new ObservableCollection<MachineInfo>(CacheLstServer[i].promotionMachineList.OrderByDescending(A => A.onlineStatus).OrderBy(A => A.ServerOS).ToList());
                        for (int j = CacheLstServer[i].promotionMachineList.Count - 1; j >= 0; j--)
                        {
                            // Replaces the raw OS version text with whatever
                            // PublicResource.MatchServerVersion returns for it.
                            CacheLstServer[i].promotionMachineList[j].os_version = PublicResource.MatchServerVersion(CacheLstServer[i].promotionMachineList[j].os_version);

                            int tmpScore = 0;
                            // A scanScore that is not an integer shows as "-".
                            if (!int.TryParse(CacheLstServer[i].promotionMachineList[j].scanScore, out tmpScore))
                            {
                                CacheLstServer[i].promotionMachineList[j].scanDesc = "-";
                            }
                            else
                            {
                                // Three eSCAN_STATUS values map to fixed status texts. Any other
                                // value is shown as a number, and a negative number that matches
                                // none of the cases is clamped to 0. For example, "85" shows as
                                // "85".
                                switch (tmpScore)
                                {
                                    case (int)eSCAN_STATUS.ON_SCANING:
                                        {
                                            CacheLstServer[i].promotionMachineList[j].scanDesc = "巡检中";
                                            break;
                                        }
                                    case (int)eSCAN_STATUS.NOT_SCAN:
                                        {
                                            CacheLstServer[i].promotionMachineList[j].scanDesc = "未巡检";
                                            break;
                                        }
                                    case (int)eSCAN_STATUS.FAILURE_SCAN:
                                        {
                                            CacheLstServer[i].promotionMachineList[j].scanDesc = "巡检中断";
                                            break;
                                        }
                                    default:
                                        {
                                            tmpScore = tmpScore < 0 ? 0 : tmpScore;
                                            CacheLstServer[i].promotionMachineList[j].scanDesc = tmpScore.ToString();
                                            break;
                                        }
                                }
                            }

                            // Attaches an UpdtViewModel to the machine and creates its
                            // NotifyViewModel, which the update and alert features use later.
                            CreateInitData(CacheLstServer[i].promotionMachineList[j]);
                        }
                        #endregion
                    }

                    // The group is passed through JSON and back to build the UI copy. Its machine
                    // list is then replaced with an empty one, so the UI shows no machines until a
                    // group is selected.
                    ServerGroup tmpGroup = JsonHelper.FromJsonString<ServerGroup>(JsonHelper.ToJsonString(CacheLstServer[i]));
                    tmpGroup.promotionMachineList = new ObservableCollection<MachineInfo>();
                    // openCount counts the machines whose onlineStatus equals ON_LINE, and
                    // subCount counts all machines in the cached list.
                    tmpGroup.openCount = CacheLstServer[i].promotionMachineList.Where(A => A.onlineStatus == (int)eSERVER_STATUS.ON_LINE).Count();
                    tmpGroup.subCount = CacheLstServer[i].promotionMachineList.Count();
                    ItemSource.Insert(0, tmpGroup);
                }

                #region 全部服务器
                // The "all servers" group is built fresh on every load. It is expanded, its counts
                // are the sums over the copies already inserted, and it goes in front so it is
                // always the first entry.
                ServerGroup tmpAllGroup = new ServerGroup();
                tmpAllGroup.id = "-2";
                tmpAllGroup.name = "所有服务器";
                tmpAllGroup.isExpand = true;
                tmpAllGroup.promotionMachineList = new ObservableCollection<MachineInfo>();
                tmpAllGroup.openCount = ItemSource.Sum(A => A.openCount);
                tmpAllGroup.subCount = ItemSource.Sum(A => A.subCount);
                ItemSource.Insert(0, tmpAllGroup);
                #endregion

                // Only Refresh and NotifyItemSourceChanged pass true. The load started by the
                // constructor sends no CloudServerRefresh message.
                if (isRefer)
                {
                    NotifyPropertyChanged(true, this, this, string.Empty, eNotifyType.CloudServerRefresh.ToString());
                }

                this.EndAsync();
                #endregion

                // Cleared last, after the lists are rebuilt, so any call that arrived earlier was
                // refused rather than run against half-built lists.
                isLoadCloud = false;
            });
        }

        /// <summary>
        /// 账户是否有某个权限
        /// </summary>
        /// <param name="func"></param>
        /// <param name="callBack"></param>
        private void account_haspermission(string func, Action<HttpsResult> callBack = null)
        {
            // Posts the function name and passes the converted result to callBack. Callers treat
            // errorcode "0" as allowed, and AddServer also treats "28" as allowed after the user
            // confirms. Without a callBack, the result is discarded.
            string wapiUrl = API.GetAPIUrl(APIType.account_haspermission);

            #region Post方式
            List<KeyValue> lstParams = new List<KeyValue>() { new KeyValue() { Key = "func", Value = func } };
            string postString = CommonResource.ConvertPostString(lstParams, true);
            JWebClient n = new JWebClient();
            n.OnSendPostCompleted += delegate (JResult sender)
            {
                HttpsResult httpResult = PublicResource.Convert(sender);
                if (callBack != null)
                {
                    callBack.Invoke(httpResult);
                }
            };
            n.AsyncSendPost(wapiUrl, postString);
            #endregion
        }
        #endregion

        #region 前端方法
        /// <summary>
        /// 客户端设置专门选中的组
        /// </summary>
        /// <param name="groupId"></param>
        public void SetSelectGroup(string groupId)
        {
            // Empties the machine list of every UI group and expands only the group whose id
            // matches. Collapsed groups hold no machines, and the chosen group is refilled below.
            for (int i = ItemSource.Count - 1; i >= 0; i--)
            {
                if (ItemSource[i].promotionMachineList == null)
                {
                    ItemSource[i].promotionMachineList = new ObservableCollection<MachineInfo>();
                }

                ItemSource[i].promotionMachineList.Clear();
                if (ItemSource[i].id != groupId)
                {
                    ItemSource[i].isExpand = false;
                    continue;
                }

                ItemSource[i].isExpand = true;
            }

            // If no group has this id, SelectGroup becomes null, and its setter sends an empty id.
            SelectGroup = ItemSource.Where(A => A.id == groupId).FirstOrDefault();
            // Loads only the first 15 machines of the chosen group. Further pages come from later
            // AddToSubItems calls with the same id.
            AddToSubItems(groupId, 15);
        }

        #region 组功能
        public void AddGroup(ServerGroup item, Action<bool> callBack = null)
        {
            // The duplicate-name check compares names ignoring case, and only against the cache.
            // On a match, the callBack gets false before the message box is shown.
            ServerGroup tmpServerGroup = CacheLstServer.Where(A => A.name.ToLower() == item.name.ToLower()).FirstOrDefault();
            if (tmpServerGroup != null)
            {
                if (callBack != null)
                {
                    callBack.Invoke(false);
                }

                MessageBox.Show("组名已存在，不允许重复添加。");
                return;
            }

            #region 发送请求
            string wapiUrl = API.GetAPIUrl(APIType.machinegroup_insert);

            #region Post方式
            List<KeyValue> lstParams = new List<KeyValue>() { new KeyValue() { Key = "name", Value = item.name } };
            string postString = CommonResource.ConvertPostString(lstParams, true);

            BeginAsync();
            JWebClient n = new JWebClient();
            n.OnSendPostCompleted += delegate (JResult sender)
            {
                this.EndAsync();

                HttpsResult httpResult = PublicResource.Convert(sender);
                if (httpResult.errorcode != "0")
                {
                    if (callBack != null)
                    {
                        callBack.Invoke(false);
                    }

                    return;
                }

                // Spaces, CR and LF are removed, then the first and last characters are dropped,
                // and the text after the first ":" becomes the id. For example, { "k": 12 }
                // becomes "k":12, which splits into "k" and 12, giving id "12".
                string strJson = PublicResource.ReplaceString(httpResult.data.ToString(), new List<string>() { " ", "\r", "\n" }, "");
                strJson = strJson.Substring(1);
                strJson = strJson.Substring(0, strJson.Length - 1);

                string[] arrTmp = strJson.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                string newId = arrTmp[1];
                item.id = newId;
                item.promotionMachineList = new ObservableCollection<MachineInfo>();

                // The cache keeps the caller's object, while ItemSource gets the object produced
                // by the JSON round trip. The new group appears at the end of both lists.
                CacheLstServer.Add(item);
                item = JsonHelper.FromJsonString<ServerGroup>(JsonHelper.ToJsonString(item));
                ItemSource.Add(item);

                if (callBack != null)
                {
                    callBack.Invoke(true);
                }
            };
            n.AsyncSendPost(wapiUrl, postString);
            #endregion
            #endregion
        }

        /// <summary>
        /// A missing group or a clashing name is reported with a message box. A failed request
        /// returns quietly and changes nothing locally.
        /// </summary>
        public void RenameGroup(ServerGroup oldItem, string newName)
        {
            ServerGroup tmpGroup = CacheLstServer.Where(A => A.id == oldItem.id).FirstOrDefault();
            if (tmpGroup == null)
            {
                MessageBox.Show("错误：未找到该分组。");
                return;
            }

            // The group itself is excluded from the clash check, so a change of case only, such as
            // "Web" to "WEB", is allowed.
            tmpGroup = CacheLstServer.Where(A => A.id != oldItem.id && A.name.ToLower() == newName.ToLower()).FirstOrDefault();
            if (tmpGroup != null)
            {
                MessageBox.Show("组名已存在，不允许重名。");
                return;
            }

            #region 发送请求
            string wapiUrl = API.GetAPIUrl(APIType.machinegroup_update);

            #region Post方式
            List<KeyValue> lstParams = new List<KeyValue>()
            {
                new KeyValue() { Key = "id", Value = oldItem.id, Tag = "0" },
                new KeyValue() { Key = "name", Value = newName }
            };
            string postString = CommonResource.ConvertPostString(lstParams, true);

            BeginAsync();
            JWebClient n = new JWebClient();
            n.OnSendPostCompleted += delegate (JResult sender)
            {
                this.EndAsync();

                HttpsResult httpResult = PublicResource.Convert(sender);
                if (httpResult.errorcode != "0")
                {
                    return;
                }

                // The cache entry and the ItemSource copy are found separately by id, and each one
                // gets the new name, because the two lists hold different group objects.
                CacheLstServer.Where(A => A.id == oldItem.id).FirstOrDefault().name = newName;

                tmpGroup = ItemSource.Where(A => A.id == oldItem.id).FirstOrDefault();
                tmpGroup.name = newName;
            };
            n.AsyncSendPost(wapiUrl, postString);
            #endregion
            #endregion
        }

        /// <summary>
        /// 给云端发送删除指令
        /// </summary>
        /// <param name="groupId"></param>
        public void DeleteGroup(string groupId)
        {
            // The group must exist in the cache before a request is sent. A failure reported by
            // the server is shown to the user together with its errormeg.
            ServerGroup tmpGroup = CacheLstServer.Where(A => A.id == groupId).FirstOrDefault();
            if (tmpGroup == null)
            {
                MessageBox.Show("错误：服务器分组不存在。");
                return;
            }

            #region 发送请求
            string wapiUrl = API.GetAPIUrl(APIType.machinegroup_delete);

            #region Post方式
            List<KeyValue> lstParams = new List<KeyValue>() { new KeyValue() { Key = "ids", Value = groupId } };
            string postString = CommonResource.ConvertPostString(lstParams, true);

            BeginAsync();
            JWebClient n = new JWebClient();
            n.OnSendPostCompleted += delegate (JResult sender)
            {
                this.EndAsync();

                HttpsResult httpResult = PublicResource.Convert(sender);
                if (httpResult.errorcode != "0")
                {
                    MessageBox.Show("错误：" + httpResult.errormeg);
                    return;
                }

                // Removes the group from the cache and then removes its UI copy, which is looked
                // up again by id in ItemSource.
                CacheLstServer.RemoveAll(A => A.id == tmpGroup.id);
                tmpGroup = ItemSource.Where(A => A.id == groupId).FirstOrDefault();
                ItemSource.Remove(tmpGroup);
                // A deleted selected group leaves the all-servers group selected, as after a refresh.
                if (this.SelectGroup != null && this.SelectGroup.id == groupId)
                {
                    SetSelectGroup("-2");
                }
            };
            n.AsyncSendPost(wapiUrl, postString);
            #endregion
            #endregion
        }

        /// <summary>
        /// Non-null only for 60000 ms after a Refresh, when its Elapsed handler disposes it and
        /// sets it back to null. Refresh uses it as a throttle window.
        /// </summary>
        System.Timers.Timer refreshTimer = null;
        /// <summary>
        /// 服务器界面请求刷新，界面加载时60s内只执行一次
        /// </summary>
        /// <param name="isReLoad">是否界面加载执行</param>
        public void Refresh(bool isReLoad = false)
        {
            // A reload made while the screen is loading is skipped inside the window. For example,
            // Refresh() at t=0 followed by Refresh(true) at t=30 s does nothing, while
            // Refresh(true) at t=70 s reloads. An explicit Refresh() always restarts the window
            // and reloads.
            if (isReLoad && refreshTimer != null)
            {
                return;
            }

            if (refreshTimer != null)
            {
                refreshTimer.Stop();
                refreshTimer.Close();
                refreshTimer.Dispose();
                refreshTimer = null;
            }

            refreshTimer = new System.Timers.Timer();
            refreshTimer.Interval = 60000;
            // Runs once on a thread-pool thread, stops the timer and clears the field, which
            // reopens the window for the next Refresh(true).
            refreshTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                refreshTimer.Stop();
                refreshTimer.Close();
                refreshTimer.Dispose();
                refreshTimer = null;
            };
            refreshTimer.Start();

            // The reload can still be dropped by the isLoadCloud guard while the window timer is
            // started anyway.
            GetGroupFormCloud(true);
        }
        #endregion

        #region 服务器功能
        /// <summary>
        /// Failures before the permission check carry errorcode "1". They go to the callback when
        /// one is given, and are otherwise shown in a message box.
        /// </summary>
        public void AddServer(string newMachineId, string name, string groupId = "-1", Action<HttpsResult> callback = null)
        {
            HttpsResult httpResult = new HttpsResult() { errorcode = "1" };

            // "-2" exists only in ItemSource, so adding a server to "all servers" really adds it
            // to the default group.
            if (groupId == "-2")
            {
                groupId = "-1";
            }

            ServerGroup tmpGroup = CacheLstServer.Where(A => A.id == groupId).FirstOrDefault();
            if (tmpGroup == null)
            {
                httpResult.errormeg = "错误：未找到服务器分组。";
                if (callback != null)
                {
                    callback.Invoke(httpResult);
                    return;
                }

                MessageBox.Show(httpResult.errormeg);
                return;
            }

            // A machine id already present in any cached group is rejected, so a machine belongs
            // to at most one group.
            ServerGroup tmpValidateGroup = CacheLstServer.Where(A => A.promotionMachineList.Where(U => U.newMachineId == newMachineId).FirstOrDefault() != null).FirstOrDefault();
            if (tmpValidateGroup != null)
            {
                httpResult.errormeg = "错误：该服务器已绑定。";
                if (callback != null)
                {
                    callback.Invoke(httpResult);
                    return;
                }

                MessageBox.Show(httpResult.errormeg);
                return;
            }

            account_haspermission(APIType.machine_register.ToString(), callResult =>
            {
                httpResult.errorcode = callResult.errorcode;
                httpResult.errormeg = callResult.errormeg;
                httpResult.extramsg = callResult.extramsg;

                // Any code other than "0" or "28" stops here, and the callback receives the
                // permission result.
                if (callResult.errorcode != "28" && callResult.errorcode != "0")
                {
                    if (callback != null)
                    {
                        callback.Invoke(httpResult);
                        return;
                    }

                    MessageBox.Show(httpResult.errormeg);
                    return;
                }

                // On Cancel, the callback still receives errorcode "28" and the extramsg copied
                // from the permission result.
                if (callResult.errorcode == "28" && MessageBox.Show(httpResult.extramsg, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    if (callback != null)
                    {
                        callback.Invoke(httpResult);
                    }
                    return;
                }

                #region 发送请求
                string wapiUrl = API.GetAPIUrl(APIType.machine_register);

                #region Post方式

                List<KeyValue> lstParams = new List<KeyValue>()
                {
                    new KeyValue() { Key = "machineId", Value = newMachineId },
                    new KeyValue() { Key = "machineName", Value = name },
                    new KeyValue() { Key = "groupId", Value = groupId, Tag = "0" }
                };
                string postString = CommonResource.ConvertPostString(lstParams, true);

                JWebClient n = new JWebClient();
                n.OnSendPostCompleted += delegate (JResult sender)
                {
                    // From here on, the callback receives the register response instead of the
                    // permission result.
                    httpResult = PublicResource.Convert(sender);
                    if (httpResult.errorcode != "0")
                    {
                        if (callback != null)
                        {
                            callback.Invoke(httpResult);
                            return;
                        }

                        MessageBox.Show(httpResult.errormeg);
                        return;
                    }

                    // Restarts the attack-count timer and fetches the counts at once, so the
                    // totals include the new server.
                    weblog_count_userId();

                    // CRLF pairs and spaces are stripped, the outer characters are dropped, and
                    // the text from the first "{" onwards is kept. For example, {"a":{"x":1}}
                    // becomes "a":{"x":1}, which becomes {"x":1}.
                    string strJson = httpResult.data.ToString();
                    strJson = strJson.Replace("\r\n", "").Replace(" ", "");
                    strJson = strJson.Substring(1);
                    strJson = strJson.Substring(0, strJson.Length - 1);
                    strJson = strJson.Substring(strJson.IndexOf("{"));

                    // If the response holds no machine object, an empty MachineInfo is used. The
                    // id and name come from the arguments either way.
                    MachineInfo tmpServer = JsonHelper.FromJsonString<MachineInfo>(strJson);
                    if (tmpServer == null)
                    {
                        tmpServer = new MachineInfo();
                    }

                    tmpServer.newMachineId = newMachineId;
                    tmpServer.name = name;

                    // The machine goes into the cache group whose id was resolved above, which is
                    // "-1" when "-2" was passed.
                    CacheLstServer.Where(A => A.id == groupId).FirstOrDefault().promotionMachineList.Add(tmpServer);

                    // The machine is shown in its own group only when that group, or "-2", is
                    // selected, and it is always added to the "-2" group. AddToOnLineSubItems does
                    // nothing when CommonResource.GetServer returns null.
                    if (this.SelectGroup != null && (this.SelectGroup.id == groupId || this.SelectGroup.id == "-2"))
                    {
                        this.AddToOnLineSubItems(groupId, newMachineId);
                    }
                    this.AddToOnLineSubItems("-2", newMachineId);

                    // Recomputes the counts, which now include the new machine, and sends
                    // CloudServerRegister with the machine as sender and target.
                    NotifyPropertyChanged(true, tmpServer, tmpServer, tmpServer.newMachineId, eNotifyType.CloudServerRegister.ToString());

                    CreateInitData(tmpServer);

                    #region 动态创建UI数据对象
                    // On success the callback is invoked last, after the caches and the UI lists
                    // are updated.
                    if (callback == null)
                    {
                        return;
                    }

                    callback.Invoke(httpResult);
                    #endregion
                };
                n.AsyncSendPost(wapiUrl, postString);
                #endregion
                #endregion
            });
        }

        /// <summary>
        /// The new alias must be unique within the machine's own group, and the comparison is
        /// case-sensitive. So "web1" and "WEB1" can both exist in one group, unlike group names.
        /// </summary>
        public void RenameServer(string machineId, string newName)
        {
            ServerGroup tmpGroup = CacheLstServer.Where(A => A.promotionMachineList != null && A.promotionMachineList.Where(U => U.newMachineId == machineId).FirstOrDefault() != null).FirstOrDefault();
            if (tmpGroup == null)
            {
                MessageBox.Show("错误：未找到该服务器。");
                return;
            }

            MachineInfo tmpServer = tmpGroup.promotionMachineList.Where(A => A.newMachineId != machineId && A.name == newName).FirstOrDefault();
            if (tmpServer != null)
            {
                MessageBox.Show("提示：该组下已存在相同的名称，同一分组下的服务器别名不能重复。");
                return;
            }

            #region 发送请求
            string wapiUrl = API.GetAPIUrl(APIType.machine_updatename);

            #region Post方式
            List<KeyValue> lstParams = new List<KeyValue>()
            {
                new KeyValue() { Key = "newMachineId", Value = machineId },
                new KeyValue() { Key = "name", Value = newName }
            };
            string postString = CommonResource.ConvertPostString(lstParams, true);

            BeginAsync();
            JWebClient n = new JWebClient();
            n.OnSendPostCompleted += delegate (JResult sender)
            {
                this.EndAsync();

                HttpsResult httpResult = PublicResource.Convert(sender);
                // A failed rename returns quietly and changes nothing locally.
                if (httpResult.errorcode != "0")
                {
                    return;
                }

                // The cached machine is renamed, and so is every entry with the same id in any UI
                // group. CloudServerRefresh is then sent with this view model as sender, because
                // no sender is given.
                tmpGroup.promotionMachineList.Where(A => A.newMachineId == machineId).FirstOrDefault().name = newName;
                ItemSource.ToList().ForEach(A =>
                {
                    if (A.promotionMachineList.Where(U => U.newMachineId == machineId).FirstOrDefault() != null)
                    {
                        A.promotionMachineList.Where(U => U.newMachineId == machineId).FirstOrDefault().name = newName;
                    }
                });

                NotifyPropertyChanged(true, null, null, "", eNotifyType.CloudServerRefresh.ToString());
            };
            n.AsyncSendPost(wapiUrl, postString);
            #endregion
            #endregion
        }

        /// <summary>
        /// Checks that the machine is in the cache, showing a message box if not, then hands over
        /// to the batch overload with a single id. The delete request itself is sent by that
        /// overload.
        /// </summary>
        public void DeleteServer(string machineId)
        {
            ServerGroup tmpGroup = CacheLstServer.Where(A => A.id != "-2" && A.promotionMachineList != null && A.promotionMachineList.Where(U => U.newMachineId == machineId).FirstOrDefault() != null).FirstOrDefault();
            if (tmpGroup == null)
            {
                MessageBox.Show("错误：未找到该服务器。");
                return;
            }

            MachineInfo tmpServer = tmpGroup.promotionMachineList.Where(A => A.newMachineId == machineId).FirstOrDefault();
            if (tmpServer == null)
            {
                MessageBox.Show("错误：未找到该服务器。");
                return;
            }

            DeleteServer(new List<string>() { machineId });
        }

        public void MoveServer(string machineId, string newGroupId)
        {
            // Both the target group and the machine must be found in the cache before the move is
            // requested.
            ServerGroup tmpTarGroup = CacheLstServer.Where(A => A.id == newGroupId).FirstOrDefault();
            if (tmpTarGroup == null)
            {
                MessageBox.Show("错误：未找到要移动的服务器分组。");
                return;
            }

            ServerGroup tmpOldGroup = CacheLstServer.Where(A => A.promotionMachineList.Where(U => U.newMachineId == machineId).FirstOrDefault() != null).FirstOrDefault();
            if (tmpOldGroup == null)
            {
                MessageBox.Show("错误：未找到该服务器。");
                return;
            }

            MachineInfo tmpServer = tmpOldGroup.promotionMachineList.Where(A => A.newMachineId == machineId).FirstOrDefault();
            if (tmpServer == null)
            {
                MessageBox.Show("错误：未找到该服务器。");
                return;
            }

            #region 发送请求
            string wapiUrl = API.GetAPIUrl(APIType.machine_move);

            #region Post方式
            List<KeyValue> lstParams = new List<KeyValue>()
            {
                new KeyValue() { Key = "mcids", Value = machineId },
                new KeyValue() { Key = "groupid", Value = newGroupId, Tag = "0" }
            };
            string postString = CommonResource.ConvertPostString(lstParams, true);

            BeginAsync();
            JWebClient n = new JWebClient();
            n.OnSendPostCompleted += delegate (JResult sender)
            {
                this.EndAsync();

                HttpsResult httpResult = PublicResource.Convert(sender);
                if (httpResult.errorcode != "0")
                {
                    return;
                }

                // The same MachineInfo object is moved between cached lists and appended at the
                // end of the target. Moving a machine into its own group only puts it last.
                tmpOldGroup.promotionMachineList.Remove(tmpServer);
                tmpTarGroup.promotionMachineList.Add(tmpServer);

                // The UI copy is found in a real group, not "-2"; none when only "-2" shows it.
                ServerGroup tmpOldGroup2 = ItemSource.Where(A => A.id != "-2" && A.promotionMachineList.Where(U => U.newMachineId == machineId).FirstOrDefault() != null).FirstOrDefault();
                if (tmpOldGroup2 != null)
                {
                    tmpServer = tmpOldGroup2.promotionMachineList.Where(A => A.newMachineId == machineId).FirstOrDefault();
                    tmpOldGroup2.promotionMachineList.Remove(tmpServer);
                }

                // When the target group is selected, one not-yet-shown machine of that group is
                // added in GetCacheSource order. That is the moved one when every other machine of
                // the group is already listed. CloudServerRefresh is sent in all cases.
                if (this.SelectGroup != null && this.SelectGroup.id == newGroupId)
                {
                    AddToSubItems(newGroupId, 1);
                }
                NotifyPropertyChanged(true, null, null, "", eNotifyType.CloudServerRefresh.ToString());
            };
            n.AsyncSendPost(wapiUrl, postString);
            #endregion
            #endregion
        }

        /// <summary>
        /// No overlay is shown and nothing happens when ServerFilterViewModel.CreateInstance
        /// returns null. Otherwise the overlay is hidden when ResetSystem calls back, and the
        /// result code is ignored.
        /// </summary>
        public void ResetServer(string machineId)
        {
            ServerFilterViewModel sfVM = ServerFilterViewModel.CreateInstance(machineId);
            if (sfVM == null)
            {
                return;
            }

            BeginAsync();
            sfVM.ResetSystem(code =>
            {
                EndAsync();
            });
        }

        /// <summary>
        /// Works like ResetServer but calls ResetIIS. The result is not reported, and the overlay
        /// is hidden when the callback arrives.
        /// </summary>
        public void ResetIIS(string machineId)
        {
            ServerFilterViewModel sfVM = ServerFilterViewModel.CreateInstance(machineId);
            if (sfVM == null)
            {
                return;
            }

            BeginAsync();
            sfVM.ResetIIS(code =>
            {
                EndAsync();
            });
        }

        /// <summary>
        /// Works like ResetServer but calls ResetApache. The result code is ignored.
        /// </summary>
        public void ResetApache(string machineId)
        {
            ServerFilterViewModel sfVM = ServerFilterViewModel.CreateInstance(machineId);
            if (sfVM == null)
            {
                return;
            }

            BeginAsync();
            sfVM.ResetApache(code =>
            {
                EndAsync();
            });
        }

        /// <summary>
        /// Works like ResetServer but calls ResetNginx. The result code is ignored.
        /// </summary>
        public void ResetNginx(string machineId)
        {
            ServerFilterViewModel sfVM = ServerFilterViewModel.CreateInstance(machineId);
            if (sfVM == null)
            {
                return;
            }

            BeginAsync();
            sfVM.ResetNginx(code =>
            {
                EndAsync();
            });
        }

        /// <summary>
        /// Offers the update only when ExistUpdt is true, and asks the user to confirm first.
        /// AsyncUpdtServer is given no callback, so the outcome of the update is not reported here.
        /// </summary>
        public void CheckVersion(string machineId)
        {
            UpdtViewModel tmp_updt_vm = UpdtViewModel.CreateInstance(machineId);
            if (tmp_updt_vm == null)
            {
                return;
            }

            BeginAsync();
            tmp_updt_vm.AsyncGetServerNewVersion(tmpResult =>
            {
                EndAsync();

                if (!tmpResult.ExistUpdt)
                {
                    return;
                }

                string tmpMsg = string.Format("服务器存在新版本:{0}，是否需要立即更新？", tmpResult.NewVersion);
                if (MessageBox.Show(tmpMsg, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
                tmp_updt_vm.AsyncUpdtServer(null);
            });
        }
        #endregion

        #region 批量操作方法
        /// <summary>
        /// 批量删除服务器
        /// </summary>
        /// <param name="machineIds"></param>
        /// <param name="callBack"></param>
        public void DeleteServer(List<string> machineIds, Action callBack = null)
        {
            // Collects every cached machine whose id is in machineIds, across all groups. Ids that
            // are not in the cache are left out of the request.
            List<MachineInfo> lstServer = new List<MachineInfo>();
            this.CacheLstServer.ForEach(A =>
            {
                lstServer.AddRange(A.promotionMachineList.Where(U => machineIds.Contains(U.newMachineId)).ToList());
            });
            lstServer.RemoveAll(A => A == null);
            // When nothing matched, callBack is still invoked, and the overlay is never shown.
            if (lstServer.Count == 0)
            {
                if (callBack != null)
                {
                    callBack.Invoke();
                }

                return;
            }

            BeginAsync();
            account_haspermission(APIType.machine_delete.ToString(), callResult =>
            {
                // A refused permission is written to the operation log with errormeg and extramsg,
                // and EndAsync hides the overlay and runs callBack.
                if (callResult.errorcode != "0")
                {
                    string msg = string.Format("{0}  批量删除服务器  {1} {2} ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), callResult.errormeg, callResult.extramsg);
                    this.AddOperateLog(msg);
                    EndAsync(callBack);
                    return;
                }

                #region 发送请求
                string wapiUrl = API.GetAPIUrl(APIType.machine_delete);

                #region Post方式
                // Only the ids found in the cache are sent, joined by commas. For example, the
                // request ["a","b","zz"] with "zz" unknown sends "a,b".
                string postString = string.Join(",", lstServer.Select(A => A.newMachineId).ToArray());
                List<KeyValue> lstParams = new List<KeyValue>() { new KeyValue() { Key = "ids", Value = postString } };
                postString = CommonResource.ConvertPostString(lstParams, true);

                JWebClient n = new JWebClient();
                n.OnSendPostCompleted += delegate (JResult sender)
                {
                    // The same string variable now holds the log line, which lists the machine
                    // names, not their ids.
                    postString = string.Join(",", lstServer.Select(A => A.name).ToArray());
                    postString = string.Format("{0}  批量删除服务器  {1}  ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), postString);

                    HttpsResult httpResult = PublicResource.Convert(sender);
                    if (httpResult.errorcode != "0")
                    {
                        postString = string.Format("{0}  失败：{1}", postString, httpResult.errormeg);
                        this.AddOperateLog(postString);
                        EndAsync(callBack);
                        return;
                    }

                    postString = string.Format("{0}  成功", postString);
                    this.AddOperateLog(postString);
                    // EndAsync runs the callBack before the machines are removed from the lists
                    // below, so the callBack still sees them.
                    EndAsync(callBack);

                    weblog_count_userId();
                    #region 组
                    // The matching machines are removed from every UI group, including "-2".
                    for (int i = ItemSource.Count - 1; i >= 0; i--)
                    {
                        lstServer = ItemSource[i].promotionMachineList.Where(A => machineIds.Contains(A.newMachineId)).ToList();
                        lstServer.ForEach(A =>
                        {
                            ItemSource[i].promotionMachineList.Remove(A);
                        });
                    }

                    // Each removed cached machine also has its id passed to ClearServerVM, and
                    // CloudServerUnRegister is sent for it.
                    for (int i = this.CacheLstServer.Count - 1; i >= 0; i--)
                    {
                        lstServer = this.CacheLstServer[i].promotionMachineList.Where(A => machineIds.Contains(A.newMachineId)).ToList();
                        if (lstServer == null || lstServer.Count == 0)
                        {
                            continue;
                        }

                        lstServer.ForEach(A =>
                        {
                            this.CacheLstServer[i].promotionMachineList.Remove(A);
                            CommonResource.ClearServerVM(A.newMachineId);
                            NotifyPropertyChanged(true, A, A, A.newMachineId, eNotifyType.CloudServerUnRegister.ToString());
                        });
                    }
                    #endregion

                    // false recomputes the group counts without sending a message.
                    NotifyPropertyChanged(false);
                };
                n.AsyncSendPost(wapiUrl, postString);
                #endregion
                #endregion
            });
        }

        /// <summary>
        /// 批量重启服务器
        /// </summary>
        /// <param name="machineIds"></param>
        public void ResetServer(List<string> machineIds)
        {
            // An empty or null list returns before the overlay is shown.
            if (machineIds == null || machineIds.Count == 0)
            {
                return;
            }

            List<MachineInfo> lstServer = new List<MachineInfo>();
            this.CacheLstServer.ForEach(A =>
            {
                lstServer.AddRange(A.promotionMachineList.Where(U => machineIds.Contains(U.newMachineId)).ToList());
            });
            lstServer.RemoveAll(A => A == null);
            if (lstServer.Count == 0)
            {
                return;
            }

            BeginAsync();

            // Each machine adds exactly one to count, whether it was offline, had no view model or
            // sent its result. The overlay is hidden when count reaches lstServer.Count. For
            // example, with 3 machines, 1 offline and 2 callbacks, the third increment ends it.
            int count = 0;
            foreach (var tmp_server in lstServer)
            {
                string strMsg = string.Empty;
                if (tmp_server.onlineStatus != (int)eSERVER_STATUS.ON_LINE)
                {
                    strMsg = string.Format("{0}  {1}  重启服务器  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：服务器不在线");
                    AddOperateLog(strMsg);
                    count += 1;
                    ResetWebServerCompleted(count, lstServer, null);
                    continue;
                }

                ServerFilterViewModel tmpFilterVM = ServerFilterViewModel.CreateInstance(tmp_server.newMachineId);
                // No log line is written for a machine without a filter view model. The machine
                // still counts toward completion.
                if (tmpFilterVM == null)
                {
                    count += 1;
                    ResetWebServerCompleted(count, lstServer, null);
                    continue;
                }

                // The machine name is copied into a per-iteration local before the asynchronous
                // call, and the log line uses that copy.
                string tmp_ip = tmp_server.name;
                tmpFilterVM.ResetSystem(tmp_flag =>
                {
                    strMsg = string.Format("{0}  {1}  重启服务器  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_ip, tmp_flag.Result ? "成功" : "失败：" + tmp_flag.Message);
                    AddOperateLog(strMsg);
                    count += 1;
                    ResetWebServerCompleted(count, lstServer, null);
                });
            }
        }

        /// <summary>
        /// 批量重启IIS服务
        /// </summary>
        /// <param name="machineIds"></param>
        public void ResetIIS(List<string> machineIds, Action callBack = null)
        {
            if (machineIds == null || machineIds.Count == 0)
            {
                return;
            }

            List<MachineInfo> lstServer = new List<MachineInfo>();
            this.CacheLstServer.ForEach(A =>
            {
                lstServer.AddRange(A.promotionMachineList.Where(U => machineIds.Contains(U.newMachineId)).ToList());
            });
            lstServer.RemoveAll(A => A == null);
            if (lstServer.Count == 0)
            {
                return;
            }

            BeginAsync();

            int count = 0;
            foreach (var tmp_server in lstServer)
            {
                string strMsg = string.Empty;
                if (tmp_server.onlineStatus != (int)eSERVER_STATUS.ON_LINE)
                {
                    strMsg = string.Format("{0}  {1}  重启IIS服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：服务器不在线");
                    AddOperateLog(strMsg);
                    count += 1;
                    ResetWebServerCompleted(count, lstServer, callBack);
                    continue;
                }

                // Unlike ResetServer, a machine whose InitStatus is false first has its server
                // view model created. The IIS reset starts once that step calls back.
                CreateServerVM(tmp_server, tmp_machine_id =>
                {
                    ServerFilterViewModel tmpFilterVM = ServerFilterViewModel.CreateInstance(tmp_machine_id);
                    if (tmpFilterVM == null)
                    {
                        strMsg = string.Format("{0}  {1}  重启IIS服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：未知错误");
                        AddOperateLog(strMsg);
                        count += 1;
                        ResetWebServerCompleted(count, lstServer, callBack);
                        return;
                    }

                    tmpFilterVM.ResetIIS(tmp_flag =>
                    {
                        strMsg = string.Format("{0}  {1}  重启IIS服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, tmp_flag.Result ? "成功" : "失败：" + tmp_flag.Message);
                        AddOperateLog(strMsg);
                        count += 1;
                        ResetWebServerCompleted(count, lstServer, callBack);
                    });
                });
            }
        }

        /// <summary>
        /// 批量重启Apache服务
        /// </summary>
        /// <param name="machineIds"></param>
        public void ResetApache(List<string> machineIds, Action callBack = null)
        {
            if (machineIds == null || machineIds.Count == 0)
            {
                return;
            }

            List<MachineInfo> lstServer = new List<MachineInfo>();
            // The groups are walked from last to first, so machines are handled, and logged, in
            // reverse group order compared with the other batch methods.
            for (int i = this.CacheLstServer.Count - 1; i >= 0; i--)
            {
                lstServer.AddRange(this.CacheLstServer[i].promotionMachineList.Where(U => machineIds.Contains(U.newMachineId)).ToList());
            }
            lstServer.RemoveAll(A => A == null);
            if (lstServer.Count == 0)
            {
                return;
            }

            BeginAsync();

            int count = 0;
            foreach (var tmp_server in lstServer)
            {
                string strMsg = string.Empty;
                if (tmp_server.onlineStatus != (int)eSERVER_STATUS.ON_LINE)
                {
                    strMsg = string.Format("{0}  {1}  重启Apache服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：服务器不在线");
                    AddOperateLog(strMsg);
                    count += 1;
                    ResetWebServerCompleted(count, lstServer, callBack);
                    continue;
                }

                CreateServerVM(tmp_server, tmp_machine_id =>
                {
                    ServerFilterViewModel tmpFilterVM = ServerFilterViewModel.CreateInstance(tmp_machine_id);
                    if (tmpFilterVM == null)
                    {
                        strMsg = string.Format("{0}  {1}  重启Apache服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：未知错误");
                        AddOperateLog(strMsg);
                        count += 1;
                        ResetWebServerCompleted(count, lstServer, callBack);
                        return;
                    }

                    tmpFilterVM.ResetApache(tmp_flag =>
                    {
                        strMsg = string.Format("{0}  {1}  重启Apache服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, tmp_flag.Result ? "成功" : "失败：" + tmp_flag.Message);
                        AddOperateLog(strMsg);
                        count += 1;
                        ResetWebServerCompleted(count, lstServer, callBack);
                    });
                });
            }
        }

        /// <summary>
        /// 批量重启Nginx服务
        /// </summary>
        /// <param name="machineIds"></param>
        public void ResetNginx(List<string> machineIds, Action callBack = null)
        {
            if (machineIds == null || machineIds.Count == 0)
            {
                return;
            }

            List<MachineInfo> lstServer = new List<MachineInfo>();
            this.CacheLstServer.ForEach(A =>
            {
                lstServer.AddRange(A.promotionMachineList.Where(U => machineIds.Contains(U.newMachineId)).ToList());
            });
            lstServer.RemoveAll(A => A == null);
            if (lstServer.Count == 0)
            {
                return;
            }

            BeginAsync();

            int count = 0;
            foreach (var tmp_server in lstServer)
            {
                string strMsg = string.Empty;
                if (tmp_server.onlineStatus != (int)eSERVER_STATUS.ON_LINE)
                {
                    strMsg = string.Format("{0}  {1}  重启Nginx服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：服务器不在线");
                    AddOperateLog(strMsg);
                    count += 1;
                    ResetWebServerCompleted(count, lstServer, callBack);
                    continue;
                }

                CreateServerVM(tmp_server, tmp_machine_id =>
                {
                    ServerFilterViewModel tmpFilterVM = ServerFilterViewModel.CreateInstance(tmp_machine_id);
                    if (tmpFilterVM == null)
                    {
                        strMsg = string.Format("{0}  {1}  重启Nginx服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：未知错误");
                        AddOperateLog(strMsg);
                        count += 1;
                        ResetWebServerCompleted(count, lstServer, callBack);
                        return;
                    }

                    tmpFilterVM.ResetNginx(tmp_flag =>
                    {
                        strMsg = string.Format("{0}  {1}  重启Nginx服务  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, tmp_flag.Result ? "成功" : "失败：" + tmp_flag.Message);
                        AddOperateLog(strMsg);
                        count += 1;
                        ResetWebServerCompleted(count, lstServer, callBack);
                    });
                });
            }
        }

        /// <summary>
        ///  批量检测版本
        /// </summary>
        /// <param name="machineIds"></param>
        public void CheckVersion(List<string> machineIds, Action callBack = null)
        {
            if (machineIds == null || machineIds.Count == 0)
            {
                return;
            }

            // A machine counts toward completion when it is offline, has no update view model, is
            // already up to date, or returns the result of its update request.
            List<MachineInfo> lstServer = new List<MachineInfo>();
            this.CacheLstServer.ForEach(A =>
            {
                lstServer.AddRange(A.promotionMachineList.Where(U => machineIds.Contains(U.newMachineId)).ToList());
            });
            lstServer.RemoveAll(A => A == null);
            if (lstServer.Count == 0)
            {
                return;
            }

            BeginAsync();

            int count = 0;
            foreach (var tmp_server in lstServer)
            {
                string strMsg = string.Empty;
                if (tmp_server.onlineStatus != (int)eSERVER_STATUS.ON_LINE)
                {
                    strMsg = string.Format("{0}  {1}  检测版本  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：服务器不在线");
                    AddOperateLog(strMsg);
                    count += 1;
                    ResetWebServerCompleted(count, lstServer, callBack);
                    continue;
                }

                UpdtViewModel tmp_updt_vm = UpdtViewModel.CreateInstance(tmp_server.newMachineId);
                if (tmp_updt_vm == null)
                {
                    strMsg = string.Format("{0}  {1}  检测版本  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_server.name, "失败：未知错误");
                    AddOperateLog(strMsg);
                    count += 1;
                    ResetWebServerCompleted(count, lstServer, callBack);
                    continue;
                }

                string tmp_ip = tmp_server.name;
                tmp_updt_vm.AsyncGetServerNewVersion(tmp_flag =>
                {
                    if (!tmp_flag.ExistUpdt)
                    {
                        strMsg = string.Format("{0}  {1}  当前为最新版本", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_ip);
                        AddOperateLog(strMsg);
                        count += 1;
                        ResetWebServerCompleted(count, lstServer, callBack);
                        return;
                    }

                    strMsg = string.Format("{0}  {1}  存在最新版本：{2}，发送服务端更新请求...", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_ip, tmp_flag.NewVersion);
                    AddOperateLog(strMsg);
                    tmp_updt_vm.AsyncUpdtServer(tmp_flag2 =>
                    {
                        strMsg = string.Format("{0}  {1}  发送更新请求：{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tmp_ip, tmp_flag2.Result ? "成功" : "失败：" + tmp_flag2.Message);
                        AddOperateLog(strMsg);
                        count += 1;
                        ResetWebServerCompleted(count, lstServer, callBack);
                    });
                });
            }
        }

        /// <summary>
        /// 批量巡检
        /// </summary>
        /// <param name="machineId"></param>
        public void ScanServer(List<string> machineId)
        {
            // No overlay or completion count is used here. The handler is removed before it is
            // added, so scanning the same machine again does not log each message twice.
            foreach (var item in machineId)
            {
                ScanViewModel tmp_scan_vm = ScanViewModel.CreateInstance(item);
                tmp_scan_vm.OnScanInfoChanged -= tmp_scan_vm_OnScanInfoChanged;
                tmp_scan_vm.OnScanInfoChanged += tmp_scan_vm_OnScanInfoChanged;
                tmp_scan_vm.StartScan();
            }
        }

        /// <summary>
        /// Each scan progress change is logged using the text of the sending object.
        /// </summary>
        private void tmp_scan_vm_OnScanInfoChanged(object sender, EventArgs e)
        {
            AddOperateLog(sender.ToString());
        }
        #endregion
        #endregion

        #region 自定义方法
        System.Timers.Timer tmp_weblog_count_userId_timer = null;

        /// <summary>
        /// Calling this again replaces the running timer, so the 600000 ms period restarts. The
        /// counts are also fetched at once on the calling thread.
        /// </summary>
        private void weblog_count_userId()
        {
            if (tmp_weblog_count_userId_timer != null)
            {
                tmp_weblog_count_userId_timer.Enabled = false;
                tmp_weblog_count_userId_timer.Stop();
                tmp_weblog_count_userId_timer.Close();
                tmp_weblog_count_userId_timer.Dispose();
                tmp_weblog_count_userId_timer = null;
            }

            tmp_weblog_count_userId_timer = new System.Timers.Timer();
            tmp_weblog_count_userId_timer.Interval = 600000;
            // Elapsed fires on a thread-pool thread, and the fetch is marshalled to the UI thread
            // because it sets bound properties.
            tmp_weblog_count_userId_timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    weblog_count_userId_async();
                }));
            };
            tmp_weblog_count_userId_timer.Start();
            weblog_count_userId_async();
        }

        private void weblog_count_userId_async()
        {
            string wapiUrl = API.GetAPIUrl(APIType.user_wlallcount);

            // Sends today's date in yyyy-MM-dd form as endDate.
            string postString = CommonResource.ConvertPostString(new List<KeyValue>() { new KeyValue() { Key = "endDate", Value = DateTime.Now.ToString("yyyy-MM-dd") } }, true);
            JWebClient n = new JWebClient();
            n.OnSendPostCompleted += delegate (JResult ws)
            {
                HttpsResult result = PublicResource.Convert(ws);
                // An error code, missing data or empty data resets both counts to 0 and both texts
                // to "-".
                if (result.errorcode != "0" || result.data == null || string.IsNullOrEmpty(result.data.ToString()))
                {
                    this.SubAttackCountExt = 0;
                    this.SubAttackCount = "-";
                    this.TodayAttackCountExt = 0;
                    this.TodayAttackCount = "-";
                    return;
                }

                UserWlallCount tmpAttack = JsonHelper.FromJsonString<UserWlallCount>(result.data.ToString());
                if (tmpAttack == null)
                {
                    this.SubAttackCountExt = 0;
                    this.SubAttackCount = "-";
                    this.TodayAttackCountExt = 0;
                    this.TodayAttackCount = "-";
                    return;
                }

                // The Ext properties keep the raw numbers, and the text properties show them
                // formatted by PublicResource.ConvertText.
                this.SubAttackCountExt = Convert.ToInt64(tmpAttack.allcount);
                this.SubAttackCount = PublicResource.ConvertText(this.SubAttackCountExt);
                this.TodayAttackCountExt = Convert.ToInt64(tmpAttack.count);
                this.TodayAttackCount = PublicResource.ConvertText(this.TodayAttackCountExt);
            };
            n.AsyncSendPost(wapiUrl, postString);
        }

        /// <summary>
        /// An already initialised machine calls back at once, on the same thread. Otherwise the
        /// callback runs when CommonResource.CreateServerVM finishes. Either way, the callback
        /// receives the machine id.
        /// </summary>
        private void CreateServerVM(MachineInfo tmp_server, Action<string> callBack)
        {
            string tmp_machine_id = tmp_server.newMachineId;
            if (tmp_server.InitStatus)
            {
                callBack.Invoke(tmp_machine_id);
                return;
            }

            CommonResource.CreateServerVM(tmp_machine_id, () =>
            {
                callBack.Invoke(tmp_machine_id);
            });
        }

        /// <summary>
        /// Called for every machine during a load and after AddServer, so each machine has its
        /// update and notify view models before any batch action uses them.
        /// </summary>
        private void CreateInitData(MachineInfo tmp_server)
        {
            tmp_server.ServerUpdt = UpdtViewModel.CreateInstance(tmp_server.newMachineId);
            NotifyViewModel.CreateInstance(tmp_server.newMachineId);
        }

        /// <summary>
        /// Appends the line and then sends MultiOperateLogChange with this view model as sender and
        /// target, so views can react to the new line.
        /// </summary>
        private void AddOperateLog(string strMsg)
        {
            this.OperateLog.Add(strMsg);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, this, ""), eNotifyType.MultiOperateLogChange.ToString());
        }

        #region 批量操作相关方法
        /// <summary>
        /// 批量操作成功返回
        /// </summary>
        /// <param name="count"></param>
        /// <param name="lstServer"></param>
        /// <param name="callBack"></param>
        private void ResetWebServerCompleted(int count, List<MachineInfo> lstServer, Action callBack)
        {
            // Uses >= rather than ==, so a count past the total also ends the batch. The hide and
            // the callBack are queued to the UI thread, which means they run after the current
            // callback returns.
            if (count >= lstServer.Count)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.EndAsync(callBack);
                }));
            }
        }

        /// <summary>
        /// 遮罩层显示
        /// </summary>
        private void BeginAsync()
        {
            ShowMask = true;
        }

        /// <summary>
        /// 遮罩层隐藏，操作回调
        /// </summary>
        /// <param name="callBack"></param>
        private void EndAsync(Action callBack = null)
        {
            // Hides the overlay before invoking callBack, so the callBack sees ShowMask false.
            ShowMask = false;
            if (callBack != null)
            {
                callBack.Invoke();
            }
        }
        #endregion

        /// <summary>
        /// 获取服务器列表
        /// </summary>
        /// <param name="callBack"></param>
        private void GetServers(Action<HttpsResult> callBack)
        {
            // The result is passed to callBack even on failure. Only a successful result has its
            // data trimmed.
            string wapiUrl = API.GetAPIUrl(APIType.machinegroupandmachine_list);

            #region Post方式
            string postString = CommonResource.ConvertPostString(true);
            JWebClient n = new JWebClient();
            n.OnSendPostCompleted += delegate (JResult sender)
            {
                HttpsResult httpResult = PublicResource.Convert(sender);
                if (httpResult.errorcode == "0")
                {
                    // Keeps the text from the first "[" to the last "]" inclusive. For example,
                    // {"list":[{..},{..}],"n":2} becomes [{..},{..}].
                    string strListJson = httpResult.data.ToString();
                    int pstart = strListJson.IndexOf("[");
                    strListJson = strListJson.Substring(pstart);
                    pstart = strListJson.LastIndexOf("]");
                    pstart = pstart + 1;
                    strListJson = strListJson.Substring(0, pstart);
                    httpResult.data = strListJson;
                }

                if (callBack != null)
                {
                    callBack.Invoke(httpResult);
                }
            };
            n.AsyncSendPost(wapiUrl, postString);
            #endregion
        }

        /// <summary>
        /// 计数改变
        /// </summary>
        /// <param name="isNotity"></param>
        /// <param name="sender"></param>
        /// <param name="target"></param>
        /// <param name="notification"></param>
        /// <param name="token"></param>
        private void NotifyPropertyChanged(bool isNotity = true, object sender = null, object target = null, string notification = "", string token = "")
        {
            // The count copy runs before any message is sent. It is matched by id, so cached
            // groups without a UI copy are skipped.
            for (int i = CacheLstServer.Count - 1; i >= 0; i--)
            {
                var tmpItem = ItemSource.Where(A => A.id == CacheLstServer[i].id).FirstOrDefault();
                if (tmpItem != null)
                {
                    tmpItem.openCount = CacheLstServer[i].promotionMachineList.Where(A => A.onlineStatus == (int)eSERVER_STATUS.ON_LINE).Count();
                    tmpItem.subCount = CacheLstServer[i].promotionMachineList.Count();
                }
            }

            var tmpgroup = ItemSource.Where(A => A.id == "-2").FirstOrDefault();
            if (tmpgroup != null)
            {
                // "-2" is excluded from its own sums. For example, groups with openCount 2 and 3
                // give "-2" an openCount of 5.
                tmpgroup.openCount = ItemSource.Where(A => A.id != "-2").Sum(A => A.openCount);
                tmpgroup.subCount = ItemSource.Where(A => A.id != "-2").Sum(A => A.subCount);
            }

            // The counts are refreshed in every case, and a message is sent only when isNotity is
            // true and a token is given.
            if (!isNotity || string.IsNullOrEmpty(token))
            {
                return;
            }

            if (sender == null)
            {
                // With a null sender, the message is sent with this view model as sender.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, target, notification), token);
                return;
            }

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(sender, target, notification), token);
        }

        /// <summary>
        /// 云中心发来服务器上线通知
        /// </summary>
        /// <param name="sender"></param>
        private void OnCloudServerOnLine(object sender)
        {
            // The event value is matched against MachineInfo.session across all cached machines.
            // When the cache is empty or the session is unknown, the user is offered a full
            // reload.
            if (sender == null || string.IsNullOrEmpty(sender.ToString()))
            {
                return;
            }

            List<MachineInfo> lstSource = GetCacheSource("-2", string.Empty);
            if (lstSource == null || lstSource.Count == 0)
            {
                FileOperate.ConsoleLog("服务器列表为空.");
                NotifyItemSourceChanged();
                return;
            }

            MachineInfo tmpServer = lstSource.Where(A => A.session == sender.ToString()).FirstOrDefault();
            if (tmpServer == null)
            {
                FileOperate.ConsoleLog("客户端未找到服务器：" + sender.ToString());
                NotifyItemSourceChanged();
                return;
            }

            // A machine that is already online is ignored, so repeated online events do not
            // trigger a second reload or alert.
            if (tmpServer.onlineStatus == (int)eSERVER_STATUS.ON_LINE)
            {
                return;
            }

            OnCloudServerOnLineEx(tmpServer.newMachineId);
        }

        private void OnCloudServerOnLineEx(string newMachineId)
        {
            // Asks for the machine's scan score before reloading its view models.
            ScanViewModel tmpScanModel = ScanViewModel.CreateInstance(newMachineId);
            tmpScanModel.GetScanScore();

            // The status changes only after ReloadVM calls back. The instance from
            // CommonResource.GetServer and every UI copy with the same id are both set online.
            CommonResource.ReloadVM(newMachineId, null, () =>
            {
                MachineInfo tmpServer = CommonResource.GetServer(newMachineId);
                tmpServer.onlineStatus = (int)eSERVER_STATUS.ON_LINE;
                ItemSource.ToList().ForEach(A =>
                {
                    if (A.promotionMachineList.Where(U => U.newMachineId == newMachineId).FirstOrDefault() != null)
                    {
                        A.promotionMachineList.Where(U => U.newMachineId == newMachineId).FirstOrDefault().onlineStatus = (int)eSERVER_STATUS.ON_LINE;
                    }
                });

                #region 发送消息给前端
                NotifyPropertyChanged(true, this, tmpServer, tmpServer.session, eNotifyType.CloudServerOnLine.ToString());
                #endregion

                #region 发送告警消息
                string strMsgAlert = "服务器上线通知";
                // The alert is built only when IsEnableNotify returns false for this alert type.
                // The alert list is encrypted with JsonHelper.Encrypt and sent as the target, with
                // notification "1".
                if (!NotifyViewModel.IsEnableNotify(strMsgAlert))
                {
                    List<WarningWindowEx> tmpLstWaring = new List<WarningWindowEx>();
                    tmpLstWaring.Add(new WarningWindowEx()
                    {
                        type = strMsgAlert,
                        time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        desc = string.Format("{0} 已上线", tmpServer.name),
                        from = "此信息来自 云中心",
                        IsShowNav = false,
                        IsShowRemind = false,
                        Server = tmpServer
                    });

                    object alert = JsonHelper.Encrypt(tmpLstWaring);
                    NotifyPropertyChanged(true, null, alert, "1", eNotifyType.OnNotifyChange.ToString());
                }
                #endregion
            });
        }

        /// <summary>
        ///  云中心发来服务器下线通知
        /// </summary>
        /// <param name="sender"></param>
        private void OnCloudServerOffLine(object sender)
        {
            if (sender == null || string.IsNullOrEmpty(sender.ToString()))
            {
                return;
            }

            // Only a null list returns here. An empty list falls through to the lookup, finds
            // nothing, and ends at the same reload prompt.
            List<MachineInfo> lstSource = GetCacheSource("-2", string.Empty);
            if (lstSource == null)
            {
                FileOperate.ConsoleLog("服务器列表为空.");
                NotifyItemSourceChanged();
                return;
            }

            MachineInfo tmpServer = lstSource.Where(A => A.session == sender.ToString()).FirstOrDefault();
            if (tmpServer == null)
            {
                FileOperate.ConsoleLog("客户端未找到服务器：" + sender.ToString());
                NotifyItemSourceChanged();
                return;
            }

            // A machine that is not online is ignored.
            if (tmpServer.onlineStatus != (int)eSERVER_STATUS.ON_LINE)
            {
                return;
            }

            OnCloudServerOffLineEx(tmpServer.newMachineId);
        }

        private void OnCloudServerOffLineEx(string newMachineId)
        {
            // Runs at once, with no reload. onlineStatus is set to 0 on the CommonResource
            // instance and on every UI copy.
            MachineInfo tmpServer = CommonResource.GetServer(newMachineId);
            tmpServer.onlineStatus = 0;
            ItemSource.ToList().ForEach(A =>
            {
                if (A.promotionMachineList.Where(U => U.newMachineId == newMachineId).FirstOrDefault() != null)
                {
                    A.promotionMachineList.Where(U => U.newMachineId == newMachineId).FirstOrDefault().onlineStatus = 0;
                }
            });

            #region 发送消息给前端
            NotifyPropertyChanged(true, this, tmpServer, tmpServer.session, eNotifyType.CloudServerOffLine.ToString());
            #endregion

            #region 发送告警消息
            string strMsgAlert = "服务器下线通知";
            if (!NotifyViewModel.IsEnableNotify(strMsgAlert))
            {
                List<WarningWindowEx> tmpLstWaring = new List<WarningWindowEx>();
                tmpLstWaring.Add(new WarningWindowEx()
                {
                    type = strMsgAlert,
                    time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    desc = string.Format("{0} 已下线", tmpServer.name),
                    from = "此信息来自 云中心",
                    IsShowNav = false,
                    IsShowRemind = false,
                    Server = tmpServer
                });

                object alert = JsonHelper.Encrypt(tmpLstWaring);
                NotifyPropertyChanged(true, null, alert, "1", eNotifyType.OnNotifyChange.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Set while the reload question is on screen, so further unknown sessions do not open more
        /// dialogs.
        /// </summary>
        bool isShowCloudNotifyChange = false;
        /// <summary>
        /// 内存库变更，通知消息
        /// </summary>
        private void NotifyItemSourceChanged()
        {
            // No prompt is shown while a load is running or while the question is already open.
            if (isLoadCloud || isShowCloudNotifyChange)
            {
                return;
            }

            isShowCloudNotifyChange = true;
            if (MessageBox.Show("云中心检测到服务器信息有变更，是否需要立即刷新数据？", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                isShowCloudNotifyChange = false;
                return;
            }

            isShowCloudNotifyChange = false;
            // Cleared before the reload, which then runs with isRefer true, so the reload ends
            // with a CloudServerRefresh message.
            GetGroupFormCloud(true);
        }

        /// <summary>
        /// 在线状态下，追加服务器到指定分组
        /// </summary>
        /// <param name="tmp_group_id"></param>
        /// <param name="machineId"></param>
        private void AddToOnLineSubItems(string tmp_group_id, string machineId)
        {
            // Inserts the machine after the online machines already listed, or, for Windows
            // machines, after the online Windows machines. For example, in [win-on, win-on,
            // linux-on, win-off], a Windows machine goes at index 2 and any other machine at index
            // 3.
            MachineInfo tmp_server = CommonResource.GetServer(machineId);
            if (tmp_server == null)
            {
                return;
            }

            #region 添加到界面对象
            ServerGroup tmp_group = ItemSource.Where(A => A.id == tmp_group_id).FirstOrDefault();
            if (tmp_group.promotionMachineList == null)
            {
                tmp_group.promotionMachineList = new ObservableCollection<MachineInfo>();
            }

            // A machine that is already listed in the group is not added again.
            if (tmp_group.promotionMachineList.Where(A => A.newMachineId == tmp_server.newMachineId).FirstOrDefault() != null)
            {
                return;
            }

            int tmp_index = 0;
            if (tmp_server.ServerOS == OSType.ePLANTFORM_WINDOWS)
            {
                tmp_index = tmp_group.promotionMachineList.Where(A => A.onlineStatus == (int)eSERVER_STATUS.ON_LINE && A.ServerOS == OSType.ePLANTFORM_WINDOWS).Count();
            }
            else
            {
                tmp_index = tmp_group.promotionMachineList.Where(A => A.onlineStatus == (int)eSERVER_STATUS.ON_LINE).Count();
            }

            tmp_group.promotionMachineList.Insert(tmp_index, tmp_server);
            #endregion
        }

        /// <summary>
        /// 分组添加子项
        /// </summary>
        /// <param name="tmp_group_id"></param>
        /// <param name="tmp_count"></param>
        public void AddToSubItems(string tmp_group_id, int tmp_count = 1)
        {
            // Works as paging: each call appends up to tmp_count machines that the group does not
            // show yet. For example, with 40 cached machines and 15 shown, a call with 15 brings
            // the list to 30.
            if (tmp_count <= 0)
            {
                return;
            }

            ServerGroup tmp_group = ItemSource.Where(A => A.id == tmp_group_id).FirstOrDefault();
            List<string> tmp_source_keys = tmp_group.promotionMachineList.Select(A => { return A.newMachineId; }).ToList();

            // With "-2", the candidates are all cached machines, sorted by GetCacheSource.
            List<MachineInfo> tmp_lst = GetCacheSource(tmp_group_id, string.Empty);
            tmp_lst = tmp_lst.Where(A => !tmp_source_keys.Contains(A.newMachineId)).ToList();

            if (tmp_lst.Count == 0)
            {
                return;
            }

            tmp_lst = tmp_lst.Take(tmp_count).ToList();

            tmp_lst.ForEach(A =>
            {
                tmp_group.promotionMachineList.Add(A);
            });
        }

        /// <summary>
        /// 根据条件获取服务器集合
        /// </summary>
        /// <param name="tmp_group_id"></param>
        /// <param name="tmp_condition"></param>
        /// <returns></returns>
        public List<MachineInfo> GetCacheSource(string tmp_group_id, string tmp_condition)
        {
            // "-2" merges every cached group into one list, and any other id returns only that
            // group's machines. The lists are copies made with ToList, so filtering them leaves
            // the cache untouched.
            List<MachineInfo> tmpLst = new List<MachineInfo>();
            if (tmp_group_id == "-2")
            {
                CacheLstServer.ForEach(A =>
                {
                    tmpLst.AddRange(A.promotionMachineList.ToList());
                });
            }
            else
            {
                tmpLst = CacheLstServer.Where(A => A.id == tmp_group_id).FirstOrDefault().promotionMachineList.ToList();
            }
            if (tmpLst == null || tmpLst.Count == 0)
            {
                return tmpLst;
            }

            if (!string.IsNullOrEmpty(tmp_condition))
            {
                // The name is matched ignoring case; the ip fields are matched as typed.
                tmpLst = tmpLst.Where(A => A.name.ToLower().Contains(tmp_condition.ToLower()) || A.ip.Contains(tmp_condition) || A.mIp.Contains(tmp_condition)).ToList();
            }

            // OrderByDescending after OrderBy re-sorts the whole list, and the stable sort keeps
            // the ServerOS order only among machines with equal status. So online machines come
            // first, then ServerOS order.
            tmpLst = tmpLst.OrderBy(A => A.ServerOS).OrderByDescending(A => A.onlineStatus).ToList();
            return tmpLst;
        }

        /// <summary>
        /// Returns an empty list until the singleton exists and its cache is set. After that it
        /// returns every cached machine, in the same order as GetCacheSource.
        /// </summary>
        public static List<MachineInfo> GetLstServer()
        {
            List<MachineInfo> tmpLst = new List<MachineInfo>();
            if (cacheVM == null || cacheVM.CacheLstServer == null)
            {
                return tmpLst;
            }

            foreach (var item in cacheVM.CacheLstServer)
            {
                tmpLst.AddRange(item.promotionMachineList.ToList());
            }
            tmpLst = tmpLst.OrderBy(A => A.ServerOS).OrderByDescending(A => A.onlineStatus).ToList();

            return tmpLst;
        }
        #endregion
    }
}
