using System.Windows;
using System.Windows.Controls.Primitives;

namespace RenteVan.Controls
{
    /// <summary>
    /// 排序箭头按钮：选中为降序(▼)，未选中为升序(▲)
    /// </summary>
    public class ImageToggleButton : ToggleButton
    {
        public ImageToggleButton()
        {
            Content = "▲";
            Background = System.Windows.Media.Brushes.Transparent;
            BorderThickness = new Thickness(0);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            Content = "▼";
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            Content = "▲";
        }
    }
}
