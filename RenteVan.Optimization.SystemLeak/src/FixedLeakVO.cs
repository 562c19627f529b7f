/*
 * Holds change-notifying state with no logic of its own: two strings, six integers (an index,
 * fixed and failed counts, a sub count and progress value and maximum) and two lists of uint IDs.
 * Every setter follows one pattern: compare with the stored value, store it, then raise
 * PropertyChanged with the property's name, so bound views refresh only on real changes. Nothing
 * here checks how the values relate to each other; for example, ProgressValue is never clamped to
 * ProgressMaxValue, and whoever drives the work sets each value.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace RenteVan.Optimization.SystemLeak
{
    public class FixedLeakVO : INotifyPropertyChanged
    {
        private string desc;
        public string Desc
        {
            get { return desc; }
            set
            {
                // String != compares contents, so assigning an equal string raises no event.
                if (desc != value)
                {
                    desc = value;
                    OnPropertyChanged("Desc");
                }
            }
        }

        private string fixedMessage;
        public string FixedMessage
        {
            get { return fixedMessage; }
            set
            {
                if (fixedMessage != value)
                {
                    fixedMessage = value;
                    OnPropertyChanged("FixedMessage");
                }
            }
        }

        private int currentIndex;
        public int CurrentIndex
        {
            get { return currentIndex; }
            set
            {
                if (currentIndex != value)
                {
                    currentIndex = value;
                    OnPropertyChanged("CurrentIndex");
                }
            }
        }

        private int fixedCount;
        public int FixedCount
        {
            get { return fixedCount; }
            // The counters have no range check; a negative or decreasing value is stored and
            // announced like any other.
            set
            {
                if (fixedCount != value)
                {
                    fixedCount = value;
                    OnPropertyChanged("FixedCount");
                }
            }
        }
        private int fixFailedCount;
        public int FixFailedCount
        {
            get { return fixFailedCount; }
            set
            {
                if (fixFailedCount != value)
                {
                    fixFailedCount = value;
                    OnPropertyChanged("FixFailedCount");
                }
            }
        }

        private int subCount;
        public int SubCount
        {
            get { return subCount; }
            set
            {
                if (subCount != value)
                {
                    subCount = value;
                    OnPropertyChanged("SubCount");
                }
            }
        }

        private int progressValue;
        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                if (progressValue != value)
                {
                    progressValue = value;
                    OnPropertyChanged("ProgressValue");
                }
            }
        }

        private int progressMaxValue;
        public int ProgressMaxValue
        {
            get { return progressMaxValue; }
            set
            {
                if (progressMaxValue != value)
                {
                    progressMaxValue = value;
                    OnPropertyChanged("ProgressMaxValue");
                }
            }
        }

        private List<uint> stayFixedIds;
        public List<uint> StayFixedIds
        {
            get { return stayFixedIds; }
            set
            {
                // For List<uint> the != test compares references, so adding or removing IDs in the
                // current list raises nothing. Only assigning a different list instance, or null,
                // notifies bindings.
                if (stayFixedIds != value)
                {
                    stayFixedIds = value;
                    OnPropertyChanged("StayFixedIds");
                }
            }
        }

        private List<uint> fixedIds;
        public List<uint> FixedIds
        {
            get { return fixedIds; }
            set
            {
                // The same reference rule holds here: code that changes FixedIds in place must
                // assign a new list or call OnPropertyChanged("FixedIds") itself before views see
                // the change.
                if (fixedIds != value)
                {
                    fixedIds = value;
                    OnPropertyChanged("FixedIds");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// It is public so that code outside the setters can announce a change. The name must match
        /// a property name for WPF bindings to refresh, and with no subscribers the call does
        /// nothing.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
