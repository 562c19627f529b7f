/*
 * Formats a size for a two-value binding where the first value is a bool switch and the second a
 * byte count; when the switch is off, the count is missing or any step fails, it returns the same
 * placeholder text.
 */
using System;
using System.Windows.Data;

namespace RenteVan.MonitorWeb
{
    public class BytesToMBMultiConvert : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 2)
            {
                return "未配置";
            }

            try
            {
                // A non-bool first value throws InvalidCastException, which the catch below turns
                // into the placeholder.
                bool byMB = (bool)values[0];

                if (!byMB)
                {
                    return "未配置";
                }

                // long.Parse rejects fractional text such as 1.5, which also ends in the
                // placeholder.
                double intValue = long.Parse(values[1].ToString());

                if (intValue > 1073741824)
                {
                    return System.Math.Round((intValue / 1024 / 1024 / 1024), 2) + " GB";
                }

                if (intValue > 1048576)
                {
                    return System.Math.Round((intValue / 1024 / 1024), 2) + " MB";
                }

                // Unlike BytesConvert the comparisons are strict, so exactly 1024 prints 1024 Byte
                // rather than 1 KB.
                if (intValue > 1024)
                {
                    return System.Math.Round((intValue / 1024), 2) + " KB";
                }

                return intValue + " Byte";

            }
            catch
            {
                return "未配置";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
