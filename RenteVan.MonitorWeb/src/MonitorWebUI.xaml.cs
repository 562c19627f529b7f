using System.Windows.Controls;
using RenteVan.Mvvm;
using RenteVan.MonitorWeb.ViewModel;

namespace RenteVan.MonitorWeb
{
    /// <summary>
    /// Web server monitoring page: IIS application pools and Nginx.
    /// </summary>
    public partial class MonitorWebUI : UserControl
    {
        public MonitorWebUI()
        {
            InitializeComponent();
            this.DataContext = ViewModelFactory.GetViewModel(typeof(MonitorWebViewModel));

            NginxMonitorViewModel nginxVm = ViewModelFactory.GetViewModel(typeof(NginxMonitorViewModel)) as NginxMonitorViewModel;
            nginx.DataContext = nginxVm;
            // The Nginx status is polled while its view is shown.
            nginx.Loaded += (s, e) => nginxVm.IsActive = true;
            nginx.Unloaded += (s, e) => nginxVm.IsActive = false;
        }
    }
}
