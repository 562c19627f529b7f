/*
 * Uses the same panel click toggling as Page_S0 and adds a scroll viewer that keeps itself pinned
 * to its bottom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    public partial class Page_S1 : UserControl
    {
        public Page_S1()
        {
            this.InitializeComponent();

            // Every scroll change, including one caused by new content growing the extent, snaps
            // the view back to the end. As a result the user cannot stay scrolled up, and the
            // latest lines stay visible.
            this.scrollViewer1.ScrollChanged += (ws, we) =>
            {
                scrollViewer1.ScrollToEnd();
            };
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckBox chk = null;
            if ((sender as System.Windows.FrameworkElement).Tag.ToString() == "0")
            {
                chk = (sender as System.Windows.FrameworkElement).FindName("chkLeak1") as CheckBox;
            }
            if ((sender as System.Windows.FrameworkElement).Tag.ToString() == "1")
            {
                chk = (sender as System.Windows.FrameworkElement).FindName("chkLeak2") as CheckBox;
            }
            if (chk != null)
            {
                chk.IsChecked = !chk.IsChecked.Value;
            }
        }
    }
}
