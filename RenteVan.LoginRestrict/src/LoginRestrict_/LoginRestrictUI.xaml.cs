/*
 * Code-behind for the main restriction view. It takes MainViewModel from ViewModelFactory as its
 * DataContext and passes view events to it. A double-click on a selected rule row runs the view
 * model's double-click command, and the two port boxes save the remote port when their text
 * changes. Several handlers move focus to the rules list, which takes it away from the editing
 * controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;



using RenteVan.Mvvm;
using RenteVan.LoginRestrict;
using RenteVan.LoginRestrict.ViewModel;
using RenteVan.Controls;
using RenteVan.LoginRestrict.Model;

namespace RenteVan.LoginRestrict_
{
    /// <summary>
    /// LoginRestrictUI.xaml 的交互逻辑
    /// </summary>
    public partial class LoginRestrictUI : UserControl
    {
        MainViewModel tmp_vm;
        /// <summary>
        /// 初始化 LoginRestrictUI 类的新实例。
        /// </summary>
        public LoginRestrictUI()
        {
            InitializeComponent();

            // The view model is kept in tmp_vm so handlers can call it without casting DataContext
            // each time.
            tmp_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            DataContext = tmp_vm;

            // Closing the popup also collapses the expander, so the two close together.
            popup.Closed += delegate
            {
                if (expander.IsExpanded)
                {
                    expander.IsExpanded = false;
                }
            };

            root.MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs e)
            {
                this.rulesListBox.Focus();
            };

            // The port box and the SSH port box share the same two handlers.
            this.txtPort.KeyDown += new KeyEventHandler(txtPort_KeyDown);
            this.txtSSHPort.KeyDown += new KeyEventHandler(txtPort_KeyDown);
            this.txtPort.OnTextChangedEx += new EventHandler(txtPort_OnTextChangedEx);
            this.txtSSHPort.OnTextChangedEx += new EventHandler(txtPort_OnTextChangedEx);
        }

        /// <summary>
        /// 规则列表双击
        /// </summary>
        private void GridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks are ignored; only the second click of a double click, with a row
            // selected, is passed on.
            if (e.ClickCount != 2) return;
            if (this.rulesListBox.SelectedItem == null) return;

            tmp_vm.ListViewDoubleClickCommand.Execute(e);
        }

        /// <summary>
        /// 用户登录通知: the box goes back when the server refuses.
        /// </summary>
        private void chkNotify_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked == true treats an unset box as unchecked.
            if (!tmp_vm.SetNotify(chkNotify.IsChecked == true))
            {
                chkNotify.IsChecked = !chkNotify.IsChecked;
            }
        }

        private void txtPort_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Enter in a port box moves focus to the rules list.
                this.rulesListBox.Focus();
            }
        }

        /// <summary>
        /// 端口内容改变时保存端口
        /// </summary>
        private void txtPort_OnTextChangedEx(object sender, EventArgs e)
        {
            // Both port boxes save through SaveRomotePort, and focus then moves to the rules list.
            if (!(this.DataContext is MainViewModel)) return;

            (this.DataContext as MainViewModel).SaveRomotePort();
            this.rulesListBox.Focus();
        }
    }
}
