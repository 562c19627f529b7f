/*
 * Hosts the anti-tamper rule list. The constructor gets its MainViewModel from ViewModelFactory,
 * and each row's edit and delete buttons pass their Tag to that view model's EditItem or
 * DeleteItem.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;
using RenteVan.Web.AntiTamper.ViewModel;

namespace RenteVan.Web.AntiTamper
{
    /// <summary>
    /// AntiTamperUI.xaml 的交互逻辑
    /// </summary>
    public partial class AntiTamperUI : UserControl
    {
        public AntiTamperUI()
        {
            InitializeComponent();
            DataContext = ViewModelFactory.GetViewModel(typeof(MainViewModel));
            // The first header's text is replaced only when PublicResource.SystemVer equals "1";
            // otherwise it keeps its XAML value.
            if(PublicResource.SystemVer == "1")
            {
                header1.Header = "文件防篡改防护列表";
            }
        }

        private void btnEditRule_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MainViewModel).EditItem((sender as Button).Tag);
        }

        private void btnDelRule_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MainViewModel).DeleteItem((sender as Button).Tag);
        }
    }
}
