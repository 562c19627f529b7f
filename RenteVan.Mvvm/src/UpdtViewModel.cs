using JRpc.QueryRpcInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 版本与升级：客户端版本，以及每台服务器代理端的当前版本、新版本与升级。
    /// Results come back on the thread that created the view model (the UI thread in the program).
    /// </summary>
    public class UpdtViewModel : YSViewModelBase
    {
        private static List<UpdtViewModel> CacheInstance = new List<UpdtViewModel>();
        private static ClientVer clientVersion;

        private readonly SynchronizationContext context;

        public string machineId { get; private set; }

        [Newtonsoft.Json.JsonConstructor]
        private UpdtViewModel(string machineId)
        {
            this.machineId = machineId;
            context = SynchronizationContext.Current;
        }

        #region 静态创建入口

        /// <summary>
        /// 客户端版本（不对应服务器）
        /// </summary>
        public static UpdtViewModel CreateInstance()
        {
            return new UpdtViewModel(null);
        }

        /// <summary>
        /// 服务器的升级对象，服务器未知时为null
        /// </summary>
        public static UpdtViewModel CreateInstance(string machineId)
        {
            if (string.IsNullOrEmpty(machineId) || CommonResource.GetServer(machineId) == null)
                return null;
            lock (CacheInstance)
            {
                var vm = CacheInstance.FirstOrDefault(A => A.machineId == machineId);
                if (vm == null)
                {
                    vm = new UpdtViewModel(machineId);
                    CacheInstance.Add(vm);
                }
                return vm;
            }
        }

        public static void Remove(string machineId)
        {
            lock (CacheInstance)
            {
                CacheInstance.RemoveAll(A => A.machineId == machineId);
            }
        }

        #endregion

        #region 属性

        /// <summary>
        /// 客户端版本信息
        /// </summary>
        public ClientVer ClientVersion
        {
            get
            {
                if (clientVersion == null)
                    clientVersion = new ClientVer { NowClientVer = CommonResource.GetClientVer() };
                return clientVersion;
            }
        }

        private string nowVersion = "-";
        /// <summary>
        /// 服务端当前版本
        /// </summary>
        public string NowVersion
        {
            get { return nowVersion; }
            set { if (nowVersion != value) { nowVersion = value; RaisePropertyChanged("NowVersion"); } }
        }

        private string newVersion;
        /// <summary>
        /// 服务端最新版本
        /// </summary>
        public string NewVersion
        {
            get { return newVersion; }
            set { if (newVersion != value) { newVersion = value; RaisePropertyChanged("NewVersion"); } }
        }

        private bool existUpdt;
        /// <summary>
        /// 是否存在新版本
        /// </summary>
        public bool ExistUpdt
        {
            get { return existUpdt; }
            set { if (existUpdt != value) { existUpdt = value; RaisePropertyChanged("ExistUpdt"); } }
        }

        private string message;
        public string Message
        {
            get { return message; }
            set { if (message != value) { message = value; RaisePropertyChanged("Message"); } }
        }

        #endregion

        #region 服务端版本与升级

        /// <summary>
        /// 获取服务端当前版本
        /// </summary>
        public void AsyncGetServerNowVersion()
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            if (server == null || server.hids == null)
                return;

            string version = null;
            QueryRpcInterface qrpc = new QueryRpcInterface();
            qrpc.get_version += delegate (string cur_version, ECR ec, object user_param)
            {
                version = cur_version;
            };
            qrpc.get_version_end += delegate (ECR ec, object user_param)
            {
                Post(() =>
                {
                    if (ec)
                        NowVersion = version;
                });
            };
            qrpc.call_get_version_async(server.hids, null);
        }

        /// <summary>
        /// 检测服务端新版本，完成后回调（参数为本对象：ExistUpdt、NewVersion、Message）
        /// </summary>
        public void AsyncGetServerNewVersion(Action<UpdtViewModel> callBack = null)
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            if (server == null || server.hids == null)
            {
                ExistUpdt = false;
                Message = "服务器不存在.";
                if (callBack != null)
                    callBack(this);
                return;
            }

            string cur = null, latest = null;
            QueryRpcInterface qrpc = new QueryRpcInterface();
            qrpc.check_update += delegate (string cur_version, string new_version, ECR ec, object user_param)
            {
                cur = cur_version;
                latest = new_version;
            };
            qrpc.check_update_end += delegate (ECR ec, object user_param)
            {
                Post(() =>
                {
                    Message = ec.Desc();
                    if (ec)
                    {
                        NowVersion = cur;
                        NewVersion = latest;
                    }
                    ExistUpdt = ec && !string.IsNullOrEmpty(latest) && latest != cur;
                    if (callBack != null)
                        callBack(this);
                });
            };
            qrpc.call_check_update_async(server.hids, null);
        }

        /// <summary>
        /// 升级服务端到检测到的新版本
        /// </summary>
        public void AsyncUpdtServer(Action<JResult> callBack)
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            if (server == null || server.hids == null || string.IsNullOrEmpty(NewVersion))
            {
                if (callBack != null)
                    callBack(new JResult { Result = false, Message = "参数不正确." });
                return;
            }

            QueryRpcInterface qrpc = new QueryRpcInterface();
            qrpc.start_update_end += delegate (ECR ec, object user_param)
            {
                Post(() =>
                {
                    if (ec)
                        NowVersion = NewVersion;
                    ExistUpdt = !ec && ExistUpdt;
                    if (callBack != null)
                        callBack(new JResult { Result = ec, Message = ec.Desc() });
                });
            };
            qrpc.call_start_update_async(server.hids, NewVersion, null);
        }

        private void Post(Action action)
        {
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }

        #endregion
    }
}
