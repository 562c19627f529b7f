using JRpc.SystemCheck;

namespace RenteVan.HomePage.ViewModel
{
    /// <summary>
    /// Detail of one system-check finding.
    /// </summary>
    public class ShowSysDetailViewModel : RenteVan.Mvvm.DialogViewModel
    {
        private SystemCheckResult content;
        public SystemCheckResult Content
        {
            get { return content; }
            set
            {
                if (content != value)
                {
                    content = value;
                    RaisePropertyChanged("Content");
                }
            }
        }

        public ShowSysDetailViewModel()
        {
            this.DlgTitle = "详情";
        }
    }
}
