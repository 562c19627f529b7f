/*
 * Holds the client's current version, the latest available version, an update flag and a status
 * message as bindable properties. Each setter stores and raises PropertyChanged only when the new
 * value differs from the old, so bound views refresh only on real changes. Until set, NowClientVer
 * reads "-", Message reads empty, NewClientVer is null and ExistUpdt is false.
 */
using System.ComponentModel;
using System.Windows;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 客户端版本信息
    /// </summary>
    public class ClientVer : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as "-" so a bound view shows a placeholder until a real version is assigned.
        /// </summary>
        private string clientVer = "-";
        /// <summary>
        /// 当前客户端版本
        /// </summary>
        public string NowClientVer
        {
            get { return clientVer; }
            set
            {
                // Comparing first means assigning the same string again raises no event.
                if (clientVer != value)
                {
                    clientVer = value;
                    // The name passed must match the property name exactly, or bindings listening
                    // for it never refresh.
                    this.OnPropertyChanged("NowClientVer");
                }
            }
        }
        private string newClientVer;
        /// <summary>
        /// 最新客户端版本
        /// </summary>
        public string NewClientVer
        {
            get { return newClientVer; }
            set
            {
                if (newClientVer != value)
                {
                    newClientVer = value;
                    this.OnPropertyChanged("NewClientVer");
                }
            }
        }
        private bool existUpdt;
        /// <summary>
        /// 存在升级标志
        /// </summary>
        public bool ExistUpdt
        {
            get { return existUpdt; }
            set
            {
                if (existUpdt != value)
                {
                    existUpdt = value;
                    this.OnPropertyChanged("ExistUpdt");
                }
            }
        }

        private string message = string.Empty;
        public string Message
        {
            get { return message; }
            set
            {
                if (message != value)
                {
                    message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        #region ++实现INotifyPropertyChanged接口
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 发出dom值更改完成的信号
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged(string propertyName)
        {
            // Raises only when a handler is subscribed, since invoking a null event throws
            // NullReferenceException.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
