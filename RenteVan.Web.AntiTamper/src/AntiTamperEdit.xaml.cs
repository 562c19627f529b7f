/*
 * WPF code-behind whose add button passes the selected item of the control's tree view to the view
 * model's AddToList.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Controls;
using RenteVan.Web.AntiTamper.ViewModel;

namespace RenteVan.Web.AntiTamper
{
    /// <summary>
    /// AntiTamperEdit.xaml 的交互逻辑
    /// </summary>
    public partial class AntiTamperEdit : UserControl
    {
        public AntiTamperEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects DataContext to be an AntiTamperEditViewModel and JWebTreeView1 to be a
        /// JTreeView.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as AntiTamperEditViewModel).AddToList(((JTreeView)JWebTreeView1).SelectItem);
        }
    }
}
