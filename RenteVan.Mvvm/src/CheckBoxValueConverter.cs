/*
 * Two-way binding converter between an integer flag and a bool: only the value 1 reads as true,
 * and true writes back as 1, false as 0.
 */
using System;
using System.Windows.Data;


namespace RenteVan.Mvvm
{
    public class CheckBoxValueConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parsing goes through the value's text, so a non-integer value makes int.Parse throw.
            return int.Parse(value.ToString()) == 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return bool.Parse(value.ToString())?1:0;
        }

        #endregion IValueConverter 成员
    }

}
