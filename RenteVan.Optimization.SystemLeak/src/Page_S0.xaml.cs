/*
 * Code-behind for a page whose clickable panels toggle a check box, so a click anywhere on a panel
 * acts like a click on its check box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenteVan.Optimization.SystemLeak
{
    public partial class Page_S0 : UserControl
    {
        public Page_S0()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender's Tag picks the box: "0" maps to chkLeak1 and "1" to chkLeak2. Any other tag
        /// leaves chk null, so nothing changes.
        /// </summary>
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
