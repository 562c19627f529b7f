/*
 * Fetches version information for the local client and for remote servers, starts server and
 * client upgrades, and restarts the client. The two static members act as a shared cache:
 * ClientVersion is filled by AsyncGetClientVersion, and ServerVersion is filled by
 * AsyncGetServerVersion and GetServerCurrentVer. AsyncUpdtServer reads NewVerson from that cache,
 * so a version check for the same machine must complete before an upgrade can start. Each async
 * method reports back through its own JEventHandler event, carrying a JResult whose Tag holds the
 * related version object.
 */
using JRpc.QueryRpcInterface;
using JWCF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 升级帮助类
    /// </summary>
    public class UpdtHelper
    {
        #region ------------  公共变量 ----------------
        /// <summary>
        ///  全局客户端升级信息
        /// </summary>
        public static ClientVer ClientVersion { get; set; }
        /// <summary>
        /// 全局服务端升级信息
        /// </summary>
        public static List<ServerVer> ServerVersion { get; set; }
	    #endregion

        #region -----------  客户端升级  -----------------
        public event JEventHandler OnAsyncGetClientVersion;
        /// <summary>
        /// 异步获得客户端升级信息
        /// </summary>
        public void AsyncGetClientVersion()
        {
             // The client record is created only once, and NowClientVer is read at that point.
             // Later calls reuse the same object and only refresh NewClientVer.
             if (ClientVersion == null)
            {
                ClientVersion = new ClientVer();
                ClientVersion.NowClientVer = CommonResource.GetClientVer();
            }

            // A running YSUpdate process or an empty update address stops the check. Either case
            // raises the event at once on the calling thread, with Result false and the cached
            // ClientVersion in Tag.
            Process[] localByName = Process.GetProcessesByName(@"YSUpdate");
            string strUrl = CommonResource.GetClientUpdtUrl();

            if ((localByName != null && localByName.Length > 0) || string.IsNullOrEmpty(strUrl))
            {
                JResult res = new JResult();
                res.Result = false;
                res.Message = "更新程序正在运行中";
                res.Tag = ClientVersion;

                if (OnAsyncGetClientVersion != null)
                    OnAsyncGetClientVersion(res);
                return;
            }

            if(strUrl.ToLower().IndexOf(@"http://") == -1)
            {
                 strUrl = @"http://" + strUrl;
            }
            JWebClient cil = new JWebClient();
            // On success, the reply text in Message becomes NewClientVer. Tag is set to
            // ClientVersion in every case, so handlers can compare NowClientVer with NewClientVer.
            cil.OnSendGetCompleted += delegate(JResult pare)
            {
                if(pare.Result)
                {
                    ClientVersion.NewClientVer = pare.Message;                    
                }
                pare.Tag = ClientVersion;
                 if (OnAsyncGetClientVersion != null)
                    OnAsyncGetClientVersion(pare);                
            };
            cil.AsyncSendGet(strUrl);
        }
        public event JEventHandler OnAsyncGetServerVersion;

        /// <summary>
        /// 异步获得行代理端的版本信息
        /// </summary>
        /// <param name="machineId">代理端机器码</param>        
        public void AsyncGetServerVersion(string machineId)
        {
            // The static list is created lazily here and in GetServerCurrentVer; AsyncUpdtServer
            // treats a missing list as having no cached entry.
            if (ServerVersion == null)
            {
                ServerVersion = new List<ServerVer>();
            }

            MachineInfo server = CommonResource.GetServer(machineId);
            ServerVer version = new ServerVer
            {
                ServerKey = server.newMachineId
            };
            QueryRpcInterface qrpc = new QueryRpcInterface();
            // check_update only fills the captured version object. Reporting waits for
            // check_update_end, which turns the ECR code into Result and Message.
            qrpc.check_update += delegate(string cur_version,string new_version,ECR ec,object user_param)
            {
                version.CurrentVersion = cur_version;
                version.NewVerson = new_version;
            };
            qrpc.check_update_end += delegate(ECR ec,object user_param)
            {
                JResult res = new JResult();
                res.Result = ec;
                res.Message = ec.Desc();
                res.Tag = version;
                // Any cached entry keyed by machineId is dropped before the fresh one is added, so
                // AsyncUpdtServer later reads the newest NewVerson.
                ServerVersion.RemoveAll(
                    A => A.ServerKey == machineId
                    );
                ServerVersion.Add(version);
                // Invoke runs the handler on the UI dispatcher and blocks the RPC callback until
                // the handler returns.
                Application.Current.Dispatcher.Invoke(
                   new Action(delegate
                   {
                       if (OnAsyncGetServerVersion != null)
                           OnAsyncGetServerVersion(res);
                   })
                   );
            };
            qrpc.call_check_update_async(server.hids, null);
        }
        /// <summary>
        /// 获得服务器端当前版本
        /// </summary>
        public void GetServerCurrentVer(string machineId)
        {
            if (ServerVersion == null)
            {
                ServerVersion = new List<ServerVer>();
            }
            MachineInfo server = CommonResource.GetServer(machineId);
            string curVer = string.Empty;

            QueryRpcInterface qrpc = new QueryRpcInterface();
            // The reported version is kept in a captured local, because only the end callback
            // builds the result.
            qrpc.get_version += delegate(string version,ECR ec,object user_param)
            {
                curVer = version;
            };
            qrpc.get_version_end += delegate(ECR ec,object user_param)
            {
                JResult res = new JResult();
                res.Result = ec;
                res.Message = ec.Desc();
                ServerVer sv = new ServerVer
                {
                    ServerKey = server.newMachineId
                };
                // On success the existing cached entry is reused, so a NewVerson found by an
                // earlier AsyncGetServerVersion is kept and only CurrentVersion changes. On
                // failure Tag stays unset.
                if(ec)
                {
                    sv = ServerVersion.Where(A => A.ServerKey == machineId).FirstOrDefault();
                    if(sv == null)
                    {
                        sv = new ServerVer();
                        sv.ServerKey = server.newMachineId;
                    }
                    sv.CurrentVersion = curVer;
                    ServerVersion.RemoveAll(A => A.ServerKey == machineId);
                    ServerVersion.Add(sv);
                    res.Tag = sv;
                }
                Application.Current.Dispatcher.Invoke(
                     new Action(delegate
                     {
                         // This raises the same event as AsyncGetServerVersion, so its handlers
                         // receive results from both methods.
                         if (OnAsyncGetServerVersion != null)
                             OnAsyncGetServerVersion(res);
                     })
                     );
            };
            qrpc.call_get_version_async(server.hids, null);
        }
        #endregion

        #region -----------  服务端升级  ---------
        public event JEventHandler OnAsyncUpdtServer;
        /// <summary>
        /// 异步升级服务端
        /// </summary>
        public void AsyncUpdtServer(string machineId)
        {
            // The cache may still be null if no version query has run yet. That case is treated as
            // having no entry for the machine.
            ServerVer server = ServerVersion == null ? null : ServerVersion.Where(A => A.ServerKey == machineId).FirstOrDefault();
            JResult res = new JResult();
            res.Result = false;
            if (string.IsNullOrEmpty(machineId) || server == null)
            {
                res.Message = "参数不正确.";
                if (OnAsyncUpdtServer != null)
                    OnAsyncUpdtServer(res);
                return;
            }
            MachineInfo mac = CommonResource.GetServer(machineId);
            // An upgrade needs at least one entry in hids and a known target version. Without
            // them, failure is reported synchronously on the calling thread.
            if (mac == null || mac.hids == null || mac.hids.Length == 0 || server==null || string.IsNullOrEmpty(server.NewVerson))
            {
                res.Message = "参数不正确.";
                if (OnAsyncUpdtServer != null)
                    OnAsyncUpdtServer(res);
                return;
            }
            

            QueryRpcInterface qrpc = new QueryRpcInterface();
            
            // The same res object is filled in when the RPC ends, so Result starts as false until
            // the callback sets it.
            qrpc.start_update_end += delegate(ECR para,object user_param) 
            {
                res.Result = para;
                res.Message = para.Desc();
                Application.Current.Dispatcher.Invoke(
                  new Action(delegate
                  {
                      if (OnAsyncUpdtServer != null)
                          OnAsyncUpdtServer(res);
                  })
                  );
            };
            // The cached NewVerson is sent as the version to install.
            qrpc.call_start_update_async(mac.hids, server.NewVerson, null);
        }
        #endregion

        #region -----------  客户端升级  -----------------
        public event JEventHandler OnAsyncUpdtClient;
        /// <summary>
        /// 异步升级客户端
        /// </summary>
        public void AsyncUpdtClient()
        {
            // A background thread waits for the updater to exit without blocking the caller, and
            // it does not keep the process alive on shutdown.
            System.Threading.Thread local = new System.Threading.Thread(AsynRunClientUpdtApp);
            local.IsBackground = true;
            local.Start();
        }
        /// <summary>
        /// 异步运行客户端应用
        /// </summary>
        void AsynRunClientUpdtApp()
        {
            JResult res = new JResult();
            // The updater is run from the application's base directory. Its outcome becomes
            // Result, and the event below is raised on this background thread rather than on the
            // UI thread.
            res.Result = PublicResource.run_proc_and_wait_exit("YSUpdate.exe", string.Empty, AppDomain.CurrentDomain.BaseDirectory);
         
            if (OnAsyncUpdtClient != null)
                OnAsyncUpdtClient(res);
        }
        /// <summary>
        /// 退出客户端并跳转到客户端启动程序
        /// </summary>
        public void RunClient(string msg="")
        {
            if(!string.IsNullOrEmpty(msg))
            { 
                // The message box is modal, so the restart only happens after the user dismisses
                // it.
                MessageBox.Show(Application.Current.MainWindow as BaseWindow, msg);
                
                    Process.Start(AppDomain.CurrentDomain.BaseDirectory + Process.GetCurrentProcess().ProcessName + ".exe");
                    (Application.Current.MainWindow as BaseWindow).BaseClose();
            }
            else
            {
                // A new instance of the current executable is started from the base directory
                // before the main window closes. For a process named X, the path is BaseDirectory
                // + "X.exe".
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + Process.GetCurrentProcess().ProcessName + ".exe");
                (Application.Current.MainWindow as BaseWindow).BaseClose();
            }
       }
#endregion
    }
}
