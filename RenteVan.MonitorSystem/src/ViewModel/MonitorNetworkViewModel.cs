/*
 * Loads a network alarm configuration from the anomaly detection service into a bindable
 * NetAlarmConfigEx and writes edits back. WindowLoad calls GetNetworkConfig, which fills
 * NetworkConfig for the view and copies the same values into LastConfig as a snapshot. SaveCommand
 * runs SetConfig, which sends a new configuration only when the edited values differ from that
 * snapshot. Before sending, SetConfig packs the three alarm check flags into the alarm_method bit
 * field and turns minutes back into duration. The snapshot is refreshed only after the service
 * reports success.
 */
using GalaSoft.MvvmLight.Command;
using JRpc.SystemResourcesAnomalyDetection;
using RenteVan.Mvvm;

namespace RenteVan.MonitorSystem.ViewModel
{
    public class MonitorNetworkViewModel : DialogViewModel
    {
        private NetAlarmConfigEx networkConfig;
        /// <summary>
        /// Values last read or last written successfully; SetConfig compares against them to decide
        /// whether a save is needed.
        /// </summary>
        private NetAlarmConfigEx LastConfig { set; get; }

        public NetAlarmConfigEx NetworkConfig
        {
            get
            {
                return networkConfig;
            }
            set
            {
                if (networkConfig != value)
                {
                    networkConfig = value;
                    RaisePropertyChanged("NetworkConfig");
                }
            }


        }
        public MonitorNetworkViewModel()
        {
            // The parameterless form passes null as the machine id; both constructors then share
            // the same setup.
            MonitorNetworkViewModelEx(null);
        }
        public MonitorNetworkViewModel(string machineId)
        {
            MonitorNetworkViewModelEx(machineId);
        }
        private void MonitorNetworkViewModelEx(string machineId)
        {
            OnSetMachine(machineId);
            SaveCommand = new RelayCommand<object>(SetConfig);
        }



        protected override void WindowLoad(object e)
        {
            GetNetworkConfig();
            base.WindowLoad(e);
        }
        /// <summary>
        /// 获取conig信息
        /// </summary>
        public void GetNetworkConfig()
        {
            SystemResourcesAnomalyDetection systemResourcesAnomalyDetection = new SystemResourcesAnomalyDetection();
            NetAlarmConfig config = new NetAlarmConfig();
            // Reads the configuration into config by ref; ecr is then tested as a boolean success
            // flag.
            ECR ecr = systemResourcesAnomalyDetection.call_get_net_conf_info(hids, ref config, true, null);
            // Each load replaces both objects, so bindings receive a new NetworkConfig through the
            // property setter and drop any unsaved edits.
            NetworkConfig = new NetAlarmConfigEx();
            LastConfig = new NetAlarmConfigEx();
            // If the call leaves config null, both objects stay at their field defaults, with
            // IsHasConfig false.
            if (null == config)
                return;
            if (!ecr)
            {
                // After a failed read these defaults are used: duration 3000 becomes 50 minutes
                // below, thresholds 100 and the message alarm on.
                config.duration = 3000;
                config.up_threshold = 100;
                config.down_threshold = 100;
                NetworkConfig.IsHasConfig = false;
                NetworkConfig.AlarmMsg = true;
            }
            else
            {
                NetworkConfig.IsHasConfig = true;
                // Bit 4 of alarm_method is the message alarm; bits 1 and 2 are read further down.
                NetworkConfig.AlarmMsg = (config.alarm_method & 4) != 0;
            }

            NetworkConfig.alarm_interval = config.alarm_interval;
            NetworkConfig.alarm_method = config.alarm_method;
            NetworkConfig.duration = config.duration;
            NetworkConfig.power = config.power;
            NetworkConfig.sampling_interval = config.sampling_interval;
            NetworkConfig.up_threshold = config.up_threshold;
            NetworkConfig.down_threshold = config.down_threshold;

            // Integer division: a duration of 3000 gives 50 minutes, and 90 gives 1, dropping the
            // remainder.
            NetworkConfig.duration_minute = config.duration / 60;
            networkConfig.power = config.power;

            NetworkConfig.AlarmEmail = (config.alarm_method & 1) != 0;

            NetworkConfig.AlarmNote = (config.alarm_method & 2) != 0;

            LastConfig.up_threshold = NetworkConfig.up_threshold;
            LastConfig.down_threshold = networkConfig.down_threshold;
            LastConfig.duration_minute = NetworkConfig.duration_minute;
            LastConfig.AlarmMsg = NetworkConfig.AlarmMsg;
            LastConfig.AlarmEmail = NetworkConfig.AlarmEmail;
            LastConfig.AlarmNote = NetworkConfig.AlarmNote;
            LastConfig.power = NetworkConfig.power;
        }
        private void SetConfig(object para)
        {
            if (null == NetworkConfig)
                GetNetworkConfig();
            // This still returns if the service left config null during the reload above, because
            // LastConfig stays null.
            if (null == LastConfig || null == NetworkConfig)
                return;
            // The parameter's text must be "True" or "False" for bool.Parse; a null parameter, as
            // the views pass, skips the mask.
            if (para != null && bool.Parse(para.ToString()))
            {
                ShowMask = true;
            }
            if (!NetworkConfig.IsHasConfig)
            {
                NetworkConfig.duration_minute = 50;
                NetworkConfig.up_threshold = 100;
                NetworkConfig.down_threshold = 100;
                NetworkConfig.AlarmMsg = true;
            }
            // Nothing is sent when the compared fields match the snapshot; alarm_interval and
            // sampling_interval are not compared, so changing only them never triggers a save.
            if (NetworkConfig.duration_minute == LastConfig.duration_minute &&
                NetworkConfig.up_threshold == LastConfig.up_threshold &&
                NetworkConfig.down_threshold == LastConfig.down_threshold &&
                NetworkConfig.AlarmMsg == LastConfig.AlarmMsg &&
                NetworkConfig.AlarmEmail == LastConfig.AlarmEmail &&
                NetworkConfig.AlarmNote == LastConfig.AlarmNote &&
                NetworkConfig.power == LastConfig.power)
                return;

            // For example, 50 minutes becomes 3000.
            NetworkConfig.duration = NetworkConfig.duration_minute * 60;
            // The bit field is rebuilt from zero so cleared flags drop out; message plus email
            // gives 4 | 1 = 5.
            NetworkConfig.alarm_method = 0;
            if (NetworkConfig.AlarmMsg)
            {
                NetworkConfig.alarm_method |= 4;
            }
            if (NetworkConfig.AlarmEmail)
            {
                NetworkConfig.alarm_method |= 1;
            }
            if (NetworkConfig.AlarmNote)
            {
                NetworkConfig.alarm_method |= 2;
            }
            NetAlarmConfig config = new NetAlarmConfig
            {
                alarm_interval = NetworkConfig.alarm_interval,
                alarm_method = NetworkConfig.alarm_method,
                down_threshold = NetworkConfig.down_threshold,
                up_threshold = NetworkConfig.up_threshold,
                duration = NetworkConfig.duration,
                power = NetworkConfig.power,
                sampling_interval = NetworkConfig.sampling_interval,
            };
            SystemResourcesAnomalyDetection systemResourcesAnomalyDetection = new SystemResourcesAnomalyDetection();
            ECR ecr = systemResourcesAnomalyDetection.call_set_net_conf_info(hids, config, true, null);
            // On failure the snapshot is left alone, so the next save still sees a difference and
            // tries again.
            if (ecr)
            {
                LastConfig.duration = NetworkConfig.duration;
                LastConfig.duration_minute = NetworkConfig.duration_minute;
                LastConfig.alarm_method = NetworkConfig.alarm_method;
                LastConfig.up_threshold = NetworkConfig.up_threshold;
                LastConfig.down_threshold = NetworkConfig.down_threshold;
                LastConfig.AlarmMsg = NetworkConfig.AlarmMsg;
                LastConfig.AlarmEmail = NetworkConfig.AlarmEmail;
                LastConfig.AlarmNote = NetworkConfig.AlarmNote;
                LastConfig.power = NetworkConfig.power;
                // From here on SetConfig no longer forces the defaults.
                NetworkConfig.IsHasConfig = true;

            }
        }
    }
}
