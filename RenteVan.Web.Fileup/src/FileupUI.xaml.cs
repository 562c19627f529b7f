/*
 * Hosts the rule list view, taking its MainViewModel from ViewModelFactory as its data context and
 * forwarding double-clicks on a row to the view model's edit command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenteVan.Mvvm;
using RenteVan.Web.Fileup.ViewModel;
using GalaSoft.MvvmLight.Command;

namespace RenteVan.Web.Fileup
{
    public partial class FileupUI : UserControl
    {
        MainViewModel tmp_vm = null;

        public FileupUI()
        {
            InitializeComponent();

            tmp_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            this.DataContext = tmp_vm;
        }

        private void GridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click with a selected row opens the editor; single clicks are left to
            // selection handling.
            if (e.ClickCount != 2)
                return;
            if (lstview.SelectedItem == null)
                return;
            tmp_vm.ListViewDoubleClickCommand.Execute(e);
        }
    }
}
