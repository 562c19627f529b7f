using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using RenteVan.Mvvm;

namespace RenteVan
{
    /// <summary>
    /// Shows the alerts sent under OnNotifyChange (the servers' alerts from NotifyViewModel, the
    /// cloud's online/offline notices) in a list window beside the owner window.
    /// </summary>
    public class NotifyAlert
    {
        private readonly Window owner;
        private readonly ObservableCollection<string> lines = new ObservableCollection<string>();
        private Window window;

        private NotifyAlert(Window owner)
        {
            this.owner = owner;
        }

        public static void Register(Window owner)
        {
            NotifyAlert alert = new NotifyAlert(owner);
            Messenger.Default.Register<NotificationMessage>(alert, eNotifyType.OnNotifyChange.ToString(), alert.OnNotifyChange);
            owner.Closed += (d, e) => Messenger.Default.Unregister(alert);
        }

        private void OnNotifyChange(NotificationMessage msg)
        {
            List<WarningWindowEx> items = JsonHelper.Decrypt<List<WarningWindowEx>>(msg.Target as string);
            if (items == null || items.Count == 0)
                return;
            owner.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                items.ForEach(A => lines.Insert(0, string.Format("{0}  {1}  {2}  {3}  {4}", A.time, A.from, A.type, A.desc, A.propose)));
                if (window == null)
                {
                    window = new Window { Title = "告警", Width = 460, Height = 260, Owner = owner, ShowActivated = false, Content = new ListBox { ItemsSource = lines } };
                    window.Closed += (d, e) => window = null;
                }
                window.Show();
            }));
        }
    }
}
