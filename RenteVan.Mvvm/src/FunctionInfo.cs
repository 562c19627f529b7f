/*
 * Describes one menu function (key, server key, name, description, window XML path, type, image,
 * child functions, selected child, flag and extra tag) as a bindable object. Every property except
 * SystemTypeValue stores the value and raises PropertyChanged only when it differs from the
 * current one. Copy builds a new item from another one's scalar values and references but leaves
 * out its children and selection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using JRpc;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 功能信息类
    /// </summary>
    public class FunctionInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Each new instance gets a fresh GUID key unless one is assigned; Copy assigns the source
        /// key, so a copy and its source share a key.
        /// </summary>
        private string key = Guid.NewGuid().ToString();
        /// <summary>
        /// 主键
        /// </summary>
        public string Key
        {
            get { return key; }
            set
            {
                if (key != value)
                {
                    key = value;
                    this.OnPropertyChanged("Key");
                }
            }
        }
        private string serverKey;
        /// <summary>
        /// 服务器关键字
        /// </summary>
        public string ServerKey
        {
            get { return serverKey; }
            set
            {
                if (serverKey != value)
                {
                    serverKey = value;
                    this.OnPropertyChanged("ServerKey");
                }
            }
        }
        private string funcName;
        /// <summary>
        /// 功能名称
        /// </summary>
        public string FuncName
        {
            get { return funcName; }
            set
            {
                if (funcName != value)
                {
                    funcName = value;
                    this.OnPropertyChanged("FuncName");
                }
            }
        }
        private string funcDesc;
        /// <summary>
        /// 功能描述
        /// </summary>
        public string FuncDesc
        {
            get { return funcDesc; }
            set
            {
                if (funcDesc != value)
                {
                    funcDesc = value;
                    this.OnPropertyChanged("FuncDesc");
                }
            }
        }
        private string xmlPath;
        /// <summary>
        /// 窗体路径
        /// </summary>
        public string XmlPath
        {
            get { return xmlPath; }
            set
            {
                if (xmlPath != value)
                {
                    xmlPath = value;
                    this.OnPropertyChanged("XmlPath");
                }
            }
        }
        private FunctionType fType;
        /// <summary>
        /// 功能类型
        /// </summary>
        public FunctionType FType
        {
            get { return fType; }
            set
            {
                if (fType != value)
                {
                    fType = value;
                    this.OnPropertyChanged("FType");
                }
            }
        }
        /// <summary>
        /// Unlike the other properties, it raises no change notification, so bindings do not see
        /// updates to it.
        /// </summary>
        public int SystemTypeValue { get; set; }

        /// <summary>
        /// Starts as an empty collection so items can be added at once. Assigning a different
        /// collection replaces it and notifies.
        /// </summary>
        private ObservableCollection<FunctionInfo> subItems = new ObservableCollection<FunctionInfo>();
        /// <summary>
        /// 子菜单
        /// </summary>
        public ObservableCollection<FunctionInfo> SubItems
        {
            get { return subItems; }
            set
            {
                if (subItems != value)
                {
                    subItems = value;
                    this.OnPropertyChanged("SubItems");
                }
            }
        }
        private ImageSource imgSource;
        /// <summary>
        /// 显示图片
        /// </summary>
        public ImageSource ImgSource
        {
            get { return imgSource; }
            set
            {
                if (imgSource != value)
                {
                    imgSource = value;
                    this.OnPropertyChanged("ImgSource");
                }
            }
        }
        private FunctionInfo selectItem;
        /// <summary>
        /// 被选择的子菜单
        /// </summary>
        public FunctionInfo SelectItem
        {
            get { return selectItem; }
            set
            {
                if (selectItem != value)
                {
                    selectItem = value;
                    this.OnPropertyChanged("SelectItem");
                }
            }
        }

        private bool flag;
        public bool Flag
        {
            get { return flag; }
            set
            {
                if (flag != value)
                {
                    flag = value;
                    this.OnPropertyChanged("Flag");
                }
            }
        }

        /// <summary>
        /// Compared by reference: setting a boxed 5 twice raises the event twice, since each box is
        /// a different object.
        /// </summary>
        private object tag;        
        /// <summary>
        /// 额外信息
        /// </summary>
        public object Tag
        {
            get { return tag; }
            set
            {
                if (tag != value)
                {
                    tag = value;
                    this.OnPropertyChanged("Tag");
                }
            }
        }
        #region ++实现INotifyPropertyChanged接口
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 发出dom值更改完成的信号
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Uses only para and ignores the instance it is called on; a null para throws
        /// NullReferenceException. The copy's SubItems is null rather than empty, so check it
        /// before adding. ImgSource and Tag refer to the same objects as the source's.
        /// </summary>
        public FunctionInfo Copy(FunctionInfo para)
        {
            FunctionInfo fi = new FunctionInfo()
            {
                Key = para.Key,
                FuncName = para.FuncName,
                FuncDesc = para.FuncDesc,
                XmlPath = para.XmlPath,
                FType = para.FType,
                ServerKey = para.ServerKey,
                ImgSource = para.ImgSource,
                SelectItem = null,
                SubItems = null,
                Flag = para.Flag,
                Tag = para.Tag,
                SystemTypeValue = para.SystemTypeValue,
            };

            return fi;
        }
    }
}
