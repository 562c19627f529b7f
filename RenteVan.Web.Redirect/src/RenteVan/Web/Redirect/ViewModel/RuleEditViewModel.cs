/*
 * Backs the dialog that creates or edits one redirect rule, changing a caller-supplied XmlNode in
 * place through its local_sites, local_path, oldname and newname children. The caller sets item
 * and SiteItemSource, and for edits also SelectValue, selectSite and IsReadOnly, before showing
 * the dialog. Picking a site clears both addresses. The browse command fills oldname from a file
 * tree rooted at the resolved site. Save validates the fields, prefixes the addresses with a
 * slash, fills local_path, and sets DialogResult so the caller can read the node back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using RenteVan.Mvvm;
using System.Xml;
using RenteVan.Controls;

namespace RenteVan.Web.Redirect.ViewModel
{
	/// <summary>
	/// Writes nothing to the configuration itself; it only fills item and reports success through
	/// DialogResult.
	/// </summary>
	public class RuleEditViewModel : DialogViewModel
	{
        /// <summary>
        /// Lookup source that GetWebSite uses to turn the picked or typed site name into a
        /// WebSiteInfo.
        /// </summary>
        private WebSiteViewModel vm_sites
        {
            get;
            set;
        }

        private ObservableCollection<WebSiteInfo> siteItemSource;
        public ObservableCollection<WebSiteInfo> SiteItemSource
        {
            get
            {
                return siteItemSource;
            }
            set
            {
                if (siteItemSource != value)
                {
                    siteItemSource = value;
                    this.RaisePropertyChanged("SiteItemSource");
                }
            }
        }

        /// <summary>
        /// The rule element being edited; the commands here read its four children by name, so they
        /// must all be present.
        /// </summary>
        public XmlNode item
        {
            get;
            set;
        }

        private string selectValue;
        public string SelectValue
        {
            get
            {
                return selectValue;
            }
            set
            {
                if (selectValue != value)
                {
                    selectValue = value;
                    this.RaisePropertyChanged("SelectValue");
                }
            }
        }

        /// <summary>
        /// Last site picked from the list; GetWebSite only uses it while its SiteName still equals
        /// SelectValue.
        /// </summary>
        public WebSiteInfo selectSite
        {
            get;
            set;
        }

        private bool isReadOnly;
        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                if (isReadOnly != value)
                {
                    isReadOnly = value;
                    this.RaisePropertyChanged("IsReadOnly");
                }
            }
        }

        public RelayCommand<object> SelectionChangedCommand
        {
            get;
            private set;
        }

        public RelayCommand<object> SelectSitePathCommand
        {
            get;
            private set;
        }

        public RuleEditViewModel()
        {
            vm_sites = WebSiteViewModel.CreateInstance();

            base.DlgTitle = "设置网页后台地址重定向";
            // Save stays disabled until a node exists, a site name is set and both addresses are
            // non-empty; Save repeats these checks and shows messages.
            base.SaveCommand = new RelayCommand<object>(Save, (o) =>
            {
                return item != null && !string.IsNullOrEmpty(SelectValue)
                    && !string.IsNullOrEmpty(item["oldname"].InnerText)
                    && !string.IsNullOrEmpty(item["newname"].InnerText);
            });

            SelectionChangedCommand = new RelayCommand<object>(SelectionChanged);

            // Browsing is offered only when the site name resolves to a known site.
            SelectSitePathCommand = new RelayCommand<object>(SelectSitePath, (o) =>
            {
                return !string.IsNullOrEmpty(SelectValue) && GetWebSite() != null;
            });
        }

        private void SelectionChanged(object para)
        {
            if (para == null)
            {
                return;
            }

            // Changing the site clears both addresses, so addresses entered for the previous site
            // are not kept.
            selectSite = para as WebSiteInfo;
            this.SelectValue = selectSite.SiteName;

            item["oldname"].InnerText = "";
            item["newname"].InnerText = "";
        }

        private void SelectSitePath(object para)
        {
            WebSiteInfo site = GetWebSite();
            if (site == null)
            {
                RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "无法检测到网站站点，请手动输入原始网站后台地址。");
                return;
            }

            // The tree is rooted at the resolved site and lists files as well as folders.
            var tree = new JWebTreeView()
            {
                Title = "请选择后台地址",
                Width = 250,
                Height = 400,
                ShowSubmitButton = true,
                IsShowFile = true,
                RootSite = site
            };

            RenteVan.Mvvm.DialogHelper.ShowDialog(null, tree, (dialogResult) =>
                {
                    if (!dialogResult.HasValue || !dialogResult.Value || tree.SelectItem == null)
                    {
                        return;
                    }

                    // Only a file may be the original address; a folder (Catalog) choice shows a
                    // message and leaves oldname unchanged.
                    if (tree.SelectItem.JType == PathType.Catalog)
                    {
                        RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "原始网站后台地址只允许选择文件。");
                        return;
                    }

                    item["oldname"].InnerText = tree.SelectItem.Key;
                });
        }

        private void Save(object param)
        {
            // SelectValue is copied in first, so the empty and special-character checks below test
            // the chosen site name.
            item["local_sites"].InnerText = SelectValue;

            if (string.IsNullOrEmpty(item["local_sites"].InnerText))
            {
                RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "网站站点不能为空，请选择。");
                return;
            }

            if (PublicResource.IsXmlExcept(item["local_sites"].InnerText))
            {
                RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "网站站点存在特殊字符，请重新输入。");
                return;
            }

            if (string.IsNullOrEmpty(item["oldname"].InnerText))
            {
                RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "原始网站后台地址不能为空，请选择。");
                return;
            }

            if (string.IsNullOrEmpty(item["newname"].InnerText))
            {
                RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "重定向至新后台地址不能为空，请输入。");
                return;
            }

            if (item["oldname"].InnerText == item["newname"].InnerText)
            {
                RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "原始网站后台地址与重定向至新后台地址不能相同。");
                return;
            }

            if (PublicResource.IsXmlExcept(item["oldname"].InnerText))
            {
                RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "原始网站后台地址存在特殊字符，请重新输入。");
                return;
            }

            if (PublicResource.IsXmlExcept(item["newname"].InnerText))
            {
                RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "重定向至新后台地址存在特殊字符，请重新输入。");
                return;
            }

            // IndexOf("/") != 0 covers both a missing slash and a slash that appears later; e.g.
            // "admin/login.asp" becomes "/admin/login.asp", while "/admin" is left as is.
            if (item["oldname"].InnerText.IndexOf("/") != 0)
            {
                item["oldname"].InnerText = "/" + item["oldname"].InnerText;
            }

            if (item["newname"].InnerText.IndexOf("/") != 0)
            {
                item["newname"].InnerText = "/" + item["newname"].InnerText;
            }

            // local_path takes the resolved site's Path, or falls back to the site name when no
            // site matches.
            WebSiteInfo site = GetWebSite();
            item["local_path"].InnerText = site == null ? SelectValue : site.Path;

            this.DialogResult = true;
        }

        /// <summary>
        /// First looks for the cached site matching selectSite on name, host and path, which tells
        /// apart sites that share a name; otherwise it looks up SelectValue through
        /// GetWebSiteByPath. Returns null when neither finds a site.
        /// </summary>
        private WebSiteInfo GetWebSite()
        {
            WebSiteInfo site = null;

            if (selectSite != null && selectSite.SiteName == SelectValue)
            {
                site = vm_sites.CacheWebSites.Where(A => A.SiteName == selectSite.SiteName && A.Host == selectSite.Host && A.Path == selectSite.Path).FirstOrDefault();
            }

            if (site == null)
            {
                site = vm_sites.GetWebSiteByPath(SelectValue);
            }

            return site;
        }

		public override void Cleanup()
		{
			base.Cleanup();
		}
	}
}
