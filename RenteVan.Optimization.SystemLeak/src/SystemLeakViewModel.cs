/*
 * Drives a dialog that scans one server for system patches through the Vulfix client, sorts the
 * results into bound lists, and lets the operator ignore, restore or install patches. A scan is a
 * chain of asynchronous queries in which each end callback starts the next query. Item callbacks
 * fill buffers on the callback thread, and the buffers are copied into the bound collections on
 * the dispatcher. Ignore, restore and repair first ask the engine for its state through
 * getCurrentState, and they stop or offer a rescan when it is not running. A repair run copies the
 * checked items into the Fixed* lists, queues their IDs in FixedInfo and repairs one ID per call,
 * moving the ones that succeed into InstalledLeak at the end. State holds the phase (1 scanning, 3
 * repairing, 2 ended), and UIState records whether a run completed, was cancelled or failed.
 */
using GalaSoft.MvvmLight.Command;
using JRpc.Vulfix;
using System.Windows;
using RenteVan.Mvvm;
using System.Collections.Generic;
using System.Linq;
using System;
namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// Derives from DialogViewModel, whose ShowMask, Dispatcher, ServerKey, hids and OnSetMachine
    /// are used throughout this class.
    /// </summary>
    public class SystemLeakViewModel : DialogViewModel
    {
        public event EventHandler OnUIStateChange;

        /// <summary>
        /// Phase value. BeginScan sets 1 and FixedAllLeakExt sets 3. The end of a scan, a failed
        /// scan query, a stopped engine at repair start and the end of a repair run all set 2.
        /// </summary>
        public  int State
        {
            get
            {
                 return _State;
            }
            set
            {
                _State = value;
                if(OnUIStateChange != null)
                {
                    // Subscribers run asynchronously on the dispatcher, receiving the new value as
                    // sender, so handlers can be raised from engine callback threads.
                    Dispatcher.BeginInvoke(new Action(()=>{

                    // _State is read when the queued action runs, not when it was queued, so two
                    // sets in quick succession can both report the later value.
                    OnUIStateChange(_State, new EventArgs());
                    }));
                    
                }
            }
        }
        public string UIMessage
        {
            get
            {
                return uiMessage;
            }
            set
            {
                // Assignments are ignored once the backing field is null. It starts as an empty
                // string, so this only matters after null has been stored.
                if (this.uiMessage == null)
                {
                    return;
                }
                this.uiMessage = value;
                base.RaisePropertyChanged("UIMessage");
            }
        }
        /// <summary>
        /// Outcome marker read by the view and by the repair chain. It is 0 while a scan or repair
        /// is under way, 1 after a repair that ran to the end, 2 once the operator cancels a
        /// repair, and 3 after a failed scan query or a stopped engine at repair start.
        /// </summary>
        public int UIState
        {
            get
            {
                return this.uiState;
            }
            set
            {
                this.uiState = value;
                base.RaisePropertyChanged("UIState");
            }
        }
        /// <summary>
        /// Raised only by CancelIgnoreItem, in place of ShowMask, while the restore call is in
        /// flight. It is lowered on every exit from that call.
        /// </summary>
        public bool SubUIMask
        {
            get
            {
                return this.subUIMask;
            }
            set
            {
                this.subUIMask = value;
                base.RaisePropertyChanged("SubUIMask");
            }
        }
        public string ScanMessage
        {
            get
            {
                return scanMessage;
            }
            set
            {
                if (scanMessage == null)
                {
                    return;
                }
                scanMessage = value;
                base.RaisePropertyChanged("ScanMessage");
            }
        }
        /// <summary>
        /// 高危漏洞包补丁集合
        /// </summary>
        public LeakExt HighRiskLeak
        {
            get
            {
                return highRiskLeak;
            }
            set
            {
                // Raises only when a different LeakExt instance is assigned. Changes inside the
                // same instance, such as adding to its Items, raise nothing here.
                if (highRiskLeak != value)
                {
                    highRiskLeak = value;
                    base.RaisePropertyChanged("HighRiskLeak");
                }
            }
        }
        /// <summary>
        /// 已修复高危漏洞包补丁集合
        /// </summary>
        public LeakExt FixedHighRiskLeak
        {
            get
            {
                return fixedHighRiskLeak;
            }
            set
            {
                if (fixedHighRiskLeak != value)
                {
                    fixedHighRiskLeak = value;
                    base.RaisePropertyChanged("FixedHighRiskLeak");
                }
            }
        }
        /// <summary>
        /// 可选漏洞补丁集合
        /// </summary>
        public LeakExt OptionalLeak
        {
            get
            {
                return optionalLeak;
            }
            set
            {
                if (optionalLeak != value)
                {
                    optionalLeak = value;
                    base.RaisePropertyChanged("OptionalLeak");
                }
            }
        }
        /// <summary>
        /// 已修复的可选漏洞补丁集合
        /// </summary>
        public LeakExt FixedOptionalLeak
        {
            get
            {
                return fixedOptionalLeak;
            }
            set
            {
                if (fixedOptionalLeak != value)
                {
                    fixedOptionalLeak = value;
                    base.RaisePropertyChanged("FixedOptionalLeak");
                }
            }
        }
        /// <summary>
        /// 已安装漏洞补丁集合
        /// </summary>
        public LeakExt InstalledLeak
        {
            get
            {
                return installedLeak;
            }
            set
            {
                if (installedLeak != value)
                {
                    installedLeak = value;
                    base.RaisePropertyChanged("InstalledLeak");
                }
            }
        }
        /// <summary>
        /// 已忽略漏洞补丁集合
        /// </summary>
        public LeakExt IgnoreLeak
        {
            get
            {
                return ignoreLeak;
            }
            set
            {
                if (ignoreLeak != value)
                {
                    ignoreLeak = value;
                    base.RaisePropertyChanged("IgnoreLeak");
                }
            }
        }
        /// <summary>
        /// 已过期漏洞补丁集合
        /// </summary>
        public LeakExt TimeroutLeak
        {
            get
            {
                return timeroutLeak;
            }
            set
            {
                if (timeroutLeak != value)
                {
                    timeroutLeak = value;
                    base.RaisePropertyChanged("TimeroutLeak");
                }
            }
        }
        /// <summary>
        /// 已屏蔽的漏洞补丁集合
        /// </summary>
        public LeakExt ExpiredLeak
        {
            get
            {
                return expiredLeak;
            }
            set
            {
                if (expiredLeak != value)
                {
                    expiredLeak = value;
                    base.RaisePropertyChanged("ExpiredLeak");
                }
            }
        }
        /// <summary>
        /// 修复信息
        /// </summary>
        public FixedLeakVO FixedInfo
        {
            get
            {
                return fixedInfo;
            }
            set
            {
                if (fixedInfo != value)
                {
                    fixedInfo = value;
                    base.RaisePropertyChanged("FixedInfo");
                }
            }
        }
        /// <summary>
        /// Every command is assigned once in SystemLeakViewModelEx. None is given a CanExecute
        /// predicate, so each handler does its own guarding against null or empty input.
        /// </summary>
        public RelayCommand ScanCommand
        {
            get;
            private set;
        }
        public RelayCommand<object> OpenLeakManageCommand
        {
            get;
            private set;
        }
        public RelayCommand<object> ShowDetailCommand
        {
            get;
            private set;
        }
        public RelayCommand<object> IgnoreCommand
        {
            get;
            private set;
        }
        public RelayCommand CancelIgnoreCommand
        {
            get;
            private set;
        }
        public RelayCommand CancelFixedCommand
        {
            get;
            private set;
        }
        public RelayCommand ResetServerCommand
        {
            get;
            private set;
        }
        public RelayCommand<object> FixedAllLeakCommand
        {
            get;
            private set;
        }
        public RelayCommand<object> NgvateWebPageCommand
        {
            get;
            private set;
        }
        public RelayCommand<object> CheckAllCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Function menu entry for this feature. Only its FuncDesc is read, and only as the opening
        /// UIMessage.
        /// </summary>
        private FunctionInfo tmp_func_menu;
        /// <summary>
        /// Filter view model for the same server key. ResetServer uses it to call ResetSystem, and
        /// a null value makes that command do nothing.
        /// </summary>
        private ServerFilterViewModel tmp_filter_vm;
        private int _State;
        private int uiState;
        private bool subUIMask;
        /// <summary>
        /// Both message fields start as empty strings rather than null, because their setters
        /// ignore every write once the field is null.
        /// </summary>
        private string uiMessage = string.Empty;
        private string scanMessage = string.Empty;
        /// <summary>
        /// Bound patch lists. HighRiskLeak and OptionalLeak hold scan results still to act on.
        /// InstalledLeak, IgnoreLeak, TimeroutLeak and ExpiredLeak hold the results of the other
        /// queries. The Fixed* pair stays null until the first FixedAllLeak creates it.
        /// </summary>
        private LeakExt highRiskLeak;
        private LeakExt fixedHighRiskLeak;
        private LeakExt optionalLeak;
        private LeakExt fixedOptionalLeak;
        private LeakExt installedLeak;
        private LeakExt ignoreLeak;
        private LeakExt timeroutLeak;
        private LeakExt expiredLeak;
        /// <summary>
        /// Repair bookkeeping. StayFixedIds is the queue still to repair, and FixedIds holds the
        /// IDs that reported progress without a later error.
        /// </summary>
        private FixedLeakVO fixedInfo;
        /// <summary>
        /// Per-query buffers: installed patches, ignored patches, replaced patches (shown in
        /// TimeroutLeak), and the getExpiredVuls results (shown in ExpiredLeak).
        /// </summary>
        private List<LeakVO> tmp_install_leak;
        private List<LeakVO> tmp_ignore_leak;
        private List<LeakVO> tmp_timerout_leak;
        private List<LeakVO> tmp_expired_leak;
        /// <summary>
        /// Both constructors go through SystemLeakViewModelEx. The parameterless one passes a null
        /// machine ID to OnSetMachine.
        /// </summary>
        public SystemLeakViewModel()
            : base()
        {
            SystemLeakViewModelEx(null);
        }
        public SystemLeakViewModel(string machineId)
            : base()
        {
            SystemLeakViewModelEx(machineId);
        }
        /// <summary>
        /// Public, and it binds the server, builds every command and creates the empty bound lists.
        /// A second call replaces each of them with a fresh instance.
        /// </summary>
        public void SystemLeakViewModelEx(string machineId)
        {
            // OnSetMachine runs ahead of every read of ServerKey and hids in this class.
            base.OnSetMachine(machineId);
            FuncMeunViewModel tmp_vm = FuncMeunViewModel.CreateInstance(base.ServerKey);
            tmp_func_menu = tmp_vm.GetMeun(FunctionType.Opt_ServerLeak);
            tmp_filter_vm = ServerFilterViewModel.CreateInstance(base.ServerKey);
            // The dialog opens with the feature description. BeginScan replaces it with a progress
            // text once a scan starts.
            UIMessage = tmp_func_menu.FuncDesc;
            ScanCommand = new RelayCommand(new Action(BeginScan));
            OpenLeakManageCommand = new RelayCommand<object>(new Action<object>(OpenLeakManage));
            NgvateWebPageCommand = new RelayCommand<object>(new Action<object>(NgvateWebPage));
            ShowDetailCommand = new RelayCommand<object>(new Action<object>(ShowItemDetail));
            IgnoreCommand = new RelayCommand<object>(new Action<object>(IgnoreItem));
            CancelIgnoreCommand = new RelayCommand(new Action(CancelIgnoreItem));
            FixedAllLeakCommand = new RelayCommand<object>(new Action<object>(FixedAllLeak));
            CancelFixedCommand = new RelayCommand(new Action(CancelFixedLeak));
            ResetServerCommand = new RelayCommand(new Action(ResetServer));
            CheckAllCommand = new RelayCommand<object>(new Action<object>(CheckAllItem));

            // HighRiskLeak and OptionalLeak start expanded and get a heading here. The other four
            // lists get only an item collection, and SetLeakCount later writes headings for three
            // of them.
            HighRiskLeak = new LeakExt();
            HighRiskLeak.Desc = "高危漏洞补丁";
            HighRiskLeak.IsExpand = true;
            HighRiskLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();

            OptionalLeak = new LeakExt();
            OptionalLeak.Desc = "可选漏洞补丁";
            OptionalLeak.IsExpand = true;
            OptionalLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            InstalledLeak = new LeakExt();
            InstalledLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            IgnoreLeak = new LeakExt();
            IgnoreLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            TimeroutLeak = new LeakExt();
            TimeroutLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            ExpiredLeak = new LeakExt();
            ExpiredLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            // The ID lists exist from the start because FixedAllLeak clears them before any other
            // check.
            FixedInfo = new FixedLeakVO();
            FixedInfo.StayFixedIds = new List<uint>();
            FixedInfo.FixedIds = new List<uint>();
            FixedInfo.FixedCount = 0;


        }
        /// <summary>
        /// 第一步开始扫描
        /// </summary>
        private void BeginScan()
        {
            // State 1 and UIState 0 mark a running scan. Every scan-filled list is emptied before
            // the chain starts, so results from an earlier scan do not mix in. The Fixed* copies
            // are left as they are.
            State = 1;
            UIState = 0;
            UIMessage = "正在扫描系统漏洞，请稍候...";
            ScanMessage = "正在扫描：服务器状态...";
            //高危漏洞包补丁集合
            HighRiskLeak.Items.Clear();
            HighRiskLeak.ResetCount();
            OptionalLeak.Items.Clear();
            OptionalLeak.ResetCount();
            //已安装漏洞补丁集合
            InstalledLeak.Items.Clear();
            InstalledLeak.ResetCount();
            //已忽略漏洞补丁集合
            IgnoreLeak.Items.Clear();
            IgnoreLeak.ResetCount();
            //已过期漏洞补丁集合
            TimeroutLeak.Items.Clear();
            TimeroutLeak.ResetCount();
            //已屏蔽的漏洞补丁集合
            ExpiredLeak.Items.Clear();
            ExpiredLeak.ResetCount();
            scanVul();
        }
        private void scanVul()
        {
            // Each query uses its own local Vulfix instance, and its handlers are attached before
            // the async call is started.
            Vulfix vul = new Vulfix();
            vul.scanVul_end += new scanVul_end_delegate(tmp_vulfix_scanVul_end);
            // The null is the user_param handed back to the end callback. This step does not read
            // it.
            vul.call_scanVul_async(base.hids, null);
        }
        /// <summary>
        /// This is the first step of a chained scan. Each *_end handler starts the next query:
        /// system patches, installed, ignored, replaced, then expired. State 2 is set only after
        /// the last one.
        /// </summary>
        void tmp_vulfix_scanVul_end(ECR ec, object user_param)
        {
            // ECR converts to bool for success. On failure the chain stops here with UIState 3.
            if ((bool)ec == false)//扫描异常
            {
                // The engine's error text becomes the visible scan message. State 2 ends the scan
                // phase, and none of the lists has been filled at this point.
                ScanMessage = ec.Desc();
                UIState = 3;
                State = 2;
                return;
            }
            // Success moves on to the full patch list, the first query whose results are kept.
            ScanMessage = "正在扫描：系统补丁列表...";
            getSysVuls();
        }
        //获取全部的系统补丁列表
        private void getSysVuls()
        {
            // Two events are wired: the item callback receives patch batches and the end callback
            // continues the chain.
            Vulfix vul = new Vulfix();
            vul.getSysVuls += new getSysVuls_delegate(tmp_vulfix_getSysVuls);
            vul.getSysVuls_end += new getSysVuls_end_delegate(tmp_vulfix_getSysVuls_end);
            vul.call_getSysVuls_async(base.hids, null);
        }
        void tmp_vulfix_getSysVuls(SysVul[] sysVuls, ECR ec, object user_param)
        {
            // A null or empty batch adds nothing. The chain still goes on from the end callback.
            if (sysVuls == null || sysVuls.Length == 0)
            {
                return;
            }
            List<LeakVO> tmp_lst_vos = new List<LeakVO>();
            // ScanMessage shows each patch name in turn while the batch is converted on the
            // callback thread. The last name stays until the end callback replaces it.
            sysVuls.ToList().ForEach(A =>
            {
                ScanMessage = "正在扫描：" + A.strName + "...";
                LeakVO tmp_vo = Convert(A);
                tmp_lst_vos.Add(tmp_vo);
            });
            
            // List mutations are marshalled to the UI thread. Checked items (any warn level above
            // 0) go to the high-risk list and unchecked ones to the optional list.
            base.Dispatcher.BeginInvoke(new SysVulDelegate(tmp_vulfix_showSysVuls), tmp_lst_vos.Where(A => A.IsChecked).ToList());
            base.Dispatcher.BeginInvoke(new SysVulDelegate(tmp_vulfix_showSysVuls2), tmp_lst_vos.Where(A => !A.IsChecked).ToList());
        }
        /// <summary>
        /// Runs on the dispatcher with the checked items of one batch, that is, those whose warn
        /// level is not 0.
        /// </summary>
        private void tmp_vulfix_showSysVuls(List<LeakVO> para)
        {
            if (para == null || para.Count == 0)
            {
                return;
            }
            para.ForEach(A =>
            {
                if (HighRiskLeak.Items.Count == 0)
                {
                    HighRiskLeak.Items.Add(A);
                }
                else
                {
                    // The item is inserted before the first existing item with a later date. When
                    // none is later, the index becomes 0 and it goes to the front, so the result
                    // is not a strict date order.
                    int tmp_index = HighRiskLeak.Items.ToList().FindIndex(U => U.LeakTimeEx > A.LeakTimeEx);
                    tmp_index = tmp_index < 0 ? 0 : tmp_index;
                    HighRiskLeak.Items.Insert(tmp_index, A);
                }
                HighRiskLeak.ResetCount();
            });
        }
        private void tmp_vulfix_showSysVuls2(List<LeakVO> para)
        {
            if (para == null || para.Count == 0)
            {
                return;
            }
            para.ForEach(A =>
            {
                if (OptionalLeak.Items.Count == 0)
                {
                    OptionalLeak.Items.Add(A);
                }
                else
                {
                    // Same placement as the high-risk list. Example: with items dated March and
                    // May, a new April item finds May at index 1 and goes there. A new item later
                    // than all of them gets -1, which becomes 0, so it goes to the front.
                    int tmp_index = OptionalLeak.Items.ToList().FindIndex(U => U.LeakTimeEx > A.LeakTimeEx);
                    tmp_index = tmp_index < 0 ? 0 : tmp_index;
                    OptionalLeak.Items.Insert(tmp_index, A);
                }
                OptionalLeak.ResetCount();
            });
        }
        /// <summary>
        /// Same failure handling as the first step. The lists already filled from this query's
        /// batches stay as they are.
        /// </summary>
        void tmp_vulfix_getSysVuls_end(ECR ec, object user_param)
        {
            if ((bool)ec == false)
            {
                ScanMessage = ec.Desc();
                UIState = 3;
                State = 2;
                return;
            }
            ScanMessage = "正在扫描：已安装补丁...";
            // The installed-patch query starts only after the full list has finished.
            getInstalledVuls();
        }
        //获取已经安装的补丁列表
        private void getInstalledVuls()
        {
            // Each query collects into a fresh buffer on the callback thread. The buffer is copied
            // into the bound collection on the dispatcher in the matching _end handler.
            tmp_install_leak = new List<LeakVO>();
            Vulfix vul = new Vulfix();
            vul.getInstalledVuls += new getInstalledVuls_delegate(tmp_vulfix_getInstalledVuls);
            vul.getInstalledVuls_end += new getInstalledVuls_end_delegate(tmp_vulfix_getInstalledVuls_end);
            vul.call_getInstalledVuls_async(base.hids, null);
        }
        /// <summary>
        /// Converts installed records into the shared buffer. An empty batch leaves the buffer as
        /// it was created in getInstalledVuls.
        /// </summary>
        void tmp_vulfix_getInstalledVuls(InstalledVul[] sysVuls, ECR ec, object user_param)
        {
            if (sysVuls == null || sysVuls.Length == 0)
            {
                return;
            }
            sysVuls.ToList().ForEach(A =>
            {
                LeakVO tmp_vo = Convert(A);
                tmp_install_leak.Add(tmp_vo);
            });
           
        }
        /// <summary>
        /// From this step on, the end handlers do not look at ec. A failed query leaves its list
        /// with whatever items arrived, and the chain moves on.
        /// </summary>
        void tmp_vulfix_getInstalledVuls_end(ECR ec, object user_param)
        {
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The buffer is read on the dispatcher after the query has ended. It is replaced
                // only when the next getInstalledVuls call creates a new one.
                tmp_install_leak.ForEach(A =>
                {
                    InstalledLeak.Items.Add(A);
                });
                InstalledLeak.ResetCount();
                // Updates the headings of the installed, ignored and timed-out lists from their
                // item counts.
                SetLeakCount();
                ScanMessage = "正在扫描：已忽略补丁...";
                // The next query is started from inside the dispatcher action, after this list is
                // in place, which keeps the queries strictly one after another.
                getIgnoredVuls();
            }));
        }
        //获取忽略补丁列表
        private void getIgnoredVuls()
        {
            // A fresh buffer for every query, so a rescan does not carry ignored items over from
            // the previous scan.
            tmp_ignore_leak = new List<LeakVO>();
            Vulfix vul = new Vulfix();
            vul.getIgnoredVuls += new getIgnoredVuls_delegate(tmp_vulfix_getIgnoredVuls);
            vul.getIgnoredVuls_end += new getIgnoredVuls_end_delegate(tmp_vulfix_getIgnoredVuls_end);
            vul.call_getIgnoredVuls_async(base.hids, null);
        }
        void tmp_vulfix_getIgnoredVuls(SysVul[] sysVuls, ECR ec, object user_param)
        {
            if (sysVuls == null || sysVuls.Length == 0)
            {
                return;
            }
            sysVuls.ToList().ForEach(A =>
            {
                LeakVO tmp_vo = Convert(A);
                tmp_ignore_leak.Add(tmp_vo);
            });
            
        }

        void tmp_vulfix_getIgnoredVuls_end(ECR ec, object user_param)
        {
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                tmp_ignore_leak.ForEach(A =>
                {
                    IgnoreLeak.Items.Add(A);
                });
                IgnoreLeak.ResetCount();
                SetLeakCount();
                ScanMessage = "正在扫描：已过期补丁...";
                getReplacedVuls();
            }));
        }
        /// <summary>
        /// 获取系统已经被其他补丁替换的补丁列表
        /// </summary>
        private void getReplacedVuls()
        {
            // Replaced-patch records are collected here and land in TimeroutLeak at the end
            // callback.
            tmp_timerout_leak = new List<LeakVO>();
            Vulfix vul = new Vulfix();
            vul.getReplacedVuls += new getReplacedVuls_delegate(tmp_vulfix_getReplacedVuls);
            vul.getReplacedVuls_end += new getReplacedVuls_end_delegate(tmp_vulfix_getReplacedVuls_end);
            vul.call_getReplacedVuls_async(base.hids, null);
        }
        void tmp_vulfix_getReplacedVuls(ReplacedVul[] sysVuls, ECR ec, object user_param)
        {
            if (sysVuls == null || sysVuls.Length == 0)
            {
                return;
            }
            sysVuls.ToList().ForEach(A =>
            {
                LeakVO tmp_vo = Convert(A);
                tmp_timerout_leak.Add(tmp_vo);
            });
          
        }

        void tmp_vulfix_getReplacedVuls_end(ECR ec, object user_param)
        {
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                tmp_timerout_leak.ForEach(A =>
                {
                    TimeroutLeak.Items.Add(A);
                });
                TimeroutLeak.ResetCount();
                SetLeakCount();
                ScanMessage = "正在扫描：已屏蔽补丁...";
                getExpiredVuls();
            }));
        }
        private void getExpiredVuls()
        {
            // Last query of the chain. Its results land in ExpiredLeak.
            tmp_expired_leak = new List<LeakVO>();
            Vulfix vul = new Vulfix();
            vul.getExpiredVuls += new getExpiredVuls_delegate(tmp_vulfix_getExpiredVuls);
            vul.getExpiredVuls_end += new getExpiredVuls_end_delegate(tmp_vulfix_getExpiredVuls_end);
            vul.call_getExpiredVuls_async(base.hids, null);
        }
        void tmp_vulfix_getExpiredVuls(SysVul[] sysVuls, ECR ec, object user_param)
        {
            if (sysVuls == null || sysVuls.Length == 0)
            {
                return;
            }
            sysVuls.ToList().ForEach(A =>
            {
                LeakVO tmp_vo = Convert(A);
                tmp_expired_leak.Add(tmp_vo);
            });

        }

        void tmp_vulfix_getExpiredVuls_end(ECR ec, object user_param)
        {
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                tmp_expired_leak.ForEach(A =>
                {
                    ExpiredLeak.Items.Add(A);
                });
                ExpiredLeak.ResetCount();
                SetLeakCount();
                // SetSubLeakCount covers HighRiskLeak and OptionalLeak, which the full-list step
                // filled earlier in the chain. At the end the high-risk list is shown open and the
                // optional list collapsed.
                SetSubLeakCount();
                HighRiskLeak.IsExpand = true;
                OptionalLeak.IsExpand = false;
                // On the success path State 2 is set only here, after every list is in place.
                State = 2;
            }));
        }
        /// <summary>
        /// Entry point for the ignore command. A null parameter does nothing.
        /// </summary>
        private void IgnoreItem(object obj)
        {
            if (obj == null)
            {
                return;
            }
            // "0" and "1" are command parameters from the view meaning "all checked high-risk" and
            // "all checked optional". Anything else must be a LeakVO with a Tag.
            if (obj != null && obj.ToString() == "0")
            {
                IgnoreAllHighRiskLeak();
                return;
            }
            if (obj != null && obj.ToString() == "1")
            {
                IgnoreAllOptionalLeak();
                return;
            }
            // A LeakVO without a Tag is skipped, so such rows cannot be ignored one at a time.
            LeakVO tmp_vo = obj as LeakVO;
            if (tmp_vo == null || tmp_vo.Tag == null)
            {
                return;
            }
            IgnoreItemEx(tmp_vo);
        }
        #region IgnoreItem 忽略子项
        /// <summary>
        /// 忽略全部的高危漏洞补丁
        /// </summary>
        private void IgnoreAllHighRiskLeak()
        {

            // With no items, or none checked, the method returns before the mask is raised and
            // before anything is sent.
            if (HighRiskLeak.Items == null || HighRiskLeak.Items.Count == 0)
            {
                return;
            }
            if (HighRiskLeak.Items.Where(A => A.IsChecked).Count() == 0)
            {
                return;
            }
            base.ShowMask = true;
            // The IDs are taken now, before the engine check, from the items checked at this
            // moment.
            List<uint> tmp_lst_ids = HighRiskLeak.Items.Where(A => A.IsChecked).Select(A => A.nID).ToList();
            // The engine is checked before each ignore. When it is not running, the operator is
            // offered a rescan instead.
            getCurrentState((tmp_state) =>
            {
                if (tmp_state == eVulEngineState.ENUM_NO_RUNNING)
                {
                    base.ShowMask = false;
                    ResetScanServerLeak();
                    return;
                }
                Vulfix vul = new Vulfix();
                // ShowMask is lowered on success and on failure alike. A failed ignore leaves
                // every list unchanged.
                vul.ignoreVuls_end += new ignoreVuls_end_delegate((ec, user_param) =>
                {
                    base.ShowMask = false;
                    if ((bool)ec == false)
                    {
                        return;
                    }
                    base.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The backward walk keeps the remaining indexes valid while RemoveAt
                        // shifts items. The items checked when this dispatcher action runs are the
                        // ones moved.
                        for (int i = HighRiskLeak.Items.Count - 1; i >= 0; i--)
                        {
                            if (HighRiskLeak.Items[i].IsChecked)
                            {
                                AddIgnoreItem(HighRiskLeak.Items[i]);
                                HighRiskLeak.Items.RemoveAt(i);
                            }
                        }
                        SetSubLeakCount();


                    }));
                });
                // true asks the engine to ignore the IDs. CancelIgnoreItem passes false to restore
                // them.
                vul.call_ignoreVuls_async(base.hids, tmp_lst_ids.ToArray(), true, null);
            });

        }
        /// <summary>
        /// 忽略全部的可选漏洞补丁
        /// </summary>
        private void IgnoreAllOptionalLeak()
        {
            // Mirror of IgnoreAllHighRiskLeak for OptionalLeak. It uses the same engine check,
            // ignore call and move into IgnoreLeak.
            if (OptionalLeak.Items == null || OptionalLeak.Items.Count == 0)
            {
                return;
            }
            if (OptionalLeak.Items.Where(A => A.IsChecked).Count() == 0)
            {
                return;
            }
            base.ShowMask = true;
            List<uint> tmp_lst_ids = OptionalLeak.Items.Where(A => A.IsChecked).Select(A => A.nID).ToList();
            getCurrentState((tmp_state) =>
            {
                if (tmp_state == eVulEngineState.ENUM_NO_RUNNING)
                {
                    base.ShowMask = false;
                    ResetScanServerLeak();
                    return;
                }
                Vulfix vul = new Vulfix();
                vul.ignoreVuls_end += new ignoreVuls_end_delegate((ec, user_param) =>
                {
                    base.ShowMask = false;
                    if ((bool)ec == false)
                    {
                        return;
                    }
                    base.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        for (int i = OptionalLeak.Items.Count - 1; i >= 0; i--)
                        {
                            if (OptionalLeak.Items[i].IsChecked)
                            {
                                AddIgnoreItem(OptionalLeak.Items[i]);
                                OptionalLeak.Items.RemoveAt(i);
                            }
                        }
                        SetSubLeakCount();

                    }));
                });
                vul.call_ignoreVuls_async(base.hids, tmp_lst_ids.ToArray(), true, null);
            });

        }
        /// <summary>
        /// 忽略子项
        /// </summary>
        /// <param name="tmp_vo"></param>
        private void IgnoreItemEx(LeakVO tmp_vo)
        {
            // The mask goes up before the engine check and comes down on every exit: a stopped
            // engine, a failed ignore or a success.
            base.ShowMask = true;
            getCurrentState((tmp_state) =>
            {
                if (tmp_state == eVulEngineState.ENUM_NO_RUNNING)
                {
                    base.ShowMask = false;
                    ResetScanServerLeak();
                    return;
                }
                Vulfix vul = new Vulfix();
                vul.ignoreVuls_end += new ignoreVuls_end_delegate((ec, user_param) =>
                {
                    base.ShowMask = false;
                    if ((bool)ec == false)
                    {
                        return;
                    }
                    // user_param carries the single nID passed at the call below. The item is
                    // looked up in both lists because the caller does not say which one holds it.
                    uint tmp_nID = System.Convert.ToUInt32(user_param.ToString());
                    base.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Both lists are searched by ID, so the item is removed from whichever
                        // list holds it.
                        LeakVO tmp_item1 = HighRiskLeak.Items.Where(A => A.nID == tmp_nID).FirstOrDefault();
                        if (tmp_item1 != null)
                        {
                            HighRiskLeak.Items.Remove(tmp_item1);
                        }
                        LeakVO tmp_item2 = OptionalLeak.Items.Where(A => A.nID == tmp_nID).FirstOrDefault();
                        if (tmp_item2 != null)
                        {
                            OptionalLeak.Items.Remove(tmp_item2);
                        }
                        SetSubLeakCount();

                        // When neither list held the ID nothing moves. When both did, only the
                        // high-risk item enters IgnoreLeak.
                        if (tmp_item1 == null && tmp_item2 == null)
                        {
                            return;
                        }
                        if (tmp_item1 != null)
                        {
                            AddIgnoreItem(tmp_item1);
                            return;
                        }
                        AddIgnoreItem(tmp_item2);
                    }));
                });
                // The ID goes both into the array sent to the engine and into user_param, where
                // the end handler reads it back.
                vul.call_ignoreVuls_async(base.hids, new uint[] { tmp_vo.nID }, true, tmp_vo.nID);
            });
        }
        #endregion
        /// <summary>
        /// 取消忽略子项
        /// </summary>
        private void CancelIgnoreItem()
        {
            // Works only on checked items in IgnoreLeak. With none checked, nothing is sent and no
            // mask shows.
            if (IgnoreLeak == null || IgnoreLeak.Items == null ||
                IgnoreLeak.Items.Count == 0 || IgnoreLeak.Items.Where(A => A.IsChecked).Count() == 0)
            {
                return;
            }
            // The items and their IDs are captured before the engine check. The ID list also
            // travels as user_param.
            SubUIMask = true;
            List<LeakVO> tmp_ignore_items = IgnoreLeak.Items.Where(A => A.IsChecked).ToList();
            List<uint> tmp_lst_sys_vul_Ids = tmp_ignore_items.Select(A => A.nID).ToList();
            getCurrentState((tmp_state) =>
            {
                // Unlike the ignore actions, a stopped engine only shows a message here and offers
                // no rescan.
                if (tmp_state == eVulEngineState.ENUM_NO_RUNNING)
                {
                    SubUIMask = false;
                    RenteVan.Mvvm.MessageBox.Show("服务器漏洞信息异常，请重新扫描后进行操作。");
                    return;
                }
                Vulfix vul = new Vulfix();
                vul.ignoreVuls_end += new ignoreVuls_end_delegate((ec, user_param) =>
                {
                    SubUIMask = false;
                    if ((bool)ec == false)
                    {
                        return;
                    }
                    base.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // user_param is the ID list handed to the call, so only the items actually
                        // sent are removed, even if checks changed meanwhile.
                        List<uint> tmp_curr_param = user_param as List<uint>;
                        for (int i = IgnoreLeak.Items.Count - 1; i >= 0; i--)
                        {
                            if (tmp_curr_param.Contains(IgnoreLeak.Items[i].nID))
                            {
                                // Restored items are only removed from IgnoreLeak. They are not
                                // put back into the high-risk or optional lists, and appear there
                                // again only after a new scan.
                                IgnoreLeak.Items.RemoveAt(i);
                            }
                        }
                        IgnoreLeak.ResetCount();
                        SetLeakCount();
                    }));
                });
                vul.call_ignoreVuls_async(base.hids, tmp_lst_sys_vul_Ids.ToArray(), false, tmp_lst_sys_vul_Ids);
            });
        }
        /// <summary>
        /// 修复全部
        /// </summary>
        /// <param name="para"></param>
        private void FixedAllLeak(object para)
        {
            // Both ID lists are emptied first, even when para is null and nothing else happens.
            FixedInfo.StayFixedIds.Clear();
            FixedInfo.FixedIds.Clear();
            if (para == null)
            {
                return;
            }
            // The Fixed* containers are created once, copied from the live lists for their headers
            // with fresh item collections, then reused on later runs.
            if (FixedHighRiskLeak == null)
            {
                // The copy supplies the heading fields. The fresh collection keeps the copied
                // items out of the repair view.
                FixedHighRiskLeak = PublicResource.Copy<LeakExt>(HighRiskLeak);
                FixedHighRiskLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            }
            // Clearing the reused collection empties what the view shows before the new selection
            // is assigned.
            FixedHighRiskLeak.Items.Clear();
            if (FixedOptionalLeak == null)
            {
                FixedOptionalLeak = PublicResource.Copy<LeakExt>(OptionalLeak);
                FixedOptionalLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            }
            FixedOptionalLeak.Items.Clear();
            // para chooses the source: "0" takes the checked items from both lists, "1" only
            // high-risk, "2" only optional. Any other value leaves both Fixed lists empty, and the
            // method returns at the empty-queue check.
            if (para.ToString() == "0")
            {
                // The repair view works on these copies. GetLeakVOExt and the progress callbacks
                // look items up here, not in HighRiskLeak or OptionalLeak.
                FixedHighRiskLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>(PublicResource.Copy<List<LeakVO>>(HighRiskLeak.Items.Where(A => A.IsChecked).ToList()));

                FixedOptionalLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>(PublicResource.Copy<List<LeakVO>>(OptionalLeak.Items.Where(A => A.IsChecked).ToList()));
            }
            else if (para.ToString() == "1")
            {
                FixedHighRiskLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>(PublicResource.Copy<List<LeakVO>>(HighRiskLeak.Items.Where(A => A.IsChecked).ToList()));

            }
            else if (para.ToString() == "2")
            {
                FixedOptionalLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>(PublicResource.Copy<List<LeakVO>>(OptionalLeak.Items.Where(A => A.IsChecked).ToList()));

            }
            // These checks make sure each Fixed list has a collection before its count is read.
            if (FixedHighRiskLeak.Items == null)
            {
                FixedHighRiskLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            }
            // SubCount records how many items each Fixed list shows, and CheckCount starts at 0
            // for the run.
            FixedHighRiskLeak.CheckCount = 0;
            FixedHighRiskLeak.SubCount = FixedHighRiskLeak.Items.Count;
            if (FixedOptionalLeak.Items == null)
            {
                FixedOptionalLeak.Items = new System.Collections.ObjectModel.ObservableCollection<LeakVO>();
            }
            FixedOptionalLeak.CheckCount = 0;
            FixedOptionalLeak.SubCount = FixedOptionalLeak.Items.Count;
            // The two Fixed lists are merged so that one queue covers both, sorted by the parsed
            // publish date.
            List<LeakVO> tmp_lst_vos = new List<LeakVO>();
            tmp_lst_vos.AddRange(FixedHighRiskLeak.Items.ToList());
            tmp_lst_vos.AddRange(FixedOptionalLeak.Items.ToList());
            // The run order is by publish date, oldest first, across both lists. Only items with a
            // Tag are queued.
            tmp_lst_vos = tmp_lst_vos.OrderBy(A => A.LeakTimeEx).ToList();
            foreach (LeakVO tmp_vo in tmp_lst_vos)
            {
                // Items with a null Tag stay visible in the Fixed lists but are never queued.
                // Example: 3 shown items with one null Tag give a queue of 2.
                if (tmp_vo.Tag != null)
                {
                    // Fixed* items are serialized copies made by PublicResource.Copy, so Tag can
                    // come back as a JSON string rather than a SysVul. It is restored here so the
                    // download percentage and ConvertInstallVal can read the patch fields.
                    if (!(tmp_vo.Tag is SysVul))
                    {
                        tmp_vo.Tag = JsonHelper.FromJsonString<SysVul>(tmp_vo.Tag.ToString());
                    }
                    // Only the ID is queued. The item itself is found again by ID through
                    // GetLeakVOExt when its turn comes.
                    FixedInfo.StayFixedIds.Add(tmp_vo.nID);
                }
            }
            if (FixedInfo.StayFixedIds == null || FixedInfo.StayFixedIds.Count == 0)
            {
                return;
            }
            // The counters reset for a new run. UIState 0 also lets repairVuls_end continue the
            // chain until a cancel changes it.
            UIState = 0;
            FixedInfo.CurrentIndex = 0;
            FixedInfo.FixedCount = 0;
            FixedInfo.FixFailedCount = 0;
            FixedInfo.SubCount = FixedInfo.StayFixedIds.Count;
            FixedInfo.ProgressValue = 0;
            // Two progress steps per patch, download end and install end, so 3 queued patches give
            // a maximum of 6.
            FixedInfo.ProgressMaxValue = FixedInfo.SubCount * 2;
            // The queue is known to be non-empty at this point, so the first repairVuls_async call
            // has an ID to take.
            FixedAllLeakExt();
        }

        private void FixedAllLeakExt()
        {
            // State 3 is set before the engine check, so the view switches to the repair phase
            // even if the check then ends the run.
            State = 3;
            FixedHighRiskLeak.IsExpand = true;
            FixedOptionalLeak.IsExpand = true;
            FixedInfo.Desc = "正在检测服务器状态，请稍候...";
            FixedInfo.FixedMessage = string.Empty;
            getCurrentState((tmp_state) =>
            {
                // A stopped engine ends the run with UIState 3 and State 2, before any patch is
                // repaired. StayFixedIds keeps its IDs until the next FixedAllLeak clears them.
                if (tmp_state == eVulEngineState.ENUM_NO_RUNNING)
                {
                    ScanMessage = string.Empty;
                    UIState = 3;
                    State = 2;
                    return;
                }
                repairVuls_async();
            });
        }

        private void repairVuls_async()
        {
            // Takes the head of the queue. Callers only reach this while StayFixedIds is
            // non-empty, because FixedAllLeak returns on an empty queue and repairVuls_end checks
            // the count first.
            uint nID = FixedInfo.StayFixedIds[0];
            // The item is looked up before its ID leaves the queue. It comes from the Fixed
            // copies, and only its Name is read here.
            LeakVO tmp_vo = GetLeakVOExt(nID);
            FixedInfo.StayFixedIds.RemoveAt(0);
            // CurrentIndex counts the patches started so far. With SubCount 3 the texts read
            // (1/3), (2/3) and (3/3).
            FixedInfo.CurrentIndex += 1;
            FixedInfo.Desc = string.Format("正在修复服务器系统漏洞，请稍候({0}/{1})...", FixedInfo.CurrentIndex.ToString(), FixedInfo.SubCount.ToString());
            FixedInfo.FixedMessage = string.Format("正在修复：{0}", tmp_vo.Name);
            uint[] tmp_ids = new uint[] { nID };
            Vulfix vul = new Vulfix();
            // A new Vulfix instance per patch, with both progress and end handlers attached before
            // the call.
            vul.repairVuls += new repairVuls_delegate(tmp_vulfix_repairVuls);
            vul.repairVuls_end += new repairVuls_end_delegate(tmp_vulfix_repairVuls_end);
            // nID is passed as user_param so a failed end callback can mark that specific patch as
            // failed.
            vul.call_repairVuls_async(base.hids, tmp_ids, tmp_ids, nID);
        }

        /// <summary>
        /// Runs on the callback thread for each progress event. kbid identifies the patch that the
        /// event belongs to.
        /// </summary>
        void tmp_vulfix_repairVuls(ProcessState state, ECR ec, object user_param)
        {
            if (state == null)
            {
                return;
            }
            // Events for IDs that are not in the Fixed copies are dropped and do not touch
            // FixedIds.
            LeakVO tmp_vo = GetLeakVOExt(state.kbid);
            if (tmp_vo == null)
            {
                return;
            }
            // An ID is counted as fixed as soon as any progress arrives for it, and is only
            // removed again by a download or install error. Whatever remains in FixedIds at the
            // end is treated as installed.
            if (!FixedInfo.FixedIds.Contains(state.kbid))
            {
                FixedInfo.FixedIds.Add(state.kbid);
            }

            // statusType goes through int to map onto eVulFixStateType. Values outside the listed
            // cases only add the FixedIds entry.
            eVulFixStateType tmp_state = (eVulFixStateType)(int)state.statusType;
            switch (tmp_state)
            {
                case eVulFixStateType.EVulfix_DownloadBegin:
                    tmp_vo.StateDesc = "正在下载";
                    break;
                case eVulFixStateType.EVulfix_DownloadProcess:
                    // param1 is taken as the bytes downloaded so far and nPatchSize as the total,
                    // so 512000 of 2048000 shows 25%. This relies on Tag having been turned back
                    // into a SysVul by FixedAllLeak.
                    tmp_vo.StateDesc = string.Format("正在下载 {0}%", System.Convert.ToInt32(System.Convert.ToDouble(state.param1) / System.Convert.ToDouble(((tmp_vo.Tag as SysVul).nPatchSize)) * 100).ToString());
                    break;
                case eVulFixStateType.EVulfix_DownloadEnd:
                    tmp_vo.StateDesc = "下载完成";
                    // Each end or error event adds one step. A patch that downloads and installs
                    // adds 2, so 3 such patches reach the maximum of 6.
                    FixedInfo.ProgressValue += 1;
                    break;
                // A download error still counts one progress step. Removing the ID keeps the patch
                // out of FixedCount and out of the move to InstalledLeak.
                case eVulFixStateType.EVulfix_DownloadError:
                    tmp_vo.StateDesc = "下载失败";
                    FixedInfo.ProgressValue += 1;
                    if (FixedInfo.FixedIds.Contains(state.kbid))
                    {
                        FixedInfo.FixedIds.Remove(state.kbid);
                    }
                    FixedInfo.FixFailedCount += 1;
                    break;
                case eVulFixStateType.EVulfix_InstallBegin:
                    tmp_vo.StateDesc = "正在修复";
                    break;
                case eVulFixStateType.EVulfix_InstallEnd:
                    tmp_vo.StateDesc = "修复完成";
                    FixedInfo.ProgressValue += 1;
                    break;
                case eVulFixStateType.EVulfix_InstallError:
                    tmp_vo.StateDesc = "修复失败";
                    FixedInfo.ProgressValue += 1;
                    if (FixedInfo.FixedIds.Contains(state.kbid))
                    {
                        FixedInfo.FixedIds.Remove(state.kbid);
                    }
                    FixedInfo.FixFailedCount += 1;
                    break;
                case eVulFixStateType.EVulfix_InstallBeginUser:
                    // InstallBeginUser leaves the item unchanged.
                    break;
            }
        }
        /// <summary>
        /// 系统补丁修复后操作
        /// </summary>
        /// <param name="ecr"></param>
        /// <param name="user_param"></param>
        void tmp_vulfix_repairVuls_end(ECR ecr, object user_param)
        {
            // Lowers the mask that CancelFixedLeak raises. This runs after every patch, not only
            // the last.
            if (base.ShowMask)
            {
                base.ShowMask = false;
            }
            if ((bool)ecr == false)
            {
                // The failed patch's Fixed copy shows the failure text. FixFailedCount rises only
                // when the ID was still in FixedIds, so a patch whose progress already reported an
                // error is not counted twice. Example: an InstallError followed by a failed end
                // gives FixFailedCount 1.
                tmp_setv_valfix_msg(user_param);
                if (user_param is uint && FixedInfo.FixedIds.Remove((uint)user_param))
                {
                    FixedInfo.FixFailedCount += 1;
                }
            }
            // Patches are repaired one at a time: each repairVuls_end starts the next queued ID.
            // Once CancelFixedLeak sets UIState to 2, the chain stops after the current patch and
            // drops to the summary below.
            if (FixedInfo.StayFixedIds.Count > 0 && UIState == 0)
            {
                repairVuls_async();
                return;
            }
            // The bar is forced to full here because a cancelled run, or a patch that reported no
            // progress, would otherwise leave it short of the maximum.
            FixedInfo.ProgressValue = FixedInfo.ProgressMaxValue;
            // The continue-or-finish decision above runs on the callback thread. The list moves
            // below run on the dispatcher.
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                // FixedCount is the number of IDs that reported progress and no error. Example: 3
                // queued with one download error leaves 2 in FixedIds, so FixedCount is 2 and
                // FixFailedCount is 1.
                FixedInfo.FixedCount = FixedInfo.FixedIds.Count;
                if (FixedInfo.FixedIds.Count > 0)
                {
                    LeakVO tmp_vo = null;
                    // Walking the list backwards keeps the indexes valid while items are removed.
                    // Each fixed item is rebuilt as an installed entry dated today and moved to
                    // InstalledLeak.
                    for (int i = HighRiskLeak.Items.Count - 1; i >= 0; i--)
                    {
                        if (FixedInfo.FixedIds.Contains(HighRiskLeak.Items[i].nID))
                        {
                            // Live items were built by Convert(SysVul), so their Tag holds the
                            // SysVul that ConvertInstallVal reads.
                            tmp_vo = ConvertInstallVal(HighRiskLeak.Items[i].Tag as SysVul);
                            HighRiskLeak.Items.RemoveAt(i);
                        }
                        // tmp_vo is set only when the current index matched and is reset after
                        // each add, so every fixed item is added to InstalledLeak once.
                        if (tmp_vo != null)
                        {
                            InstalledLeak.Items.Add(tmp_vo);
                            InstalledLeak.ResetCount();
                            tmp_vo = null;
                        }
                    }
                    // Clears the variable again before the optional list is walked the same way.
                    tmp_vo = null;
                    for (int i = OptionalLeak.Items.Count - 1; i >= 0; i--)
                    {
                        if (FixedInfo.FixedIds.Contains(OptionalLeak.Items[i].nID))
                        {
                            tmp_vo = ConvertInstallVal(OptionalLeak.Items[i].Tag as SysVul);
                            OptionalLeak.Items.RemoveAt(i);
                        }
                        if (tmp_vo != null)
                        {
                            InstalledLeak.Items.Add(tmp_vo);
                            InstalledLeak.ResetCount();
                            tmp_vo = null;
                        }
                    }

                }
                // After a run, the high-risk list goes back to all checked and expanded, and the
                // optional list goes back to unchecked and collapsed, matching the defaults set in
                // Convert.
                HighRiskLeak.IsExpand = true;
                HighRiskLeak.IsAllChecked = true;
                HighRiskLeak.Items.ToList().ForEach(A =>
                {
                    A.IsChecked = true;
                });
                HighRiskLeak.ResetCount();
                OptionalLeak.IsExpand = false;
                OptionalLeak.IsAllChecked = false;
                OptionalLeak.Items.ToList().ForEach(A =>
                {
                    A.IsChecked = false;
                });
                OptionalLeak.ResetCount();
                SetSubLeakCount();
                SetLeakCount();
                // A value of 2 means the operator cancelled, so it is kept; only a run that was
                // not cancelled is marked finished (1).
                if (UIState == 0)
                {
                    UIState = 1;
                }
                State = 2;

            }));
        }
        /// <summary>
        /// Takes the nID passed as user_param to call_repairVuls_async and marks its Fixed copy as
        /// failed.
        /// </summary>
        private void tmp_setv_valfix_msg(object param)
        {
            if (param == null || string.IsNullOrEmpty(param.ToString()))
            {
                return;
            }
            string tmp_param = param.ToString();
            if (string.IsNullOrEmpty(tmp_param))
            {
                return;
            }
            uint nID = 0;
            if (!uint.TryParse(tmp_param, out nID))
            {
                return;
            }
            // Anything that does not parse as a uint, or an ID missing from the Fixed copies,
            // leaves every item unchanged.
            LeakVO tmp_vo = GetLeakVOExt(nID);
            if (tmp_vo == null)
            {
                return;
            }
            tmp_vo.StateDesc = "修复失败";
        }
        private void CancelFixedLeak()
        {
            // Cancelling only sets UIState to 2. The patch already being repaired still completes,
            // and the chain stops at its end callback.
            if (RenteVan.Mvvm.MessageBox.Show("服务器系统漏洞正在修复中，是否确认需要取消？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            // The mask stays up until the current patch's end callback lowers it.
            base.ShowMask = true;
            UIState = 2;
        }
        /// <summary>
        /// 获取服务器当前状态
        /// </summary>
        /// <param name="callBack"></param>
        private void getCurrentState(Action<eVulEngineState> callBack)
        {
            // If the engine reports an error or no state, the callback still runs on the
            // dispatcher, but with ENUM_NO_RUNNING. Callers treat that as "rescan needed".
            eVulEngineState tmp_result_state = eVulEngineState.ENUM_NO_RUNNING;
            Vulfix vul = new Vulfix();
            // tmp_result_state is shared by the two lambdas: the state callback writes it, and the
            // end callback hands it to callBack.
            vul.getCurrentState += new getCurrentState_delegate((state, repairedVuls, repairedVulsState, reserve, reserve1, ec, user_param) =>
            {
                if ((bool)ec == false || state == null)
                {
                    return;
                }
                tmp_result_state = (eVulEngineState)(int)state.engineState;

            });
            vul.getCurrentState_end += new getCurrentState_end_delegate((ec, user_param) =>
            {
                // callBack runs on the dispatcher, so callers touch bound lists and show message
                // boxes from there.
                base.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (callBack != null)
                    {
                        callBack(tmp_result_state);
                    }
                }));

            });
            vul.call_getCurrentState_async(base.hids, null);
        }
        /// <summary>
        /// 显示漏洞补丁详情
        /// </summary>
        /// <param name="obj"></param>
        private void ShowItemDetail(object obj)
        {
            // A parameter that is not a LeakVO gives the detail view a null DataContext.
            LeakDetailUI tmp_ui = new LeakDetailUI();
            tmp_ui.DataContext = obj as LeakVO;
            DialogHelper.ShowDialog(null, tmp_ui, null);
        }

        private void ResetServer()
        {
            if (tmp_filter_vm == null)
            {
                return;
            }
            // Unlike the other prompts in this class, this one is given the window found from
            // ViewSource.
            if (RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "您是否确定需要重启服务器？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            base.ShowMask = true;
            // ShowMask is lowered as soon as ResetSystem reports back, whatever the result.
            tmp_filter_vm.ResetSystem((tmp_flag) =>
            {
                base.ShowMask = false;
                // The client restart prompt runs only for a successful reset when the main window
                // type is 1.
                if (!tmp_flag.Result || CommonResource.MainWindowType != 1)
                {
                    return;
                }
                PublicResource.RunClient("服务器正在重启中，需要断开连接并重新登录。");
            });
        }
        /// <summary>
        /// The parameter picks the list: "0" copies HighRiskLeak's header check onto every item,
        /// and "1" does the same for OptionalLeak. Values other than "0", "1" and "2" change
        /// nothing.
        /// </summary>
        private void CheckAllItem(object param)
        {
            if (param == null)
            {
                return;
            }
            if (param.ToString() == "0")
            {
                // A null (indeterminate) header state leaves the item checks unchanged. "2" only
                // recounts after a single item's check changed.
                if (HighRiskLeak.IsAllChecked == null)
                {
                    return;
                }
                foreach (LeakVO tmp_vo in HighRiskLeak.Items)
                {
                    tmp_vo.IsChecked = HighRiskLeak.IsAllChecked.Value;
                }
                HighRiskLeak.ResetCount();
            }
            else if (param.ToString() == "1")
            {
                if (OptionalLeak.IsAllChecked == null)
                {
                    return;
                }
                foreach (LeakVO tmp_vo in OptionalLeak.Items)
                {
                    tmp_vo.IsChecked = OptionalLeak.IsAllChecked.Value;
                }
                OptionalLeak.ResetCount();
            }
            else if (param.ToString() == "2")
            {
                HighRiskLeak.ResetCount();
                OptionalLeak.ResetCount();
            }
        }
        /// <summary>
        /// 打开指定网页
        /// </summary>
        /// <param name="obj"></param>
        private void NgvateWebPage(object obj)
        {
            // Null or empty text is dropped. Any other text goes to PublicResource.OpenBrower
            // unchanged.
            if (obj == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(obj.ToString()))
            {
                return;
            }
            PublicResource.OpenBrower(obj.ToString());
        }
        /// <summary>
        /// 打开漏洞补丁管理窗口
        /// </summary>
        /// <param name="obj"></param>
        private void OpenLeakManage(object obj)
        {
            // Checks on ignored items are cleared before the window opens. CancelIgnoreItem acts
            // on checked IgnoreLeak items, so it starts with none selected.
            foreach (LeakVO tmp_vo in IgnoreLeak.Items)
            {
                tmp_vo.IsChecked = false;
            }
            // A missing or non-numeric parameter opens the management window on tab 0.
            int tmp_index = 0;
            if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
            {
                if (!int.TryParse(obj.ToString(), out tmp_index))
                {
                    tmp_index = 0;
                }
            }
            LeakManageUI tmp_ui = new LeakManageUI();
            tmp_ui.ControlIndex = tmp_index;
            DialogHelper.ShowDialog(tmp_ui);
        }
        /// <summary>
        /// 统一添加忽略补丁子项
        /// </summary>
        /// <param name="tmp_leakVO"></param>
        private void AddIgnoreItem(LeakVO tmp_leakVO)
        {
            // Items enter IgnoreLeak unchecked, so CancelIgnoreItem does not restore them until
            // the operator checks them again.
            if (tmp_leakVO == null)
            {
                return;
            }
            tmp_leakVO.IsChecked = false;
            IgnoreLeak.Items.Add(tmp_leakVO);
            IgnoreLeak.ResetCount();
            SetLeakCount();
        }
        /// <summary>
        /// 重新扫描服务器漏洞
        /// </summary>
        private void ResetScanServerLeak()
        {
            // Cancel leaves the lists as they are. OK clears them all and starts a full new scan
            // through BeginScan.
            if (RenteVan.Mvvm.MessageBox.Show("服务器漏洞信息异常，需要重新扫描，是否立即进行扫描？", "", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            BeginScan();
        }
        /// <summary>
        /// Headings come from each list's item count, so 12 installed items give "已安装(12个)".
        /// ExpiredLeak and the two scan lists get no heading here.
        /// </summary>
        private void SetLeakCount()
        {
            InstalledLeak.ResetCount();
            InstalledLeak.Desc = string.Format("已安装({0}个)", InstalledLeak.Items.Count);
            IgnoreLeak.ResetCount();
            IgnoreLeak.Desc = string.Format("已忽略({0}个)", IgnoreLeak.Items.Count);
            TimeroutLeak.ResetCount();
            TimeroutLeak.Desc = string.Format("已过期({0}个)", TimeroutLeak.Items.Count);
        }
        /// <summary>
        /// Used after the high-risk or optional lists change. It leaves the other lists' headings
        /// to SetLeakCount.
        /// </summary>
        private void SetSubLeakCount()
        {
            HighRiskLeak.ResetCount();
            OptionalLeak.ResetCount();
        }
        /// <summary>
        /// 转换补丁实体
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        private LeakVO Convert(SysVul para)
        {
            // Builds a scan-list row from an engine record. The ID, name, dates, size, warn level
            // and check state all come from the SysVul.
            LeakVO tmp_vo = new LeakVO();
            tmp_vo.nID = para.nID;
            // The key is "KB" plus the numeric ID, e.g. 2871997 gives "KB2871997". It is appended
            // to the name only when the name does not already contain it.
            tmp_vo.Key = "KB" + para.nID;
            if (para.strName.IndexOf(tmp_vo.Key) == -1)
            {
                tmp_vo.Name = string.Format("{0}({1})", para.strName, tmp_vo.Key);
            }
            else
            {
                tmp_vo.Name = para.strName;
            }
            tmp_vo.Desc = para.strDescription;
            // LeakTime keeps the padded text for display. LeakTimeEx parses that text into a
            // DateTime for sorting and queue order.
            tmp_vo.LeakTime = ConvertDT(para.strPubdate);
            tmp_vo.LeakTimeEx = ConvertDTEx(tmp_vo.LeakTime);
            // Every row starts with the pending-download text. The repair progress callbacks
            // overwrite it on the Fixed copies.
            tmp_vo.StateDesc = "待下载";
            // Sizes use 1024 steps with two decimals, e.g. 1572864 bytes becomes 1.5 MB.
            if (para.nPatchSize < 1024)
            {
                tmp_vo.Size = para.nPatchSize.ToString() + " Byte";
            }
            else if (para.nPatchSize < 1024 * 1024)
            {
                // Example: exactly 1024 bytes is not below 1024, so it falls in this branch with
                // 1024 / 1024.0 = 1.0.
                tmp_vo.Size = PublicResource.SubDouble(para.nPatchSize / 1024.0, 2).ToString() + " KB";
            }
            else if (para.nPatchSize < 1024 * 1024 * 1024)
            {
                tmp_vo.Size = PublicResource.SubDouble(para.nPatchSize / 1024.0 / 1024.0, 2).ToString() + " MB";
            }
            else
            {
                tmp_vo.Size = PublicResource.SubDouble(para.nPatchSize / 1024.0 / 1024 / 1024, 2).ToString() + " GB";
            }
            // Warn levels 0 to 5 map to fixed labels. Any other value reads as unknown but still
            // counts as checked below.
            switch (para.nWarnLevel)
            {
                case 0:
                    tmp_vo.WarnLevel = "可选";
                    break;
                case 1:
                    tmp_vo.WarnLevel = "低";
                    break;
                case 2:
                    tmp_vo.WarnLevel = "中";
                    break;
                case 3:
                    tmp_vo.WarnLevel = "高";
                    break;
                case 4:
                    tmp_vo.WarnLevel = "严重";
                    break;
                case 5:
                    tmp_vo.WarnLevel = "紧急";
                    break;
                default:
                    tmp_vo.WarnLevel = "未知";
                    break;
            }
            // Only warn level 0 ("optional") starts unchecked. This is the split that decides the
            // high-risk versus optional list.
            tmp_vo.IsChecked = para.nWarnLevel == 0 ? false : true;
            // Tag keeps the SysVul itself. The repair progress reads nPatchSize from it, and the
            // summary hands it to ConvertInstallVal.
            tmp_vo.Tag = para;
            return tmp_vo;
        }
        /// <summary>
        /// 转换已安装补丁实体
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        private LeakVO Convert(InstalledVul para)
        {
            // Installed rows carry only the ID, key, name, install date and Tag. LeakTimeEx, size
            // and warn level are not set here.
            LeakVO tmp_vo = new LeakVO();
            tmp_vo.nID = para.nID;
            tmp_vo.Key = "KB" + para.nID;
            if (para.strName.IndexOf(tmp_vo.Key) == -1)
            {
                tmp_vo.Name = string.Format("{0}({1})", para.strName, tmp_vo.Key);
            }
            else
            {
                tmp_vo.Name = para.strName;
            }
            tmp_vo.LeakTime = ConvertDT(para.strInstallDate);
            tmp_vo.Tag = para;
            return tmp_vo;
        }
        /// <summary>
        /// Rebuilds a fixed patch as an InstalledVul stamped with today's date in yyyy-MM-dd form,
        /// so it looks like the rows from getInstalledVuls. The web page is carried only inside
        /// Tag.
        /// </summary>
        private LeakVO ConvertInstallVal(SysVul para)
        {
            InstalledVul tmpPara = new InstalledVul();
            tmpPara.nID = para.nID;
            tmpPara.strName = para.strName;
            tmpPara.strWebPage = para.strWebPage;
            tmpPara.strInstallDate = DateTime.Now.ToString("yyyy-MM-dd");
            return Convert(tmpPara);
        }
        /// <summary>
        /// 转换已经过期的补丁实体
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        private LeakVO Convert(ReplacedVul para)
        {
            // The row's ID and key come from nKBID, so later lookups by nID match the replaced
            // patch, not the one that replaces it.
            LeakVO tmp_vo = new LeakVO();
            tmp_vo.nID = para.nKBID;
            tmp_vo.Key = "KB" + para.nKBID;
            // Replaced patches are identified by nKBID but displayed under the superseding nKBID2.
            tmp_vo.Name = string.Format("KB{0}", para.nKBID2);
            // Only the padded date text is set. LeakTimeEx stays at its default for replaced rows.
            tmp_vo.LeakTime = ConvertDT(para.strPubdate);
            tmp_vo.Tag = para;
            return tmp_vo;
        }
        /// <summary>
        /// Zero-pads each part of a three-part dash date, e.g. "2014-3-7" becomes "2014-03-07".
        /// Other shapes are returned with spaces removed, and null or empty is returned unchanged.
        /// </summary>
        private string ConvertDT(string tmp_data)
        {
            if (string.IsNullOrEmpty(tmp_data))
            {
                return tmp_data;
            }
            // Empty parts from doubled dashes are dropped, so "2014--3-7" also splits into three
            // parts and becomes "2014-03-07".
            tmp_data = tmp_data.Replace(" ", "");
            string[] tmp_str = tmp_data.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            if (tmp_str.Length != 3)
            {
                return tmp_data;
            }
            // Only parts shorter than two characters get a single zero, so "5" becomes "05" and
            // "14" stays "14".
            for (int i = tmp_str.Length - 1; i >= 0; i--)
            {
                if (tmp_str[i].Length < 2)
                {
                    tmp_str[i] = "0" + tmp_str[i];
                }
            }
            tmp_data = string.Join("-", tmp_str);
            return tmp_data;
        }
        /// <summary>
        /// Any missing, malformed or out-of-range date falls back to now, so such patches sort as
        /// the newest.
        /// </summary>
        private DateTime ConvertDTEx(string tmp_data)
        {
            // Unlike ConvertDT, empty input does not pass through. It becomes the current time.
            if (string.IsNullOrEmpty(tmp_data))
            {
                return DateTime.Now;
            }
            tmp_data = tmp_data.Replace(" ", "");
            string[] tmp_str = tmp_data.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            if (tmp_str.Length != 3)
            {
                return DateTime.Now;
            }
            try
            {
                // Example: "2014-03-07" gives 7 March 2014. "2014-02-30" makes the DateTime
                // constructor throw, so the current time is returned.
                DateTime dt = new DateTime(System.Convert.ToInt32(tmp_str[0]), System.Convert.ToInt32(tmp_str[1]), System.Convert.ToInt32(tmp_str[2]));
                return dt;
            }
            catch (Exception)
            {
                return DateTime.Now;
            }
        }
        /// <summary>
        /// Searches only the Fixed* copies, so it is valid only after FixedAllLeak has created
        /// them. It returns null when the ID is in neither.
        /// </summary>
        private LeakVO GetLeakVOExt(uint nID)
        {
            LeakVO tmp_vo = FixedHighRiskLeak.Items.Where(A => A.nID == nID).FirstOrDefault();
            if (tmp_vo != null)
            {
                return tmp_vo;
            }
            tmp_vo = FixedOptionalLeak.Items.Where(A => A.nID == nID).FirstOrDefault();
            return tmp_vo;
        }

        /// <summary>
        /// Clears and detaches every collection so bound views release the items before base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (HighRiskLeak != null)
            {
                if (HighRiskLeak.Items != null)
                {
                    HighRiskLeak.Items.Clear();
                    HighRiskLeak.Items = null;
                }
                HighRiskLeak = null;
            }
            if (FixedHighRiskLeak != null)
            {
                if (FixedHighRiskLeak.Items != null)
                {
                    FixedHighRiskLeak.Items.Clear();
                    FixedHighRiskLeak.Items = null;
                }
                FixedHighRiskLeak = null;
            }

            if (OptionalLeak != null)
            {
                if (OptionalLeak.Items != null)
                {
                    OptionalLeak.Items.Clear();
                    OptionalLeak.Items = null;
                }
                OptionalLeak = null;
            }
            if (FixedOptionalLeak != null)
            {
                if (FixedOptionalLeak.Items != null)
                {
                    FixedOptionalLeak.Items.Clear();
                    FixedOptionalLeak.Items = null;
                }
                FixedOptionalLeak = null;
            }
            if (InstalledLeak != null)
            {
                if (InstalledLeak.Items != null)
                {
                    InstalledLeak.Items.Clear();
                    InstalledLeak.Items = null;
                }
                InstalledLeak = null;
            }
            if (IgnoreLeak != null)
            {
                if (IgnoreLeak.Items != null)
                {
                    IgnoreLeak.Items.Clear();
                    IgnoreLeak.Items = null;
                }
                IgnoreLeak = null;
            }
            if (TimeroutLeak != null)
            {
                if (TimeroutLeak.Items != null)
                {
                    TimeroutLeak.Items.Clear();
                    TimeroutLeak.Items = null;
                }
                TimeroutLeak = null;
            }
            if (ExpiredLeak != null)
            {
                if (ExpiredLeak.Items != null)
                {
                    ExpiredLeak.Items.Clear();
                    ExpiredLeak.Items = null;
                }
                ExpiredLeak = null;
            }
            if (FixedInfo != null)
            {
                if (FixedInfo.FixedIds != null)
                {
                    FixedInfo.FixedIds.Clear();
                    FixedInfo.FixedIds = null;
                }
                if (FixedInfo.StayFixedIds != null)
                {
                    FixedInfo.StayFixedIds.Clear();
                    FixedInfo.StayFixedIds = null;
                }
                FixedInfo = null;
            }
            base.Dispose(disposing);
        }
    }
}
