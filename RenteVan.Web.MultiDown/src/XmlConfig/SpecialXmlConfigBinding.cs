/*
 * Binds controls of a MultiDownUI to a configuration XmlDocument so that edits write back into
 * that document. A switch header is tied to the config_power bool attribute, then each element
 * under init names a text box that is tied to the value attribute of the same-named element under
 * config.
 */
using System;
using System.Windows.Controls;
using RenteVan.Mvvm;
using System.Windows.Data;
using System.Xml;
using RenteVan.Controls;

namespace XmlConfig
{
    class SpecialXmlConfigBinding : IXmlConfigBinding
    {
        public void SpecialConfig(System.Xml.XmlDocument doc, System.Windows.Controls.Control control, object para = null)
        {
            // The check is by runtime type name, so any other control is left unbound.
            if (control == null || control.GetType().Name != "MultiDownUI")
            {
                return;
            }
            XmlDataProvider xmlFileData = new XmlDataProvider();
            xmlFileData.Document = doc;
            xmlFileData.XPath = "rentevan_config";
            var tempControl = control.FindName("jSubHeader1");
            Binding binding = new Binding();

            binding.Converter = new CheckBoxValueConverter();
            binding.Source = xmlFileData;
            // The two-way binding passes the attribute text through CheckBoxValueConverter in both
            // directions.
            binding.XPath = string.Format("//config/config_power/@bool");
            binding.Mode = BindingMode.TwoWay;
            var check = tempControl as JSubHeader;
            check.SetBinding(JSubHeader.IsCheckedProperty, binding);

            var tempInitNodes = doc.SelectNodes("//init/*");

            foreach (XmlNode node in tempInitNodes)
            {
                // E.g. an init child with name="a" binds a TextBox named a to //config/a/@value; a
                // control of another type with that name is skipped.
                string tempName = node.Attributes["name"].Value;
                tempControl = control.FindName(tempName);

                if (tempControl is TextBox)
                {
                    binding = new Binding();
                    binding.Source = xmlFileData;
                    binding.XPath = string.Format("//config/{0}/@value", tempName);
                    binding.Mode = BindingMode.TwoWay;
                    // PropertyChanged pushes every keystroke into the document instead of waiting
                    // for focus loss.
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    var temp = tempControl as TextBox;
                    temp.SetBinding(TextBox.TextProperty, binding);

                }

            }

           
            
        }
    }
}
