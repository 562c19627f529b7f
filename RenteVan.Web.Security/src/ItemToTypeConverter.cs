/*
 * Converts a rule item from the XML config into a display label for its category. The label is
 * chosen by the name of the item's parent element, and the SQL injection, XSS, vulnerability and
 * custom rule groups each get their own label. The conversion is one-way, and ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Xml;

namespace RenteVan.Web.Security
{
    public class ItemToTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is XmlLinkedNode)
            {
                XmlLinkedNode node = value as XmlLinkedNode;
                //安全保护-SQL注入
                if ("rule_sql_inject" == node.ParentNode.Name)
                {
                    return "SQL防注入";
                }
                //安全保护-XSS攻击
                if ("rule_xss_attach" == node.ParentNode.Name)
                {
                    return "XSS防护";
                }
                //安全保护-漏洞攻击
                if ("rule_app_attach" == node.ParentNode.Name)
                {
                    return "防漏洞攻击";
                }
                //安全保护-自定义规则
                if ("rule_user_custom" == node.ParentNode.Name)
                {
                    return "自定义规则";
                }
            }
            // Any other value gets the invalid-type label, including values that are not XML nodes
            // and items under any other parent.
            return "无效类型";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }
    }
}
