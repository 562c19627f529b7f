/*
 * Holds the bindable state of an optimization run: two status messages, counts for scanned,
 * questioned, optimized and ignored entries, the optimized and ignored item collections, and a
 * progress value with its maximum. Each setter stores the new value and raises PropertyChanged
 * with the property name, but only when the value differs, so bound views refresh without
 * redundant notifications.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RenteVan.Optimization
{
    public class OptimizationState : INotifyPropertyChanged
    {
        private string showMsg = "";
        public string ShowMsg
        {
            get { return showMsg; }
            set { if (showMsg != value) { showMsg = value; OnPropertyChanged("ShowMsg"); } }
        }

        private string showMsg2 = "";
        public string ShowMsg2
        {
            get { return showMsg2;  }
            set { if (showMsg2 != value) {  showMsg2 = value; OnPropertyChanged("ShowMsg2");  }  }
        }

        private int scanCount;
        public int ScanCount
        {
            get { return scanCount; }
            set { if (scanCount != value) { scanCount = value; OnPropertyChanged("ScanCount"); } }
        }

        private int quesCount;
        public int QuesCount
        {
            get { return quesCount; }
            // The inequality check runs on the raw value before clamping. Setting -3 while the
            // count is 2 stores 0 and notifies, and setting -3 while the count is already 0 also
            // notifies, although the stored value stays 0.
            set { if (quesCount != value) { quesCount = value; if(quesCount<0) { quesCount = 0; } OnPropertyChanged("QuesCount"); } }
        }

        private int optedCount;
        public int OptedCount
        {
            get { return optedCount; }
            set { if (optedCount != value) { optedCount = value; OnPropertyChanged("OptedCount"); } }
        }

        private ObservableCollection<SystemOptimizeItem> optedSource;
        public ObservableCollection<SystemOptimizeItem> OptedSource
        {
            get { return optedSource; }
            // Replacing the collection notifies through this setter. Items added to or removed
            // from the same collection are reported by the ObservableCollection itself instead.
            set { if (optedSource != value) { optedSource = value; OnPropertyChanged("OptedSource"); } }
        }

        private int ignoreCount;
        public int IgnoreCount
        {
            get { return ignoreCount; }
            set { if (ignoreCount != value) { ignoreCount = value; OnPropertyChanged("IgnoreCount"); } }
        }

        private ObservableCollection<SystemOptimizeItem> ignoreSource;
        public ObservableCollection<SystemOptimizeItem> IgnoreSource
        {
            get { return ignoreSource; }
            set { if (ignoreSource != value) { ignoreSource = value; OnPropertyChanged("IgnoreSource"); } }
        }

        private double progressValue;
        public double ProgressValue
        {
            get { return progressValue; }
            set { if (progressValue != value) { progressValue = value; OnPropertyChanged("ProgressValue"); } }
        }

        /// <summary>
        /// Defaults to 100, so ProgressValue reads as a percentage until a different maximum is
        /// assigned.
        /// </summary>
        private double progressMaxValue = 100;
        public double ProgressMaxValue
        {
            get { return progressMaxValue; }
            set { if (progressMaxValue != value) { progressMaxValue = value; OnPropertyChanged("ProgressMaxValue"); } }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so callers can raise a notification for any property name. Nothing happens when
        /// no handler is subscribed.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }
    }
}
