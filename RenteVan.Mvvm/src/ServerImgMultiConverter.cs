/*
 * A WPF multi-value converter that builds a BitmapImage icon from a server's OS type and online
 * status, for bindings that combine both values.
 */
using System;
using System.Windows.Data;

namespace RenteVan.Mvvm
{
    public class ServerImgMultiConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the OS type and values[1] the online status; "1" picks the online icon,
            // other values the dimmed one, and unknown OS types keep the generic PC icon.
            string img = "pack://application:,,,/Image/Controls/pc_ico.png";
            // While the OS binding has no value yet, the generic icon is returned and values[1] is
            // never read.
            if (values[0] == System.Windows.DependencyProperty.UnsetValue)
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(img, UriKind.Absolute));
                // These unboxing casts throw if values[0] holds a type other than OSType or its
                // underlying integer type.
                if((int)(OSType)values[0] == (int)OSType.ePLANTFORM_WINDOWS )
                {
                    // The status is compared as text, so a null values[1] throws.
                    if (values[1].ToString() == "1")
                        img = "pack://application:,,,/Image/Controls/os_windows.png";
                    else
                        img = "pack://application:,,,/Image/Controls/os_windows_2.png";
                }
                if ((OSType)values[0] == OSType.ePLANTFORM_LINUX)
                {
                    if (values[1].ToString() == "1")
                        img = "pack://application:,,,/Image/Controls/os_linux.png";
                    else
                        img = "pack://application:,,,/Image/Controls/os_linux_2.png";
                }
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(img, UriKind.Absolute));
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }

}
