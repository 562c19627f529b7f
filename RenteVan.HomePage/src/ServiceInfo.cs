/*
 * Holds seven text descriptions of a host (processor, system name, memory, operating system, IP
 * address, IIS and Apache versions) in a serializable object that tells listeners when any of them
 * changes. Each setter compares the new string with the stored one and only on a difference stores
 * it and calls OnPropertyChanged with its own property name, so subscribers get one event per real
 * change and none for repeated assignments.
 */
using System;
using System.ComponentModel;

namespace RenteVan.HomePage
{
    [Serializable()]
    public class ServiceInfo : INotifyPropertyChanged
    {

        private string cpu;

        public string CPU
        {
            get { return cpu; }
            set
            {
                // String inequality compares contents, so assigning an equal string, or null over
                // null, raises no event; every setter below follows this same pattern.
                if (cpu != value)
                {
                    cpu = value;
                    // The name passed must match the property name exactly, or bound listeners
                    // will not pick up the new value.
                    this.OnPropertyChanged("CPU");
                }
            }
        }

        private string systemName;
        public string SystemName
        {
            get { return systemName; }
            set
            {
                if (systemName != value)
                {
                    systemName = value;
                    this.OnPropertyChanged("SystemName");
                }
            }
        }

        private string memory;
        public string Memory
        {
            get { return memory; }
            set
            {
                if (memory != value)
                {
                    memory = value;
                    this.OnPropertyChanged("Memory");
                }
            }
        }

        private string os;
        public string OS
        {
            get { return os; }
            set
            {
                if (os != value)
                {
                    os = value;
                    this.OnPropertyChanged("OS");
                }
            }
        }

        private string ip;
        public string IP
        {
            get { return ip; }
            set
            {
                if (ip != value)
                {
                    ip = value;
                    this.OnPropertyChanged("IP");
                }
            }
        }

        private string iisVersion;
        public string IISVersion
        {
            get { return iisVersion; }
            set
            {
                if (iisVersion != value)
                {
                    iisVersion = value;
                    this.OnPropertyChanged("IISVersion");
                }
            }
        }

        private string apacheVersion;
        public string ApacheVersion
        {
            get { return apacheVersion; }
            set
            {
                if (apacheVersion != value)
                {
                    apacheVersion = value;
                    this.OnPropertyChanged("ApacheVersion");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is subscribed. Being public, other
        /// code can also call it to announce a change by name.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
