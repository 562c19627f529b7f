/*
 * Reads the agent's memory alarm config into an editable copy that raises change notifications,
 * and sends it back when the save command finds a difference. GetMemoryConfig reads the config
 * through the RPC client and fills MemoryConfig. It converts duration from seconds to minutes,
 * splits the alarm_method bits into three check-box flags, and then copies the compared fields
 * into LastConfig. SetConfig, bound to SaveCommand, turns minutes and flags back into duration and
 * alarm_method, copies the values into a plain MemAlarmConfig and sends it. WindowLoad does the
 * read only while HasAlreadyGetData is false.
 */
using System;
using System.ComponentModel;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RenteVan.Mvvm;
using JRpc.SystemResourcesAnomalyDetection;
using JRpc;

namespace RenteVan.MonitorSystem.ViewModel
{
    /// <summary>
    /// Memory alarm page. MemoryConfig is the copy being edited and LastConfig holds the last
    /// loaded or saved values. A save is sent only when the two differ.
    /// </summary>
    public class MonitorMemoryViewModel : DialogViewModel
    {
        /// <summary>
        /// Raises no notifications of its own. The comparison in SetConfig is the only code that
        /// reads it.
        /// </summary>
        MemAlarmConfigEx LastConfig { get; set; }
        MemAlarmConfigEx memoryConfig;
        /// <summary>
        /// The setter notifies only when a whole new instance is assigned. Edits to single fields
        /// notify through MemAlarmConfigEx's own PropertyChanged event.
        /// </summary>
        public MemAlarmConfigEx MemoryConfig
        {
            get
            {
                return memoryConfig;
            }
            set
            {
                if (memoryConfig != value)
                {
                    memoryConfig = value;
                    RaisePropertyChanged("MemoryConfig");
                }
            }
        }

        public MonitorMemoryViewModel()
        {
            MonitorMemoryViewModelEx(null);
        }
        public MonitorMemoryViewModel(string machineId)
        {
            MonitorMemoryViewModelEx(machineId);
        }
        /// <summary>
        /// Both constructors route here. Empty configs are created so the bindings have an object
        /// before WindowLoad reads the agent.
        /// </summary>
        void MonitorMemoryViewModelEx(string machineId)
        {
            OnSetMachine(machineId);
            MemoryConfig = new MemAlarmConfigEx();
            LastConfig = new MemAlarmConfigEx();
            // SaveCommand is inherited from the base view model, so the view binds to it by that
            // shared name.
            SaveCommand = new RelayCommand<object>(SetConfig);
        }
        protected override void WindowLoad(object e)
        {
            if (!HasAlreadyGetData)
            {
                GetMemoryConfig();
            }
            // base.WindowLoad runs whether or not the read happened, and always after it.
            base.WindowLoad(e);
        }
        public void GetMemoryConfig()
        {
            // A non-null object goes into the ref call, so the agent's reply has somewhere to
            // land.
            MemAlarmConfig config = new MemAlarmConfig();
            SystemResourcesAnomalyDetection monitor = new SystemResourcesAnomalyDetection();
            // config is passed by ref and the call may replace it, hence the null check below.
            ECR state=monitor.call_get_mem_conf_info(hids, ref config);
            // Both configs are replaced before the null check. A null result therefore leaves
            // blank objects, not the previous values.
            MemoryConfig = new MemAlarmConfigEx();
            LastConfig=new MemAlarmConfigEx();

            // This return skips the LastConfig copy, so LastConfig stays all zero and false.
            // IsHasConfig also stays false, so the next save uses the defaults.
            if (config == null)
                return;
            // A failed read is treated as no stored config. Defaults are 1200 s (20 minutes),
            // max_used 60 and the pop-up channel on, matching those in SetConfig.
            if (!(bool)state)
            {
                // Only duration and max_used are replaced. The remaining fields are copied below
                // as they stand in config.
                config.duration = 1200;
                config.max_used = 60;
                MemoryConfig.IsHasConfig = false;
                MemoryConfig.AlarmMsg = true;
            }
            else
            {

                MemoryConfig.IsHasConfig = true;
                // For example, alarm_method 6 sets the SHOW bit, so AlarmMsg is true.
                MemoryConfig.AlarmMsg =
                ((config.alarm_method & (uint)AlarmMethod.SHOW) != 0);
            }
            // These assignments go through the new setters, so each changed value raises
            // PropertyChanged on MemoryConfig.
            MemoryConfig.alarm_interval = config.alarm_interval;
            MemoryConfig.alarm_method = config.alarm_method;
            MemoryConfig.duration = config.duration;
            MemoryConfig.power = config.power;
            MemoryConfig.sampling_interval = config.sampling_interval;
            MemoryConfig.max_used = config.max_used;

            // Seconds to whole minutes by integer division: 1200 gives 20, and 90 gives 1.
            MemoryConfig.duration_minute = config.duration / 60;
            // For example, 5 gives AlarmEmail true and AlarmNote false.
            MemoryConfig.AlarmEmail =
                ((config.alarm_method & (uint)AlarmMethod.MAIL) != 0);
            MemoryConfig.AlarmNote =
( (config.alarm_method & (uint)AlarmMethod.SMS)!=0);
            MemoryConfig.power = config.power;

            // Snapshot of exactly the fields that SetConfig compares to detect a change.
            LastConfig.max_used = MemoryConfig.max_used;
            LastConfig.duration_minute = MemoryConfig.duration_minute;
            LastConfig.AlarmMsg = MemoryConfig.AlarmMsg;
            LastConfig.AlarmEmail = MemoryConfig.AlarmEmail;
            LastConfig.AlarmNote = MemoryConfig.AlarmNote;
            LastConfig.power = MemoryConfig.power;

        }
        void SetConfig(object para)
        {

            if (MemoryConfig == null)
            {
                this.GetMemoryConfig();
            }
            // A page closed before its config was read has nothing to save.
            if (LastConfig == null || MemoryConfig == null || !HasAlreadyGetData)
                return;
            // para is the show-mask flag. It must be null or text that parses as a bool, otherwise
            // bool.Parse throws.
            if (para != null && bool.Parse(para.ToString()))
                ShowMask = true;
            // With no stored config, the first save always uses 20 minutes, 60 and the pop-up
            // channel, whatever values were edited.
            if (!MemoryConfig.IsHasConfig)
            {
                MemoryConfig.duration_minute = 20;
                MemoryConfig.max_used = 60;
                MemoryConfig.AlarmMsg = true;
            }
            // Only these six values are compared. An edit to alarm_interval or sampling_interval
            // alone sends nothing.
            if (MemoryConfig.duration_minute == LastConfig.duration_minute &&
                MemoryConfig.max_used == LastConfig.max_used &&
                MemoryConfig.AlarmMsg == LastConfig.AlarmMsg&&
                MemoryConfig.AlarmEmail==LastConfig.AlarmEmail&&
                MemoryConfig.AlarmNote==LastConfig.AlarmNote&&
                MemoryConfig.power==LastConfig.power)
                return;
            // Minutes to seconds: 20 gives 1200. The uint product wraps for values above 71582788
            // minutes.
            MemoryConfig.duration = MemoryConfig.duration_minute * 60;
            // Rebuilt from the check boxes each time. For example, pop-up plus mail gives 4 | 1 =
            // 5.
            MemoryConfig.alarm_method = 0;
            if (MemoryConfig.AlarmMsg)
                MemoryConfig.alarm_method =
                    MemoryConfig.alarm_method | (uint)AlarmMethod.SHOW;
            if (MemoryConfig.AlarmEmail)
                MemoryConfig.alarm_method =
                    MemoryConfig.alarm_method | (uint)AlarmMethod.MAIL;
            if (MemoryConfig.AlarmNote)
                MemoryConfig.alarm_method =
                    MemoryConfig.alarm_method | (uint)AlarmMethod.SMS;
            // A plain MemAlarmConfig is copied field by field. MemAlarmConfigEx hides the base
            // members with new, so code that sees it as MemAlarmConfig reads base members these
            // setters never touch.
            MemAlarmConfig config=new MemAlarmConfig();
            // alarm_interval and sampling_interval are sent exactly as the last read returned
            // them, because nothing on this page changes them.
            config.alarm_interval = MemoryConfig.alarm_interval;
            config.alarm_method = MemoryConfig.alarm_method;
            config.duration = MemoryConfig.duration;
            config.max_used = MemoryConfig.max_used;
            config.power = MemoryConfig.power;
            config.sampling_interval = MemoryConfig.sampling_interval;
            SystemResourcesAnomalyDetection monitor = new SystemResourcesAnomalyDetection();

            // LastConfig is updated only on success, so after a failed save the same values count
            // as changed and are sent again next time.
            if ((bool)monitor.call_set_mem_conf_info(hids, config, true))
            {
                // Once a save succeeds, later saves keep the edited values instead of falling back
                // to the defaults.
                MemoryConfig.IsHasConfig = true;
                // duration and alarm_method are stored too, though the change check does not
                // compare them.
                LastConfig.duration = MemoryConfig.duration;
                LastConfig.duration_minute = MemoryConfig.duration_minute;
                LastConfig.alarm_method = MemoryConfig.alarm_method;
                LastConfig.max_used = MemoryConfig.max_used;
                LastConfig.AlarmMsg = MemoryConfig.AlarmMsg;
                LastConfig.AlarmEmail = MemoryConfig.AlarmEmail;
                LastConfig.AlarmNote = MemoryConfig.AlarmNote;
                LastConfig.power = MemoryConfig.power;
            }
        }
    }
    /// <summary>
    /// Shadows the base config fields with properties that notify on change, and adds view-only
    /// values. Code that sees an instance as MemAlarmConfig reads the base members, which stay as
    /// constructed unless written through a base-typed reference.
    /// </summary>
    public class MemAlarmConfigEx : MemAlarmConfig, INotifyPropertyChanged
    {
        /// <summary>
        /// Unlike the other backing fields this one is public, so writing it directly changes
        /// alarm_interval without raising PropertyChanged.
        /// </summary>
        public UInt32 _alarm_interval;
        UInt32 _alarm_method;
        UInt32 _duration;
        UInt32 _max_used;
        bool _power;

        UInt32 _sampling_interval;
        /// <summary>
        /// These backing fields have no counterpart in MemAlarmConfig. They exist only for the view
        /// and the change check.
        /// </summary>
        UInt32 _duration_minute;
        bool isHasConfig;
        bool alarmMsg;
        bool alarmEmail;
        bool alarmNote;

        public  new UInt32 alarm_interval
        {
            get
            {
                return _alarm_interval;
            }
            set
            {
                // Assigning the value a property already holds raises nothing. For example,
                // rereading an unchanged config fires no notifications for fields whose values
                // match.
                if(_alarm_interval!=value)
                {
                    _alarm_interval=value;
                    OnPropertyChanged("alarm_interval");
                }
            }
        }

        public new UInt32 alarm_method
        {
            get
            {
                return _alarm_method;
            }
            set
            {
                if(_alarm_method!=value)
                {
                    _alarm_method=value;
                    OnPropertyChanged("alarm_method");
                }
            }
        }

        public new UInt32 duration
        {
            get
            {
                return _duration;
            }
            set
            {
                if(_duration!=value)
                {
                    _duration=value;
                    OnPropertyChanged("duration");
                }
            }
        }

        public new UInt32 max_used
        {
            get
            {
                return _max_used;
            }
            set
            {
                if(_max_used!=value)
                {
                    _max_used=value;
                    OnPropertyChanged("max_used");
                }
            }
        }

        public new bool power
        {
            get
            {
                return _power;
            }
            set
            {
                if(_power!=value)
                {
                    _power=value;
                    OnPropertyChanged("power");
                }
            }
        }

        public new UInt32 sampling_interval
        {
            get
            {
                return _sampling_interval;
            }
            set
            {
                if(_sampling_interval!=value)
                {
                    _sampling_interval=value;
                    OnPropertyChanged("sampling_interval");
                }
            }
        }

        /// <summary>
        /// Not linked to duration. GetMemoryConfig divides by 60 and SetConfig multiplies by 60,
        /// explicitly, in each direction.
        /// </summary>
        public UInt32 duration_minute
        {
            get
            {
                return _duration_minute;
            }
            set
            {
                if(_duration_minute!=value)
                {
                    _duration_minute=value;
                    OnPropertyChanged("duration_minute");
                }
            }
        }

        /// <summary>
        /// SetConfig reads this flag to decide whether the fixed defaults override the edited
        /// values.
        /// </summary>
        public bool IsHasConfig
        {
            get
            {
                return isHasConfig;
            }
            set
            {
                if(isHasConfig!=value)
                {
                    isHasConfig=value;
                    OnPropertyChanged("IsHasConfig");
                }
            }
        }

        /// <summary>
        /// Stands for the SHOW bit (4) of alarm_method.
        /// </summary>
        public bool AlarmMsg
        {
            get
            {
                return alarmMsg;
            }
            set
            {
                if(alarmMsg!=value)
                {
                    alarmMsg=value;
                    OnPropertyChanged("AlarmMsg");
                }
            }
        }

        /// <summary>
        /// Stands for the MAIL bit (1) of alarm_method.
        /// </summary>
        public bool AlarmEmail
        {
            get
            {
                return alarmEmail;
            }
            set
            {
                if(alarmEmail!=value)
                {
                    alarmEmail=value;
                    OnPropertyChanged("AlarmEmail");
                }
            }
        }

        /// <summary>
        /// Stands for the SMS bit (2) of alarm_method.
        /// </summary>
        public bool AlarmNote
        {
            get
            {
                return alarmNote;
            }
            set
            {
                if(alarmNote!=value)
                {
                    alarmNote=value;
                    OnPropertyChanged("AlarmNote");
                }
            }
        }


        /// <summary>
        /// Declared here so that bindings to a MemAlarmConfigEx see the class's own notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so code outside the class can raise a notification for any property name,
        /// including names the class does not define.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

}
