/*
 * Bindable list item holding a key, a display value, an on/off state, an enabled flag, an image
 * and a free tag object. Each setter stores the new value and raises PropertyChanged with the
 * property's name only when it differs from the stored one. OnPropertyChanged is public, so
 * callers can also raise the event for any name.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace RenteVan.Mvvm
{
    public class KeyValue : INotifyPropertyChanged
    {
        #region 字段
        string key;
        string value;
        bool state;
        /// <summary>
        /// Items start enabled; every other field starts at its default of null or false.
        /// </summary>
        bool enable = true;
        ImageSource img;
        object tag;
        #endregion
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

        public string Value
        {
            // The getter has no value parameter, so value here names the field; the setter must
            // write this.value because there value is the incoming argument.
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public bool State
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

        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    OnPropertyChanged("Enable");
                }
            }
        }

        public ImageSource Img
        {
            get { return img; }
            set
            {
                if (img != value)
                {
                    img = value;
                    OnPropertyChanged("Img");
                }
            }
        }

        public object Tag
        {
            get { return tag; }
            set
            {
                // Object comparison is by reference, so assigning a second boxed copy of the same
                // number, such as 5, still raises Tag.
                if (tag != value)
                {
                    tag = value;
                    OnPropertyChanged("Tag");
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
