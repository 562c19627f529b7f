/*
 * Shows shielded leaks from its own LeakShieldedViewModel and loads more rows as the user scrolls.
 * Once the control has loaded, it hooks the ScrollChanged event of the ScrollViewer named
 * DG_ScrollViewer inside dataGrid1. It calls AddItems when the view nears the bottom.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// LeakShieldedUI.xaml 的交互逻辑
    /// </summary>
    public partial class LeakShieldedUI : UserControl
    {
        private LeakShieldedViewModel tmp_vm = null;
        public LeakShieldedUI()
        {
            InitializeComponent();
            tmp_vm = new LeakShieldedViewModel();
            this.DataContext = tmp_vm;
            this.Loaded += LeakShieldedUI_Loaded;
        }
        private void LeakShieldedUI_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ScrollViewer scr = VisualTreeTool.GetChildObjects<ScrollViewer>(dataGrid1, typeof(ScrollViewer), "DG_ScrollViewer");
            if (scr != null)
            {
                scr.ScrollChanged += tmp_scrollViewer_ScrollChanged;
            }
        }
        private void tmp_scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // At the top offset nothing loads, which also skips scroll events raised before the
            // user has scrolled.
            if (e.VerticalOffset <= 0)
            {
                return;
            }
            // Loads only within 10 units of the bottom: with extent 500 and viewport 200, offset
            // 291 calls AddItems and offset 290 does not.
            if ((e.VerticalOffset + e.ViewportHeight) <= (e.ExtentHeight - 10))
            {
                return;
            }
            tmp_vm.AddItems();
        }
    }
}
