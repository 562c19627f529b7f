/*
 * Uses the same panel click toggling as Page_S0 and adds hover behaviour: buttons inside a panel
 * appear while the mouse is over it and collapse when it leaves. Showing is skipped when the list
 * tied to the panel is empty, so an empty section never offers its buttons.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    public partial class Page_S2 : UserControl
    {
        public Page_S2()
        {
            InitializeComponent();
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

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Tag "0" is paired with lstHighLeak and "1" with lstOptionLeak. A panel with any
            // other tag skips both checks and always shows its buttons.
            if ((sender as System.Windows.FrameworkElement).Tag.ToString() == "0")
            {
                if (lstHighLeak.Items.Count <= 0)
                {
                    return;
                }
            }
            if ((sender as System.Windows.FrameworkElement).Tag.ToString() == "1")
            {
                if (lstOptionLeak.Items.Count <= 0)
                {
                    return;
                }
            }

            // Buttons are found by walking the panel's visual children, so they must be real
            // descendants of the sender; an empty result ends the handler.
            var tmpList = VisualTreeTool.GetChildObjects<System.Windows.Controls.Button>(sender as System.Windows.FrameworkElement, typeof(System.Windows.Controls.Button));
            if (tmpList == null || tmpList.Count == 0) return;
            tmpList.ForEach(A => A.Visibility = System.Windows.Visibility.Visible);
        }
        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            var tmpList = VisualTreeTool.GetChildObjects<System.Windows.Controls.Button>(sender as System.Windows.FrameworkElement, typeof(System.Windows.Controls.Button));
            if (tmpList == null || tmpList.Count == 0) return;
            // Collapsed rather than Hidden, so the buttons also give up their layout space. This
            // runs regardless of list counts, so leaving a panel always hides them.
            tmpList.ForEach(A => A.Visibility = System.Windows.Visibility.Collapsed);
        }
    }
}
