/*
 * View model for the CPU alarm settings page. On window load it reads the CPU alarm config through
 * the JRpc SystemResourcesAnomalyDetection service for hids, copies it into the bindable CPUConfig
 * and snapshots the editable fields into LastConfig. SaveCommand runs SetConfig, which fills
 * defaults for an unconfigured machine, skips the call when nothing differs from the snapshot,
 * rebuilds the alarm bit mask and converts minutes to seconds. It then writes the config and
 * refreshes the snapshot only if that call succeeds.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using JRpc;
using JRpc.SystemResourcesAnomalyDetection;
using System.ComponentModel;
using RenteVan.Mvvm;

namespace RenteVan.MonitorSystem.ViewModel
{
    /// <summary>
    /// CPU监控界面视图模型类。
    /// </summary>
    public class MonitorCPUViewModel : DialogViewModel
    {    
        #region 属性

        #region CPUConfig
        private CpuAlarmConfigEx cpuConfig;
        /// <summary>
        /// Holds the values last read from or successfully written to the service; SetConfig
        /// compares against it to skip writes that change nothing.
        /// </summary>
        private CpuAlarmConfigEx LastConfig { get; set; }
        /// <summary>
        /// 获取或设置CPU配置实体属性的字段。
        /// CPU配置实体
        /// </summary>
        public CpuAlarmConfigEx CPUConfig
        {
            get
            {
                return this.cpuConfig;
            }
            set
            {
                // This is a reference comparison, so assigning any new instance raises the
                // notification and rebinds the page.
                if (this.cpuConfig != value)
                {
                    this.cpuConfig = value;
                    this.RaisePropertyChanged("CPUConfig");
                }
            }
        }
        #endregion

        #endregion

        #region 构造函数(无)
        /// <summary>
        /// 初始化<see cref="MonitorCPUViewModel"/>类的新实例。
        /// </summary>
        public MonitorCPUViewModel()
        {
            MonitorCPUViewModelEx(null);
        }
        /// <summary>
        /// 初始化<see cref="MonitorCPUViewModel"/>类的新实例。
        /// </summary>
        /// <param name="machineId">The machine id.</param>
        public MonitorCPUViewModel(string machineId)
        {
            MonitorCPUViewModelEx(machineId);
        }
        #endregion

        #region CPU监控初始化
        /// <summary>
        /// 初始化<see cref="MonitorCPUViewModel"/>类的新实例。
        /// </summary>
        /// <param name="machineId">The machine id.</param>
        private void MonitorCPUViewModelEx(string machineId)
        {
            base.OnSetMachine(machineId);
            // Both objects start empty, so bindings and SetConfig have non-null targets before
            // GetCPUConfig runs.
            this.CPUConfig = new CpuAlarmConfigEx();
            this.LastConfig = new CpuAlarmConfigEx();
            

            // SetConfig reads the command parameter as a boolean that decides whether the mask is
            // shown.
            this.SaveCommand = new RelayCommand<object>(SetConfig);
        }
        #endregion

        #region 重写获取Rpc数据
        protected override void WindowLoad(object e)
        {
            // The config is fetched only while HasAlreadyGetData is false; the base load always
            // runs afterwards.
            if (!HasAlreadyGetData)
            {
                this.GetCPUConfig();
            }

            base.WindowLoad(e);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 获取CPU配置信息
        /// </summary>
        public void GetCPUConfig()
        {
            CpuAlarmConfig cpu_conf = new CpuAlarmConfig();
            JRpc.SystemResourcesAnomalyDetection.SystemResourcesAnomalyDetection srad_obj = new JRpc.SystemResourcesAnomalyDetection.SystemResourcesAnomalyDetection();
            // cpu_conf is filled through the ref argument, and ecr is tested below as the success
            // result.
            ECR ecr = srad_obj.call_get_cpu_conf_info(this.hids, ref cpu_conf, true, null);

            //初始化
            this.CPUConfig = new CpuAlarmConfigEx();
            // Both objects are replaced before the result is checked, so a failed or null read
            // never leaves stale values on the page.
            this.LastConfig = new CpuAlarmConfigEx();

            if (cpu_conf == null)
            {
                // Here CPUConfig and LastConfig stay as fresh default objects with IsHasConfig
                // false.
                return;
            }

            if (!ecr)
            {
                // On a failed read the defaults are 900 seconds (15 minutes) and 60 percent with
                // the pop-up alarm on, and IsHasConfig false marks the machine as unconfigured;
                // alarm_method keeps whatever the call left, so the email and SMS flags still come
                // from it.
                cpu_conf.duration = 900;
                cpu_conf.max_used = 60;
                CPUConfig.IsHasConfig = false;
                CPUConfig.AlarmMsg = true;
            }
            else
            {
                CPUConfig.IsHasConfig = true;
                // Bit 4 is the pop-up window channel, matching
                // AlarmType.eWARMING_METHOD_SHOW_WINDOWS.
                CPUConfig.AlarmMsg = (cpu_conf.alarm_method & 4) != 0 ? true : false;     //Windows弹框                                        
            }

            CPUConfig.alarm_interval = cpu_conf.alarm_interval;
            CPUConfig.max_used = cpu_conf.max_used;
            CPUConfig.power = cpu_conf.power;
            CPUConfig.alarm_method = cpu_conf.alarm_method;
            CPUConfig.duration = cpu_conf.duration;
            CPUConfig.power = cpu_conf.power;
            CPUConfig.sampling_interval = cpu_conf.sampling_interval;

            // Integer division truncates: 900 seconds gives 15, but 130 seconds gives 2, which
            // SetConfig would later write back as 120.
            CPUConfig.duration_minute = cpu_conf.duration / 60;
            // Bit 1 is mail and bit 2 is SMS; for example alarm_method 5 sets AlarmEmail and
            // AlarmMsg but not AlarmNote.
            CPUConfig.AlarmEmail = (cpu_conf.alarm_method & 1) != 0 ? true : false;   //邮件报警
            CPUConfig.AlarmNote = (cpu_conf.alarm_method & 2) != 0 ? true : false;   //短信报警                        

            // Only the fields SetConfig compares are copied, so a change to alarm_interval or
            // sampling_interval alone never triggers a write.
            LastConfig.max_used = CPUConfig.max_used;
            LastConfig.duration_minute = CPUConfig.duration_minute;
            LastConfig.AlarmMsg = CPUConfig.AlarmMsg;
            LastConfig.AlarmEmail = CPUConfig.AlarmEmail;
            LastConfig.AlarmNote = CPUConfig.AlarmNote;
            LastConfig.power = CPUConfig.power;

        }

        /// <summary>
        /// Bindable copy of the service's CPU config. Its new properties hide the base members of
        /// the same names, so code that sees the object as a CpuAlarmConfig reads the base members,
        /// not these values. For that reason SetConfig builds a separate CpuAlarmConfig from these
        /// properties.
        /// </summary>
        public class CpuAlarmConfigEx : CpuAlarmConfig, INotifyPropertyChanged
        {
            public uint _alarm_interval;
            private uint _alarm_method;
            private uint _duration;
            private uint _max_used;
            private bool _power;
            private uint _sampling_interval;

            public new uint alarm_interval { get { return _alarm_interval; } set { if (_alarm_interval != value) { _alarm_interval = value; OnPropertyChanged("alarm_interval"); } } }       //报警消息重复发送的时间间隔，单位分钟，0表示不重复发送
            public new uint alarm_method { get { return _alarm_method; } set { if (_alarm_method != value) { _alarm_method = value; OnPropertyChanged("alarm_method"); } } }      //报警方式掩码，1=邮件，2=短信，4=系统主页面弹出报警窗口方式，可逻辑或操作
            public new uint duration { get { return _duration; } set { if (_duration != value) { _duration = value; OnPropertyChanged("duration"); } } }             //持续过载时间,单位是秒
            public new uint max_used { get { return _max_used; } set { if (_max_used != value) { _max_used = value; OnPropertyChanged("max_used"); } } }          //CPU使用率阈值
            public new bool power { get { return _power; } set { if (_power != value) { _power = value; OnPropertyChanged("power"); } } }            //是否报警=0没有报警,不=0 报警

            /// <summary>
            /// True after a successful read or write; while false, SetConfig replaces the duration,
            /// threshold and pop-up flag with defaults.
            /// </summary>
            private bool isHasConfig;       //控制按钮
            public bool IsHasConfig          
            {
                get
                {
                    return isHasConfig;
                }
                set
                {
                    if (this.isHasConfig != value)
                    {
                        this.isHasConfig = value;
                        this.OnPropertyChanged("IsHasConfig");
                    }
                }
            }
            public new uint sampling_interval { get { return _sampling_interval; } set { if (_sampling_interval != value) { _sampling_interval = value; OnPropertyChanged("sampling_interval"); } } }   //CPU使用率采样时间间隔,单位是秒  
            

            private uint _duration_minute;
            /// <summary>
            /// The page edits this minute value, and SetConfig derives duration in seconds from it.
            /// </summary>
            public uint duration_minute { get { return _duration_minute; } set { if (_duration_minute != value) { _duration_minute = value; OnPropertyChanged("duration_minute"); } } }   //持续过载时间,单位是分钟
            

            #region 报警方式
            private bool alarmMsg;
            public bool AlarmMsg
            {
                get { return alarmMsg; }
                set
                {
                    if (alarmMsg != value)
                    {
                        alarmMsg = value;
                        OnPropertyChanged("AlarmMsg");
                    }
                }
            }
            private bool alarmEmail;
            public bool AlarmEmail
            {
                get { return alarmEmail; }
                set
                {
                    if (alarmEmail != value)
                    {
                        alarmEmail = value;
                        OnPropertyChanged("AlarmEmail");
                    }
                }
            }
            private bool alarmNote;
            public bool AlarmNote
            {
                get { return alarmNote; }
                set
                {
                    if (alarmNote != value)
                    {
                        alarmNote = value;
                        OnPropertyChanged("AlarmNote");
                    }
                }
            }
            #endregion

            #region INotifyPropertyChanged 成员

            /// <summary>
            /// This event belongs to the subclass alone, and only its own setters raise it.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(string name)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            #endregion

        }
        /// <summary>
        /// 设置CPU监控项的配置信息
        /// </summary>
        /// <param name="para">是否显示遮罩</param>
        private void SetConfig(object para)
        {
            //重新登录后数据丢失问题
            if (CPUConfig == null)
            {
                // GetCPUConfig always assigns a new CPUConfig, so this restores a usable object
                // before the checks below.
                GetCPUConfig();
            }

            // A page closed before its config was read has nothing to save.
            if (LastConfig == null || CPUConfig == null || !HasAlreadyGetData)
            {
                return;
            }

            // A null parameter skips the mask; any text other than a boolean makes bool.Parse
            // throw.
            if (para != null && bool.Parse(para.ToString()))
            {
                this.ShowMask = true;
            }

            // These are the same defaults GetCPUConfig used on a failed read, so for an
            // unconfigured machine the comparison below finds a difference only through
            // AlarmEmail, AlarmNote or power.
            if (!CPUConfig.IsHasConfig)
            {
                CPUConfig.duration_minute = 15;
                CPUConfig.max_used = 60;
                CPUConfig.AlarmMsg = true;
            }

            // When every compared field equals the snapshot, no service call is made.
            if (CPUConfig.duration_minute == LastConfig.duration_minute &&
                CPUConfig.max_used == LastConfig.max_used && CPUConfig.AlarmMsg == LastConfig.AlarmMsg
                && CPUConfig.AlarmEmail == LastConfig.AlarmEmail && CPUConfig.AlarmNote == LastConfig.AlarmNote
                && CPUConfig.power == LastConfig.power)
            {
                return;
            }

            // Minutes become seconds for the service, for example 15 to 900.
            CPUConfig.duration = CPUConfig.duration_minute * 60;

            // The mask is rebuilt from zero so cleared flags drop their bits; the pop-up and SMS
            // flags alone give 4 | 2 = 6.
            CPUConfig.alarm_method = 0;
            if (CPUConfig.AlarmMsg)
            {
                CPUConfig.alarm_method = CPUConfig.alarm_method | (uint)AlarmType.eWARMING_METHOD_SHOW_WINDOWS;
            }
            if (CPUConfig.AlarmEmail)
            {
                CPUConfig.alarm_method = CPUConfig.alarm_method | (uint)AlarmType.eWARMING_METHOD_MAIL;
            }
            if (CPUConfig.AlarmNote)
            {
                CPUConfig.alarm_method = CPUConfig.alarm_method | (uint)AlarmType.eWARMING_METHOD_SMS;
            }

            // A plain base-type object is sent because the hidden base members of CPUConfig were
            // never set.
            CpuAlarmConfig cpu_conf = new CpuAlarmConfig
            {
                alarm_interval = CPUConfig.alarm_interval,
                alarm_method = CPUConfig.alarm_method,
                duration = CPUConfig.duration,
                max_used = CPUConfig.max_used,
                power = CPUConfig.power,
                sampling_interval = CPUConfig.sampling_interval,
            };

            JRpc.SystemResourcesAnomalyDetection.SystemResourcesAnomalyDetection srad_obj = new JRpc.SystemResourcesAnomalyDetection.SystemResourcesAnomalyDetection();
            // The snapshot is updated only on success, so after a failed call the next save sees
            // the difference and tries again.
            if (srad_obj.call_set_cpu_conf_info(this.hids, cpu_conf, true, null))
            {
                LastConfig.duration = CPUConfig.duration;
                LastConfig.duration_minute = CPUConfig.duration_minute;
                LastConfig.alarm_method = CPUConfig.alarm_method;
                LastConfig.max_used = CPUConfig.max_used;
                LastConfig.AlarmMsg = CPUConfig.AlarmMsg;
                LastConfig.AlarmEmail = CPUConfig.AlarmEmail;
                LastConfig.AlarmNote = CPUConfig.AlarmNote;
                LastConfig.power = CPUConfig.power;

                // From here on later saves keep the user's values instead of the unconfigured
                // defaults.
                CPUConfig.IsHasConfig = true;
            }
        }

        #endregion
    }
}
