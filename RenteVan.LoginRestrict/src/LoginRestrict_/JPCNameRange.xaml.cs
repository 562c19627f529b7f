/*
 * Code-behind for the computer-name dialog view. Once the view has loaded, it focuses the name box
 * and selects any existing text. It then hooks the Enter key to run the save command of the bound
 * JPCNameRangeViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RenteVan.LoginRestrict.ViewModel;

namespace RenteVan.LoginRestrict_
{
    /// <summary>
    /// JPCNameRange.xaml 的交互逻辑
    /// </summary>
    public partial class JPCNameRange : UserControl
    {
        /// <summary>
        /// 初始化 JPCNameRange 类的新实例。
        /// </summary>
        public JPCNameRange()
        {
            InitializeComponent();

            this.Loaded += delegate
            {
                txtPCName.Focus();
                // When an existing name is being edited, it is fully selected, so the first key
                // press replaces it.
                if (!string.IsNullOrEmpty(txtPCName.Text)) txtPCName.SelectAll();
                txtPCName.KeyDown += new System.Windows.Input.KeyEventHandler(txtPCName_KeyDown);
            };
        }

        void txtPCName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter triggers a save. Blank text or a DataContext of another type does
            // nothing, in line with Save's own whitespace check.
            if (e.Key != System.Windows.Input.Key.Return) return;
            if (string.IsNullOrEmpty(txtPCName.Text.Trim())) return;
            if (this.DataContext == null || !(this.DataContext is JPCNameRangeViewModel)) return;

            (this.DataContext as JPCNameRangeViewModel).SaveCommand.Execute(null);
        }
    }
}
