/*
 * Lets a click on a panel toggle a related check box. The panel's Tag, "0" or "1", selects
 * chkLeak1 or chkLeak2 by name, and that box's checked state is inverted.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// Page_S3.xaml 的交互逻辑
    /// </summary>
    public partial class Page_S3 : UserControl
    {
        public Page_S3()
        {
            InitializeComponent();
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckBox tmp_chk = null;
            // Tag text other than "0" or "1" matches neither name, so the click changes nothing.
            if ((sender as FrameworkElement).Tag.ToString() == "0")
            {
                tmp_chk = (sender as FrameworkElement).FindName("chkLeak1") as CheckBox;
            }
            if ((sender as FrameworkElement).Tag.ToString() == "1")
            {
                tmp_chk = (sender as FrameworkElement).FindName("chkLeak2") as CheckBox;
            }
            if (tmp_chk != null)
            {
                // Reads IsChecked.Value, so the box is expected to hold true or false, and the
                // toggle writes back the opposite.
                tmp_chk.IsChecked = !tmp_chk.IsChecked.Value;
            }
        }
    }
}
