/*
 * Maps a numeric value and a step parameter ("1" to "4") to one of two image paths, so a row of
 * images can light up as the value grows. A null or empty value, an unmatched parameter, or a
 * value not past the step's threshold yields the siderDark image.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace RenteVan.Web.MultiDown.Convert
{
    public class MultiDownToImg : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "/RenteVan;component/Image/FlowPage/siderDark.gif";
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return result;
            }
            // Text that is not an integer makes int.Parse throw.
            int val = int.Parse(value.ToString());

            // Thresholds are 0 inclusive, then above 5, 10 and 15; e.g. value 12 lights steps 1 to
            // 3 but not 4.
            switch (parameter.ToString())
            {
                case "1":
                    return val >= 0 ? "/RenteVan;component/Image/FlowPage/rate.gif" : result;
                case "2":
                    result = val > 5 ? "/RenteVan;component/Image/FlowPage/rate.gif" : result;
                    break;
                case "3":
                    result = val > 10 ? "/RenteVan;component/Image/FlowPage/rate.gif" : result;
                    break;
                case "4":
                    result = val > 15 ? "/RenteVan;component/Image/FlowPage/rate.gif" : result;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the input unchanged; no mapping from image back to number is attempted.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
