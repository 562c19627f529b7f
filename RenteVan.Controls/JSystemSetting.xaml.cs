using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RenteVan.Mvvm;

namespace RenteVan.Controls
{
    /// <summary>
    /// 系统设置：左侧为设置页，DefaultType 为首先显示的页（没有该页时显示第一页）
    /// </summary>
    public partial class JSystemSetting : UserControl
    {
        public FunctionType DefaultType { get; set; }

        private IPBlackListViewModel vm;

        public JSystemSetting()
        {
            InitializeComponent();
            Loaded += JSystemSetting_Loaded;
        }

        private void JSystemSetting_Loaded(object sender, RoutedEventArgs e)
        {
            tabs.SelectedItem = tabs.Items.OfType<TabItem>().FirstOrDefault(A => Equals(A.Tag, DefaultType)) ?? tabs.Items[0];

            if (vm != null) { return; }
            vm = IPBlackListViewModel.CreateInstance();
            if (vm == null) { return; }
            // The view model fills the lists from the reply thread.
            BindingOperations.EnableCollectionSynchronization(vm.IPBlackList, vm.IPBlackList);
            BindingOperations.EnableCollectionSynchronization(vm.IPWhiteList, vm.IPWhiteList);
            ipPage.DataContext = vm;
            vm.call_query_ip_black_list_async((result, list) => ShowResult(result, "查询IP黑名单失败。"));
            vm.call_query_ip_white_list_async((result, list) => ShowResult(result, "查询IP白名单失败。"));
        }

        private void ShowResult(bool result, string failMsg)
        {
            if (result) { return; }
            Dispatcher.BeginInvoke((Action)(() => RenteVan.Mvvm.MessageBox.Show(Window.GetWindow(this), failMsg)));
        }

        /// <summary>
        /// 输入框中的地址（逗号、空格或换行分隔，IP 或 IP-IP），有格式错误时为 null
        /// </summary>
        private List<string> ReadAddress(TextBox box)
        {
            var address = box.Text.Split(new[] { ',', '，', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            IPAddress ip;
            if (address.Count == 0 || address.Any(A => A.Split('-').Any(U => !IPAddress.TryParse(U, out ip) || U.Count(C => C == '.') != 3)))
            {
                RenteVan.Mvvm.MessageBox.Show(Window.GetWindow(this), "请输入正确的IP地址或IP段。");
                return null;
            }
            return address;
        }

        private void btnAddBlack_Click(object sender, RoutedEventArgs e)
        {
            var address = ReadAddress(txtBlack);
            if (vm == null || address == null) { return; }
            vm.call_add_ip_black_list_async(address, result => ShowResult(result, "添加IP黑名单失败。"));
            txtBlack.Clear();
        }

        private void btnAddWhite_Click(object sender, RoutedEventArgs e)
        {
            var address = ReadAddress(txtWhite);
            if (vm == null || address == null) { return; }
            vm.call_add_ip_white_list_async(address, result => ShowResult(result, "添加IP白名单失败。"));
            txtWhite.Clear();
        }

        private void btnDeleteBlack_Click(object sender, RoutedEventArgs e)
        {
            if (vm == null || lstBlack.SelectedItems.Count == 0) { return; }
            vm.call_delete_ip_black_list_async(lstBlack.SelectedItems.Cast<IpScopeEx>().ToList(), result => ShowResult(result, "删除IP黑名单失败。"));
        }

        private void btnDeleteWhite_Click(object sender, RoutedEventArgs e)
        {
            if (vm == null || lstWhite.SelectedItems.Count == 0) { return; }
            vm.call_delete_ip_white_list_async(lstWhite.SelectedItems.Cast<IpScopeEx>().ToList(), result => ShowResult(result, "删除IP白名单失败。"));
        }

        private void btnClearBlack_Click(object sender, RoutedEventArgs e)
        {
            if (vm == null || vm.IPBlackList.Count == 0) { return; }
            vm.call_clear_ip_black_list_async(result => ShowResult(result, "清空IP黑名单失败。"));
        }

        private void btnClearWhite_Click(object sender, RoutedEventArgs e)
        {
            if (vm == null || vm.IPWhiteList.Count == 0) { return; }
            vm.call_clear_ip_white_list_async(result => ShowResult(result, "清空IP白名单失败。"));
        }
    }
}
