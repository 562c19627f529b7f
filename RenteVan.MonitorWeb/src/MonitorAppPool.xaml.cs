/*
 * A WPF list of app-pool monitor rows, with sortable column headers, a loading mask, double-click
 * handling and incremental loading on scroll. The rows, sorting and extra loading come from
 * MonitorAppPoolViewModel, which is set as DataContext, while the mask follows ShowMask on the
 * shared MonitorWebViewModel. Each header Grid registers itself in tmp_dic when it loads, keyed by
 * its Tag. A header click updates tmp_select_tag and sortDesc, asks the view model to sort, and
 * then repaints every registered header through ResetDefaultUI. Loaded and Unloaded switch the
 * view model's IsActive flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using RenteVan.Mvvm;

using RenteVan.MonitorWeb.ViewModel;


namespace RenteVan.MonitorWeb
{
    /// <summary>
    /// MonitorAppPool.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorAppPool : UserControl
    {
        /// <summary>
        /// Guards the one-time ScrollChanged hookup, because Loaded can fire again each time the
        /// control is shown.
        /// </summary>
        bool isInit;
        /// <summary>
        /// Header grids keyed by their Tag text. The dictionary is emptied on every Loaded, and
        /// headerGrid_Loaded fills it again as the headers reload.
        /// </summary>
        Dictionary<string, Grid> tmp_dic;
        /// <summary>
        /// Tag of the column currently sorted on. It starts at "0", so that column is painted as
        /// selected once the headers register.
        /// </summary>
        string tmp_select_tag;
        bool sortDesc;
        /// <summary>
        /// Name of the last selected row, kept so the same row can be selected again after the view
        /// model replaces Source.
        /// </summary>
        string selectName;


        private ScrollViewer tmp_scrollViewer;

        protected MonitorAppPoolViewModel tmp_vm;


        public MonitorAppPool()
        {
            tmp_select_tag = "0";
            InitializeComponent();

            tmp_dic = new Dictionary<string, Grid>();
            tmp_select_tag = "0";

            tmp_vm = ViewModelFactory.GetViewModel(typeof(MonitorAppPoolViewModel)) as MonitorAppPoolViewModel;
            tmp_vm.OnSourceChange += new RenteVan.Mvvm.EventHandlerEx(tmp_vm_OnSourceChange);
            base.DataContext = tmp_vm;

            var control = ViewModelFactory.GetViewModel(typeof(MonitorWebViewModel)) as MonitorWebViewModel;

            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Converter = new BoolToVisibiltyConverter();
            binding.ConverterParameter = "1";
            binding.Path = new PropertyPath("ShowMask");
            binding.Source = control;
            this.jMask1.SetBinding(UIElement.VisibilityProperty, binding);

            // Null or non-IISPoolMonitor selections return early, so clearing SelectedItem in
            // tmp_vm_OnSourceChange does not erase selectName.
            this.listView.SelectionChanged += (e, s) =>
                {
                    if (this.listView.SelectedItem == null)
                        return;

                    if (!(this.listView.SelectedItem is IISPoolMonitor))
                        return;

                    var tmp_rr = this.listView.SelectedItem as IISPoolMonitor;
                    this.selectName = tmp_rr.Name;

                };


            this.Loaded += new RoutedEventHandler(MonitorAppPool_Loaded);
            this.Unloaded += (s, e) =>
                {
                    // Pairs with IsActive = true in MonitorAppPool_Loaded; the view model reads
                    // IsActive to decide whether to keep working.
                    tmp_vm.IsActive = false;
                };
        }

        void MonitorAppPool_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetOnlyFlowVisibility();
            tmp_vm.IsActive = true;

            if (tmp_dic == null)
                tmp_dic = new Dictionary<string, Grid>();

            // Headers fire their own Loaded after this, so stale grids from a previous load are
            // dropped and the current ones are added again.
            tmp_dic.Clear();

            if (isInit) return;

            isInit = true;
            // Looks for the ScrollViewer named "DG_ScrollViewer" inside the list view. If it is
            // missing, scroll-based loading and scroll-to-top on sort are both skipped.
            tmp_scrollViewer = VisualTreeTool.GetChildObjects<ScrollViewer>(this.listView, typeof(ScrollViewer), "DG_ScrollViewer");
            if (tmp_scrollViewer != null)
            {
                tmp_scrollViewer.ScrollChanged += new ScrollChangedEventHandler(tmp_scrollViewer_ScrollChanged);
            }
        }

        /// <summary>
        /// After Source is replaced, the selection is cleared and then set again to the row whose
        /// Name matches selectName. If no row matches, the list is left with no selection.
        /// </summary>
        void tmp_vm_OnSourceChange(object sender)
        {
            this.listView.SelectedItem = null;
            if (string.IsNullOrEmpty(selectName))
                return;

            var tmp_iis = tmp_vm.Source.FirstOrDefault(A => A.Name == selectName);
            if (tmp_iis == null)
                return;

            this.listView.SelectedItem = tmp_iis;
        }

        private void GridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the second click of a double click runs the command, and only when a row is
            // selected.
            if (e.ClickCount != 2)
                return;

            if (this.listView.SelectedItem == null)
                return;

            this.tmp_vm.MouseDoubleClickCommand.Execute(this.listView.SelectedItem);
        }

        /// <summary>
        /// Asks for more rows when the view is not at the very top and is within 5 units of the
        /// bottom. Example: with an extent of 1000 and a viewport of 300, an offset of 696 gives
        /// 996, which is more than 995, so rows load; an offset of 695 gives 995 and returns.
        /// </summary>
        void tmp_scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalOffset <= 0) return;

            if (e.VerticalOffset + e.ViewportHeight <= e.ExtentHeight - 5) return;

            tmp_vm.AddToSubItems();
        }


        private void headerGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var tmp_gd = sender as Grid;
            if (tmp_gd == null)
                return;

            if (tmp_gd.Tag == null)
                return;

            string tmp_id = tmp_gd.Tag.ToString();

            // Removing the old entry first lets a reloaded header replace its grid instead of
            // throwing on a duplicate key.
            if (tmp_dic.ContainsKey(tmp_id))
                tmp_dic.Remove(tmp_id);

            tmp_dic.Add(tmp_id, tmp_gd);

            // Header styling is applied once at least three headers have registered.
            if (tmp_dic.Count >= 3)
                ResetDefaultUI();
        }

        private void headerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            var tmp_header = sender as Grid;
            if (tmp_header == null)
                return;

            tmp_header.Background = this.Resources["MouseoverBrush"] as Brush;
        }

        /// <summary>
        /// On mouse leave, the header gets SelectedBrush back if it is the sorted column, otherwise
        /// a transparent background.
        /// </summary>
        private void headerGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            var tmp_header = sender as Grid;
            if (tmp_header == null)
                return;

            if (tmp_header.Tag == null)
            {
                tmp_header.Background = new SolidColorBrush(Colors.Transparent);
                return;
            }

            string tmp_tag_id = tmp_header.Tag.ToString();
            if (tmp_select_tag == tmp_tag_id)
            {
                tmp_header.Background = this.Resources["SelectedBrush"] as Brush;
                return;
            }

            tmp_header.Background = new SolidColorBrush(Colors.Transparent);
        }

        private void headerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Scrolls to the top first, so the re-sorted list starts at row one.
            if (tmp_scrollViewer != null)
                tmp_scrollViewer.ScrollToHome();

            var tmp_header = sender as Grid;
            if (tmp_header == null)
                return;

            if (tmp_header.Tag == null)
                return;


            var toggleButton = this.FindControl(tmp_header);
            string tmp_tag_id = tmp_header.Tag.ToString();
            // Clicking the same column again flips the direction. A new column starts ascending if
            // its tag is "0" and descending otherwise. Example: moving from "0" to column "2" sets
            // IsChecked to true, so sortDesc becomes true.
            if (tmp_select_tag == tmp_tag_id)
            {
                toggleButton.IsChecked = !toggleButton.IsChecked.Value;
            }
            else
            {
                toggleButton.IsChecked = (tmp_tag_id == "0" ? false : true);
            }

            this.sortDesc = toggleButton.IsChecked.Value;

            tmp_select_tag = tmp_tag_id; //选中
            this.SortRows(tmp_tag_id, this.sortDesc);
            this.ResetDefaultUI();

        }

        /// <summary>
        /// Returns the first ToggleButton among the grid's direct children, or null when the grid
        /// is null, empty or has no ToggleButton.
        /// </summary>
        private ToggleButton FindControl(Grid baseGrid)
        {
            if (baseGrid == null)
                return null;

            if (baseGrid.Children.Count == 0)
                return null;

            ToggleButton tmp_obj = null;
            foreach (FrameworkElement item in baseGrid.Children)
            {
                if (item is ToggleButton)
                {
                    tmp_obj = item as ToggleButton;
                    break;
                }
            }

            return tmp_obj;
        }

        //默认UI状态
        private void ResetDefaultUI()
        {
            // Only the selected header shows its toggle, and that toggle reflects sortDesc. The
            // other toggles are hidden and reset to the same default that
            // headerGrid_MouseLeftButtonDown uses for a newly chosen column: false for tag "0",
            // true otherwise, including a null tag.
            ToggleButton tmp_tgBtn;

            foreach (var item in tmp_dic)
            {
                tmp_tgBtn = this.FindControl(item.Value);

                if (item.Key == tmp_select_tag)
                {
                    item.Value.Background = this.Resources["SelectedBrush"] as Brush;

                    if (tmp_tgBtn != null)
                    {
                        tmp_tgBtn.Visibility = Visibility.Visible;
                        tmp_tgBtn.IsChecked = sortDesc;
                    }
                }
                else
                {
                    item.Value.Background = new SolidColorBrush(Colors.Transparent);

                    if (tmp_tgBtn != null)
                    {
                        tmp_tgBtn.Visibility = Visibility.Hidden;
                        tmp_tgBtn.IsChecked = (item.Value.Tag == null ? true : item.Value.Tag.ToString() == "0" ? false : true);
                    }
                }
            }
        }


        private void SortRows(string colID, bool isDesc)
        {
            this.tmp_vm.SortRows(colID, isDesc);
        }


        #region 设置主界面的流量开启条件
        /// <summary>
        /// Goes two parents up from this control and hides the CheckBox named "chkOnlyFlow" there.
        /// It returns without doing anything if either parent or the checkbox is missing.
        /// </summary>
        protected void SetOnlyFlowVisibility()
        {
            #region 设置主界面的流量开启条件
            FrameworkElement tmp_win = this.Parent as FrameworkElement;
            if (tmp_win == null) return;

            tmp_win = tmp_win.Parent as FrameworkElement;
            if (tmp_win == null) return;

            CheckBox tmp_checkBox = VisualTreeTool.GetChildObjects<CheckBox>(tmp_win, typeof(CheckBox), "chkOnlyFlow");
            if (tmp_checkBox == null) return;

            tmp_checkBox.Visibility = System.Windows.Visibility.Hidden;
            #endregion
        }
        #endregion
    }
}
