/*
 * Holds two unsigned range bounds, a timeout and an address string as bindable values. Each setter
 * stores a new value and then calls OnPropertyChanged with that property's exact name, so
 * listeners that compare names react. A setter given a value equal to the current one returns
 * early, and no event is raised.
 */
namespace RenteVan.Mvvm {
    public class IpScopeEx : System.ComponentModel.INotifyPropertyChanged {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private uint addrBegin;

        private uint addrEnd;

        private uint timeOut;

        private string ipAddress;

        public uint AddrBegin {
            get { return addrBegin; }
            set {
                if (addrBegin == value)
                    return;
                addrBegin = value;
                this.OnPropertyChanged("AddrBegin");
            }
        }

        public uint AddrEnd {
            get { return addrEnd; }
            set {
                if (addrEnd == value)
                    return;
                addrEnd = value;
                this.OnPropertyChanged("AddrEnd");
            }
        }

        public uint TimeOut {
            get { return timeOut; }
            set {
                if (timeOut == value)
                    return;
                timeOut = value;
                this.OnPropertyChanged("TimeOut");
            }
        }

        public string IPAddress {
            get { return ipAddress; }
            set {
                // String == compares contents, so assigning an equal string, or null over null,
                // raises no event.
                if (ipAddress == value)
                    return;
                ipAddress = value;
                this.OnPropertyChanged("IPAddress");
            }
        }

        public IpScopeEx() {
        }

        /// <summary>
        /// This method is public, so outside code can raise a change event for any name, including
        /// one that matches no property.
        /// </summary>
        public void OnPropertyChanged(string propertyName) {
            // When nothing has subscribed, the event is null and no notification is sent.
            if (PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }

}
