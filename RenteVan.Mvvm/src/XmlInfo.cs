/*
 * Links an XmlDocument to the server key and XML path it belongs to, with a creation time, as a
 * serializable bindable object. Key is derived from the server key and path on every read. The
 * document and the PropertyChanged handlers are left out of serialization, so a deserialized
 * instance has a null Document and no subscribers.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// Xml配置信息
    /// </summary>
    [Serializable]
    public class XmlInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to the moment the instance is constructed.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return createTime; }
            set
            {
                if (createTime != value)
                {
                    createTime = value;
                    this.OnPropertyChanged("CreateTime");
                }
            }
        }
        /// <summary>
        /// 唯一标识
        /// </summary>
        public string Key
        {
            // "srv1" and "cfg/a.xml" give "srv1_cfg/a.xml"; a null part becomes empty, as in
            // "_cfg/a.xml". Changing either part raises no notification for Key.
            get { return ServerKey + "_" + XmlPath; }
        }

        private string serverKey;
        /// <summary>
        /// 服务器关键标识KEY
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

        private string xmlPath;
        /// <summary>
        /// Xml路径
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

        /// <summary>
        /// Kept out of serialization.
        /// </summary>
        [NonSerialized]
        private XmlDocument document;
        /// <summary>
        /// 文档对象
        /// </summary>
        public XmlDocument Document
        {
            get { return document; }
            set
            {
                if (document != value)
                {
                    document = value;
                    this.OnPropertyChanged("Document");
                }
            }
        }

        #region ++实现INotifyPropertyChanged接口
        /// <summary>
        /// The field: target applies NonSerialized to the event's hidden backing field, which holds
        /// the subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 发出dom值更改完成的信号
        /// </summary>
        /// <param name="name"></param>
        public void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
