using System;
using System.Windows;
using System.Windows.Data;

namespace RenteVan.MonitorWeb
{
    /// <summary>
    /// bool to Visibility. With parameter "1" true shows; otherwise true hides.
    /// </summary>
    public class BoolToVisibiltyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool show = value is bool && (bool)value;
            if (parameter == null || parameter.ToString() != "1")
                show = !show;
            return show ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
