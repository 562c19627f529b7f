using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml;
using RenteVan.Web.Security;
using RenteVan.Controls;
using RenteVan.Mvvm;
using System;
using System.Windows;

namespace XmlConfig
{
    /// <summary>
    /// Binds the controls of a SecurityUI to a configuration XmlDocument through one
    /// XmlDataProvider rooted at rentevan_config. It binds the power switch and a rule grid whose
    /// items depend on para. The request method filter is shown only when the document lists
    /// methods, and the HTTP header check switch is shown and bound only when its node exists.
    /// Controls are looked up by name, and any control that is not a SecurityUI is ignored.
    /// </summary>
    class SpecialXmlConfigBinding : IXmlConfigBinding
    {
        public void SpecialConfig(System.Xml.XmlDocument doc, Control control, object para = null)
        { 
            if(control == null || !(control is SecurityUI))
                return;

             XmlDataProvider provider = new XmlDataProvider();
            provider.Document = doc;
            provider.XPath = "rentevan_config";

            //防御力等级
            object ctrl = control.FindName("jSubHeader1");
            Binding binding1;
            binding1 = new Binding();
            // The converter maps the stored bool attribute to the header's checked state, in both
            // directions because the binding is TwoWay.
            binding1.Converter = new CheckBoxValueConverter();
            binding1.Source = provider;
            binding1.XPath = string.Format("//config/config_power/@bool");
            binding1.Mode = BindingMode.TwoWay;
            (ctrl as JSubHeader).SetBinding(JSubHeader.IsCheckedProperty, binding1);

            // para chooses the rule node to list. Null or "all" selects the items of every config
            // child marked group='rule'. Any other text is used as an element name, so
            // "rule_http_key_check" gives //config/rule_http_key_check/item.
            string lmd_type = para ==null?"all":para.ToString();

            lmd_type = lmd_type == "all" ? "*[@group='rule']" : lmd_type;

            //具体的防御规则
            ctrl = control.FindName("rulelists");
            binding1 = new Binding();
            binding1.Source = provider;
            binding1.XPath = string.Format("//config/{0}/item",lmd_type);
            binding1.Mode = BindingMode.TwoWay;
            (ctrl as DataGrid).SetBinding(ItemsControl.ItemsSourceProperty, binding1);

            XmlNodeList xl = doc.SelectNodes("//config/anti_method_filter_on/item");

            // With no method items, the label, expander and list are left as they are in markup.
            if (xl.Count > 0)
            {
                ctrl = control.FindName("anti_method_filter_on");
                if (ctrl != null && ctrl is CheckBox)
                {
                    (ctrl as CheckBox).Content = "仅允许下列请求类型";
                }

                ctrl = control.FindName("expander5");
                if (ctrl != null && ctrl is Expander)
                {
                    (ctrl as Expander).Visibility = Visibility.Visible;
                }

                ctrl = control.FindName("anti_method_filter_on_ext");
                if (ctrl != null && ctrl is JListBox)
                {
                    binding1 = new Binding();
                    binding1.Source = provider;
                    binding1.XPath = string.Format("//config/anti_method_filter_on/item");
                    binding1.Mode = BindingMode.TwoWay;
                    (ctrl as JListBox).SetBinding(JListBox.ItemsSourceProperty, binding1);

                }
            }

            //http_key_check
            if (doc.SelectSingleNode("//config/rule_http_key_check") != null)//存在才绑定
            {
                ctrl = control.FindName("rule_http_key_check");
                if (ctrl != null && ctrl is CheckBox)
                {
                    // The Canvas that is revealed is the checkbox's grandparent, two Parent steps
                    // up; if the layout changes, it is not found and stays as it is.
                    FrameworkElement fele = (ctrl as CheckBox).Parent as FrameworkElement;
                    if (fele != null)
                        fele = fele.Parent as FrameworkElement;

                    if (fele != null && fele is Canvas)
                        (fele as Canvas).Visibility = Visibility.Visible;

                    binding1 = new Binding();
                    binding1.Source = provider;
                    binding1.XPath = string.Format("//config/rule_http_key_check/@bool");
                    binding1.Converter = new CheckBoxValueConverter();
                    binding1.Mode = BindingMode.TwoWay;
                    (ctrl as CheckBox).SetBinding(ToggleButton.IsCheckedProperty, binding1);
                }
            }

            //选择的配置改变
            if (para == null)
            {
                ctrl = control.FindName("ruleselect");

                // The exact type name is checked, so a subclass of ComboBox is not reset; the
                // reset happens only when the full list is requested, not for a single rule group.
                if (ctrl != null && ctrl.GetType().Name == "ComboBox")
                {
                    (ctrl as ComboBox).SelectedIndex = 0;
                }
            }
         }
    }
}
