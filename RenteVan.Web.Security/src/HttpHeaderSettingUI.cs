/*
 * Lists the HTTP request header check rules, stored as item elements under rule_http_key_check in
 * the shared configuration XML, and lets the user add, edit or delete them. Add and edit build or
 * clone an item node and pass it to a HttpHeaderViewUI dialog, which writes into the document and
 * saves it. A true dialog result then makes SpecialConfig rebind the grid. Delete removes the
 * matching item here, saves asynchronously and rebinds when the save callback runs. All three
 * paths work on the one XmlDocument held by the MainViewModel that ViewModelFactory returns.
 */
using System.Windows.Controls;
using RenteVan.Mvvm;
using RenteVan.Web.Security.ViewModel;
using System.Xml;
using System.Windows.Media.Animation;
using System.Windows;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.Web.Security
{
    public partial class HttpHeaderSettingUI : UserControl
    {
        /// <summary>
        /// Shared view model whose BaseDocument, xml_path and BaseXmlDocumentVM are used by the
        /// button handlers.
        /// </summary>
        MainViewModel tmp_vm;
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag keeps the
        /// handlers below from being attached more than once.
        /// </summary>
        bool isInit = false;
        public HttpHeaderSettingUI()
        {
            InitializeComponent();

            tmp_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            this.Loaded += new System.Windows.RoutedEventHandler(HttpHeaderSettingUI_Loaded);
        }

        private void HttpHeaderSettingUI_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (isInit)
                return;
            isInit = true;

            BaseWindow win = PublicResource.GetBaseWindow(this);

            if (win != null)
                win.Title = "HTTP请求头防护设置";

            // Without a document there is nothing to edit, so the buttons are disabled and no
            // handlers are attached.
            if (tmp_vm == null || tmp_vm.BaseDocument == null)
            {
                btnAdd.IsEnabled = false;
                btnEdit.IsEnabled = false;
                btnDel.IsEnabled = false;
                return;
            }

            rule_http_key_check.SelectionChanged += new SelectionChangedEventHandler((a, b) => { SetEnable(); });
            // Removing before adding leaves at most one subscription of each handler on the
            // button.
            btnAdd.Click -= btnAdd_Click;
            btnAdd.Click += new System.Windows.RoutedEventHandler(btnAdd_Click);

            btnEdit.Click -= btnEdit_Click;
            btnEdit.Click += new System.Windows.RoutedEventHandler(btnEdit_Click);

            btnDel.Click -= btnDel_Click;
            btnDel.Click += new System.Windows.RoutedEventHandler(btnDel_Click);

            SpecialConfig();
        }


        private void GridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click on a row acts like the Edit button, but only once a row is selected.
            if (e.ClickCount != 2)
                return;
            if (rule_http_key_check.SelectedItem == null)
                return;
            btnEdit_Click(sender, e);
        }


        void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The new item starts with an empty key, rule and description, is_official "0" and
            // bool "1". It is created by the document but not attached, so it stays out of the
            // config unless the dialog's save appends it.
            XmlElement itemNode = tmp_vm.BaseDocument.CreateElement("item");
            XmlAttribute attri;
            attri = tmp_vm.BaseDocument.CreateAttribute("http_key"); attri.Value = ""; itemNode.Attributes.Append(attri);
            attri = tmp_vm.BaseDocument.CreateAttribute("max_len"); attri.Value = ""; itemNode.Attributes.Append(attri);
            attri = tmp_vm.BaseDocument.CreateAttribute("is_official"); attri.Value = "0"; itemNode.Attributes.Append(attri);
            attri = tmp_vm.BaseDocument.CreateAttribute("bool"); attri.Value = "1"; itemNode.Attributes.Append(attri);

            XmlElement childnode = tmp_vm.BaseDocument.CreateElement("rule");
            childnode.AppendChild(tmp_vm.BaseDocument.CreateCDataSection(""));
            itemNode.AppendChild(childnode);

            childnode = tmp_vm.BaseDocument.CreateElement("description");
            childnode.AppendChild(tmp_vm.BaseDocument.CreateCDataSection(""));
            itemNode.AppendChild(childnode);

            HttpHeaderViewUI view = new HttpHeaderViewUI() { BaseNode = itemNode, IsEditMode = false };

            DialogHelper.ShowDialog(null, view, (dialogResult) =>
            {
                // A cancelled dialog gives false or null and leaves the list as it is; only a true
                // result rebinds.
                if (!dialogResult.HasValue || !dialogResult.Value)
                    return;
                SpecialConfig();
            });
        }

        void btnEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (rule_http_key_check.SelectedItem == null)
                return;

            XmlNode node = rule_http_key_check.SelectedItem as XmlNode;
            // A deep clone lets the dialog edit freely; on save, the dialog copies the values back
            // onto the original item, which it finds by the old key.
            node = node.CloneNode(true);

            HttpHeaderViewUI view = new HttpHeaderViewUI() { BaseNode = node, IsEditMode = true };

            DialogHelper.ShowDialog(null, view, (dialogResult) =>
            {
                if (!dialogResult.HasValue || !dialogResult.Value)
                    return;
                SpecialConfig();
            });
        }

        void btnDel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (rule_http_key_check.SelectedItem == null)
                return;

            if (MessageBox.Show("确定需要删除此规则吗？",
               "", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel) return; ;


            XmlNode node = rule_http_key_check.SelectedItem as XmlNode;
            if (node == null)
                return;
            // The item is found again under the config node by its http_key rather than removed as
            // the selected node; FindItem returns the first item with that key.
            string http_key = node.Attributes["http_key"].Value;

            XmlNode basenode = tmp_vm.BaseDocument.SelectSingleNode("//rentevan_config/config/rule_http_key_check");
            if (basenode == null)
                return;

            XmlNode subhead = FindItem(basenode, http_key);
            if (subhead == null)
                return;
            basenode.RemoveChild(subhead);


            // The mask covers the view while the save runs; the callback hides it and rebinds
            // whatever value it receives.
            jMask1.ShowMask = true;
            tmp_vm.BaseXmlDocumentVM.AsyncSaveXmlDocument(tmp_vm.xml_path, tmp_vm.BaseDocument, (bl) =>
            {
                jMask1.ShowMask = false;
                SpecialConfig();
            });

        }

        /// <summary>
        /// Returns the first item child whose http_key attribute equals key by an exact,
        /// case-sensitive comparison; items without that attribute are skipped, and null means no
        /// match.
        /// </summary>
        static XmlNode FindItem(XmlNode parent, string key)
        {
            foreach (XmlNode item in parent.SelectNodes("item"))
            {
                XmlAttribute attr = item.Attributes["http_key"];
                if (attr != null && attr.Value == key)
                    return item;
            }
            return null;
        }

        void SpecialConfig()
        {
            // Each call builds a new provider over the current document, so the grid gets a fresh
            // binding after every change.
            XmlDataProvider provider = new XmlDataProvider();
            provider.Document = tmp_vm.BaseDocument;
            provider.XPath = "rentevan_config";

            Binding binding1 = new Binding();
            binding1.Source =provider;
            // The XPath is built from the grid's own Name, so renaming the element in markup
            // changes which config node is listed; with the current name it selects
            // //config/rule_http_key_check/item.
            binding1.XPath = string.Format("//config/{0}/item",rule_http_key_check.Name);
            binding1.Mode = BindingMode.TwoWay;
            rule_http_key_check.SetBinding(ItemsControl.ItemsSourceProperty, binding1);
        }

        private void SetEnable()
        {
            // Edit and Delete are enabled exactly when a row is selected; Add is not touched.
            if (rule_http_key_check.SelectedItem == null)
            {
                btnEdit.IsEnabled = false;
                btnDel.IsEnabled = false;
                return;
            }
            btnEdit.IsEnabled = true;
            btnDel.IsEnabled = true;
        }
    }
}
