/*
 * Manages one shared cloud login session over LoginCloudBase and reports the outcome through MVVM
 * Light messages posted to the UI dispatcher. Connect initialises the login framework on a
 * background worker, stores the credentials and starts the login. The constructor's handlers then
 * react: success copies connection details into CommonResource.MultiUser; failure either reports
 * the error or schedules a delayed retry; a disconnect starts a new login at once. isFirstLogin
 * separates first-connect results from reconnect results, and connectCount carries the attempt
 * count across handlers.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace RenteVan.Mvvm
{
    public class YSCloudLogin
    {
        /// <summary>
        /// When a reconnect failure finds connectCount at this value, CloudDisconnect is sent and
        /// retrying stops.
        /// </summary>
        private const int MaxConnectCount = 10;//最大重连次数

        /// <summary>
        /// Milliseconds the retry worker sleeps before each new login attempt.
        /// </summary>
        private const int ResetConnectTime = 10000;//重连时间间隔

        #region 实例

        /// <summary>
        /// Created by CreateInstance; the constructor is private.
        /// </summary>
        private static YSCloudLogin CacheInstance;

        #endregion 实例

        #region 成员变量

        JRpc.LoginCloudBase.LoginCloudBase cloud_login;

        /// <summary>
        /// Set by Connect and cleared by the first success or failure, so only that first result
        /// uses the first-connect messages.
        /// </summary>
        private bool isFirstLogin;//是否第一次登陆

        /// <summary>
        /// Reset to 0 by Connect and by every successful login; raised once per reconnect attempt.
        /// </summary>
        private int connectCount;//当前重连次数

        private string userId;//账号

        private string password;//密码

        #endregion 成员变量

        #region 事件
        public event EventHandlerEx OnServerOnLine;//服务器上线通知事件
        public event EventHandlerEx OnServerOffLine;//服务器下线通知事件

        #endregion 事件

        #region 云连接

        private YSCloudLogin()
        {
            cloud_login = new JRpc.LoginCloudBase.LoginCloudBase();

            //登陆云成功
            cloud_login.event_login_cloud_success += new JRpc.LoginCloudBase.login_cloud_success((login_result, login_port) =>
            {
                //发送数据
                HttpsResult result = JsonHelper.FromJsonString<HttpsResult>(login_result);
                // A non-zero error code or missing data is ignored here: no message is sent and
                // the retry logic is not reached.
                if (result.errorcode != "0" || result.data == null) return;

                MultiUserInfo multiUser = JsonHelper.FromJsonString<MultiUserInfo>(result.data.ToString());
                if (multiUser == null) return;

                // Example: host h with port 8000 becomes "tcp:h:8000"; with no port it becomes
                // "tcp:h".
                if (string.IsNullOrEmpty(login_port)) multiUser.ip = string.Format("tcp:{0}", multiUser.ip);
                else multiUser.ip = string.Format("tcp:{0}:{1}", multiUser.ip, login_port);

                //解析最后登陆ip、时间
                if (string.IsNullOrEmpty(multiUser.lastLoginIp)) multiUser.lastLoginIp = "未知";
                if (string.IsNullOrEmpty(multiUser.lastLoginTime)) multiUser.lastLoginTime = "未知";
                else
                {
                    if (multiUser.lastLoginTime.Length < 10)
                    {
                        for (int i = 0; i < 10 - multiUser.lastLoginTime.Length; i++)
                        {
                            multiUser.lastLoginTime += "0";
                        }
                    }
                    // Longer values are cut to their first 10 characters before conversion; for
                    // example, a 13-digit value keeps its first 10 digits.
                    if (multiUser.lastLoginTime.Length > 10)
                    {
                        multiUser.lastLoginTime = multiUser.lastLoginTime.Substring(0, 10);
                    }
                    multiUser.lastLoginTime = PublicResource.ConvertToDateTime(Convert.ToInt64(multiUser.lastLoginTime)).ToString("yyyy-MM-dd HH:mm:ss");
                }

                // The shared user object is created only when missing, seeded with the stored
                // account as both id and name. Later logins refresh only the connection fields
                // below.
                if (CommonResource.MultiUser == null)
                {
                    CommonResource.MultiUser = new MultiUserInfo();
                    CommonResource.MultiUser.userid = this.userId;
                    CommonResource.MultiUser.userName = this.userId;
                    CommonResource.MultiUser.password = this.password;
                }
                CommonResource.MultiUser.ip = multiUser.ip;
                CommonResource.MultiUser.accessToken = multiUser.accessToken;
                CommonResource.MultiUser.lastLoginTime = multiUser.lastLoginTime;
                CommonResource.MultiUser.lastLoginIp = multiUser.lastLoginIp;

                // The counter reset and the messages run on the UI dispatcher, so Messenger
                // recipients handle them on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.connectCount = 0;
                    if (isFirstLogin)
                    {
                        isFirstLogin = false;
                        // The main view model is created only on the first success, before
                        // CloudConnectSuccess is sent.
                        MultiServerMainViewModel.CreateInstance();

                        Messenger.Default.Send(new NotificationMessage(this, CommonResource.MultiUser.ip, CommonResource.MultiUser.accessToken), eNotifyType.CloudConnectSuccess.ToString());
                    }
                    else
                    {
                        Messenger.Default.Send(new NotificationMessage(this, CommonResource.MultiUser.ip, CommonResource.MultiUser.accessToken), eNotifyType.CloudResetConnectSuccess.ToString());
                    }
                }));
            });

            //登陆云失败
            cloud_login.event_login_cloud_fails += new JRpc.LoginCloudBase.login_cloud_fails((ECR reason, string reason_str) =>
            {
                // Falls back to the reason code's description when the library gives no text.
                string tmp_error_msg = (string.IsNullOrEmpty(reason_str)) ? reason.Desc() : reason_str;
                // A failure of the first login is reported as CloudConnectFail and is not retried.
                if (isFirstLogin)
                {
                    isFirstLogin = false;

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Messenger.Default.Send(new NotificationMessage(this, reason, tmp_error_msg), eNotifyType.CloudConnectFail.ToString());
                    }));
                }
                else
                {
                    if (this.connectCount >= MaxConnectCount)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Messenger.Default.Send(new NotificationMessage(this, reason, tmp_error_msg), eNotifyType.CloudDisconnect.ToString());
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Carries the current attempt count and the limit, as a string, so
                            // listeners can show progress.
                            Messenger.Default.Send(new NotificationMessage(this, this.connectCount, MaxConnectCount.ToString()), eNotifyType.CloudResetConnectFail.ToString());
                        }));

                        //延时后再次重连
                        BackgroundWorker worker = new BackgroundWorker();
                        // Waits on a worker thread so the wait does not block the UI. The count
                        // rises before each new attempt, so a later failure eventually sees it
                        // reach MaxConnectCount.
                        worker.DoWork += new DoWorkEventHandler((sender, e) =>
                        {
                            Thread.Sleep(ResetConnectTime);
                            this.connectCount++;
                            this.cloud_login.start_login_cloud(this.userId, this.password, "");
                        });
                        worker.RunWorkerAsync();
                    }
                }
            });

            //断开登陆云
            cloud_login.event_login_cloud_disconnect += new JRpc.LoginCloudBase.login_cloud_disconnect((ECR reason) =>
            {
                // A dropped session logs in again at once with the stored credentials, counting as
                // one attempt. After a success isFirstLogin is false, so the result takes the
                // reconnect branches.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.connectCount++;
                    this.cloud_login.start_login_cloud(this.userId, this.password, "");
                }));
            });

            cloud_login.event_server_online += new JRpc.LoginCloudBase.server_online((session_id) =>
            {
                // Skipped when nobody is subscribed at the moment the library raises the event;
                // otherwise the handler runs on the UI thread.
                if (null == OnServerOnLine) return;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnServerOnLine(session_id);
                }));
            });

            cloud_login.event_server_offline += new JRpc.LoginCloudBase.server_offline((session_id) =>
            {
                if (null == OnServerOffLine) return;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnServerOffLine(session_id);
                }));
            });
        }

        #endregion 云连接

        #region 创建实例

        public static YSCloudLogin CreateInstance()
        {
            if (CacheInstance == null) CacheInstance = new YSCloudLogin();
            return CacheInstance;
        }

        #endregion 创建实例

        #region Connect

        //连接服务器
        public void Connect(string userId, string password)
        {
            isFirstLogin = true;
            this.connectCount = 0;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                // The framework is initialised only once per process, tracked by the shared flag.
                // A failed initialisation is reported and this attempt ends.
                if (!CommonResource.IsLoginFrameLoaded)
                {
                    CommonResource.IsLoginFrameLoaded = cloud_login.init_frame();
                }
                if (!CommonResource.IsLoginFrameLoaded)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Messenger.Default.Send(new NotificationMessage(this, null, "框架初始化失败."), eNotifyType.CloudConnectFail.ToString());
                    }));
                    return;
                }

                // Empty credentials are rejected before they are stored, so any earlier stored
                // credentials stay in place.
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Messenger.Default.Send(new NotificationMessage(this, null, "登陆账号、密码不能为空."), eNotifyType.CloudConnectFail.ToString());
                    }));
                    return;
                }

                this.userId = userId;
                this.password = password;

                // The outcome arrives later through the handlers set up in the constructor.
                cloud_login.start_login_cloud(this.userId, this.password, "");
            });
            worker.RunWorkerAsync();
        }

        //断开服务器
        public void DisConnect()
        {
            cloud_login.logout_cloud();
        }

        #endregion Connect
    }
}
