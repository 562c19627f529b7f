using System.Windows.Controls;

namespace RenteVan.HomePage
{
    /// <summary>
    /// ShowDetail.xaml 的交互逻辑
    /// </summary>
    public partial class ShowDetail : UserControl
    {
        public ShowDetail()
        {
            InitializeComponent();
        }
    }
}
