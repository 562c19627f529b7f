/*
 * Loads the multi-download XML configuration from a server, binds it to the page's frames, and
 * writes it back after changes. WindowLoad must run first: it fills BaseXmlDocumentVM and
 * BaseDocument, which the list handlers and SaveToServer depend on. List additions and removals
 * edit BaseDocument directly and then save, while ShowMask covers the page during loading and
 * saving.
 */
using System;
using System.Xml;
using RenteVan.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows;

namespace RenteVan.Web.MultiDown.ViewModel
{
    public class MainViewModel : DialogViewModel
    {

        #region 构造函数

        public MainViewModel()
        {
            MainViewModelEx();
        }

        public MainViewModel(string machineId)
        {
            MainViewModelEx(machineId);
        }

        /// <summary>
        /// Both constructors funnel here; SaveCommand wraps the same SaveToServer that the list
        /// handlers call.
        /// </summary>
        private void MainViewModelEx(string machineId = null)
        {
            OnSetMachine(machineId);
            xml_path = PublicResource.GetXmlPath(FunctionType.Web_Flow_MultiDown);
            SaveCommand = new RelayCommand<Object>(SaveToServer);
        }


        #endregion

        protected override void WindowLoad(object e)
        {
            ShowMask = true;
            BaseXmlDocumentVM = XmlDocumentViewModel.CreateInstance(ServerKey);
            BaseDocument = BaseXmlDocumentVM.GetXmlDocument(xml_path);
            // With no document there is nothing to bind, so the mask is lowered and the base load
            // finishes at once.
            if (BaseDocument == null)
            {
                ShowMask = false;
                base.WindowLoad(e);
                return;
            }    
            // Binding is queued on the dispatcher, and false is passed because the document was
            // just fetched and need not be reloaded.
            Dispatcher.BeginInvoke(new Action(()=>{
                    OnXmlDocumentChange(false);
                    ShowMask = false;
                    base.WindowLoad(e);
            }));
        }
        public void JListBoxAddItem(object sender, JListBoxEventArgs e)
        {
            // Both the ASCII comma and the full-width comma separate values, so "a,b，a" yields
            // three entries.
            var ivalue = e.SelectValue.ToString().Split(new char[]{',','，'});
            foreach (var item in ivalue)
            {
                XmlNode tempNode = null;
                var newNode = BaseDocument.CreateElement("item");
                newNode.InnerText = item;
                // e.Name selects the parent list element under config; a value already present as
                // child text is skipped, so in the example above the second a is dropped because
                // the first was just appended.
                var parentNode = BaseDocument.SelectSingleNode(string.Format("//config/{0}", e.Name));
                foreach (XmlNode node in parentNode.ChildNodes)
                {
                    if (node.InnerText == newNode.InnerText)
                    {
                        tempNode = node;
                        break;
                    }
                }
                if (tempNode == null)
                {
                    parentNode.AppendChild(newNode);
                }

            }
            SaveToServer();
        }

        public void JListBoxRemoveItem(object sender, JListBoxEventArgs e)
        {

            // SelectValue is expected to be a node of BaseDocument; removing it from its parent
            // edits the document before saving.
            var sd = e.SelectValue as XmlNode;
            sd.ParentNode.RemoveChild(sd);
            SaveToServer();

        }

        private void SaveToServer(Object para = null)
        {
            // Before WindowLoad has loaded a document, saving does nothing.
            if (BaseXmlDocumentVM == null || BaseDocument == null)
            {
                return;
            }
            ShowMask = true;
            BaseXmlDocumentVM.AsyncSaveXmlDocument(xml_path, BaseDocument, e =>
            {
                // After the asynchronous save completes, the mask stays up a further 500 ms; the
                // worker sleeps off the UI thread and hides the mask through the dispatcher.
                var tempWroker = new BackgroundWorker();
                tempWroker.DoWork += (object sender, DoWorkEventArgs e1) =>
                {
                    Thread.Sleep(500);
                    Dispatcher.BeginInvoke(new Action(() => 
                    {
                        ShowMask = false;
                    }));
                };
                tempWroker.RunWorkerAsync();
            });
        }

        protected override void OnXmlDocumentChange(bool isResetXml = true)
        {
            // Reloading from xml_path replaces the in-memory document, dropping unsaved changes,
            // before the frames are rebound.
            if (isResetXml)
            {
                BaseDocument = BaseXmlDocumentVM.GetXmlDocument(xml_path);
            }
            if (DicFrames != null && DicFrames.Count > 0)
            {

                foreach (var item in DicFrames)
                {
                    // Each frame is bound with SpecialXmlConfigBinding, which acts only on a
                    // MultiDownUI control.
                    RenteVanXmlConfig.XmlConfigBinding(BaseDocument, item.Value, new XmlConfig.SpecialXmlConfigBinding());
                }
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }

}
