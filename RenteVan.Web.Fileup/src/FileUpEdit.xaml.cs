/*
 * Code-behind of the rule edit dialog that MainViewModel shows with an EditViewModel; it only
 * loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;
using RenteVan.Controls;
namespace RenteVan.Web.Fileup
{
    /// <summary>
    /// FileUpEdit.xaml 的交互逻辑
    /// </summary>
    public partial class FileUpEdit : UserControl
    {
        public FileUpEdit()
        {
            InitializeComponent();
        }
    }
}
