/*
 * Leech-protection view that takes its MainViewModel from ViewModelFactory, sets it as DataContext
 * and turns user actions into that model's commands. A double-click on a trust-domain row goes to
 * UpdtCommand, add and remove events from the two extension lists go to AddCommand and
 * RemoveCommand, and unloading goes to SaveCommand. SpecialXmlConfigBinding is handed to
 * RenteVanXmlConfig.XmlConfigBinding by MainViewModel.OnXmlDocumentChange. For a LeechUI control
 * it binds a header check box and each text box named under the document's init section two-way to
 * the config XML.
 */
using System;
using System.Windows.Controls;
using System.Xml;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Xceed.Wpf.Toolkit;
using RenteVan.Mvvm;
using RenteVan.Controls;
using System.Windows;
using System.Windows.Data;

namespace RenteVan.Web.Leech
{
    /// <summary>
    /// 反盗链的界面
    /// Description : 反盗链的界面, 并实现反盗链
    /// </summary>
    public partial class LeechUI : UserControl
    {
        /// <summary>
        /// Set on the first Loaded event so the handlers are attached once. WPF raises Loaded again
        /// each time the control re-enters a visual tree, and without this guard the list events
        /// would be subscribed twice and each add or remove would run twice.
        /// </summary>
        private Boolean isInit = false;
        private ViewModel.MainViewModel tmp_vm;

        public LeechUI()
        {
            InitializeComponent();
            // Every handler below uses tmp_vm, so the factory must return a MainViewModel; the as
            // cast yields null for any other type.
            tmp_vm = ViewModelFactory.GetViewModel(typeof(ViewModel.MainViewModel)) as ViewModel.MainViewModel;
            this.DataContext = tmp_vm;
            Loaded += new RoutedEventHandler(LeechUI_Loaded);
            // SaveCommand gets a null parameter here, which MainViewModel.SaveAll turns into
            // SaveToServer(false).
            Unloaded += (e, ad) => { tmp_vm.SaveCommand.Execute(null); };
        }

        private void LeechUI_Loaded(object sender, RoutedEventArgs e)
        {
            if (isInit) { return; }
            isInit = true;
            rule_leech_refer_ext_list.AddItem += new EventHandler<JListBoxEventArgs>(jListBox_AddItem);
            rule_leech_refer_ext_list.RemoveItem += new EventHandler<JListBoxEventArgs>(jListBox_RemoveItem);
            rule_leech_session_ext_list.AddItem += new EventHandler<JListBoxEventArgs>(jListBox_AddItem);
            rule_leech_session_ext_list.RemoveItem += new EventHandler<JListBoxEventArgs>(jListBox_RemoveItem);
            // Closing the popup also collapses the expander, so the expander's state stays in step
            // with the popup.
            popup.Closed +=new EventHandler((ae, ad)=>{
                if (expander.IsExpanded)
                   expander.IsExpanded = false;
         });
        }

        private void GridRow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a double-click opens the edit dialog; a single click just selects the row.
            if (e.ClickCount != 2)
                return;
            if (rule_leech_trust_domain.SelectedItem == null)
                return;
            tmp_vm.UpdtCommand.Execute(rule_leech_trust_domain.SelectedItem);
        }

        private void jListBox_AddItem(object sender, JListBoxEventArgs e)
        {
            // The expander is collapsed before the command runs. The JListBoxEventArgs is passed
            // on whole because MainViewModel reads both its Name and its SelectValue.
            PopupClose();
            tmp_vm.AddCommand.Execute(e);
        }

        private void jListBox_RemoveItem(object sender, JListBoxEventArgs e)
        {
            PopupClose();
            tmp_vm.RemoveCommand.Execute(e);
        }

        private void PopupClose()
        {
            expander.IsExpanded = false;
        }
    }

    /// <summary>
    /// 特殊的配置绑定, 用于反盗链模块
    /// </summary>
    internal class SpecialXmlConfigBinding : IXmlConfigBinding
    {
        public void SpecialConfig(XmlDocument doc, System.Windows.Controls.Control control, object para = null)
        {
            // Only the leech view is configured. The check compares the runtime type name, so a
            // control of any other type returns without binding anything.
            if (control is null || control.GetType().Name != "LeechUI") return;
            System.Windows.Data.XmlDataProvider dp = new System.Windows.Data.XmlDataProvider();
            dp.Document = doc;
            // Every binding below shares this provider, so the header check box and the text boxes
            // all read and write the same XmlDocument that MainViewModel saves.
            dp.XPath = "rentevan_config";

            object ctrl = control.FindName("jSubHeader1");
            Binding binding = new System.Windows.Data.Binding();
            binding.Converter = new CheckBoxValueConverter();
            binding.Source = dp;
            // Two-way through CheckBoxValueConverter, so toggling the header writes back into the
            // bool attribute of config_power in doc.
            binding.XPath = String.Format("//config/config_power/@bool");
            binding.Mode = BindingMode.TwoWay;
            var item = ctrl as RenteVan.Controls.JSubHeader;
            item.SetBinding(RenteVan.Controls.JSubHeader.IsCheckedProperty, binding);

            // Each child of an init element names a control. For example, a node whose name
            // attribute is rule_x binds a TextBox named rule_x to //config/rule_x/@value. Controls
            // that are not found or are not TextBoxes are skipped.
            XmlNodeList list = doc.SelectNodes("//init/*");
            foreach (XmlNode node in list)
            {
                string name = node.Attributes["name"].Value;
                ctrl = control.FindName(name);
                if (ctrl is System.Windows.Controls.TextBox)
                {
                    binding = new System.Windows.Data.Binding();
                    binding.Source = dp;
                    binding.XPath = String.Format("//config/{0}/@value", name);
                    binding.Mode = BindingMode.TwoWay;
                    // PropertyChanged pushes every keystroke into the XML attribute at once rather
                    // than on focus loss, so the save that runs on unload sees the latest text.
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    var root = ctrl as System.Windows.Controls.TextBox;
                    root.SetBinding(System.Windows.Controls.TextBox.TextProperty, binding);
                }
            }
        }
    }
}
