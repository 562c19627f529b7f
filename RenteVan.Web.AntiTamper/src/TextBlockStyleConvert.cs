/*
 * Turns a boolean permission into a TextBlock Style for display. The converter parameter picks the
 * subject: "1" for file deletion and "2" for file creation. The value picks green "allowed" text
 * or red "forbidden" text, and every result also sets normal font weight.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RenteVan.Web.AntiTamper
{
    public class TextBlockStyleConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Style style = new Style();
            // For any other parameter, including null, neither branch runs and the returned style
            // carries only the font weight setter.
            if (parameter != null && parameter.ToString() == "1")
            {
                // The value is cast without a check, so when the parameter is "1" or "2" the
                // binding must supply a bool; null or another type throws.
                if ((bool)value)
                {
                    style.Setters.Add(new Setter() { Property = TextBlock.ForegroundProperty, Value = new SolidColorBrush(Colors.Green) });
                    style.Setters.Add(new Setter() { Property = TextBlock.TextProperty, Value = "允许删除文件" });
                }
                else
                {
                    style.Setters.Add(new Setter() { Property = TextBlock.ForegroundProperty, Value = new SolidColorBrush(Colors.Red) });
                    style.Setters.Add(new Setter() { Property = TextBlock.TextProperty, Value = "禁止删除文件" });
                }
            }
            if (parameter != null && parameter.ToString() == "2")
            {
                if ((bool)value)
                {
                    style.Setters.Add(new Setter() { Property = TextBlock.ForegroundProperty, Value = new SolidColorBrush(Colors.Green) });
                    style.Setters.Add(new Setter() { Property = TextBlock.TextProperty, Value = "允许创建文件" });
                }
                else
                {
                    style.Setters.Add(new Setter() { Property = TextBlock.ForegroundProperty, Value = new SolidColorBrush(Colors.Red) });
                    style.Setters.Add(new Setter() { Property = TextBlock.TextProperty, Value = "禁止创建文件" });
                }
            }
            style.Setters.Add(new Setter() { Property = TextBlock.FontWeightProperty, Value = FontWeights.Normal });
            return style;
        }

        /// <summary>
        /// ConvertBack returns the value unchanged and does not turn a Style back into a bool.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
