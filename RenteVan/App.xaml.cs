using System.Windows;
using System.Windows.Controls;
using RenteVan.Mvvm;

namespace RenteVan
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Every page and dialog whose own DataContext is a DialogViewModel loads its data when shown.
            EventManager.RegisterClassHandler(typeof(Control), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnViewLoaded));

            NotifyAlert.Keep();
            new LoginWindow().Show();
        }

        private static void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            DialogViewModel vm = (sender as Control).ReadLocalValue(FrameworkElement.DataContextProperty) as DialogViewModel;
            if (vm != null && vm.LoadCommand != null)
            {
                vm.LoadCommand.Execute(e);
            }
        }
    }
}
