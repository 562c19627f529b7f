using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;

namespace RenteVan
{
    /// <summary>
    /// The single-server main window: the server's function menu and the chosen function's page.
    /// </summary>
    public partial class MainWindow : MainWindowBase
    {
        private readonly Dictionary<FunctionType, UserControl> pages = new Dictionary<FunctionType, UserControl>();

        public MainWindow()
        {
            InitializeComponent();

            FuncMeunViewModel menu = FuncMeunViewModel.CreateInstance();
            // SystemVer "1" lists the functions of the server's protect level.
            if (PublicResource.SystemVer == "1")
            {
                menu.CreateGovMeun((int)ProtectLevelViewModel.CreateInstance().ProtectLevel);
            }
            this.DataContext = menu;

            this.Loaded += (d, e) =>
            {
                this.Title = PublicResource.DefaultTitle + " - " + CommonResource.SelectServer.ip;
                ShowPage(FunctionType.HomePage);
            };
        }

        private void treeMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            FunctionInfo item = e.NewValue as FunctionInfo;
            if (item != null)
            {
                ShowPage(item.FType);
            }
        }

        private void ShowPage(FunctionType type)
        {
            UserControl page;
            if (!pages.TryGetValue(type, out page))
            {
                page = PageMap.CreatePage(type);
                if (page == null)
                {
                    return;
                }
                pages[type] = page;
            }
            pageHost.Content = page;
        }
    }
}
