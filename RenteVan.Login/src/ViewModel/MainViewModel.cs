/*
 * Drives a login window with two modes: a direct host login through YSLogin and a cloud account
 * login through YSCloudLogin. Saved accounts live in config\UserLogin.ini as a list encrypted by
 * JsonHelper. Every change rereads that file with GetLoginUsers, edits the returned list and
 * writes it back with SaveLoginUsers, which keeps it sorted newest first. LoadedCommand must run
 * before the other commands, because WindowLoad fills LoginUsers, both visible lists and both
 * selected users, which the commands then use. Each login attempt first claims a named mutex so
 * that a second login to the same host or account is turned away. Outcomes reach the views as
 * Messenger notifications keyed by eNotifyType names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;
using JRpc;
using JRpc.ServerBaseInfo;
using System.Collections.ObjectModel;
using RenteVan.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.IO;
using System.Threading;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.Login.ViewModel
{
    /// <summary>
    /// Keeps one selected user per mode. The direct and cloud halves share LoginUsers, the mask
    /// flag and the saved-users file, but each has its own connection object and selection.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// 登录对象
        /// </summary>
        YSLogin login { get; set; }

        #region 单机登录
        /// <summary>
        /// 单机用户列表
        /// </summary>
        private ObservableCollection<UserInfo> singleUsers;
        /// <summary>
        /// Hosts shown for direct login, built by WindowLoad from the LoginUsers entries whose
        /// IsMultiUser is false; SingleRemoveUser removes from it in place. Like the other
        /// properties here, the setter raises a change only when a different reference is assigned.
        /// </summary>
        public ObservableCollection<UserInfo> SingleUsers
        {
            get
            {
                return singleUsers;
            }
            set
            {
                if (singleUsers != value)
                {
                    singleUsers = value;
                    RaisePropertyChanged("SingleUsers");
                }
            }
        }

        /// <summary>
        /// 当前登录用户信息
        /// </summary>
        private UserInfo singleSelectUser;
        /// <summary>
        /// User whose address and credentials SingleLoginExecute and login_agin send. After
        /// WindowLoad it is not left null: when no host is saved, or when the selected one is
        /// deleted, a new UserInfo takes its place.
        /// </summary>
        public UserInfo SingleSelectUser
        {
            get
            {
                return singleSelectUser;
            }
            set
            {
                if (singleSelectUser != value)
                {
                    singleSelectUser = value;
                    RaisePropertyChanged("SingleSelectUser");
                }
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        public RelayCommand<object> SingleLoginCommand { get; private set; }

        /// <summary>
        /// 删除用户
        /// </summary>
        public RelayCommand<object> SingleRemoveUserCommand { get; private set; }

        /// <summary>
        /// 记住密码
        /// </summary>
        public RelayCommand SingleRemeberCommand { get; private set; }

        /// <summary>
        /// 登录命令执行方法
        /// </summary>
        /// <param name="param"></param>
        private void SingleLoginExecute(object param)
        {
            // The connection object is created on the first login, and its five events are wired
            // only then. Later attempts and login_agin reuse the same object and handlers.
            if (login == null)
            {
                login = new YSLogin();
                login.OnConnectFail += new EventHandler(login_OnConnectFail);
                login.OnConnectSuccess += new EventHandler(login_OnConnectSuccess);
                login.OnDisconnnet += new EventHandler(login_OnDisconnnet);
                login.OnResetConnectFail += new EventHandler(login_OnResetConnectFail);
                login.OnResetConnectSuccess += new EventHandler(login_OnResetConnectSuccess);
            }

            if (SingleSelectUser.Ip.Contains(":"))
            {
                SingleSelectUser.hids = new string[] { "tcp:" + SingleSelectUser.Ip };
            }
            else
            {
                SingleSelectUser.Ip = SingleSelectUser.Ip.Length > 50 ? SingleSelectUser.Ip.Substring(0, 50) : SingleSelectUser.Ip;
                SingleSelectUser.hids = new string[] { "tcp:" + SingleSelectUser.Ip + ":5555" };
            }

            // A second password kept from an earlier session is sent only when the user chose to
            // remember it.
            if (!SingleSelectUser.IsMemoryPassWord)
            {
                SingleSelectUser.PassWordAgin = string.Empty;
            }

            //判断有没有已登录的地址
            if (SingleUsers.Where(A => A.Ip == SingleSelectUser.Ip).FirstOrDefault() == null)          
            {
                // An address that is not among the saved hosts also starts without a second
                // password, so one held in the selection for another host is not sent to the new
                // one.
                SingleSelectUser.PassWordAgin = string.Empty;          
            }

            try
            {
                if (Mutex.OpenExisting(SingleSelectUser.hids[0]) != null)
                {
                    Messenger.Default.Send(new NotificationMessage(this, false, "该IP地址(或域名)的客户端已登录"), eNotifyType.LoginExist.ToString());
                    return;
                }
            }
            catch (Exception)
            { }

            // The mutex is claimed before Connect. login_OnConnectFail calls
            // PublicResource.ReleaseMutex, so a failed attempt does not block the next one.
            PublicResource.CreateMutex(SingleSelectUser.hids[0]);

            // The mask stays up while the attempt runs; login_OnConnectFail lowers it.
            ShowMask = true;
            login.Connect(SingleSelectUser.hids, SingleSelectUser.UserName, SingleSelectUser.PassWord, SingleSelectUser.PassWordAgin);
        }

        /// <summary>
        /// 设置记住密码
        /// </summary>
        private void SetSingleRemeber()
        {
            // Runs from SingleRemeberCommand. Turning remembering off drops the stored second
            // password at once, and SingleLoginExecute repeats the same check before it connects.
            if (!SingleSelectUser.IsMemoryPassWord)
            {
                SingleSelectUser.PassWordAgin = string.Empty;
            }
        }

        /// <summary>
        /// 连接失败
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void login_OnConnectFail(object sender, EventArgs e)
        {
            // ShowMask is set directly. The mutex release and the SingleLoginFail notification,
            // which carries login.LoginError as its content, run through Dispatcher.Invoke; that
            // call waits for the UI thread to finish them before the handler returns.
            ShowMask = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PublicResource.ReleaseMutex();

                Messenger.Default.Send(new NotificationMessage(this, login.LoginError, string.Empty), eNotifyType.SingleLoginFail.ToString());
            }));
        }

        /// <summary>
        /// 连接成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void login_OnConnectSuccess(object sender, EventArgs e)
        {
            //保存登录模式
            ClientConfigOperate.CacheConfig.LoginMode = "0";
            // Records mode 0 for the direct path (the cloud path records 1) in the cached client
            // config and writes it out.
            ClientConfigOperate.SaveConfig();

            MachineInfo info = login.server;

            info.onlineStatus = 1;

            //获取机器号
            string newMachineId = "";
            JRpc.ServerBaseInfo.ServerBaseInfo mc = new JRpc.ServerBaseInfo.ServerBaseInfo();
            mc.call_get_machine_id(SingleSelectUser.hids, ref newMachineId);
            // When the server returns no machine id, a new GUID with its hyphens removed (32 hex
            // digits) is used instead, so CreateServerVM always gets a non-empty id.
            info.newMachineId = string.IsNullOrEmpty(newMachineId) ? Guid.NewGuid().ToString().Replace("-", "") : newMachineId;

            //获取机器系统类型
            uint ostype = 0;
            JRpc.ServerBaseInfo.ServerBaseInfo os = new JRpc.ServerBaseInfo.ServerBaseInfo();
            os.call_get_os_type(SingleSelectUser.hids, ref ostype);
            // ostype starts at 0 and keeps that value unless the RPC call sets it. The number is
            // then cast straight to OSType.
            info.ServerOS = (OSType)Convert.ToInt32(ostype);                     

            //设置成功登录时间
            SingleSelectUser.Time = DateTime.Now;

            //保存登录用户信息
            SingleSaveLoginUsers();

            //准备主界面数据
            CommonResource.MainWindowType = 1;
            // The shared CommonResource values are set before CreateServerVM, so they are already
            // in place when its callback announces the login.
            CommonResource.SelectServer = info;

            // The SingleLogin notification is sent only from the CreateServerVM callback. When
            // PublicResource.SystemVer is "1", it waits further until GetProtectLevelAsync reports
            // a level; that level is not used.
            CommonResource.CreateServerVM(info.newMachineId, () =>
                {
                    //判断系统版本
                    if (PublicResource.SystemVer == "1")
                    {
                        ProtectLevelViewModel viewmodel = ProtectLevelViewModel.CreateInstance();
                        viewmodel.GetProtectLevelAsync((uint level) =>
                            {
                                Messenger.Default.Send(new NotificationMessage(this, true, ""), eNotifyType.SingleLogin.ToString());
                            });
                    }
                    else
                    {
                        //通知界面变换
                        Messenger.Default.Send(new NotificationMessage(this, true, ""), eNotifyType.SingleLogin.ToString());
                    }
                });            
        }

        /// <summary>
        /// 重连失败
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void login_OnResetConnectFail(object sender, EventArgs e)
        {
            // Unlike the connect-fail handler, the reconnect and disconnect handlers queue their
            // notification with BeginInvoke and return at once. This one passes login.ConnectCount
            // as the content.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Messenger.Default.Send(new NotificationMessage(this, login.ConnectCount, string.Empty), eNotifyType.SingleResetLoginFail.ToString());
            }));
        }

        /// <summary>
        /// 重连成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void login_OnResetConnectSuccess(object sender, EventArgs e)
        {
            // Passes the reconnected server object, login.server, as the content of
            // SingleResetLoginSuccess.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Messenger.Default.Send(new NotificationMessage(this, login.server, string.Empty), eNotifyType.SingleResetLoginSuccess.ToString());
            }));
        }

        /// <summary>
        /// 断连
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void login_OnDisconnnet(object sender, EventArgs e)
        {
            // Passes login.server with SingleDisconnect.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Messenger.Default.Send(new NotificationMessage(this, login.server, string.Empty), eNotifyType.SingleDisconnect.ToString());
            }));
        }

        /// <summary>
        /// Reconnects with the given second password. It requires that SingleLoginExecute has
        /// already run, because it reuses login and the hids built there. It neither checks nor
        /// claims the mutex again.
        /// </summary>
        public void login_agin(string password)
        {
            ShowMask = true;
            SingleSelectUser.PassWordAgin = password;
            login.Connect(SingleSelectUser.hids, SingleSelectUser.UserName, SingleSelectUser.PassWord, SingleSelectUser.PassWordAgin);
        }

        /// <summary>
        /// 二次密码改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PublicResource_AgainPasswordChanged(object sender, EventArgs e)
        {
            // Runs when PublicResource raises OnResetPasswordAgain. It clears the selected host's
            // second password and rewrites that host's saved entry without it.
            SingleSelectUser.PassWordAgin = string.Empty;
            SingleSaveLoginUsers();
        }

        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="sender"></param>
        private void SingleRemoveUser(object sender)
        {
            // sender is the address of the row to delete. A null sender does nothing, and a Cancel
            // answer stops before anything is removed.
            if (sender == null)
            {
                return;
            }

            string userIP = sender.ToString();

            //用户确认
            if (MessageBox.Show(string.Format("确定要删除IP地址(或域名) [{0}] 吗？)", userIP), "", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            { return; }

            //界面列表移除
            UserInfo tempUser = SingleUsers.Where(A => A.Ip == userIP).FirstOrDefault();
            // The host is dropped from three places in turn: the visible list, LoginUsers and the
            // file. The file is reread for this step rather than rebuilt from LoginUsers, and
            // every entry with that Ip is removed from both.
            SingleUsers.Remove(tempUser);

            //内存信息移除           
            LoginUsers.RemoveAll(A => A.Ip == userIP);

            //内存文件信息移除
            List<UserInfo> users = GetLoginUsers();
            users.RemoveAll(A => A.Ip == userIP);
            SaveLoginUsers(users);

            //登录用户移除
            if (SingleSelectUser.Ip != userIP)
            {
                // The selection moves only when the deleted address was the selected one. It goes
                // to the first remaining host, or to a blank user.
                return;
            }

            //选择用户移除
            SingleSelectUser = SingleUsers.FirstOrDefault();
            // With no hosts left, a new user with empty strings keeps SingleSelectUser non-null.
            if (SingleSelectUser == null)
            {
                SingleSelectUser = new UserInfo();
                SingleSelectUser.Ip = string.Empty;
                SingleSelectUser.UserName = string.Empty;
                SingleSelectUser.PassWord = string.Empty;
                SingleSelectUser.PassWordAgin = string.Empty;
            }
        }

        /// <summary>
        /// 保存单机登录用户
        /// </summary>
        private void SingleSaveLoginUsers()
        {
            // Replaces the saved entry for the selected host, matched by Ip, with the form
            // LoginResource.ForSaving returns, then writes the whole list. Afterwards exactly one
            // saved entry has that Ip. LoginUsers in memory is not changed.
            List<UserInfo> users = GetLoginUsers();
            users.RemoveAll(A => A.Ip == SingleSelectUser.Ip);
            users.Add(LoginResource.ForSaving(SingleSelectUser));
            SaveLoginUsers(users);
        }
        #endregion

        #region 公共属性

        /// <summary>
        /// 登录用户
        /// </summary>
        private List<UserInfo> loginUsers;
        /// <summary>
        /// Every saved entry of both modes, loaded by WindowLoad. Because it is a plain List,
        /// removals such as those in the delete handlers raise no change; only assigning a new list
        /// does.
        /// </summary>
        public List<UserInfo> LoginUsers
        {
            get
            {
                return loginUsers;
            }
            set
            {
                if (loginUsers != value)
                {
                    loginUsers = value;
                    RaisePropertyChanged("LoginUsers");
                }
            }
        }

        private bool showMask;
        /// <summary>
        /// Overlay flag. The login commands and login_agin raise it, and login_OnConnectFail lowers
        /// it.
        /// </summary>
        public bool ShowMask
        {
            get
            {
                return showMask;
            }
            set
            {
                if (showMask != value)
                {
                    showMask = value;
                    RaisePropertyChanged("ShowMask");
                }
            }
        }

        /// <summary>
        /// 蒙版层消息
        /// </summary>
        private string maskMessage;
        public string MaskMessage
        {
            get
            {
                return maskMessage;
            }
            set
            {
                if (maskMessage != value)
                {
                    maskMessage = value;
                    RaisePropertyChanged("MaskMessage");
                }
            }
        }

        /// <summary>
        /// 版本号
        /// </summary>
        private string verNum;
        /// <summary>
        /// Set by WindowLoad to "v" followed by the current client version.
        /// </summary>
        public string VerNum
        {
            get
            {
                return verNum;
            }
            set
            {
                if (verNum != value)
                {
                    verNum = value;
                    RaisePropertyChanged("VerNum");
                }
            }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 窗体加载完成
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        /// <summary>
        /// Full path of the saved-users file. The constructor sets it before any read or write.
        /// </summary>
        string LoginUsersPath = string.Empty; 
        public MainViewModel()
        {
            // The cloud login result comes back as a Messenger message rather than an event, so
            // OnCloudConnectSuccess is registered here, once for each instance.
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.CloudConnectSuccess.ToString(), OnCloudConnectSuccess);

            PublicResource.OnResetPasswordAgain += new EventHandler(PublicResource_AgainPasswordChanged);

            LoadedCommand = new RelayCommand(() =>
            {
                WindowLoad();
            });


            // The config folder under PublicResource.GetCurrentDirectory is created if it is
            // missing, so a later save has a folder to write into. The path then ends in
            // UserLogin.ini.
            LoginUsersPath = PublicResource.GetCurrentDirectory() + @"\config";

            if (!Directory.Exists(LoginUsersPath))
            {
                Directory.CreateDirectory(LoginUsersPath);
            }

            LoginUsersPath = LoginUsersPath + @"\UserLogin.ini"; 

            //单机登录
            SingleLoginCommand = new RelayCommand<object>(SingleLoginExecute);
            SingleRemoveUserCommand = new RelayCommand<object>(SingleRemoveUser);
            SingleRemeberCommand = new RelayCommand(SetSingleRemeber);

            //云端登录
            MultiLoginCommand = new RelayCommand<object>(MultiLoginExecute);
            MultiRemoveUserCommand = new RelayCommand<object>(MultiRemoveUser);           
        }

        /// <summary>
        /// 窗体加载完成
        /// </summary>
        private void WindowLoad()
        {
            UpdtViewModel updatevm = UpdtViewModel.CreateInstance();
            VerNum = string.Format("v{0}", updatevm.ClientVersion.NowClientVer);

            //加载登录用户信息
            LoginUsers = GetLoginUsers();
            // Passwords of entries not marked to be remembered are blanked in memory only. The
            // file keeps what ForSaving stored.
            if (LoginUsers != null && LoginUsers.Count > 0)
            {
                LoginUsers.ForEach(A =>
                    {
                        if (!A.IsMemoryPassWord)
                        {
                            A.PassWord = string.Empty;
                            A.PassWordAgin = string.Empty;
                        }
                    });
            }

            if (LoginUsers == null)
            {
                LoginUsers = new List<UserInfo>();
            }
            #region 单机登录

            //当前界面数据
            SingleUsers = new ObservableCollection<UserInfo>(LoginUsers.Where(A => !A.IsMultiUser).ToList());

            //选中的用户以及明明
            SingleSelectUser = LoginResource.Copy(SingleUsers.FirstOrDefault());
            // GetLoginUsers sorts newest first and Where keeps that order, so the initial
            // selection is a LoginResource.Copy of the most recently used host. With no saved
            // host, a new UserInfo is used.
            if (SingleSelectUser == null)
            {
                SingleSelectUser = new UserInfo();
            }
            #endregion

            #region 云端登录
            // Cloud accounts are the entries with IsMultiUser set. A blank fallback is also marked
            // IsMultiUser, so it belongs to the cloud group.
            MultiUsers = new ObservableCollection<UserInfo>(LoginUsers.Where(A => A.IsMultiUser).ToList());

            MultiSelectUser = LoginResource.Copy(MultiUsers.FirstOrDefault());
            if (MultiSelectUser == null)
            {
                MultiSelectUser = new UserInfo();
                MultiSelectUser.IsMultiUser = true;
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// 获取登录用户
        /// </summary>
        /// <returns></returns>
        private List<UserInfo> GetLoginUsers()
        {
            // Builds a new list from the file on every call. When the file exists, its attributes
            // are reset to Normal before it is read, and the text is decrypted into users. Callers
            // may edit the returned list and pass it to SaveLoginUsers.
            List<UserInfo> users = new List<UserInfo>();

            string text = "";
            if (!File.Exists(LoginUsersPath) && users != null && users.Count > 0)
            {
                text = JsonHelper.Encrypt(users);
                FileOperate.Save(LoginUsersPath, text);
            }

            if (File.Exists(LoginUsersPath) && users.Count == 0)
            {
                File.SetAttributes(LoginUsersPath, FileAttributes.Normal);

                text = FileOperate.Read(LoginUsersPath);
                users = JsonHelper.Decrypt<List<UserInfo>>(text);
            }

            // A missing file or a null decrypt result yields an empty list rather than null.
            if (users == null)
            {
                users = new List<UserInfo>();
            }
            // Sorting by Time descending puts the most recently used entry first; WindowLoad
            // relies on this order to pick both initial selections.
            users = users.OrderByDescending(A => A.Time).ToList();
            return users;
        }

        /// <summary>
        /// 保存登录用户
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        private bool SaveLoginUsers(List<UserInfo> para)
        {
            // A null list is saved as an empty string; any other list is sorted newest first and
            // then encrypted. Every caller here ignores the returned result of FileOperate.Save.
            string fileInfo = string.Empty;
            if (para != null)
            {
                para = para.OrderByDescending(A => A.Time).ToList();
                fileInfo = JsonHelper.Encrypt(para);
            }

            return FileOperate.Save(LoginUsersPath, fileInfo);
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }
        
        #region 云端登录

        /// <summary>
        /// 云端登录对象
        /// </summary>
        private YSCloudLogin cloudLogin;

        /// <summary>
        /// 登录用户列表
        /// </summary>
        private ObservableCollection<UserInfo> multiUsers;
        /// <summary>
        /// Cloud accounts shown for selection, built by WindowLoad from the LoginUsers entries with
        /// IsMultiUser set.
        /// </summary>
        public ObservableCollection<UserInfo> MultiUsers
        {
            get
            {
                return multiUsers;
            }
            set
            {
                if (multiUsers != value)
                {
                    multiUsers = value;
                    RaisePropertyChanged("MultiUsers");
                }
            }
        }

        /// <summary>
        /// 当前登录用户信息
        /// </summary>
        private UserInfo multiSelectUser;
        /// <summary>
        /// Account whose UserName and PassWord the cloud login sends. After WindowLoad it is kept
        /// non-null, and any blank replacement keeps IsMultiUser set.
        /// </summary>
        public UserInfo MultiSelectUser
        {
            get
            {
                return multiSelectUser;
            }
            set
            {
                if (multiSelectUser != value)
                {
                    multiSelectUser = value;
                    RaisePropertyChanged("MultiSelectUser");
                }
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        public RelayCommand<object> MultiLoginCommand { get; private set; }

        /// <summary>
        /// 删除用户
        /// </summary>
        public RelayCommand<object> MultiRemoveUserCommand { get; private set; }

        /// <summary>
        /// 云端用户登录
        /// </summary>
        /// <param name="param"></param>
        private void MultiLoginExecute(object param)
        {
            // Here the mutex is named after the account's UserName, so the same account cannot be
            // logged in twice on this machine, even from another process. OpenExisting throws when
            // no such mutex exists, and the empty catch lets the login go on.
            try
            {
                if (System.Threading.Mutex.OpenExisting(MultiSelectUser.UserName) != null)
                {
                    MessageBox.Show("该账号已在本机登录。");
                    return;
                }
            }
            catch (Exception)
            { }

            PublicResource.CreateMutex(MultiSelectUser.UserName);

            ShowMask = true;
            if (cloudLogin == null)
            {
                // cloudLogin is created on first use with YSCloudLogin.CreateInstance. A
                // successful login returns as the CloudConnectSuccess message, which
                // OnCloudConnectSuccess handles.
                cloudLogin = YSCloudLogin.CreateInstance();
            }

            cloudLogin.Connect(MultiSelectUser.UserName, MultiSelectUser.PassWord);
        }

        /// <summary>
        /// 云端连接成功
        /// </summary>
        /// <param name="notify"></param>
        private void OnCloudConnectSuccess(NotificationMessage notify)
        {
            //保存登录模式
            ClientConfigOperate.CacheConfig.LoginMode = "1";
            // Records mode 1 for the cloud path, against 0 for the direct one.
            ClientConfigOperate.SaveConfig();

            //设置成功登录时间
            MultiSelectUser.Time = DateTime.Now;

            //保存登录用户信息
            List<UserInfo> users = GetLoginUsers();
            // Cloud entries are matched by IsMultiUser and UserName rather than by Ip, so a host
            // entry with the same name is left alone. The replacement goes only to the file;
            // LoginUsers is not changed.
            users.RemoveAll(A => A.IsMultiUser && A.UserName == MultiSelectUser.UserName);
            users.Add(LoginResource.ForSaving(MultiSelectUser));
            SaveLoginUsers(users);

            //准备多服务器主界面数据
            CommonResource.MainWindowType = (int)MainWindowType.MultiUser;
        }

        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="sender"></param>
        private void MultiRemoveUser(object sender)
        {
            // sender is the account name. A null or empty name does nothing.
            if (sender == null || string.IsNullOrEmpty(sender.ToString()))
            {
                return;
            }

            string userName = sender.ToString();
            //用户确认
            if (MessageBox.Show(string.Format("确定要删除登录用户名 [{0}] 吗？", userName), "", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            { return; }

            //界面移除
            UserInfo tempUser = MultiUsers.Where(A => A.IsMultiUser && A.UserName == userName).FirstOrDefault();
            MultiUsers.Remove(tempUser);
            // tempUser is removed from LoginUsers by reference. This matches because MultiUsers
            // was filled with the same objects taken from LoginUsers. The file is then reread, and
            // every cloud entry with that name is dropped.
            LoginUsers.Remove(tempUser);
            List<UserInfo> users = GetLoginUsers();
            users.RemoveAll(A => A.IsMultiUser && A.UserName == userName);               
            SaveLoginUsers(users);

            //登录用户移除
            if (MultiSelectUser.UserName != userName)
            {
                return;
            }

            //选择用户移除
            MultiSelectUser = MultiUsers.FirstOrDefault();

            // A blank replacement keeps IsMultiUser set and remembering off, with empty name and
            // password, so the cloud selection stays non-null.
            if (MultiSelectUser == null)
            {
                MultiSelectUser = new UserInfo();
                MultiSelectUser.IsMultiUser = true;
                MultiSelectUser.UserName = string.Empty;
                MultiSelectUser.PassWord = string.Empty;
                MultiSelectUser.IsMemoryPassWord = false;                
            }
        }
        #endregion
    }
}
