/*
 * Presents and edits a server's login-protection settings: the global protection switch, per-user
 * login rules, the remote desktop port and its alert flag, and, on Linux, FTP anti-cracking state
 * and monitored FTP ports. Construction wires commands, and WindowLoad reads the current state
 * through LoginRestrict RPC calls. Rules arrive as UserRestrictInfo_V2, are converted with
 * RpcToLocal, and are summarised by SetDesc before display. Edits go back through LocalToRpc and
 * async RPC calls whose completion callbacks post UI updates through Dispatcher. ShowMask is
 * raised before each remote change and cleared when it completes. The rule list always ends with
 * one placeholder row whose IsData is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using JRpc;
using JRpc.FtpPreventCrackingManager;
using JRpc.LoginRestrict;
using JRpc.ServerBaseInfo;
using RenteVan.Controls;
using RenteVan.LoginRestrict.Model;
using RenteVan.LoginRestrict_;
using RenteVan.Mvvm;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.LoginRestrict.ViewModel
{
    /// <summary>
    /// Dialog view model for the login-restriction window; the server it acts on is reached through
    /// hids, Server and ServerKey, which are used here but declared elsewhere.
    /// </summary>
    public class MainViewModel : DialogViewModel
    {
        /// <summary>
        /// Builds the view model without a machine id; shares its setup with the other constructor
        /// through MainViewModelEx.
        /// </summary>
        public MainViewModel()
        {
            MainViewModelEx(null);
        }

        /// <summary>
        /// Builds the view model for the given machine id; OnSetMachine receives it before any
        /// command is created.
        /// </summary>
        public MainViewModel(string machineId)
        {
            MainViewModelEx(machineId);
        }
        
        /// <summary>
        /// 用户动态保护规则列表
        /// </summary>
        private ObservableCollection<UserRestrictInfo_UI> _userRestrictInfos = new ObservableCollection<UserRestrictInfo_UI>();
        /// <summary>
        /// Rows shown in the rule list; after loading, the last row is always a placeholder with
        /// IsData false, so real rules sit at indexes 0 to Count-2.
        /// </summary>
        public ObservableCollection<UserRestrictInfo_UI> UserRestrictInfos
        {
            get
            {
                return _userRestrictInfos;
            }
            set
            {
                if (_userRestrictInfos != value)
                {
                    _userRestrictInfos = value;
                    RaisePropertyChanged("UserRestrictInfos");
                }
            }
        }

        /// <summary>
        /// Backing value for the global protection switch; SavePower sends it to the server and
        /// flips it back if the call fails.
        /// </summary>
        private bool _loginRestrictPower;
        /// <summary>
        /// 系统登录用户动态保护开关
        /// </summary>
        public bool LoginRestrictPower
        {
            get
            {
                return _loginRestrictPower;
            }
            set
            {
                if (_loginRestrictPower != value)
                {
                    _loginRestrictPower = value;
                    RaisePropertyChanged("LoginRestrictPower");
                }
            }
        }

        /// <summary>
        /// Hint text shown when no rules exist; its visibility is governed by RuleExist rather than
        /// by clearing this text.
        /// </summary>
        private string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                if (message != value)
                {
                    message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Tooltip text, filled only on Linux by LoadLinuxFunc.
        /// </summary>
        private string messageTooltip;
        public string MessageTooltip
        {
            get
            {
                return messageTooltip;
            }
            set
            {
                if (messageTooltip != value)
                {
                    messageTooltip = value;
                    RaisePropertyChanged("MessageTooltip");
                }
            }
        }

        /// <summary>
        /// Visible only while the list holds nothing but the placeholder row (Count &lt;= 1);
        /// recomputed after every load, add and delete.
        /// </summary>
        private Visibility ruleExist = Visibility.Collapsed;
        public Visibility RuleExist
        {
            get
            {
                return ruleExist;
            }
            set
            {
                if (ruleExist != value)
                {
                    ruleExist = value;
                    RaisePropertyChanged("RuleExist");
                }
            }
        }

        /// <summary>
        /// 当前选择的项
        /// </summary>
        private UserRestrictInfo_UI SelectItem { get; set; }

        /// <summary>
        /// Port text as typed by the user; SaveRomotePort compares it with DefaultRemotePort to
        /// decide whether anything changed.
        /// </summary>
        private string remotePort = "3389";
        public string RemotePort
        {
            get
            {
                return remotePort;
            }
            set
            {
                if (remotePort != value)
                {
                    remotePort = value;
                    RaisePropertyChanged("RemotePort");
                }
            }
        }

        /// <summary>
        /// Last port confirmed by the server; used both as the no-change test and as the value
        /// restored into RemotePort when a port change fails.
        /// </summary>
        uint DefaultRemotePort = 3389;

        /// <summary>
        /// Remote desktop alert flag; read at load on Windows and written by SavePower (parameter
        /// "1") or SetRemotePortNotify.
        /// </summary>
        private bool remotePortNotify = false;
        public bool RemotePortNotify
        {
            get
            {
                return remotePortNotify;
            }
            set
            {
                if (remotePortNotify != value)
                {
                    remotePortNotify = value;
                    RaisePropertyChanged("RemotePortNotify");
                }
            }
        }

        /// <summary>
        /// Made visible only for Windows servers in WindowLoad.
        /// </summary>
        private Visibility showRemotePort = Visibility.Collapsed;
        public Visibility ShowRemotePort
        {
            get
            {
                return showRemotePort;
            }
            set
            {
                if (showRemotePort != value)
                {
                    showRemotePort = value;
                    RaisePropertyChanged("ShowRemotePort");
                }
            }
        }

        /// <summary>
        /// Made visible only for Linux servers in WindowLoad.
        /// </summary>
        private Visibility showLinuxArea = Visibility.Collapsed;
        public Visibility ShowLinuxArea
        {
            get
            {
                return showLinuxArea;
            }
            set
            {
                if (showLinuxArea != value)
                {
                    showLinuxArea = value;
                    RaisePropertyChanged("ShowLinuxArea");
                }
            }
        }

        /// <summary>
        /// Monitored FTP ports shown in the UI; replaced by LoadLinuxFunc and changed locally only
        /// after the server accepted the new port list.
        /// </summary>
        private ObservableCollection<uint> lstFtpPort;
        public ObservableCollection<uint> LstFtpPort
        {
            get
            {
                return lstFtpPort;
            }
            set
            {
                if (lstFtpPort != value)
                {
                    lstFtpPort = value;
                    RaisePropertyChanged("LstFtpPort");
                }
            }
        }

        /// <summary>
        /// FTP anti-cracking switch; SaveFtpPower sends it and flips it back if the server rejects
        /// the change.
        /// </summary>
        private bool ftpPower;
        public bool FtpPower
        {
            get
            {
                return ftpPower;
            }
            set
            {
                if (ftpPower != value)
                {
                    ftpPower = value;
                    RaisePropertyChanged("FtpPower");
                }
            }
        }

        /// <summary>
        /// Becomes visible only after the FTP status query succeeds; SaveFtpPower and SavePower use
        /// it as the test for whether FTP control is available.
        /// </summary>
        private Visibility showFtpPower = Visibility.Collapsed;
        public Visibility ShowFtpPower
        {
            get
            {
                return showFtpPower;
            }
            set
            {
                if (showFtpPower != value)
                {
                    showFtpPower = value;
                    RaisePropertyChanged("ShowFtpPower");
                }
            }
        }

        /// <summary>
        /// Visible only on Linux when PublicResource.IsTestMode() is true.
        /// </summary>
        private Visibility showSSHPower = Visibility.Collapsed;
        public Visibility ShowSSHPower
        {
            get
            {
                return showSSHPower;
            }
            set
            {
                if (showSSHPower != value)
                {
                    showSSHPower = value;
                    RaisePropertyChanged("ShowSSHPower");
                }
            }
        }

        /// <summary>
        /// Takes a JListBoxEventArgs whose SelectValue holds one or more ports separated by commas.
        /// </summary>
        public RelayCommand<object> AddFtpPortCommand { get; private set; }

        public RelayCommand<object> RemoveFtpPortCommand { get; private set; }

        public RelayCommand SaveFtpPowerCommand { get; private set; }

        /// <summary>
        /// Bound per row; the parameter is the row whose is_restrict value is to be sent.
        /// </summary>
        public RelayCommand<object> SetSinglePowerCommand { get; private set; }

        public RelayCommand AddCommand { get; private set; }

        public RelayCommand<object> EditCommand { get; private set; }

        public RelayCommand<object> DeleteCommand { get; private set; }

        /// <summary>
        /// Opens the editor for the current SelectItem, which SelectionCommand keeps up to date.
        /// </summary>
        public RelayCommand<MouseButtonEventArgs> ListViewDoubleClickCommand { get; private set; }

        public RelayCommand<object> SelectionCommand { get; private set; }

        /// <summary>
        /// Shared constructor body: passes the machine id to OnSetMachine, then creates every
        /// command and the binding used for the global switch.
        /// </summary>
        private void MainViewModelEx(String machineId)
        {
            // Runs before the commands exist, so nothing here may depend on them.
            OnSetMachine(machineId);
            AddCommand = new RelayCommand(Add);
            EditCommand = new RelayCommand<object>(Edit);
            DeleteCommand = new RelayCommand<object>(Delete);
            SetSinglePowerCommand = new RelayCommand<object>(SetSinglePower);
            SelectionCommand = new RelayCommand<object>(SelectionChange);
            ListViewDoubleClickCommand = new RelayCommand<MouseButtonEventArgs>(ListViewDoubleClick);
            // SavePower treats a parameter of "1" as the remote desktop alert toggle and any other
            // value as the global switch.
            SaveCommand = new RelayCommand<object>(SavePower);
            // Binding to this instance's LoginRestrictPower, so the view can attach the global
            // switch without naming the view model itself.
            PowerDateBinding = new System.Windows.Data.Binding()
            {
                Source = this,
                Path = new System.Windows.PropertyPath("LoginRestrictPower"),
            };

            AddFtpPortCommand = new RelayCommand<object>(AddFtpPort);
            RemoveFtpPortCommand = new RelayCommand<object>(RemoveFtpPort);
            SaveFtpPowerCommand = new RelayCommand(SaveFtpPower);
        }

        /// <summary>
        /// Loads all state from the server the first time the window opens; later opens only hide
        /// the mask and defer to the base class.
        /// </summary>
        protected override void WindowLoad(object e)
        {
            // HasAlreadyGetData short-circuits reloading, so the RPC queries below run only once
            // per data load.
            if (HasAlreadyGetData)
            {
                ShowMask = false;
                base.WindowLoad(e);
                return;
            }

            // Mask stays up until the dispatched list fill at the end clears it.
            ShowMask = true;
            bool is_restrict = false;
            JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
            lr_api.call_get_login_restrict_power(hids, ref is_restrict, true);
            LoginRestrictPower = is_restrict;

            // Windows path: reveals the port area and overwrites the default 3389 only if the port
            // query succeeds; a failed query leaves both fields as they were.
            if (Server.ServerOS == OSType.ePLANTFORM_WINDOWS)
            {
                ShowRemotePort = System.Windows.Visibility.Visible;

                uint ret_port = 0;
                if (lr_api.call_get_remote_desktop_port(hids, ref ret_port, true))
                {
                    // Keeping DefaultRemotePort equal to the server value is what lets
                    // SaveRomotePort skip saving when the text is unchanged.
                    DefaultRemotePort = ret_port;
                    RemotePort = ret_port.ToString();
                }

                bool ret_re = false;
                if (lr_api.call_get_remote_desktop_crack_param(hids, ref ret_re, true))
                {
                    RemotePortNotify = ret_re;
                }
            }

            // Linux path: the SSH port field is filled only in test mode, while the FTP section is
            // always loaded.
            if (Server.ServerOS == OSType.ePLANTFORM_LINUX)
            {
                ShowLinuxArea = System.Windows.Visibility.Visible;
                if (PublicResource.IsTestMode())
                {
                    ShowSSHPower = System.Windows.Visibility.Visible;

                    uint ret_port = 0;
                    if (lr_api.call_get_remote_desktop_port(hids, ref ret_port, true))
                    {
                        DefaultRemotePort = ret_port;
                    }
                    else
                    {
                        // Falls back to 22 when the port query fails, so RemotePort still shows a
                        // number.
                        DefaultRemotePort = 22;
                    }
                    RemotePort = DefaultRemotePort.ToString();
                }
                // Queries FTP status and ports; returns early without showing the FTP section if
                // the status query fails.
                LoadLinuxFunc();
            }

            // A fresh collection replaces any earlier one, so the UI rebinds to an empty list
            // before the rows are posted.
            UserRestrictInfos = new ObservableCollection<UserRestrictInfo_UI>();
            List<UserRestrictInfo_V2> list_rules = new List<UserRestrictInfo_V2>();
            lr_api.call_get_all_restrict_infos_v2(hids, list_rules, true);
            // Rows are added through Dispatcher.BeginInvoke; ShowMask is cleared only inside this
            // callback, after the list is filled.
            Dispatcher.BeginInvoke(new Action(() => {
                // Set unconditionally; whether it shows depends on RuleExist below.
                this.Message = "您还未添加登录规则，请点击左侧添加按钮进行添加！";
                list_rules.ForEach(A => UserRestrictInfos.Add(SetDesc(UserRestrictInfo_UI.RpcToLocal(A))));

                // Placeholder row appended after the real rules; Add inserts before it at Count -
                // 1 so it stays last.
                UserRestrictInfos.Add(new UserRestrictInfo_UI() { IsData = false });
                // With zero rules Count is 1 (placeholder only), so the hint becomes Visible; with
                // two rules Count is 3 and it collapses.
                this.RuleExist = UserRestrictInfos.Count > 1 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                this.ShowMask = false;
            }));

            base.WindowLoad(e);
        }

        /// <summary>
        /// Loads Linux-only FTP anti-cracking state: status, visibility of the FTP section and the
        /// monitored port list.
        /// </summary>
        private void LoadLinuxFunc()
        {

            MessageTooltip = "SSH使用Public Key方式登录系统时, 如果遇到无法登录的情况, 请关闭登录防护功能。";
            LstFtpPort = new ObservableCollection<uint>();
            FtpPreventCrackingManager fpc_api = new FtpPreventCrackingManager();
            uint power = 0;
            ECR ec1 = fpc_api.call_get_ftp_prevent_cracking_status(hids, ref power, true);
            // On a failed status query the method stops here, so ShowFtpPower stays collapsed and
            // the port list stays empty.
            if(!ec1)
            {
                return;
            }
            // Any non-zero status counts as on; for example 0 gives false and 1 gives true.
            this.FtpPower = power == 0 ? false : true;
            ShowFtpPower = System.Windows.Visibility.Visible;

            // Ports come back as ushort and are widened to uint when added; the additions are
            // posted to the dispatcher.
            List<ushort> lstPort = new List<ushort>();
            fpc_api.call_get_ftp_listen_ports(this.hids, lstPort, true);
            if (lstPort != null && lstPort.Count > 0)
            {
                Dispatcher.BeginInvoke(new Action(() => {
                    lstPort.ForEach(A=>LstFtpPort.Add(A));
                }));
            }
        }

        /// <summary>
        /// Tracks the row selected in the list for double-click editing; anything that is not
        /// exactly a UserRestrictInfo_UI clears the selection.
        /// </summary>
        private void SelectionChange(object para)
        {
            // The test compares the runtime type name, so null and any other type both reset
            // SelectItem to null.
            if (para == null || para.GetType().Name != "UserRestrictInfo_UI")
            {
                this.SelectItem = null;
                return;
            }
            this.SelectItem = (para as UserRestrictInfo_UI);
        }

        /// <summary>
        /// Sends a single rule's on/off state; the row's is_restrict value at call time chooses
        /// between the open and close requests.
        /// </summary>
        private void SetSinglePower(object param)
        {
            UserRestrictInfo_UI user = (param as UserRestrictInfo_UI);
            if (user == null)
            {
                return;
            }
            ShowMask = true;

            JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
            // On a failed request the callback inverts is_restrict, so the row goes back to its
            // previous state; ShowMask is cleared either way.
            if (user.is_restrict)
            {
                lr_api.open_user_restrict_end += new open_user_restrict_end_delegate((ec, user_param) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // ec converts to false on failure; only then is the toggle reverted.
                        if (!ec)
                        {
                            //设置失败 恢复默认值
                            user.is_restrict = !user.is_restrict;
                        }
                        this.ShowMask = false;
                    }));
                });
                lr_api.call_open_user_restrict_async(hids,user.uid);

            }
            else
            {
                lr_api.close_user_restrict_end += new close_user_restrict_end_delegate((ec, user_param) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!ec)
                        {
                            //设置失败 恢复默认值
                            user.is_restrict = !user.is_restrict;
                        }
                        this.ShowMask = false;
                    }));
                });
                lr_api.call_close_user_restrict_async(hids,user.uid);
            }
        }

        /// <summary>
        /// Opens the editor for a new rule, sends it on confirmation and inserts it into the list
        /// only after the server accepts it.
        /// </summary>
        private void Add()
        {
            // The user list offered in the editor drops every uid that already has a rule (the
            // placeholder's uid is included in that comparison), so each user gets at most one
            // rule.
            List<JRpc.WinSysInfoUser.WinSysUserInfo> list_user = CommonResource.GetAllSysUsers(this.ServerKey);
            //移除已经设定的
            list_user.RemoveAll(U => this.UserRestrictInfos.Select(A => A.uid).ToList().Contains(U.uid));

            UserRestrictInfo_UI item = new UserRestrictInfo_UI();
            // New rules start with the 0x04 bit set, the same bit SetNotify turns on or off across
            // all rows.
            item.alarm_method = 4;

            var view_model = new RestrictEditViewModel();
            view_model.rule_item = item;
            view_model.UserList = list_user;

            // A null or false dialog result means the user cancelled, and nothing is sent.
            DialogHelper.ShowDialog(view_model, new RestrictEdit(), (dialogResult) =>
            {
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }
             
                // Summaries are computed before sending so the inserted row shows them at once.
                item = SetDesc(item);
                //确认添加
                ShowMask = true;
                UserRestrictInfo_V2 rule = UserRestrictInfo_UI.LocalToRpc(item);
                JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
                lr_api.set_user_restrict_v2_end += new set_user_restrict_v2_end_delegate((ec, user_param) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ec)
                        {
                            // Inserting at Count - 1 keeps the placeholder row last; for example
                            // with one rule plus the placeholder, the new rule goes to index 1.
                            this.UserRestrictInfos.Insert(this.UserRestrictInfos.Count - 1, item);
                            this.RuleExist = UserRestrictInfos.Count > 1 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                        }
                        ShowMask = false;
                    }));
                });
                lr_api.call_set_user_restrict_v2_async(hids, rule.uid, rule);
            });
        }

        /// <summary>
        /// Deletes a rule after user confirmation; the row leaves the list only if the server
        /// reports success.
        /// </summary>
        private void Delete(object param)
        {
            UserRestrictInfo_UI user = (param as UserRestrictInfo_UI);
            if (user == null)
            {
                return;
            }

            // Any answer other than OK aborts before any RPC is made.
            if (MessageBox.Show((Window)PublicResource.GetBaseWindow(this.ViewSource), "是否确定要删除该数据？", MessageBoxButton.OKCancel, "", "") != MessageBoxResult.OK)
            {
                return;
            }

            ShowMask = true;
            JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
            lr_api.del_user_restrict_end += new del_user_restrict_end_delegate((ec, user_param) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowMask = false;
                    if (ec)
                    {
                        // The mask is cleared first, whatever the outcome; on success, RuleExist
                        // is recomputed so the hint reappears once only the placeholder remains.
                        this.UserRestrictInfos.Remove(user);
                        this.RuleExist = UserRestrictInfos.Count > 1 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    }
                }));
            });
            lr_api.call_del_user_restrict_async(hids, user.uid);
        }

        /// <summary>
        /// 保存端口
        /// </summary>
        public void SaveRomotePort()
        {
            // Saves the remote desktop port only when the text differs from the last confirmed
            // value; unchanged or non-numeric text returns without any RPC.
            if (RemotePort == DefaultRemotePort.ToString())
            {
                return;
            }
            int port = 3389;
            // TryParse failure leaves the field as typed and sends nothing.
            if (!int.TryParse(RemotePort, out port))
            {
                return;
            }
            ShowMask = true;
            JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
            lr_api.set_remote_desktop_port_end += new set_remote_desktop_port_end_delegate((ec, user_param) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowMask = false;
                    // On failure the text is reset to DefaultRemotePort and the error description
                    // from ec.Desc() is shown.
                    if (!ec)
                    {
                        RemotePort = DefaultRemotePort.ToString();
                        string error_info = ec.Desc();
                        MessageBox.Show(String.Format("远程桌面连接端口修改失败：{0}", error_info));
                        return;
                    }

                    // Only a confirmed change updates DefaultRemotePort, so the next save compares
                    // against the new port.
                    DefaultRemotePort = (uint)port;
                    // Linux servers return here without the restart prompt; on Windows the user is
                    // asked whether to restart now.
                    if(Server.ServerOS == OSType.ePLANTFORM_LINUX)
                    {
                        return;
                    }

                    // Choosing restart calls the restart RPC through ServerBaseInfo; choosing not
                    // to restart leaves the new port saved.
                    MessageBoxResult r = MessageBox.Show(String.Format("远程桌面连接端口成功修改为{0}，需要重启服务器后生效，是否立即重启服务器？", DefaultRemotePort), MessageBoxButton.OKCancel, "立即重启", "暂不重启");
                    if (r == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    ServerBaseInfo ser = new ServerBaseInfo();
                    ser.call_restart_computer_async(hids,true);
                }));
            });
            lr_api.call_set_remote_desktop_port_async(hids,(uint)port);
        }

        /// <summary>
        /// Makes the clicked row the selection and opens the shared editor for it.
        /// </summary>
        private void Edit(object param)
        {
            UserRestrictInfo_UI item = (param as UserRestrictInfo_UI);
            if (item == null)
            {
                return;
            }
            SelectItem = item;
            edit_impl();
        }

        /// <summary>
        /// Ignores double-clicks when nothing is selected or when the selection is the placeholder
        /// row.
        /// </summary>
        private void ListViewDoubleClick(MouseButtonEventArgs e)
        {
            if (SelectItem == null || !SelectItem.IsData)
            {
                return;
            }
            edit_impl();
        }

        /// <summary>
        /// Shows the editor for SelectItem on a clone, sends the edited rule and swaps it into the
        /// list by uid on success.
        /// </summary>
        private void edit_impl()
        {
            if (SelectItem == null)
            {
                return;
            }
            List<JRpc.WinSysInfoUser.WinSysUserInfo> list_user = CommonResource.GetAllSysUsers(this.ServerKey);
            // Keeps only the system user whose uid matches the rule, so the editor cannot move the
            // rule to another user.
            list_user.RemoveAll(A => A.uid != SelectItem.uid);

            var dialogVm = new RestrictEditViewModel();
            dialogVm.UserList = list_user;
            // With exactly one match this selects index 0; if the user no longer exists, the list
            // is empty and the index becomes -1.
            dialogVm.UserSelectIndex = list_user.Count - 1;

            // Editing a clone means a cancelled dialog leaves the displayed row untouched.
            dialogVm.rule_item = SelectItem.GetClone();
            // Each empty-list hint in the editor is hidden when its list already has entries.
            if (dialogVm.rule_item.IPAddress.Count > 0)
            {
                dialogVm.IPExist = Visibility.Collapsed;
            }
            if (dialogVm.rule_item.Times.Count > 0)
            {
                dialogVm.TimeExist = Visibility.Collapsed;
            }
            if (dialogVm.rule_item.PCNames.Count > 0)
            {
                dialogVm.PCNameExist = Visibility.Collapsed;
            }

            DialogHelper.ShowDialog(dialogVm, new RestrictEdit(), (dialogResult) =>
            {
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }
                
                // Summaries are recomputed on the edited clone so the replacing row shows current
                // counts.
                dialogVm.rule_item = SetDesc(dialogVm.rule_item);

                ShowMask = true;
                UserRestrictInfo_V2 rule = UserRestrictInfo_UI.LocalToRpc(dialogVm.rule_item);
                JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
                lr_api.set_user_restrict_v2_end += new set_user_restrict_v2_end_delegate((ec, user_param) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowMask = false;
                        if (!ec)
                        {
                            return;
                        }
                        // Finds the row by uid and replaces it with the edited clone; the other
                        // rows stay where they are.
                        for (int i = 0; i < UserRestrictInfos.Count; i++)
                        {
                            if (UserRestrictInfos[i].uid == SelectItem.uid)
                            {
                                UserRestrictInfos[i] = dialogVm.rule_item;
                                break;
                            }
                        }
                        // The selection is cleared only after a successful save; a failed save
                        // keeps it.
                        SelectItem = null;
                    }));
                });
                lr_api.call_set_user_restrict_v2_async(hids,rule.uid,rule);
            });
        }

        /// <summary>
        /// Adds FTP ports from text, sends the full resulting list to the server in one call, and
        /// updates the UI list only after success.
        /// </summary>
        private void AddFtpPort(object para)
        {
            JListBoxEventArgs ee = (para as JListBoxEventArgs);
            if (ee == null || String.IsNullOrEmpty(ee.SelectValue.ToString()))
            {
                return;
            }
            // Starts from the ports already shown, so the server receives the complete list rather
            // than just the new entries.
            List<ushort> lstPorts = LstFtpPort.Select(A => (ushort)A).ToList();
            //ftp端口可能是多个，分隔符为：","、"，"
            String[] ports = ee.SelectValue.ToString().Split(new String[] { ",", "，" }, StringSplitOptions.RemoveEmptyEntries);
            // Pieces that do not parse as integers are skipped.
            foreach (String port in ports)
            {
                int port_ = 0;
                if (int.TryParse(port, out port_))
                {
                    lstPorts.Add((ushort)port_);
                }
            }
            // The limit is checked on the combined list; for example 127 existing ports plus two
            // new ones gives 129, and nothing is sent.
            if (lstPorts.Count > 128)
            {
                MessageBox.Show("FTP监控端口最多只能允许128个.");
                return;
            }
            FtpPreventCrackingManager fpc_api = new FtpPreventCrackingManager();
            // A failed call returns without changing LstFtpPort, so the UI keeps matching the last
            // accepted list.
            ECR ec = fpc_api.call_set_ftp_listen_ports(this.hids, lstPorts.ToArray(), true);
            if (!ec)
            {
                return;
            }
            // Only ports not already shown are added; for example existing [21] with input
            // "21,2121" sends [21, 21, 2121] and then adds just 2121.
            lstPorts = lstPorts.Where(A => !LstFtpPort.Contains(A)).ToList();
            lstPorts.ForEach(A=>LstFtpPort.Add(A));
        }

        /// <summary>
        /// Removes a single FTP port by sending the list without it and then removing it locally.
        /// </summary>
        private void RemoveFtpPort(object para)
        {
            JListBoxEventArgs ee = (para as JListBoxEventArgs);
            if (ee == null || String.IsNullOrEmpty(ee.SelectValue.ToString()))
            {
                return;
            }
            int port = 0;
            if(!int.TryParse(ee.SelectValue.ToString(),out port))
            {
                return;
            }
            List<ushort> lstPorts = LstFtpPort.Select(A => (ushort)A).ToList();
            // Remove drops only the first matching entry.
            lstPorts.Remove((ushort)port);

            FtpPreventCrackingManager fpc_api = new FtpPreventCrackingManager();
            ECR ec = fpc_api.call_set_ftp_listen_ports(this.hids, lstPorts.ToArray(), true);
            if (!ec)
            {
                return;
            }
            // Local removal happens only after the server accepted the reduced list.
            LstFtpPort.Remove((uint)port);
        }

        /// <summary>
        /// Sends the FTP anti-cracking switch; does nothing unless LoadLinuxFunc made the FTP
        /// section visible.
        /// </summary>
        private void SaveFtpPower()
        {
            // This guard also covers the SavePower cascade, which calls here only when the section
            // is visible.
            if (ShowFtpPower != System.Windows.Visibility.Visible)
            {
                return;
            }
            FtpPreventCrackingManager fpc_api = new FtpPreventCrackingManager();
            // The current FtpPower value chooses between start and stop; on failure the callback
            // inverts it and then posts ShowMask = false.
            if (FtpPower)
            {
                fpc_api.start_ftp_prevent_cracking_end += new start_ftp_prevent_cracking_end_delegate((ec, user_param) => {
                    if (!ec)
                    {
                        FtpPower = !FtpPower;
                    }
                    Dispatcher.BeginInvoke(new Action(() => { this.ShowMask = false; }));
                });
                fpc_api.call_start_ftp_prevent_cracking_async(hids);
                return;
            }

            fpc_api.stop_ftp_prevent_cracking_end += new stop_ftp_prevent_cracking_end_delegate((ec, user_param) => {
                if (!ec)
                {
                    FtpPower = !FtpPower;
                }
                Dispatcher.BeginInvoke(new Action(() => { this.ShowMask = false; }));
            });
            fpc_api.call_stop_ftp_prevent_cracking_async(hids);
        }

        /// <summary>
        /// Fills the three summary texts of a rule in place and returns the same instance: an empty
        /// list gets a "none configured" text, one entry is shown as is, and more give a count.
        /// </summary>
        private UserRestrictInfo_UI SetDesc(UserRestrictInfo_UI item)
        {
            if (item.IPAddress.Count == 0)
            {
                item.IPAddressDesc = "尚未配置IP规则";
            }
            else
            {
                // For example IPAddress ["a", "b", "c"] gives the count text with 3, while ["a"]
                // shows "a" itself.
                item.IPAddressDesc = item.IPAddress.Count > 1 ? String.Format("已配置 {0} 条IP规则", item.IPAddress.Count) : item.IPAddress[0];
            }

            if (item.Times.Count == 0)
            {
                item.TimesDesc = "尚未配置时间规则";
            }
            else
            {
                item.TimesDesc = item.Times.Count > 1 ? String.Format("已配置 {0} 条时间规则", item.Times.Count) : item.Times[0];
            }

            if (item.PCNames.Count == 0)
            {
                item.PCNamesDesc = "尚未配置计算机名规则";
            }
            else
            {
                item.PCNamesDesc = item.PCNames.Count > 1 ? String.Format("已配置 {0} 条计算机名规则", item.PCNames.Count) : item.PCNames[0];
            }
            return item;
        }

        /// <summary>
        /// Sends either the remote desktop alert flag (parameter "1") or the global protection
        /// switch; on failure the matching flag is inverted again.
        /// </summary>
        private void SavePower(object prar = null)
        {
            ShowMask = true;
            JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
            // Alert path: its callback inverts RemotePortNotify on failure and clears the mask.
            if (prar != null && prar.ToString() == "1")
            {
                lr_api.set_remote_desktop_crack_param_end += new set_remote_desktop_crack_param_end_delegate((ec, user_param) =>
                {
                    if(!ec)
                    {
                        RemotePortNotify = !RemotePortNotify;
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.ShowMask = false;
                    }));
                });
                lr_api.call_set_remote_desktop_crack_param_async(hids,RemotePortNotify);
                return;
            }
            lr_api.set_login_restrict_power_end += new set_login_restrict_power_end_delegate((ec, user_param) => {

                // Global switch failure: the switch is inverted and the mask is cleared.
                if (!ec)
                {
                    LoginRestrictPower = !LoginRestrictPower;
                    Dispatcher.BeginInvoke(new Action((() =>
                    {
                        this.ShowMask = false;
                    })));
                    return;
                }

                // When protection was switched off on a Linux server with FTP control available,
                // FTP anti-cracking is also switched off.
                if (!this.LoginRestrictPower && this.ShowFtpPower == System.Windows.Visibility.Visible && this.Server.ServerOS == OSType.ePLANTFORM_LINUX)
                {
                    FtpPower = this.LoginRestrictPower;
                    SaveFtpPower();
                    // Returns without clearing the mask here; SaveFtpPower's completion callback
                    // clears it instead.
                    return;
                }

                Dispatcher.BeginInvoke(new Action((() =>
                {
                    this.ShowMask = false;
                })));
            });
            lr_api.call_set_login_restrict_power_async(hids,LoginRestrictPower);
        }

        /// <summary>
        /// Sends the login notify setting and, if the call succeeds, sets or clears the 0x04 bit of
        /// alarm_method on every row, the placeholder included.
        /// </summary>
        public bool SetNotify(Boolean notify)
        {
            JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
            ECR ec = lr_api.call_set_remote_desktop_user_login_notify(hids, notify, true);
           
            //级联UI设置
            if (ec && UserRestrictInfos != null && UserRestrictInfos.Count > 0)
            {
                foreach (UserRestrictInfo_UI user in UserRestrictInfos)
                {
                    if (notify)
                    {
                        // Setting the bit: for example alarm_method 1 becomes 5.
                        user.alarm_method = user.alarm_method | 0x04;
                        continue;
                    }
                    // Clearing with mask 0xfffffffb removes only the 0x04 bit: for example 5
                    // becomes 1, and 1 stays 1.
                    user.alarm_method = user.alarm_method & 0xfffffffb;
                }
            }

            return ec;
        }

        /// <summary>
        /// Sends the remote desktop alert flag and updates RemotePortNotify only when the server
        /// accepts it.
        /// </summary>
        public bool SetRemotePortNotify(Boolean notify)
        {
            JRpc.LoginRestrict.LoginRestrict lr_api = new JRpc.LoginRestrict.LoginRestrict();
            ECR ec = lr_api.call_set_remote_desktop_crack_param(hids, notify, true);
            if (ec)
            {
                RemotePortNotify = notify;
            }
            return ec;
        }
        
        /// <summary>
        /// Clears and drops both observable lists before the base class disposes, so bound views
        /// see them emptied.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (UserRestrictInfos != null)
            {
                UserRestrictInfos.Clear();
                UserRestrictInfos = null;
            }
            if (LstFtpPort != null)
            {
                LstFtpPort.Clear();
                LstFtpPort = null;
            }
            base.Dispose(disposing);
        }
    }
}
