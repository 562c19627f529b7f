using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using JRpc.FileManager;
using RenteVan.Mvvm;

namespace RenteVan.Controls
{
    /// <summary>
    /// 服务器目录树：节点为 TreeItemExt，展开时向服务端查询下级目录（及文件）
    /// </summary>
    public partial class JTreeView : UserControl
    {
        public ObservableCollection<TreeItemExt> Items { get; private set; }

        /// <summary>
        /// 标题（为空时不显示）
        /// </summary>
        public string Title
        {
            get { return txtTitle.Text; }
            set { txtTitle.Text = value; txtTitle.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>
        /// 显示“确定”按钮（作为对话框内容时使用，点击后关闭对话框并返回 true）
        /// </summary>
        public bool ShowSubmitButton
        {
            get { return btnSubmit.Visibility == Visibility.Visible; }
            set { btnSubmit.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// 是否列出文件（默认只列目录）
        /// </summary>
        public bool IsShowFile { get; set; }

        /// <summary>
        /// 当前选中的节点
        /// </summary>
        public TreeItemExt SelectItem
        {
            get { return tree.SelectedItem as TreeItemExt; }
        }

        /// <summary>
        /// 选中节点改变，NewValue 为 TreeItemExt
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { tree.SelectedItemChanged += value; }
            remove { tree.SelectedItemChanged -= value; }
        }

        private bool isInit;

        public JTreeView()
        {
            Items = new ObservableCollection<TreeItemExt>();
            InitializeComponent();
            Loaded += (s, e) =>
            {
                if (isInit) { return; }
                isInit = true;
                LoadRoots();
            };
        }

        /// <summary>
        /// 加载根节点（由子类决定是磁盘还是网站）
        /// </summary>
        protected virtual void LoadRoots()
        {
            LoadDrives();
        }

        /// <summary>
        /// 服务器的磁盘作为根节点
        /// </summary>
        protected void LoadDrives()
        {
            string[] hids = CommonResource.hids;
            if (hids == null) { return; }
            var disks = new List<RpcFileInfo>();
            if (!new FileManager().call_enum_disk(hids, disks, true)) { return; }
            disks.ForEach(A => Items.Add(CreateItem(A.name, A.path, A.path, PathType.Drive, PathType.Drive, null)));
        }

        /// <summary>
        /// 网站作为根节点；site 为空时列出当前服务器的全部网站
        /// </summary>
        protected void LoadSites(WebSiteInfo site)
        {
            if (site != null)
            {
                AddSite(site);
                return;
            }
            var vm = WebSiteViewModel.CreateInstance();
            if (vm == null) { return; }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Waits for a load already running, so the list is complete.
                while (!vm.IsGetSitesAsync()) { Thread.Sleep(100); }
                List<WebSiteInfo> sites;
                lock (vm.CacheWebSites) { sites = vm.CacheWebSites.ToList(); }
                Dispatcher.BeginInvoke((Action)(() => sites.ForEach(AddSite)));
            });
        }

        private void AddSite(WebSiteInfo site)
        {
            Items.Add(CreateItem(site.SiteName, SiteKey(site), site.Path, PathType.Site, PathType.Site, site));
        }

        /// <summary>
        /// 网站根节点的 Key
        /// </summary>
        protected virtual string SiteKey(WebSiteInfo site)
        {
            return site.Path;
        }

        /// <summary>
        /// 下级节点的 Key（默认为完整路径）
        /// </summary>
        protected virtual string ChildKey(string path)
        {
            return path;
        }

        private TreeItemExt CreateItem(string name, string key, string path, int jType, int rootType, object tag)
        {
            var item = new TreeItemExt { DisplayName = name, Key = key, Path = path, JType = jType, RootType = rootType, Tag = tag };
            if (jType != PathType.File)
            {
                // A placeholder child makes the node expandable until it is listed.
                item.SubItems = new ObservableCollection<TreeItemExt> { new TreeItemExt { DisplayName = "...", JType = PathType.None } };
            }
            return item;
        }

        private void tree_Expanded(object sender, RoutedEventArgs e)
        {
            var item = (e.OriginalSource as TreeViewItem)?.DataContext as TreeItemExt;
            if (item == null || item.SubItems == null || item.SubItems.Count != 1 || item.SubItems[0].JType != PathType.None) { return; }

            string[] hids = CommonResource.hids;
            var files = new List<RpcFileInfo>();
            if (hids == null || !new FileManager().call_enum_dir(hids, item.Path, IsShowFile, files, true)) { return; }

            item.SubItems.Clear();
            foreach (var file in files)
            {
                item.SubItems.Add(CreateItem(file.name, ChildKey(file.path), file.path, file.is_dir ? PathType.Catalog : PathType.File, item.RootType, item.Tag));
            }
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Shown by DialogHelper, whose dialog closes through its own DialogResult.
            ((MvvmModelDlg)Window.GetWindow(this)).DialogResult = true;
        }
    }

    /// <summary>
    /// 服务器的磁盘目录树
    /// </summary>
    public class JSysFileTreeView : JTreeView
    {
    }

    /// <summary>
    /// 网站目录树：RootSite 为空时列出全部网站
    /// </summary>
    public class JWebTreeView : JTreeView
    {
        /// <summary>
        /// 只列出该网站；此时节点的 Key 为相对网站根的地址（根为 /，文件如 /admin/login.asp）
        /// </summary>
        public WebSiteInfo RootSite { get; set; }

        protected override void LoadRoots()
        {
            LoadSites(RootSite);
        }

        protected override string SiteKey(WebSiteInfo site)
        {
            return RootSite == null ? base.SiteKey(site) : "/";
        }

        protected override string ChildKey(string path)
        {
            if (RootSite == null) { return base.ChildKey(path); }
            return path.Substring(RootSite.Path.TrimEnd('\\', '/').Length).Replace('\\', '/');
        }
    }

    /// <summary>
    /// 网站与磁盘目录树（自定义路径）
    /// </summary>
    public class JPathTreeView : JTreeView
    {
        protected override void LoadRoots()
        {
            LoadSites(null);
            LoadDrives();
        }
    }
}
