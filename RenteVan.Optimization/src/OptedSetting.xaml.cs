/*
 * Code-behind for a user control whose constructor only loads its XAML layout; any behaviour is
 * defined in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;
using RenteVan.Optimization.ViewModel;

namespace RenteVan.Optimization
{
    /// <summary>
    /// OptedSetting.xaml 的交互逻辑
    /// </summary>
    public partial class OptedSetting : UserControl
    {
        public OptedSetting()
        {
            InitializeComponent();
        }
    }
}
