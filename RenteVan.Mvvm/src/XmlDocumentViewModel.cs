using GalaSoft.MvvmLight.Messaging;
using JRpc.DataTransfer;
using JRpc.FileTransferSeal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;

namespace RenteVan.Mvvm
{
    public class XmlDocumentViewModel : YSViewModelBase
    {
        private static List<XmlDocumentViewModel> CacheInstance;

        private List<XmlInfo> CacheXmlDocument;
        public string machineId { get; private set; }

        #region 构造函数

        private XmlDocumentViewModel(MachineInfo tmp_server)
        {
            if (CacheXmlDocument == null)
                CacheXmlDocument = new List<XmlInfo>();

            if (tmp_server == null)
                return;

            this.machineId = tmp_server.newMachineId;
        }

        #region 静态创建入口

        public static XmlDocumentViewModel CreateInstance()
        {
            return CreateInstance(CommonResource.ServerKey);
        }

        public static XmlDocumentViewModel CreateInstance(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
                return null;

            var tmp_server = CommonResource.GetServer(machineId);
            return CreateInstance(tmp_server);
        }

        public static XmlDocumentViewModel CreateInstance(MachineInfo tmp_server)
        {
            if (tmp_server == null || string.IsNullOrEmpty(tmp_server.newMachineId) || tmp_server.hids == null)
                return null;

            if (CacheInstance == null)
                CacheInstance = new List<XmlDocumentViewModel>();

            var xmlDocVM = CacheInstance.Where(A => A.machineId == tmp_server.newMachineId).FirstOrDefault();
            if (xmlDocVM == null)
            {
                xmlDocVM = new XmlDocumentViewModel(tmp_server);
                CacheInstance.Add(xmlDocVM);
            }

            return xmlDocVM;
        }

        #endregion 静态创建入口

        #endregion 构造函数

        #region 对外API入口

        /// <summary>
        /// 获得客户端XML某个节点的内容
        /// </summary>
        /// <param name="xml_path">节点key</param>
        public XmlDocument GetXmlDocument(string xml_path)
        {
            if (string.IsNullOrEmpty(xml_path))
                return null;

            lock (CacheXmlDocument)
            {
                XmlInfo cacheXmlInfo = CacheXmlDocument.Where(A => A.XmlPath == xml_path).FirstOrDefault();
                if (cacheXmlInfo != null && cacheXmlInfo.Document != null)
                    return cacheXmlInfo.Document.Clone() as XmlDocument;

                string tmpFilePath = RenteVanXmlConfig.RecvConfig(this.machineId, xml_path, "");
                if (string.IsNullOrEmpty(tmpFilePath))
                    return null;

                var XmlDoc = PublicResource.ReadXmlDocument(tmpFilePath);
                if (XmlDoc == null)
                    return null;

                cacheXmlInfo = new XmlInfo();
                cacheXmlInfo.XmlPath = xml_path;
                cacheXmlInfo.ServerKey = this.machineId;
                cacheXmlInfo.Document = XmlDoc;

                CacheXmlDocument.RemoveAll(A => A.XmlPath == xml_path);
                CacheXmlDocument.Add(cacheXmlInfo);


                XmlDoc = XmlDoc.Clone() as XmlDocument;
                return XmlDoc;
            }
        }

        /// <summary>
        /// 异步获取客户端Xml文档对象
        /// </summary>
        /// <param name="xml_path"></param>
        public void AsyncGetXmlDocument(string xml_path, Action<XmlDocument> callBack)
        {
            BackgroundWorker tmpWorker = new BackgroundWorker();
            tmpWorker.DoWork += (d, e) =>
                {
                    XmlDocument tmpXmlDocument = GetXmlDocument(xml_path);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (callBack != null)
                            callBack(tmpXmlDocument);
                    }), null);
                };

            tmpWorker.RunWorkerAsync();
        }

        public bool SaveXmlDocument(string xml_path, XmlDocument xml_doc)
        {
            return SaveXmlDocument(xml_path, xml_doc, true);
        }

        /// <summary>
        /// 异步保存XML文档到客户端
        /// </summary>
        /// <param name="xml_path"></param>
        /// <param name="xml_doc"></param>
        public void AsyncSaveXmlDocument(string xml_path, XmlDocument xml_doc, Action<bool> callBack = null)
        {
            BackgroundWorker tmpWorker = new BackgroundWorker();
            tmpWorker.DoWork += (d, e) =>
            {
                bool tmpEC = SaveXmlDocument(xml_path, xml_doc, false);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (callBack != null)
                        callBack(tmpEC);

                    if (!tmpEC)
                        return;

                    Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, this.machineId, xml_path),
                    eNotifyType.OnXmlDocumentChange.ToString());
                }), null);
            };

            tmpWorker.RunWorkerAsync();
        }

        private bool SaveXmlDocument(string xml_path, XmlDocument xml_doc, bool isNotify)
        {
            xml_path = string.IsNullOrEmpty(xml_path) ? "" : xml_path;
            if (string.IsNullOrEmpty(xml_path) || xml_doc == null || string.IsNullOrEmpty(xml_doc.InnerXml))
            {
                FileOperate.ConsoleLog("客户端XML文件 " + xml_path + " 数据为空.");
                return false;
            }

            var findCacheXml = CacheXmlDocument.Where(A => A.XmlPath == xml_path).FirstOrDefault();
            if (findCacheXml != null && findCacheXml.Document != null && findCacheXml.Document.InnerXml == xml_doc.InnerXml)
                return false;

            System.Text.Encoding tmpEncoding = System.Text.Encoding.UTF8;
            if (xml_doc.FirstChild != null && xml_doc.FirstChild as System.Xml.XmlDeclaration != null
                && !string.IsNullOrEmpty((xml_doc.FirstChild as System.Xml.XmlDeclaration).Encoding))
                tmpEncoding = System.Text.Encoding.GetEncoding((xml_doc.FirstChild as System.Xml.XmlDeclaration).Encoding);

            string tmpString = xml_doc.InnerXml;
            byte[] sendXmlData = tmpEncoding.GetBytes(tmpString);

            var hids = CommonResource.GetServer(this.machineId).hids;

            #region 将XML推送到客户端
            if (sendXmlData.Length < 60000)
            {
                var dataTransferCS = new DataTransfer();
                var retValue = dataTransferCS.call_fast_small_data_transfer_write(hids,
                    xml_path, sendXmlData, true, null);

                if ((bool)retValue == false)
                    return (bool)retValue;
            }
            else
            {
                string FilePath = PublicResource.GetTempPath(PublicResource.GetNewGuid() + ".xml");
                xml_doc.Save(FilePath);

                var fileCS = new FileTransferSeal();
                var retValue = fileCS.call_upload_file(hids, FilePath, xml_path, true, null);
                if ((bool)retValue == false)
                    return (bool)retValue;

                var dataTransferCS = new DataTransfer();
                retValue = dataTransferCS.call_notify_web_filter_conf_change(hids, xml_path, false, null);
                if ((bool)retValue == false)
                    return (bool)retValue;
            }

            #endregion 将XML推送到客户端

            #region 更新到管理端对应的目录

            string savePath = PublicResource.GetFullPath(this.machineId, xml_path);
            xml_doc.Save(savePath);
            findCacheXml = new XmlInfo()
            {
                ServerKey = this.machineId,
                XmlPath = xml_path,
                Document = xml_doc.Clone() as System.Xml.XmlDocument
            };

            CacheXmlDocument.RemoveAll(A => A.XmlPath == xml_path);
            CacheXmlDocument.Add(findCacheXml);

            #endregion

            if (isNotify)
            {
                Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, this.machineId, xml_path),
                eNotifyType.OnXmlDocumentChange.ToString());
            }

            return true;
        }

        /// <summary>
        /// 删除客户端指定路径下的缓存XML数据,如xml_path为空则清空缓存数据
        /// </summary>
        /// <param name="xml_path"></param>
        public void ClearCahceXml(string xml_path = "")
        {
            lock (CacheXmlDocument)
            {
                if (string.IsNullOrEmpty(xml_path))
                    CacheXmlDocument.Clear();
                else
                    CacheXmlDocument.RemoveAll(A => A.XmlPath == xml_path);
            }
        }

        public static void Remove(string machineId = "")
        {
            if (CacheInstance == null || CacheInstance.Count == 0)
                return;

            if (string.IsNullOrEmpty(machineId))
            {
                for (int i = CacheInstance.Count - 1; i >= 0; i--)
                {
                    CacheInstance[i].Dispose();
                    CacheInstance[i] = null;
                }
                CacheInstance.Clear();
                return;
            }

            var findXmlDocViewModel = CacheInstance.Where(A => string.IsNullOrEmpty(A.machineId) || A.machineId == machineId).FirstOrDefault();
            if (findXmlDocViewModel == null)
                return;

            findXmlDocViewModel.Dispose();
            CacheInstance.Remove(findXmlDocViewModel);
        }

        public static XmlDocumentViewModel Reload(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
                return null;

            XmlDocumentViewModel findCache = null;
            if (CacheInstance != null && CacheInstance.Count > 0)
                findCache = CacheInstance.Where(A => A.machineId == machineId).FirstOrDefault();

            if (findCache != null)
                findCache.ClearCahceXml();
            else
                findCache = CreateInstance(machineId);

            return findCache;
        }

        #endregion 对外API入口

        #region 释放资源相关


        protected override void Dispose(bool disposing)
        {
            ClearCahceXml();
            base.Dispose(disposing);
        }


        #endregion 释放资源相关
    }
}
