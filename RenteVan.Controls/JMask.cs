using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenteVan.Controls
{
    /// <summary>
    /// 遮罩层：ShowMask 为 true 时盖住所在区域并显示等待提示
    /// </summary>
    public class JMask : Border
    {
        public static readonly DependencyProperty ShowMaskProperty =
            DependencyProperty.Register("ShowMask", typeof(bool), typeof(JMask),
                new FrameworkPropertyMetadata(false, (d, e) =>
                    ((JMask)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public bool ShowMask
        {
            get { return (bool)GetValue(ShowMaskProperty); }
            set { SetValue(ShowMaskProperty, value); }
        }

        public JMask()
        {
            Visibility = Visibility.Collapsed;
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0xff, 0xff, 0xff));
            Child = new TextBlock
            {
                Text = "正在处理，请稍候...",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
