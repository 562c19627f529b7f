/*
 * Wraps a service rule record with change notification on the path and the extension list, so
 * views refresh when either is replaced. It also offers a shallow copy for editing.
 */
using System.ComponentModel;
using AsveSecModelControl = JRpc.AsveSecModelControl;
namespace RenteVan.Web.Fileup.Model
{
    ///<summary>
    ///在原声webfileinfo上封装一层，增加扩展属性
    ///</summary>
    public class WebAntiFileUpInfo_UI : AsveSecModelControl.WebAntiFileUpInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Both fields start as empty values rather than null.
        /// </summary>
        private string _path = string.Empty;
        private string[] _filt_ext = new string[0];
        public string path
        {
            get { return _path; }
            set
            {
                if (_path != value)
                {
                    _path = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("path"));
                }
            }
        }

        public string[] filt_ext
        {
            get { return _filt_ext; }
            set
            {
                // Compares array references, so changing elements in place raises no notification;
                // callers assign a new array instead.
                if (_filt_ext != value)
                {
                    _filt_ext = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("filt_ext"));
                }
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the filt_ext array and the current
        /// PropertyChanged subscribers.
        /// </summary>
        public WebAntiFileUpInfo_UI GetClone()
        {
            return (this.MemberwiseClone()) as WebAntiFileUpInfo_UI;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #endregion
    }
}
