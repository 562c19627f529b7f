/*
 * Wraps one LoginBase session. The constructor picks a key and hooks the library's success and
 * failure callbacks. Connect runs init_frame, at most once per process through
 * CommonResource.IsLoginFrameLoaded, and then start_login on a BackgroundWorker. The isFirstLogin
 * flag separates the first attempt from reconnects. A first failure raises OnConnectFail without
 * retrying. Later failures retry with the saved credentials until ConnectCount reaches
 * MaxConnectCount, and then OnDisconnnet is raised. Each success resets the counter.
 */
using System;
using System.Windows;
using System.ComponentModel;
using JRpc.LoginBase;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 登录服务端并处理登录中的特殊问题。例如，登陆失败重新登录
    /// </summary>
    public class YSLogin
    {
        /// <summary>
        /// 登录失败次数
        /// </summary>
        const int MaxConnectCount = 10;
        /// <summary>
        /// Milliseconds passed to Thread.Sleep, so each delayed retry waits 10 seconds.
        /// </summary>
        const int ResetConnectTime = 10000;

        public string LoginKey { get; private set; }

        public event EventHandler OnConnectFail;
        public event EventHandler OnConnectSuccess;

        public event EventHandler OnDisconnnet;
        public event EventHandler OnResetConnectFail;
        public event EventHandler OnResetConnectSuccess;

        private LoginBase login;

        /// <summary>
        /// 登录连接端口次数
        /// </summary>
        private int m_connectCount;

        public int ConnectCount
        {
            get
            {
                return m_connectCount;
            }
            private set
            {
                m_connectCount = value;
            }
        }

        /// <summary>
        /// 登录错误信息
        /// </summary>
        public ECR LoginError { get; private set; }

        /// <summary>
        /// 登录服务器
        /// </summary>
        private MachineInfo _server;

        public MachineInfo server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// 通过当前主机ID构建
        /// </summary>
        public YSLogin()
        {
            string key = CommonResource.ServerKey;
            if (String.IsNullOrEmpty(key))  //如果连接页面传递的主机览ID为空就用新生成的ID
            {
                key = PublicResource.GetNewGuid();
            }
            
            Login_Loaded(key);
        }

        /// <summary>
        /// 通过 guid 构建
        /// </summary>
        /// <param name="key"></param>
        public YSLogin(string key)
        {
            Login_Loaded(key);
        }

        private void Login_Loaded(string key)
        {
            // A null or empty key also falls back to a new GUID, so LoginKey is never left empty.
            if (!String.IsNullOrEmpty(key))
            {
                LoginKey = key;
            }
            else
            {
                LoginKey = PublicResource.GetNewGuid();
            }
            login = new LoginBase();

            login.event_login_fails += new login_fails(login_event_login_fails);
            login.event_login_success += new login_success(login_event_login_success);
        }

        /// <summary>
        /// Resetting the counter means a later disconnection gets the full set of retries again.
        /// </summary>
        private void login_event_login_success()
        {
            ConnectCount = 0;
            // The flag turns false only on a success, so a first-attempt failure leaves it true
            // and the caller must call Connect again.
            if (isFirstLogin)
            {
                isFirstLogin = false;

                if (OnConnectSuccess != null)
                {
                    OnConnectSuccess(this, new EventArgs());
                }
            }
            else
            {
                if (OnResetConnectSuccess != null)
                {
                    OnResetConnectSuccess(this, new EventArgs());
                }
            }
        }

        private bool isFirstLogin = true;

        private void login_event_login_fails(uint reason)
        {
            ECR err = new ECR(reason);
            // The error is stored before any event is raised, so handlers can read LoginError.
            LoginError = err;
            if (isFirstLogin == true)
            {
                if (OnConnectFail != null)
                {
                    OnConnectFail(this, new EventArgs());
                }
            }
            else
            {
                // Trace: a reconnect failure at count 0 retries at once and sets the count to 1;
                // failures at counts 1 to 9 each sleep, retry and count up; a failure at count 10
                // raises OnDisconnnet and stops. That makes ten retries in all, nine of them
                // delayed.
                if (ConnectCount >= MaxConnectCount)
                {
                    if (OnDisconnnet != null)
                    {
                        OnDisconnnet(this, new EventArgs());
                    }
                    return;
                }
                if (ConnectCount >= 1)    //每次重连会暂停10秒
                {
                    // Sleeps on whichever thread delivered the failure callback, which blocks that
                    // thread for the full delay.
                    System.Threading.Thread.Sleep(ResetConnectTime);
                }
                // The latest passwordAgain of the registered host is copied in before the retry.
                var tmp_server = CommonResource.GetServer(server.newMachineId);
                if (tmp_server != null)
                {
                    server.passwordAgain = tmp_server.passwordAgain;
                }
                login.start_login(server.session, server.userName, server.password, server.passwordAgain);
                ConnectCount += 1;
                // Raised once each retry has been started, not when that retry's own result is
                // known.
                if (OnResetConnectFail != null)
                {
                    OnResetConnectFail(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// MachineInfo方式登录
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        public void Connect(MachineInfo server)
        {
            // Resetting the flag sends a failure of this attempt to OnConnectFail rather than to
            // the retry path.
            isFirstLogin = true;
            this.server = server;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (d, e) =>
            {
                if (CommonResource.IsLoginFrameLoaded == false)
                {
                    // The flag is static and stays false if init_frame returns false, so the next
                    // Connect tries again.
                    CommonResource.IsLoginFrameLoaded = login.init_frame();
                }
                login.start_login(server.session, server.userName, server.password, server.passwordAgain);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// IP及账户密码方式登录
        /// </summary>
        /// <param name="hids"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="passwordAgain"></param>
        public void Connect(string[] hids , string userName, string password, string passwordAgain)
        {
            this.server = new MachineInfo() { ip = hids[0].Substring(4), session = hids[0], userName = userName, password =  password , passwordAgain = passwordAgain};
            this.Connect(this.server);
        }

        /// <summary>
        /// 释放内存
        /// </summary>
        /// <param name="callBack"></param>
        public void Release(string[] hids, Action<object> callBack = null)
        {
            // Both branches call release; a non-null hids only decides whether the callback runs,
            // and its contents are not read.
            if (hids == null)
            {
                login.release();
                return;
            }
            login.release();
            if (callBack != null)
            {
                callBack(this);
            }
        }
    }
}
