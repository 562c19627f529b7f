/*
 * Loads its markup and sets, as its data context, whatever ViewModelFactory returns for
 * SystemLeakViewModel.
 */
using System.Windows.Controls;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    public partial class LeakInstalledUI : UserControl
    {
        public LeakInstalledUI()
        {
            InitializeComponent();

            this.DataContext = ViewModelFactory.GetViewModel(typeof(SystemLeakViewModel));
        }
    }
}
