/*
 * Code-behind for a scrolling page of SystemOptimizeItem entries. Each entry grid shows its panel1
 * element while the mouse is over it, and a left click expands or collapses the entry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenteVan.Optimization
{
    /// <summary>
    /// Page_S2.xaml 的交互逻辑
    /// </summary>
    public partial class Page_S2 : UserControl
    {
        public Page_S2()
        {
            InitializeComponent();
            // Runs on every Loaded event, so the list starts at the top each time the page is
            // shown.
            this.Loaded += (ws, we) =>
            {
                scrollViewer1.ScrollToHome();
            };
        }


        /// <summary>
        /// FindName searches the sender's own name scope, so each grid shows only its own panel1,
        /// which Grid_MouseLeave hides again.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            (((sender as FrameworkElement).FindName("panel1")) as FrameworkElement).Visibility = System.Windows.Visibility.Visible;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            (((sender as FrameworkElement).FindName("panel1")) as FrameworkElement).Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The item bound to the grid's Tag is ignored when it has no sub items; otherwise its
            // IsExpanded flips, so false becomes true on the first click.
            if ((((sender as FrameworkElement).Tag) as SystemOptimizeItem).SubItems == null
               || (((sender as FrameworkElement).Tag) as SystemOptimizeItem).SubItems.Count == 0)
                return;
            (((sender as FrameworkElement).Tag) as SystemOptimizeItem).IsExpanded = !(((sender as FrameworkElement).Tag) as SystemOptimizeItem).IsExpanded;
        }

    }
}
