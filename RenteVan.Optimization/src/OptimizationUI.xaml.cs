/*
 * Hosts the optimization screen. The constructor takes the shared MainViewModel from
 * ViewModelFactory, binds it as the DataContext and shows the page that matches the view model's
 * State. The page is swapped again whenever the view model reports a UI state change.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Optimization.ViewModel;
using RenteVan.Optimization;
using RenteVan.Mvvm;

namespace RenteVan.Optimization
{/// <summary>
    /// Optimization.xaml 的交互逻辑
    /// </summary>
    public partial class OptimizationUI : UserControl
    {
        private MainViewModel tmp_vm;
        public OptimizationUI()
        {
            InitializeComponent();
            tmp_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            // Every state change builds a new page instance, so the old page's control state, such
            // as scroll position, is not kept.
            tmp_vm.OnUIStateChange += (e, i) =>
            {
               
                SetUIContent();
            };
            this.DataContext = tmp_vm;
            SetUIContent();
        }

        private void SetUIContent()
        {
            // Page_S0 is the default, so state 0 and any value other than 1 or 2 show it.
            UserControl ascx = new Page_S0();
            switch (tmp_vm.State)
            {
                case 0:
                    {
                        break;
                    }
                case 1:
                    {
                        ascx = new Page_S1();
                        break;
                    }
                case 2:
                    {
                        ascx = new Page_S2();
                        break;
                    }
            }
            userControl.Content = null;
            userControl.Content = ascx;
        }

      
    }
}
