using RenteVan.Mvvm;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace RenteVan.LoginRestrict.ViewModel
{
    /// <summary>
    /// IP范围对应的ViewModel
    /// </summary>
    public class JIPRangeViewModel :DialogViewModel
    {
        #region IntIPAddressBegin 用Int表示的起始IP
        /// <summary>
        /// 用Int表示的起始IP
        /// </summary>
        private long IntIPAddressBegin
        {
            get
            {
                // An empty start yields 0, so Save still has a number to compare, though the save
                // command is disabled in that case anyway.
                if (string.IsNullOrEmpty(IPAddressBegin)) return 0;

                return PublicResource.ConvertIPToInt(IPAddressBegin);
            }
        }
        #endregion


        #region IntIPAddressEnd 用Int表示的结束IP
        /// <summary>
        /// 用Int表示的结束IP
        /// </summary>
        private long IntIPAddressEnd
        {
            get
            {
                // An empty end falls back to 0, just like the start.
                if (string.IsNullOrEmpty(IPAddressEnd)) return 0;

                return PublicResource.ConvertIPToInt(IPAddressEnd);
            }
        }
        #endregion


        #region IPAddressRange IP范围

        /// <summary>
        /// IP范围
        /// </summary>
        public string IPAddressRange
        {
            // The two ends are joined with " - ". RestrictEditViewModel writes this text into the
            // rule list and later splits it on "-" to reopen the dialog.
            get { return string.Format("{0} - {1}", IPAddressBegin, IPAddressEnd); }
        }
        #endregion

        #region IPAddressBegin IP范围的起始IP

        string ipAddressBegin;
        /// <summary>
        /// IP范围的起始IP
        /// </summary>
        public string IPAddressBegin
        {
            get { return ipAddressBegin; }
            set
            {
                if (ipAddressBegin != value)
                {
                    ipAddressBegin = value;
                    RaisePropertyChanged("IPAddressBegin");
                }
            }
        }

        #endregion


        #region IPAddressEnd IP范围的结束IP

        string ipAddressEnd;
        /// <summary>
        /// IP范围的结束IP
        /// </summary>
        public string IPAddressEnd
        {
            get { return ipAddressEnd; }
            set
            {
                if (ipAddressEnd != value)
                {
                    ipAddressEnd = value;
                    RaisePropertyChanged("IPAddressEnd");
                }
            }
        }

        #endregion


        public JIPRangeViewModel()
        {
            DlgTitle = "设置IP范围";

            SaveCommand = new RelayCommand<object>(Save,
                v =>
                {
                    if (string.IsNullOrEmpty(IPAddressBegin) || string.IsNullOrEmpty(IPAddressEnd)) return false;
                    if (IPAddressBegin == "0.0.0.0" && IPAddressEnd == "0.0.0.0") return false;

                    return true;
                });
        }

        /// <summary>
        /// 保存结果值
        /// </summary>
        private void Save(object para)
        {
            // Equal ends pass, so a single address is a valid range. When the start is above the
            // end, DialogResult is left unset and the dialog stays open.
            if (IntIPAddressBegin > IntIPAddressEnd)
            {
                MessageBox.Show("IP范围(起)必须不大于IP范围(止)。");
                return;
            }

            DialogResult = true;
        }
    }
}
