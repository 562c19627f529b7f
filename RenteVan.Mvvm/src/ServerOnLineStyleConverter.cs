using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Windows;

namespace RenteVan.Mvvm 
{
     /// <summary>
     /// Builds a new Style for each call, setting only the text foreground. The value's string form
     /// "1" (online) is drawn dark, and anything else is drawn grey.
     /// </summary>
     public class ServerOnLineStyleConverter:IValueConverter
     {
         public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
         {
             Style st=new Style();
             if (value.ToString() == "1")
             {
                 // A parameter of "1" picks the blue shade for online names, and any other
                 // parameter, or none, picks black.
                 if (parameter != null&&parameter.ToString()=="1")
                 {
                     st.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(19, 79, 124))));
                 }
                 else
                 {
                     st.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Black)));
                 }
             }
             else { st.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(135, 135, 135)))); }
             
             return st;
         }

         /// <summary>
         /// Hands the value back unchanged, so this converter is meant for one-way bindings only.
         /// </summary>
         public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
         {
             return value;
         }
     }
}
