using JRpc.WebScan;

namespace RenteVan.HomePage.ViewModel
{
    /// <summary>
    /// Detail of one web finding.
    /// </summary>
    public class ShowDetailViewModel : RenteVan.Mvvm.DialogViewModel
    {
        private WebScanResult2 content;
        public WebScanResult2 Content
        {
            get { return content; }
            set
            {
                if (content != value)
                {
                    content = value;
                    RaisePropertyChanged("Content");
                    RaisePropertyChanged("FileName");
                }
            }
        }

        /// <summary>The finding's file name as text.</summary>
        public string FileName
        {
            get { return content == null || content.file_name == null ? string.Empty : content.file_name.ConvertUTF8ToUnicode(); }
        }

        public ShowDetailViewModel(string machineId)
            : base(machineId)
        {
            this.DlgTitle = "详情";
        }
    }
}
