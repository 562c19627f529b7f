using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;

namespace RenteVan.MonitorWeb.ViewModel
{
    /// <summary>
    /// Base of the web server monitor pages. sitesMode names the server kind (0 IIS sites, 1 IIS
    /// application pools, 2 Apache, 3 Nginx). The rows shown are Source; cacheSource holds the rows
    /// as the agent last gave or accepted them.
    /// </summary>
    public class BaseWebsiteMonitorViewModel : DialogViewModel
    {
        protected int sitesMode;

        /// <summary>
        /// True while a load or a save runs: polling pauses.
        /// </summary>
        public bool IsSuppend { get; set; }

        /// <summary>
        /// True while the page is shown: polling runs only then.
        /// </summary>
        public bool IsActive { get; set; }

        protected System.Timers.Timer timer;

        protected List<CommSiteMonitor> cacheSource = new List<CommSiteMonitor>();

        public ObservableCollection<CommSiteMonitor> Source { get; private set; }

        public BaseWebsiteMonitorViewModel()
            : base()
        {
            BaseWebsiteMonitorViewModelEx();
        }

        public BaseWebsiteMonitorViewModel(string machineId)
            : base(machineId)
        {
            BaseWebsiteMonitorViewModelEx();
        }

        private void BaseWebsiteMonitorViewModelEx()
        {
            Source = new ObservableCollection<CommSiteMonitor>();
            SetSitesMode();
            // The parameter is the row whose alarm settings are saved.
            SaveCommand = new RelayCommand<object>(para => SaveConfig1(para as CommSiteMonitor));
        }

        protected override void WindowLoad(object e)
        {
            if (!HasAlreadyGetData)
            {
                // UseOldRpc lifts both once the rows are in.
                ShowMask = true;
                IsSuppend = true;
                UseOldRpc();
            }
            base.WindowLoad(e);
        }

        protected virtual void SetSitesMode()
        {
        }

        /// <summary>
        /// Reads the rows and their alarm settings from the agent, then starts polling.
        /// </summary>
        protected virtual void UseOldRpc()
        {
        }

        /// <summary>
        /// Sends the row's alarm settings to the agent.
        /// </summary>
        protected virtual void SaveConfig1(RenteVan.MonitorWeb.CommSiteMonitor para)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            base.Dispose(disposing);
        }
    }
}
