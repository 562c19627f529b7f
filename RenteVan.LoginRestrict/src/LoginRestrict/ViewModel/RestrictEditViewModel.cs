/*
 * Edits one user's login restriction rule, held in rule_item, which carries three lists (IP
 * ranges, time ranges and computer names), each with its own enable flag. The add, edit and remove
 * commands open the small range dialogs through DialogHelper. When a dialog returns true, they
 * write the formatted text back into rule_item's lists, and the three Visibility properties are
 * then recomputed from the list counts. Picking a user copies its uid and uname into rule_item.
 * Saving needs a user and at least one enabled list with entries, and Save switches off every list
 * left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using JRpc.WinSysInfoUser;
using RenteVan.Mvvm;
using RenteVan.LoginRestrict.Model;
using RenteVan.LoginRestrict_;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace RenteVan.LoginRestrict.ViewModel
{
    /// <summary>
    /// 规则编辑对应的ViewModel
    /// </summary>
    public class RestrictEditViewModel :DialogViewModel
    {
        #region UserList 用户列表

        /// <summary>
        /// The list starts empty, so bindings never see null before the caller fills it.
        /// </summary>
        private List<WinSysUserInfo> _userList = new List<WinSysUserInfo>();
        /// <summary>
        /// 用户列表
        /// </summary>
        public List<WinSysUserInfo> UserList
        {
            get { return _userList; }
            set
            {
                if (_userList != value)
                {
                    _userList = value;
                    RaisePropertyChanged("UserList");
                }
            }
        }
        #endregion


        #region UserSelectIndex 当前选择的用户索引

        /// <summary>
        /// -1 means no user is selected.
        /// </summary>
        private int userSelectIndex = -1;
        /// <summary>
        /// 当前选择的用户索引
        /// </summary>
        public int UserSelectIndex
        {
            get { return userSelectIndex; }
            set
            {
                if (userSelectIndex != value)
                {
                    userSelectIndex = value;
                    RaisePropertyChanged("UserSelectIndex");
                }
            }
        }

        #endregion

        #region rule_item 当前编辑的规则

        UserRestrictInfo_UI _rule_item;
        /// <summary>
        /// 当前编辑的规则
        /// </summary>
        public UserRestrictInfo_UI rule_item
        {
            get { return _rule_item; }
            set
            {
                if (_rule_item != value)
                {
                    _rule_item = value;
                    RaisePropertyChanged("rule_item");
                }
            }
        }
        #endregion



        #region IPExist IP列表是否存在

        /// <summary>
        /// This is Visible only while the IP list is empty and Collapsed once it holds an entry. It
        /// is set by SetVisibility after an add and by RemoveIP, and until then it keeps the enum
        /// default, Visible.
        /// </summary>
        Visibility ipExist;
        /// <summary>
        /// IP列表是否存在
        /// </summary>
        public Visibility IPExist
        {
            get { return ipExist; }
            set
            {
                if (ipExist != value)
                {
                    ipExist = value;
                    RaisePropertyChanged("IPExist");
                }
            }
        }

        #endregion


        #region TimeExist 时间范围列表是否存在

        /// <summary>
        /// This follows the same rule as IPExist, for the time list; RemoveTime and SetVisibility
        /// update it.
        /// </summary>
        Visibility timeExist;
        /// <summary>
        /// 时间范围列表是否存在
        /// </summary>
        public Visibility TimeExist
        {
            get { return timeExist; }
            set
            {
                if (timeExist != value)
                {
                    timeExist = value;
                    RaisePropertyChanged("TimeExist");
                }
            }
        }

        #endregion


        #region PCNameExist 主机名列表是否存在

        /// <summary>
        /// This follows the same rule as IPExist, for the computer-name list; RemovePCName and
        /// SetVisibility update it.
        /// </summary>
        Visibility pcNameExist;
        /// <summary>
        /// 主机名列表是否存在
        /// </summary>
        public Visibility PCNameExist
        {
            get { return pcNameExist; }
            set
            {
                if (pcNameExist != value)
                {
                    pcNameExist = value;
                    RaisePropertyChanged("PCNameExist");
                }
            }
        }

        #endregion


        #region AddRuleCommand 添加规则命令

        /// <summary>
        /// 添加规则命令
        /// </summary>
        public RelayCommand<object> AddRuleCommand { get; private set; }

        #endregion

        #region EditIPCommand 编辑IP项命令

        /// <summary>
        /// 编辑IP项命令
        /// </summary>
        public RelayCommand<object> EditIPCommand { get; private set; }

        #endregion

        #region EditTimeCommand 编辑Time项命令

        /// <summary>
        /// 编辑Time项命令
        /// </summary>
        public RelayCommand<object> EditTimeCommand { get; private set; }

        #endregion

        #region EditPCNameCommand 编辑PCName项命令

        /// <summary>
        /// 编辑PCName项命令
        /// </summary>
        public RelayCommand<object> EditPCNameCommand { get; private set; }

        #endregion


        #region RemoveIPCommand 删除IP项命令

        /// <summary>
        /// 删除IP项命令
        /// </summary>
        public RelayCommand<object> RemoveIPCommand { get; private set; }

        #endregion

        #region RemoveTimeCommand 删除Time项命令

        /// <summary>
        /// 删除Time项命令
        /// </summary>
        public RelayCommand<object> RemoveTimeCommand { get; private set; }

        #endregion

        #region RemovePCNameCommand 删除PCName项命令

        /// <summary>
        /// 删除PCName项命令
        /// </summary>
        public RelayCommand<object> RemovePCNameCommand { get; private set; }

        #endregion



        #region UserListSelectionChangedCommand 选择用户改变命令

        /// <summary>
        /// 选择用户改变命令
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> UserListSelectionChangedCommand { get; private set; }

        #endregion




        public RestrictEditViewModel()
        {
            DlgTitle = "设置规则";

            AddRuleCommand = new RelayCommand<object>(AddRule);
            EditIPCommand = new RelayCommand<object>(EditIP);
            EditTimeCommand = new RelayCommand<object>(EditTime);
            EditPCNameCommand = new RelayCommand<object>(EditPCName);
            RemoveIPCommand = new RelayCommand<object>(RemoveIP);
            RemoveTimeCommand = new RelayCommand<object>(RemoveTime);
            RemovePCNameCommand = new RelayCommand<object>(RemovePCName);
            UserListSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(UserListSelectionChanged);

            // The check runs in order: a user must be chosen, at least one flag must be on, and at
            // least one enabled list must hold entries.
            SaveCommand = new RelayCommand<object>(Save,
                x =>
                {
                    if (string.IsNullOrEmpty(rule_item.uid)) return false;
                    if (!rule_item.IpRuleEnable && !rule_item.TimeRuleEnable && !rule_item.ComputerNameEnable) return false;
                    // An enabled list counts only if it has entries. For example, IP enabled with
                    // no ranges plus times enabled with one range passes on the times.
                    if ((rule_item.IpRuleEnable && rule_item.IPAddress.Count > 0) || (rule_item.TimeRuleEnable && rule_item.Times.Count > 0) || (rule_item.ComputerNameEnable && rule_item.PCNames.Count > 0))
                    {
                        return true;
                    }

                    return false;
                });

            // This gives the command check and the add methods a rule to work on when none has
            // been assigned.
            if (rule_item == null)
            {
                rule_item = new UserRestrictInfo_UI();
            }

        }

        /// <summary>
        /// 添加规则
        /// </summary>
        /// <param name="para">规则ID:1:IP;2:Time;3:PCName;4:IPEnable;5:TimeEnable;6:PCNameEnable</param>
        private void AddRule(object para)
        {
            // Only the text "1" to "6" is accepted; any other parameter, including null, does
            // nothing.
            if (para == null || string.IsNullOrEmpty(para.ToString()) || !(new List<string>() { "1", "2", "3", "4", "5", "6" }.Contains(para.ToString()))) return;
            // Codes 4 to 6 arrive together with an enable flag and go on only when that list's
            // flag is now on.
            if ((para.ToString() == "4" && !rule_item.IpRuleEnable) || (para.ToString() == "5" && !rule_item.TimeRuleEnable) || (para.ToString() == "6" && !rule_item.ComputerNameEnable)) return;
            // The dialog also opens only while that list is still empty, so switching a list on
            // prompts once for its first entry. Switching it off, or already having entries, ends
            // here.
            if ((para.ToString() == "4" && rule_item.IpRuleEnable && rule_item.IPAddress != null && rule_item.IPAddress.Count > 0)
                || (para.ToString() == "5" && rule_item.TimeRuleEnable && rule_item.Times != null && rule_item.Times.Count > 0)
                || (para.ToString() == "6" && rule_item.ComputerNameEnable && rule_item.PCNames != null && rule_item.PCNames.Count > 0)) return;

            // Codes 4, 5 and 6 are mapped onto 1, 2 and 3 so that the rest of the method handles
            // both ways in alike.
            switch (para.ToString())
            {
                case "4": para = "1"; break;
                case "5": para = "2"; break;
                case "6": para = "3"; break;
            }

            // These placeholders are replaced below. After the checks above, para is always "1",
            // "2" or "3", so one case always matches.
            DialogViewModel vm = new DialogViewModel();
            UserControl viewContainer = new UserControl();

            switch (para.ToString())
            {
                case "1":
                    vm = new JIPRangeViewModel();
                    viewContainer = new JIPRange();
                    break;
                case "2":
                    vm = new JTimeRangeViewModel();
                    viewContainer = new JTimeRange();
                    break;
                case "3":
                    vm = new JPCNameRangeViewModel();
                    viewContainer = new JPCNameRange();
                    break;
            }

            // The callback captures para and vm so it knows which list to fill and which dialog to
            // read. Any result other than true leaves the rule untouched.
            DialogHelper.ShowDialog(vm, viewContainer, delegate(bool? dialogResult)
            {
                if (!dialogResult.HasValue || !dialogResult.Value) return;

                string strRuleValue = string.Empty;
                switch (para.ToString())
                {
                    case "1"://IP范围
                        strRuleValue = string.Format("{0} - {1}", (vm as JIPRangeViewModel).IPAddressBegin, (vm as JIPRangeViewModel).IPAddressEnd);

                        // A range whose text is already in the list is not added a second time.
                        if (!rule_item.IPAddress.Contains(strRuleValue))
                        {
                            rule_item.IPAddress.Add(strRuleValue);
                        }

                        break;
                    case "2"://时间范围
                        strRuleValue = string.Format("{0} - {1}", (vm as JTimeRangeViewModel).TimeBegin, (vm as JTimeRangeViewModel).TimeEnd);
                        if (!rule_item.Times.Contains(strRuleValue))
                        {
                            rule_item.Times.Add(strRuleValue);
                        }

                        break;
                    case "3"://主机名
                        // The name goes in exactly as typed, so "PC1" and "PC1 " are stored as two
                        // different entries.
                        strRuleValue = (vm as JPCNameRangeViewModel).PCName;
                        if (!rule_item.PCNames.Contains(strRuleValue))
                        {
                            rule_item.PCNames.Add(strRuleValue);
                        }

                        break;
                }

                // Adding changes a count, so all three visibilities are recomputed after each add.
                SetVisibility();
            });
        }

        /// <summary>
        /// 编辑IP项
        /// </summary>
        private void EditIP(object para)
        {
            string strIP = para.ToString();
            string[] ips = strIP.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            JIPRange viewContainer = new JIPRange();
            JIPRangeViewModel vm = new JIPRangeViewModel()
            {
                IPAddressBegin = ips[0].Trim(),
                IPAddressEnd = ips[1].Trim(),
            };

            DialogHelper.ShowDialog(vm, viewContainer, delegate(bool? dialogResult)
            {
                if (!dialogResult.HasValue || !dialogResult.Value) return;

                // Every entry equal to the original text is replaced, not just the first. The
                // count does not change, so visibility is not recomputed.
                for (int i = 0; i < rule_item.IPAddress.Count; i++)
                {
                    if (rule_item.IPAddress[i] == strIP)
                    {
                        rule_item.IPAddress[i] = vm.IPAddressRange;
                    }
                }
            });
        }

        /// <summary>
        /// 编辑Time项
        /// </summary>
        private void EditTime(object para)
        {
            string strTime = para.ToString();
            string[] sTimes = strTime.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            JTimeRange viewContainer = new JTimeRange();
            // Splitting "08:00 - 17:30" on "-" and trimming gives "08:00" and "17:30"; the colons
            // stay as they are.
            JTimeRangeViewModel vm = new JTimeRangeViewModel()
            {
                TimeBegin = sTimes[0].Trim(),
                TimeEnd = sTimes[1].Trim(),
            };

            DialogHelper.ShowDialog(vm, viewContainer, delegate(bool? dialogResult)
            {
                if (!dialogResult.HasValue || !dialogResult.Value) return;

                for (int i = 0; i < rule_item.Times.Count; i++)
                {
                    if (rule_item.Times[i] == strTime)
                    {
                        // The entry is replaced with the dialog's TimeRangeValue, which uses the
                        // same " - " form as the add path.
                        rule_item.Times[i] = vm.TimeRangeValue;
                    }
                }
            });
        }

        /// <summary>
        /// 编辑PCName项
        /// </summary>
        private void EditPCName(object para)
        {
            JPCNameRange viewContainer = new JPCNameRange();
            JPCNameRangeViewModel vm = new JPCNameRangeViewModel()
            {
                PCName = para.ToString(),
            };

            DialogHelper.ShowDialog(vm, viewContainer, delegate(bool? dialogResult)
            {
                if (!dialogResult.HasValue || !dialogResult.Value) return;

                for (int i = 0; i < rule_item.PCNames.Count; i++)
                {
                    // Each entry is matched against the name as it was before editing, and every
                    // match takes the new name.
                    if (rule_item.PCNames[i] == para.ToString())
                    {
                        rule_item.PCNames[i] = vm.PCName;
                    }
                }
            });
        }


        /// <summary>
        /// 删除IP项
        /// </summary>
        private void RemoveIP(object para)
        {
            // Remove drops only the first matching entry. Only the IP visibility is recomputed,
            // because only that list changed.
            rule_item.IPAddress.Remove(para.ToString());
            IPExist = rule_item.IPAddress.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 删除Time项
        /// </summary>
        private void RemoveTime(object para)
        {
            rule_item.Times.Remove(para.ToString());
            TimeExist = rule_item.Times.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 删除PCName项
        /// </summary>
        private void RemovePCName(object para)
        {
            rule_item.PCNames.Remove(para.ToString());
            PCNameExist = rule_item.PCNames.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 选择用户改变命令
        /// </summary>
        private void UserListSelectionChanged(SelectionChangedEventArgs e)
        {
            // The ComboBox that raised the event supplies the chosen user, whose uid and uname are
            // copied into the rule.
            WinSysUserInfo selectedItem = (e.Source as ComboBox).SelectedItem as WinSysUserInfo;
            rule_item.uid = selectedItem.uid;
            rule_item.uname = selectedItem.uname;
        }

        /// <summary>
        /// 保存结果值
        /// </summary>
        private void Save(object param)
        {
            // A list whose flag is off loses its entries, so they are not stored with the rule.
            if (!rule_item.IpRuleEnable) rule_item.IPAddress.Clear();
            if (!rule_item.TimeRuleEnable) rule_item.Times.Clear();
            if (!rule_item.ComputerNameEnable) rule_item.PCNames.Clear();

            // Each flag then follows its count. An IP list left enabled but empty is stored as
            // disabled, and the command check has already ensured that at least one list keeps
            // entries.
            rule_item.IpRuleEnable = rule_item.IPAddress.Count > 0;
            rule_item.TimeRuleEnable = rule_item.Times.Count > 0;
            rule_item.ComputerNameEnable = rule_item.PCNames.Count > 0;

            DialogResult = true;
        }

        /// <summary>
        /// 设置列表项的显示状态
        /// </summary>
        private void SetVisibility()
        {
            // All three lists follow the same rule: Collapsed when they hold entries, Visible when
            // empty.
            IPExist = rule_item.IPAddress.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            TimeExist = rule_item.Times.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            PCNameExist = rule_item.PCNames.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 本类的资源消毁操作
        /// </summary>
        public override void Cleanup()
        {
            // Nothing is added to the base cleanup.
            base.Cleanup();
        }
    }
}
