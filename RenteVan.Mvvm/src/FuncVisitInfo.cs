/*
 * Holds one entry's key, display name and visit count as bindable state. Each setter stores the
 * new value and raises PropertyChanged with the property's name, but only when the value differs,
 * so reassigning the same value stays silent. The event fires synchronously on the setter's thread
 * through OnPropertyChanged.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace RenteVan.Mvvm
{
    public class FuncVisitInfo : INotifyPropertyChanged
    {
        private string funcKey;
        public string FuncKey
        {
            get { return funcKey; }
            set
            {
                // String != compares contents, so an equal string from another source, or null
                // over null, raises nothing.
                if (funcKey != value)
                {
                    funcKey = value;
                    OnPropertyChanged("FuncKey");
                }
            }
        }

        private string funcName;
        public string FuncName
        {
            get { return funcName; }
            set
            {
                if (funcName != value)
                {
                    funcName = value;
                    OnPropertyChanged("FuncName");
                }
            }
        }

        private int visitCount;
        public int VisitCount
        {
            get { return visitCount; }
            set
            {
                if (visitCount !=value)
                {
                    visitCount = value;
                    OnPropertyChanged("VisitCount");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so outside code can also force a refresh for any property name.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
        }
    }
}
