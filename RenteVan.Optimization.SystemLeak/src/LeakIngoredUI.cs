/*
 * Lists ignored leaks from the SystemLeakViewModel returned by ViewModelFactory. It keeps a header
 * select-all check box in step with the per-row check boxes. Clicking the header copies its state
 * onto every item in IgnoreLeak.Items. Clicking a row box recounts the items and sets the header
 * to checked, unchecked or the indeterminate null state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// LeakIngoredUI.xaml 的交互逻辑
    /// </summary>
    public partial class LeakIngoredUI : UserControl
    {
        private SystemLeakViewModel tmp_sysLeak_vm = null;
        public LeakIngoredUI()
        {
            InitializeComponent();
            tmp_sysLeak_vm = ViewModelFactory.GetViewModel(typeof(SystemLeakViewModel)) as SystemLeakViewModel;
            this.DataContext = tmp_sysLeak_vm;
        }

        private void chkAll_Click(object sender, RoutedEventArgs e)
        {
            var tmp_chk = sender as CheckBox;
            // A null IsChecked, the indeterminate state, is not pushed onto the items, so the loop
            // only ever writes true or false.
            if (tmp_chk == null || tmp_chk.IsChecked == null) return;

            if (tmp_sysLeak_vm.IgnoreLeak == null || tmp_sysLeak_vm.IgnoreLeak.Items.Count == 0) return;
            foreach (var tmp_LeakVO in tmp_sysLeak_vm.IgnoreLeak.Items)
            {
                tmp_LeakVO.IsChecked = (bool)tmp_chk.IsChecked;
            }
        }

        private void chkItem_Click(object sender, RoutedEventArgs e)
        {
            var tmp_chk = sender as CheckBox;
            if (tmp_chk == null) return;
            // A missing or empty list leaves the header box untouched.
            if (tmp_sysLeak_vm.IgnoreLeak == null || tmp_sysLeak_vm.IgnoreLeak.Items.Count == 0) return;
            // The header box is found by the name chkAll inside dataGrid1's visual tree; if it is
            // not found, nothing is updated.
            var tmp_chkAll = VisualTreeTool.GetChildObjects<CheckBox>(dataGrid1, typeof(CheckBox), "chkAll");
            if (tmp_chkAll == null) return;
            // Example: with 3 items, 3 checked gives true, 0 checked gives false, and 2 checked
            // gives null, the indeterminate state.
            if (tmp_sysLeak_vm.IgnoreLeak.Items.Where(A => A.IsChecked == true).Count() == tmp_sysLeak_vm.IgnoreLeak.Items.Count)
            {
                tmp_chkAll.IsChecked = true;
            }
            else if (tmp_sysLeak_vm.IgnoreLeak.Items.Where(A => A.IsChecked == false).Count() == tmp_sysLeak_vm.IgnoreLeak.Items.Count)
            {
                tmp_chkAll.IsChecked = false;
            }
            else
            {
                tmp_chkAll.IsChecked = null;
            }

        }
    }
}
