/*
 * Code-behind for a user control that only loads its XAML-defined content and adds no logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteVan.Optimization
{
    /// <summary>
    /// Page_S0.xaml 的交互逻辑
    /// </summary>
    public partial class Page_S0 : UserControl
    {
        public Page_S0()
        {
            InitializeComponent();
        }
    }
}
