/*
 * Maps a bool binding to a foreground brush, black for true and gray for false.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace RenteVan.MonitorWeb
{
    public class FlowToForegroundConvert : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Unboxing needs an actual bool; null or a string such as "True" throws here.
                bool is_Black = (bool)value;

                SolidColorBrush result;

                if (is_Black)
                {
                    result = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    result = new SolidColorBrush(Colors.Gray);
                }

                return result;
            }
            catch (Exception)
            {
                // A failed cast falls back to black, the same brush as true.
                return new SolidColorBrush(Colors.Black);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return long.Parse(value.ToString()) * 1024 * 1024;
        }

        #endregion
    }
}
