/*
 * Builds a new Style from a numeric value, choosing the target type and setters by the converter
 * parameter. "0" styles a Border as a badge that shows with a #F04024 background when the value is
 * positive and collapses otherwise. "1" gives a Grid a hand cursor for positive values. "2" styles
 * a Border that stays visible and only switches between the two background colors. Any other or
 * null parameter yields an empty Style with no target type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace RenteVan.Optimization
{
    public class StyleConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A new Style is created on every call, so no instance is shared between the elements
            // bound to it.
            Style style = new Style();            

            if (parameter != null && parameter.ToString() == "0")//0为边框样式
            {
                style.TargetType = typeof(Border);
                // The value is parsed from its text: "3" gives 3 and takes the positive branch. A
                // null value throws, and non-numeric text throws FormatException.
                if (System.Convert.ToInt32(value.ToString()) > 0)
                {
                    style.Setters.Add(new Setter() { Property = Border.BackgroundProperty, Value = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F04024")) });
                    style.Setters.Add(new Setter() { Property = Border.VisibilityProperty, Value = Visibility.Visible });
                }
                else
                {
                    style.Setters.Add(new Setter() { Property = Border.BackgroundProperty, Value = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5DC118")) });
                    style.Setters.Add(new Setter() { Property = Border.VisibilityProperty, Value = Visibility.Collapsed });
                }
                return style;
            }
            if(parameter!=null && parameter.ToString()=="1")//1为鼠标样式
            {
                style.TargetType = typeof(Grid);
                if (System.Convert.ToInt32(value.ToString()) > 0)
                {
                    // The hand cursor appears only when the count is above zero, and zero or
                    // negative values fall back to Arrow.
                    style.Setters.Add(new Setter() { Property = Grid.CursorProperty, Value = Cursors.Hand});
                }
                else
                {
                    style.Setters.Add(new Setter() { Property = Grid.CursorProperty, Value = Cursors.Arrow });
                }
                return style;
            }
            if(parameter!=null && parameter.ToString()=="2")//2为闪烁效果
            {
                style.TargetType = typeof(Border);
                if (System.Convert.ToInt32(value.ToString()) > 0)
                {
                    style.Setters.Add(new Setter() { Property = Border.BackgroundProperty, Value = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F04024")) });
                    style.Setters.Add(new Setter() { Property = Border.VisibilityProperty, Value = Visibility.Visible });
                }
                else
                {
                    style.Setters.Add(new Setter() { Property = Border.BackgroundProperty, Value = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5DC118")) });
                    // Unlike parameter "0", the non-positive case keeps the Border visible and
                    // only swaps the background to #5DC118.
                    style.Setters.Add(new Setter() { Property = Border.VisibilityProperty, Value = Visibility.Visible });
                }
                return style;
            }
            // Reached for any parameter other than "0", "1" or "2". The returned Style has no
            // setters.
            return style;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way, and converting back throws.
            throw new NotImplementedException();
        }

    }
}
