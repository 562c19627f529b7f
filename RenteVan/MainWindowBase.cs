using System.Windows;
using RenteVan.Controls;
using RenteVan.Mvvm;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan
{
    /// <summary>
    /// Chrome of the windows shown after login: settings menu, tray icon, exit confirmation.
    /// </summary>
    public class MainWindowBase : BaseWindow
    {
        public MainWindowBase()
        {
            this.ShowMeun = true;
            NotifyAlert.Register(this);
            this.Loaded += (d, e) =>
            {
                if (notifyIcon == null)
                {
                    SetNotifyIcon();
                }
            };
        }

        public override void ShowSetting()
        {
            DialogHelper.ShowDialog(null, new JSystemSetting(), this, null);
        }

        protected override void ShowAbout()
        {
            MessageBox.Show(this, PublicResource.DefaultTitle + "\r\n版本：" + CommonResource.GetClientVer(), PublicResource.DefaultTitle);
        }

        protected override void OnBaseCloseing()
        {
            if (MessageBox.Show(this, "您确定要退出" + PublicResource.DefaultTitle + "吗？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }
            BaseClose();
        }
    }
}
