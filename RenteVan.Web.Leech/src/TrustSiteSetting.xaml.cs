/*
 * Trust-domain dialog view, plus a converter that flattens one trust-domain XML entry into a
 * single display string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RenteVan.Mvvm;
using System.Windows.Data;
using System.Xml;

namespace RenteVan.Web.Leech
{
    /// <summary>
    /// 设置受信任域名的界面
    /// Description : 设置受信任域名的界面
    /// </summary>
    public partial class TrustSiteSetting : UserControl
    {
        public TrustSiteSetting()
        {
            InitializeComponent();
            // Typing in the site-name box clears the combo selection, so no earlier chosen site
            // stays selected while a new name is typed.
            txtSitesName.KeyDown += (e, ad) => { cmbSites.SelectedItem = null; };
        }
    }

    public class TrustSiteConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is null) return String.Empty;
            XmlNode node = value as XmlNode;
            if (node is null)
                return String.Empty;
            // Joins the text of each trust_domain/item child with semicolons; items a.com and
            // b.com give "a.com;b.com". A null value, a non-XmlNode value or an entry with no
            // items gives an empty string.
            XmlNodeList list = node.SelectNodes("trust_domain/item");
            if (list is null || list.Count == 0) return String.Empty;
            List<string> result = new List<string>();
            foreach (XmlNode item in list)
            {
                result.Add(item.InnerText);
            }
            return String.Join(";", result);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Display only, so edits in the target are never written back to the XML.
            return Binding.DoNothing;
        }
    }
}
