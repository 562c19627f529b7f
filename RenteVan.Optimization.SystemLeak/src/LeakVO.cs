/*
 * Describes one list entry with change notification. It holds a uint nID; text for key, name,
 * level, description, date and size; a separate DateTime date; a checked flag; a state text; and a
 * free Tag object. Each setter stores a value only when it differs and then raises PropertyChanged
 * with the property name, so views bound to these properties refresh in place. LeakExt.ResetCount
 * reads IsChecked to count checked entries.
 */
using System;
using System.ComponentModel;

namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// 漏洞结构体
    /// </summary>
    public class LeakVO : INotifyPropertyChanged
    {
        private uint _nid;
        /// <summary>
        /// 漏洞ID
        /// </summary>
        public uint nID
        {
            get { return _nid; }
            // The event name "nID" matches the property's exact casing, and WPF bindings compare
            // it against the binding path, so the two must stay in step if the property is
            // renamed.
            set
            {
                if (_nid != value)
                {
                    _nid = value;
                    OnPropertyChanged("nID");
                }
            }
        }

        private string key;
        /// <summary>
        /// 漏洞关键词
        /// </summary>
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

        private string name;
        /// <summary>
        /// 漏洞名称
        /// </summary>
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

        private string warnLevel;
        /// <summary>
        /// 漏洞级别
        /// </summary>
        public string WarnLevel
        {
            get { return warnLevel; }
            set
            {
                if (warnLevel != value)
                {
                    warnLevel = value;
                    OnPropertyChanged("WarnLevel");
                }
            }
        }

        private string desc;
        /// <summary>
        /// 漏洞描述
        /// </summary>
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

        private string leakTime;
        /// <summary>
        /// 漏洞日期
        /// </summary>
        public string LeakTime
        {
            get { return leakTime; }
            set
            {
                if (leakTime != value)
                {
                    leakTime = value;
                    OnPropertyChanged("LeakTime");
                }
            }
        }

        private DateTime leakTimeEx;
        /// <summary>
        /// 漏洞日期
        /// </summary>
        public DateTime LeakTimeEx
        {
            get { return leakTimeEx; }
            set
            {
                if (leakTimeEx != value)
                {
                    leakTimeEx = value;
                    OnPropertyChanged("LeakTimeEx");
                }
            }
        }

        private string size;
        /// <summary>
        /// 漏洞补丁文件大小
        /// </summary>
        public string Size
        {
            get { return size; }
            set
            {
                if (size != value)
                {
                    size = value;
                    OnPropertyChanged("Size");
                }
            }
        }

        private bool isChecked;
        /// <summary>
        /// 当前漏洞是否被选中
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            // Toggling this raises IsChecked on this item only. A containing LeakExt does not
            // watch it, so its CheckCount and IsAllChecked keep their old values until ResetCount
            // is called.
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        private string stateDesc;
        /// <summary>
        /// 当前漏洞状态描述
        /// </summary>
        public string StateDesc
        {
            get { return stateDesc; }
            set
            {
                if (stateDesc != value)
                {
                    stateDesc = value;
                    OnPropertyChanged("StateDesc");
                }
            }
        }

        private object tag;
        public object Tag
        {
            get { return tag; }
            // Tag is compared by reference. Assigning a boxed value such as 5 twice creates two
            // different boxes, so each assignment raises an event, whereas assigning the same
            // object instance again raises none.
            set
            {
                if (tag != value)
                {
                    tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers nothing happens; each call allocates a new event-args object.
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
