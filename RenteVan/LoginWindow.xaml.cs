using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using RenteVan.Login;
using RenteVan.Login.ViewModel;
using RenteVan.Mvvm;

namespace RenteVan
{
    /// <summary>
    /// The login window: a server login and a cloud-account login on one view model (the
    /// single-login view alone where SystemVer is "1"); replaced by the main window on success.
    /// </summary>
    public partial class LoginWindow : BaseWindow
    {
        private readonly MainViewModel vm;

        public LoginWindow()
        {
            InitializeComponent();

            if (PublicResource.SystemVer == "1")
            {
                // GovLoginUI brings its own view model.
                GovLoginUI gov = new GovLoginUI();
                vm = gov.DataContext as MainViewModel;
                this.Content = gov;
            }
            else
            {
                vm = new MainViewModel();
                this.DataContext = vm;
                tabLogin.SelectedIndex = ClientConfigOperate.CacheConfig.LoginMode == "1" ? 1 : 0;
            }

            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.SingleLogin.ToString(), OnSingleLogin);
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.CloudConnectSuccess.ToString(), OnCloudLogin);

            this.Loaded += (d, e) =>
            {
                this.Title = PublicResource.DefaultTitle;
                vm.LoadedCommand.Execute(null);
            };
        }

        private void OnSingleLogin(NotificationMessage notify)
        {
            // Sent from the login's reply thread.
            Dispatcher.BeginInvoke(new Action(() => ShowNext(new MainWindow())));
        }

        private void OnCloudLogin(NotificationMessage notify)
        {
            ShowNext(new MultiServerWindow());
        }

        private void ShowNext(Window next)
        {
            Messenger.Default.Unregister(this);
            Application.Current.MainWindow = next;
            next.Show();
            this.Close();
        }
    }
}
