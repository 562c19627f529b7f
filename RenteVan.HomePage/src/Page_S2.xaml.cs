/*
 * Code-behind for a user control that lists scan results as rows and shows each row's action
 * buttons only while the pointer is over it. Every handler reads the row's ScanItem from the
 * sender's Tag and finds the buttons by name with FindName in the sender's name scope. The enter
 * handlers pick each button's caption and visibility from the item's Type, SType or system-check
 * code, and the matching leave handlers collapse them again. Click handlers map the same codes to
 * MainViewModel methods on the control's DataContext, and they ask for confirmation before
 * deleting anything or trusting a domain.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RenteVan.Controls;
using RenteVan.HomePage.ViewModel;
using RenteVan.Mvvm;
using Microsoft.Win32;

namespace RenteVan.HomePage {
    /// <summary>
    /// Page_S2.xaml 的交互逻辑
    /// </summary>
    public partial class Page_S2 : UserControl {
        /// <summary>
        /// InitializeComponent loads the XAML and attaches the handlers below, so named elements
        /// and events exist only after this call.
        /// </summary>
        public Page_S2() {
            this.InitializeComponent();
        }

        #region 事件操作
        /// <summary>
        /// Row-level hover for the Grid rows, whose captions all begin with 全部 ("all"). Types 121
        /// and 6 get a cancel-all caption, 7 gets restore-all plus delete-all, and 1, 2 and 3 get
        /// fix-all. These codes match the dispatch in btnFix_Click. An item that matches no branch
        /// shows no buttons.
        /// </summary>
        private void Grid_MouseEnter( object sender, MouseEventArgs e ) {
            // The handler expects the sender to be a FrameworkElement. Rows without a ScanItem Tag
            // are skipped, so no button lookups happen for them.
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            // The branches are tested in order, so an item whose Type is one of these codes never
            // reaches the SystemCheckResult branch, even if its Tag holds one.
            if ( item.Type == 121 ) {
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "全部取消";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;
            } else if ( item.Type == 7 ) {
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "全部恢复";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;

                ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as ContentControl ).Content = "全部删除";
                ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as FrameworkElement ).Visibility = Visibility.Visible;
            } else if ( item.Type == 6 ) {
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "全部取消";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;
            } else if ( item.Type == 3 ) {
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "全部修复";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;
            } else if ( item.Type == 1 ) {
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "全部修复";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;
            } else if ( item.Type == 2 ) {
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "全部修复";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;
            } else if ( item.Tag != null && item.Tag is JRpc.SystemCheck.SystemCheckResult ) {
                // The remaining rows carry a system-check result whose check_type decides whether
                // the open and ignore buttons are offered.
                JRpc.SystemCheck.SystemCheckResult pc = item.Tag as JRpc.SystemCheck.SystemCheckResult;

                // For these five check codes the method returns with no button made visible, so
                // the row stays bare on hover.
                if ( pc.check_type == 100 ||
                    pc.check_type == 101 ||
                    pc.check_type == 103 ||
                     pc.check_type == 102 ||
                     pc.check_type == 120 ) return;

                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "开启";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;

                ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as ContentControl ).Content = "忽略";
                ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as FrameworkElement ).Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Collapses both buttons whatever the item type is. Collapsed elements take no layout
        /// space, so the row shrinks back. The template must define both names, or the null lookup
        /// result is dereferenced.
        /// </summary>
        private void Grid_MouseLeave( object sender, MouseEventArgs e ) {
            ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Collapsed;
            ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as FrameworkElement ).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clicking a row flips its IsExpend flag, but only when the row has at least one sub-item.
        /// A leaf row, or one whose SubItems is null, ignores the click.
        /// </summary>
        private void Grid_MouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            if ( ( ( sender as FrameworkElement ).Tag as ScanItem ).SubItems == null || ( ( sender as FrameworkElement ).Tag as ScanItem ).SubItems.Count == 0 ) return;

            ( ( sender as FrameworkElement ).Tag as ScanItem ).IsExpend = !( ( sender as FrameworkElement ).Tag as ScanItem ).IsExpend;
        }

        /// <summary>
        /// Hover for the item rows. It always sets the name tooltip first, then chooses buttons.
        /// Safety rows stop after the tooltip.
        /// </summary>
        private void Panel_MouseEnter( object sender, MouseEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            // For Type 100 rows on a Windows server, the tooltip shows the SystemCheckResult's
            // reserve2 text instead of DisplayName. Other servers and other types get DisplayName.
            if ( item.Type == 100 && item.Tag != null ) {  // 系统修复选项，需要显示完整名称
                if ( CommonResource.SelectServer.ServerOS == OSType.ePLANTFORM_WINDOWS ) {
                    ToolTipService.SetToolTip( ( sender as FrameworkElement ).FindName( "txtName" ) as FrameworkElement, ( item.Tag as JRpc.SystemCheck.SystemCheckResult ).reserve2 );
                } else {
                    ToolTipService.SetToolTip( ( sender as FrameworkElement ).FindName( "txtName" ) as FrameworkElement, item.DisplayName );
                }
            } else ToolTipService.SetToolTip( ( sender as FrameworkElement ).FindName( "txtName" ) as FrameworkElement, item.DisplayName ); 

            // A Safety row gets only the tooltip. No buttons are shown, so there is nothing for
            // its leave handler to undo except the unconditional collapses.
            if ( item.SType == ScanType.Safety ) return;

            // System-check rows use their own buttons (btnRepair, btnSysIgn, btnSysDetail),
            // separate from the web-row buttons handled after this block. The return at the end
            // keeps the two sets from both appearing.
            if ( item.Tag != null && item.Tag is JRpc.SystemCheck.SystemCheckResult ) {
                // An ignored system item shows only the un-ignore caption on btnRepair, with no
                // ignore or detail button.
                if ( item.SType == ScanType.Ignore ) {
                    ( ( sender as FrameworkElement ).FindName( "btnRepair" ) as ContentControl ).Content = "取消忽略";
                    ( ( sender as FrameworkElement ).FindName( "btnRepair" ) as FrameworkElement ).Visibility = Visibility.Visible;
                } else {
                    // Check code 100 adds an ignore button. Because the caption chain below is
                    // separate, code 100 also falls through to the plain 修复 caption on btnRepair.
                    if ( ( item.Tag as JRpc.SystemCheck.SystemCheckResult ).check_type == 100 ) {
                        ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as ContentControl ).Content = "忽略";
                        ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as FrameworkElement ).Visibility = Visibility.Visible;
                    }

                    // Chooses btnRepair's caption. Code 101 gets 断开连接, and 102 gets 手动修复 only on a
                    // Windows server. Code 116 gets 修复 plus detail and ignore buttons, and
                    // everything else gets 修复. For example, code 102 on a non-Windows server falls
                    // to the final else and reads 修复.
                    if ( ( item.Tag as JRpc.SystemCheck.SystemCheckResult ).check_type == 101 ) {
                        ( ( sender as FrameworkElement ).FindName( "btnRepair" ) as ContentControl ).Content = "断开连接";
                    } else if ( CommonResource.SelectServer.ServerOS == OSType.ePLANTFORM_WINDOWS && ( item.Tag as JRpc.SystemCheck.SystemCheckResult ).check_type == 102 ) {
                        ( ( sender as FrameworkElement ).FindName( "btnRepair" ) as ContentControl ).Content = "手动修复";
                    } else if ( ( item.Tag as JRpc.SystemCheck.SystemCheckResult ).check_type == 116 ) {
                        ( ( sender as FrameworkElement ).FindName( "btnRepair" ) as ContentControl ).Content = "修复";
                        ( ( sender as FrameworkElement ).FindName( "btnSysDetail" ) as ContentControl ).Content = "详情";
                        ( ( sender as FrameworkElement ).FindName( "btnSysDetail" ) as ContentControl ).Visibility = Visibility.Visible;

                        ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as ContentControl ).Content = "忽略";
                        ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as FrameworkElement ).Visibility = Visibility.Visible;
                    } else {
                        ( ( sender as FrameworkElement ).FindName( "btnRepair" ) as ContentControl ).Content = "修复";
                    }

                    ( ( sender as FrameworkElement ).FindName( "btnRepair" ) as FrameworkElement ).Visibility = Visibility.Visible;
                }

                // Returning here prevents the web-row logic below from also showing btnFix/btnIgn
                // for a system-check row.
                return;
            }

            // Web rows are handled by SType. Ignored rows offer only un-ignore. Isolated rows
            // offer restore on btnFix and delete on btnIgn. All other rows offer fix, ignore and
            // detail. panel2 is made visible in all three cases.
            if ( item.SType == ScanType.Ignore ) {
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "取消忽略";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;
                ( ( sender as FrameworkElement ).FindName( "panel2" ) as FrameworkElement ).Visibility = Visibility.Visible;
            } else if ( item.SType == ScanType.Insulate ) {
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "还原";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;
                ( ( sender as FrameworkElement ).FindName( "btnIgn" ) as ContentControl ).Content = "删除";
                ( ( sender as FrameworkElement ).FindName( "btnIgn" ) as FrameworkElement ).Visibility = Visibility.Visible;
                ( ( sender as FrameworkElement ).FindName( "panel2" ) as FrameworkElement ).Visibility = Visibility.Visible;
            } else {
                // The trust button appears only for Type 2 rows. btnbtnTrust_Click repeats the
                // same Type check before acting.
                if ( item.Type == 2 ) {
                    ( ( sender as FrameworkElement ).FindName( "btnTrust" ) as FrameworkElement ).Visibility = Visibility.Visible;
                }

                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as ContentControl ).Content = "修复";
                ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Visible;

                ( ( sender as FrameworkElement ).FindName( "btnIgn" ) as FrameworkElement ).Visibility = Visibility.Visible;
                ( ( sender as FrameworkElement ).FindName( "btnDetail" ) as FrameworkElement ).Visibility = Visibility.Visible;
                ( ( sender as FrameworkElement ).FindName( "panel2" ) as FrameworkElement ).Visibility = Visibility.Visible;
            }


           
        }

        /// <summary>
        /// Collapses all seven buttons and panel2 no matter which were shown on enter. Any template
        /// using this handler must therefore define every one of these names, since a missing one
        /// yields a null that is then dereferenced.
        /// </summary>
        private void Panel_MouseLeave( object sender, MouseEventArgs e ) {
            ( ( sender as FrameworkElement ).FindName( "btnRepair" ) as FrameworkElement ).Visibility = Visibility.Collapsed;

            ( ( sender as FrameworkElement ).FindName( "btnSysIgn" ) as FrameworkElement ).Visibility = Visibility.Collapsed;
            ( ( sender as FrameworkElement ).FindName( "btnSysDetail" ) as ContentControl ).Visibility = Visibility.Collapsed;

            ( ( sender as FrameworkElement ).FindName( "btnFix" ) as FrameworkElement ).Visibility = Visibility.Collapsed;
            ( ( sender as FrameworkElement ).FindName( "btnIgn" ) as FrameworkElement ).Visibility = Visibility.Collapsed;
            ( ( sender as FrameworkElement ).FindName( "btnDetail" ) as FrameworkElement ).Visibility = Visibility.Collapsed;
            ( ( sender as FrameworkElement ).FindName( "btnTrust" ) as FrameworkElement ).Visibility = Visibility.Collapsed;

            ( ( sender as FrameworkElement ).FindName( "panel2" ) as FrameworkElement ).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Counterpart of Grid_MouseEnter. Types 121, 6 and 7 reset all ignored system items, all
        /// ignored web items and all isolated web items. Types 2, 1 and 3 fix every web item of the
        /// trojan, shell and anti kind respectively. Other system-check rows are fixed one at a
        /// time. The check_type filter from the hover handler is not repeated here.
        /// </summary>
        private void btnFix_Click( object sender, RoutedEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            if ( item.Type == 121 ) {
                ( this.DataContext as MainViewModel ).ResetAllSysIgnItem();
            } else if ( item.Type == 6 ) {
                ( this.DataContext as MainViewModel ).ResetAllWebIgnItem();
            } else if ( item.Type == 7 ) {
                ( this.DataContext as MainViewModel ).ResetAllWebInsulateItem();
            } else if ( item.Type == 2 ) {
                ( this.DataContext as MainViewModel ).FixedWebItemByType( WebType.WebTrojan );
            } else if ( item.Type == 1 ) {
                ( this.DataContext as MainViewModel ).FixedWebItemByType( WebType.WebShell );
            } else if ( item.Type == 3 ) {
                ( this.DataContext as MainViewModel ).FixedWebItemByType( WebType.WebAnti );
            } else if ( item.Tag != null && item.Tag is JRpc.SystemCheck.SystemCheckResult ) {
                ( this.DataContext as MainViewModel ).FixSysItem( item );
            }
        }

        /// <summary>
        /// For an isolated item this deletes every isolated item, not just this one, after
        /// confirmation. Any other SType is ignored as a system item through IgnSysItem.
        /// </summary>
        private void btnIgn_Click( object sender, RoutedEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            if ( item.SType == ScanType.Insulate ) {
                // Only a Cancel result stops the deletion. Any other dialog result continues to
                // DeleteAllInsulateItem.
                if ( (RenteVan.Mvvm.MessageBox.Show( "确定要删除全部隔离项吗？删除后不可恢复。", MessageBoxButton.OKCancel, "", "" )) == MessageBoxResult.Cancel ) return;

                ( this.DataContext as MainViewModel ).DeleteAllInsulateItem();
            } else {
                ( this.DataContext as MainViewModel ).IgnSysItem( item );
            }
        }

        /// <summary>
        /// Mirrors the split Panel_MouseEnter uses for btnRepair. An ignored system item is
        /// restored, and every other caption (fix, disconnect, manual fix) ends in the same
        /// FixSysItem call.
        /// </summary>
        private void btnFix2_Click( object sender, RoutedEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            if ( item.SType == ScanType.Ignore ) {
                ( this.DataContext as MainViewModel ).ResetSysIgnItem( item );
            } else {
                ( this.DataContext as MainViewModel ).FixSysItem( item );
            }
        }

        /// <summary>
        /// Ignores the system item unconditionally, whatever its SType or check code.
        /// </summary>
        private void btnIgn2_Click( object sender, RoutedEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            ( this.DataContext as MainViewModel ).IgnSysItem( item );
        }

        /// <summary>
        /// Web-item action chosen by SType: ignored items are un-ignored, isolated items are
        /// restored, and SType 0 items are fixed. The literal 0 converts implicitly to the enum.
        /// Any other SType, such as Safety, does nothing.
        /// </summary>
        private void btnFix3_Click( object sender, RoutedEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            if ( item.SType == ScanType.Ignore ) {
                ( this.DataContext as MainViewModel ).ResetWebIgnItem( item );
            } else if ( item.SType == ScanType.Insulate ) {
                ( this.DataContext as MainViewModel ).ResetWebInsulateItem( item );
            } else if ( item.SType == 0 ) {
                ( this.DataContext as MainViewModel ).FixWebItem( item );
            }
        }

        /// <summary>
        /// Isolated items are deleted one by one after confirmation, because the backup cannot be
        /// recovered afterward. Every other item is added to the web ignore list.
        /// </summary>
        private void btnIgn3_Click( object sender, RoutedEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            if ( item.SType == ScanType.Insulate ) {
                // As in btnIgn_Click, only Cancel aborts. Any other result goes on to
                // DeleteInsulateItem.
                if ( (RenteVan.Mvvm.MessageBox.Show( "确定要删除该备份项吗？删除后不可恢复，请谨慎操作。", MessageBoxButton.OKCancel, "", "" )) == MessageBoxResult.Cancel ) return;

                ( this.DataContext as MainViewModel ).DeleteInsulateItem( item );
            } else {
                ( this.DataContext as MainViewModel ).IgnWebItem( item );
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one passes the button's Tag straight to ShowDetailInfo
        /// without checking its type or testing for null. The sender is cast to Button rather than
        /// FrameworkElement.
        /// </summary>
        private void btnDetail_Click( object sender, RoutedEventArgs e ) {
            ( this.DataContext as MainViewModel ).ShowDetailInfo( ( sender as Button ).Tag );
        }

        /// <summary>
        /// Trust is offered only for Type 2 items. The domain comes from the item's Desc via
        /// PublicResource.GetMatchDomain, and a null or empty match aborts silently with no dialog.
        /// </summary>
        private void btnbtnTrust_Click( object sender, RoutedEventArgs e ) {
            if ( ( sender as FrameworkElement ).Tag == null || !( ( sender as FrameworkElement ).Tag is ScanItem ) ) return;

            ScanItem item = ( ( sender as FrameworkElement ).Tag as ScanItem );

            if ( item.Type != 2 ) return;

            string domain = PublicResource.GetMatchDomain( item.Desc );

            if ( string.IsNullOrEmpty( domain ) ) return;

            // The confirmation text names the extracted domain, so the user sees exactly what will
            // be added before AddTrustDomain runs.
            string str = "确定要将域名 " + domain + " 加入信任列表吗？";
            if ( (RenteVan.Mvvm.MessageBox.Show( str, MessageBoxButton.OKCancel, "", "" )) == MessageBoxResult.Cancel ) return;

            ( this.DataContext as MainViewModel ).AddTrustDomain( domain );
        }

        /// <summary>
        /// The element's Tag is converted to a string and passed to LoadingMore. The Tag must be
        /// non-null here, since ToString is called on it directly.
        /// </summary>
        private void panelMore_MouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {
            ( this.DataContext as MainViewModel ).LoadingMore( ( sender as FrameworkElement ).Tag.ToString() );
        }
        #endregion
    }
}
