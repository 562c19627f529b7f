/*
 * Holds two counts as strings, allcount and count, and notifies listeners each time either one is
 * set to a different string.
 */
namespace RenteVan.Mvvm
{
    public class UserWlallCount : System.ComponentModel.INotifyPropertyChanged
    {
        private string _allcount;
        public string allcount
        {
            get { return _allcount; }
            set
            {
                // Values are compared as text and never parsed, so "10" replacing "010" counts as
                // a change and notifies.
                if (_allcount != value)
                {
                    _allcount = value;
                    // Lowercase names in notifications must match the lowercase property names for
                    // bindings to refresh.
                    OnPropertyChanged("allcount");
                }
            }
        }

        private string _count;
        public string count
        {
            get { return _count; }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    OnPropertyChanged("count");
                }
            }
        }

        #region INotifyPropertyChanged 成员

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                // Raised after the field has changed, with this object as sender.
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
