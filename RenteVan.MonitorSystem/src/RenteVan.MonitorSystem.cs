/*
 * Shows one monitor panel at a time inside a border, chosen by the tab's selected index: 0 CPU, 1
 * memory, 2 disk, 3 network. ControlIndex and tab.SelectedIndex are kept equal in both directions,
 * and every switch builds a new panel instance. The first Loaded event hooks the tab's
 * SelectionChanged handler once. Later Loaded events only rebuild the panel, which is needed
 * because Unloaded empties the border.
 */
using System;
using RenteVan.Mvvm;
using RenteVan.MonitorSystem.ViewModel;
using System.Windows.Controls;
using System.Windows;
namespace RenteVan.MonitorSystem
{
    /// <summary>
    /// MonitorSystemUI 的摘要说明
    /// </summary>
    public partial class MonitorSystemUI : UserControl
    {
        int controlIndex = 0;
        /// <summary>
        /// Pushes a new value to the tab only when the two differ. The SelectionChanged that this
        /// raises then sees equal indices and returns early instead of looping.
        /// </summary>
        public int ControlIndex
        {
            get
            {
                return controlIndex;
            }
            set
            {
                if (controlIndex != value)
                {
                    controlIndex = value;
                    if (tab.SelectedIndex != controlIndex)
                        tab.SelectedIndex = controlIndex;
                }
            }
        }

        public MonitorSystemUI()
        {
            InitializeComponent();

            this.DataContext = ViewModelFactory.GetViewModel(typeof(MonitorSystemViewModel));
            // Stays false until the first Loaded event, so the SelectionChanged handler is
            // subscribed only once across repeated load and unload cycles.
            isInit = false;
            this.Loaded += new RoutedEventHandler(MonitorSystemUI_Loaded);
            this.Unloaded += (object e, RoutedEventArgs o) =>
                {
                    // Drops the current panel on unload; the next Loaded event recreates it
                    // through SetTabItemContent.
                    border.Child = null;
                };
        }

        /// <summary>
        /// 监控系统控件更换页面
        /// </summary>
        /// <param name="e"></param>
        void MonitorSystemUI_Loaded(object sender, RoutedEventArgs e)
        {

            if (isInit)
            {
                SetTabItemContent();
                return;
            }
            isInit = true;
            
            tab.SelectionChanged += new SelectionChangedEventHandler(tab_SelectionChanged);
            SetTabItemContent();
        }

        bool isInit;
        /// <summary>
        /// 切换左侧标签
        /// </summary>
        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the event handled so the selection change does not bubble to parent selectors.
            e.Handled = true;
            if (ControlIndex == tab.SelectedIndex)
                return;
            try
            {
                this.ControlIndex = tab.SelectedIndex;
                SetTabItemContent();
            }
            catch (Exception ex)
            {
                FileOperate.ConsoleLog(ex);
            }
        }
        public void SetTabItemContent()
        {
            
            if (tab.SelectedIndex != ControlIndex)
                tab.SelectedIndex = ControlIndex;
            UIElement ctr = null;
            // An index outside 0–3 leaves ctr null, so the border ends up empty.
            switch (ControlIndex)
            {
                case 0:
                    ctr = new MonitorCPU();
                    break;
                case 1:
                    ctr = new MonitorMemory();
                    break;
                case 2:
                    ctr = new MonitorDisk();
                    break;
                case 3:
                    ctr = new MonitorNetwork();
                    break;

            }
            border.Child = null;
            border.Child = ctr;
        }
    }
}
