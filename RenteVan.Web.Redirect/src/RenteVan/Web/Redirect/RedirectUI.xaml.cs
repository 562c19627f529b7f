/*
 * Hosts the redirect rule list. The constructor gets the shared MainViewModel from
 * ViewModelFactory and makes it the DataContext. A double-click on a grid row is passed to that
 * view model's edit path, but only when a rule is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RenteVan.Mvvm;
using RenteVan.Web.Redirect.ViewModel;
using RenteVan.Controls;
using System.Windows.Controls.Primitives;


namespace RenteVan.Web.Redirect
{
    public partial class RedirectUI : UserControl
    {
        private MainViewModel tmp_vm = null;
        public RedirectUI()
        {
            InitializeComponent();

            tmp_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            this.DataContext = tmp_vm;

            // Runs on Loaded, once the named parts exist; when PublicResource.SystemVer equals
            // "1", btnLink is hidden.
            this.Loaded += delegate(object e, RoutedEventArgs aa)
            {
                if (PublicResource.SystemVer == "1")
                {
                    btnLink.Visibility = Visibility.Collapsed;
                }
            };

        }

        private void GridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 2 marks a double-click, and the command is only sent while the list
            // has a selected item.
            if (e.ClickCount != 2)
            {
                return;
            }
            if (rule_web_redirect.SelectedItem == null)
            {
                return;
            }

            tmp_vm.ListViewDoubleClickCommand.Execute(e);
        }
    }
}
