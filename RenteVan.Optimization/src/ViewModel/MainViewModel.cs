/*
 * Drives a system-optimization dialog. A scan is a chain of asynchronous remote calls: it fetches
 * the item count, then lists other settings, services and registry items in turn. Each listing
 * callback posts its work to the dispatcher, where AddItem files every item into one of three
 * places by its optimize_operate value: pending under a tree root, the opted list, or the ignored
 * list. Per-item commands and the one-click optimize send item ids to the server and, on success,
 * move items out of the tree with AddIgnoreItem or AddOptedItem, while the two settings dialogs
 * move items back with AddOptionItem. TreeSource and OptInfo hold all the shared state, and State
 * reports progress to the view through OnUIStateChange.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RenteVan.Controls;

namespace RenteVan.Optimization.ViewModel
{
    using JRpc = JRpc.Optimize_Option;

    /// <summary>
    /// 功能定义引导操作类
    /// </summary>
    public class MainViewModel : RenteVan.Mvvm.DialogViewModel
    {
        /// <summary>
        /// Created in the constructor from ServerKey. Its Opt_System entry's FuncDesc supplies the
        /// header text that is shown at start and restored after every scan and optimization run.
        /// </summary>
        private RenteVan.Mvvm.FuncMeunViewModel tmp_meun_vm = null;
        /// <summary>
        /// Handlers receive the boxed State value as sender rather than this view model, so they
        /// must cast sender to int.
        /// </summary>
        public event EventHandler OnUIStateChange;

        private OptimizationState optInfo;
        /// <summary>
        /// 上面进度条显示信息
        /// </summary>
        public OptimizationState OptInfo
        {
            get { return optInfo; }
            set
            {
                // The change notification fires only when a different instance is assigned.
                // Assigning the same object again raises nothing.
                if (optInfo != value)
                {
                    optInfo = value;
                    RaisePropertyChanged("OptInfo");
                }
            }
        }

        private ObservableCollection<SystemOptimizeItem> treeSource;
        /// <summary>
        /// 树绑定
        /// </summary>
        public ObservableCollection<SystemOptimizeItem> TreeSource
        {
            get { return treeSource; }
            set
            {
                // As with OptInfo, only a new collection instance raises TreeSource change
                // notification. Adding to or removing from the current one relies on the
                // collection's own events.
                if (treeSource != value)
                {
                    treeSource = value;
                    RaisePropertyChanged("TreeSource");
                }
            }
        }

        private int _State = 0;
        /// <summary>
        /// 0：全部展示，当点击全面体检后  全部隐藏  只展示 1
        /// 1：正在进行系统自检
        /// 2：正在系系统优化
        /// </summary>
        public int State
        {
            get { return _State; }
            set
            {
                // The value is stored and the event queued on every set, even when the value is
                // unchanged.
                _State = value;
                if (OnUIStateChange != null)
                {                    
                    // The handler runs later on the dispatcher and reads _State at that moment,
                    // not at set time. If State is set to 1 and then 2 before the queue drains,
                    // both queued calls may report 2.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.OnUIStateChange(this._State
                           , new EventArgs());
                    }));
                }
            }
        }

        /// <summary>
        /// 体检命令，开始进行系统优化检查
        /// </summary>
        public RelayCommand InspectionCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 优化命令 开始进行系统优化
        /// </summary>
        public RelayCommand OptAllCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 忽略项命令
        /// </summary>
        public RelayCommand<Object> IgnoreItemCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 优化项命令
        /// </summary>
        public RelayCommand<Object> OptimizaItemCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 忽略设置命令
        /// </summary>
        public RelayCommand IgnoreCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 已修复命令
        /// </summary>
        public RelayCommand FixedCommand
        {
            get;
            private set;
        }

        #region 构造函数

        public MainViewModel()
        {
            // Both constructors share one initialization path. The parameterless one passes a null
            // machine id.
            MainViewModelEx(null);
        }
        public MainViewModel(string machineId)
        {
            MainViewModelEx(machineId);
        }
        private void MainViewModelEx(string machineId)
        {
            // This must run first: the next line reads ServerKey to build the menu view model.
            OnSetMachine(machineId);
            //加载菜单功能
            this.tmp_meun_vm = RenteVan.Mvvm.FuncMeunViewModel.CreateInstance(ServerKey);
            InspectionCommand = new RelayCommand(ExecInspection);
            IgnoreCommand = new RelayCommand(IgnoreSettingForm);
            IgnoreItemCommand = new RelayCommand<Object>(IgnoreItem);
            OptimizaItemCommand = new RelayCommand<Object>(OptimizaItem);
            FixedCommand = new RelayCommand(OptedSettingForm);
            OptAllCommand = new RelayCommand(OptimizeAll);
            OptInfo = new OptimizationState();
            // The header text comes from the Opt_System menu entry, so the menu view model must
            // exist before this line.
            OptInfo.ShowMsg = this.tmp_meun_vm.GetMeun(RenteVan.Mvvm.FunctionType.Opt_System).FuncDesc;
            TreeSource = new ObservableCollection<SystemOptimizeItem>();
            // CreateInitSource assigns a fresh collection again, replacing the one created on the
            // line above.
            CreateInitSource();
        }
        /// <summary>
        /// 创建初始化数据源
        /// </summary>
        private void CreateInitSource()
        {
            // Builds exactly two roots, the settings root and then the services root. Every later
            // lookup finds a root by SysType with FirstOrDefault, so these two must exist.
            // Registry items have no root of their own and are filed under the settings root.
            TreeSource = new ObservableCollection<SystemOptimizeItem>();
            var initItem = new SystemOptimizeItem()
            {
                IsExpanded = true,
                SysType = SystemOptimizeType.SystemOptimize_Option,
                Img = new BitmapImage(new Uri("/RenteVan;component/Image/OptimizationPage/setting.png", UriKind.Relative)),
                DisplayName = "系统设置优化",
                Desc = "通过对操作系统自身的配置项进行合理设置，提升系统的安全性及抗攻击能力",
                SubItems = new ObservableCollection<SystemOptimizeItem>()
            };
            TreeSource.Add(initItem);

            initItem = new SystemOptimizeItem()
            {
                IsExpanded = true,
                SysType = SystemOptimizeType.SystemOptimize_Service,
                Img = new BitmapImage(new Uri("/RenteVan;component/Image/OptimizationPage/service.png", UriKind.Relative)),
                DisplayName = "系统服务优化",
                Desc = "通过禁止操作系统当中无用的服务，降低资源占用，提升系统的安全性",
                SubItems = new ObservableCollection<SystemOptimizeItem>()
            };
            TreeSource.Add(initItem);
        }
        /// <summary>
        /// 忽略设置
        /// </summary>
        private void IgnoreSettingForm()
        {
            // The dialog receives the ignored items and their count as collected by the last scan.
            IgnoreSettingVM vm = new IgnoreSettingVM(base.ServerKey);
            vm.ItemSource = OptInfo.IgnoreSource;
            vm.Count = OptInfo.IgnoreCount;
            // The dialog reports ids as a List<UInt32> in sender. A null, differently typed or
            // empty sender does nothing. Each id becomes a decimal string to match Key, and
            // AddOptionItem returns the matches to the pending tree.
            vm.OnItemSourceChanged += new EventHandler((object sender, EventArgs e) =>
             {
                 if (sender == null) { return; }
                 var L = sender as List<UInt32>;
                 if (L == null || L.Count == 0) { return; }
                 AddOptionItem(L.Select(A => A.ToString()).ToList());
             });
            IgnoreSetting dialog = new IgnoreSetting();
            RenteVan.Mvvm.DialogHelper.ShowDialog(dialog, vm);
        }
        /// <summary>
        /// 已优化设置
        /// </summary>
        private void OptedSettingForm()
        {
            // This mirrors IgnoreSettingForm for already-optimized items. The ids the dialog
            // reports are likewise moved back to the pending tree.
            OptedSettingVM vm = new OptedSettingVM(base.ServerKey);
            vm.ItemSource = OptInfo.OptedSource;
            vm.Count = OptInfo.OptedCount;
            vm.OnItemSourceChanged += new EventHandler((object sender, EventArgs e) =>
            {
                if (sender == null) { return; }
                var L = sender as List<UInt32>;
                if (L == null || L.Count == 0) { return; }
                AddOptionItem(L.Select(A => A.ToString()).ToList());
            });
            OptedSetting dialog = new OptedSetting();
            RenteVan.Mvvm.DialogHelper.ShowDialog(dialog, vm);
        }

        protected override void Dispose(bool disposing)
        {
            // Clears and releases the tree and both side collections before base disposal. A
            // second Dispose finds them null and skips them.
            if (TreeSource != null) { TreeSource.Clear(); TreeSource = null; }
            if (OptInfo != null)
            {
                if (OptInfo.IgnoreSource != null) { OptInfo.IgnoreSource.Clear(); OptInfo.IgnoreSource = null; }
                if (OptInfo.OptedSource != null) { OptInfo.OptedSource.Clear(); OptInfo.OptedSource = null; }
                OptInfo = null;
            }
            base.Dispose(disposing);
        }
        #endregion
        #region 扫描
        /// <summary>
        /// 执行检查
        /// </summary>
        private void ExecInspection()
        {
            // Resets every counter and replaces both side collections before any call starts. This
            // way items from an earlier scan cannot be counted twice.
            State = 1;//正在检查扫描中
            OptInfo.ScanCount = 0;
            OptInfo.QuesCount = 0;
            OptInfo.ProgressValue = 0;
            OptInfo.ShowMsg = "正在进行检查，请稍候...";
            OptInfo.ShowMsg2 = "正在获取扫描项总数";
            OptInfo.OptedCount = 0;
            OptInfo.OptedSource = new ObservableCollection<SystemOptimizeItem>();
            OptInfo.IgnoreCount = 0;
            OptInfo.IgnoreSource = new ObservableCollection<SystemOptimizeItem>();
            // Each root's State serves as its pending-item count, so it is zeroed together with
            // its SubItems.
            this.TreeSource.ToList().ForEach(A =>
           {
               A.SubItems.Clear();
               A.State = 0;
               A.IsExpanded = true;
           });
            // Only the count is fetched here. Its end callback starts the listing chain, which
            // then continues through services and registry, each step launched from the previous
            // step's end callback.
            var opt_opt = new JRpc.Optimize_Option();
            opt_opt.get_optimize_num += sys_opt_get_optimize_num;
            opt_opt.get_optimize_num_end += sys_opt_get_optimize_num_end;
            opt_opt.call_get_optimize_num_async(hids, null);
        }
        /// <summary>
        /// Sets the progress maximum to the total that will be listed. The listing callbacks then
        /// advance ProgressValue by one per item.
        /// </summary>
        private void sys_opt_get_optimize_num(UInt32 optimize_num, ECR ec, object user_param)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                OptInfo.ProgressMaxValue = optimize_num;
            }));
        }
        /// <summary>
        /// ec is not inspected here. Listing begins whatever the count call returned.
        /// </summary>
        private void sys_opt_get_optimize_num_end(ECR ec, object user_param)
        {
            sys_opt_call_ls();
        }
        /// <summary>
        /// 添加扫描出来的项到数据源中
        /// </summary>
        /// <param name="item"></param>
        private void AddItem(SystemOptimizeType type, JRpc.SystemOptimize_Item item)
        {
            // ScanCount grows for every item, whichever list it lands in.
            OptInfo.ScanCount += 1;
            // DisplayName is desc followed by the name in parentheses when one is given. For
            // example, desc "A" with name "b" gives "A(b)", and an empty name gives just "A".
            var scanItem = new SystemOptimizeItem()
            {
                Key = item.id.ToString(),
                SysType = type,
                Tag = item,
                DisplayName = item.desc + (String.IsNullOrEmpty(item.name) ? "" : "(" + item.name + ")"),
                optimize_operate = item.optimize_operate
            };
            // optimize_operate is cast through Int32 to OptType. Values other than Opt, Fixed and
            // Ingore are still counted in ScanCount but stored nowhere.
            switch ((OptType)(Int32)item.optimize_operate)
            {
                case OptType.Opt:
                    {
                        SystemOptimizeItem opt = null;
                        // Only services go under the services root. Both settings and registry
                        // items take the else branch into the settings root.
                        if (type == SystemOptimizeType.SystemOptimize_Service)
                        {
                            opt = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Service).FirstOrDefault();
                        }
                        else
                        {
                            opt = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Option).FirstOrDefault();
                        }
                        opt.SubItems.Add(scanItem);
                        // Root State is incremented as a running count of its pending items. Other
                        // methods recompute it from SubItems.Count instead.
                        opt.State += 1;
                        OptInfo.QuesCount += 1;
                    }
                    break;
                case OptType.Fixed: OptInfo.OptedSource.Add(scanItem); OptInfo.OptedCount += 1; break;
                case OptType.Ingore: OptInfo.IgnoreSource.Add(scanItem); OptInfo.IgnoreCount += 1; break;
            }
        }
        #endregion

        #region 优化操作
        #region 忽略
        /// <summary>
        /// 忽略选中项
        /// </summary>
        private void AddIgnoreItem(String key)
        {
            // Searches the roots from last to first and stops at the first root holding the key. A
            // key present in both roots is therefore removed only from the services root.
            for (int i = TreeSource.Count - 1; i >= 0; i--)
            {
                var L = TreeSource[i].SubItems;
                var item = L.Where(A => A.Key == key).FirstOrDefault();
                if (item != null)
                {
                    TreeSource[i].SubItems.Remove(item);
                    // Both counts are recomputed from the collections rather than decremented. For
                    // example, removing one of 3 pending settings leaves that root's State at 2
                    // and QuesCount equal to the sum over both roots.
                    TreeSource[i].State = TreeSource[i].SubItems.Count;
                    OptInfo.QuesCount = this.TreeSource.Sum(A => A.SubItems.Count);
                    // The item is marked ignored so that its stored operate value agrees with the
                    // list it now sits in.
                    item.optimize_operate = (uint)OptType.Ingore;
                    OptInfo.IgnoreSource.Add(item);
                    OptInfo.IgnoreCount = OptInfo.IgnoreSource.Count;
                    break;
                }
            }
        }       
        #endregion

        #region 设置已优化
        /// <summary>
        /// 添加优化项
        /// </summary>
        private void AddOptedItem(String key)
        {
            // Wraps the single key in a list so that per-item optimization and batch optimization
            // share one path.
            AddOptedItem(new List<String>() {key});
        }
        /// <summary>
        /// 添加优化项
        /// </summary>
        private void AddOptedItem(List<String> keys)
        {
            List<SystemOptimizeItem> L;            
            for (int i = TreeSource.Count - 1; i >= 0; i--)
            {
                var LItem= TreeSource[i].SubItems;
                // ToList takes a snapshot before the loop. Removing items from the
                // ObservableCollection while the LINQ query still enumerated it would throw an
                // InvalidOperationException.
                L = LItem.Where(A => keys.Contains(A.Key)).ToList();
                if (L != null && L.Count > 0)
                {
                    L.ForEach(A =>
                    {
                        TreeSource[i].SubItems.Remove(A);
                        // The root count and QuesCount are recomputed after each removal, so they
                        // are exact once the loop ends.
                        TreeSource[i].State = TreeSource[i].SubItems.Count;
                        OptInfo.QuesCount = this.TreeSource.Sum(U => U.SubItems.Count);
                        A.optimize_operate = (uint)OptType.Fixed;
                        OptInfo.OptedSource.Add(A);
                        OptInfo.OptedCount = OptInfo.OptedSource.Count;
                    });
                }
            }
        }
        /// <summary>
        /// 忽略设置列表操作
        /// </summary>
        /// <param name="keys"></param>
        private void AddOptionItem(List<String> keys)
        {
            // This is the reverse of AddIgnoreItem and AddOptedItem. Items whose keys match are
            // taken out of the opted and ignored lists, and both lists are snapshotted with ToList
            // before any removal.
            List<SystemOptimizeItem> L = OptInfo.OptedSource.Where(A => keys.Contains(A.Key)).ToList();
            if (L != null && L.Count > 0)
            {
                L.ForEach(A =>
                {
                    OptInfo.OptedSource.Remove(A);
                    OptInfo.OptedCount = OptInfo.OptedSource.Count;
                });
            }
            var L2 = OptInfo.IgnoreSource.Where(A => keys.Contains(A.Key)).ToList();
            if (L2 != null && L2.Count > 0)
            {
                L2.ForEach(A =>
                {
                    OptInfo.IgnoreSource.Remove(A);
                    OptInfo.IgnoreCount = OptInfo.IgnoreSource.Count;
                });
            }
            // Items found in both lists are combined. If neither list had a match, nothing
            // changes.
            var L3 = new List<SystemOptimizeItem>();
            L3.AddRange(L);
            L3.AddRange(L2);
            if (L3.Count == 0) { return; }
            L3.ForEach(U =>
            {
                // Each returned item is marked pending again. For example, a key "5" found in the
                // ignored list with SysType Service lowers IgnoreCount by one and goes back under
                // the services root, whose State becomes its new SubItems.Count.
                U.optimize_operate = (uint)OptType.Opt;
                SystemOptimizeItem opt = null;
                // Registry items return to the settings root, matching where AddItem originally
                // filed them.
                if (U.SysType == SystemOptimizeType.SystemOptimize_Service)
                {
                    opt = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Service).FirstOrDefault();
                }
                else
                {
                    opt = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Option).FirstOrDefault();
                }
                opt.SubItems.Add(U);
                opt.State = opt.SubItems.Count;
                OptInfo.QuesCount = this.TreeSource.Sum(A => A.SubItems.Count);
            });
        }
        #endregion
        #region 项操作
        /// <summary>
        /// 忽略项操作
        /// </summary>
        /// <param name="para"></param>
        private void IgnoreItem(Object para)
        {
            // The runtime type name must be exactly "SystemOptimizeItem", so any other object is
            // ignored.
            if (para == null || para.GetType().Name != "SystemOptimizeItem") { return; }
            JRpc.Optimize_Option SysOpt = new JRpc.Optimize_Option();
            SystemOptimizeItem item = para as SystemOptimizeItem;
            // Each SysType uses its own remote ignore call, but all three follow the same pattern.
            // The mask is shown before the call and hidden in the end callback. Only when ec
            // evaluates to true is the item moved to the ignored list, and that move is posted to
            // the dispatcher.
            if (item.SysType == SystemOptimizeType.SystemOptimize_Option)  //系统设置优化
            {
                ShowMask = true;
                SysOpt.ignore_other_end+=new JRpc.ignore_other_end_delegate((ECR ec, object user_param) =>
                {
                    // The mask is cleared on both success and failure. A failed call leaves the
                    // item pending in the tree.
                    ShowMask = false;
                    if (!ec)
                    {
                        return;
                    }
                    else 
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AddIgnoreItem(item.Key);
                        }));
                    }
                    
                });
                // The key is converted with Convert.ToInt32, as in the optimize calls.
                SysOpt.call_ignore_other_async(hids, new UInt32[1] { (UInt32)Convert.ToInt32(item.Key) }, true, null); 
                
            }
            else if (item.SysType == SystemOptimizeType.SystemOptimize_Service)//服务优化
            {
                ShowMask = true;
                SysOpt.ignore_service_end+=new JRpc.ignore_service_end_delegate((ECR ec, object user_param) =>
                {                     
                    ShowMask = false;
                    if (!ec)
                    {
                        return;
                    }
                    else 
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AddIgnoreItem(item.Key);
                        }));
                    }                   
                });
                // Same as the settings branch, but the service ignore call is used.
                SysOpt.call_ignore_service_async(hids, new UInt32[1] { (UInt32)Convert.ToInt32(item.Key) }, true, null);                
            }
            else if (item.SysType == SystemOptimizeType.SystemOptimize_Register)//注册表优化
            {
                ShowMask = true;
                SysOpt.ignore_reg_end+=new JRpc.ignore_reg_end_delegate((ECR ec, object user_param) =>
                 {
                     ShowMask = false;
                     if (!ec)
                     {
                         return;
                     }
                     else 
                     {
                         Dispatcher.BeginInvoke(new Action(() =>
                         {
                             AddIgnoreItem(item.Key);
                         }));
                     }
                 });
                // Same again, but with the registry ignore call.
                SysOpt.call_ignore_reg_async(hids, new UInt32[1] { (UInt32)Convert.ToInt32(item.Key) }, true, null);
            }
        }
        /// <summary>
        /// 优化项操作
        /// </summary>
        /// <param name="para"></param>
        private void OptimizaItem(Object para)
        {
            // Only null is rejected here. The item is then used through an as cast.
            if (para == null) { return; }
            var item = para as SystemOptimizeItem;
            var SysOpt = new JRpc.Optimize_Option();
            // The pattern matches IgnoreItem, except that on success AddOptedItem moves the item
            // into the opted list. The optimize calls take no boolean argument.
            if (item.SysType == SystemOptimizeType.SystemOptimize_Option)  //系统设置优化
            {
                ShowMask = true;
                SysOpt.optimize_other_end += new JRpc.optimize_other_end_delegate((ECR ec, object user_param) =>
                {
                    ShowMask = false;
                    if (!ec)
                    {
                        return;
                    }
                    else 
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AddOptedItem(item.Key);
                        }));
                    }
                });
                // As in IgnoreItem, the decimal Key is parsed to an int and cast to UInt32. For
                // example, "17" becomes 17u.
                SysOpt.call_optimize_other_async(hids, new UInt32[1] { (UInt32)(Convert.ToInt32(item.Key)) }, null);               
            }
            else if (item.SysType == SystemOptimizeType.SystemOptimize_Register) //注册表优化
            {
                ShowMask = true;
                SysOpt.optimize_reg_end += new JRpc.optimize_reg_end_delegate((ECR ec, object user_param) =>
                {
                    ShowMask = false;
                    if (!ec)
                    {
                        return;
                    }
                    else 
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AddOptedItem(item.Key);
                        }));
                    }
                });
                // The registry optimize call follows the same pattern as the settings branch.
                SysOpt.call_optimize_reg_async(hids, new UInt32[1] { (UInt32)Convert.ToInt32(item.Key) }, null);
            }
            else if (item.SysType == SystemOptimizeType.SystemOptimize_Service) //服务优化
            {
                ShowMask = true;                
                SysOpt.optimize_service_end += new JRpc.optimize_service_end_delegate((ECR ec, object user_param) =>
                 {
                     ShowMask = false;
                     if (!ec)
                     {
                         return;
                     }
                     else 
                     {
                         Dispatcher.BeginInvoke(new Action(() =>
                         {
                             AddOptedItem(item.Key);
                         }));
                     }
                 });
                // The services optimize call follows the same pattern.
                SysOpt.call_optimize_service_async(hids, new UInt32[1] { (UInt32)Convert.ToInt32(item.Key) }, null);
            }
        }
        #endregion
        #region 一键优化
        /// <summary>
        /// 一键优化
        /// </summary>
        private void OptimizeAll()
        {
            // Unlike a scan, the counters and side lists are kept. Only the progress and header
            // messages are reset before the three optimization stages run in turn.
            OptInfo.ShowMsg = "正在优化...";
            OptInfo.ShowMsg2 = String.Empty;
            // The maximum covers all pending items under both roots, including the registry items
            // filed under the settings root. For example, 4 settings, 2 registry and 3 services
            // give 9.
            OptInfo.ProgressMaxValue = this.TreeSource.Sum(A => A.SubItems.Count);
            OptInfo.ProgressValue = 0D;
            State = 1;
            OptOption();//优化开始
        }
        /// <summary>
        /// 优化系统设置类型
        /// </summary>
        private void OptOption()
        {
            // Only true settings are taken from the settings root. The registry items that share
            // this root are left for OptRegister.
            var lstOption = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Option).FirstOrDefault().SubItems.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Option).ToList();
            // With nothing to optimize, the end handler is called directly with ECR(0u), so the
            // chain still moves on to services.
            if (lstOption == null || lstOption.Count == 0) { opt_optimize_other_end(new ECR(0u), null); return; }
            var opt_opt = new JRpc.Optimize_Option();
            opt_opt.optimize_other += new JRpc.optimize_other_delegate(opt_optimize_other);
            opt_opt.optimize_other_end += new JRpc.optimize_other_end_delegate(opt_optimize_other_end);
            opt_opt.call_optimize_other_async(hids, lstOption.Select(A => (UInt32)Convert.ToInt32(A.Key)).ToArray(), null);
        }
        private void opt_optimize_other(UInt32[] oids, ECR ec, object user_param)
        {
            if (oids == null || oids.Length == 0) { return; }
            // Keys are compared as strings, so the returned ids are turned into decimal strings to
            // match Key, which AddItem set from item.id.ToString(). For example id 17 matches only
            // Key "17".
            // Matching, moving items and the progress update are all marshalled to the
            // dispatcher because TreeSource and OptInfo are bound to the UI.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only items in the settings root whose key is among the returned ids are moved.
                // For example, oids {3, 8} against pending keys "3" and "4" moves "3" alone and
                // adds 1 to ProgressValue.
                var lstItem = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Option).FirstOrDefault().SubItems
                    .Where(A => (int)A.SysType == (int)SystemOptimizeType.SystemOptimize_Option && oids.ToList().Select(U => U.ToString()).ToList().Contains(A.Key)).ToList();
                if (lstItem == null || lstItem.Count == 0) { return; }
                // The items are moved first. The loop then adds one progress step per moved item
                // and leaves ShowMsg2 naming the last one.
                AddOptedItem(lstItem.Select(A => A.Key).ToList());
                lstItem.ForEach(A =>
                {
                    OptInfo.ShowMsg2 = "正在优化：" + A.DisplayName;
                    OptInfo.ProgressValue += 1;
                });
            }));
        }
        /// <summary>
        /// ec is ignored. The services stage always follows the settings stage.
        /// </summary>
        private void opt_optimize_other_end(ECR ec, object user_param)
        {
            OptService();
        }
        /// <summary>
        /// 优化服务类型
        /// </summary>
        private void OptService()
        {
            // Every child of the services root is sent, with no SysType filter.
            var lst = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Service).FirstOrDefault().SubItems.ToList();
            // An empty services root skips straight to the registry stage.
            if (lst == null || lst.Count == 0) { sys_opt_asyn_optimize_service_end(new ECR(0u), null); return; }
            var opt_opt = new JRpc.Optimize_Option();
            opt_opt.optimize_service += new JRpc.optimize_service_delegate(sys_opt_asyn_optimize_service);
            opt_opt.optimize_service_end += new JRpc.optimize_service_end_delegate(sys_opt_asyn_optimize_service_end);
            opt_opt.call_optimize_service_async(hids, lst.Select(A => (UInt32)Convert.ToInt32(A.Key)).ToArray(), null);
        }
        private void sys_opt_asyn_optimize_service(UInt32[] oids, ECR ec, object user_param)
        {
            if (oids == null || oids.Length == 0) { return; }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Returned ids are matched as decimal strings against the services root only.
                var lstItem = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Service).FirstOrDefault().SubItems.ToList()
                    .Where(A => oids.ToList().Select(U => U.ToString()).ToList().Contains(A.Key)).ToList();
                if (lstItem == null || lstItem.Count == 0) { return; }
                AddOptedItem(lstItem.Select(A => A.Key).ToList());
                lstItem.ForEach(A =>
                {
                    OptInfo.ShowMsg2 = "正在优化：" + A.DisplayName;
                    OptInfo.ProgressValue += 1;
                });
            }));
        }
        /// <summary>
        /// The registry stage always follows the services stage, whatever ec holds.
        /// </summary>
        private void sys_opt_asyn_optimize_service_end(ECR ec, object user_param)
        {
            OptRegister();
        }
        /// <summary>
        /// 优化注册表
        /// </summary>
        private void OptRegister()
        {
            // Registry items are read from the settings root, because AddItem filed them there.
            var lst = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Option).FirstOrDefault().SubItems
                .Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Register).ToList();
            // With no registry items, the run finishes immediately through the end handler.
            if (lst == null || lst.Count == 0) { sys_opt_asyn_optimize_reg_end(new ECR(0u), null); return; }
            var opt_opt = new JRpc.Optimize_Option();
            opt_opt.optimize_reg += new JRpc.optimize_reg_delegate(sys_opt_asyn_optimize_reg);
            opt_opt.optimize_reg_end += new JRpc.optimize_reg_end_delegate(sys_opt_asyn_optimize_reg_end);
            opt_opt.call_optimize_reg_async(hids, lst.Select(A => (UInt32)Convert.ToInt32(A.Key)).ToArray(), null);
        }
        private void sys_opt_asyn_optimize_reg(UInt32[] oids, ECR ec, object user_param)
        {
            if (oids == null || oids.Length == 0) { return; }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The SysType filter keeps settings sharing this root from being matched by a
                // registry id.
                var lstItem = this.TreeSource.Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Option).FirstOrDefault().SubItems
                    .Where(A => A.SysType == SystemOptimizeType.SystemOptimize_Register && oids.ToList().Select(U => U.ToString()).ToList().Contains(A.Key)).ToList();
                if (lstItem == null || lstItem.Count == 0) { return; }
                AddOptedItem(lstItem.Select(A => A.Key).ToList());
                lstItem.ForEach(A =>
                {
                    OptInfo.ShowMsg2 = "正在优化：" + A.DisplayName;
                    OptInfo.ProgressValue += 1;
                });
            }));
        }
        private void sys_opt_asyn_optimize_reg_end(ECR ec, object user_param)
        {
            OptInfo.ShowMsg = tmp_meun_vm.GetMeun(RenteVan.Mvvm.FunctionType.Opt_System).FuncDesc;
            // Progress is forced to full even if some sent ids were never reported back as
            // optimized.
            OptInfo.ProgressValue = OptInfo.ProgressMaxValue;
            State = 2;//设置成优化完成
        }
        #endregion
        #endregion

        #region 调用服务器
        private void sys_opt_call_ls()
        {
            // The first listing step covers other settings. Its end callback starts the services
            // listing.
            var opt_opt = new JRpc.Optimize_Option();
            opt_opt.ls_other += new JRpc.ls_other_delegate(sys_opt_ls_other);
            opt_opt.ls_other_end += new JRpc.ls_other_end_delegate(sys_opt_ls_other_end);
            opt_opt.call_ls_other_async(hids, null);
        }
        private void sys_opt_ls_other(JRpc.SystemOptimize_Item[] so, ECR ec, object user_param)
        {
            // A null or empty batch is skipped. The chain still proceeds when the end callback
            // fires.
            if (so == null || so.Length <= 0) { return; }

            // Each item is posted to the dispatcher separately, so the tree and counters change
            // only on the UI thread. ProgressValue advances once per listed item.
            so.ToList().ForEach(A =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OptInfo.ProgressValue += 1;
                    // The scan message prefers the name and falls back to desc. DisplayName
                    // instead leads with desc.
                    OptInfo.ShowMsg2 = "正在扫描：" + (String.IsNullOrEmpty(A.name) ? A.desc : A.name);
                    AddItem(SystemOptimizeType.SystemOptimize_Option, A);
                }));
            });
        }
        /// <summary>
        /// ec is not checked. Services are always listed next.
        /// </summary>
        private void sys_opt_ls_other_end(ECR ec, object user_param)
        {
            sys_srv_call_ls();
        }

        private void sys_srv_call_ls()
        {
            var opt_opt = new JRpc.Optimize_Option();
            opt_opt.ls_service += new JRpc.ls_service_delegate(sys_opt_ls_service);
            opt_opt.ls_service_end += new JRpc.ls_service_end_delegate(sys_opt_ls_service_end);
            // This is the second listing step. Items from it go under the services root.
            opt_opt.call_ls_service_async(hids, null);
        }
        private void sys_opt_ls_service(JRpc.SystemOptimize_Item[] so, ECR ec, object user_param)
        {
            if (so == null || so.Length <= 0) { return; }
            // Same per-item pattern as the settings listing, with each item typed as a service.
            so.ToList().ForEach(A =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OptInfo.ProgressValue += 1;
                    OptInfo.ShowMsg2 = "正在扫描：" + (String.IsNullOrEmpty(A.name) ? A.desc : A.name);
                    AddItem(SystemOptimizeType.SystemOptimize_Service, A);
                }));
            });
        }
        private void sys_opt_ls_service_end(ECR ec, object user_param)
        {
            // The registry listing always follows the services listing.
            sys_reg_call_ls();
        }
        private void sys_reg_call_ls()
        {
            var opt_opt = new JRpc.Optimize_Option();
            opt_opt.ls_reg += new JRpc.ls_reg_delegate(sys_opt_ls_reg);
            opt_opt.ls_reg_end += new JRpc.ls_reg_end_delegate(sys_opt_ls_reg_end);
            // This is the final listing step.
            opt_opt.call_ls_reg_async(hids, null);
        }
        private void sys_opt_ls_reg(JRpc.SystemOptimize_Item[] so, ECR ec, object user_param)
        {
            if (so == null || so.Length <= 0) { return; }
            // Items are typed as registry items. AddItem files them under the settings root.
            so.ToList().ForEach(A =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OptInfo.ProgressValue += 1;
                    OptInfo.ShowMsg2 = "正在扫描：" + (String.IsNullOrEmpty(A.name) ? A.desc : A.name);
                    AddItem(SystemOptimizeType.SystemOptimize_Register, A);
                }));
            });
        }
        private void sys_opt_ls_reg_end(ECR ec, object user_param)
        {
            // Ends the scan: the header text is restored and State 2 is reported. Unlike the
            // optimization end, ProgressValue is left as the listing callbacks set it.
            OptInfo.ShowMsg = tmp_meun_vm.GetMeun(RenteVan.Mvvm.FunctionType.Opt_System).FuncDesc;
            State = 2;//设置成优化完成
        }
        #endregion
    }
}
