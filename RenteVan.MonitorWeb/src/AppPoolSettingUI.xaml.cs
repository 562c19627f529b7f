/*
 * Hosts the editing view for one IISPoolMonitor: the constructor binds the control to the given or
 * a fresh monitor, and the first Loaded event sets the host window title and wires save and cancel
 * to close the view with true or false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using RenteVan.Mvvm;
using RenteVan.MonitorWeb.ViewModel;

namespace RenteVan.MonitorWeb
{
    /// <summary>
    /// AppPoolSettingUI.xaml 的交互逻辑
    /// </summary>
    public partial class AppPoolSettingUI : UserControl
    {
        public IISPoolMonitor AppPoolSource
        {
            get;
            private set;
        }

        public AppPoolSettingUI(IISPoolMonitor tmp_AppPool)
        {
            InitializeComponent();

            // A null argument is replaced so the bindings still have a monitor object as their
            // DataContext.
            if (tmp_AppPool == null)
            {
                tmp_AppPool = new IISPoolMonitor();
            }

            this.AppPoolSource = tmp_AppPool;
            this.DataContext = AppPoolSource;

            this.Loaded += new RoutedEventHandler(AppPoolSettingUI_Loaded);
        }

        private bool isInit = false;
        void AppPoolSettingUI_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; the flag stops the
            // button handlers from being attached twice.
            if (isInit)
            {
                return;
            }

            isInit = true;

            BaseWindow bw = this.GetBaseWindow();

            if (bw != null)
            {
                bw.Title = "监控设置";
            }

            this.btnCancel.Click += delegate
            {
                this.Close(false);
            };

            this.btnSave.Click += delegate
            {
                this.Close(true);
            };
        }


    }
}
