using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using JRpc.WebServerMonitor;
using RenteVan.Mvvm;

namespace RenteVan.MonitorWeb.ViewModel
{
    /// <summary>
    /// IIS application pools: the list (sorted, shown a page at a time, refreshed every 3 s while
    /// shown) and each pool's alarm settings, edited in AppPoolSettingUI.
    /// </summary>
    public class MonitorAppPoolViewModel : BaseWebsiteMonitorViewModel
    {
        // More than the list shows at once, so that it scrolls and the next page can load.
        const int PageSize = 20;

        /// <summary>
        /// Raised after Source is rebuilt, so the view can put its selection back.
        /// </summary>
        public event EventHandlerEx OnSourceChange;

        public RelayCommand<object> MouseDoubleClickCommand { get; private set; }

        string sortTag = "0";
        bool sortDesc;

        public MonitorAppPoolViewModel()
            : base()
        {
            MouseDoubleClickCommand = new RelayCommand<object>(OpenSetting);
        }

        public MonitorAppPoolViewModel(string machineId)
            : base(machineId)
        {
            MouseDoubleClickCommand = new RelayCommand<object>(OpenSetting);
        }

        protected override void SetSitesMode()
        {
            sitesMode = 1;
        }

        protected override void UseOldRpc()
        {
            // The page's mask (MonitorWebViewModel) covers the list while it loads.
            var web = ViewModelFactory.GetViewModel(typeof(MonitorWebViewModel), ServerKey) as MonitorWebViewModel;
            if (web != null) web.ShowMask = true;
            List<CommSiteMonitor> pools = GetPools();
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetSource(pools, PageSize);
                if (web != null) web.ShowMask = false;
                this.ShowMask = false;
                this.IsSuppend = false;
                this.StartRefresh();
            }));
        }

        /// <summary>
        /// The pools with their alarm settings, as the agent gives them.
        /// </summary>
        public List<CommSiteMonitor> GetPools()
        {
            WebServerMonitor rpc = new WebServerMonitor();
            List<MonitorIISPoolView> views = new List<MonitorIISPoolView>();
            List<MonitorIISPoolConf> confs = new List<MonitorIISPoolConf>();
            List<CommSiteMonitor> pools = new List<CommSiteMonitor>();
            if (!rpc.call_get_iis_pools_status(hids, views, true, null))
                return pools;
            rpc.call_get_iis_pools_alram_conf(hids, confs, true, null);
            foreach (var view in views)
            {
                IISPoolMonitor pool = new IISPoolMonitor() { Name = view.name, cpu_usage = view.cpu_usage, mem_usage = view.mem_usage };
                MonitorIISPoolConf conf = confs.FirstOrDefault(A => A.name == view.name);
                if (conf != null)
                {
                    pool.IsHasConfig = true;
                    pool.Power = conf.power;
                    pool.Alarm_ConnectionsOrCpu_usage = conf.max_cpu_usage;
                    pool.Alarm_RequestsOrMem_usage = conf.max_mem_usage;
                    pool.WinAlarm = conf.alarm_method.IsAlarmBox();
                    pool.SmsAlarm = conf.alarm_method.IsAlarmSMS();
                    pool.MailAlarm = conf.alarm_method.IsAlarmMail();
                }
                pools.Add(pool);
            }
            return pools;
        }

        /// <summary>
        /// Keeps pools in sort order and shows the first count of them.
        /// </summary>
        public void SetSource(List<CommSiteMonitor> pools, int count)
        {
            Func<CommSiteMonitor, object> key = A => A.Name;
            if (sortTag == "1") key = A => ((IISPoolMonitor)A).cpu_usage;
            if (sortTag == "2") key = A => ((IISPoolMonitor)A).mem_usage;
            cacheSource = (sortDesc ? pools.OrderByDescending(key) : pools.OrderBy(key)).ToList();
            // Rows are replaced in place, so the list keeps its scroll position.
            List<CommSiteMonitor> shown = cacheSource.Take(count).ToList();
            for (int i = 0; i < shown.Count; i++)
            {
                if (i == Source.Count) Source.Add(shown[i]);
                else if (Source[i] != shown[i]) Source[i] = shown[i];
            }
            while (Source.Count > shown.Count)
                Source.RemoveAt(Source.Count - 1);
            if (OnSourceChange != null)
                OnSourceChange(this);
        }

        /// <summary>
        /// Sorts by column ("0" name, "1" CPU, "2" memory) and shows the first page again.
        /// </summary>
        public void SortRows(string tag, bool desc)
        {
            sortTag = tag;
            sortDesc = desc;
            SetSource(cacheSource, PageSize);
        }

        /// <summary>
        /// Shows the next page of pools.
        /// </summary>
        public void AddToSubItems()
        {
            foreach (var pool in cacheSource.Skip(Source.Count).Take(PageSize))
                Source.Add(pool);
        }

        void StartRefresh()
        {
            if (timer != null)
                return;
            timer = new System.Timers.Timer(3000);
            timer.Elapsed += (e, s) =>
            {
                if (IsSuppend || !IsActive || timer == null)
                    return;
                timer.Stop();
                List<CommSiteMonitor> pools = GetPools();
                base.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A save or the dialog may have begun meanwhile; its result stands.
                    if (!IsSuppend)
                        SetSource(pools, Math.Max(Source.Count, PageSize));
                    if (timer != null)
                        timer.Start();
                }));
            };
            timer.Start();
        }

        /// <summary>
        /// Opens the pool's alarm settings on a copy; Save sends them, Cancel drops them.
        /// </summary>
        void OpenSetting(object para)
        {
            IISPoolMonitor pool = para as IISPoolMonitor;
            if (pool == null)
                return;
            IISPoolMonitor edit = (IISPoolMonitor)pool.Clone();
            IsSuppend = true;
            DialogHelper.ShowDialog(null, new AppPoolSettingUI(edit), result =>
            {
                if (result == true)
                    SaveConfig1(edit);
                IsSuppend = false;
            });
        }

        /// <summary>
        /// Sends the pool's alarm settings; the shown row takes them only when the agent accepts.
        /// </summary>
        protected override void SaveConfig1(CommSiteMonitor para)
        {
            if (para == null)
                return;
            MonitorIISPoolConf conf = new MonitorIISPoolConf()
            {
                name = para.Name,
                power = para.Power,
                alarm_method = para.GetMethodIntByMethod(),
                max_cpu_usage = para.Alarm_ConnectionsOrCpu_usage,
                max_mem_usage = para.Alarm_RequestsOrMem_usage,
            };
            if (!new WebServerMonitor().call_set_iis_pool_alram_conf(hids, conf, true, null))
                return;
            CommSiteMonitor row = cacheSource.FirstOrDefault(A => A.Name == para.Name);
            if (row == null)
                return;
            row.IsHasConfig = true;
            row.Power = para.Power;
            row.Alarm_ConnectionsOrCpu_usage = para.Alarm_ConnectionsOrCpu_usage;
            row.Alarm_RequestsOrMem_usage = para.Alarm_RequestsOrMem_usage;
            row.WinAlarm = para.WinAlarm;
            row.SmsAlarm = para.SmsAlarm;
            row.MailAlarm = para.MailAlarm;
        }
    }
}
