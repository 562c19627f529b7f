/*
 * Hosts four tabs whose pages are built lazily. On first load it sets the window title, selects
 * the starting tab from ControlIndex and builds that tab's page; each other page is built the
 * first time its tab is selected. The close button on any page closes this whole control.
 */
using System.Windows.Controls;
using System.Windows;
using RenteVan.Mvvm;

namespace RenteVan.Optimization.SystemLeak
{
    public partial class LeakManageUI : UserControl
    {
        /// <summary>
        /// Read only in the first Loaded handler; values 1 to 3 select that tab, and any other
        /// value selects tab 0.
        /// </summary>
        public int ControlIndex { get; set; }

        private bool isInit;
        public LeakManageUI()
        {
            InitializeComponent();

            this.Loaded += LeakManageUI_Loaded;
        }

        private void LeakManageUI_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after the control is re-attached, and this flag keeps the
            // subscription and the tab selection from repeating.
            if (isInit) return;
            isInit = true;
            BaseWindow window = PublicResource.GetBaseWindow(this);
            if(window != null)
            {
                window.Title = "补丁管理器";
            }

            leak_tab.SelectionChanged += leak_tab_SelectionChanged;

            switch(this.ControlIndex)
            {
                case 1:leak_tab.SelectedIndex = 1; break;
                case 2:leak_tab.SelectedIndex = 2; break;
                case 3:leak_tab.SelectedIndex = 3; break;
                default:leak_tab.SelectedIndex = 0; break;
            }
            // If the index did not change, SelectionChanged never fired, so this call builds the
            // first page. Otherwise it returns early because the tab already has content.
            SetContent();
        }

        private void leak_tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetContent();
        }

        private void SetContent()
        {
            // 首先判断行为可用
            if (leak_tab.SelectedItem == null) return;
            // Each page is created once and then kept, so it preserves its state across tab
            // switches.
            if ((leak_tab.SelectedItem as TabItem).Content != null) return;

            switch (leak_tab.SelectedIndex)
            {
                case 0:
                    LeakInstalledUI installedUI = new LeakInstalledUI();
                    installedUI.btnClose.Click += btnClose_Click;
                    (leak_tab.Items[0] as TabItem).Content = installedUI;
                    break;
                case 1:
                    LeakIngoredUI ingoredUI = new LeakIngoredUI();
                    ingoredUI.btnClose.Click += btnClose_Click;
                    (leak_tab.Items[1] as TabItem).Content = ingoredUI;
                    break;
                case 2:
                    LeakTimeoutUI timeoutUI = new LeakTimeoutUI();
                    timeoutUI.btnClose.Click += btnClose_Click;
                    (leak_tab.Items[2] as TabItem).Content = timeoutUI;
                    break;
                case 3:
                    LeakShieldedUI shieldedUI = new LeakShieldedUI();
                    shieldedUI.btnClose.Click += btnClose_Click;
                    (leak_tab.Items[3] as TabItem).Content = shieldedUI;
                    break;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            PublicResource.Close(this, false);
        }
    }
}
