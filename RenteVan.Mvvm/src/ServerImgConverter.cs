/*
 * Maps machine fields to image pack URIs for binding, choosing the mapping by the converter
 * parameter. Parameter "1" treats the value as an OSType and returns the Windows or Linux icon,
 * falling back to the generic PC icon for other values or when the cast throws. Parameter "2"
 * returns the online image only when the value's text is "1", and the offline image otherwise. Any
 * other parameter gives an empty string, and ConvertBack returns the value unchanged.
 */
using System;
using System.Windows.Data;

namespace RenteVan.Mvvm
{
    public class ServerImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string img=string.Empty ;
            if (parameter != null && parameter.ToString()=="1")
            {
                //图标
                img = "pack://application:,,,/Image/Controls/pc_ico.png";
                try
                {
                    if ((OSType)(int)value == OSType.ePLANTFORM_WINDOWS)
                        return "pack://application:,,,/Image/Controls/os_windows.png";
                    else if ((OSType)(int)value == OSType.ePLANTFORM_LINUX)
                        return "pack://application:,,,/Image/Controls/os_linux.png";
                    return img;
                }
                catch (Exception)
                {
                }
                return img;
            }
            else if (parameter != null && parameter.ToString()=="2") 
            {
                //在线离线状态
                img = "pack://application:,,,/Image/Controls/img_offLine.png";
                if (value.ToString() == "1")
                {
                    img = "pack://application:,,,/Image/Controls/img_onLine.png";
                }
                return img;
            }
            else
            {
                return img;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
