/*
 * A bindable node for scan results that can hold child nodes of the same type. Each setter stores
 * a new value and raises PropertyChanged only when it differs from the old one, so bound views
 * refresh only on real changes. A node is linked to its parent in two ways: by the ParentKey
 * string and by its place in the parent's SubItems. Clone builds a new node from an existing one,
 * copying its values and one level of children.
 */
using System;
using System.Linq;
using System.ComponentModel;
using RenteVan.Mvvm;
using System.Collections.ObjectModel;

namespace RenteVan.HomePage
{
    [Serializable]
    public class ScanItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so outside code can raise a refresh for any property name. If nothing is
        /// subscribed, the call does nothing.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #region 属性
        /// <summary>
        /// Each new instance starts with its own key from PublicResource.GetNewGuid. Clone
        /// overwrites this key with the source's key.
        /// </summary>
        private string key = PublicResource.GetNewGuid();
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

        /// <summary>
        /// "-1" is the default for a node that has not been given a parent key.
        /// </summary>
        private string parentKey = "-1";
        public string ParentKey
        {
            get { return parentKey; }
            set
            {
                if (parentKey != value)
                {
                    parentKey = value;
                    OnPropertyChanged("ParentKey");
                }
            }
        }
        private ScanType sType;
        public ScanType SType
        {
            get { return sType; }
            set
            {
                if (sType != value)
                {
                    sType = value;
                    OnPropertyChanged("SType");
                }
            }
        }
        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// This is a raw unsigned number and is kept apart from SType.
        /// </summary>
        private uint type;
        public uint Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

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

        /// <summary>
        /// 代表 是否【收集】
        /// </summary>
        private bool isExpend;
        public bool IsExpend
        {
            get { return isExpend; }
            set
            {
                if (isExpend != value)
                {
                    isExpend = value;
                    OnPropertyChanged("IsExpend");
                }
            }
        }

        /// <summary>
        /// 代表 是否【扫描】
        /// </summary>
        private bool isLoaded = true;
        /// <summary>
        /// IsLoaded and IsChecked both start as true, unlike IsExpend.
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
            set
            {
                if (isLoaded != value)
                {
                    isLoaded = value;
                    OnPropertyChanged("IsLoaded");
                }
            }
        }

        /// <summary>
        /// 代表 是否【加密】
        /// </summary>
        private bool isChecked = true;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        private object tag;
        public object Tag
        {
            get { return tag; }
            set
            {
                // Both operands are typed as object, so this compares references. For example,
                // setting Tag to 5 twice boxes two separate objects, and the event fires both
                // times.
                if (tag != value)
                {
                    tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }
        /// <summary>
        /// Starts as an empty collection, so callers can add children without creating one first.
        /// </summary>
        private ObservableCollection<ScanItem> subItems = new ObservableCollection<ScanItem>();
        public ObservableCollection<ScanItem> SubItems
        {
            get
            {
                return subItems;
            }
            set
            {
                // Replacing the whole collection raises SubItems. Adding or removing single
                // children is reported only by the collection's own events.
                if (subItems != value)
                {
                    subItems = value;
                    OnPropertyChanged("SubItems");
                }
            }
        }
        /// <summary>
        /// This value is set on its own and is not computed from SubItems.
        /// </summary>
        private int count;
        public int Count
        {
            get { return count; }
            set
            {
                if (count != value)
                {
                    count = value;
                    OnPropertyChanged("Count");
                }
            }
        }
        #endregion


        /// <summary>
        /// 深度克隆对象
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public static ScanItem Clone(ScanItem para)
        {
            // Setting properties on the new item raises PropertyChanged, but nothing has
            // subscribed to it yet. A null para throws when Key is read.
            ScanItem tmp_scan_item = new ScanItem();
            // The copy keeps the source's Key, so the two items share one identity.
            tmp_scan_item.Key = para.Key;
            tmp_scan_item.DisplayName = para.DisplayName;
            tmp_scan_item.IsChecked = para.IsChecked;
            tmp_scan_item.Desc = para.Desc;
            tmp_scan_item.IsExpend = para.IsExpend;
            tmp_scan_item.IsLoaded = para.IsLoaded;
            tmp_scan_item.Type = para.Type;
            tmp_scan_item.SType = para.SType;
            tmp_scan_item.Count = para.Count;
            tmp_scan_item.ParentKey = para.ParentKey;
            // Only the reference is copied, so the original and the clone share one Tag object.
            tmp_scan_item.Tag = para.Tag;
            // The copy gets a new collection, so adding or removing children on one side does not
            // affect the other.
            tmp_scan_item.SubItems = new ObservableCollection<ScanItem>();
            if (para.SubItems != null && para.SubItems.Count > 0)
            {
                // The children are copied into a list first and then read from that list.
                var tmp_subItems = para.SubItems.ToList();
                tmp_subItems.ForEach((A) =>
                {
                    // Each child copy gets its own default empty SubItems. The copy therefore
                    // stops at one level, and the source's grandchildren are not carried over.
                    tmp_scan_item.SubItems.Add(new ScanItem()
                    {
                        Key = A.Key,
                        DisplayName = A.DisplayName,
                        IsChecked = A.IsChecked,
                        Desc = A.Desc,
                        IsExpend = A.IsExpend,
                        IsLoaded = A.IsLoaded,
                        SType = A.SType,
                        Count = A.Count,
                        ParentKey = A.ParentKey,
                        Tag = A.Tag,
                        Type = A.Type
                    });
                });
            }
            return tmp_scan_item;

        }


    }
}
