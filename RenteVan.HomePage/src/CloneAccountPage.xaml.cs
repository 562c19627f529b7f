/*
 * Switches which of two message texts is visible, depending on the option that gets checked. The
 * shared Checked handler reads the sender's Tag, looks up txtMsg1 and txtMsg2 by name from the
 * sender's parent, and shows one while collapsing the other.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteVan.HomePage
{
    /// <summary>
    /// CloneAccountPage.xaml 的交互逻辑
    /// </summary>
    public partial class CloneAccountPage : UserControl
    {
        public CloneAccountPage()
        {
            // Builds the elements declared in XAML, including chkAcc1, so this must run before the
            // next line uses it.
            InitializeComponent();
            // Way one is the default; checked here so the handler finds both texts.
            chkAcc1.IsChecked = true;
        }
        /// <summary>
        /// A Tag of "1" shows txtMsg1 and collapses txtMsg2, "2" does the reverse, and any other
        /// Tag changes nothing.
        /// </summary>
        private void chkAcc_Checked(object sender, RoutedEventArgs e)
        {
            // The texts are found through the parent's FindName, so they must resolve from the
            // parent's name scope.
            if ((sender as FrameworkElement).Tag.ToString() == "1")
            {
                (((((sender as FrameworkElement).Parent as FrameworkElement).FindName("txtMsg1")) as FrameworkElement)).Visibility = Visibility.Visible;
                (((((sender as FrameworkElement).Parent as FrameworkElement).FindName("txtMsg2")) as FrameworkElement)).Visibility = Visibility.Collapsed;
            }
            else if ((sender as FrameworkElement).Tag.ToString() == "2")
            {
                (((((sender as FrameworkElement).Parent as FrameworkElement).FindName("txtMsg1")) as FrameworkElement)).Visibility = Visibility.Collapsed;
                (((((sender as FrameworkElement).Parent as FrameworkElement).FindName("txtMsg2")) as FrameworkElement)).Visibility = Visibility.Visible;
            }
        }


    }
}
