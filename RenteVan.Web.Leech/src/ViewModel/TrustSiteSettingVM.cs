/*
 * View model of the trust-domain dialog. It holds the sites offered, the chosen site, the typed
 * site name and the list of trusted domains. The dialog's controls change these through the item
 * and selection commands. SaveCommand is enabled only once a name is set and at least one domain
 * is listed; running it settles SelectSite and sets DialogResult to true. MainViewModel then reads
 * SelectSite and TrustSiteItemSource in its dialog callback to build the XML entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Windows;
using RenteVan.Mvvm;
using RenteVan.Controls;

namespace RenteVan.Web.Leech.ViewModel
{
    /// <summary>
    /// 设置受信任域名弹窗的VM类
    /// Description : 设置受信任域名弹窗的VM类
    /// </summary>
    public class TrustSiteSettingVM : DialogViewModel
    {
        public TrustSiteSettingVM()
        {
            DlgTitle = "设置受信任域名";
            AddItemCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(AddItem);
            RemoveItemCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(RemoveItem);
            SelectionChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(SelectionChanged);
            // Save needs a non-empty SelectValue and at least one domain. SelectSite may still be
            // null at this point, and Save handles that.
            SaveCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(Save, canExecute => !String.IsNullOrEmpty(SelectValue) && TrustSiteItemSource != null && TrustSiteItemSource.Count > 0);
        }

        #region 字段、属性
        private ObservableCollection<WebSiteInfo> siteItemSource;
        private ObservableCollection<string> trustSiteItemSource;
        private WebSiteInfo selectSite;
        private string selectValue;

        /// <summary>
        /// 获取或设置SiteItemSource属性
        /// </summary>
        public ObservableCollection<WebSiteInfo> SiteItemSource
        {
            get { return siteItemSource; }
            set
            {
                // Notification is raised only when a different collection is assigned; adds and
                // removes on the same collection are reported by the ObservableCollection itself.
                if (siteItemSource != value)
                {
                    siteItemSource = value;
                    RaisePropertyChanged("SiteItemSource");
                }
            }
        }

        /// <summary>
        /// 获取或设置TrustSiteItemSource属性
        /// </summary>
        public ObservableCollection<string> TrustSiteItemSource
        {
            get { return trustSiteItemSource; }
            set
            {
                if (trustSiteItemSource != value)
                {
                    trustSiteItemSource = value;
                    RaisePropertyChanged("TrustSiteItemSource");
                }
            }
        }

        /// <summary>
        /// 获取或设置SelectSite属性
        /// </summary>
        public WebSiteInfo SelectSite
        {
            get { return selectSite; }
            set
            {
                if (selectSite != value)
                {
                    selectSite = value;
                    RaisePropertyChanged("SelectSite");
                }
            }
        }

        /// <summary>
        /// 获取或设置SelectValue属性
        /// </summary>
        public string SelectValue
        {
            get { return selectValue; }
            set
            {
                // A string comparison, so setting the same name again raises no notification.
                if (selectValue != value)
                {
                    selectValue = value;
                    RaisePropertyChanged("SelectValue");
                }
            }
        }

        /// <summary>
        /// 添加项的命令
        /// </summary>
        public RelayCommand<object> AddItemCommand { get; private set; }

        /// <summary>
        /// 移除项的命令
        /// </summary>
        public RelayCommand<object> RemoveItemCommand { get; private set; }

        /// <summary>
        /// 用于下拉框的命令
        /// </summary>
        public RelayCommand<object> SelectionChangedCommand { get; private set; }
        #endregion

        #region 命令执行函数
        /// <summary>
        /// 下拉框改变命令
        /// </summary>
        /// <param name="para"></param>
        private void SelectionChanged(object para)
        {
            // The combo's item becomes SelectSite and its name becomes SelectValue, so picking a
            // site overwrites any typed name.
            if (para is null) return;
            SelectSite = para as WebSiteInfo;
            SelectValue = SelectSite.SiteName;
        }

        /// <summary>
        /// 添加到信任域
        /// </summary>
        /// <param name="para"></param>
        private void AddItem(object para)
        {
            if (para is null || !(para is JListBoxEventArgs)) return;
            // The creator must assign TrustSiteItemSource first, and both MainViewModel paths do.
            // Duplicates are accepted here and are collapsed when the XML is written.
            TrustSiteItemSource.Add(((JListBoxEventArgs)para).SelectValue.ToString());
        }

        /// <summary>
        /// 从信任域移除
        /// </summary>
        /// <param name="para"></param>
        private void RemoveItem(object para)
        {
            if (para is null || !(para is JListBoxEventArgs)) return;
            // Removes only the first entry equal to the selected text; an unmatched value leaves
            // the list unchanged.
            var result = TrustSiteItemSource.Where(A => A == ((JListBoxEventArgs)para).SelectValue.ToString()).FirstOrDefault();
            if (String.IsNullOrEmpty(result)) return;
            TrustSiteItemSource.Remove(result);
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="para"></param>
        private void Save(object para)
        {
            // With nothing chosen, an empty WebSiteInfo is created so the name comparison below
            // can run.
            if (SelectSite is null)
                SelectSite = new WebSiteInfo();
            // When the typed name differs from the selected site, a new site with the typed text as
            // name and path is used; the cached site is left as it is.
            if (SelectSite.SiteName != SelectValue)
            {
                SelectSite = new WebSiteInfo() { SiteName = SelectValue, Path = SelectValue };
            }
            // MainViewModel's dialog callback writes the entry only when this result is true.
            DialogResult = true;
        }
        #endregion

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
