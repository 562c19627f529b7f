/*
 * Runs the single-server login form, which needs an address, a user name and a password before
 * login is allowed. The Loaded handler wires the controls once: Return anywhere under LayoutRoot
 * runs SingleLoginCommand when all three trimmed fields hold text, and each edit re-runs
 * SetEnable. Two messenger channels feed the form. SingleLoginFail carries an ECR in Target;
 * verification errors go to subscribers of OnShowLoginLockSudo, and other codes are shown in the
 * notify panel. LoginExist shows its Notification text in the same panel. Choosing a saved user
 * copies it into MainViewModel.SingleSelectUser.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenteVan.Login.ViewModel;
using RenteVan.Mvvm;

namespace RenteVan.Login
{
    public partial class SingleLoginUI : UserControl
    {
        /// <summary>
        /// Subscribers receive a flag for showing the mask and the error text to display, which may
        /// be empty.
        /// </summary>
        public delegate void SingleLoginHandler(bool showMask, string errorMsg);

        /// <summary>
        /// This event is raised only from OnSingleLoginFail, for the three login-verify error
        /// codes.
        /// </summary>
        public event SingleLoginHandler OnShowLoginLockSudo;
        /// <summary>
        /// This flag keeps the Loaded wiring from running twice when the control is loaded again.
        /// </summary>
        private bool isInit = false;
        public SingleLoginUI()
        {
            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.SingleLoginFail.ToString(), OnSingleLoginFail);
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.LoginExist.ToString(), OnSingleLoginExist);

            this.Loaded += new RoutedEventHandler(SingleLoginUI_Loaded);
        }

        void SingleLoginUI_Loaded(object sender, RoutedEventArgs e)
        {
            if (isInit == true)
            {
                return;
            }
            isInit = true;

            // PreviewKeyDown tunnels from the root down, so Return is caught even while a text box
            // or the password box has focus.
            this.LayoutRoot.PreviewKeyDown += (ws, we) =>
            {
                if (we.Key != Key.Return)
                {
                    return;
                }

                if (string.IsNullOrEmpty(txtIp.Text.Trim()))
                {
                    return;
                }

                if (string.IsNullOrEmpty(txtBox_user.Text.Trim()))
                {
                    return;
                }

                // Unlike SetEnable, these checks trim. A password of "  " enables the button, but
                // pressing Return does not log in.
                if (string.IsNullOrEmpty(psd.Password.Trim()))
                {
                    return;
                }

                (this.DataContext as ViewModel.MainViewModel).SingleLoginCommand.Execute(null);
            };

            // 密码值改变
            psd.PasswordChanged += (ws, we) =>
            {
                // The tip is visible exactly when the password is empty, so it tracks the content
                // while the user types.
                if (string.IsNullOrEmpty(psd.Password))
                {
                    passwordTip.Visibility = Visibility.Visible;
                }
                else
                {
                    passwordTip.Visibility = Visibility.Hidden;
                }

                this.SetEnable();
            };

            // 获取焦点
            psd.GotFocus += (bt, @as) =>
            {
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
                else
                {
                    passwordTip.Visibility = Visibility.Hidden;
                }
            };

            // ip值改变
            this.txtIp.TextChanged += (bv, @as) =>
            {
                this.SetEnable();
            };

            // ip获取焦点

            this.txtIp.GotFocus += (bw, @as) =>
            {
                // Selecting the whole address on focus lets a new value replace the old one in one
                // go.
                this.txtIp.SelectAll();
            };

            // txtBox_user_TextChanged
            this.txtBox_user.TextChanged += (bx, @as) =>
            {
                this.SetEnable();
            };

            // txtBox_user_GotFocus

            this.txtBox_user.GotFocus += (by, @as) =>
            {
                this.txtBox_user.SelectAll();
            };

            // 关闭

            this.close.MouseLeftButtonDown += (ws, we) =>
            {
                this.notify.Visibility = Visibility.Hidden;
            };

            btnLink.Click += (ws, we) =>
            {
                string open_url = "http://bbs.vendor.example/forum.php?mod=viewthread&tid=1014&page=1&extra=#pid1521";
                PublicResource.OpenBrower(open_url);
            };

            // A preselected user with a stored password gets focus in the password box; the
            // GotFocus handler then selects the text.
            UserInfo user = (this.DataContext as MainViewModel).SingleSelectUser;
            if (user != null && !string.IsNullOrEmpty(user.PassWord))
            {
                passwordTip.Visibility = Visibility.Hidden;
                psd.Focus();
            }
            this.SetEnable();
        }

        void OnSingleLoginFail(NotificationMessage notify_msg)
        {
            // Target is expected to hold the ECR result code; Desc supplies the text used in every
            // branch below.
            ECR ecr = notify_msg.Target as ECR;
            string msg = ecr.Desc();
            // An IP error asks subscribers to show the mask with no message. It returns before the
            // notify panel is touched.
            if (ecr.Equals(ec.T_M_SERVER_AGENT.M_LISTEN_MODULE.C_LOGIN_VERIFY.e.E_IP_ERROR))
            {
                if (OnShowLoginLockSudo != null)
                {
                    this.OnShowLoginLockSudo(true, string.Empty);
                }
                return;
            }
            else if (ecr.Equals(ec.T_M_SERVER_AGENT.M_LISTEN_MODULE.C_LOGIN_VERIFY.e.E_TIME_ERROR))
            {
                // A time error also shows the mask, but passes the description along.
                if (OnShowLoginLockSudo != null)
                {
                    this.OnShowLoginLockSudo(true, msg);
                }
                return;
            }
            else if (ecr.Equals(ec.T_M_SERVER_AGENT.M_LISTEN_MODULE.C_LOGIN_VERIFY.e.E_OTHER_ERROR))
            {
                // For any other verification error the mask is not requested. The message goes
                // both to subscribers and to the form's own panel.
                if (OnShowLoginLockSudo != null)
                {
                    this.OnShowLoginLockSudo(false, msg);
                }
                this.login_result.Text = msg;

                this.btnLink.Visibility = Visibility.Hidden;
                this.notify.Visibility = Visibility.Visible;
                return;
            }

            // 验证失败
            if (ecr.Equals(ec.T_M_BASE.M_USER_LOGIN.C_USER_LOGIN_I.e.ERROR_LOGIN))
            {
                // For a failed credential check a full-width comma is appended, so the text runs
                // on into the link button made visible here.
                this.login_result.Text = msg + "，";
                this.btnLink.Visibility = Visibility.Visible;
            }
            else
            {
                this.login_result.Text = msg;
                this.btnLink.Visibility = Visibility.Hidden;
            }

            this.notify.Visibility = Visibility.Visible;

            // Every branch that reaches this point hides the tip and puts focus back in the
            // password box for another try.
            this.passwordTip.Visibility = Visibility.Hidden;
            psd.Focus();
        }

        void OnSingleLoginExist(NotificationMessage notify_msg)
        {
            // An existing login only shows the notification text; focus and the password box are
            // left alone.
            this.login_result.Text = notify_msg.Notification;
            this.btnLink.Visibility = Visibility.Hidden;
            this.notify.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 选择登陆用户事件
        /// </summary>
        void cmbUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PublicResource.ReleaseMutex();

            FrameworkElement item = sender as FrameworkElement;
            UserInfo user = item.Tag as UserInfo;
            // The combo box selection is cleared before the copied user is assigned to the view
            // model.
            this.comboBox.SelectedItem = null;
            (this.DataContext as ViewModel.MainViewModel).SingleSelectUser = LoginResource.Copy(user);

            // 没有密码时，将焦点定位到密码框中
            if (!user.IsMemoryPassWord)
            {
                // Focus moves to the password box only when the chosen user has no remembered
                // password. Unlike the multi-user form, the tip is not changed here.
                psd.Focus();
            }
        }

        /// <summary>
        /// All three raw values must be non-empty. For example, address "x", name "y" and an empty
        /// password keep the button disabled.
        /// </summary>
        private void SetEnable()
        {
            string strip = this.txtIp.Text;
            string str_name = this.txtBox_user.Text;
            string psd_str = psd.Password;
            if (string.IsNullOrEmpty(strip)
                || string.IsNullOrEmpty(str_name)
                || string.IsNullOrEmpty(psd_str))
            {
                this.LoginBtn.IsEnabled = false;
                return;
            }

            this.LoginBtn.IsEnabled = true;
        }
    }
}
