/*
 * Edits one HTTP header check rule held as an XML item node: its key, an optional maximum length,
 * the rule text and a description. The caller sets BaseNode and IsEditMode before the control
 * loads. In add mode BaseNode is a fresh detached item; in edit mode it is a deep clone of the
 * selected one. Loading fills the fields from BaseNode and offers eight well-known header names,
 * and choosing one copies the name into the key box. Saving validates the input and rewrites
 * BaseNode. It then either appends the node to rule_http_key_check or copies its values onto the
 * original item, found by its old key. Finally it saves the whole document asynchronously and
 * closes with true.
 */
using System.Windows.Controls;
using RenteVan.Mvvm;
using RenteVan.Web.Security.ViewModel;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.Web.Security
{
    public partial class HttpHeaderViewUI : UserControl
    {
        MainViewModel tmp_vm;
        /// <summary>
        /// In edit mode, the http_key the item had when loaded; save uses it to find the original
        /// item even after the user changes the key.
        /// </summary>
        string base_node_id;
        bool isInit;
        /// <summary>
        /// http_key检查节点
        /// </summary>
        public XmlNode BaseNode { get; set; }

        /// <summary>
        /// 是否编辑
        /// </summary>
        public bool IsEditMode { get; set; }

        /// <summary>
        /// Known header names with descriptions; besides filling the combo box, a case-insensitive
        /// match on Key decides is_official on save.
        /// </summary>
        List<KeyValue> SysItems { get; set; }
        public HttpHeaderViewUI()
        {
            InitializeComponent();

            tmp_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            this.Loaded += new System.Windows.RoutedEventHandler(HttpHeaderViewUI_Loaded);
        }


        private void HttpHeaderViewUI_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (isInit)
                return;
            isInit = true;

            BaseWindow win = PublicResource.GetBaseWindow(this);
            if (win != null)
                win.Title = IsEditMode ? "编辑防护规则" : "新增防护规则";

            SysItems = new List<KeyValue>();

            SysItems.Add(new KeyValue() { Key = "Cookie", Value = "服务器可以利用Cookies包含信息的任意性来筛选并经常性维护这些信息，以判断在HTTP传输中的状态" });
            SysItems.Add(new KeyValue() { Key = "User-Agent", Value = "是一个特殊字符串头，使得服务器能够识别客户端使用的操作系统及版本、CPU 类型、浏览器及版本、浏览器渲染引擎、浏览器语言、浏览器插件等" });
            SysItems.Add(new KeyValue() { Key = "Content-Type", Value = "一般是指网页中存在的Content-Type，用于定义网络文件的类型和网页的编码" });
            SysItems.Add(new KeyValue() { Key = "X-Forwarded-For", Value = "HTTP的请求端真实的IP，只有在通过了HTTP 代理或者负载均衡服务器时才会添加该项" });
            SysItems.Add(new KeyValue() { Key = "Accept", Value = "表示浏览器所支持的语言类型、编码、MIME类型等" });
            SysItems.Add(new KeyValue() { Key = "Range", Value = "向服务器发送读取剩余Range的请求，服务端只需要发送客户端请求的那部分内容" });
            SysItems.Add(new KeyValue() { Key = "Referer", Value = "当浏览器向web服务器发送请求的时候，告诉服务器的来源页面" });
            SysItems.Add(new KeyValue() { Key = "Host", Value = "表示请求的服务器域名" });

            cmbHttpKey.SelectionChanged += new SelectionChangedEventHandler((a, b) =>
            {
                // Picking an entry only fills the key text box; the user can still type any other
                // header name.
                http_key.Text = (cmbHttpKey.SelectedItem as KeyValue).Key;
            });

            cmbHttpKey.ItemsSource = SysItems;

            // Without a document or node, save stays disabled and neither button gets a handler.
            if (tmp_vm == null || tmp_vm.BaseDocument == null || BaseNode == null)
            {
                btnSave.IsEnabled = false;
                return;
            }

            if (IsEditMode)
                base_node_id = BaseNode.Attributes["http_key"].Value;


            btnCancel.Click += new System.Windows.RoutedEventHandler((a, b) =>
            {
                // Closing with false tells the list view not to rebind.
                PublicResource.Close(this, false);
            });
            btnSave.Click += new System.Windows.RoutedEventHandler(btnSave_Click);

            SpecialConfig(); 
        }

        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(http_key.Text.Trim()))
            {
                MessageBox.Show("HTTP头标识不能为空。");
                http_key.Focus(); return;
            }
            if (string.IsNullOrEmpty(description.Text.Trim()))
            {
                MessageBox.Show("HTTP头防护规则描述不能为空。");
                description.Focus(); return;
            }
            if (string.IsNullOrEmpty(rule.Text.Trim()))
            {
                MessageBox.Show("HTTP头防护规则内容不能为空。");
                rule.Focus(); return;
            }

            int max_len_int = 0;
            // The length is optional: empty text leaves 0 and text that is not an int is rejected.
            // A negative value is stored as 0, so "-5" becomes "0" and "" also becomes "0".
            if (!string.IsNullOrEmpty(max_len.Text.Trim()) && !int.TryParse(max_len.Text.Trim(), out max_len_int))
            {
                MessageBox.Show("HTTP头最大长度必须为整数。");
                max_len.Focus(); return;
            }
            max_len_int = max_len_int < 0 ? 0 : max_len_int;

            XmlNode basenode = tmp_vm.BaseDocument.SelectSingleNode("//rentevan_config/config/rule_http_key_check");
            if (basenode == null)
            {
                PublicResource.Close(this, false);
                return;
            }

            // The duplicate check runs for every new rule, and for an edit only when the key
            // changed. FindItem compares exactly, so "cookie" is not a duplicate of "Cookie", even
            // though both count as official below.
            if (!IsEditMode || (IsEditMode && BaseNode.Attributes["http_key"].Value != http_key.Text.Trim()))
            {
                XmlNode node_exist = FindItem(basenode, http_key.Text.Trim());
                if (node_exist != null)
                {
                    MessageBox.Show("HTTP头标识已存在。");
                    return;
                }
            }

            BaseNode.Attributes["http_key"].Value = http_key.Text.Trim();
            BaseNode.Attributes["max_len"].Value = max_len_int.ToString();
            // "1" when the key matches one of SysItems ignoring case, for example "user-agent";
            // otherwise "0".
            BaseNode.Attributes["is_official"].Value = SysItems.FirstOrDefault(A => A.Key.ToLower() == http_key.Text.Trim().ToLower()) == null ? "0" : "1";

            // Looping backwards removes every child without skipping any as indexes shift; rule
            // and description are then rebuilt as CDATA from the trimmed text.
            for (int i =BaseNode.ChildNodes.Count - 1; i>=0; i--)
            {
                BaseNode.RemoveChild(BaseNode.ChildNodes[i]);
            }
        
            XmlElement childnode = BaseNode.OwnerDocument.CreateElement("rule");
            childnode.AppendChild(BaseNode.OwnerDocument.CreateCDataSection(rule.Text.Trim()));
            BaseNode.AppendChild(childnode);

            childnode = BaseNode.OwnerDocument.CreateElement("description");
            childnode.AppendChild(BaseNode.OwnerDocument.CreateCDataSection(description.Text.Trim()));
            BaseNode.AppendChild(childnode);


            if (!IsEditMode)
            {
                // Appending attaches the new node, which belongs to this document because the list
                // view created it with BaseDocument.
                basenode.AppendChild(BaseNode);
            }
            else
            {
                // In edit mode the clone never enters the document; its values are copied onto the
                // original. If that item is gone, the dialog closes with false and nothing is
                // saved.
                XmlNode exiteditNode = FindItem(basenode, base_node_id);
                if (exiteditNode == null)
                {
                    PublicResource.Close(this, false);
                    return;
                }

                exiteditNode.Attributes["http_key"].Value = http_key.Text.Trim();
                exiteditNode.Attributes["max_len"].Value = max_len_int.ToString();
                exiteditNode.Attributes["is_official"].Value
                    = SysItems.FirstOrDefault(A => A.Key.ToLower() == http_key.Text.Trim().ToLower()) ==
                    null ? "0":"1";
                // Copying InnerXml carries the new CDATA sections across, so the original needs
                // description and rule children for this.
                exiteditNode["description"].InnerXml = BaseNode["description"].InnerXml;
                exiteditNode["rule"].InnerXml = BaseNode["rule"].InnerXml;
            }

            jMask1.ShowMask = true;
            // The dialog closes with true from the save callback whatever value it receives, which
            // makes the list view rebind.
            tmp_vm.BaseXmlDocumentVM.AsyncSaveXmlDocument(tmp_vm.xml_path, tmp_vm.BaseDocument, (bl) =>
            {
                jMask1.ShowMask = false;
                PublicResource.Close(this, true);
            }); 
        }

        /// <summary>
        /// Returns the first item child whose http_key attribute equals key exactly, or null when
        /// none does.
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
            // Copies BaseNode into the fields; for a new item they all start empty, max_len
            // included. The node must already have both attributes and both children.
            http_key.Text = BaseNode.Attributes["http_key"].Value;
            description.Text = BaseNode["description"].InnerText;
            rule.Text = BaseNode["rule"].InnerText;
            max_len.Text = BaseNode.Attributes["max_len"].Value;
        }
    }
}
