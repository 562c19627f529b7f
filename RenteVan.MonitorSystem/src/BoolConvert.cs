using System;
using System.Windows.Data;
using System.Globalization;

namespace RenteVan.MonitorSystem
{
    /// <summary>
    /// Bool值到Visibility转换器
    /// </summary>
    public class BoolConvert : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// 转换方法
        /// </summary>
        /// <param name="value">bool 值</param>
        /// <param name="targetType">目标类型</param>
        /// <param name="parameter">转换参数</param>
        /// <param name="culture">区域信息</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Inverted mapping: false gives "Visible" and true gives "Collapsed". value must be a
            // bool; null or any other type throws on the cast.
            if (!(bool)value) return "Visible";
            return "Collapsed";
        }

        /// <summary>
        /// 返回方法
        /// </summary>
        /// <param name="value">Visibility 数据</param>
        /// <param name="targetType">目标类型</param>
        /// <param name="parameter">返回参数</param>
        /// <param name="culture">区域信息</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // One-way only: values are never converted back.
            throw new NotSupportedException();
        }

        #endregion
    }
}
