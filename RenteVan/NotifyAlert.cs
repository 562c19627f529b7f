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
    /// cloud's online/offline notices) in a list window beside the owner window. Alerts sent while
    /// no window has registered (the login's first answers) are kept and shown by the next one.
    /// </summary>
    public class NotifyAlert
    {
        private static readonly List<NotificationMessage> waiting = new List<NotificationMessage>();
        private static int registered;
        private readonly Window owner;
        private readonly ObservableCollection<string> lines = new ObservableCollection<string>();
        private Window window;

        private NotifyAlert(Window owner)
        {
            this.owner = owner;
        }

        /// <summary>Keeps the alerts sent while no window is registered (called at start).</summary>
        public static void Keep()
        {
            Messenger.Default.Register<NotificationMessage>(waiting, eNotifyType.OnNotifyChange.ToString(), KeepWaiting);
        }

        private static void KeepWaiting(NotificationMessage msg)
        {
            if (registered == 0)
                waiting.Add(msg);
        }

        public static void Register(Window owner)
        {
            NotifyAlert alert = new NotifyAlert(owner);
            Messenger.Default.Register<NotificationMessage>(alert, eNotifyType.OnNotifyChange.ToString(), alert.OnNotifyChange);
            registered++;
            owner.Closed += (d, e) =>
            {
                Messenger.Default.Unregister(alert);
                registered--;
            };
            waiting.ForEach(alert.OnNotifyChange);
            waiting.Clear();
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
