/*
 * Declares one hook that takes an XML document, a WPF control and an optional argument that
 * defaults to null.
 */
using System.Xml;
using System.Windows.Controls;

namespace RenteVan.Mvvm
{
    public interface IXmlConfigBinding
    {
        void SpecialConfig(XmlDocument doc, Control control, object para = null);
    }
}
