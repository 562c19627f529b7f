/*
 * Drives a WPF home-page panel that shows the current scan stage and a hover tooltip for
 * installing, removing or re-adapting server plugins. The constructor wires the tooltip and button
 * handlers and subscribes to the main view model's scan-state event. That event's handler marshals
 * to the Dispatcher and shows exactly one of five scan panels. Hovering a plugin image fills the
 * shared tooltip and stamps btnFilter with a kind tag and a ServerFilterViewModel, which
 * btnFilter_Click later reads to choose the install or uninstall call. Leaving an image or the
 * tooltip starts a 100 ms hide timer, and entering the tooltip or clicking either tooltip button
 * cancels it, so the pointer can cross from image to tooltip; every long operation sits between
 * ShowMaskExt and RemoveMask, with follow-up steps chained in callbacks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RenteVan.HomePage;
using RenteVan.HomePage.ViewModel;
using RenteVan.Mvvm;
using System.Timers;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.HomePage
{
    public partial class Page_S0 : UserControl
    {
        /// <summary>
        /// Pending hide timer, or null when none is pending. OpenTimer replaces it and CloseTimer
        /// disposes and clears it, so at most one hide is outstanding at a time.
        /// </summary>
        Timer tmp_timer;
        /// <summary>
        /// View model fetched from ViewModelFactory in the constructor. Only the scan-state handler
        /// uses it; the click handlers read this.DataContext instead.
        /// </summary>
        MainViewModel tmp_vm;
        public Page_S0()
        {
            InitializeComponent();

            // Entering and leaving the tooltip border cancel or restart the hide timer. These
            // handlers are attached before the view-model lookup, so they work even when the
            // lookup below returns early.
            this.borderTooltip.MouseEnter += new MouseEventHandler(borderTooltip_MouseEnter);
            this.borderTooltip.MouseLeave += new MouseEventHandler(borderTooltip_MouseLeave);
            this.btnFilter.Click += new RoutedEventHandler(btnFilter_Click);
            this.btnNginxReload.Click += new RoutedEventHandler(btnNginxReload_Click);
            // The "as" cast yields null when the factory result is not a MainViewModel. The
            // constructor then stops, and this control never updates its scan panels.
            tmp_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            if (tmp_vm == null)
            {
                return;
            }

            // Removing before adding keeps this instance's handler from being attached twice if it
            // was already subscribed. Removing a handler that is not attached does nothing.
            tmp_vm.OnScanStateChange -= tmp_vm_OnScanStateChange;
            tmp_vm.OnScanStateChange += tmp_vm_OnScanStateChange;
        }


        #region --事件处理--
        /// <summary>
        /// Maps DynamicInfo.ScanSorce, compared as an int against ScanScoreStepE members, to one
        /// visible panel out of panelScan0 through panelScan4. btnScanBegin is disabled in the
        /// error and directory states and enabled in all others.
        /// </summary>
        void tmp_vm_OnScanStateChange(object sender, EventArgs e)
        {
            // The null check runs on the thread that raised the event; returning here leaves the
            // panels exactly as they were.
            if (tmp_vm.DynamicInfo == null)
            {
                return;
            }
            // BeginInvoke queues the update onto this control's Dispatcher, so the event can be
            // raised from any thread without touching controls off the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (tmp_vm.DynamicInfo.ScanSorce == (int)ScanScoreStepE.ScanStepError)
                {
                    //扫描异常，显示第五种状态，扫描异常，提示按钮可重复扫描
                    panelScan0.Visibility = System.Windows.Visibility.Collapsed;
                    panelScan1.Visibility = System.Windows.Visibility.Collapsed;
                    panelScan2.Visibility = System.Windows.Visibility.Collapsed;
                    panelScan3.Visibility = System.Windows.Visibility.Collapsed;
                    panelScan4.Visibility = System.Windows.Visibility.Visible;

                    // In the error state panelScan4 is the only visible panel and the start button
                    // is disabled.
                    this.btnScanBegin.IsEnabled = false;
                }
                else if (tmp_vm.DynamicInfo.ScanSorce == (int)ScanScoreStepE.Dir)
                {
                    //正在做目录权限扫描
                    panelScan0.Visibility = System.Windows.Visibility.Visible;
                    panelScan1.Visibility = System.Windows.Visibility.Collapsed;
                    panelScan2.Visibility = System.Windows.Visibility.Collapsed;
                    panelScan3.Visibility = System.Windows.Visibility.Collapsed;
                    panelScan4.Visibility = System.Windows.Visibility.Collapsed;

                    this.btnScanBegin.IsEnabled = false;
                }
                else
                {
                    //说明是扫描状态为正常 或者 正处于扫描状态
                    this.btnScanBegin.IsEnabled = true;

                    //显示状态
                    if (tmp_vm.DynamicInfo.ScanSorce == (int)ScanScoreStepE.File)
                    {
                        //正在进行文件扫描
                        panelScan0.Visibility = System.Windows.Visibility.Collapsed;
                        // Example: when ScanSorce equals (int)ScanScoreStepE.File, only panelScan1
                        // shows, and btnScanBegin stays enabled from the assignment just above.
                        panelScan1.Visibility = System.Windows.Visibility.Visible;
                        panelScan2.Visibility = System.Windows.Visibility.Collapsed;
                        panelScan3.Visibility = System.Windows.Visibility.Collapsed;
                        panelScan4.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (tmp_vm.DynamicInfo.ScanSorce == (int)ScanScoreStepE.UpLoad)
                    {
                        //正在进行webshell检测扫描
                        panelScan0.Visibility = System.Windows.Visibility.Collapsed;
                        panelScan1.Visibility = System.Windows.Visibility.Collapsed;
                        panelScan2.Visibility = System.Windows.Visibility.Visible;
                        panelScan3.Visibility = System.Windows.Visibility.Collapsed;
                        panelScan4.Visibility = System.Windows.Visibility.Collapsed;

                    }
                    else
                    {
                        //分数不为负，需要正常显示的
                        this.panelScan0.Visibility = System.Windows.Visibility.Collapsed;
                        this.panelScan1.Visibility = System.Windows.Visibility.Collapsed;
                        this.panelScan2.Visibility = System.Windows.Visibility.Collapsed;
                        // Any value other than ScanStepError, Dir, File or UpLoad lands here and
                        // shows panelScan3. A new enum member therefore falls into this panel
                        // unless it gets its own branch.
                        this.panelScan3.Visibility = System.Windows.Visibility.Visible;
                        this.panelScan4.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }));
        }

        #region --插件相关控制事件处理--
        /// <summary>
        /// Runs the install or uninstall for the plugin kind in btnFilter.Tag, using the
        /// ServerFilterViewModel that Image_MouseEnter placed in the button's DataContext. Tags
        /// "1", "2", "3" and "5" share one chain: mask, act, unmask, then on success offer a
        /// restart and run the matching Reset call under a new mask. Tag "4" only removes the mask.
        /// </summary>
        void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // The tooltip is hidden immediately rather than through the timer, so it is gone
            // before the mask or any dialog appears.
            CloseTimer();
            this.borderTooltip.Visibility = System.Windows.Visibility.Collapsed;
            // Each guard returns silently, leaving the tooltip hidden and nothing started. The Tag
            // and DataContext come from Image_MouseEnter; without them a click does nothing.
            if ((sender as FrameworkElement).Tag == null)
            {
                return;
            }

            if ((sender as FrameworkElement).DataContext == null)
            {
                return;
            }

            if ((!((sender as FrameworkElement).DataContext is ServerFilterViewModel)))
            {
                return;
            }

            // Masking goes through the page's DataContext, not tmp_vm. If the page is not bound to
            // a MainViewModel, the click is ignored.
            MainViewModel tmp_main_vm = this.DataContext as MainViewModel;
            if (tmp_main_vm == null)
            {
                return;
            }

            // The Tag is compared as a string, so it must match the "1" to "5" strings that
            // Image_MouseEnter stores. Any other value falls through every branch and does
            // nothing.
            string tmp_tag = (sender as FrameworkElement).Tag.ToString();
            ServerFilterViewModel tmp_server_filter = (sender as FrameworkElement).DataContext as ServerFilterViewModel;
            if (tmp_tag == "1")
            {
                //IIS安装卸载处理
                if (!tmp_server_filter.IsIISFilter.Value)
                {
                    //安装
                    tmp_main_vm.ShowMaskExt("正在安装IIS插件...");
                    // The callback removes the mask before checking the outcome, so the mask
                    // clears on failure too. A false Result ends the chain. Cancel at the prompt
                    // skips the restart, and OK runs ResetIIS under a fresh mask.
                    tmp_server_filter.InstallIIS((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                        if (!tmp_flag.Result)
                        {
                            return;
                        }

                        if (MessageBox.Show("IIS插件安装完成，需要重启IIS后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        tmp_main_vm.ShowMaskExt("正在重启IIS...");
                        // The restart result is not inspected; the mask is removed whatever it
                        // reports.
                        tmp_server_filter.ResetIIS((JResult tmp_flag_2) =>
                        {
                            tmp_main_vm.RemoveMask();
                        });
                    });
                }
                else if (tmp_server_filter.IsIISFilter.Value)
                {
                    //卸载
                    tmp_main_vm.ShowMaskExt("正在卸载IIS插件...");
                    // Same chain as the install path, started by UnInstallIIS, because IsIISFilter
                    // reports the plugin as present.
                    tmp_server_filter.UnInstallIIS((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                        if (!tmp_flag.Result)
                        {
                            return;
                        }

                        if (MessageBox.Show("IIS插件卸载完成，需要重启IIS后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        tmp_main_vm.ShowMaskExt("正在重启IIS...");
                        tmp_server_filter.ResetIIS((JResult tmp_flag_2) =>
                        {
                            tmp_main_vm.RemoveMask();
                        });
                    });
                }
            }
            else if (tmp_tag == "2")
            {
                //Apache安装处理
                if (!tmp_server_filter.IsApacheFilter.Value)
                {
                    //安装
                    tmp_main_vm.ShowMaskExt("正在安装Apache插件...");
                    // Tag "2" repeats the chain with InstallApache and ResetApache, choosing
                    // between install and uninstall by IsApacheFilter.
                    tmp_server_filter.InstallApache((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                        if (!tmp_flag.Result)
                        {
                            return;
                        }

                        if (MessageBox.Show("Apache插件安装完成，需要重启Apache后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        tmp_main_vm.ShowMaskExt("正在重启Apache...");
                        tmp_server_filter.ResetApache((JResult tmp_flag_2) =>
                        {
                            tmp_main_vm.RemoveMask();
                        });
                    });
                }
                else if (tmp_server_filter.IsApacheFilter.Value)
                {
                    //卸载
                    tmp_main_vm.ShowMaskExt("正在卸载Apache插件...");
                    // The uninstall path for tag "2" offers the same restart through ResetApache
                    // after a successful removal.
                    tmp_server_filter.UnInstallApache((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                        if (!tmp_flag.Result)
                        {
                            return;
                        }

                        if (MessageBox.Show("Apache插件卸载完成，需要重启Apache后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        tmp_main_vm.ShowMaskExt("正在重启Apache...");
                        tmp_server_filter.ResetApache((JResult tmp_flag_2) =>
                        {
                            tmp_main_vm.RemoveMask();
                        });
                    });
                }
            }
            else if (tmp_tag == "3")
            {

                //Nginx安装处理
                if (!tmp_server_filter.IsNginxFilter.Value)
                {
                    //安装
                    tmp_main_vm.ShowMaskExt("正在安装Nginx插件...");
                    // Tag "3" runs the chain with InstallNginx and ResetNginx.
                    // btnNginxReload_Click reuses the same install-then-restart sequence.
                    tmp_server_filter.InstallNginx((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                        if (!tmp_flag.Result)
                        {
                            return;
                        }

                        if (MessageBox.Show("Nginx插件安装完成，需要重启Nginx后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        tmp_main_vm.ShowMaskExt("正在重启Nginx...");
                        tmp_server_filter.ResetNginx((JResult tmp_flag_2) =>
                        {
                            tmp_main_vm.RemoveMask();
                        });
                    });
                }
                else if (tmp_server_filter.IsNginxFilter.Value)
                {
                    //卸载
                    tmp_main_vm.ShowMaskExt("正在卸载Nginx插件...");
                    // The uninstall path for tag "3" ends in ResetNginx only when the removal
                    // reports success and the user chooses OK.
                    tmp_server_filter.UnInstallNginx((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                        if (!tmp_flag.Result)
                        {
                            return;
                        }

                        if (MessageBox.Show("Nginx插件卸载完成，需要重启Nginx后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        tmp_main_vm.ShowMaskExt("正在重启Nginx...");
                        tmp_server_filter.ResetNginx((JResult tmp_flag_2) =>
                        {
                            tmp_main_vm.RemoveMask();
                        });
                    });
                }
            }
            else if (tmp_tag == "4")
            {
                //其他插件处理
                if (!tmp_server_filter.IsOtherFilter.Value)
                {
                    //安装
                    tmp_main_vm.ShowMaskExt("正在安装" + tmp_server_filter.OtherName + "插件...");
                    // Tag "4" has no restart step. The mask text is built from OtherName, and the
                    // mask is removed as soon as the callback runs, whatever its Result.
                    tmp_server_filter.InstallOther((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                    });
                }
                else if (tmp_server_filter.IsOtherFilter.Value)
                {
                    //卸载
                    tmp_main_vm.ShowMaskExt("正在卸载" + tmp_server_filter.OtherName + "插件...");
                    tmp_server_filter.UnInstallOther((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                    });
                }
            }
            else if (tmp_tag == "5")
            {
                //Tengine安装处理
                if (!tmp_server_filter.IsTengineFilter.Value)
                {
                    //安装
                    tmp_main_vm.ShowMaskExt("正在安装Tengine插件...");
                    // Tag "5" repeats the chain with InstallTengine and ResetTengine, choosing the
                    // branch by IsTengineFilter.
                    tmp_server_filter.InstallTengine((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                        if (!tmp_flag.Result)
                        {
                            return;
                        }

                        if (MessageBox.Show("Tengine插件安装完成，需要重启Tengine后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        tmp_main_vm.ShowMaskExt("正在重启Tengine...");
                        tmp_server_filter.ResetTengine((JResult tmp_flag_2) =>
                        {
                            tmp_main_vm.RemoveMask();
                        });
                    });
                }
                else if (tmp_server_filter.IsTengineFilter.Value)
                {
                    //卸载
                    tmp_main_vm.ShowMaskExt("正在卸载Tengine插件...");
                    // The uninstall path for tag "5" follows the same remove, confirm, restart
                    // sequence as the other server kinds.
                    tmp_server_filter.UnInstallTengine((JResult tmp_flag) =>
                    {
                        tmp_main_vm.RemoveMask();
                        if (!tmp_flag.Result)
                        {
                            return;
                        }

                        if (MessageBox.Show("Tengine插件卸载完成，需要重启Tengine后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        tmp_main_vm.ShowMaskExt("正在重启Tengine...");
                        tmp_server_filter.ResetTengine((JResult tmp_flag_2) =>
                        {
                            tmp_main_vm.RemoveMask();
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Re-adapts the plugin for the kind shown with tag "3", then optionally reinstalls and
        /// restarts. It reads its ServerFilterViewModel from its own DataContext, which
        /// Image_MouseEnter sets only in the tag "3" case.
        /// </summary>
        void btnNginxReload_Click(object sender, RoutedEventArgs e)
        {
            CloseTimer();
            this.borderTooltip.Visibility = System.Windows.Visibility.Collapsed;
            if ((sender as FrameworkElement).DataContext == null)
            {
                return;
            }

            if ((!((sender as FrameworkElement).DataContext is ServerFilterViewModel)))
            {
                return;
            }

            MainViewModel tmp_main_vm = this.DataContext as MainViewModel;
            if (tmp_main_vm == null)
            {
                return;
            }

            ServerFilterViewModel tmp_server_filter = (sender as FrameworkElement).DataContext as ServerFilterViewModel;

            // Unlike btnFilter_Click, these dialogs pass the window from
            // PublicResource.GetBaseWindow as their owner. Cancel here stops before any mask is
            // shown.
            if (MessageBox.Show(PublicResource.GetBaseWindow(this), "您确定要重新适配Nginx版本吗？\r\n该功能仅建议在Nginx版本升级后使用.", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
            {
                return;
            }

            tmp_main_vm.ShowMaskExt("正在适配Nginx...");
            // Three-step chain: ReloadNginxPlugin, then InstallNginx, then ResetNginx. Each later
            // step runs only after the previous Result is true and the user picks OK, and each
            // callback removes its mask first.
            tmp_server_filter.ReloadNginxPlugin((JResult tmp_flag) =>
            {
                tmp_main_vm.RemoveMask();
                if (!tmp_flag.Result)
                {
                    return;
                }

                if (MessageBox.Show(PublicResource.GetBaseWindow(this), "Nginx适配完成，需要重新安装Nginx插件，是否立即安装？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                {
                    return;
                }

                tmp_main_vm.ShowMaskExt("正在重启Nginx...");
                // Reinstalls through the same InstallNginx call as the tag "3" path of
                // btnFilter_Click.
                tmp_server_filter.InstallNginx((JResult tmp_flag_2) =>
                {
                    tmp_main_vm.RemoveMask();
                    if (!tmp_flag_2.Result)
                    {
                        return;
                    }

                    if (MessageBox.Show(PublicResource.GetBaseWindow(this), "Nginx插件安装完成，需要重启Nginx后生效，是否立即重启？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    tmp_main_vm.ShowMaskExt("正在重启Nginx...");
                    // The final restart's result is ignored; only the mask is cleared.
                    tmp_server_filter.ResetNginx((JResult tmp_flag_3) =>
                    {
                        tmp_main_vm.RemoveMask();
                    });
                });
            });
        }
        #endregion


        #region --Tooltip相关--
        /// <summary>
        /// Leaving the tooltip starts the 100 ms countdown; returning to it before the timer fires
        /// cancels the hide.
        /// </summary>
        void borderTooltip_MouseLeave(object sender, MouseEventArgs e)
        {
            OpenTimer();
        }

        /// <summary>
        /// Entering cancels any pending hide and forces the tooltip visible, in case a queued hide
        /// had already collapsed it.
        /// </summary>
        void borderTooltip_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseTimer();
            this.borderTooltip.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Fills the shared tooltip for the hovered plugin image. The kind string comes from the
        /// image's own Tag and the ServerFilterViewModel from its parent's Tag, so both must be set
        /// for the tooltip to update.
        /// </summary>
        void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseTimer();

            // With no parent, or a parent whose Tag is not a ServerFilterViewModel, the method
            // returns after cancelling the timer; the tooltip keeps whatever state it had.
            if ((sender as FrameworkElement).Parent == null)
            {
                return;
            }

            ServerFilterViewModel tmp_server_filter = ((sender as FrameworkElement).Parent as FrameworkElement).Tag as ServerFilterViewModel;
            if (tmp_server_filter == null)
            {
                return;
            }

            // The position is taken relative to LayoutRoot because the tooltip is placed by its
            // Margin inside that element's coordinate space.
            Point tmp_point = e.GetPosition(this.LayoutRoot);
            // An unknown tag hits default, which leaves the text and buttons from the previous
            // hover but still moves and shows the tooltip.
            switch ((sender as FrameworkElement).Tag.ToString())
            {
                case "1":
                    this.txtTooltip.Text = string.Format("IIS插件{0}", tmp_server_filter.IsIISFilter.Value ? "已安装" : "未安装");

                    this.btnFilter.DataContext = tmp_server_filter;
                    this.btnFilter.Content = tmp_server_filter.IsIISFilter.Value ? "卸载" : "安装";
                    this.btnFilter.Tag = "1";

                    // The reload button is collapsed in every case except "3", so it does not
                    // linger from an earlier hover over that image.
                    this.btnNginxReload.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case "2":
                    this.txtTooltip.Text = string.Format("Apache插件{0}", tmp_server_filter.IsApacheFilter.Value ? "已安装" : "未安装");

                    this.btnFilter.DataContext = tmp_server_filter;
                    this.btnFilter.Content = tmp_server_filter.IsApacheFilter.Value ? "卸载" : "安装";
                    this.btnFilter.Tag = "2";

                    this.btnNginxReload.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case "3":
                    this.txtTooltip.Text = string.Format("Nginx插件{0}", tmp_server_filter.IsNginxFilter.Value ? "已安装" : "未安装");

                    this.btnFilter.DataContext = tmp_server_filter;
                    this.btnFilter.Content = tmp_server_filter.IsNginxFilter.Value ? "卸载" : "安装";
                    this.btnFilter.Tag = "3";

                    // The reload button gets its own DataContext because btnNginxReload_Click
                    // reads the view model from its sender, not from btnFilter.
                    this.btnNginxReload.DataContext = tmp_server_filter;
                    this.btnNginxReload.Visibility = System.Windows.Visibility.Visible;

                    break;

                case "4":
                    this.txtTooltip.Text = string.Format("其他插件{0}", tmp_server_filter.IsOtherFilter.Value ? "已安装" : "未安装");

                    this.btnFilter.DataContext = tmp_server_filter;
                    this.btnFilter.Content = tmp_server_filter.IsOtherFilter.Value ? "卸载" : "安装";
                    this.btnFilter.Tag = "4";

                    this.btnNginxReload.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case "5":
                    this.txtTooltip.Text = string.Format("Tengine插件{0}", tmp_server_filter.IsTengineFilter.Value ? "已安装" : "未安装");

                    this.btnFilter.DataContext = tmp_server_filter;
                    this.btnFilter.Content = tmp_server_filter.IsTengineFilter.Value ? "卸载" : "安装";
                    this.btnFilter.Tag = "5";

                    this.btnNginxReload.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                default:
                    break;
            }
            // Example: a pointer at (120, 40) in LayoutRoot gives a margin of left 122 and top 41,
            // placing the tooltip just right of and below the pointer.
            this.borderTooltip.Margin = new Thickness(tmp_point.X + 2, tmp_point.Y + 1, 0, 0);

            this.borderTooltip.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Leaving the image starts the hide timer. Moving onto the tooltip within 100 ms cancels
        /// it through borderTooltip_MouseEnter.
        /// </summary>
        void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            OpenTimer();
        }
        #endregion

        /// <summary>
        /// Stops and disposes the pending timer and clears the field. When no timer is pending it
        /// returns at once, so calling it again does nothing.
        /// </summary>
        private void CloseTimer()
        {
            if (tmp_timer == null)
            {
                return;
            }
            // Clearing the field makes the identity check in the queued callback fail for this
            // timer, so a tick that was already queued before closing hides nothing.
            lock (tmp_timer)
            {
                tmp_timer.Enabled = false;
                tmp_timer.Stop();
                tmp_timer.Close();
                tmp_timer.Dispose();
                tmp_timer = null;
            }
        }

        /// <summary>
        /// Restarts the countdown. Any existing timer is discarded first, so repeated mouse-leaves
        /// restart the full 100 ms instead of stacking timers.
        /// </summary>
        private void OpenTimer()
        {
            if (tmp_timer != null)
            {
                CloseTimer();
            }
            tmp_timer = new Timer();
            // The interval is in milliseconds; 100 ms is the time the pointer has to move from an
            // image onto the tooltip before it hides.
            tmp_timer.Interval = 100;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the visibility change
            // is queued to the Dispatcher; there the timer closes itself unless it was already
            // replaced or closed, so the hide fires once.
            tmp_timer.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs eventArgs) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Example: leaving an image starts timer A, entering the tooltip closes A,
                        // and leaving the tooltip starts B. A tick from A that was queued earlier
                        // now sees tmp_timer is B and returns, so B alone decides the hide.
                        if (!object.ReferenceEquals(tmp_timer, sender))
                        {
                            return;
                        }
                        this.borderTooltip.Visibility = System.Windows.Visibility.Collapsed;
                        CloseTimer();
                    }));
                });
            // Start is called only after the Elapsed handler is attached, so the first tick is not
            // raised without a handler.
            tmp_timer.Start();
        }
    }
}
