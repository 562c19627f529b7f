/*
 * Sets its DataContext to the SystemLeakViewModel obtained from ViewModelFactory and adds no
 * behaviour beyond what its XAML declares.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// LeakTimeoutUI.xaml 的交互逻辑
    /// </summary>
    public partial class LeakTimeoutUI : UserControl
    {
        public LeakTimeoutUI()
        {
            InitializeComponent();
            this.DataContext = ViewModelFactory.GetViewModel(typeof(SystemLeakViewModel));
        }
    }
}
