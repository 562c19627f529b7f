using GalaSoft.MvvmLight;

namespace RenteVan.MonitorWeb
{
    /// <summary>
    /// A monitored web server row: its current figures and its alarm settings. For sites the two
    /// alarm values are connections and requests; for application pools, CPU and memory use.
    /// </summary>
    public class CommSiteMonitor : ObservableObject
    {
        private string name;
        public string Name { get { return name; } set { Set(ref name, value); } }

        private uint _connections;
        public uint connections { get { return _connections; } set { Set(ref _connections, value); } }

        private uint _request_per;
        public uint request_per { get { return _request_per; } set { Set(ref _request_per, value); } }

        private bool isHasConfig;
        public bool IsHasConfig { get { return isHasConfig; } set { Set(ref isHasConfig, value); } }

        private bool power;
        public bool Power { get { return power; } set { Set(ref power, value); } }

        private uint alarm_ConnectionsOrCpu_usage;
        public uint Alarm_ConnectionsOrCpu_usage { get { return alarm_ConnectionsOrCpu_usage; } set { Set(ref alarm_ConnectionsOrCpu_usage, value); } }

        private uint alarm_RequestsOrMem_usage;
        public uint Alarm_RequestsOrMem_usage { get { return alarm_RequestsOrMem_usage; } set { Set(ref alarm_RequestsOrMem_usage, value); } }

        private uint _max_net_in_per;
        public uint max_net_in_per { get { return _max_net_in_per; } set { Set(ref _max_net_in_per, value); } }

        private uint _max_net_out_per;
        public uint max_net_out_per { get { return _max_net_out_per; } set { Set(ref _max_net_out_per, value); } }

        private bool winAlarm;
        public bool WinAlarm { get { return winAlarm; } set { Set(ref winAlarm, value); } }

        private bool mailAlarm;
        public bool MailAlarm { get { return mailAlarm; } set { Set(ref mailAlarm, value); } }

        private bool smsAlarm;
        public bool SmsAlarm { get { return smsAlarm; } set { Set(ref smsAlarm, value); } }

        /// <summary>
        /// The alarm method mask the agent takes: 4 pop-up, 2 SMS, 1 mail (as MonitorHelper reads it).
        /// </summary>
        public uint GetMethodIntByMethod()
        {
            uint alarm_method = 0;
            if (WinAlarm) alarm_method |= 0x00000004;
            if (SmsAlarm) alarm_method |= 0x00000002;
            if (MailAlarm) alarm_method |= 0x00000001;
            return alarm_method;
        }

        /// <summary>
        /// A copy to edit or to keep as the last saved values.
        /// </summary>
        public CommSiteMonitor Clone()
        {
            return (CommSiteMonitor)MemberwiseClone();
        }
    }

    /// <summary>
    /// An IIS application pool row: CPU and memory use, alarms on Alarm_ConnectionsOrCpu_usage
    /// (CPU) and Alarm_RequestsOrMem_usage (memory).
    /// </summary>
    public class IISPoolMonitor : CommSiteMonitor
    {
        private uint _cpu_usage;
        public uint cpu_usage { get { return _cpu_usage; } set { Set(ref _cpu_usage, value); } }

        private uint _mem_usage;
        public uint mem_usage { get { return _mem_usage; } set { Set(ref _mem_usage, value); } }
    }
}
