/*
 * Holds current and new version strings for a client and a server, plus an update type in JType,
 * all observable through PropertyChanged. The four string setters notify only when the value
 * changes, while JType notifies on every assignment. Every notification goes through
 * OnPropertyChanged, which raises the event synchronously and does nothing when no handler is
 * attached.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace RenteVan.Mvvm
{
    public class VersionInfo : INotifyPropertyChanged
    {
        private string clientVer;
        public string ClientVer
        {
            get { return clientVer; }
            set
            {
                if (clientVer != value)
                {
                    clientVer = value;
                    OnPropertyChanged("ClientVer");
                }
            }
        }

        private string newClientVer;
        public string NewClientVer
        {
            get { return newClientVer; }
            set
            {
                if (newClientVer != value)
                {
                    newClientVer = value;
                    OnPropertyChanged("NewClientVer");
                }
            }
        }

        /// <summary>
        /// Backs ServerVer; the notification raised is "ServerVer", matching the property rather
        /// than the field.
        /// </summary>
        private string servertVer;
        public string ServerVer
        {
            get { return servertVer; }
            set
            {
                if (servertVer != value)
                {
                    servertVer = value;
                    OnPropertyChanged("ServerVer");
                }
            }
        }

        private string newServerVer;
        public string NewServerVer
        {
            get { return newServerVer; }
            set
            {
                if (newServerVer != value)
                {
                    newServerVer = value;
                    OnPropertyChanged("NewServerVer");
                }
            }
        }

        private VerUpdtType jType;
        public VerUpdtType JType
        {
            get { return jType; }
            set
            {
                // Only the store is guarded; the notification below runs even when the same value
                // is assigned again, so bound views refresh on every set.
                if (jType!=value)
                {
                    jType = value;
                }                
                OnPropertyChanged("JType");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
        }
    }
}
