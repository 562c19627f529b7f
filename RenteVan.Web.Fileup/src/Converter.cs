/*
 * Provides two one-way WPF value converters for display. One joins an extension array into a
 * comma-separated string. The other rewrites an absolute path into a site-relative form, using the
 * sites known to WebSiteViewModel. Neither supports converting back.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using RenteVan.Mvvm;
namespace RenteVan.Web.Fileup
{
    public class FileExtConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var values = value as string[];
            // For example {"jsp","php"} becomes "jsp,php".
            string str =  string.Join(",",values);
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        #endregion
    }
    ///<summary>
    ///文件路径，对于网站目录，要转化为：网站名+"\"+XxX的方式
    ///</summary>
    public class FilePathConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return value;

            var vm = WebSiteViewModel.CreateInstance();
            if (vm == null)
                return value;
            var site = vm.GetWebSiteByPath(value.ToString());
            // With no matching site, the path is only passed through LinuxConvert.
            if (site == null)
                return CommonResource.LinuxConvert(value.ToString(), "");
            var str = site.SiteName + @"\" + (value.ToString().ToLower().Replace(site.Path.ToLower(), ""));
            str = CommonResource.LinuxConvert( str, "", false);
            return str;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
