/*
 * Same mapping as CheckBoxValueConverter: integer 1 becomes true and any other integer false,
 * while ConvertBack turns "True" into 1 and "False" into 0.
 */
using System;
using System.Windows.Data;

namespace RenteVan.Mvvm
{
    public class ConvertIntToBool : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return int.Parse(value.ToString()) == 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return bool.Parse(value.ToString()) ? 1 : 0;
        }
    }
}
