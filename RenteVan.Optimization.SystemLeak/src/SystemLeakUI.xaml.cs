/*
 * Shows one of four pages depending on the view model's State, and rebuilds the page whenever the
 * view model reports a UI state change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    /// <summary>
    /// 系统漏洞页面
    /// </summary>
    public partial class SystemLeakUI : UserControl
    {
        private SystemLeakViewModel tmp_vm;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SystemLeakUI()
        {
            this.InitializeComponent();

            // 初始化
            tmp_vm = ViewModelFactory.GetViewModel(typeof(SystemLeakViewModel)) as SystemLeakViewModel;

            tmp_vm.OnUIStateChange += (e, s) =>
            {
                SetUIContent();
            
            };

            this.DataContext = tmp_vm;
            this.SetUIContent();
        }

        private void SetUIContent()
        {
            // States 1, 2 and 3 map to Page_S1, Page_S2 and Page_S3; any other value, such as 0,
            // keeps the default Page_S0. Each call constructs a fresh page, so anything held only
            // by the old page is dropped.
            System.Windows.Controls.UserControl tmp_page = new Page_S0();
            switch(tmp_vm.State)
            {
                case 1: tmp_page = new Page_S1(); break;
                case 2: tmp_page = new Page_S2(); break;
                case 3: tmp_page = new Page_S3(); break;
            }
            userControl.Content = null;
            userControl.Content = tmp_page;
        }
    }
}
