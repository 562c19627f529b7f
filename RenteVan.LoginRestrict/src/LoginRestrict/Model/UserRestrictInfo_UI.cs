/*
 * Holds one user's login restrictions as bindable properties for a WPF view and converts them to
 * and from the flat UserRestrictInfo_V2 record used by the RPC layer. RpcToLocal turns flat uint
 * arrays into display strings, such as "a - b" for IP ranges and "HH:mm - HH:mm" for time spans,
 * and LocalToRpc parses those strings back. Each rule also gets an enable flag. Every bindable
 * setter raises PropertyChanged only when the value really changes, and GetClone gives an edit
 * copy with separate lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using JRpc.LoginRestrict;
using RenteVan.Mvvm;

namespace RenteVan.LoginRestrict.Model
{
    /// <summary>
    /// 用户限制信息model、用于绑定UI显示
    /// </summary>
    public class UserRestrictInfo_UI : INotifyPropertyChanged
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        private String _uid;

        /// <summary>
        /// 用户名
        /// </summary>
        private String _uname;
        /// <summary>
        /// Starts true; unlike the other properties it has no change notification, so the UI is not
        /// told when it is set.
        /// </summary>
        private bool isData = true;

        /// <summary>
        /// 是否已经加载数据
        /// </summary>
        public bool IsData
        {
            get { return this.isData; }
            set { this.isData = value; }
        }

        /// <summary>
        /// 用户ID
        /// </summary>
        public String uid
        {
            get
            {
                return _uid;
            }
            set
            {
                // Setters in this class compare before assigning, so setting an equal value raises
                // no PropertyChanged; for strings the comparison is by value.
                if (_uid != value)
                {
                    _uid = value;
                    OnPropertyChanged("uid");
                }
            }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public String uname
        {
            get
            {
                return _uname;
            }
            set
            {
                if (_uname != value)
                {
                    _uname = value;
                    OnPropertyChanged("uname");
                }
            }
        }

        /// <summary>
        /// The three rule flags start false; RpcToLocal sets each one from whether its RPC array
        /// holds any entries.
        /// </summary>
        bool ipRuleEnable = false;
        /// <summary>
        /// 是否启用IP限制
        /// </summary>
        public bool IpRuleEnable
        {
            get { return ipRuleEnable; }
            set
            {
                if (ipRuleEnable != value)
                {
                    ipRuleEnable = value;
                    OnPropertyChanged("IpRuleEnable");
                }
            }
        }

        /// <summary>
        /// IP地址范围
        /// </summary>
        public ObservableCollection<string> IPAddress
        {
            get { return ipAddress; }
            set
            {
                // This compares references, so assigning the same collection raises nothing; Add
                // and Remove on the collection are reported by its own CollectionChanged event,
                // not by PropertyChanged("IPAddress").
                if (ipAddress != value)
                {
                    ipAddress = value;
                    OnPropertyChanged("IPAddress");
                }
            }
        }
        /// <summary>
        /// GetClone gives a clone its own copy of this collection, as of Times and PCNames.
        /// </summary>
        private ObservableCollection<string> ipAddress = new ObservableCollection<string>();

        /// <summary>
        /// IP地址描述信息
        /// </summary>
        public string IPAddressDesc
        {
            get { return ipAddressDesc; }
            set
            {
                if (ipAddressDesc != value)
                {
                    ipAddressDesc = value;
                    OnPropertyChanged("IPAddressDesc");
                }
            }
        }
        /// <summary>
        /// The three Desc texts start empty; neither conversion method reads or writes them.
        /// </summary>
        private string ipAddressDesc = string.Empty;

        bool timeRuleEnable = false;
        /// <summary>
        /// 是否启用时间限制
        /// </summary>
        public bool TimeRuleEnable
        {
            get { return timeRuleEnable; }
            set
            {
                if (timeRuleEnable != value)
                {
                    timeRuleEnable = value;
                    OnPropertyChanged("TimeRuleEnable");
                }
            }
        }

        /// <summary>
        /// 时间列表
        /// </summary>
        public ObservableCollection<string> Times
        {
            get { return times; }
            set
            {
                if (times != value)
                {
                    times = value;
                    OnPropertyChanged("Times");
                }
            }
        }
        private ObservableCollection<string> times = new ObservableCollection<string>();

        /// <summary>
        /// 时间描述
        /// </summary>
        public string TimesDesc
        {
            get { return timesDesc; }
            set
            {
                if (timesDesc != value)
                {
                    timesDesc = value;
                    OnPropertyChanged("TimesDesc");
                }
            }
        }
        private string timesDesc = string.Empty;

        bool computerNameEnable = false;
        /// <summary>
        /// 是否启用计算机名限制
        /// </summary>
        public bool ComputerNameEnable
        {
            get { return computerNameEnable; }
            set
            {
                if (computerNameEnable != value)
                {
                    computerNameEnable = value;
                    OnPropertyChanged("ComputerNameEnable");
                }
            }
        }

        /// <summary>
        /// 计算机名列表
        /// </summary>
        public ObservableCollection<string> PCNames
        {
            get { return pcNames; }
            set
            {
                if (pcNames != value)
                {
                    pcNames = value;
                    OnPropertyChanged("PCNames");
                }
            }
        }
        private ObservableCollection<string> pcNames = new ObservableCollection<string>();

        /// <summary>
        /// 计算机名列表描述
        /// </summary>
        public string PCNamesDesc
        {
            get { return pcNamesDesc; }
            set
            {
                if (pcNamesDesc != value)
                {
                    pcNamesDesc = value;
                    OnPropertyChanged("PCNamesDesc");
                }
            }
        }
        private string pcNamesDesc = string.Empty;

        /// <summary>
        /// extend_auth and alarm_method are copied unchanged in both directions; their values are
        /// not interpreted in this class.
        /// </summary>
        uint _extend_auth;
        public uint extend_auth
        {
            get { return _extend_auth; }
            set
            {
                if (_extend_auth != value)
                {
                    _extend_auth = value;
                    OnPropertyChanged("extend_auth");
                }
            }
        }

        /// <summary>
        /// treatment and is_restrict default to true; RpcToLocal always overwrites both with the
        /// RPC values.
        /// </summary>
        bool _treatment = true;
        public bool treatment
        {
            get { return _treatment; }
            set
            {
                if (_treatment != value)
                {
                    _treatment = value;
                    OnPropertyChanged("treatment");
                }
            }
        }

        bool _is_restrict = true;
        public bool is_restrict
        {
            get { return _is_restrict; }
            set
            {
                if (_is_restrict != value)
                {
                    _is_restrict = value;
                    OnPropertyChanged("is_restrict");
                }
            }
        }

        uint _alarm_method;
        public uint alarm_method
        {
            get { return _alarm_method; }
            set
            {
                if (_alarm_method != value)
                {
                    _alarm_method = value;
                    OnPropertyChanged("alarm_method");
                }
            }
        }

        /// <summary>
        /// 将Rpc返回的数据集转换为本地数据集
        /// </summary>
        public static UserRestrictInfo_UI RpcToLocal(UserRestrictInfo_V2 rpc_info)
        {
            // The scalar fields are copied first through the setters; nothing is subscribed yet,
            // so no handler runs.
            UserRestrictInfo_UI local_ui = new UserRestrictInfo_UI
            {
                uid = rpc_info.uid,
                uname = rpc_info.uname,
                is_restrict = rpc_info.is_restrict,
                treatment = rpc_info.treatment,
                alarm_method = rpc_info.alarm_method,
                extend_auth = rpc_info.extend_auth
            };
            //如果是null或Count等于0，则不启用IP限制
            if (rpc_info.uips == null || rpc_info.uips.Length == 0)
            {
                local_ui.IpRuleEnable = false;
            }
            else
            {
                // uips is read as a flat list of range bounds taken in pairs, and each bound goes
                // through PublicResource.ConvertIntToString.
                local_ui.IpRuleEnable = true;
                for (int i = 0; i < rpc_info.uips.Length; i++)
                {
                    // Only odd indexes emit an entry, pairing each one with the value before it:
                    // [a, b, c, d] gives "a - b" at i = 1 and "c - d" at i = 3, and an unpaired
                    // last value is skipped.
                    if (i != 0 && i % 2 != 0)
                    {
                        local_ui.IPAddress.Add(string.Format("{0} - {1}", PublicResource.ConvertIntToString(Convert.ToInt64(rpc_info.uips[i - 1])), PublicResource.ConvertIntToString(Convert.ToInt64(rpc_info.uips[i]))));
                    }
                }
            }
            //如果为null或Count等于0，则不启用时间限制
            if (rpc_info.utimespans == null || rpc_info.utimespans.Length == 0)
            {
                local_ui.TimeRuleEnable = false;
            }
            else
            {
                local_ui.TimeRuleEnable = true;
                for (int i = 0; i < rpc_info.utimespans.Length; i++)
                {
                    // Every fourth value closes a group of start hour, start minute, end hour and
                    // end minute, and single digits get a leading zero: [8, 0, 17, 30] becomes
                    // "08:00 - 17:30". Up to three values left over at the end make no entry.
                    if (i % 4 == 3)
                    {
                        string startH = rpc_info.utimespans[i - 3].ToString();
                        startH = startH.Length < 2 ? "0" + startH : startH;
                        string startM = rpc_info.utimespans[i - 2].ToString();
                        startM = startM.Length < 2 ? "0" + startM : startM;
                        string endH = rpc_info.utimespans[i - 1].ToString();
                        endH = endH.Length < 2 ? "0" + endH : endH;
                        string endM = rpc_info.utimespans[i].ToString();
                        endM = endM.Length < 2 ? "0" + endM : endM;
                        local_ui.Times.Add(string.Format("{0}:{1} - {2}:{3}", startH, startM, endH, endM));
                    }
                }
            }
            //如果为null或Count等于0，则不启用计算机名限制
            if (rpc_info.pc_names == null || rpc_info.pc_names.Length == 0)
            {
                local_ui.ComputerNameEnable = false;
            }
            else
            {
                local_ui.ComputerNameEnable = true;
                // Names are added in the RPC order, and duplicates are kept.
                rpc_info.pc_names.ToList().ForEach(A => local_ui.PCNames.Add(A));
            }
            return local_ui;
        }

        /// <summary>
        /// 将本地数据集转换为Rpc数据集
        /// </summary>
        public static UserRestrictInfo_V2 LocalToRpc(UserRestrictInfo_UI local)
        {
            // The arrays start empty rather than null, so a disabled rule or an empty list is sent
            // as Length 0, which RpcToLocal reads back as a disabled rule; an enabled rule with an
            // empty list therefore comes back disabled.
            UserRestrictInfo_V2 rpc_info = new UserRestrictInfo_V2
            {
                uid = local.uid,
                uname = local.uname,
                treatment = local.treatment,
                extend_auth = local.extend_auth,
                alarm_method = local.alarm_method,
                is_restrict = local.is_restrict,
                uips = new List<uint>().ToArray(),
                utimespans = new List<uint>().ToArray(),
                pc_names = new List<string>().ToArray()
            };
            //启用IP限制且IP范围集合不为空时才传
            if (local.IpRuleEnable && local.IPAddress.Count > 0)
            {
                // Each entry must have the "a - b" form made by RpcToLocal; an entry with no "-"
                // leaves ips with one element, and ips[1] then throws IndexOutOfRangeException.
                List<uint> ip_tmp = new List<uint>();
                local.IPAddress.ToList().ForEach(A =>
                {
                    // The split is on "-" and the pieces are trimmed afterwards, so "a - b" yields
                    // "a" and "b", which are added as two bounds in order, rebuilding the flat
                    // pair layout of uips.
                    string[] ips = A.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                    ip_tmp.Add((uint)PublicResource.ConvertIPToInt(ips[0].Trim()));
                    ip_tmp.Add((uint)PublicResource.ConvertIPToInt(ips[1].Trim()));
                });
                rpc_info.uips = ip_tmp.ToArray();
            }
            //启用时间限制且时间限制数量不为0时才传
            if (local.TimeRuleEnable && local.Times.Count > 0)
            {
                List<uint> time_tmp = new List<uint>();
                local.Times.ToList().ForEach(A =>
                {
                    //splits[0] 开始时间 splits[1] 结束时间
                    string[] splits = A.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                    //开始时间 and 结束时间
                    string[] times;
                    // For "08:00 - 17:30" the first piece "08:00 " gives 8 and 0, and the second
                    // piece " 17:30" gives 17 and 30, so the four-value group RpcToLocal reads is
                    // rebuilt; text that int.Parse cannot read makes it throw.
                    times = splits[0].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    time_tmp.Add((uint)int.Parse(times[0].Trim()));
                    time_tmp.Add((uint)int.Parse(times[1].Trim()));
                    times = splits[1].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    time_tmp.Add((uint)int.Parse(times[0].Trim()));
                    time_tmp.Add((uint)int.Parse(times[1].Trim()));
                });
                rpc_info.utimespans = time_tmp.ToArray();
            }
            //启用计算机名限制且计算机名称不为0时才传
            if (local.ComputerNameEnable && local.PCNames.Count > 0)
            {
                // ToArray copies the names, so later edits to PCNames do not reach rpc_info.
                rpc_info.pc_names = local.PCNames.ToArray();
            }
            return rpc_info;
        }

        /// <summary>
        /// 拷贝当前对象 (the entry lists are copied, so editing the clone leaves this row unchanged)
        /// </summary>
        public UserRestrictInfo_UI GetClone()
        {
            // MemberwiseClone also copies the PropertyChanged delegate, so handlers subscribed to
            // this object are also called for property changes made on the clone.
            UserRestrictInfo_UI clone = (UserRestrictInfo_UI)this.MemberwiseClone();
            clone.ipAddress = new ObservableCollection<string>(ipAddress);
            clone.times = new ObservableCollection<string>(times);
            clone.pcNames = new ObservableCollection<string>(pcNames);
            return clone;
        }

        #region 属性改变监听

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The event is null while nobody is subscribed, so it is checked before being raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
