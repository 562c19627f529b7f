 /*
  * Gives a borderless window its chrome from the application resource "BaseWindowControlTemplate"
  * and drives named parts of that template (title bar, icon, title text, buttons, menu popup)
  * through ordinary properties. Each display property keeps its value in a field and applies it to
  * the part only if the part can already be found. The Loaded handler assigns every field again so
  * earlier settings reach the template, then wires the buttons to virtual hooks that subclasses
  * override. A Windows Forms tray icon with a context menu and a 300 ms icon-alternating timer
  * signals alerts. BaseClose removes the tray icon and timer, calls PublicResource.ReleaseMutex,
  * optionally plays a shrink-and-fade storyboard, then kills the process from a background worker.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Timers;
using IO = System.IO;
using System.Windows.Media.Effects;

namespace RenteVan.Mvvm
{
    public class BaseWindow : Window
    {
        /// <summary>
        /// Holds the dialog result apart from Window.DialogResult; MvvmModelDlg reads and writes it
        /// through its own DialogResult property and copies it to the real Window.DialogResult
        /// during its final close.
        /// </summary>
        public bool? DialogResultEx { get; set; }

        /// <summary>
        /// Reaches Window.Title, which the Title property below hides; that Title only writes the
        /// template's title TextBlock, so use this one to set the window's own title.
        /// </summary>
        public string BaseTitle
        {
            get { return base.Title; }
            set { base.Title = value; }
        }

        /// <summary>
        /// 以下是Window覆盖实现部分定义
        /// </summary>
        new public Double Width
        {
            get { return base.Width; }
            // Setting the width also sets MinWidth and MaxWidth to the same value, so the user
            // cannot resize it; for example Width = 400 pins both limits at 400.
            set
            {
                base.Width = value;
                this.MinWidth = base.Width;
                this.MaxWidth = base.Width;
            }
        }

        new public Double Height
        {
            get { return base.Height; }
            set
            {
                // Same pinning as Width, for the vertical axis: Height, MinHeight and MaxHeight
                // end up equal.
                base.Height = value;
                this.MinHeight = base.Height;
                this.MaxHeight = base.Height;
            }
        }

        /// <summary>
        /// Stays null until SetNotifyIcon creates it, and stays null when MainWindowType is 0;
        /// StartNotifyFlicker, ResetNotifyText and StopNotifyFlicker use it without a null check,
        /// so they need it to exist.
        /// </summary>
        protected System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// 以下是模板相关属性定义
        /// </summary>
        /// 
        protected ControlTemplate Templete
        {
            get
            {
                // Fetched from application resources on every access; FindName(name, this) on it
                // finds the part instance inside this window's applied template, so lookups made
                // before the template is applied come back null.
                return Application.Current.Resources["BaseWindowControlTemplate"] as ControlTemplate;
            }
        }


        #region 相关属性

        /// <summary>
        /// Defaults: title area, icon and minimize button shown, the rest hidden; InitializeEvent
        /// pushes these values into the template on Loaded.
        /// </summary>
        private Boolean showTitleArea = true;
        public Boolean ShowTitleArea
        {
            get
            {
                return showTitleArea;
            }

            set
            {
                showTitleArea = value;
                // A cast of null to FrameworkElement is still null, so before the template exists
                // only the field is stored and the null check skips the part.
                FrameworkElement borderTitle = (FrameworkElement)Templete.FindName("borderTitle", this);
                if (borderTitle != null)
                {
                    borderTitle.Visibility = (value == true ? Visibility.Visible : Visibility.Collapsed);
                }
            }
        }

        private Boolean showTitleICO = true;
        public Boolean ShowTitleICO
        {
            get
            {
                return showTitleICO;
            }

            set
            {
                showTitleICO = value;

                FrameworkElement imgTitle = (FrameworkElement)Templete.FindName("imgTitle", this);
                if (imgTitle == null)
                {
                    return;
                }
                imgTitle.Visibility = (value == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        private Boolean showBtnBox = false;
        public Boolean ShowBtnBox
        {
            get
            {
                return showBtnBox;
            }

            set
            {
                showBtnBox = value;
                FrameworkElement btnBox = (FrameworkElement)Templete.FindName("btnBox", this);
                if (btnBox == null)
                {
                    return;
                }
                btnBox.Visibility = (value == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        /// <summary>
        /// Returns the live template part, or null while the template has not been applied.
        /// </summary>
        public FrameworkElement BtnBox
        {
            get
            {
                return (FrameworkElement)Templete.FindName("btnBox", this);
            }
        }

        private Boolean showBtnBack;
        public Boolean ShowBtnBack
        {
            get
            {
                return showBtnBack;
            }

            set
            {
                showBtnBack = value;
                FrameworkElement btnBack = (FrameworkElement)Templete.FindName("btnBack", this);
                if (btnBack == null)
                {
                    return;
                }

                // The OEM switch overrides the requested value: with ShowReback off the back
                // button stays collapsed even when ShowBtnBack is true.
                if (!PublicResource.JClientOEM.ShowReback)
                {
                    btnBack.Visibility = Visibility.Collapsed;
                    return;
                }

                btnBack.Visibility = (value == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        private Boolean showMeun = false;
        public Boolean ShowMeun
        {
            get
            {
                return showMeun;
            }

            set
            {
                showMeun = value;
                FrameworkElement btnMeun = (FrameworkElement)Templete.FindName("btnMeun", this);
                if (btnMeun == null)
                {
                    return;
                }
                btnMeun.Visibility = (value == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        private Boolean showSkin = false;
        public Boolean ShowSkin
        {
            get
            {
                return showSkin;
            }

            set
            {
                showSkin = value;
                FrameworkElement btnSkin = (FrameworkElement)Templete.FindName("btnSkin", this);
                if (btnSkin == null)
                {
                    return;
                }
                btnSkin.Visibility = (value == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Defaults to transparent; the setter applies it to the template part "gridContent", and
        /// only if that part is a Border, because the as-cast yields null for any other type.
        /// </summary>
        private System.Windows.Media.Brush contentBackground = new SolidColorBrush(Colors.Transparent);
        public System.Windows.Media.Brush ContentBackground
        {
            get
            {
                return contentBackground;
            }

            set
            {
                contentBackground = value;
                Border bder = Templete.FindName("gridContent", this) as Border;
                if (bder != null)
                {
                    bder.Background = contentBackground;
                }
            }
        }

        public FrameworkElement BtnMeun
        {
            get
            {
                return (FrameworkElement)Templete.FindName("btnMeun", this);
            }
        }

        private Boolean showBtnMin = true;
        public Boolean ShowBtnMin
        {
            get
            {
                return showBtnMin;
            }
            set
            {
                showBtnMin = value;
                // This part is cast to Button rather than FrameworkElement, so the template's
                // "btnMin" must be a Button.
                Button btnMin = (Button)Templete.FindName("btnMin", this);
                if (btnMin == null)
                {
                    return;
                }
                btnMin.Visibility = (value == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// No icon image is shipped, so none is set here; InitializeEvent sets
        /// PublicResource.DefaultTitleICO on Loaded.
        /// </summary>
        private ImageSource titleICO = null;
        public ImageSource TitleICO
        {
            get
            {
                return titleICO;
            }
            set
            {
                titleICO = value;
                // Cast to Image, so "imgTitle" must be an Image for the icon to be set.
                Image imgTitle = (Image)Templete.FindName("imgTitle", this);
                if (imgTitle == null)
                {
                    return;
                }
                imgTitle.Source = value as  System.Windows.Media.ImageSource;
            }
        }

        private String title = "";
        /// <summary>
        /// Hides Window.Title: the text only goes into the template's "txtTitle" TextBlock and the
        /// window's own title is left as it was.
        /// </summary>
        public String Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                TextBlock txtTitle = (TextBlock)Templete.FindName("txtTitle", this);
                if (txtTitle == null)
                {
                    return;
                }
                txtTitle.Text = value;
            }
        }
        #endregion
        #region Constructors
        public BaseWindow()
        {
            // The style is a dynamic resource reference, looked up by key in the resource tree, so
            // the window restyles if "BaseWindowStyle" is replaced.
            SetResourceReference(StyleProperty, "BaseWindowStyle");
            // Part wiring waits for Loaded, by which point the style's template has been applied
            // and the named parts can be found.
            this.Loaded += (d, e) =>
            {
                InitializeEvent();
            };
        }

        private void InitializeEvent()
        {
            // Each setter runs again with its stored field, so values assigned before the template
            // existed now reach their parts.
            ShowTitleArea = showTitleArea;
            ShowTitleICO = showTitleICO;
            ShowSkin = showSkin;
            ShowBtnBox = showBtnBox;
            ShowBtnBack = showBtnBack;
            ShowMeun = showMeun;
            ShowBtnMin = showBtnMin;

            // The icon and title text are reset on every Loaded, so a title set before loading is
            // cleared; Loaded handlers added later, such as the one in MvvmModelDlg, run after
            // this and can set them again.
            TitleICO = PublicResource.DefaultTitleICO;
            Title = string.Empty;
            // Assigning the laid-out size runs the hiding setters, which pin the Min and Max
            // limits (Width is NaN for a SizeToContent dialog).
            Width = ActualWidth;
            Height = ActualHeight;

            // These lookups are used without null checks, so the template must define btnBox,
            // btnBack, btnSkin, btnMeun and btnMin and btnClose as Buttons, lstMeun as a ListBox
            // and popMeun as a Popup.
            Button btnBox = (Button)Templete.FindName("btnBox", this);
            btnBox.Click += (ws, we) =>
            {
                ShowToolBox();
            };
            Button btnBack = (Button)Templete.FindName("btnBack", this);
            btnBack.Click += (d, e) =>
            {
                ShowFeedback();
            };
            if (!PublicResource.JClientOEM.ShowReback)
            {
                btnBack.Visibility = Visibility.Collapsed;
            }

            Button btnSkin = (Button)Templete.FindName("btnSkin", this);
            btnSkin.Click += (d, e) =>
            {
                ChangeSkin();
            };

            System.Windows.Controls.Primitives.Popup popMeun = (System.Windows.Controls.Primitives.Popup)Templete.FindName("popMeun", this);
            ListBox lstMeun = (ListBox)Templete.FindName("lstMeun", this);

            Button btnMeun = (Button)Templete.FindName("btnMeun", this);
            btnMeun.Click += (ws, we) =>
            {
                // Entries are removed from the ListBox itself, so once an OEM switch has removed
                // one it stays gone on later clicks.
                if (!PublicResource.JClientOEM.IsAboutShow)
                {
                    RemoveItemByTag(lstMeun, "2");
                }
                if (!PublicResource.JClientOEM.ShowHelpCenter && lstMeun.Items.Count > 0)
                {
                    RemoveItemByTag(lstMeun, "1");
                }

                // With one entry left the popup is skipped and ShowSetting runs directly, whatever
                // that entry is; for example, when both the about and help entries were removed
                // and a single item remains.
                if (lstMeun.Items.Count == 1)
                {
                    ShowSetting();
                    return;
                }

                popMeun.IsOpen = true;
                // Clearing the selection lets the same entry raise SelectionChanged again the next
                // time it is picked.
                lstMeun.SelectedItem = null;
            };
            lstMeun.SelectionChanged += (ws, we) =>
            {
                // Clearing the selection above raises SelectionChanged with no item, which this
                // check ignores.
                if ((lstMeun.SelectedItem as ListBoxItem) == null)
                {
                    return;
                }

                // Tag "0" opens settings, "1" help, "2" about; any other tag does nothing. Each
                // item must be a ListBoxItem with a non-null Tag for ToString to succeed.
                switch ((lstMeun.SelectedItem as ListBoxItem).Tag.ToString())
                {
                    case "0":
                        ShowSetting();
                        break;
                    case "1":
                        ShowHelp();
                        break;
                    case "2":
                        ShowAbout();
                        break;
                }
            }; 

            Button btnMin = (Button)Templete.FindName("btnMin", this);
            btnMin.Click += (d, e) =>
            {
                this.WindowState = WindowState.Minimized;
            };
            Button btnClose = (Button)Templete.FindName("btnClose", this);
            btnClose.Click += (ws, we) =>
            {
                OnBaseCloseing();
            };
            this.MouseMove += (ws, we) =>            //鼠标捕获 移动无边框窗口
            {
                if (we.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }
                // A null source skips the type check and goes straight to DragMove.
                if (we.OriginalSource != null)
                {
                    // Dragging starts only when the press lands directly on a Grid, Border or
                    // Panel. The check compares exact type names, so derived panels such as
                    // StackPanel do not count, and buttons and text keep their own mouse handling.
                    if (we.OriginalSource.GetType().Name != "Grid" &&         //源组件为GRID 时允许拖动
                        we.OriginalSource.GetType().Name != "Border" &&
                        we.OriginalSource.GetType().Name != "Panel")
                    {
                        return;
                    }
                }
                // DragMove requires the left button to be down, which the first check guarantees.
                this.DragMove();
            };
        }

        /// <summary>
        /// Hooks with empty bodies; subclasses override them to respond to the title-bar buttons
        /// and the tray menu entries.
        /// </summary>
        protected virtual void ShowFeedback()
        {
        }

        protected virtual void ChangeSkin()
        {//更换界面
        }

        public virtual void ShowSetting()
        {
            //设置
        }

        protected virtual void ShowHelp()
        {
            // The only hook with a default action: it opens the OEM help-center URL through
            // PublicResource.OpenBrower.
            PublicResource.OpenBrower(PublicResource.JClientOEM.HelpCenterUrl);
        }

        protected virtual void ShowToolBox()
        {
            //工具箱
        }

        protected virtual void ShowAbout()
        {
            //关于
        }

        #endregion
        #region 窗口状态
        protected override void OnStateChanged(EventArgs e)
        {
            // Any change to Maximized is immediately set back to Normal, keeping the fixed-size
            // window from filling the screen.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
        }
        #endregion


        protected void SetNotifyIcon()
        {
            // With MainWindowType 0 no tray icon is made and notifyIcon stays null. Each other
            // call builds a new icon and menu.
            if (CommonResource.MainWindowType == 0)
            {
                return;
            }

            notifyIcon = new System.Windows.Forms.NotifyIcon();
            // The tooltip is the app title followed by the selected server's IP for type 1, or by
            // the multi-user name for any other nonzero type.
            if (CommonResource.MainWindowType == 1)
            {
                notifyIcon.Text = PublicResource.DefaultTitle + "\r\n" + CommonResource.SelectServer.ip;
            }
            else
            {//服本地锁无需设置IP
                notifyIcon.Text = PublicResource.DefaultTitle + "\r\n" + CommonResource.MultiUser.userName;
            }
            notifyIcon.BalloonTipText = notifyIcon.Text;
            notifyIcon.ShowBalloonTip(2000);
            try
            {
                notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
                // Tag "0" marks the normal executable icon for the flicker timer; it is set only
                // when the icon was read successfully.
                notifyIcon.Tag = "0";
            }
            catch (Exception e)
            {
                FileOperate.ConsoleLog(e);
            }
            notifyIcon.Visible = true;

            // Menu order: main window, settings (left out when SystemVer is "1"), then feedback,
            // help and about according to the OEM switches, and the exit entry last.
            List<System.Windows.Forms.MenuItem> miList = new List<System.Windows.Forms.MenuItem>();
            System.Windows.Forms.MenuItem mi = new System.Windows.Forms.MenuItem("主界面");
            mi.Click += (ws, we) =>
            {
                ShowWindow();
            };
            miList.Add(mi);

            if (PublicResource.SystemVer != "1")
            {
                mi = new System.Windows.Forms.MenuItem("设置");
                mi.Click += (ws, we) =>
                {
                    ShowSetting();
                };
                miList.Add(mi);
            }

            if (PublicResource.JClientOEM.ShowReback)
            {
                mi = new System.Windows.Forms.MenuItem("意见反馈");
                mi.Click += (ws, we) =>
                {
                    ShowFeedback();
                };
                miList.Add(mi);
            }

            if (PublicResource.JClientOEM.ShowHelpCenter)
            {
                mi = new System.Windows.Forms.MenuItem("帮助");
                mi.Click += (ws, we) =>
                {
                    ShowHelp();
                };
                miList.Add(mi);
            }

            if (PublicResource.JClientOEM.IsAboutShow)
            {
                mi = new System.Windows.Forms.MenuItem("关于");
                mi.Click += (ws, we) =>
                {
                    ShowAbout();
                };
                miList.Add(mi);
            }

            mi = new System.Windows.Forms.MenuItem("退出");
            mi.Click += (ws, we) =>
            {
                // Exit asks for confirmation first; Cancel leaves the application running.
                if (MessageBox.Show(this, "您确定要退出" + PublicResource.DefaultTitle + "吗？", MessageBoxButton.OKCancel, "", "") == MessageBoxResult.Cancel)
                {
                    return;
                }
                BaseClose(); //结束进程 
            };
            miList.Add(mi);

            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(miList.ToArray());
            notifyIcon.MouseDoubleClick += (ws, we) =>
            {
                // Only a left-button double-click restores the window, through the overridable
                // OnNotifyMouseDoubleClick.
                if (we.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    OnNotifyMouseDoubleClick();
                }
            };
        }

        private void ShowWindow()
        {
            // Show comes first so a hidden window reappears, then a minimized one is restored, and
            // Activate brings it to the front.
            this.Show();
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            //将程序调整为最上层
            this.Activate();
        }

        protected virtual void OnNotifyMouseDoubleClick()
        {
            ShowWindow();
        }

        //报警闪烁
        protected bool isNotifyFlicker = false;
        protected void StartNotifyFlicker()
        {
            // The flag only records the state; the timer callback never reads it.
            isNotifyFlicker = true;
            notifyIcon.Text = "有新的报警信息";
            notifyIcon.BalloonTipText = notifyIcon.Text;

            // The timer is created once and reused; later calls only re-enable it.
            if (tmp_flicker_notify_timer != null)
            {
                tmp_flicker_notify_timer.Enabled = true;
                return;
            }

            tmp_flicker_notify_timer = new System.Timers.Timer();
            tmp_flicker_notify_timer.Interval = 300;
            // Elapsed runs on a thread-pool thread every 300 ms and steps the icon by Tag: "0"
            // (executable icon) to "1" with AppMessage.ico, "1" to "2" with Application2.ico, "2"
            // back to "1". After a start the sequence is 1, 2, 1, 2 and does not return to the
            // executable icon until StopNotifyFlicker. Any exception is swallowed, so the timer
            // keeps ticking.
            tmp_flicker_notify_timer.Elapsed += (d, e) =>
            {

                try
                {
                    if (notifyIcon.Tag.ToString() == "0")
                    {
                        System.Windows.Resources.StreamResourceInfo info = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AppMessage.ico"));
                        notifyIcon.Icon = new System.Drawing.Icon(info.Stream);
                        notifyIcon.Tag = "1";
                    }
                    else if (notifyIcon.Tag.ToString() == "1")
                    {
                        System.Windows.Resources.StreamResourceInfo info = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Application2.ico"));
                        notifyIcon.Icon = new System.Drawing.Icon(info.Stream);
                        notifyIcon.Tag = "2";
                    }
                    else
                    {
                        System.Windows.Resources.StreamResourceInfo info = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AppMessage.ico"));
                        notifyIcon.Icon = new System.Drawing.Icon(info.Stream);
                        notifyIcon.Tag = "1";
                    }
                }
                catch
                {

                }
            };

            tmp_flicker_notify_timer.Start();
        }

        protected void ResetNotifyText(string msg)
        {
            // Changes the tooltip and balloon text only; the icon and the timer are left alone.
            notifyIcon.Text = msg;
            notifyIcon.BalloonTipText = notifyIcon.Text;
        }

        protected void StopNotifyFlicker()
        {
            isNotifyFlicker = false;
            // Restores the normal text (title plus user name) and the executable icon. Tag "0"
            // makes a later start begin with AppMessage.ico, and the timer is only disabled so it
            // can be reused.
            notifyIcon.Text = PublicResource.DefaultTitle + "\r\n" + CommonResource.MultiUser.userName;
            notifyIcon.BalloonTipText = notifyIcon.Text;
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            notifyIcon.Tag = "0";

            if (tmp_flicker_notify_timer != null)
            {
                tmp_flicker_notify_timer.Enabled = false;
            }
        }

        private void RemoveItemByTag(ListBox tmp_lst_meun, string tag)
        {
            if (tmp_lst_meun == null || tmp_lst_meun.Items.Count == 0)
            {
                return;
            }
            // Walks backwards so RemoveAt does not shift items not yet visited; every item with a
            // matching tag is removed. Items must be ListBoxItem instances, since the as-cast
            // result is dereferenced.
            for (int i = tmp_lst_meun.Items.Count - 1; i >= 0; i--)
            {
                if ((tmp_lst_meun.Items[i] as ListBoxItem).Tag != null && (tmp_lst_meun.Items[i] as ListBoxItem).Tag.ToString() == tag)
                {
                    tmp_lst_meun.Items.RemoveAt(i);
                }
            }
        }

        protected virtual void OnBaseCloseing()
        {
            // Close-button path: with MainWindowType 0 the whole process ends through BaseClose,
            // otherwise only this window closes. MvvmModelDlg overrides this to always just close.
            if (CommonResource.MainWindowType == 0)
            {
                BaseClose(); //结束进程
            }
            else
            {
                Close();
            }
        }

        //关闭窗体
        public void BaseClose()
        {
            //隐藏 Tray Icon
            if (notifyIcon != null)
            {
                // The icon is hidden and then disposed so it does not linger in the notification
                // area.
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }

            //清除Timer
            if (tmp_flicker_notify_timer != null)
            {
                tmp_flicker_notify_timer.Enabled = false;
                tmp_flicker_notify_timer.Close();
                tmp_flicker_notify_timer.Dispose();
                // Cleared so a later StartNotifyFlicker would build a new timer instead of
                // re-enabling the disposed one.
                tmp_flicker_notify_timer = null;
            }

            // The mutex is released before either branch below ends the process.
            PublicResource.ReleaseMutex();

            //关闭主界面
            if (this.Visibility != Visibility.Visible)
            {
                KillApplication();
                return;
            }
            else
            {
                Storyboard storyboardClose = CreateCloseStoryboard(false, null);
                storyboardClose.Completed += (d, e) =>
                    {
                        KillApplication();
                    };
                storyboardClose.Begin();
            }
        }

        private void KillApplication()
        {
            // Hidden first, so the window disappears while the worker does the remaining cleanup.
            this.Hide();
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (d, e) =>
            {
                if (CommonResource.MainWindowType == 2 || CommonResource.MainWindowType == 3)
                {//非级联模式
                    // Only for types 2 and 3: all hotkeys are unregistered and
                    // YSCloudLogin.DisConnect is called before the process dies.
                    HotKey hk = HotKey.CreateInstance();
                    if (hk != null)
                    {
                        hk.UnRegisterAllHotHey();
                    }
                    YSCloudLogin login = YSCloudLogin.CreateInstance();
                    login.DisConnect();
                }

                //杀死服务器速度太慢
                Process thisproc = Process.GetCurrentProcess();
                // Process.Kill terminates immediately, so no Closing handlers or application exit
                // events run after this.
                thisproc.Kill();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 创建关闭动画
        /// </summary>
        /// <param name="ScaleX">方向</param>
        /// <param name="targetUI">动画作用于目标控件</param>
        /// <returns></returns>
        protected Storyboard CreateCloseStoryboard(bool ScaleX = false, UIElement targetUI = null)
        {
            //拉伸
            string strTargetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)";
            // The property path assumes the target's RenderTransform is a TransformGroup whose
            // first child is a ScaleTransform. ScaleX true animates the horizontal axis, otherwise
            // the vertical axis is animated.
            if (ScaleX == true)
            {
                strTargetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)";
            }

            var storyboard = new Storyboard();
            DoubleAnimationUsingKeyFrames da1 = new DoubleAnimationUsingKeyFrames();
            // Scale and opacity both go from 1 to 0 over 200 ms. No easing function is set, so
            // both fall linearly and together; at 100 ms each is 0.5.
            da1.KeyFrames.Add(new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = 1 });
            da1.KeyFrames.Add(new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(200), Value = 0 });
            Storyboard.SetTargetProperty(da1, new PropertyPath(strTargetProperty)); // 控制缩放

            //透明
            DoubleAnimationUsingKeyFrames da2 = new DoubleAnimationUsingKeyFrames();
            da2.KeyFrames.Add(new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = 1 });
            da2.KeyFrames.Add(new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(200), Value = 0 }); //有200毫秒慢慢变透明
            Storyboard.SetTargetProperty(da2, new PropertyPath("(UIElement.Opacity)")); // 控制透明

            if (targetUI == null)
            {
                // With no target given, the window itself is animated.
                Storyboard.SetTarget(da1, this);
                Storyboard.SetTarget(da2, this);
            }
            else
            {
                Storyboard.SetTarget(da1, targetUI);
                Storyboard.SetTarget(da2, targetUI);
            }

            storyboard.Children.Add(da1);
            storyboard.Children.Add(da2);

            return storyboard;
        }

        /// <summary>
        /// 创建打开动画
        /// </summary>
        /// <param name="ScaleX">方向</param>
        /// <param name="targetUI">动画作用于目标控件</param>
        /// <returns></returns>
        protected Storyboard CreateOpenStoryboard(bool ScaleX = false, UIElement targetUI = null)
        {
            //拉伸
            string strTargetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)";
            if (ScaleX == true)
            {
                strTargetProperty = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)";
            }

            var storyboard = new Storyboard();
            DoubleAnimationUsingKeyFrames da1 = new DoubleAnimationUsingKeyFrames();
            // A single key frame at 0 ms with value 1 snaps scale and opacity to 1 instead of
            // animating, which undoes a target left at 0 by the close storyboard.
            da1.KeyFrames.Add(new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = 1 });
            Storyboard.SetTargetProperty(da1, new PropertyPath(strTargetProperty)); // 控制缩放

            //透明
            DoubleAnimationUsingKeyFrames da2 = new DoubleAnimationUsingKeyFrames();
            da2.KeyFrames.Add(new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = 1 });
            Storyboard.SetTargetProperty(da2, new PropertyPath("(UIElement.Opacity)")); // 控制透明

            if (targetUI == null)
            {
                Storyboard.SetTarget(da1, this);
                Storyboard.SetTarget(da2, this);
            }
            else
            {
                Storyboard.SetTarget(da1, targetUI);
                Storyboard.SetTarget(da2, targetUI);
            }

            storyboard.Children.Add(da1);
            storyboard.Children.Add(da2);

            return storyboard;
        }

        /// <summary>
        /// 监听闪烁托盘句柄变化
        /// </summary>
        private System.Timers.Timer tmp_flicker_notify_timer;
    }
}
