/*
 * Runs the multi-user login form, which enables the login button only when both the user name and
 * the password hold text. It also shows or hides the password tip and reports cloud login failures
 * that arrive through the MVVM Light messenger. The constructor registers the failure handler and
 * defers all control wiring to the Loaded handler, which runs once because of isInit. That handler
 * also reads MainViewModel.MultiSelectUser to decide where focus goes. Picking a saved user places
 * a copy of it into the same view-model property, and every edit re-runs SetEnable.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenteVan.Login.ViewModel;
using RenteVan.Mvvm;

namespace RenteVan.Login
{
    public partial class MultiLoginUI : UserControl
    {
        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree, so this flag
        /// keeps the lambdas from being attached a second time.
        /// </summary>
        private bool isInit = false;
        public MultiLoginUI()
        {
            InitializeComponent();

            // The token restricts this handler to messages sent with the CloudConnectFail name, so
            // other NotificationMessage traffic does not reach it.
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.CloudConnectFail.ToString(), OnCloudLoginFail);

            this.Loaded += new RoutedEventHandler(MultiLoginUI_Loaded);
        }

        void MultiLoginUI_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isInit == true)
            {
                return;
            }
            this.isInit = true;

            // The button caption is changed only when SystemVer equals "1"; any other value keeps
            // the caption set in XAML.
            if (PublicResource.SystemVer == "1")
            {
                LoginBtn.Content = "登 录";
            }

            // 获取焦点全选
            psd.GotFocus += (bt, @as) =>
            {
                // Selecting everything on focus means that typing replaces a remembered password
                // instead of appending to it.
                psd.SelectAll();
                passwordTip.Visibility = Visibility.Hidden;
            };

            // 失去焦点
            psd.LostFocus += (bu, @as) =>
            {
                if (string.IsNullOrEmpty(psd.Password))
                {
                    passwordTip.Visibility = Visibility.Visible;
                }

                // The button state is checked again on leaving the box as well as on every change.
                this.SetEnable();
            };

            psd.PasswordChanged += (bv, @as) =>
            {
                passwordTip.Visibility = Visibility.Hidden;
                this.SetEnable();
            };

            // 用户名值改变
            txtUserName.TextChanged += (bw, @as) =>
            {
                this.SetEnable();
            };

            // 关闭

            this.close.MouseLeftButtonDown += (ws, we) =>
            {
                // This hides only the notification panel; login_result keeps the old text until
                // the next failure overwrites it.
                this.notify.Visibility = Visibility.Hidden;
            };

            btnLink.Click += (ws, we) =>
            {
                PublicResource.OpenBrower("http://bbs.vendor.example/forum.php?mod=viewthread&tid=1014&page=1&extra=#pid1521");
            };

            // 忘记密码

            btnForgetPwd.Click += (bx, @as) =>
            {
                PublicResource.OpenBrower(PublicResource.JClientOEM.ForgetPasswordUrl);
            };

            // DataContext is taken to be a MainViewModel. A preselected user with a stored
            // password gets the caret in the password box with the tip hidden.
            UserInfo user = (this.DataContext as MainViewModel).MultiSelectUser;
            if (user != null && !string.IsNullOrEmpty(user.PassWord))
            {
                passwordTip.Visibility = Visibility.Hidden;
                psd.Focus();
                psd.SelectAll();
            }

            // This sets the starting state; for example, an empty user name leaves the button
            // disabled until the user types.
            this.SetEnable();
        }

        void OnCloudLoginFail(NotificationMessage notify_msg)
        {
            // The mutex is released before the failure is displayed.
            PublicResource.ReleaseMutex();

            // Clearing ShowMask on the view model removes the mask so the form can be used again.
            if (this.DataContext != null
                && this.DataContext is MainViewModel)
            {
                (this.DataContext as MainViewModel).ShowMask = false;
            }

            string msg = notify_msg.Notification;

            this.login_result.Text = msg;
            // The message is also set as the tooltip, so its full text shows on hover.
            this.login_result.ToolTip = msg;
            // Cloud failures never offer the link button; only the panel and its text are shown.
            this.btnLink.Visibility = Visibility.Hidden;
            this.notify.Visibility = Visibility.Visible;

            this.passwordTip.Visibility = Visibility.Hidden;
            psd.Focus();

        }

        /// <summary>
        /// 选择登陆用户事件
        /// </summary>
        void cmbUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PublicResource.ReleaseMutex();

            FrameworkElement item = sender as FrameworkElement;
            // The clicked element's Tag carries the UserInfo. The view model gets the result of
            // LoginResource.Copy, not the list item itself.
            UserInfo user = item.Tag as UserInfo;
            (this.DataContext as ViewModel.MainViewModel).MultiSelectUser = LoginResource.Copy(user);

            // 没有密码时，将焦点定位到密码框中

            if (string.IsNullOrEmpty(user.PassWord))
            {
                passwordTip.Visibility = Visibility.Visible;
            }
            else
            {
                passwordTip.Visibility = Visibility.Hidden;
                psd.Focus();
                psd.SelectAll();
            }

            // Resetting the selection leaves the combo box empty after the user has been taken
            // into the form.
            this.cmbUser.SelectedItem = null;
        }

        /// <summary>
        /// There is no trimming, so a name of " " counts as filled. For example, name "a" with an
        /// empty password disables the button, and "a" with "b" enables it.
        /// </summary>
        private void SetEnable()
        {
            string txt_uer_name = txtUserName.Text;
            string pswChars = psd.Password;
            if (string.IsNullOrEmpty(txt_uer_name)
                || string.IsNullOrEmpty(pswChars))
            {
                this.LoginBtn.IsEnabled = false;
                return;
            }

            this.LoginBtn.IsEnabled = true;
        }
    }
}
