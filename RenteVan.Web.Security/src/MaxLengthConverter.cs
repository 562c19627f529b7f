/*
 * Displays a length limit. A value that parses as a non-zero 64-bit integer is shown as is; null,
 * empty, non-numeric, too large or zero values become "-". The conversion is one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace RenteVan.Web.Security
{
    public class MaxLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return "-";
            }

            string svalue = value.ToString();

            Int64 ivalue = 0;
            if (!long.TryParse(svalue, out ivalue))
            {
                return "-";
            }

            if (ivalue != 0)
            {
                // Returns the original text, not the parsed number, so "007" stays "007".
                return svalue;
            }

            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }
    }
}
