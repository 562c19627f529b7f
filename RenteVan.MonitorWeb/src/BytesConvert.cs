/*
 * Formats a byte count bound from WPF as a readable size string, dividing by 1024 per unit step
 * and rounding to two decimals, with a placeholder for null or unparsable input.
 */
using System;
using System.Windows.Data;

namespace RenteVan.MonitorWeb
{
    public class BytesConvert : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string UNSET = "未配置";

            if (value == null)
            {
                return UNSET;
            }

            try
            {
                // Parsing the ToString form accepts any numeric type but uses the current thread
                // culture, and a parse failure falls to the catch.
                double intValue = Double.Parse(value.ToString());

                if (intValue >= 1073741824)
                {
                    return System.Math.Round((intValue / 1024 / 1024 / 1024), 2) + " GB";
                }

                if (intValue >= 1048576)
                {
                    return System.Math.Round((intValue / 1024 / 1024), 2) + " MB";
                }

                // Thresholds are inclusive: 1536 gives 1.5 KB, while 1023 stays as 1023 B.
                if (intValue >= 1024)
                {
                    return System.Math.Round((intValue / 1024), 2) + " KB";
                }

                return intValue.ToString() + " B";

            }
            catch (Exception)
            {
                return UNSET;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
