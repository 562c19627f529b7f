/*
 * Code-behind for a list of system-check results, where each row element carries a ScanItem in its
 * Tag. Clicking a row expands or collapses it when the item has child items, and hovering over a
 * row sets a tooltip on its "txtName" element. Both handlers read the item only through the
 * sender's Tag and do nothing when that Tag is not a ScanItem.
 */
using GalaSoft.MvvmLight.Command;
using JRpc.SystemCheck;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenteVan.Controls;
using RenteVan.HomePage.ViewModel;
using RenteVan.Mvvm;
namespace RenteVan.HomePage
{
    /// <summary>
    /// Page_S1.xaml 的交互逻辑
    /// </summary>
    public partial class Page_S1 : UserControl
    {
        #region 

        private double LastHeight { set; get; }

        #endregion


        #region 构造/初始化函数

        public Page_S1()
        {
            InitializeComponent();
        }

        #endregion

        #region 事件相应函数

        /// <summary>
        /// Flips IsExpend on the clicked row's item, so repeated clicks alternate between expanded
        /// and collapsed; rows whose SubItems is null or empty are left unchanged because they have
        /// nothing to show.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement).Tag == null)
                return;

            if (!((sender as FrameworkElement).Tag is ScanItem))
                return;

            if (((sender as FrameworkElement).Tag as ScanItem).SubItems == null || ((sender as FrameworkElement).Tag as ScanItem).SubItems.Count == 0)
                return;

            ((sender as FrameworkElement).Tag as ScanItem).IsExpend = !((sender as FrameworkElement).Tag as ScanItem).IsExpend;
        }

        private void Bd_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((sender as FrameworkElement).Tag == null)
                return;

            if (!((sender as FrameworkElement).Tag is ScanItem))
                return;

            var temp = (sender as FrameworkElement).Tag as ScanItem;

            // For CLONE items, the tooltip text is reserve2 of the SystemCheckResult stored in the
            // item's own Tag; every other type shows DisplayName. "txtName" is resolved with
            // FindName on the hovered element.
            if (temp.Type == E_SYSTEMCHECKRESULT_TYPE.CLONE)
                ToolTipService.SetToolTip((sender as FrameworkElement).FindName("txtName") as FrameworkElement, (temp.Tag as SystemCheckResult).reserve2);
            else
                ToolTipService.SetToolTip((sender as FrameworkElement).FindName("txtName") as FrameworkElement, temp.DisplayName);
        }

        #endregion
    }
}
