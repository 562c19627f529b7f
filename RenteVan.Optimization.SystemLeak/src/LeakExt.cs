/*
 * Groups a collection of LeakVO items under a description and keeps three derived values: how many
 * items there are, how many are checked, and a three-state all-checked flag. ResetCount recomputes
 * them, and it runs automatically only when the Items collection itself is replaced. Toggling an
 * item's IsChecked, or adding and removing items, does not trigger it, so code doing those things
 * has to call ResetCount afterwards.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace RenteVan.Optimization.SystemLeak
{
    public class LeakExt : INotifyPropertyChanged
    {
        private string desc;
        public string Desc
        {
            get { return desc; }
            set
            {
                if (desc != value)
                {
                    desc = value;
                    OnPropertyChanged("Desc");
                }
            }
        }

        private bool isExpand;
        public bool IsExpand
        {
            get { return isExpand; }
            set
            {
                if (isExpand != value)
                {
                    isExpand = value;
                    OnPropertyChanged("IsExpand");
                }
            }
        }

        private int checkCount;
        public int CheckCount
        {
            get { return checkCount; }
            set
            {
                if (checkCount != value)
                {
                    checkCount = value;
                    OnPropertyChanged("CheckCount");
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

        /// <summary>
        /// It is nullable so it can express the indeterminate state of a three-state check box, and
        /// it starts false.
        /// </summary>
        private bool? isAllChecked = false;
        public bool? IsAllChecked
        {
            get { return isAllChecked; }
            set
            {
                if (isAllChecked != value)
                {
                    isAllChecked = value;
                    OnPropertyChanged("IsAllChecked");
                }
            }
        }

        private ObservableCollection<LeakVO> items;
        public ObservableCollection<LeakVO> Items
        {
            get { return items; }
            set
            {
                if (items != value)
                {
                    items = value;

                    // Items is announced before the counts are rebuilt, so a listener reacting to
                    // this event still sees the old SubCount and CheckCount.
                    OnPropertyChanged("Items");

                    this.ResetCount();
                }
            }
        }

        /// <summary>
        /// With five items of which two are checked, SubCount becomes 5, CheckCount 2 and
        /// IsAllChecked null. With all five checked the flag becomes true, and with none checked it
        /// becomes false.
        /// </summary>
        public void ResetCount()
        {
            // For a null or empty collection both counts drop to zero, while IsAllChecked keeps
            // whatever value it had.
            if (this.Items == null || this.Items.Count == 0)
            {
                this.SubCount = 0;
                this.CheckCount = 0;
            }
            else
            {
                this.SubCount = this.Items.Count;
                this.CheckCount = this.Items.ToList().Where(A => A.IsChecked).Count();
                if(this.CheckCount == 0)
                {
                    this.IsAllChecked = false;
                }
                else if(this.CheckCount == this.SubCount)
                {
                    this.IsAllChecked = true;
                }
                else
                {
                    this.IsAllChecked = null;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
