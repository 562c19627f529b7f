/*
 * Code-behind for a user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;
using RenteVan.Optimization.ViewModel;


namespace RenteVan.Optimization
{
    /// <summary>
    /// IgnoreSetting.xaml 的交互逻辑
    /// </summary>
    public partial class IgnoreSetting : UserControl
    {
        public IgnoreSetting()
        {
            InitializeComponent();
        }
    }
}
