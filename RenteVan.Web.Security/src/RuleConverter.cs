/*
 * Two-way converter for stored rule text, using the Security extension methods: values are
 * decrypted for display and encrypted again when edited. Null or empty maps to an empty string in
 * both directions.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace RenteVan.Web.Security
{
    public class RuleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return string.Empty;
            }
            // Text that does not decode comes back unchanged.
            return value.ToString().Decryption();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return string.Empty;
            }
            return value.ToString().Encryption();
        }
    }
}
