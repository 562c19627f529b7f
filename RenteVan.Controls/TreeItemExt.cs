using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace RenteVan.Controls
{
    /// <summary>
    /// 树节点数据
    /// </summary>
    public class TreeItemExt : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        private string key;
        /// <summary>
        /// 节点标识：一般为完整路径；JWebTreeView 指定 RootSite 时为相对网站根的地址（如 /admin/login.asp）
        /// </summary>
        public string Key
        {
            get { return key; }
            set { if (key != value) { key = value; OnPropertyChanged("Key"); } }
        }

        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { if (displayName != value) { displayName = value; OnPropertyChanged("DisplayName"); } }
        }

        private BitmapImage img;
        /// <summary>
        /// 图标（不参与序列化）
        /// </summary>
        [JsonIgnore]
        public BitmapImage Img
        {
            get { return img; }
            set { if (img != value) { img = value; OnPropertyChanged("Img"); } }
        }

        private string path;
        /// <summary>
        /// 服务器上的完整路径
        /// </summary>
        public string Path
        {
            get { return path; }
            set { if (path != value) { path = value; OnPropertyChanged("Path"); } }
        }

        private int jType;
        /// <summary>
        /// 节点类型，取值见 PathType
        /// </summary>
        public int JType
        {
            get { return jType; }
            set { if (jType != value) { jType = value; OnPropertyChanged("JType"); } }
        }

        private int rootType;
        /// <summary>
        /// 根类型：PathType.Site 为网站下的节点（Tag 为网站），PathType.Drive 为磁盘下的节点
        /// </summary>
        public int RootType
        {
            get { return rootType; }
            set { if (rootType != value) { rootType = value; OnPropertyChanged("RootType"); } }
        }

        private object tag;
        public object Tag
        {
            get { return tag; }
            set { if (tag != value) { tag = value; OnPropertyChanged("Tag"); } }
        }

        private bool isExpanded;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set { if (isExpanded != value) { isExpanded = value; OnPropertyChanged("IsExpanded"); } }
        }

        private ObservableCollection<TreeItemExt> subItems;
        public ObservableCollection<TreeItemExt> SubItems
        {
            get { return subItems; }
            set { if (subItems != value) { subItems = value; OnPropertyChanged("SubItems"); } }
        }
    }

    /// <summary>
    /// TreeItemExt.JType / RootType 的取值
    /// </summary>
    public static class PathType
    {
        /// <summary>网站根目录</summary>
        public const int Site = -1;
        /// <summary>磁盘（根目录）</summary>
        public const int Drive = 0;
        /// <summary>目录</summary>
        public const int Catalog = 1;
        /// <summary>文件</summary>
        public const int File = 2;
        /// <summary>展开前的占位节点</summary>
        public const int None = 998;
    }
}
