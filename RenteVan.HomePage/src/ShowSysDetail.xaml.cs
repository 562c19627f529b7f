using System.Windows.Controls;

namespace RenteVan.HomePage
{
    /// <summary>
    /// ShowSysDetail.xaml 的交互逻辑
    /// </summary>
    public partial class ShowSysDetail : UserControl
    {
        public ShowSysDetail()
        {
            InitializeComponent();
        }
    }
}
