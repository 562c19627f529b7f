/*
 * Loads the XML config for FunctionType.Web_Flow_CC from the selected server, lets the view edit
 * it and sends it back after each change. WindowLoad fetches the document and then, on the
 * dispatcher, calls OnXmlDocumentChange. That method rebinds each frame through
 * SpecialXmlConfigBinding and raises OnXmlSourceChanged. AddItem, RemoveItem and LevelChange edit
 * BaseDocument in place and then call SaveToServer, which SaveCommand also runs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;
using RenteVan.Controls;
using System.ComponentModel;
using System.Threading;

namespace RenteVan.Web.Collapsar.ViewModel
{
    public class MainViewModel : DialogViewModel
    {
        /// <summary>
        /// Raised with the current BaseDocument as sender after every rebind; CollapsarUI uses it
        /// to move the level slider.
        /// </summary>
        public event EventHandler OnXmlSourceChanged;

        private string message = "保存成功.";
        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                if (this.message != value)
                {
                    this.message = value;
                    base.RaisePropertyChanged("Message");
                }
            }

        }
        
        public RelayCommand<object> AddItemCommand
        {
            get;
            private set;
        }

        public RelayCommand<object> RemoveItemCommand
        {
            get;
            private set;
        }

        public MainViewModel()
        {
            MainViewModelEx(null);
        }

        public MainViewModel(string machineId)
        {
            MainViewModelEx(machineId);
        }


        /// <summary>
        /// Both constructors share this setup; SaveCommand is the base class's property, so the
        /// view and the ComboBox triggers reach SaveToServer through it.
        /// </summary>
        private void MainViewModelEx(string machineId)
        {
            base.OnSetMachine(machineId);
            base.xml_path = PublicResource.GetXmlPath(FunctionType.Web_Flow_CC);
            base.SaveCommand = new RelayCommand<object>(SaveToServer);
            AddItemCommand = new RelayCommand<object>(AddItem);
            RemoveItemCommand = new RelayCommand<object>(RemoveItem);

        }



        protected override void WindowLoad(object e)
        {
            this.ShowMask = true;

            base.BaseXmlDocumentVM = XmlDocumentViewModel.CreateInstance(this.ServerKey);
            base.BaseDocument = base.BaseXmlDocumentVM.GetXmlDocument(base.xml_path);


            // With no document the mask is cleared and base loading continues without binding any
            // frame.
            if (base.BaseDocument == null)
            {
                this.ShowMask = false;
                base.WindowLoad(e);
                return;
            }


            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                // Passing false keeps the document just fetched instead of fetching it again.
                OnXmlDocumentChange(false);
                this.ShowMask = false;
                base.WindowLoad(e);
            }));
        }

        private void AddItem(object para)
        {
           

            // Name is the config element's name and SelectValue the new entry's text. Empty text,
            // text rejected by IsXmlExcept, or text already present as an item adds nothing. For
            // example, "8080" under rule_web_igno_send_out_tcp_port appends <item>8080</item>.
            JListBoxEventArgs obj = para as JListBoxEventArgs;
            if (string.IsNullOrEmpty(obj.SelectValue.ToString()))
            {
                return;
            }

            if (PublicResource.IsXmlExcept(obj.SelectValue.ToString()))
            {
                return;
            }

            XmlNode node = base.BaseDocument.SelectSingleNode(string.Format("//config/{0}/item[text()='" + obj.SelectValue.ToString() + "']", obj.Name));
            if (node != null)
            {
                return;
            }

            XmlNode tmpNode = base.BaseDocument.CreateElement("item");
            tmpNode.InnerText = obj.SelectValue as string;

            node = base.BaseDocument.SelectSingleNode(string.Format("//config/{0}", obj.Name));
            node.AppendChild(tmpNode);

            SaveToServer();
        }

        private void RemoveItem(object para)
        {
            JListBoxEventArgs obj = para as JListBoxEventArgs;
            // For removal, SelectValue holds the item's XmlNode itself, so it is detached from its
            // own parent.
            XmlNode node = obj.SelectValue as XmlNode;
            node.ParentNode.RemoveChild(node);
            SaveToServer();
        }

        public void LevelChange(int level)
        {
            if (this.BaseDocument == null)
            {
                return;
            }

            XmlNode node = this.BaseDocument.SelectSingleNode("//config/rule_anti_cc_level");
            if (node == null || node.Attributes["value"] == null)
            {
                return;
            }

            int val = Convert.ToInt32(node.Attributes["value"].Value);
            // Skipping an unchanged level stops the slider's ValueChanged handler from saving
            // again after a reload.
            if (val == level)
            {
                return;
            }

            node.Attributes["value"].Value = level.ToString();
            
            SaveToServer();
        }

        private void SaveToServer(object para = null)
        {
            if (this.BaseXmlDocumentVM == null || this.BaseDocument == null)
            {
                return;
            }

            this.ShowMask = true;

            // After the save callback, a background worker waits 500 ms, then returns to the
            // dispatcher. There, if config_power has bool='0', it asks to clear the temporary IP
            // blacklist for hids, and finally it hides the mask.
            this.BaseXmlDocumentVM.AsyncSaveXmlDocument(base.xml_path, this.BaseDocument, (flag) =>
            {
                BackgroundWorker bg = new BackgroundWorker();
                bg.DoWork += (o, ex) =>
                {
                    Thread.Sleep(500);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        XmlNode powerNode = this.BaseDocument.SelectSingleNode("//config/config_power[@bool='0']");
                        if (powerNode != null)
                        {
                            JRpc.IpBlackListManager.IpBlackListManager manager = new JRpc.IpBlackListManager.IpBlackListManager();
                            manager.call_clear_ip_temp_blacklist_async(this.hids, null);
                        }
                        base.ShowMask = false;
                    }));
                };
                bg.RunWorkerAsync();
            });
        }


        protected override void OnXmlDocumentChange(bool isResetXml = true)
        {
            // When true, the document is fetched again before the frames are rebound.
            if (isResetXml)
                this.BaseDocument = base.BaseXmlDocumentVM.GetXmlDocument(base.xml_path);

            if (this.DicFrames != null && this.DicFrames.Count > 0)
            {
                foreach (KeyValuePair<int, Control> kv in this.DicFrames)
                {
                    RenteVanXmlConfig.XmlConfigBinding(this.BaseDocument, kv.Value, new SpecialXmlConfigBinding());
                }
            }

            if (this.OnXmlSourceChanged != null)
            {
                OnXmlSourceChanged(this.BaseDocument, new EventArgs());
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
