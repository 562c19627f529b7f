/*
 * A WPF value converter whose binding parameter picks the output: a byte count becomes a scaled
 * size string, a value becomes an open or closed flag, or one bit of a flag number becomes a bool
 * for SMS, WIN or MAIL. ConvertBack turns such a bool back into that flag's bit value or 0.
 */
using System;
using System.Windows.Data;

namespace RenteVan.Mvvm
{
    public class DataConvert : IValueConverter
    {
        /// <summary>
        /// Set by each ConvertBack call and shared across calls on this converter instance.
        /// </summary>
        string senderParameter = "";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding parameter picks the conversion; an unknown one gives null.
            switch (parameter.ToString())
            {
                case "Size":
                    // The value's text is parsed as a double, so a non-numeric value throws here.
                    return ConvertToKmgtpe(double.Parse(value.ToString()));
                case "OpenAndClose":
                    // The test is on text, so only exactly "0" gives false; "0.0" or an empty
                    // string give true.
                    if (value.ToString() == "0")
                        return false;
                    
                    return true;
                case "SMS":
                    // Each flag is one bit of the value: MAIL bit 0, SMS bit 1, WIN bit 2; e.g. 5
                    // sets MAIL and WIN.
                    if (0 == (long.Parse(value.ToString()) & ((long)1 << 1)))
                        return false;
                    
                    return true;
                case "WIN":
                    if (0 == (long.Parse(value.ToString()) & ((long)1 << 2)))
                        return false;
                    
                    return true;
                case "MAIL":
                    if (0 == (long.Parse(value.ToString()) & ((long)1 << 0)))
                        return false;
                    
                    return true;
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            senderParameter = parameter.ToString();
            // "SMS" maps to 2, "WIN" to 4, and any other parameter, "MAIL" included, to 1; e.g.
            // true with "WIN" returns 4. The result carries only this one bit, not the other
            // flags.
            int bit = senderParameter == "SMS" ? 1 << 1 : senderParameter == "WIN" ? 1 << 2 : 1;
            return bool.Parse(value.ToString()) ? bit : 0;
        }

        public string ConvertToKmgtpe(double input_bytes)
        {
            // The cast truncates toward zero, e.g. 1536.7 bytes are passed on as 1536.
            return PublicResource.ConvertToKmgtpe((Int64)input_bytes);
        }
    }
}
