/*
 * Provides a WPF modal message box with the same Show overloads as System.Windows.MessageBox, with
 * an animated window, Chinese default labels and an optional FlowDocument body. Every overload
 * funnels into ShowExecute, which builds a private instance, fills the title, text, owner, button
 * labels and icon, calls ShowDialog, and maps the window's nullable DialogResult back to a
 * MessageBoxResult for the chosen button set. Closing takes two passes. A button click stores its
 * answer through OverrideClose and calls Close. The first OnClosing cancels that close and plays
 * the closing storyboard. When the storyboard completes, Close runs again, and only then is the
 * stored answer copied into DialogResult.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace RenteVan.Mvvm
{
    public partial class MessageBox : Window
    {
        /// <summary>
        /// Set on the first Loaded event and never reset, so the drag handler and the show
        /// animation are attached and started only once even if Loaded is raised again.
        /// </summary>
        private bool isInit;
        /// <summary>
        /// Stays false until the closing storyboard has completed; OnClosing reads it to tell the
        /// first close request (animate and cancel) from the second (really close).
        /// </summary>
        private bool isStoryBoard;
        /// <summary>
        /// Holds the pending answer instead of writing Window.DialogResult at once, because
        /// assigning DialogResult on a window shown with ShowDialog closes it and would skip the
        /// closing animation.
        /// </summary>
        private bool? dialogResult;

        /// <summary>
        /// Private, so instances are only created by ShowExecute.
        /// </summary>
        private MessageBox()
        {
            // This stays null unless btnOK or btnCancel is clicked, so any other way of closing
            // reports no answer.
            this.dialogResult = null;
            // Must run before any named element such as imgTitle or btnOK is touched, here or in
            // ShowExecute.
            InitializeComponent();

            //组件加载后的事件
            this.Loaded += (ws, we) =>
            {
                //防止进入两次OnInit事件处理程序
                if (this.isInit) { return; }
                this.isInit = true;

                //初始化本窗口的标题图标
                this.imgTitle.Source = PublicResource.DefaultTitleICO;

                //拉动窗口
                this.borderTop.MouseMove += (qs, qe) =>
                {
                    // DragMove throws unless the left button is down, so the move is only started
                    // while it is pressed.
                    if (qe.LeftButton == MouseButtonState.Pressed)
                        this.DragMove();
                };

                //启动动画
                Storyboard win_sb_show = this.Resources["storyboard_show"] as Storyboard;
                // The window's resources must hold a Storyboard keyed storyboard_show; otherwise
                // the as-cast yields null and Begin throws.
                win_sb_show.Begin();
            };
        }

        /// <summary>
        /// The first pass cancels the close and starts storyboard_close. Its Completed handler sets
        /// isStoryBoard and calls Close again, so the second pass applies the stored answer and
        /// lets the window close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this.isStoryBoard)
            {
                // Ends the ShowDialog call with the stored answer: true, false or null.
                this.DialogResult = this.dialogResult;
                base.OnClosing(e);
            }
            else
            {
                Storyboard win_sb_close = this.Resources["storyboard_close"] as Storyboard;
                win_sb_close.Completed += (d, v) =>
                {
                    // Must be set before Close so the re-entered OnClosing takes the first branch
                    // instead of starting the animation again.
                    this.isStoryBoard = true;
                    this.Close();
                }; //动画结束后关闭窗口
                win_sb_close.Begin();
                // Keeps the window open while the closing animation plays.
                e.Cancel = true; //取消关闭
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Ignores anything that is not a Button, leaving the window open.
            if (sender == null || !(sender is Button)) { return; }

            // Only btnOK carries CommandParameter "1" and yields true. btnCancel ("0") yields
            // false. btnNone ("2") and the title-bar btnClose (no parameter) store null.
            if ((sender as Button).CommandParameter != null && (sender as Button).CommandParameter.ToString() == "1")
            {
                this.OverrideClose(true);
            }
            else if ((sender as Button).CommandParameter != null && (sender as Button).CommandParameter.ToString() == "0")
            {
                this.OverrideClose(false);
            }
            else
            {
                this.OverrideClose(null);
            }
        }

        /// <summary>
        /// Every caller in this class passes an explicit value, so the default is not relied on
        /// here.
        /// </summary>
        private void OverrideClose(bool? flag = false)
        {
            this.dialogResult = flag;
            this.Close();
        }

        #region MessageBox show static method

        /// <summary>
        /// The convenience overloads fill in what they lack: no owner (the main window is used
        /// later), an empty or null caption (replaced by the default title), OK only, no icon, and
        /// empty button texts that keep the preset labels.
        /// </summary>
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(null, messageBoxText, string.Empty, MessageBoxButton.OK, MessageBoxImage.None, "", "");
        }

        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, MessageBoxButton button, string OKContent = "", string CancelContent = "")
        {
            return Show(null, messageBoxText, string.Empty, button, MessageBoxImage.None, OKContent, CancelContent);
        }

        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(null, messageBoxText, string.Empty, button, icon, "", "");
        }

        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return Show(null, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, "", "");
        }

        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, string OKContent = "", string CancelContent = "")
        {
            return Show(null, messageBoxText, caption, button, MessageBoxImage.None, OKContent, CancelContent);
        }

        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, string OKContent = "", string CancelContent = "")
        {
            return Show(null, messageBoxText, caption, button, icon, OKContent, CancelContent);
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            // A null caption and an empty one are handled alike, since the title is chosen with
            // string.IsNullOrEmpty.
            return Show(owner, messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.None, "", "");
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            return Show(owner, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, "", "");
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, MessageBoxButton button, string OKContent = "", string CancelContent = "")
        {
            return Show(owner, messageBoxText, null, button, MessageBoxImage.None, OKContent, CancelContent);
        }

        /// <summary>
        /// Goes straight to ShowExec instead of through another overload, with a null caption.
        /// </summary>
        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, string OKContent = "", string CancelContent = "")
        {
            return ShowExec(owner, messageBoxText, null, button, icon, OKContent, CancelContent);
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            return Show(owner, messageBoxText, caption, button, MessageBoxImage.None, "", "");
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, string OKContent = "", string CancelContent = "")
        {
            return ShowExec(owner, messageBoxText, caption, button, icon, OKContent, CancelContent);
        }

        /// <summary>
        /// Passes a null FlowDocument, so the plain-text label is used.
        /// </summary>
        private static MessageBoxResult ShowExec(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, string OKContent = "", string CancelContent = "")
        {
            return ShowExecute(owner, messageBoxText, null, caption, button, icon, OKContent, CancelContent);
        }

        //扩展一个方法参数为FlowDocument
        public static MessageBoxResult Show(FlowDocument messageBoxText, string caption, MessageBoxButton button)
        {
            return Show(null, messageBoxText, caption, button);
        }

        /// <summary>
        /// Shows the document instead of plain text. The icon is None and the button texts are
        /// empty, so the image and labels come from the button set alone.
        /// </summary>
        public static MessageBoxResult Show(Window owner, FlowDocument messageBoxText, string caption, MessageBoxButton button)
        {
            return ShowExecute(owner, "", messageBoxText, caption, button, MessageBoxImage.None, "", "", true);
        }

        #endregion MessageBox show static method

        /// <summary>
        /// Builds and configures one window, blocks in ShowDialog until it closes, then translates
        /// DialogResult. For example, YesNoCancel with btnOK clicked gives true and returns Yes,
        /// while OKCancel closed by the title-bar button gives null and returns Cancel.
        /// </summary>
        private static MessageBoxResult ShowExecute(Window owner, string messageBoxText, FlowDocument doc, string caption, MessageBoxButton button, MessageBoxImage icon, string OKContent, string CancelContent, bool isAdvanced = false)
        {
            MessageBox msg = new MessageBox();
            msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            //初始化标题
            msg.txtTitle.Text = string.IsNullOrEmpty(caption) ? "提示" : caption;

            //初始化文本内容
            if (isAdvanced)
            {
                // Only one of the two message controls is visible: txtMsg for a FlowDocument,
                // lblMsg for plain text.
                msg.lblMsg.Visibility = System.Windows.Visibility.Collapsed;
                msg.txtMsg.Visibility = System.Windows.Visibility.Visible;
                msg.txtMsg.Document = doc;
            }
            else
            {
                msg.txtMsg.Visibility = System.Windows.Visibility.Collapsed;
                msg.lblMsg.Visibility = System.Windows.Visibility.Visible;
                msg.lblMsg.Text = messageBoxText;
            }

            //设置窗体所属
            if (!(System.Windows.Application.Current.MainWindow is MessageBox))
            {
                // This is skipped when the application's main window is itself a MessageBox, so a
                // box never gets another box, or itself, as its owner. Otherwise the given owner
                // is used, or the main window when none is given.
                if (owner != null)
                {
                    msg.Owner = owner;
                }
                else
                {
                    msg.Owner = System.Windows.Application.Current.MainWindow;
                }
            }

            //设置窗口按钮
            switch (button)
            {
                // btnOK is shown in every case. btnCancel carries the second answer (Cancel or
                // No), and btnNone appears only for YesNoCancel.
                case MessageBoxButton.OK:
                    {
                        msg.btnOK.Content = "确定";

                        msg.btnOK.Visibility = System.Windows.Visibility.Visible;
                        msg.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                        msg.btnNone.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                case MessageBoxButton.OKCancel:
                    {
                        msg.btnOK.Content = "确定";
                        msg.btnCancel.Content = "取消";
                        // Only in OKCancel does Esc activate btnCancel; the other sets set no
                        // cancel button.
                        msg.btnCancel.IsCancel = true;

                        msg.btnOK.Visibility = System.Windows.Visibility.Visible;
                        msg.btnCancel.Visibility = System.Windows.Visibility.Visible;
                        msg.btnNone.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                case MessageBoxButton.YesNo:
                    {
                        msg.btnOK.Content = "是";
                        msg.btnCancel.Content = "否";

                        msg.btnOK.Visibility = System.Windows.Visibility.Visible;
                        msg.btnCancel.Visibility = System.Windows.Visibility.Visible;
                        msg.btnNone.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                case MessageBoxButton.YesNoCancel:
                    {
                        msg.btnOK.Content = "是";
                        msg.btnCancel.Content = "否";
                        msg.btnNone.Content = "取消";

                        msg.btnOK.Visibility = System.Windows.Visibility.Visible;
                        msg.btnCancel.Visibility = System.Windows.Visibility.Visible;
                        msg.btnNone.Visibility = System.Windows.Visibility.Visible;
                        break;
                    }
                // Any value outside the four known sets is treated like OK.
                default:
                    {
                        msg.btnOK.Content = "确定";

                        msg.btnOK.Visibility = System.Windows.Visibility.Visible;
                        msg.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                        msg.btnNone.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
            }

            // A non-empty custom text replaces the preset label. CancelContent relabels btnCancel,
            // which reads No in the Yes/No sets and is hidden in the OK set.
            if (!string.IsNullOrEmpty(OKContent)) { msg.btnOK.Content = OKContent; }
            if (!string.IsNullOrEmpty(CancelContent)) { msg.btnCancel.Content = CancelContent; }

            //设置窗口图片
            if (icon == MessageBoxImage.Hand)
                msg.imgState.Source = new BitmapImage(new Uri("pack://application:,,,/image/Controls/error48.png", UriKind.Absolute));
            else if (icon == MessageBoxImage.Question)
                msg.imgState.Source = new BitmapImage(new Uri("pack://application:,,,/image/Controls/question48.png", UriKind.Absolute));
            else if (icon == MessageBoxImage.Exclamation)
                msg.imgState.Source = new BitmapImage(new Uri("pack://application:,,,/image/Controls/warning48.png", UriKind.Absolute));
            else if (icon != MessageBoxImage.None)
                msg.imgState.Source = new BitmapImage(new Uri("pack://application:,,,/image/Controls/information48.png", UriKind.Absolute));

            // Hand (also Error and Stop), Question and Exclamation (also Warning) got their own
            // images above, and any other non-None value got the information image. With None, the
            // image follows the buttons: information for OK only, question for every other set,
            // including the default case.
            if (icon == MessageBoxImage.None)
            {
                if (button == MessageBoxButton.OK)
                {
                    msg.imgState.Source = new BitmapImage(new Uri("pack://application:,,,/image/Controls/information48.png", UriKind.Absolute));
                }
                else
                {
                    msg.imgState.Source = new BitmapImage(new Uri("pack://application:,,,/image/Controls/question48.png", UriKind.Absolute));
                }
            }

            //显示窗口
            msg.ShowDialog();
            // ShowDialog has returned and the window is already closed; the calling thread pauses
            // 200 ms before the result is read.
            System.Threading.Thread.Sleep(200);

            //为了处理dialog.result和button之间的偏差
            if (msg.DialogResult == true)
            {
                // True only comes from btnOK, so it maps to OK or Yes depending on how that button
                // was labelled.
                if (button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel)
                {
                    return MessageBoxResult.OK;
                }
                else if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
                {
                    return MessageBoxResult.Yes;
                }
                else
                {
                    return MessageBoxResult.None;
                }
            }
            else if (msg.DialogResult == false)
            {
                // False only comes from btnCancel. In the OK set that button is hidden, which
                // leaves None.
                if (button == MessageBoxButton.OKCancel)
                {
                    return MessageBoxResult.Cancel;
                }
                else if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
                {
                    return MessageBoxResult.No;
                }
                else
                {
                    return MessageBoxResult.None;
                }
            }
            else
            {
                // btnNone and the close button leave a null result, which is Cancel for the
                // OK/Cancel and Yes/No/Cancel sets.
                if (button == MessageBoxButton.YesNoCancel || button == MessageBoxButton.OKCancel)
                {
                    return MessageBoxResult.Cancel;
                }
            }

            // Reached for a null result with the OK or YesNo sets, which have no cancel answer.
            return MessageBoxResult.None;
        }
    }
}
