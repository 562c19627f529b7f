using RenteVan.Mvvm;

namespace RenteVan.MonitorWeb.ViewModel
{
    /// <summary>
    /// The web server monitor page; its ShowMask covers the application pool list while it loads.
    /// </summary>
    public class MonitorWebViewModel : DialogViewModel
    {
        public MonitorWebViewModel()
            : base()
        {
        }

        public MonitorWebViewModel(string machineId)
            : base(machineId)
        {
        }
    }
}
