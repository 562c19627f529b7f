/*
 * View model for the leech-protection screen. On window load it fetches the leech config XML for
 * the current server key and binds it to the view's frames, then edits that document in place
 * through its commands. AddCommand either opens the trust-domain dialog (null parameter) or adds
 * extensions from a list, UpdtCommand reopens the dialog for an existing entry and replaces it,
 * and RemoveCommand deletes a node. Every edit changes BaseDocument directly and then calls
 * SaveToServer. WindowLoad must run before any command, because it sets BaseDocument,
 * BaseXmlDocumentVM and vm_sites.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Windows;
using System.Windows.Controls;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;
using RenteVan.Controls;

namespace RenteVan.Web.Leech.ViewModel
{
    /// <summary>
    /// 反盗链界面的VM类
    /// Description : 反盗链界面的VM类
    /// </summary>
    public class MainViewModel : DialogViewModel
    {
        #region 构造函数
        public MainViewModel()
            : base()
        {
            // Both constructors share this setup; a null machine id is passed on to OnSetMachine
            // unchanged.
            MainViewModelEx(null);
        }

        public MainViewModel(string machineId)
            : base()
        {
            MainViewModelEx(machineId);
        }

        private void MainViewModelEx(string machineId)
        {
            OnSetMachine(machineId);
            xml_path = PublicResource.GetXmlPath(FunctionType.Web_Flow_Leech);
            AddCommand = new RelayCommand<object>(AddItem);
            UpdtCommand = new RelayCommand<object>(UpdtItem);
            // RemoveCommand is disabled for a null parameter. The other commands accept null, and
            // AddItem gives null its own meaning.
            RemoveCommand = new RelayCommand<object>(RemoveItem, canExecute => canExecute != null);
            SaveCommand = new RelayCommand<object>(SaveAll);
        }
        #endregion

        #region 字段、属性
        /// <summary>
        /// Site list for the current server key, created in WindowLoad. It supplies the sites
        /// offered when adding an entry and resolves the site of an entry being edited.
        /// </summary>
        private WebSiteViewModel vm_sites;
        public RelayCommand<object> AddCommand { get; private set; }
        public RelayCommand<object> UpdtCommand { get; private set; }
        public RelayCommand<object> RemoveCommand { get; private set; }
        #endregion

        #region 加载默认函数
        protected override void WindowLoad(object e)
        {
            ShowMask = true;
            BaseXmlDocumentVM = XmlDocumentViewModel.CreateInstance(ServerKey);
            BaseDocument = BaseXmlDocumentVM.GetXmlDocument(xml_path);
            vm_sites = WebSiteViewModel.CreateInstance(ServerKey);

            // With no config document there is nothing to bind, so the mask is cleared and the
            // base load runs immediately.
            if (BaseDocument is null)
            {
                ShowMask = false;
                base.WindowLoad(e);
                return;
            }
            // Binding is queued on the dispatcher, so the mask reset and base.WindowLoad run after
            // the frames are bound. Passing false keeps the document just loaded instead of
            // fetching it again.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                OnXmlDocumentChange(false);
                ShowMask = false;
                base.WindowLoad(e);
            }));
        }
        #endregion

        #region 命令执行函数
        private void AddItem(object para)
        {
            // A null parameter opens the trust-domain dialog; any other value is treated as a
            // JListBoxEventArgs from an extension list.
            if (para is null)
            {
                AddTrustDomin();
            }
            else
            {
                AddResourceExt(para as JListBoxEventArgs);
            }
        }

        private void RemoveItem(object para)
        {
            if (para == null)
                return;
            // A list event carries the extension's XmlNode in SelectValue and is removed without
            // asking. A bare XmlNode is removed only after the user answers OK.
            if (para is JListBoxEventArgs)
            {
                XmlNode node = ((JListBoxEventArgs)para).SelectValue as XmlNode;
                node.ParentNode.RemoveChild(node);
                SaveToServer();
            }
            if (para is XmlNode)
            {
                if (RenteVan.Mvvm.MessageBox.Show(RenteVan.Mvvm.PublicResource.GetBaseWindow(ViewSource), "是否确定要删除该数据？", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    return;
                XmlNode node = para as XmlNode;
                node.ParentNode.RemoveChild(node);
                SaveToServer();
            }
        }

        private void UpdtItem(object para)
        {
            // Only XmlElement entries are edited, and the check is made on the type name.
            if (para is null || para.GetType().Name != "XmlElement")
                return;
            XmlNode node = para as XmlNode;
            XmlNode sitenameNode = node.SelectSingleNode("local_sites");
            XmlNode pathNode = node.SelectSingleNode("local_path");
            WebSiteInfo siteInfo = null;
            // The site is looked up by name and path, then by name alone. Failing both, it is
            // rebuilt from the stored text, so an entry whose site is gone can still be edited.
            if (sitenameNode is not null && pathNode is not null)
            {
                siteInfo = vm_sites.GetWebSite(sitenameNode.InnerText, pathNode.InnerText);
            }
            if (siteInfo is null)
            {
                siteInfo = vm_sites.GetWebSiteByName(sitenameNode.InnerText);
            }
            if (siteInfo is null)
            {
                siteInfo = new WebSiteInfo();
                siteInfo.SiteName = sitenameNode.InnerText;
                siteInfo.Path = pathNode.InnerText;
            }
            ObservableCollection<string> items = new ObservableCollection<string>();
            XmlNodeList list = node.SelectNodes("trust_domain/item");
            foreach (XmlNode item in list)
            {
                items.Add(item.InnerText);
            }
            // The dialog offers only this entry's site, preselected, with its current trust
            // domains as the editable list.
            var vm = new TrustSiteSettingVM()
            {
                SiteItemSource = new ObservableCollection<WebSiteInfo>() { siteInfo },
                TrustSiteItemSource = items,
                SelectSite = siteInfo,
                SelectValue = siteInfo.SiteName
            };
            DialogHelper.ShowDialog(vm, new TrustSiteSetting(), dialogResult =>{
                // Nothing changes unless the dialog returns true with a site and at least one
                // domain. Then the old entry is removed and a new one is appended, so an edited
                // entry moves to the end of the list.
                if (!dialogResult.HasValue || !dialogResult.Value) return;
                if (vm.SelectSite is null || vm.TrustSiteItemSource is null||vm.TrustSiteItemSource.Count==0) return;
                node.ParentNode.RemoveChild(node);
                AddTrustDomin(vm);
            });
        }

        private void SaveAll(object para = null)
        {
            // The parameter is parsed as a bool from its text, for example "True", and null counts
            // as false. Any other text makes bool.Parse throw.
            if (para is not null&& bool.Parse(para.ToString()))
                SaveToServer(true);
            else
                SaveToServer(false);
        }

        private void AddResourceExt(JListBoxEventArgs e)
        {
            // Input may list several extensions split by ASCII or full-width commas, so "JPG，png"
            // gives jpg and png. Each item for which PublicResource.IsXmlExcept returns false is
            // lowercased and stored as a CDATA item under //config/{e.Name}. An item is skipped if
            // one with the same lowercased text already exists, so adding PNG when png is present
            // adds nothing.
            var items = e.SelectValue.ToString().Split(new char[]{',','，'});
            foreach (var item in items){
                if(!PublicResource.IsXmlExcept(
                    item
                    )) {
            XmlNode parent = BaseDocument.SelectSingleNode(String.Format("//config/{0}", e.Name));
            XmlNode one = parent.SelectSingleNode(String.Format("item[text()='{1}']", e.Name, item.ToLower()));
            if (one is null)
            {
                one = BaseDocument.CreateElement("item");
                one.AppendChild(BaseDocument.CreateCDataSection(item.ToLower()));
                parent.AppendChild(one);
            }
            }
            }
            // One save runs after the whole batch, even when nothing was added.
            SaveToServer();
        }

        private void AddTrustDomin()
        {
            // Starts from every cached site and drops each site that already has a trust entry
            // matching by name and path, so the dialog offers only sites without one.
            List<WebSiteInfo> items = new List<WebSiteInfo>(vm_sites.CacheWebSites);
            var list = BaseDocument.SelectNodes("rentevan_config/config/rule_leech_trust_domain/item");
            foreach (XmlNode item in list)
            {
                var site = item["local_sites"];
                var path = item["local_path"];
                if (site == null || path == null)
                    continue;
                var temp = vm_sites.GetWebSite(site.InnerText, path.InnerText);
                if (temp is not null)
                    items.RemoveAll(A => A.SiteName == temp.SiteName && A.Path == temp.Path);
            }
            if (items is null)
                items = new List<WebSiteInfo>();

            TrustSiteSettingVM vm = new TrustSiteSettingVM();
            vm.TrustSiteItemSource = new ObservableCollection<string>();
            vm.SiteItemSource = new ObservableCollection<WebSiteInfo>();
            items.ForEach(A => vm.SiteItemSource.Add(A));

            DialogHelper.ShowDialog(vm, new TrustSiteSetting(), dialogResult =>
            {
                if (!dialogResult.HasValue || !dialogResult.Value)
                    return;
                AddTrustDomin(vm);
            });
        }

        private void AddTrustDomin(TrustSiteSettingVM vm)
        {
            // An entry with no chosen site or no domains is discarded.
            if (vm.SelectSite is null || vm.TrustSiteItemSource is null || vm.TrustSiteItemSource.Count == 0)
                return;
            XmlNode sitesname = BaseDocument.CreateElement("local_sites");
            sitesname.AppendChild(BaseDocument.CreateCDataSection(vm.SelectSite.SiteName));
            XmlNode path = BaseDocument.CreateElement("local_path");
            path.AppendChild(BaseDocument.CreateCDataSection(vm.SelectSite.Path));
            XmlNode trust_domain = BaseDocument.CreateElement("trust_domain");
            // A domain typed more than once is written only once, each stored as CDATA.
            vm.TrustSiteItemSource.Distinct().ToList().ForEach(A =>
            {
                XmlNode item = BaseDocument.CreateElement("item");
                item.AppendChild(BaseDocument.CreateCDataSection(A));
                trust_domain.AppendChild(item);
            });
            // The new entry has the shape item/local_sites, local_path, trust_domain/item, which
            // is the shape UpdtItem and TrustSiteConvert read.
            XmlNode new_node = BaseDocument.CreateElement("item");
            new_node.AppendChild(sitesname);
            new_node.AppendChild(path);
            new_node.AppendChild(trust_domain);

            // Appended under the first rule_leech_trust_domain element found, after any existing
            // entries.
            XmlNode parent = BaseDocument.SelectSingleNode("//config/rule_leech_trust_domain");
            parent.AppendChild(new_node);
            SaveToServer();
        }

        /// <summary>
        /// 保存到服务端
        /// </summary>
        /// <param name="para"></param>
        private void SaveToServer(object para = null)
        {
            // Without a loaded document or document view model, nothing is saved.
            if (BaseXmlDocumentVM is null || BaseDocument is null)
                return;

            ShowMask = true;
            // The mask is shown during the save. When the save callback fires, a background worker
            // waits 500 ms and then clears the mask on the dispatcher, so the mask stays up at
            // least half a second after the save completes.
            BaseXmlDocumentVM.AsyncSaveXmlDocument(xml_path, BaseDocument, e =>
            {
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += (obj, ev) =>
                {
                    Thread.Sleep(500);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowMask = false;
                    }));
                };
                bgw.RunWorkerAsync();
            });
        }

        protected override void OnXmlDocumentChange(bool isResetXml = true)
        {
            // True (the default) reloads the document from BaseXmlDocumentVM before rebinding;
            // WindowLoad passes false because it has just loaded it.
            if (isResetXml)
                BaseDocument = BaseXmlDocumentVM.GetXmlDocument(xml_path);
            // Each frame in DicFrames is rebound to the current document with the leech-specific
            // binder; with no frames, nothing is bound.
            if (DicFrames is not null && DicFrames.Count > 0)
            {
                foreach (var frame in DicFrames)
                {
                    RenteVanXmlConfig.XmlConfigBinding(BaseDocument, frame.Value, new SpecialXmlConfigBinding());
                }
            }
        }
        #endregion

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
