using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using RenteVan.Mvvm;

namespace RenteVan
{
    /// <summary>
    /// The cloud account's groups and servers (MultiServerMainViewModel): group and server
    /// changes, restarts, versions, inspection, the attack counts and the operation log.
    /// </summary>
    public partial class MultiServerView : UserControl
    {
        public MultiServerView()
        {
            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.CloudServerRefresh.ToString(), OnCloudServerRefresh);
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.MultiOperateLogChange.ToString(), OnOperateLogChange);
        }

        private MultiServerMainViewModel VM
        {
            get { return this.DataContext as MultiServerMainViewModel; }
        }

        /// <summary>The server chosen in the list.</summary>
        private MachineInfo Server
        {
            get { return VM.SelectGroup == null ? null : VM.SelectGroup.SelectItem; }
        }

        /// <summary>The ids of the servers ticked in any group.</summary>
        private List<string> CheckedIds
        {
            get { return MultiServerMainViewModel.GetLstServer().Where(A => A.IsChecked).Select(A => A.newMachineId).ToList(); }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            VM.Refresh(true);
            OnCloudServerRefresh(null);
            if (!VM.ItemSource.Any(A => A.id == "-2"))
                VM.ItemSource.CollectionChanged += OnFirstGroups;
        }

        /// <summary>
        /// The first group list (the view model's own load) sends no CloudServerRefresh: once its
        /// all-servers group, added last, is in, the chosen group is shown as after a refresh.
        /// </summary>
        private void OnFirstGroups(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null || !e.NewItems.OfType<ServerGroup>().Any(A => A.id == "-2"))
                return;
            VM.ItemSource.CollectionChanged -= OnFirstGroups;
            Dispatcher.BeginInvoke(new Action(() => OnCloudServerRefresh(null)));
        }

        /// <summary>The groups were reloaded or a server changed: show the chosen group again.</summary>
        private void OnCloudServerRefresh(NotificationMessage msg)
        {
            string groupId = VM.SelectGroup == null ? "-2" : VM.SelectGroup.id;
            if (VM.ItemSource.Any(A => A.id == groupId))
            {
                VM.SetSelectGroup(groupId);
                lstGroup.SelectedItem = VM.SelectGroup;
            }
        }

        private void OnOperateLogChange(NotificationMessage msg)
        {
            if (lstLog.Items.Count > 0)
                lstLog.ScrollIntoView(lstLog.Items[lstLog.Items.Count - 1]);
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            VM.Refresh();
        }

        private void lstGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ServerGroup group = lstGroup.SelectedItem as ServerGroup;
            if (group != null && group != VM.SelectGroup)
            {
                VM.SetSelectGroup(group.id);
            }
        }

        private void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtGroupName.Text))
                VM.AddGroup(new ServerGroup { name = txtGroupName.Text });
        }

        private void RenameGroup_Click(object sender, RoutedEventArgs e)
        {
            if (VM.SelectGroup != null && !string.IsNullOrEmpty(txtGroupName.Text))
                VM.RenameGroup(VM.SelectGroup, txtGroupName.Text);
        }

        private void DeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            if (VM.SelectGroup != null)
                VM.DeleteGroup(VM.SelectGroup.id);
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            if (VM.SelectGroup == null)
                return;
            if (string.IsNullOrEmpty(txtSearch.Text))
            {
                VM.SetSelectGroup(VM.SelectGroup.id);
                return;
            }
            VM.SelectGroup.promotionMachineList.Clear();
            VM.GetCacheSource(VM.SelectGroup.id, txtSearch.Text).ForEach(A => VM.SelectGroup.promotionMachineList.Add(A));
        }

        private void More_Click(object sender, RoutedEventArgs e)
        {
            if (VM.SelectGroup != null)
                VM.AddToSubItems(VM.SelectGroup.id, 15);
        }

        private void AddServer_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMachineId.Text) || string.IsNullOrEmpty(txtMachineName.Text))
                return;
            VM.AddServer(txtMachineId.Text, txtMachineName.Text, VM.SelectGroup == null ? "-1" : VM.SelectGroup.id);
        }

        private void RenameServer_Click(object sender, RoutedEventArgs e)
        {
            if (Server != null && !string.IsNullOrEmpty(txtServerName.Text))
                VM.RenameServer(Server.newMachineId, txtServerName.Text);
        }

        private void MoveServer_Click(object sender, RoutedEventArgs e)
        {
            ServerGroup group = cmbGroup.SelectedItem as ServerGroup;
            if (Server != null && group != null)
                VM.MoveServer(Server.newMachineId, group.id);
        }

        private void DeleteServer_Click(object sender, RoutedEventArgs e)
        {
            if (Server != null)
                VM.DeleteServer(Server.newMachineId);
        }

        private void ResetServer_Click(object sender, RoutedEventArgs e)
        {
            if (Server != null)
                VM.ResetServer(Server.newMachineId);
        }

        private void ResetIIS_Click(object sender, RoutedEventArgs e)
        {
            if (Server != null)
                VM.ResetIIS(new List<string> { Server.newMachineId });
        }

        private void ResetApache_Click(object sender, RoutedEventArgs e)
        {
            if (Server != null)
                VM.ResetApache(new List<string> { Server.newMachineId });
        }

        private void ResetNginx_Click(object sender, RoutedEventArgs e)
        {
            if (Server != null)
                VM.ResetNginx(new List<string> { Server.newMachineId });
        }

        private void CheckVersion_Click(object sender, RoutedEventArgs e)
        {
            if (Server != null)
                VM.CheckVersion(Server.newMachineId);
        }

        private void BatchDelete_Click(object sender, RoutedEventArgs e)
        {
            VM.DeleteServer(CheckedIds);
        }

        private void BatchResetServer_Click(object sender, RoutedEventArgs e)
        {
            VM.ResetServer(CheckedIds);
        }

        private void BatchResetIIS_Click(object sender, RoutedEventArgs e)
        {
            VM.ResetIIS(CheckedIds);
        }

        private void BatchResetApache_Click(object sender, RoutedEventArgs e)
        {
            VM.ResetApache(CheckedIds);
        }

        private void BatchResetNginx_Click(object sender, RoutedEventArgs e)
        {
            VM.ResetNginx(CheckedIds);
        }

        private void BatchCheckVersion_Click(object sender, RoutedEventArgs e)
        {
            VM.CheckVersion(CheckedIds);
        }

        private void BatchScan_Click(object sender, RoutedEventArgs e)
        {
            VM.ScanServer(CheckedIds);
        }
    }
}
