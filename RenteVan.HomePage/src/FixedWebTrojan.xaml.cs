using System.Windows.Controls;

namespace RenteVan.HomePage
{
    /// <summary>
    /// FixedWebTrojan.xaml 的交互逻辑
    /// </summary>
    public partial class FixedWebTrojan : UserControl
    {
        public FixedWebTrojan()
        {
            InitializeComponent();
        }
    }
}
