/*
 * Runs the website anti-tamper page. WindowLoad reads the protection switch and the rule list from
 * the agent over RPC, and GetAntiTamper groups the rules by site host into ItemsSource. AddItem,
 * EditItem, DeleteItem and DeleteAllItem open a dialog or confirmation, start an async RPC, and
 * change ItemsSource only inside the completion handler, which is marshalled through Dispatcher.
 * Set pushes the switch value and flips it back if the call fails. Folder rules carry a
 * two-character wildcard suffix, which SelectSubItem strips before editing and restores
 * afterwards.
 */
using static ec;
using GalaSoft.MvvmLight.Command;
using JRpc.AsveSecModelControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using RenteVan.Controls;
using RenteVan.Mvvm;
using RenteVan.Web.AntiTamper.ViewModel;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.Web.AntiTamper.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : DialogViewModel
    {
        public MainViewModel()
        {
            // Without a machine id, OnSetMachine receives null.
            MainViewModelEx(null);
        }

        public MainViewModel(string machineId)
        {
            MainViewModelEx(machineId);
        }

        /// <summary>
        /// Shared by both constructors. SystemProtectID is the zone id later passed to the
        /// zone-enable query in WindowLoad and to the set call in Set.
        /// </summary>
        private void MainViewModelEx(string machineId)
        {
            OnSetMachine(machineId);

            //分配防护对应id
            SystemProtectID = 4;
            //构造相应等待指令
            AddItemCommand = new RelayCommand<object>(AddItem);
            DeleteAllItemCommand = new RelayCommand<object>(DeleteAllItem);
            SaveCommand = new RelayCommand<object>(Set);

            // Binding whose source is this instance and whose path is AntiTamperProtectPower, so a
            // control can be attached to the switch.
            PowerDateBinding = new Binding();
            PowerDateBinding.Source = this;
            PowerDateBinding.Path = new PropertyPath(AntiTamperProtectPowerPropertyName);
        }


        #region "属性绑定"



        /// <summary>
        /// Used both for change notification and as the path of PowerDateBinding, so it must match
        /// the property name exactly.
        /// </summary>
        public const string AntiTamperProtectPowerPropertyName = "AntiTamperProtectPower";

        private bool _antiTamperProtectPowerProperty = false;

        /// <summary>
        /// 网站防篡改防护开关
        /// </summary>
        public bool AntiTamperProtectPower
        {
            get
            {
                return _antiTamperProtectPowerProperty;
            }

            set
            {
                // Assigning an equal value raises no notification.
                if (_antiTamperProtectPowerProperty == value)
                {
                    return;
                }

                _antiTamperProtectPowerProperty = value;
                RaisePropertyChanged(AntiTamperProtectPowerPropertyName);
            }
        }

        /// <summary>
        /// Holds one entry per site host, each with that host's rules. It stays null until the
        /// queued GetAntiTamper runs, and is set back to null on dispose.
        /// </summary>
        private ObservableCollection<WebAntiTamperInfoEx> itemsSource;
        /// <summary>
        /// 网站防篡改
        /// </summary>
        public ObservableCollection<WebAntiTamperInfoEx> ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource != value)
                {
                    itemsSource = value; RaisePropertyChanged("ItemsSource");
                }
            }
        }

        /// <summary>
        /// Set only when the rules query in WindowLoad returns the checked error code.
        /// </summary>
        private bool showMessage = false;
        public bool ShowMessage
        {
            get
            {
                return showMessage;
            }
            set
            {
                if (showMessage != value)
                {
                    showMessage = value;

                    RaisePropertyChanged("ShowMessage");

                }

            }
        }
        #endregion

        #region "属性绑定依赖属性"
        public RelayCommand<object> AddItemCommand { get; private set; }
        public RelayCommand<object> DeleteAllItemCommand { get; private set; }
        #endregion

        #region "命令函数"

        /// <summary>
        /// Site lookup created in WindowLoad; GetAntiTamper uses it to map each rule path to a site
        /// host.
        /// </summary>
        WebSiteViewModel vm_sites = null;

        /// <summary>
        /// 加载配置
        /// </summary>
        /// <param name="e"></param>
        protected override void WindowLoad(object e)
        {
            // Once the data has been fetched, a repeat load only clears the mask and runs the base
            // load.
            if (HasAlreadyGetData)
            {
                ShowMask = false;
                base.WindowLoad(e);
                return;
            }
            ShowMask = true;

            vm_sites = WebSiteViewModel.CreateInstance(ServerKey);

            AsveSecModelControl control = new AsveSecModelControl();
            bool flag = false;
            // Synchronous query. The flag receives the current switch state for zone
            // SystemProtectID.
            control.call_query_zone_enable(hids, SystemProtectID, ref flag);
            AntiTamperProtectPower = flag;

            List<JRpc.AsveSecModelControl.WebAntiTamperInfoEx> ls_anti = new List<JRpc.AsveSecModelControl.WebAntiTamperInfoEx>();
            var ecr = control.call_get_anti_tamper_rules2(hids, ls_anti);
            // When the rules query returns this code, the message flag is set and ItemsSource is
            // left unassigned; the view shows the message in place of the rule controls.
            if (ecr.Equals(ec.T_FWSERVER.M_RPC_S_AGENT.C_RPC_PACK_IMPL.e.ERR_SERVER_INH_EXT))
            {
                ShowMessage = true;
            }
            else
            {
                //解决 “调用线程无法访问此对象，因为另一个线程拥有该对象。”异常
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    //加载规则
                    GetAntiTamper(ls_anti);
                }));

            }

            // BeginInvoke only queues GetAntiTamper, so the mask can be cleared before the rule
            // list is filled.
            ShowMask = false;
            base.WindowLoad(e);
        }

        /// <summary>
        /// 添加规则
        /// </summary>
        /// <param name="para"></param>
        private void AddItem(object para)
        {
            // New group for the rule. It is replaced below if a group for the same host already
            // exists.
            WebAntiTamperInfoEx item = new WebAntiTamperInfoEx
            {
                Items = new ObservableCollection<SubWebAnti>()
            };

            AntiProPath editView = new AntiProPath();
            var editViewModel = new AntiProPathViewModel();
            DialogHelper.ShowDialog(editViewModel, editView, dialogResult =>
            {
                // A cancelled or closed dialog adds nothing.
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }

                // Outside advanced mode, a tree selection is required.
                if (!editViewModel.isAdvancedSetting && editViewModel.SelectItem == null)
                {
                    return;
                }

                SubWebAnti subItem = new SubWebAnti();
                subItem.AllowCreate = editViewModel.AllowCreate;
                subItem.AllowDel = editViewModel.AllowDelete;
                subItem.IsFolder = false;
                subItem.Desc = "[受保护路径]";
                subItem.SubItems = new ObservableCollection<string>();

                //选择排除路径
                if (editViewModel.isAdvancedSetting)
                {
                    // Advanced mode takes the typed path and exclusion list as given: no wildcard
                    // is appended and no conversion is applied.
                    subItem.WebAntiPath = editViewModel.SelectPath;
                    var items = editViewModel.ExcepPath.ToList();
                    items.ForEach(A => subItem.SubItems.Add(A));

                }
                else
                {
                    subItem.WebAntiPath = editViewModel.SelectItem.Path;
                    // Node types -1, 0, 1 and 998 are protected as folders by appending "\*", so
                    // "D:\web" becomes "D:\web\*".
                    if (editViewModel.SelectItem.JType == -1 ||
                        editViewModel.SelectItem.JType == 0 ||
                        editViewModel.SelectItem.JType == 1 ||
                        editViewModel.SelectItem.JType == 998)
                    {
                        subItem.IsFolder = true;
                        subItem.WebAntiPath += @"\*";
                    }

                    subItem.WebAntiPath = subItem.WebAntiPath.LinuxConvert(Server.newMachineId, true);
                }

                // 判断规则是否重复，创建相同的规则
                var bSame = false;

                // A conflict is any existing rule in any group whose path contains the new path,
                // or is contained in it, as a plain substring. Identical paths conflict, and so do
                // "D:\web\a.js" and an existing "D:\web\a.js.bak".
                ItemsSource.ToList().ToList().ForEach(A =>
                {
                    var F = A.Items.Where(U => U.WebAntiPath.Contains(subItem.WebAntiPath) ||
                        subItem.WebAntiPath.Contains(U.WebAntiPath)).FirstOrDefault();
                    if (F != null)
                    {
                        bSame = true;
                    }
                });

                //添加规则和方案冲突
                if (bSame)
                {
                    MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "您创建的规则与已存在的规则有冲突，无法成功创建。");
                    return;
                }


                // 判断站点是否存在
                if (editViewModel.isAdvancedSetting || (!editViewModel.isAdvancedSetting && editViewModel.SelectItem.RootType != -1))
                {
                    item.SiteHost = "自定义路径";
                }
                else
                {
                    var site = editViewModel.SelectItem.Tag as WebSiteInfo;
                    item.SiteHost = site.Host;
                }
                // bSame is reused from here on: it now means that the host already has a group,
                // itemEx.
                bSame = false;
                var itemEx =
                        ItemsSource.Where(A => A.SiteHost == item.SiteHost).
                            FirstOrDefault();
                if (itemEx != null)
                {
                    // The copy keeps the existing group's Key and Tag. On success, however,
                    // subItem is added to itemEx itself and this copy is not used.
                    item = new WebAntiTamperInfoEx
                    {
                        Key = itemEx.Key,
                        SiteHost = item.SiteHost,
                        Tag = itemEx.Tag,
                        Items = new ObservableCollection<SubWebAnti>()
                    };
                    bSame = true;
                }

                // Only folders picked from the tree prompt for exclusions. Type -1 nodes get the
                // warning about making the site root read-only; other folders get the plain
                // question.
                if (!editViewModel.isAdvancedSetting && subItem.IsFolder)
                {
                    if (editViewModel.SelectItem.JType == -1)
                    {
                        MessageBoxResult tip = MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "提示：直接将网站根目录设置为只读，可能会造成网站异常，建议您将数据库目录、上传目录、缓存目录等设置为排除。是否立即设置排除目录(文件)？", MessageBoxButton.OKCancel);
                        if (tip == MessageBoxResult.OK)
                        {
                            SelectSubItem(subItem);
                        }
                    }
                    else
                    {
                        MessageBoxResult tip = MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "是否需要设置可修改目录(文件)？", MessageBoxButton.OKCancel);
                        if (tip == MessageBoxResult.OK)
                        {
                            SelectSubItem(subItem);
                        }

                    }
                }


                // Added to item before the RPC. Item reaches ItemsSource only if it is a new group
                // and the call succeeds.
                item.Items.Add(subItem);


                #region 远程调用

                // Built from subItem's current values, including any exclusions already copied in
                // by SelectSubItem.
                JRpc.AsveSecModelControl.WebAntiTamperInfoEx anti = new JRpc.AsveSecModelControl.WebAntiTamperInfoEx()
                {
                    is_allow_create = subItem.AllowCreate,
                    is_allow_delete = subItem.AllowDel,
                    protect_path = subItem.WebAntiPath,
                    except_path = subItem.SubItems.ToArray()
                };

                ShowMask = true;

                AsveSecModelControl control = new AsveSecModelControl();
                // Subscribed before the call is started. All UI changes inside go through
                // Dispatcher.
                control.add_anti_tamper_rule2_end += (ecr, user_param) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowMask = false;
                        // On failure the mask is cleared and nothing is added locally.
                        if (!ecr)
                        {
                            return;
                        }

                        if (!bSame)
                        {
                            ItemsSource.Add(item);
                        }
                        else
                        {
                            itemEx.Items.Add(subItem);
                        }
                    }));
                };

                control.call_add_anti_tamper_rule2_async(hids, anti);

                #endregion
            });
        }

        /// <summary>
        /// 删除全部规则
        /// </summary>
        /// <param name="para"></param>
        private void DeleteAllItem(object para)
        {
            // With no list or no rules, there is no prompt and no call.
            if (ItemsSource == null || ItemsSource.Count == 0)
            {
                return;
            }

            MessageBoxResult tip = MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "您确定要删除全部规则吗？删除后目录将不受系统保护。", MessageBoxButton.OKCancel);
            if (tip != MessageBoxResult.OK)
            {
                return;
            }

            ShowMask = true;

            #region 远程调用
            AsveSecModelControl control = new AsveSecModelControl();
            control.del_anti_tamper_rule_end += (ecr, user_param) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowMask = false;
                    if (!ecr)
                    {
                        return;
                    }
                    ItemsSource.Clear();
                }));
            };

            // Passes "*" as the path to the same delete call used for a single rule. The list is
            // cleared only if the call succeeds.
            control.call_del_anti_tamper_rule_async(hids, "*");
            #endregion
        }

        /// <summary>
        /// 编辑目录(文件)排除
        /// </summary>
        /// <param name="para"></param>
        public void EditItem(object para)
        {
            // Edits with submit set to true, so the changed rule is sent to the agent.
            SelectSubItem(para as SubWebAnti, true);
        }

        /// <summary>
        /// 删除规则
        /// </summary>
        /// <param name="para"></param>
        public void DeleteItem(object para)
        {
            // Any parameter that is not a SubWebAnti is ignored.
            var tmp_anti = para as SubWebAnti;

            if (tmp_anti == null)
            {
                return;
            }

            MessageBoxResult tip = MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "您确定要删除该规则吗？删除后该目录将不受系统保护。", MessageBoxButton.OKCancel);
            if (tip != MessageBoxResult.OK)
            {
                return;
            }

            ShowMask = true;

            #region 远程调用
            AsveSecModelControl control = new AsveSecModelControl();
            control.del_anti_tamper_rule_end += (ecr, user_param) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowMask = false;
                    if (!ecr)
                    {
                        return;
                    }

                    //倒序遍历，移除元素时集合下标会发生变化
                    for (var i = ItemsSource.Count - 1; i >= 0; i--)
                    {
                        if (ItemsSource[i].Items != null && ItemsSource[i].Items.Count != 0)
                        {
                            var items = ItemsSource[i].Items.ToList();
                            // Matches by path in every group, so every local rule with that path
                            // is removed.
                            var lsItems = items.Where(A => A.WebAntiPath == tmp_anti.WebAntiPath).ToList();
                            if (lsItems != null && lsItems.Count != 0)
                            {
                                lsItems.ForEach(A => ItemsSource[i].Items.Remove(A));

                                // 如果没有规则则进行移除
                                if (ItemsSource[i].Items.Count == 0)
                                {
                                    // Groups left empty are dropped. Removing index i is harmless
                                    // because the loop runs downward.
                                    ItemsSource.RemoveAt(i);
                                }
                            }
                        }
                    }
                }));
            };

            // The rule's path is the key the remote delete receives.
            control.call_del_anti_tamper_rule_async(hids, tmp_anti.WebAntiPath);
            #endregion
        }

        /// <summary>
        /// 编辑目录(文件)排除弹窗
        /// </summary>
        /// <param name="subItem"></param>
        /// <param name="submit"></param>
        private void SelectSubItem(SubWebAnti subItem, bool submit = false)
        {
            // The dialog edits only subItem_copy. subItem is updated only in the callback below.
            SubWebAnti subItem_copy = subItem.ToJsonString().FromJsonString<SubWebAnti>();
            if (subItem_copy.IsFolder)
            {
                subItem_copy.WebAntiPath = subItem_copy.WebAntiPath.Substring(0, subItem_copy.WebAntiPath.Length - 2);
            }
            var dataContext = new AntiTamperEditViewModel()
            {
                ProWebAnti = subItem_copy
            };

            AntiTamperEdit dialog = new AntiTamperEdit()
            {
                Width = 550,
                Height = 450,
                Background = new SolidColorBrush(Colors.White)
            };

            DialogHelper.ShowDialog(dataContext, dialog, dialogResult =>
            {
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }

                // Restores the suffix and converts the path, matching the form that AddItem and
                // GetAntiTamper store.
                if (subItem_copy.IsFolder)
                {
                    subItem_copy.WebAntiPath += @"\*";
                    subItem_copy.WebAntiPath = subItem_copy.WebAntiPath.LinuxConvert(Server.newMachineId, true);
                }

                // Permissions are copied back at once, in both modes, before any remote result is
                // known.
                subItem.AllowCreate = subItem_copy.AllowCreate;
                subItem.AllowDel = subItem_copy.AllowDel;

                // Without submit, as when called from AddItem before its own RPC, only the local
                // rule changes.
                if (!submit)
                {
                    subItem.SubItems.Clear();
                    subItem.SubItems = subItem_copy.SubItems;
                    return;
                }
                else if (submit)
                {
                    JRpc.AsveSecModelControl.WebAntiTamperInfoEx anti = new JRpc.AsveSecModelControl.WebAntiTamperInfoEx();
                    anti.is_allow_create = subItem_copy.AllowCreate;
                    anti.is_allow_delete = subItem_copy.AllowDel;
                    anti.protect_path = subItem_copy.WebAntiPath;
                    anti.except_path = subItem_copy.SubItems.ToArray();

                    // Submit mode sends the whole rule, with restored path and new exclusions,
                    // through the same add call that AddItem uses.
                    ShowMask = true;

                    #region 触发远程调用
                    AsveSecModelControl control = new AsveSecModelControl();
                    control.add_anti_tamper_rule2_end += (ecr, user_param) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowMask = false;
                            if (!ecr)
                            {
                                return;
                            }

                            // The old exclusion collection is emptied, then replaced by the
                            // copy's, and only when the add call succeeds.
                            subItem.SubItems.Clear();
                            subItem.SubItems = subItem_copy.SubItems;
                        }));

                    };

                    control.call_add_anti_tamper_rule2_async(hids, anti);

                    #endregion
                }
            });
        }

        /// <summary>
        /// 提交防护开关设置
        /// </summary>
        /// <param name="para"></param>
        public void Set(object para = null)
        {
            // Sends whatever value AntiTamperProtectPower holds when the command runs.
            ShowMask = true;

            #region 触发远程调用
            AsveSecModelControl control = new AsveSecModelControl();
            control.set_zone_enabled_end += (ecr, user_param) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowMask = false;

                    if (!ecr)
                    {
                        // On failure the switch is flipped back, undoing the value that was just
                        // sent.
                        AntiTamperProtectPower = !AntiTamperProtectPower;
                    }
                }));
            };

            control.call_set_zone_enabled_async(hids, SystemProtectID, AntiTamperProtectPower);

            #endregion
        }


        /// <summary>
        /// 网站防篡改数据绑定
        /// </summary>
        private void GetAntiTamper(List<JRpc.AsveSecModelControl.WebAntiTamperInfoEx> ls_anti)
        {
            #region 初始化网站防篡改数据载体
            // Always replaced with a fresh collection, so a null or empty result leaves an empty
            // page.
            ItemsSource = new ObservableCollection<WebAntiTamperInfoEx>();
            #endregion

            #region 返回数据赋值
            if (ls_anti != null && ls_anti.Count != 0)
            {
                foreach (var ecr in ls_anti)
                {
                    // Rules with an empty protected path are skipped.
                    if (!string.IsNullOrEmpty(ecr.protect_path))
                    {
                        SubWebAnti subItem = new SubWebAnti();
                        subItem.AllowCreate = ecr.is_allow_create;
                        subItem.AllowDel = ecr.is_allow_delete;
                        subItem.IsFolder = false;
                        subItem.Desc = "[受保护路径]";
                        subItem.WebAntiPath = ecr.protect_path;
                        subItem.WebAntiPath = subItem.WebAntiPath.LinuxConvert(Server.newMachineId, true);
                        subItem.SubItems = new ObservableCollection<string>();
                        if (ecr.except_path != null)
                        {
                            ecr.except_path.ToList().ForEach(U => subItem.SubItems.Add(U));
                        }

                        // The rule is a folder if "\*" ends the path. For "D:\web\*" (length 8),
                        // LastIndexOf gives 6, which equals 8 - 2.
                        if (subItem.WebAntiPath.Length > 2 && subItem.WebAntiPath.IndexOf(@"\*") != -1 &&
                            subItem.WebAntiPath.LastIndexOf(@"\*") == subItem.WebAntiPath.Length - 2)
                        {
                            subItem.IsFolder = true;
                        }


                        if (subItem.WebAntiPath.Length > 2 && subItem.WebAntiPath.IndexOf(@"/*") != -1 &&
                            subItem.WebAntiPath.LastIndexOf(@"/*") == subItem.WebAntiPath.Length - 2)
                        {
                            subItem.IsFolder = true;
                        }

                        // Paths that match no known site go under the custom-path label, the same
                        // one AddItem uses.
                        var site = vm_sites.GetWebSiteByPath(subItem.WebAntiPath);
                        if (site == null)
                        {
                            site = new WebSiteInfo
                            {
                                Host = "自定义路径"
                            };
                        }

                        // Groups by host: the first rule for a host creates its group, and later
                        // rules for that host are appended to it.
                        var item = ItemsSource.Where(
                            U => U.SiteHost == site.Host)
                            .FirstOrDefault();
                        if (item == null)
                        {
                            item = new WebAntiTamperInfoEx();
                            item.SiteHost = site.Host;
                            item.Items = new ObservableCollection<SubWebAnti>();
                            item.Items.Add(subItem);
                            ItemsSource.Add(item);
                        }
                        else
                        {

                            item.Items.Add(subItem);

                        }
                        #endregion
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Empties and releases the list before the base disposal.
            if (ItemsSource != null)
            {
                ItemsSource.Clear();
                ItemsSource = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
