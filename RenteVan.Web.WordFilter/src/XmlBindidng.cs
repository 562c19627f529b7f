/*
 * Binds the master on/off header of the word-filter page two-way to the bool attribute of
 * config/config_power, so toggling the switch writes straight into the given document.
 * OnXmlDocumentChange calls it for each frame, and it acts only on the WordFilterUI control.
 */
using System;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Data;
using RenteVan.Controls;
using RenteVan.Mvvm;

namespace RenteVan.Web.WordFilter
{
    class XmlBindidng : IXmlConfigBinding
    {
        #region IXmlConfigBinding Members

        public void SpecialConfig(XmlDocument doc, Control control, object para = null)
        {
            // The check uses the runtime type name, so every other frame passed in is left
            // unbound.
            if (control == null || control.GetType().Name != "WordFilterUI")
            {
                return;
            }
            var dataProvider = new XmlDataProvider();
            dataProvider.Document = doc;
            // The binding's XPath starts with //, so it finds config_power anywhere in the
            // document, whatever node this provider XPath selects.
            dataProvider.XPath = "rentevan_config";

            #region 总开关
            object o_jSubHeader1 = control.FindName("jSubHeader1");
            Binding binBoolValue_jSubHeader1 = new Binding()
            {
                Converter = new CheckBoxValueConverter(),
                Source = dataProvider,
                XPath = string.Format("//config/config_power/@bool"),
                Mode = BindingMode.TwoWay,
            };
            // The as-cast expects FindName to return a JSubHeader named jSubHeader1 in the page.
            JSubHeader jSubHeader1 = o_jSubHeader1 as JSubHeader;
            jSubHeader1.SetBinding(RenteVan.Controls.JSubHeader.IsCheckedProperty, binBoolValue_jSubHeader1);
            #endregion
        }

        #endregion
    }
}
