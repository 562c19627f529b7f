/*
 * Drives the home-page scan dashboard for one server: it shows a running or stored scan result,
 * opens the detail page, confirms and forwards service restarts, and keeps the web result lists in
 * step with ignore and quarantine messages. The constructor registers three Messenger handlers and
 * wires the commands. WindowLoad then asks the agent whether a scan is running and feeds its
 * progress into DynamicInfo; unless the invoke error comes back, the status end callback hands
 * over to GetLastScanResult in the scan part of the class. DynamicInfo.ScanSorce holds both states
 * and scores: negative values are states and 0 to 100 is a score. SystemScanItem and WebScanItem
 * hold the full results, and BindWebScanItem is the trimmed display copy built by EnterResultPage.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using JRpc.SystemCheck;
using JRpc.WebScan;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using RenteVan.Mvvm;
using RenteVan.Controls;

namespace RenteVan.HomePage.ViewModel
{
    public partial class MainViewModel : DialogViewModel
    {
        #region 公用属性
        /// <summary>
        /// Cap on the children copied into one display group by EnterResultPage; the scan code also
        /// uses it as the top score of 100, both when clamping ScanSorce and when SetScore finds no
        /// problems.
        /// </summary>
        private const int SubCount = 100;
        /// <summary>
        /// Batch size for web fix requests: FixedAllWebItem splits the checked files into arrays of
        /// at most this many and sends them one after another.
        /// </summary>
        private const int FixedWebCount = 200;
        #region 事件
        /// <summary>
        /// Raised by ScanStateChange, queued on the Dispatcher and with a null sender, after
        /// ScanSorce or the scan phase has moved.
        /// </summary>
        public event EventHandler OnScanStateChange;
        /// <summary>
        /// Raised by the State setter; the sender is the boxed State value, not this view model.
        /// </summary>
        public event EventHandler OnUIStateChange;
        #endregion

        #region 属性
        /// <summary>
        /// Starts at ScanSorce -2, the value SetScore labels 未巡检 (not scanned); the constructor
        /// replaces this instance with another one set the same way.
        /// </summary>
        private ScanDynamicInfo dynamicInfo = new ScanDynamicInfo()
        {
            ScanSorce = -2
        };
        /// <summary>
        /// Shared progress and score record written by the scan, fix and cancel callbacks. Most of
        /// them change its members in place, so this setter raises DynamicInfo only when the whole
        /// object is replaced.
        /// </summary>
        public ScanDynamicInfo DynamicInfo
        {
            get { return dynamicInfo; }
            set
            {
                if (dynamicInfo != value)
                {
                    dynamicInfo = value;
                    this.RaisePropertyChanged("DynamicInfo");
                }
            }
        }

        /// <summary>
        /// Basic machine information for this server, fetched by
        /// ComputeInfoViewModel.CreateInstance in WindowLoad.
        /// </summary>
        private RenteVan.Mvvm.ComputeInfoViewModel service;
        public RenteVan.Mvvm.ComputeInfoViewModel Service
        {
            get { return service; }
            set
            {
                if (service != value)
                {
                    service = value;
                    this.RaisePropertyChanged("Service");
                }
            }
        }

        /// <summary>
        /// Per-server helper that performs the server and service restarts. The restart commands
        /// call it directly, so WindowLoad must have set it before any of them runs.
        /// </summary>
        private RenteVan.Mvvm.ServerFilterViewModel _tmp_filter_vm;
        public RenteVan.Mvvm.ServerFilterViewModel tmp_filter_vm
        {
            get { return _tmp_filter_vm; }
            set
            {
                if (_tmp_filter_vm != value)
                {
                    _tmp_filter_vm = value;
                    RaisePropertyChanged("tmp_filter_vm");
                }
            }
        }

        /// <summary>
        /// 系统巡检项
        /// </summary>
        private ObservableCollection<ScanItem> systemScanItem;
        /// <summary>
        /// Full system results as top-level ScanItem entries. The Add methods keep Risk entries at
        /// the top, then Prompt and Ignore entries, with the single Safety entry last, and they
        /// pick insert positions by counting entries of those kinds.
        /// </summary>
        public ObservableCollection<ScanItem> SystemScanItem
        {
            get { return systemScanItem; }
            set
            {
                if (systemScanItem != value)
                {
                    systemScanItem = value;
                    this.RaisePropertyChanged("SystemScanItem");
                }
            }
        }
        /// <summary>
        /// 网页巡检项
        /// </summary>
        private ObservableCollection<ScanItem> webScanItem;
        /// <summary>
        /// Full web results. Unlike BindWebScanItem it keeps every child, so the counts shown on
        /// the result page are taken from here.
        /// </summary>
        public ObservableCollection<ScanItem> WebScanItem
        {
            get { return webScanItem; }
            set
            {
                if (webScanItem != value)
                {
                    webScanItem = value;
                    this.RaisePropertyChanged("WebScanItem");
                }
            }
        }
        /// <summary>
        /// 网页巡检展示项
        /// </summary>
        private ObservableCollection<ScanItem> bindWebScanItem;
        /// <summary>
        /// Display copy of WebScanItem rebuilt by EnterResultPage. It is null while a scan or a
        /// repair runs, and the Add and Remove helpers touch it only when it exists.
        /// </summary>
        public ObservableCollection<ScanItem> BindWebScanItem
        {
            get { return bindWebScanItem; }
            set
            {
                if (bindWebScanItem != value)
                {
                    bindWebScanItem = value;
                    this.RaisePropertyChanged("BindWebScanItem");
                }
            }
        }
        /// <summary>
        /// 当前状态
        /// 0：巡检
        /// 1：查看
        /// </summary>
        private int _State;
        /// <summary>
        /// The values set in this class are 0 on load and on return, 1 while scanning or repairing,
        /// and 2 on the result page.
        /// </summary>
        public int State
        {
            get { return _State; }
            set
            {
                // There is no equality check and no property-changed event: every assignment
                // queues OnUIStateChange, even when the value is unchanged.
                _State = value;
                if (OnUIStateChange != null)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The queued action reads _State when it runs, so two quick
                            // assignments can both report the later value.
                            OnUIStateChange(_State, new EventArgs());
                        }));
                }
            }
        }

        /// <summary>
        /// Set by the first DetailView call; once set, later calls go straight to EnterResultPage
        /// without reloading the ignore and quarantine lists.
        /// </summary>
        private bool isDetailView;
        #endregion 属性
        #region 命令
        public RelayCommand Cmd_Detail { get; private set; }

        public RelayCommand Cmd_ResetServer { get; private set; }
        public RelayCommand Cmd_ResetIIS { get; private set; }
        public RelayCommand Cmd_ResetApache { get; private set; }
        public RelayCommand Cmd_ResetNginx { get; private set; }
        public RelayCommand Cmd_ResetTengine { get; private set; }
        public RelayCommand Cmd_ResetOther { get; private set; }

        /// <summary>
        /// Cmd_Scan starts ServerCheck, CancelCommand runs ExecCancel and FixAllCommand runs
        /// FixedAll; those handlers live in the scan parts of this class.
        /// </summary>
        public RelayCommand Cmd_Scan { get; private set; }
        public RelayCommand Cmd_ScanSet { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public RelayCommand FixAllCommand { get; private set; }
        public RelayCommand ReturnCommand { get; private set; }
        #endregion 命令
        #endregion 公用属性 


        #region 构造函数
        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            // Both constructors share MainViewModelEx; this one passes a null machine id on to
            // OnSetMachine.
            MainViewModelEx(null);
        }

        public MainViewModel(string machineId)
        {
            MainViewModelEx(machineId);
        }

        private void MainViewModelEx(string machineId)
        {
            // The three handlers are keyed by notification token and unregistered in Dispose. Each
            // handler compares the message sender with ServerKey, so messages meant for other
            // servers are ignored.
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.ScanWebCancelIgnoreChange.ToString(),
                OnScanWebCancelIgnoreChange);
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.ScanWebCancelFixedChange.ToString(),
                OnScanWebCancelFixedChange);
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.ScanWebDelFixedChange.ToString(),
                OnScanWebDelFixedChange);
            // Runs first with the given machine id; the commands and DynamicInfo below are created
            // only after it returns.
            OnSetMachine(machineId);
            this.ShowMask = false;
            Cmd_ResetServer = new RelayCommand(ResetServer);
            Cmd_ResetApache = new RelayCommand(ResetApache);
            Cmd_ResetNginx = new RelayCommand(ResetNginx);
            Cmd_ResetTengine = new RelayCommand(ResetTengine);
            Cmd_ResetIIS = new RelayCommand(ResetIIS);
            Cmd_ResetOther = new RelayCommand(ResetOther);
            CancelCommand = new RelayCommand(ExecCancel);
            ReturnCommand = new RelayCommand(ReturnPage);
            Cmd_Scan = new RelayCommand(ServerCheck);
            Cmd_ScanSet = new RelayCommand(WebCheckSetting);
            Cmd_Detail = new RelayCommand(DetailView);
            FixAllCommand = new RelayCommand(FixedAll);
            // Replaces the field initializer's instance; ScanSorce -2 makes the following
            // ScanStateChange present the not-scanned state.
            DynamicInfo = new ScanDynamicInfo();
            DynamicInfo.ScanSorce = -2;
            ScanStateChange();
        }

        /// <summary>
        /// 忽略网页消息变更
        /// </summary>
        /// <param name="notify"></param>
        void OnScanWebCancelIgnoreChange(NotificationMessage notify)
        {
            // Until a web result list exists there is nothing to remove, so the message is
            // dropped.
            if (notify == null || notify.Sender == null || WebScanItem == null)
            {
                return;
            }

            var tmp = notify.Sender.ToString();
            // Messages carry the server key as Sender; only messages for this view model's server
            // are handled.
            if (ServerKey != tmp)
            {
                return;
            }

            // A notification text of "-1" drops the whole ignored group from both lists instead of
            // a single file.
            if (notify.Notification == "-1")
            {
                RemoveWebIgnItem();
                return;
            }

            // Otherwise Target holds the one file whose ignore was cancelled; a message without it
            // is ignored.
            var tmp_scan_web = notify.Target as WebScanFileInfo2;
            if (tmp_scan_web == null)
            {
                return;
            }

            // Only the first top-level group of SType Ignore is searched.
            var tmp_2_item = WebScanItem.Where(A => A.SType == ScanType.Ignore).FirstOrDefault();
            if (tmp_2_item == null)
            {
                return;
            }

            // An ignored group with no children left is removed outright.
            if (tmp_2_item.SubItems == null || tmp_2_item.SubItems.Count == 0)
            {
                RemoveWebIgnItem();
                return;
            }

            // The file is matched by display name, which the Add methods build from file_name
            // through ConvertUTF8ToUnicode; this comparison is case-sensitive.
            tmp_2_item = tmp_2_item.SubItems.Where(A => A.DisplayName == tmp_scan_web.file_name.ConvertUTF8ToUnicode()).FirstOrDefault();

            if (tmp_2_item == null)
            {
                return;
            }

            // RemoveWebItem must run first because RemoveBindWebItem copies the group count from
            // the WebScanItem parent; each list drops the parent once it is empty.
            RemoveWebItem(tmp_2_item);
            RemoveBindWebItem(tmp_2_item);
        }


        /// <summary>
        /// 隔离网页消息变更
        /// </summary>
        /// <param name="notify"></param>
        void OnScanWebCancelFixedChange(NotificationMessage notify)
        {
            // Works like the ignore handler but on the group of SType Insulate built by
            // AddWebInsulateItem: a "-1" text drops the whole group, otherwise the matching file
            // is removed from both lists by display name.
            if (notify == null || notify.Sender == null || WebScanItem == null)
            {
                return;
            }

            var tmp = notify.Sender.ToString();
            if (ServerKey != tmp)
            {
                return;
            }

            if (notify.Notification == "-1")
            {
                RemoveWebInsulateItem();
                return;
            }

            var tmp_scan_web = notify.Target as WebScanFileInfo2;
            if (tmp_scan_web == null)
            {
                return;
            }

            // Searches the quarantine group, not the ignored group.
            var tmp_2_item = WebScanItem.Where(A => A.SType == ScanType.Insulate).FirstOrDefault();
            if (tmp_2_item == null)
            {
                return;
            }

            if (tmp_2_item.SubItems == null || tmp_2_item.SubItems.Count == 0)
            {
                RemoveWebInsulateItem();
                return;
            }

            tmp_2_item = tmp_2_item.SubItems.Where(A => A.DisplayName == tmp_scan_web.file_name.ConvertUTF8ToUnicode()).FirstOrDefault();

            if (tmp_2_item == null)
            {
                return;
            }

            RemoveWebItem(tmp_2_item);
            RemoveBindWebItem(tmp_2_item);
        }

        /// <summary>
        /// 删除隔离网页消息变更
        /// </summary>
        /// <param name="notify"></param>
        void OnScanWebDelFixedChange(NotificationMessage notify)
        {
            // Handles deleted quarantined files the same way as OnScanWebCancelFixedChange:
            // whole-group removal on "-1", otherwise removal of the named file from WebScanItem
            // and then BindWebScanItem.
            if (notify == null || notify.Sender == null || WebScanItem == null)
            {
                return;
            }

            var tmp = notify.Sender.ToString();
            if (ServerKey != tmp)
            {
                return;
            }

            if (notify.Notification == "-1")
            {
                RemoveWebInsulateItem();
                return;
            }

            var tmp_scan_web = notify.Target as WebScanFileInfo2;
            if (tmp_scan_web == null)
            {
                return;
            }

            var tmp_2_item = WebScanItem.Where(A => A.SType == ScanType.Insulate).FirstOrDefault();
            if (tmp_2_item == null)
            {
                return;
            }

            if (tmp_2_item.SubItems == null || tmp_2_item.SubItems.Count == 0)
            {
                RemoveWebInsulateItem();
                return;
            }

            tmp_2_item = tmp_2_item.SubItems.Where(A => A.DisplayName == tmp_scan_web.file_name.ConvertUTF8ToUnicode()).FirstOrDefault();

            if (tmp_2_item == null)
            {
                return;
            }

            RemoveWebItem(tmp_2_item);
            RemoveBindWebItem(tmp_2_item);
        }

        #endregion


        /// <summary>
        /// Loads data once per view model; when HasAlreadyGetData is set the mask is lifted and
        /// nothing is queried.
        /// </summary>
        protected override void WindowLoad(object e)
        {
            if (HasAlreadyGetData)
            {
                RemoveMask();
                return;
            }
            // The mask stays up until a status or last-result callback removes it.
            ShowMaskExt();
            State = 0;
            if (DynamicInfo == null)
            {
                DynamicInfo = new ScanDynamicInfo();
                DynamicInfo.ScanSorce = -2;
            }
            // Only the counters are reset here; ScanSorce keeps its value, which
            // webScan_get_scan_status checks before switching to the running state.
            DynamicInfo.ScanCount = 0;
            DynamicInfo.QuestionCount = 0;

            tmp_filter_vm = ServerFilterViewModel.CreateInstance(this.ServerKey);
            //获取基本信息
            Service = ComputeInfoViewModel.CreateInstance(this.ServerKey);

            // Nulling the lists makes the last-result and scan callbacks create fresh collections.
            SystemScanItem = null;
            WebScanItem = null;
            BindWebScanItem = null;
            //查询是否正在巡检
            var tmp_web = new WebScan();
            // Status reports arrive at webScan_get_scan_status; webScan_get_scan_status_end then
            // either records the invoke error or loads the stored result.
            tmp_web.get_scan_status += webScan_get_scan_status;
            tmp_web.get_scan_status_end += webScan_get_scan_status_end;
            tmp_web.call_get_scan_status_async(hids, null);
            base.WindowLoad(e);
        }

        /// <summary>
        /// Called for each status report while the status query is open.
        /// </summary>
        void webScan_get_scan_status(bool is_scaning, string time, uint preview_count, uint cur_count, uint abnormal_count, ECR ec, object user_param)
        {
            if (!is_scaning)
            {
                return;
            }

            // Only negative states other than -1, such as -2 or -4, are taken over; a score of 0
            // or more or the interrupted state -1 stays as it is.
            if (DynamicInfo.ScanSorce == -1 || DynamicInfo.ScanSorce >= 0)
            {
                return;
            }

            // The first running report switches ScanSorce to -3, which SetScore labels 巡检中
            // (scanning), records the scan time and lifts the mask; later reports only refresh
            // progress.
            if (DynamicInfo.ScanSorce != -3)
            {
                DynamicInfo.ScanSorce = -3;
                DynamicInfo.ScanTime = time;
                ScanStateChange();
                RemoveMask();
            }
            DynamicInfo.ProgressValue = Convert.ToInt32(cur_count);
            // Without a preview count the total is unknown: the raw count is shown, the bar max is
            // 10000 and the value is held at 5000. For example cur_count 7200 shows "7200" with a
            // half-full bar.
            if (preview_count <= 0)
            {
                DynamicInfo.ScanMsg = DynamicInfo.ProgressValue.ToString();
                DynamicInfo.ScanMsg2 = "-";
                DynamicInfo.ProgressMaxValue = 10000;
                DynamicInfo.ProgressValue = DynamicInfo.ProgressValue >= 5000 ? 5000 : DynamicInfo.ProgressValue;
            }
            else
            {
                // With a preview count the bar runs from cur_count up to preview_count; 300 of
                // 1200 shows "300" and "1200" with a quarter-full bar.
                DynamicInfo.ProgressMaxValue = Convert.ToInt32(preview_count);
                DynamicInfo.ScanMsg = DynamicInfo.ProgressValue.ToString();
                DynamicInfo.ScanMsg2 = DynamicInfo.ProgressMaxValue.ToString();
            }
            // The agent's abnormal count replaces QuestionCount on every report.
            DynamicInfo.QuestionCount = Convert.ToInt32(abnormal_count);
        }

        void webScan_get_scan_status_end(ECR ecr, object user_param)
        {
            // ERR_SCAN_INVOKE sets ScanSorce -4 and stops; any other end result, success or
            // failure, goes on to fetch the stored result.
            if (ecr.Equals(ec.T_FWSERVER.M_RPC_S_AGENT.C_RPC_PACK_IMPL.e.ERR_SCAN_INVOKE))
            {
                DynamicInfo.ScanSorce = -4;
                ScanStateChange();
                RemoveMask();
                return;
            }
            ShowMaskExt();
            GetLastScanResult();
        }
        /// <summary>
        /// Posts a ScanShowMask message with this view model as sender and the optional text; the
        /// message is sent from the Dispatcher queue, not on the caller's thread.
        /// </summary>
        public void ShowMaskExt(string msg = "")
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    Messenger.Default.Send(new NotificationMessage(this, true, msg), eNotifyType.ScanShowMask.ToString());
                }));
        }

        /// <summary>
        /// Counterpart of ShowMaskExt, queued the same way; the message text is empty.
        /// </summary>
        public void RemoveMask()
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    Messenger.Default.Send(new NotificationMessage(this, true, string.Empty), eNotifyType.ScanRemoveMask.ToString());
                }));
        }

        /// <summary>
        /// 扫描详情
        /// </summary>
        void DetailView()
        {
            // The first call reloads the ignore and quarantine lists unless a scan was cancelled
            // (DynamicInfo.State 2); call_ls_ignore chains to call_ls_fixed, which ends in
            // EnterResultPage.
            if (!isDetailView && DynamicInfo.State != 2)
            {
                isDetailView = true;
                ShowMaskExt();
                call_ls_ignore();
                return;
            }
            EnterResultPage();
        }


        /// <summary>
        /// 巡检设置
        /// </summary>
        private void WebCheckSetting()
        {
            // Opens the settings window on its scan page; the dialog result is not used.
            var tmp_win = new global::RenteVan.Controls.JSystemSetting();
            tmp_win.DefaultType = FunctionType.Setting_Scan;
            DialogHelper.ShowDialog(null, tmp_win, (dialogResult) =>
            {
            });
        }

        private void ReturnPage()
        {
            // Leaving the result page discards the display copy; EnterResultPage rebuilds it from
            // WebScanItem the next time.
            BindWebScanItem = null;
            State = 0;
        }

        /// <summary>
        /// 进入查看详情页面
        /// </summary>
        void EnterResultPage()
        {
            // Builds the result view from the full lists and switches the page to it.
            if (SystemScanItem != null)
            {
                //系统安全和系统提醒默认折叠
                SystemScanItem.ToList().ForEach(A =>
                    {
                        // Safety, Ignore and Prompt entries start collapsed; every other entry
                        // starts expanded.
                        A.IsExpend = A.SType == ScanType.Safety || A.SType == ScanType.Ignore || A.SType == ScanType.Prompt ? false : true;
                    });
            }
            //设置展示的列表
            BindWebScanItem = new ObservableCollection<ScanItem>();
            if (WebScanItem != null)
            {
                lock (WebScanItem)
                {
                    // Groups are ordered by the numeric value of SType and each is added as a
                    // ScanItem.Clone with expansion off.
                    WebScanItem.OrderBy(A => (UInt32)A.SType).ToList().ForEach(A =>
                        {
                            var tmp_2 = ScanItem.Clone(A);
                            tmp_2.IsExpend = false;
                            // A group with more than SubCount children keeps only the first 100
                            // and is marked not loaded, so 250 files show 100; RemoveBindWebItem
                            // calls LoadingMore once 20 or fewer are left.
                            if (tmp_2.SubItems != null && tmp_2.SubItems.Count > SubCount)
                            {
                                tmp_2.IsLoaded = false;
                                tmp_2.SubItems = new ObservableCollection<ScanItem>(tmp_2.SubItems.Take(SubCount).ToList());
                            }
                            else
                            {
                                tmp_2.IsLoaded = true;
                            }
                            BindWebScanItem.Add(tmp_2);
                        });
                }
            }
            // Ends the scan phase (0) and moves the page to State 2, the result view.
            DynamicInfo.State = 0;
            State = 2;
            RemoveMask();
        }

        #region 环境体检表盘部分
        void ResetServer()
        {
            // Cancel stops here; any other result of the confirmation box goes ahead.
            if (Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(this.ViewSource), "您是否确定需要重启服务器？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            ShowMaskExt();
            // The callback lifts the mask whatever the outcome; only a successful restart with
            // MainWindowType 1 goes on to PublicResource.RunClient with the disconnect notice.
            tmp_filter_vm.ResetSystem((tmp_flag) =>
                {
                    RemoveMask();
                    if (!tmp_flag.Result || CommonResource.MainWindowType != 1)
                    {
                        return;
                    }
                    PublicResource.RunClient("服务器正在重启中，需要断开连接并重新登录。");
                });
        }

        void ResetIIS()
        {
            if (Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(this.ViewSource), "您是否确定需要重启IIS服务？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            // The IIS, Apache, Nginx, Tengine and custom restarts share one pattern: confirm, show
            // a mask with a progress text, call the matching tmp_filter_vm method, and lift the
            // mask in its callback whether or not the restart worked.
            ShowMaskExt("正在重启IIS...");
            tmp_filter_vm.ResetIIS((tmp_flag) =>
                {
                    RemoveMask();
               
                });
        }

        void ResetApache()
        {
            if (Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(this.ViewSource), "您是否确定需要重启Apache服务？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            ShowMaskExt("正在重启Apache...");
            tmp_filter_vm.ResetApache((tmp_flag) =>
                {
                    RemoveMask();
                });
        }

        void ResetNginx()
        {
            if (Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(this.ViewSource), "您是否确定需要重启Nginx服务？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            ShowMaskExt("正在重启Nginx...");
            tmp_filter_vm.ResetNginx((tmp_flag) =>
                {
                    RemoveMask();
                });
        }

        void ResetTengine()
        {
            if (Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(this.ViewSource), "您是否确定需要重启Tengine服务？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            ShowMaskExt("正在重启Tengine...");
            tmp_filter_vm.ResetTengine((tmp_flag) =>
                {
                    RemoveMask();
                });
        }

        void ResetOther()
        {
            // The service name comes from tmp_filter_vm.OtherName and is used in both the question
            // and the mask text.
            if (Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(this.ViewSource), "您是否确定需要重启" + tmp_filter_vm.OtherName + "服务？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            ShowMaskExt("正在重启" + tmp_filter_vm.OtherName + "...");
            tmp_filter_vm.ResetOther((tmp_flag) =>
                {
                    RemoveMask();
                });
        }
        #endregion

        /// <summary>
        /// Sets each flag to whether the list has any top-level entry of SType Risk; a null list
        /// leaves its flag unchanged.
        /// </summary>
        void SetExistQuestion()
        {
            if (SystemScanItem != null)
            {
                DynamicInfo.ExistSysQuestion = SystemScanItem.Where(A => A.SType == ScanType.Risk).Count() > 0;
            }
            if (WebScanItem != null)
            {
                DynamicInfo.ExistWebQuestion = WebScanItem.Where(A => A.SType == ScanType.Risk).Count() > 0;
            }
        }

        /// <summary>
        /// The event's handlers are read when the queued action runs, not when it is queued.
        /// </summary>
        void ScanStateChange()
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (OnScanStateChange != null)
                    {
                        OnScanStateChange(null, new EventArgs());
                    }
                }));
        }

        /// <summary>
        /// After a fix succeeds, six check types switch their local feature config on by setting
        /// config_power bool="1" in the matching XML, which updates the small gauges. Every other
        /// type is broadcast as ProtectPowerChanged for other views of this server.
        /// </summary>
        void SendNotify(Mvvm.SystemType sysType)
        {
            if (sysType == Mvvm.SystemType.SysRootLoginPublicKey || sysType == Mvvm.SystemType.SysRootLoginPwd || sysType == Mvvm.SystemType.SysHideFilesAndFiles || sysType == Mvvm.SystemType.SysSSHPort || sysType == Mvvm.SystemType.SysSSHTimeout || sysType == Mvvm.SystemType.SysIdleTimeout)
            {
                //更新小表盘
                string tmp_path = string.Empty;
                // Each of the six types maps to one feature XML path, and the document is fetched
                // through the XmlDocumentViewModel of this server.
                switch (sysType)
                {
                    case SystemType.SysRootLoginPublicKey:
                        tmp_path = PublicResource.GetXmlPath(FunctionType.KeyStatus);
                        break;
                    case SystemType.SysRootLoginPwd:
                        tmp_path = PublicResource.GetXmlPath(FunctionType.RootInvade);
                        break;
                    case SystemType.SysHideFilesAndFiles:
                        tmp_path = PublicResource.GetXmlPath(FunctionType.FileMonitor);
                        break;
                    case SystemType.SysSSHPort:
                        tmp_path = PublicResource.GetXmlPath(FunctionType.SshEnhance);
                        break;
                    case SystemType.SysSSHTimeout:
                        tmp_path = PublicResource.GetXmlPath(FunctionType.SshTimeout);
                        break;
                    case SystemType.SysIdleTimeout:
                        tmp_path = PublicResource.GetXmlPath(FunctionType.SystemReinfo);
                        break;
                }
                // A missing path, document, config_power node or bool attribute ends the update
                // silently; these six types never reach the broadcast below.
                if (string.IsNullOrEmpty(tmp_path))
                {
                    return;
                }
                var tmp_xml_vm = XmlDocumentViewModel.CreateInstance(ServerKey);
                if (tmp_xml_vm == null)
                {
                    return;
                }
                var tmp_doc = tmp_xml_vm.GetXmlDocument(tmp_path);
                if (tmp_doc == null || string.IsNullOrEmpty(tmp_doc.InnerXml))
                {
                    return;
                }
                var tmp_xml_1 = tmp_doc.SelectSingleNode("//config/config_power");
                if (tmp_xml_1 == null || tmp_xml_1.Attributes["bool"] == null)
                {
                    return;
                }
                // The attribute is changed in the loaded document, which is then saved
                // asynchronously.
                tmp_xml_1.Attributes["bool"].Value = "1";
                tmp_xml_vm.AsyncSaveXmlDocument(tmp_path, tmp_doc);
                return;
            }
            // Sender is the check type and the notification text is ServerKey, so receivers can
            // filter by server.
            Messenger.Default.Send(new NotificationMessage(sysType, true, ServerKey), eNotifyType.ProtectPowerChanged.ToString());
        }


        protected override void Dispose(bool disposing)
        {
            // Unregistering first stops the Messenger handlers from running against the lists
            // cleared below.
            Messenger.Default.Unregister<NotificationMessage>(this, eNotifyType.ScanWebCancelIgnoreChange.ToString(),
                OnScanWebCancelIgnoreChange);
            Messenger.Default.Unregister<NotificationMessage>(this, eNotifyType.ScanWebCancelFixedChange.ToString(),
                OnScanWebCancelFixedChange);
            Messenger.Default.Unregister<NotificationMessage>(this, eNotifyType.ScanWebDelFixedChange.ToString(),
                OnScanWebDelFixedChange);
            // Each list is cleared before being dropped; the three bound lists raise
            // property-changed events through their setters, while the two result buffers do not.
            if (SystemScanItem != null)
            {
                SystemScanItem.Clear();
                SystemScanItem = null;
            }
            if (WebScanItem != null)
            {
                WebScanItem.Clear();
                WebScanItem = null;
            }
            if (BindWebScanItem != null)
            {
                BindWebScanItem.Clear();
                BindWebScanItem = null;
            }
            if (tmp_last_web_result != null)
            {
                tmp_last_web_result.Clear();
                tmp_last_web_result = null;
            }
            if (tmp_last_sys_result != null)
            {
                tmp_last_sys_result.Clear();
                tmp_last_sys_result = null;
            }
            base.Dispose(disposing);
        }
    }
}
