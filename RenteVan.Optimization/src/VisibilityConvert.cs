/*
 * Two one-way converters turn a numeric value into a Visibility or a bool by testing whether it is
 * above zero. An enum lists built-in optimization item kinds with fixed numeric values.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RenteVan.Optimization
{
    /// <summary>
    /// 提示框显示
    /// </summary>
    public class VisibilityConvert : IValueConverter
        

    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            // The value is parsed from its text. "2" shows the element, while "0" or "-1"
            // collapses it so it takes no layout space. A null value throws, and non-numeric text
            // throws FormatException.
            if (System.Convert.ToInt32(value.ToString()) > 0)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }            
        }

        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BoolConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Uses the same test as VisibilityConvert and returns true for any value above zero.
            if (System.Convert.ToInt32(value.ToString()) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 内建优化项目
    /// </summary>
    public enum OptType
    {
        ///<summary>
        ///开启或禁止
        ///</summary>
        Opt = 0,
        /// <summary>
        /// The explicit values keep each member's number fixed even if the members are reordered.
        /// </summary>
        Fixed = 1,
        Ingore = 2,
        Normal = 3
    }
}
