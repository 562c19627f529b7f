/*
 * Shows the details of one LeakVO item. When the control loads, it sets the hosting BaseWindow's
 * title. It then reveals btnMoreDetail and btnDownUrl only when the item's Tag is a SysVul whose
 * strWebPage or strDownUrl is non-empty. The click handler reads a URL string from the sender's
 * Tag and passes it to PublicResource.OpenBrower.
 */
using System.Windows;
using System.Windows.Controls;
using JRpc.Vulfix;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// LeakDetailUI.xaml 的交互逻辑
    /// </summary>
    public partial class LeakDetailUI : UserControl
    {
        public LeakDetailUI()
        {
            InitializeComponent();
            this.Loaded += LeakDetailUI_Loaded;
        }
        private void LeakDetailUI_Loaded(object sender, RoutedEventArgs e)
        {
            BaseWindow CurWindow = PublicResource.GetBaseWindow(this);
            if (CurWindow != null)
            {
                CurWindow.Title = "漏洞补丁详情";
            }
            // Any other DataContext, or a Tag that is not a SysVul, leaves both buttons at the
            // visibility set in the XAML.
            var tmp_LeakVO = this.DataContext as LeakVO;
            if (tmp_LeakVO == null) return;
            if (!(tmp_LeakVO.Tag is SysVul)) return;
            var tmp_SysVul = tmp_LeakVO.Tag as SysVul;
            if (!string.IsNullOrEmpty(tmp_SysVul.strWebPage))
            {
                btnMoreDetail.Visibility = Visibility.Visible;
            }
            if (!string.IsNullOrEmpty(tmp_SysVul.strDownUrl))
            {
                btnDownUrl.Visibility = Visibility.Visible;
            }
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag, or one whose text is empty, ends the click without calling OpenBrower.
            if ((sender as FrameworkElement).Tag == null) return;
            var tmp_Url = (sender as FrameworkElement).Tag.ToString();
            if (string.IsNullOrEmpty(tmp_Url)) return;
            PublicResource.OpenBrower(tmp_Url);
        }
    }
}
