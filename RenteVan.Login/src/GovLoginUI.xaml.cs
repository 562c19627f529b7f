/*
 * Runs the login screen for a WPF user control. It creates a MainViewModel as DataContext, and on
 * the first Loaded event it wires key, focus and text handlers that keep the login button and
 * password hint in step with the IP, user and password fields. Enter runs the view model's
 * SingleLoginCommand. Results come back as Messenger notifications keyed by eNotifyType names,
 * which switch between the login panel, the verification panel and the warning box.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;
using RenteVan.Mvvm;
using RenteVan.Login.ViewModel;

namespace RenteVan.Login
{
    public partial class GovLoginUI : UserControl
    {
        #region 初始化
        /// <summary>
        /// Set on the first Loaded pass so the handlers below are attached once; Loaded can fire
        /// again when the control re-enters the visual tree.
        /// </summary>
        private bool isInit;

        private MainViewModel tmp_vm = null;

        public GovLoginUI()
        {
            InitializeComponent();
            tmp_vm = new MainViewModel();
            this.DataContext = tmp_vm;

            // The token string means each handler receives only messages sent with that exact
            // eNotifyType name.
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.SingleLoginFail.ToString(), OnGovLoginFail);//单点登录失败通知
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.LoginExist.ToString(), OnGovLoginExist);//单点登录已经存在通知
            this.Loaded += GovLoginUI_Loaded;
        }

        //加载完毕事件,可能多次执行
        void GovLoginUI_Loaded(object sender, RoutedEventArgs e)
        {

            // Without this return, a second Loaded would attach every handler again and each key
            // press or text change would run them twice.
            if (isInit) return;
            isInit = true;


            this.LayoutRoot.PreviewKeyDown += (ws, we) =>
            {
                if (we.Key != Key.Return) return;

                // Fields are checked after Trim, so whitespace-only input blocks Enter even when
                // SetEnable, which tests untrimmed text, has enabled the button.
                if (string.IsNullOrEmpty(this.txtIp.Text.Trim())) return;
                if (String.IsNullOrEmpty(this.txtBox_user.Text.Trim())) return;
                if (string.IsNullOrEmpty(this.psd.Password.Trim())) return;

                //调用登录命令
                (this.DataContext as MainViewModel).SingleLoginCommand.Execute(null);

            };

            //密码框事件
            this.psd.PasswordChanged += (ws, we) =>
            {
                if (string.IsNullOrEmpty(this.psd.Password))
                    this.passwordTip.Visibility = Visibility.Visible;
                else
                    this.passwordTip.Visibility = Visibility.Collapsed;

                SetEnable();
            };
            // Selecting all on focus lets typing replace the old password; the hint is hidden
            // while focused even if the box is empty.
            this.psd.GotFocus += (bt, @as) =>
            {
                psd.SelectAll();
                this.passwordTip.Visibility = Visibility.Collapsed;
            };
            this.psd.LostFocus += (bu, @as) =>
            {
                if (string.IsNullOrEmpty(this.psd.Password))
                    this.passwordTip.Visibility = Visibility.Visible;
                else
                    this.passwordTip.Visibility = Visibility.Collapsed;
            };

            //IP输入框
            txtIp.TextChanged += (bv, @as) =>
            {
                SetEnable();
            };
            txtIp.GotFocus += (bw, @as) => txtIp.SelectAll();

            //用户名输入框
            txtBox_user.TextChanged += (bx, @as) =>
            {
                SetEnable();
            };
            txtBox_user.GotFocus += (by, @as) =>
            {
                txtBox_user.SelectAll();
            };


            //验证密码框的内容改变时，验证
            this.sudo1.OnVerifyPassword += (ws, we) =>
            {
                (this.DataContext as MainViewModel).login_agin(ws.ToString());
            };

            //预警界面中的关闭按钮
            this.close.MouseLeftButtonDown += (ws, we) =>
            {
                this.notify.Visibility = Visibility.Collapsed;
            };

            //预警界面中的问好按钮
            this.btnLink.Click += (ws, we) =>
            {
                string url = "http://www.support.example/help/center#/nq/nq-02";
                PublicResource.OpenBrower(url);
            };

            // When the view model starts with a selected user that has a stored password, the hint
            // is hidden and focus goes straight to the password box.
            UserInfo user = (this.DataContext as MainViewModel).SingleSelectUser;
            if (user != null && !string.IsNullOrEmpty(user.PassWord))
            {
                this.passwordTip.Visibility = Visibility.Collapsed;
                this.psd.Focus();
            }
            // Sets the initial button state, since no change event has fired yet.
            SetEnable();
        }

        void OnGovLoginFail(NotificationMessage notify_msg)
        {

            // Target must be an ECR; the cases below are told apart by comparing it with known
            // codes, and its description becomes the shown text.
            ECR eCode = notify_msg.Target as ECR;
            string msg = eCode.Desc();


            //验证码出现
            if (eCode.Equals(ec.T_M_SERVER_AGENT.M_LISTEN_MODULE.C_LOGIN_VERIFY.e.E_NEED_VERIFY))
            {
                // Verification needed: only the panels switch and no message is shown; a repeated
                // notice leaves an already visible verification panel alone.
                if (!panelImg.Visibility.Equals(Visibility.Visible))
                {
                    this.panelLogin.Visibility = Visibility.Collapsed;
                    this.panelImg.Visibility = Visibility.Visible;
                }

                return;
            }
            //验证码出现
            if (eCode.Equals(ec.T_M_SERVER_AGENT.M_LISTEN_MODULE.C_LOGIN_VERIFY.e.E_VERIFY_FAIL))
            {
                if (!panelImg.Visibility.Equals(Visibility.Visible))
                {
                    this.panelLogin.Visibility = Visibility.Collapsed;
                    this.panelImg.Visibility = Visibility.Visible;
                }
                // A failed verification keeps the user on the verification panel and shows the
                // message there in white, not in the warning box.
                sudo1.MessageColor = Colors.White;
                sudo1.LockMessage = msg;
                return;
            }

            //解锁码中出现
            if (eCode.Equals(ec.T_M_SERVER_AGENT.M_LISTEN_MODULE.C_LOGIN_VERIFY.e.E_VERIFY_RESET))
            {
                // A reset returns the user to the login panel and shows the message in the warning
                // box without the help link.
                if (!panelImg.Visibility.Equals(Visibility.Collapsed))
                    this.panelImg.Visibility = Visibility.Collapsed;
                if (!panelLogin.Visibility.Equals(Visibility.Visible))
                    this.panelLogin.Visibility = Visibility.Visible;

                this.login_result.Text = msg;
                this.btnLink.Visibility = Visibility.Collapsed;
                this.notify.Visibility = Visibility.Visible;
                return;
            }

            //登录次数过多出现
            if (eCode.Equals(ec.T_M_BASE.M_USER_LOGIN.C_USER_LOGIN_I.e.E_LOGIN_TOO_MANY))
            {
                // Too many attempts: the message ends with a comma and the help button is shown
                // after it.
                this.login_result.Text = msg + "，";
                this.btnLink.Visibility = Visibility.Visible;
            }
            else
            {
                // Any other code goes to the verification panel's message while that panel is
                // visible, returning before the warning box or focus change.
                if (this.panelImg.Visibility == System.Windows.Visibility.Visible)
                {
                    sudo1.MessageColor = Colors.White;
                    sudo1.LockMessage = msg;
                    return;
                }

                this.login_result.Text = msg;
                this.btnLink.Visibility = Visibility.Collapsed;
            }
            // Shared tail for the too-many and general cases: show the warning box, hide the hint
            // and focus the password for a retry.
            this.notify.Visibility = Visibility.Visible;
            this.passwordTip.Visibility = Visibility.Collapsed;
            this.psd.Focus();

        }

        //单点登录已经存在
        void OnGovLoginExist(NotificationMessage notify_msg)
        {
            // Unlike the failure path, the text comes from the message's Notification string, not
            // from an error code.
            login_result.Text = notify_msg.Notification;
            this.btnLink.Visibility = Visibility.Collapsed;
            this.notify.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 选择已登陆过的用户
        /// </summary>
        private void cmbUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PublicResource.ReleaseMutex();
            // The clicked element's Tag must hold a UserInfo; the view model gets a copy, so edits
            // in the form leave the listed entry unchanged.
            UserInfo user = (sender as FrameworkElement).Tag as UserInfo;
            this.comboBox.SelectedItem = null;
            (this.DataContext as MainViewModel).SingleSelectUser = user.Copy();
            // Focus moves to the password box only when no password was remembered for that user.
            if (!user.IsMemoryPassWord) this.psd.Focus();

        }


        /// <summary>
        /// 验证是否可用
        /// </summary>
        void SetEnable()
        {
            // Texts are tested untrimmed, so a field holding only spaces counts as filled.
            if (
                string.IsNullOrEmpty(this.txtIp.Text) ||
                string.IsNullOrEmpty(this.txtBox_user.Text) ||
                string.IsNullOrEmpty(this.psd.Password)
                )
            {
                LoginBtn.IsEnabled = false;
            }
            else
                LoginBtn.IsEnabled = true;
        }

        #endregion


    }
}

namespace RenteVan.Login.ViewModel
{
    internal static class LoginResource
    {

        public static ObservableCollection<UserInfo> Convert(this List<UserInfo> lst)
        {
            ObservableCollection<UserInfo> result = new ObservableCollection<UserInfo>();
            // A null list gives an empty collection; items are added as the same references, not
            // copied.
            if (lst == null) return result;
            lst.ForEach(A => { result.Add(A); });
            return result;
        }

        //深度复制
        public static UserInfo Copy(this UserInfo user)
        {
            // Copies by serializing to JSON and reading back, giving a separate instance; null in
            // gives null out.
            if (user == null) return null;
            var jsonv = JsonHelper.ToJsonString(user);
            var tmp = JsonHelper.FromJsonString<UserInfo>(jsonv);
            return tmp;
        }

        // The users file keeps a password only for a user who chose to remember it.
        public static UserInfo ForSaving(this UserInfo user)
        {
            // A remembering user is returned as is, not copied; user must not be null because its
            // flag is read first.
            if (user.IsMemoryPassWord) return user;
            var saved = user.Copy();
            // The password is blanked on the copy, so the caller's user keeps its password.
            saved.PassWord = string.Empty;
            return saved;
        }


    }
}
