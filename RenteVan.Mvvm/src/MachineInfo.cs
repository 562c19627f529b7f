/*
 * Bindable WPF models for a host list. ServerGroup holds a group's counts, expanded state,
 * selected host and its host collection, and MachineInfo holds one host's address, session,
 * credentials, status and scan results. In both classes each setter assigns and raises
 * PropertyChanged only when the new value differs from the stored one. MachineInfo.hids has no
 * backing field and is rebuilt on every read from the global CommonResource.MainWindowType, so the
 * same host can give different endpoints in different window modes. OftenFun records how often a
 * function was used on one host, with plain auto-properties that raise no notification.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 服务器分组
    /// </summary>
    public class ServerGroup : INotifyPropertyChanged
    {
        #region 属性
        private string _id;
		public string id
        {
			get { return _id; }

			set {
				// The inequality check skips the notification when the same value is assigned
				// again, so bound views are not refreshed for a no-op write.
				if (_id != value)
				{
					_id = value;
					OnPropertyChanged("id");
				}
			}
		}
        private string _name;
        public string name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("name");
                }
            }
        }
        /// <summary>
        /// Count of hosts in the group that are switched on; it is set from outside and is not
        /// computed from promotionMachineList.
        /// </summary>
        private int _openCount;
        /// <summary>
        /// 开机服务器数量
        /// </summary>
        public int openCount
        {
            get { return _openCount; }
            set
            {
                if (_openCount != value)
                {
                    _openCount = value;
                    OnPropertyChanged("openCount");
                }
            }
        }
        private int _subCount;
        /// <summary>
        /// 服务器数量
        /// </summary>
        public int subCount
        {
            get { return _subCount; }
            set
            {
                if (_subCount != value)
                {
                    _subCount = value;
                    OnPropertyChanged("subCount");
                }
            }
        }
        private bool _isExpand;
        public bool isExpand
        {
            get { return _isExpand; }
            set 
            {
                if (_isExpand != value)
                {
                    _isExpand = value;
                    OnPropertyChanged("isExpand");
                }
            }
        }

        /// <summary>
        /// MachineInfo shows no equality overload, so this compares references: assigning a
        /// different instance with identical contents still raises SelectItem.
        /// </summary>
        private MachineInfo selectItem;
        public MachineInfo SelectItem
        {
            get { return selectItem; }
            set
            {
                if (selectItem != value)
                {
                    selectItem = value;
                    OnPropertyChanged("SelectItem");
                }
            }
        }

        /// <summary>
        /// The notification fires only when the whole collection is replaced; adding or removing
        /// items is reported by ObservableCollection's own CollectionChanged, not through this
        /// property.
        /// </summary>
        private ObservableCollection<MachineInfo> _promotionMachineList;

        public ObservableCollection<MachineInfo> promotionMachineList
        {
            get { return _promotionMachineList; }
            set
            {
                if (_promotionMachineList != value)
                {
                    _promotionMachineList = value;
                    OnPropertyChanged("promotionMachineList");
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so outside code can raise a change for any name; the string must match the
        /// property name exactly or bound views do not refresh. The null check covers the case
        /// where nothing is subscribed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    /// <summary>
    /// 主机信息
    /// </summary>
    public class MachineInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Hids 第一个是公网地址，第二个是sessionKey
        /// </summary>
        public string[] hids
        {
            // Computed on each read and never notified. Server modes build one TCP endpoint from
            // ip, multi-user modes return the shared multi-user address paired with this host's
            // session, and any other mode gives null. OftenFunViewModel.CreateInstance treats a
            // null result as a host it cannot use.
            get
            {
                if (CommonResource.MainWindowType == (int)MainWindowType.Server || CommonResource.MainWindowType == (int)MainWindowType.ServerGroup)
                {
                    if (string.IsNullOrEmpty(ip))
                    {
                        return null;
                    }
                    if (ip.IndexOf(":") == -1)
                    {
                        return new string[] { "tcp:" + ip + ":5555" };
                    }
                    else
                    {
                        return new string[] { "tcp:" + ip };
                    }
                }
                else if (CommonResource.MainWindowType == (int)MainWindowType.MultiUser || CommonResource.MainWindowType == (int)MainWindowType.MultiUserGroup)
                {
                    // With no multi-user entry, or one whose ip is empty, there is no address to
                    // pair with the session, so the result is null.
                    if (CommonResource.MultiUser == null)
                    {
                        return null;
                    }
                    if (string.IsNullOrEmpty(CommonResource.MultiUser.ip))
                    {
                        return null;
                    }
                    // The second element is this host's session and may itself be null if session
                    // was never set.
                    return new string[] { CommonResource.MultiUser.ip, session };
                }
                return null;
            }
        }
        private string _session;
        public string session
        {
            get { return _session; }
            set
            {
                if (_session != value)
                {
                    _session = value;
                    OnPropertyChanged("session");
                }
            }
        }
        private string _newMachineId;
        public string newMachineId
        {
            get { return _newMachineId; }
            set
            {
                if (_newMachineId != value)
                {
                    _newMachineId = value;
                    OnPropertyChanged("newMachineId");
                }
            }
        }
        private string _ip;
        public string ip
        {
            get { return _ip; }
            set
            {
                if (_ip != value)
                {
                    _ip = value;
                    OnPropertyChanged("ip");
                }
            }
        }
        private string mip;
        public string mIp
        {
            get { return mip; }
            set
            {
                if (mip != value)
                {
                    mip = value;
                    OnPropertyChanged("mIp");
                }
            }
        }
        private string _name;
        public string name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("name");
                }
            }
        }
        /// <summary>
        /// Starts at OSType.None until the real system type is assigned.
        /// </summary>
        private OSType serverOS = OSType.None;
        public OSType ServerOS
        {
            get { return serverOS; }
            set
            {
                if (serverOS != value)
                {
                    serverOS = value;
                    OnPropertyChanged("ServerOS");
                }
            }
        }

        private bool isChecked;
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// The field starts at 0, which the listed codes treat as normal, so a new instance reads
        /// as online until a status is set.
        /// </summary>
        private int _onlineStatus;
        /// <summary>
        /// 联机状态： -1联机异常，0正常，1正在锁定，2已锁定
        /// </summary>
        public int onlineStatus
        {
            get { return _onlineStatus; }
            set
            {
                if (_onlineStatus != value)
                {
                    _onlineStatus = value;
                    OnPropertyChanged("onlineStatus");
                }
            }
        }

        private bool initStatus;
        public bool InitStatus
        {
            get
            {
                return initStatus;
            }
            set
            {
                if (initStatus != value)
                {
                    initStatus = value;
                    OnPropertyChanged("InitStatus");
                }
            }
        }

        /// <summary>
        /// Kept as a string and never parsed here, so any text a caller assigns is shown as-is.
        /// </summary>
        private string _scanScore;
        /// <summary>
        /// 服务器健康分数
        /// </summary>
        public string scanScore
        {
            get { return _scanScore; }
            set
            {
                if (_scanScore != value)
                {
                    _scanScore = value;
                    OnPropertyChanged("scanScore");
                }
            }
        }

        private string _scanDesc;
        /// <summary>
        /// 评分描述
        /// </summary>
        public string scanDesc
        {
            get { return _scanDesc; }
            set
            {
                if (_scanDesc != value)
                {
                    _scanDesc = value;
                    OnPropertyChanged("scanDesc");
                }
            }
        }

        /// <summary>
        /// Starts as "-" so a bound view shows a dash until a version arrives.
        /// </summary>
        private string _os_version = "-";
        public string os_version
        {
            get
            {
                return _os_version;
            }
            set
            {
                if (_os_version != value)
                {
                    _os_version = value;
                    OnPropertyChanged("os_version");
                }
            }
        }
        /// <summary>
        /// Compared by reference like SelectItem, so only a different view model instance raises
        /// ServerUpdt.
        /// </summary>
        private UpdtViewModel serverUpdt;
        public UpdtViewModel ServerUpdt
        {
            get { return serverUpdt; }
            set
            {
                if (serverUpdt != value)
                {
                    serverUpdt = value;
                    OnPropertyChanged("ServerUpdt");
                }
            }
        }

        #region 多用户登录用到的属性

        /// <summary>
        /// The credentials start as String.Empty rather than null. YSLogin passes userName,
        /// password and passwordAgain straight to start_login on every attempt.
        /// </summary>
        private string _userName = System.String.Empty;
        /// <summary>
        /// 账户登录使用的用户名
        /// </summary>
        public string userName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("userName");
                }
            }
        }
        private string _password = System.String.Empty;
        /// <summary>
        /// 账户登录使用的密码
        /// </summary>
        public string password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("password");
                }
            }
        }
        /// <summary>
        /// On each reconnect attempt, YSLogin overwrites this with the value from the registered
        /// copy of the host, when that copy is found.
        /// </summary>
        private string _passwordAgain = System.String.Empty;
        public string passwordAgain
        {
            get { return _passwordAgain; }
            set
            {
                if (_passwordAgain != value)
                {
                    _passwordAgain = value;
                    OnPropertyChanged("passwordAgain");
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged 成员
        /// <summary>
        /// Same null-checked raise as in ServerGroup, with its own subscriber list for each host
        /// instance.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }

    /// <summary>
    /// 常用功能
    /// </summary>
    public class OftenFun : INotifyPropertyChanged
    {
        /// <summary>
        /// 所属服务器
        /// </summary>
        public String ServerKey { get; set; }
        /// <summary>
        /// 防护功能
        /// </summary>
        public FunctionType FunctionKey { get; set; }
        /// <summary>
        /// 功能名字
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// 访问次数
        /// </summary>
        public int VisitCount { get; set; }

        #region INotifyPropertyChanged 成员

        /// <summary>
        /// OftenFun's properties are auto-implemented and never call this, so changes to VisitCount
        /// or Name reach a bound view only if a caller raises the change by name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
