/*
 * Formats a bound count or text for display, choosing the format by the converter parameter. "0"
 * turns a zero count into a fixed label and any other count into the number with a suffix. "1" and
 * "2" wrap the value in a labeled bracket, "3" falls back to a dash, and any other parameter
 * passes the text through.
 */
using System;
using System.Windows.Data;

namespace RenteVan.Optimization
{
    public class CountConvert:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(parameter!=null && parameter.ToString()=="0")
            {
                // For parameter "0" the value must be non-null, because ToString is called on it
                // directly. A value of 0 gives the fixed label, and 4 gives "4项".
                if(value.ToString()=="0")
                    return "已最优";
                else
                    return string.Format("{0}项", value.ToString());
            }
            else if(parameter!=null && parameter.ToString()=="1")//已忽略项
            {
                return string.Format("已忽略项({0})", value == null ? "0" : value.ToString());
            }
            else if(parameter!=null && parameter.ToString()=="2")//已优化项
            {
                return string.Format("已优化项({0})", value == null ? "0" : value.ToString());
            }
            else if(parameter!=null && parameter.ToString()=="3")
            {
                // Null and empty text both show "-", so a blank cell never appears.
                if(value!=null && !string.IsNullOrEmpty(value.ToString()))
                    return value.ToString();
                return "-";
            }
            else
            {
                // The default branch also calls ToString directly, so a null value is not allowed
                // here.
                return value.ToString();
            }
        }
        
        /// <summary>
        /// The converter only works one way, and a two-way binding would throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
