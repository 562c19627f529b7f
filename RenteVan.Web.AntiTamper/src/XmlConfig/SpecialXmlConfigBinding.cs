/*
 * Walks every element under any init element of an XML configuration document and looks each one
 * up by its name attribute on a WPF control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using RenteVan.Mvvm;

namespace XmlConfig
{
	class SpecialXmlConfigBinding : IXmlConfigBinding
	{
        public void SpecialConfig(System.Xml.XmlDocument doc, System.Windows.Controls.Control control, object para = null)
        {
            XmlDataProvider p = new XmlDataProvider();
            p.Document = doc;
            p.XPath = "rentevan_config";

            XmlNodeList nodes = doc.SelectNodes("//init/*");

            foreach (XmlNode node in nodes)
            {
                // A child element without a name attribute makes the indexer return null, so
                // reading Value throws.
                string name = node.Attributes["name"].Value;

                control.FindName(name);

            }
        }
    }
}
