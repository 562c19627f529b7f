/*
 * Bindable record pairing a key and a name with an integer state and a FunctionType. Setters raise
 * PropertyChanged with the property's name only on an actual change. OnPropertyChanged is public,
 * so callers can also raise it for any name.
 */
using System.ComponentModel;

namespace RenteVan.Mvvm
{
    public class NotifyType : INotifyPropertyChanged
    {
        string key;
        string name;
        int state;
        FunctionType fType;

        public string Key
        {
            get { return key; }
            set
            {
                if (key != value)
                {
                    key = value;
                    OnPropertyChanged("Key");
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// No range check applies; any int, including a negative one, is stored and announced.
        /// </summary>
        public int State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        public FunctionType FType
        {
            get { return fType; }
            set
            {
                if (fType != value)
                {
                    fType = value;
                    OnPropertyChanged("FType");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
