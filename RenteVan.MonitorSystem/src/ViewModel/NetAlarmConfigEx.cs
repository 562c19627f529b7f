/*
 * Bindable form of NetAlarmConfig for the network alarm dialog. Each property setter raises
 * PropertyChanged only when the value really changes. The service fields are redeclared with new,
 * so they hide the base members: code that holds the object as a NetAlarmConfig sees the base
 * members, not these. MonitorNetworkViewModel therefore copies each value across by hand. The
 * class also adds state used only by the dialog: IsHasConfig, duration_minute and the three alarm
 * flags.
 */
using System.ComponentModel;
using JRpc.SystemResourcesAnomalyDetection;

namespace RenteVan.MonitorSystem.ViewModel
{
    public class NetAlarmConfigEx : NetAlarmConfig, INotifyPropertyChanged
    {
        public new uint _alarm_interval;
        private uint _alarm_method;
        private uint _duration;
        private uint _up_threshold;
        private uint _down_threshold;
        private bool _power;

        /// <summary>
        /// Starts false; the view model sets it true when the service returned a configuration or a
        /// save succeeded.
        /// </summary>
        private bool isHasConfig = false;    //是否存在配置

        private uint _sampling_interval;

        /// <summary>
        /// Each property below compares before assigning, so setting an equal value raises no
        /// event.
        /// </summary>
        public new uint alarm_interval
        {
            get
            {
                return _alarm_interval;
            }
            set
            {
                if (_alarm_interval != value)
                {
                    _alarm_interval = value;
                    OnPropertyChanged("alarm_interval");
                }
            }
        }

        /// <summary>
        /// Bit field: 1 email, 2 note, 4 message; the view model keeps it in step with the three
        /// flags, not this class.
        /// </summary>
        public new uint alarm_method
        {
            get
            {
                return _alarm_method;
            }
            set
            {
                if (_alarm_method != value)
                {
                    _alarm_method = value;
                    OnPropertyChanged("alarm_method");
                }
            }
        }

        public new uint duration
        {
            get
            {
                return _duration;
            }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    OnPropertyChanged("duration");
                }
            }
        }

        public new uint up_threshold
        {
            get
            {
                return _up_threshold;
            }
            set
            {
                if (_up_threshold != value)
                {
                    _up_threshold = value;
                    OnPropertyChanged("up_threshold");
                }
            }
        }
        public new uint down_threshold
        {
            get
            {
                return _down_threshold;
            }
            set
            {
                if (_down_threshold != value)
                {
                    _down_threshold = value;
                    OnPropertyChanged("down_threshold");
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
                if (_power != value)
                {
                    _power = value;
                    OnPropertyChanged("power");
                }
            }
        }

        public bool IsHasConfig
        {
            get
            {
                return isHasConfig;
            }
            set
            {
                if (isHasConfig != value)
                {
                    isHasConfig = value;
                    OnPropertyChanged("IsHasConfig");
                }
            }
        }

        public new uint sampling_interval
        {
            get
            {
                return _sampling_interval;
            }
            set
            {
                if (_sampling_interval != value)
                {
                    _sampling_interval = value;
                    OnPropertyChanged("sampling_interval");
                }
            }
        }

        private uint _duration_minute;
        /// <summary>
        /// Not linked to duration here; the view model sets duration_minute from duration divided
        /// by 60 and duration from duration_minute times 60.
        /// </summary>
        public uint duration_minute
        {
            get { return _duration_minute; }
            set
            {
                if (_duration_minute != value)
                {
                    _duration_minute = value;
                    OnPropertyChanged("duration_minute");
                }
            }
        }

        private bool alarmMsg;
        /// <summary>
        /// 消息提醒
        /// </summary>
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
        /// <summary>
        /// 邮件提醒
        /// </summary>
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
        /// <summary>
        /// 短信提醒
        /// </summary>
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

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match the property name exactly, or bindings to that property will
        /// not update.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

}
