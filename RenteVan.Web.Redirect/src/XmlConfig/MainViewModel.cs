/*
 * Manages the web backend redirect rules kept in an XML config document. On window load
 * MainViewModel fetches the document and binds it to the hosted frames through
 * SpecialXmlConfigBinding. Add and edit_impl open RuleEdit on a fresh or cloned item node, check
 * the result against existing rules with XPath, write the values back as CDATA and save. Delete
 * removes the selected node, and the save command writes the document as it stands. Every save
 * goes through SaveToServer, which runs asynchronously behind a mask.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RenteVan.Mvvm;
using System.Linq;
using RenteVan.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace XmlConfig
{
    /// <summary>
    /// Binds controls to the document through an XmlDataProvider rooted at rentevan_config. The
    /// RedirectUI header checkbox binds to config_power, and each init entry naming a CheckBox
    /// binds that box to its matching config element's bool attribute.
    /// </summary>
    class SpecialXmlConfigBinding : IXmlConfigBinding
    {
        public void SpecialConfig(XmlDocument doc, Control control, object para = null)
        {
            var provider = new System.Windows.Data.XmlDataProvider();
            provider.Document = doc;
            provider.XPath = "rentevan_config";

            if (control != null && control.GetType().Name == "RedirectUI")
            {
                var power_jsj = control.FindName("jSubHeader1");

                // TwoWay with the converter means toggling the header writes into the @bool
                // attribute of the document itself, which the save command then persists.
                var chkbinding = new Binding();
                chkbinding.Converter = new RenteVan.Mvvm.CheckBoxValueConverter();
                chkbinding.Source = provider;
                chkbinding.XPath = "//config/config_power/@bool";
                chkbinding.Mode = BindingMode.TwoWay;

                var jsj = power_jsj as JSubHeader;
                jsj.SetBinding(JSubHeader.IsCheckedProperty, chkbinding);
            }

            // Each init child needs a name attribute. That name is both the control looked up in
            // the view and the config element it binds to; e.g. name "abc" binds to
            // //config/abc/@bool. Controls that are not CheckBoxes are skipped.
            var _inits = doc.SelectNodes("//init/*");

            foreach (XmlNode item in _inits)
            {
                string key = item.Attributes["name"].Value;
                var ctrl = control.FindName(key);

                if (ctrl is CheckBox)
                {
                    var chkbinding = new Binding();
                    chkbinding.Converter = new RenteVan.Mvvm.CheckBoxValueConverter();
                    chkbinding.Source = provider;
                    chkbinding.XPath = string.Format("//config/{0}/@bool", key);
                    chkbinding.Mode = BindingMode.TwoWay;

                    (ctrl as CheckBox).SetBinding(CheckBox.IsCheckedProperty, chkbinding);
                }
            }
        }
    }
}

namespace RenteVan.Web.Redirect.ViewModel
{
    public class MainViewModel : DialogViewModel
    {
        /// <summary>
        /// Rule node last reported by SelectionCommand; Edit, Delete and double-click act on this
        /// live node in BaseDocument.
        /// </summary>
        private XmlNode SelectItem
        {
            get;
            set;
        }

        private WebSiteViewModel vm_sites
        {
            get;
            set;
        }

		public RelayCommand<object> AddCommand
		{
			get;
			private set;
		}

		public RelayCommand<object> EditCommand
		{
			get;
			private set;
		}

        public RelayCommand<MouseButtonEventArgs> ListViewDoubleClickCommand
        {
            get;
            private set;
        }

		public RelayCommand<object> DeleteCommand
		{
			get;
			private set;
		}

        public RelayCommand<object> SelectionCommand
        {
            get;
            private set;
        }

        public RelayCommand<object> LinkCommand
        {
            get;
            private set;
        }

        public MainViewModel()
		{
            this.MainViewModelEx(null);
		}

        public MainViewModel(string machineId)
        {
            this.MainViewModelEx(machineId);
        }

        /// <summary>
        /// Shared constructor body; the parameterless constructor passes a null machine id.
        /// </summary>
        private void MainViewModelEx(string machineId)
        {
            base.OnSetMachine(machineId);

            base.xml_path = PublicResource.GetXmlPath(FunctionType.Web_Redirect);

			this.AddCommand = new RelayCommand<object>(this.Add);

			// Edit and Delete are enabled only while a rule is selected.
			this.EditCommand = new RelayCommand<object>((execute) =>
			{
				this.Edit(execute);
			},
				(canExecute) =>
				{
					return SelectItem == null ? false : true;
				});

			this.DeleteCommand = new RelayCommand<object>((execute) =>
			{
				this.Delete(execute);
			},
				(canExecute) =>
				{
					return SelectItem == null ? false : true;
				});

            this.SelectionCommand = new RelayCommand<object>(this.SelectionChanged);

            this.ListViewDoubleClickCommand = new RelayCommand<MouseButtonEventArgs>(this.ListViewDoubleClick);

			// Save is routed to AntiPower, which writes the document as it is; the checkbox
			// bindings have already changed it in place.
			this.SaveCommand = new RelayCommand<object>(AntiPower);

            this.LinkCommand = new RelayCommand<object>((execute) =>
            {
                RenteVan.Mvvm.PublicResource.OpenBrower("http://forum.example/forum.php?mod=viewthread&tid=1217&extra=");
            });
		}

        /// <summary>
        /// Fetches the document for this server, then queues the binding on the dispatcher; the
        /// mask stays up until the binding finishes. If no document comes back, loading ends
        /// without any binding.
        /// </summary>
        protected override void WindowLoad(object e)
        {
            base.ShowMask = true;
            base.BaseXmlDocumentVM = XmlDocumentViewModel.CreateInstance(base.ServerKey);
            this.vm_sites = WebSiteViewModel.CreateInstance(base.ServerKey);
            base.BaseDocument = base.BaseXmlDocumentVM.GetXmlDocument(base.xml_path);

            if (base.BaseDocument == null)
            {
                base.ShowMask = false;
                base.WindowLoad(e);
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.OnXmlDocumentChange(false);

                    base.ShowMask = false;

                    base.WindowLoad(e);
                }));
        }

		private void Add(object param)
		{
			// conf must exist; the new item is appended to it only after the dialog succeeds.
			var conf = base.BaseDocument.SelectSingleNode(string.Format("//config/rule_web_redirect"));
			// The node is created by BaseDocument but not attached yet, so a cancelled dialog
			// leaves the document unchanged.
			var item = CreateEmptyRuleNode();

            RuleEditViewModel viewModel = new RuleEditViewModel();
            viewModel.item = item;
            viewModel.SiteItemSource = new ObservableCollection<WebSiteInfo>(this.vm_sites.CacheWebSites);

            RenteVan.Mvvm.DialogHelper.ShowDialog(viewModel, new RuleEdit(), (dialogResult) =>
                {
                    if (!dialogResult.HasValue || !dialogResult.Value)
                    {
                        return;
                    }

                    // The values are read out and the children cleared, then added back below as
                    // CDATA sections.
                    string local_sites = item["local_sites"].InnerText;
                    string local_path = item["local_path"].InnerText;
                    string oldname = item["oldname"].InnerText;
                    string newname = item["newname"].InnerText;

                    item["local_sites"].InnerText = "";
                    item["local_path"].InnerText = "";
                    item["oldname"].InnerText = "";
                    item["newname"].InnerText = "";

                    // RuleEdit's Save already rejects empty addresses, so this returns only if the
                    // dialog ends some other way.
                    if (string.IsNullOrEmpty(oldname) || string.IsNullOrEmpty(newname))
                    {
                        return;
                    }


                    // Duplicates are checked per site: each oldname, and each newname, may appear
                    // once per local_sites value. E.g. oldname "/admin" for site "s1" is rejected
                    // if s1 already has it, but is accepted for "s2".
                    string xpath = string.Format("//config/rule_web_redirect/item[oldname[text()='{0}'] and local_sites[text()='{1}']]", oldname, local_sites);
                    var oldnode = base.BaseDocument.SelectSingleNode(xpath);
                    if (oldnode != null)
                    {
                        RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "原始网站后台地址已存在，不能重复添加。");
                        return;
                    }

                    xpath = string.Format("//config/rule_web_redirect/item[newname[text()='{0}'] and local_sites[text()='{1}']]", newname, local_sites);
                    oldnode = base.BaseDocument.SelectSingleNode(xpath);
                    if (oldnode != null)
                    {
                        RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "重定向至自定义后台地址已存在，不能重复添加。");
                        return;
                    }

                    
                    var cdata_local_sites = base.BaseDocument.CreateCDataSection(local_sites);
                    var cdata_local_path = base.BaseDocument.CreateCDataSection(local_path);
                    var cdata_oldname = base.BaseDocument.CreateCDataSection(oldname);
                    var cdata_newname = base.BaseDocument.CreateCDataSection(newname);
                    
                    item["local_sites"].AppendChild(cdata_local_sites);
                    item["local_path"].AppendChild(cdata_local_path);
                    item["oldname"].AppendChild(cdata_oldname);
                    item["newname"].AppendChild(cdata_newname);
                    conf.AppendChild(item);

                    this.SaveToServer();
                });
		}

		private void Edit(object param)
		{
			this.edit_impl(SelectItem as XmlElement);
		}

        private void ListViewDoubleClick(MouseButtonEventArgs e)
        {
            if (SelectItem != null)
            {
                this.edit_impl(SelectItem as XmlElement);
            }
        }

		private void Delete(object param)
		{
			if (SelectItem == null)
			{
				return;
			}

            if (RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "是否确定要删除该数据？", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
			{
				return;
			}

            // Removes the live node from the document before saving.
            SelectItem.ParentNode.RemoveChild(SelectItem);

            this.SaveToServer();
		}

        /// <summary>
        /// A null selection clears SelectItem, which disables Edit and Delete.
        /// </summary>
        private void SelectionChanged(object para)
        {
            if (para == null)
            {
                SelectItem = null;
                return;
            }
            SelectItem = para as XmlNode;
        }

        private void AntiPower(object para = null)
        {
            this.SaveToServer();
        }

        /// <summary>
        /// Works on a clone, so a cancelled dialog or a failed duplicate check leaves the live node
        /// untouched. The dialog gets a one-entry site list holding only the rule's own site.
        /// </summary>
        private void edit_impl(XmlElement item)
        {
            if (item == null)
            {
                return;
            }

            var item_copy = item.Clone() as XmlElement;
            RuleEditViewModel viewModel = new RuleEditViewModel();
            viewModel.item = item_copy;
            viewModel.IsReadOnly = true;
            WebSiteInfo wsitem = null;
            // An item without local_path gets an empty CDATA-backed one on the copy, so Save can
            // write into it; the live item gains it when the copy is applied.
            if (item_copy["local_path"] != null)
            {
                wsitem = this.vm_sites.GetWebSite(item_copy["local_sites"].InnerText, item_copy["local_path"].InnerText);
            }
            else
            {
                var new_local_path = base.BaseDocument.CreateElement("local_path");

                var cdata_local_path = base.BaseDocument.CreateCDataSection("");
                new_local_path.AppendChild(cdata_local_path);
                item_copy.AppendChild(new_local_path);
            }
            // When no known site matches, a placeholder built from the stored site name, used as
            // name, host and path, keeps the list at one entry.
            if (wsitem == null)
            {
                wsitem = new WebSiteInfo() { SiteName = item_copy["local_sites"].InnerText, Host = item_copy["local_sites"].InnerText, Path = item_copy["local_sites"].InnerText };
            }

            viewModel.SiteItemSource = new ObservableCollection<WebSiteInfo>() { wsitem };
            // Presetting both SelectValue and selectSite lets GetWebSite in RuleEditViewModel
            // match the cached site by name, host and path.
            viewModel.SelectValue = viewModel.SiteItemSource[0].SiteName;
            viewModel.selectSite = viewModel.SiteItemSource[0];

            RenteVan.Mvvm.DialogHelper.ShowDialog(viewModel, new RuleEdit(), (dialogResult) =>
                {
                    if (!dialogResult.HasValue || !dialogResult.Value)
                    {
                        return;
                    }

                    string local_sites = item_copy["local_sites"].InnerText;
                    string local_path = item_copy["local_path"].InnerText;
                    string oldname = item_copy["oldname"].InnerText;
                    string newname = item_copy["newname"].InnerText;

                    // If the site and both addresses are unchanged, the method returns without
                    // saving.
                    if (local_sites == item["local_sites"].InnerText
                        && oldname == item["oldname"].InnerText
                        && newname == item["newname"].InnerText)
                    {
                        return;
                    }

                    // Only newname is checked for clashes within the site, skipping rules with the
                    // item's original oldname. E.g. changing newname to "/b" fails if another rule
                    // on the same site already uses "/b".
                    string xpath = string.Format("//config/rule_web_redirect/item[newname[text()='{0}'] and local_sites[text()='{1}'] and oldname[text()!='{2}']]", newname, local_sites, item["oldname"].InnerText);
                    var oldnode = base.BaseDocument.SelectSingleNode(xpath);
                    if (oldnode != null)
                    {
                        RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "重定向至自定义后台地址已存在。");
                        return;
                    }

                    // Copying InnerXml replaces the live item's children but keeps the node itself
                    // in place in the document. The four fields are then rewritten as CDATA, as in
                    // Add.
                    item.InnerXml = item_copy.InnerXml;
                    item["local_sites"].InnerText = "";
                    item["local_path"].InnerText = "";
                    item["oldname"].InnerText = "";
                    item["newname"].InnerText = "";

                    var cdata_local_sites = base.BaseDocument.CreateCDataSection(local_sites);
                    var cdata_local_path = base.BaseDocument.CreateCDataSection(local_path);
                    var cdata_newname = base.BaseDocument.CreateCDataSection(newname);
                    var cdata_oldname = base.BaseDocument.CreateCDataSection(oldname);

                    item["local_sites"].AppendChild(cdata_local_sites);
                    item["local_path"].AppendChild(cdata_local_path);
                    item["oldname"].AppendChild(cdata_oldname);
                    item["newname"].AppendChild(cdata_newname);

                    this.SaveToServer();
                });
        }

        /// <summary>
        /// Builds an unattached item with item_power="1" and four children in the order
        /// local_sites, local_path, oldname, newname, each holding an empty CDATA section.
        /// </summary>
        private XmlNode CreateEmptyRuleNode()
        {
            XmlNode item = base.BaseDocument.CreateElement("item");
            var xmlAttribute = base.BaseDocument.CreateAttribute("item_power");
            xmlAttribute.Value = "1";
            item.Attributes.Append(xmlAttribute);

            var local_sites = base.BaseDocument.CreateElement("local_sites");
            var temp = base.BaseDocument.CreateCDataSection("");
            local_sites.AppendChild(temp);
            item.AppendChild(local_sites);

            var local_path = base.BaseDocument.CreateElement("local_path");
            temp = base.BaseDocument.CreateCDataSection("");
            local_path.AppendChild(temp);
            item.AppendChild(local_path);

            var oldname = base.BaseDocument.CreateElement("oldname");
            temp = base.BaseDocument.CreateCDataSection("");
            oldname.AppendChild(temp);
            item.AppendChild(oldname);

            var newname = base.BaseDocument.CreateElement("newname");
            temp = base.BaseDocument.CreateCDataSection("");
            newname.AppendChild(temp);
            item.AppendChild(newname);

            return item;
        }

        /// <summary>
        /// Does nothing until WindowLoad has set both the document service and a document.
        /// Otherwise it saves asynchronously and lowers the mask in the callback, whatever the
        /// result flag.
        /// </summary>
        private void SaveToServer()
        {
            if (base.BaseXmlDocumentVM == null || BaseDocument == null)
            {
                return;
            }

            base.ShowMask = true;
            base.BaseXmlDocumentVM.AsyncSaveXmlDocument(base.xml_path, BaseDocument, (flag) =>
                {
                    base.ShowMask = false;
                });
        }

        /// <summary>
        /// When isResetXml is true the document is fetched again first; WindowLoad passes false
        /// because it has just loaded it. Each frame in DicFrames is then rebound.
        /// </summary>
        protected override void OnXmlDocumentChange(bool isResetXml = true)
        {
            if (isResetXml)
            {
                base.BaseDocument = base.BaseXmlDocumentVM.GetXmlDocument(base.xml_path);
            }

            if (base.DicFrames != null && base.DicFrames.Count > 0)
            {
                foreach (var kv in base.DicFrames)
                {
                    RenteVan.Mvvm.RenteVanXmlConfig.XmlConfigBinding(base.BaseDocument, kv.Value, new XmlConfig.SpecialXmlConfigBinding());
                }
            }
        }
    }
}
