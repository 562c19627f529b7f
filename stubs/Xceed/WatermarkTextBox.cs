// Stand-in for Xceed's WPF toolkit WatermarkTextBox (XAML namespace
// http://schemas.xceed.com/wpf/xaml/toolkit): a TextBox that shows its Watermark while it is empty
// and unfocused. Not the real library; see README.md (stubs/).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox),
                new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            Loaded += (s, e) => ShowWatermark();
            TextChanged += (s, e) => ShowWatermark();
            GotKeyboardFocus += (s, e) => ShowWatermark();
            LostKeyboardFocus += (s, e) => ShowWatermark();
        }

        private void ShowWatermark()
        {
            if (Watermark == null || !string.IsNullOrEmpty(Text) || IsKeyboardFocused)
            {
                ClearValue(BackgroundProperty);
                return;
            }
            Background = new VisualBrush(new TextBlock { Text = Watermark.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(3, 0, 0, 0) })
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Center
            };
        }
    }
}
