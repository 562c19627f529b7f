/*
 * Holds three string settings as bindable properties. Each setter stores a new value and raises
 * PropertyChanged with that property's name, but only when the value actually differs, so bound
 * views refresh without redundant notifications.
 */
using System;
using System.ComponentModel;

namespace RenteVan.Mvvm
{
    public class ClientConfigVO : INotifyPropertyChanged
    {
        /// <summary>
        /// LoginMode and SkinCode start as "0", while CloseMode has no initializer and reads null
        /// until assigned.
        /// </summary>
        private string loginMode = "0";



        private string closeMode;
        public String CloseMode
        {
            get
            {
                return closeMode;
            }
            set
            {
                // String != compares content, so assigning an equal string leaves the field
                // unchanged and raises no event.
                if (closeMode != value)
                {
                    closeMode = value;
                    OnPropertyChanged("CloseMode");
                }

            }
        }

        private string skinCode = "0";


        public string LoginMode
        {
            get
            {
                return loginMode;
            }
            set
            {
                if (loginMode != value)
                {
                    loginMode = value;
                    this.OnPropertyChanged("LoginMode");
                }
            }
        }
        public string SkinCode
        {
            get
            {
                return skinCode;
            }
            set
            {
                if (skinCode != value)
                {
                    skinCode = value;
                    this.OnPropertyChanged("SkinCode");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, the call does nothing instead of throwing.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
