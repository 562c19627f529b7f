/*
 * Keeps one view model per server that mirrors that server's IP blacklist and whitelist in two
 * observable collections, and sends query, add, delete and clear requests for them. CreateInstance
 * looks the server up, then returns the cached instance for its machine id or creates and caches a
 * new one. Each public operation passes a list type to a shared private helper. That helper
 * creates a fresh IpBlackListManager, subscribes to its end event and starts the remote call with
 * the server's hids. When the reply succeeds, the matching collection is updated, usually through
 * the WPF dispatcher, and the caller's callback receives the outcome. Addresses move between three
 * forms, the user's text, IpScope and IpScopeEx, through the ConvertEx overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using JRpc.IpBlackListManager;
using JRpc;
using Newtonsoft.Json;
using System.Net;

namespace RenteVan.Mvvm
{
    public class IPBlackListViewModel : YSViewModelBase
    {
        #region 公共属性
        /// <summary>
        /// 服务端的唯一标识
        /// </summary>
        public string machineId { get; private set; }

        #endregion

        #region 私有属性
        /// <summary>
        /// Static cache shared by every caller, holding at most one instance per machineId, so
        /// later CreateInstance calls for the same server get the same lists and init flags.
        /// </summary>
        private static List<IPBlackListViewModel> CacheInstance;
        /// <summary>
        /// 保存到本地化的时候的服务端信息
        /// </summary>
        private MachineInfo tmp_server { get; set; }

        /// <summary>
        /// Set as soon as the first blacklist query starts and reset only when that query fails, so
        /// a successful query runs once per instance and later calls are answered from IPBlackList.
        /// </summary>
        private bool isInitIPBlackList = false;
        private ObservableCollection<IpScopeEx> ipBlackList;
        public ObservableCollection<IpScopeEx> IPBlackList
        {
            get { return ipBlackList; }
            set
            {
                if (ipBlackList == value) { return; }
                ipBlackList = value;
                base.RaisePropertyChanged("IPBlackList");
            }
        }

        private bool isInitIPWhiteList = false;
        private ObservableCollection<IpScopeEx> ipWhiteList;
        public ObservableCollection<IpScopeEx> IPWhiteList
        {
            get { return ipWhiteList; }
            set
            {
                if (ipWhiteList == value) { return; }
                ipWhiteList = value;
                base.RaisePropertyChanged("IPWhiteList");
            }
        }

        #endregion

        #region 构造方法
        /// <summary>
        /// Private so that instances come only through CreateInstance and its cache; on a null
        /// server it returns early and leaves both collections unassigned.
        /// </summary>
        private IPBlackListViewModel(MachineInfo tmp_server)
        {
            if (tmp_server == null) { return; }
            this.tmp_server = tmp_server;
            this.machineId = tmp_server.newMachineId;

            IPBlackList = new ObservableCollection<IpScopeEx>();
            IPWhiteList = new ObservableCollection<IpScopeEx>();
        }
        #endregion

        #region 创建实例

        /// <summary>
        /// 初始化IP黑名单视图模型
        /// </summary>
        /// <returns>返回IP黑名单视图模型</returns>
        public static IPBlackListViewModel CreateInstance()
        {
            // Uses the server key held in CommonResource as the machine id.
            return CreateInstance(CommonResource.ServerKey);
        }

        /// <summary>
        /// 初始化IP黑名单视图模型
        /// </summary>
        /// <returns>返回IP黑名单视图模型</returns>
        public static IPBlackListViewModel CreateInstance(string machineId)
        {
            // A null or empty id yields null instead of an instance, so callers must check the
            // result.
            if (string.IsNullOrEmpty(machineId)) { return null; }

            MachineInfo tmp_server = CommonResource.GetServer(machineId);

            return CreateInstance(tmp_server);
        }

        /// <summary>
        /// 创建IP黑名单视图模型
        /// </summary>
        /// <param name="tmp_server">服务端信息</param>
        /// <returns>返回IP黑名单视图模型</returns>
        public static IPBlackListViewModel CreateInstance(MachineInfo tmp_server)
        {
            //原先的试图模型的源信息有误时直接退出
            if (tmp_server == null || string.IsNullOrEmpty(tmp_server.newMachineId) || tmp_server.hids == null) { return null; }

            //第一次实例化，将缓存区创建起来
            if (CacheInstance == null)
            {
                CacheInstance = new List<IPBlackListViewModel>();
            }

            //从缓存区中找出对象
            IPBlackListViewModel tmp_oMachineUpdateViewMode = (from A in CacheInstance
                                                              where A.machineId == tmp_server.newMachineId
                                                              select A).FirstOrDefault();

            //缓存区中没有找到元素时，创建对象 新的对象放入缓存区
            if (tmp_oMachineUpdateViewMode == null)
            {
                // The constructor copies newMachineId into machineId, which is the key the cache
                // lookup above compares against.
                tmp_oMachineUpdateViewMode = new IPBlackListViewModel(tmp_server);

                CacheInstance.Add(tmp_oMachineUpdateViewMode);
            }

            return tmp_oMachineUpdateViewMode;
        }
        #endregion

        #region 查询IP黑名单
        /// <summary>
        /// 异步查询黑名单
        /// </summary>
        public void call_query_ip_black_list_async(Action<bool, List<IpScopeEx>> callBack)
        {
            // A query already started or finished returns a snapshot copy of the current
            // collection, and reports success without contacting the server.
            if (isInitIPBlackList)
            {
                if (callBack != null) { callBack(true, IPBlackList.ToList()); }
                return;
            }

            // The flag is set before the reply arrives, so a second call made while this query is
            // still running gets the current, possibly still empty, list.
            isInitIPBlackList = true;

            // The collection is emptied before loading so the server reply is not appended onto
            // stale entries.
            IPBlackList.Clear();

            this.call_query_ip_list_async(IPListType.BlackList, (tmp_result, tmp_black_list) =>
            {
                if (tmp_result == false)
                {
                    // A failed query resets the flag, which makes the next call query again.
                    isInitIPBlackList = false;

                    if (callBack != null) { callBack(false, IPBlackList.ToList()); }

                    return;
                }

                // Items are added on the thread that raised the manager's end event, with no
                // dispatcher step, unlike the add, delete and clear paths.
                tmp_black_list.ForEach((A) =>
                {
                    this.IPBlackList.Add(A);
                });

                if (callBack != null) { callBack(true, IPBlackList.ToList()); }
            });
        }
        #endregion

        #region 查询IP白名单
        /// <summary>
        /// 异步查询白名单
        /// </summary>
        public void call_query_ip_white_list_async(Action<bool, List<IpScopeEx>> callBack)
        {
            if (isInitIPWhiteList)
            {
                if (callBack != null) { callBack(true, IPWhiteList.ToList()); }
                return;
            }

            isInitIPWhiteList = true;

            IPWhiteList.Clear();

            this.call_query_ip_list_async(IPListType.WhiteList, (tmp_result, tmp_black_list) =>
            {
                if (tmp_result == false)
                {
                    isInitIPWhiteList = false;

                    if (callBack != null) { callBack(false, IPWhiteList.ToList()); }

                    return;
                }

                tmp_black_list.ForEach((A) =>
                {
                    this.IPWhiteList.Add(A);
                });

                if (callBack != null) { callBack(true, IPWhiteList.ToList()); }
            });
        }
        #endregion

        #region 查询IP列表
        /// <summary>
        /// Shared by both list queries: records may come in over several query_ip_control events,
        /// are collected in tmp_black_list and are handed over once at query_ip_control_end.
        /// </summary>
        private void call_query_ip_list_async(IPListType ip_type, Action<bool, List<IpScopeEx>> callBack)
        {
            // Captured by both handlers, so this one list gathers every batch of records until the
            // end event fires.
            List<IpScopeEx> tmp_black_list = new List<IpScopeEx>();

            IpBlackListManager tmp_firewall = new IpBlackListManager();

            //查询IP名单数据的每一条记录时需要执行的代码块
            tmp_firewall.query_ip_control += (black_list, ec, user_param) =>
            {
                // An empty or null batch adds nothing; the end event still reports the collected
                // list.
                if (black_list == null || black_list.Length == 0) { return; }

                (black_list.ToList()).ForEach((A) =>
                {
                    // Each IpScope becomes an IpScopeEx carrying a display string for the UI.
                    tmp_black_list.Add(ConvertEx(A));
                });
            };

            //查询IP名单数据结束后执行的代码块
            tmp_firewall.query_ip_control_end += (ec, user_param) =>
            {
                // The end event's ec is cast to bool to give the success flag; the list passes on
                // even when it is empty.
                if (callBack != null) { callBack((bool)ec, tmp_black_list); }
            };

            //设置查询参数
            tmp_firewall.call_query_ip_control_async(tmp_server.hids, (uint)ip_type, null);
        }
        #endregion

        #region 添加IP黑名单
        /// <summary>
        /// 异步添加IP黑名单
        /// </summary>
        public void call_add_ip_black_list_async(List<string> address,Action<bool> callBack)
        {
            //判断IP黑名单列表是否初始化过
            if (isInitIPBlackList == false)
            {
                // The list is loaded first so the duplicate check in call_add_ip_list_async
                // compares against server data. The add runs whatever the query result, so after a
                // failed query duplicates are judged against an empty list.
                call_query_ip_black_list_async((tmp_result, tmp_black_list) => {

                    call_add_ip_list_async(IPListType.BlackList, address, callBack);

                });

                return;
            }

            call_add_ip_list_async(IPListType.BlackList, address, callBack);
        }

        /// <summary>
        /// 异步添加IP白名单
        /// </summary>
        public void call_add_ip_white_list_async(List<string> address, Action<bool> callBack)
        {
            //判断IP白名单列表是否初始化过
            if (isInitIPWhiteList == false)
            {
                call_query_ip_white_list_async((tmp_result, tmp_black_list) => {

                    call_add_ip_list_async(IPListType.WhiteList, address, callBack);

                });

                return;
            }

            call_add_ip_list_async(IPListType.WhiteList, address, callBack);
        }

        private void call_add_ip_list_async(IPListType ip_type, List<string> address, Action<bool> callBack)
        {
            List<IpScope> black_list = new List<IpScope>();

            foreach (string tmp_old_address in address)
            {
                bool tmp_address_exists = false;

                IpScope tmp_ip_item = ConvertEx(tmp_old_address);

                if (ip_type == IPListType.BlackList)
                {
                    // An entry counts as present only when both bounds match, so a single address
                    // inside a listed range is still sent as new.
                    tmp_address_exists = IPBlackList.FirstOrDefault(A => A.AddrBegin == tmp_ip_item.AddrBegin && A.AddrEnd == tmp_ip_item.AddrEnd) == null ? false : true;
                }

                if (ip_type == IPListType.WhiteList)
                {
                    tmp_address_exists = IPWhiteList.FirstOrDefault(A => A.AddrBegin == tmp_ip_item.AddrBegin && A.AddrEnd == tmp_ip_item.AddrEnd) == null ? false : true;
                }

                if (tmp_address_exists == false)//在名单中不存在时
                {
                    black_list.Add(tmp_ip_item);
                }
            }

            // When every address was already listed, success is reported without any remote call.
            if (black_list.Count == 0)//无添加的数据时直接返回
            {
                if (callBack != null) { callBack(true); }
                return;
            }

            // On success, ip_scopes from the overload below are handed back as tmp_white_list and
            // turned into display entries.
            call_add_ip_list_async(ip_type, black_list, (tmp_result, tmp_white_list) => {

                if (tmp_result == true)//当调用发包成功时，修改UI界面对象的值
                {
                    // The collection is changed through BeginInvoke because the manager's event
                    // may be raised off the UI thread.
                    Application.Current.Dispatcher.BeginInvoke((Action)(()=> {
                        tmp_white_list.ForEach((A) =>
                        {
                            if (ip_type == IPListType.BlackList)
                            {
                                this.IPBlackList.Add(ConvertEx(A));
                            }

                            if (ip_type == IPListType.WhiteList)
                            {
                                this.IPWhiteList.Add(ConvertEx(A));
                            }
                        });

                    }));
                }

                // Runs right after BeginInvoke schedules the UI update, so the collection may not
                // yet hold the new entries when the callback sees the result.
                if (callBack != null) { callBack(tmp_result); }
            });
        }

        /// <summary>
        /// Sends the scopes to the server and returns the same list it was given, so the caller can
        /// add exactly what was sent. An empty or null list reports failure with a null list and
        /// makes no call.
        /// </summary>
        private void call_add_ip_list_async(IPListType ip_type, List<IpScope> ip_scopes, Action<bool, List<IpScope>> callBack)
        {
            if (ip_scopes == null || ip_scopes.Count == 0)
            {
                if (callBack != null) { callBack(false, null); }
                return;
            }

            IpBlackListManager tmp_firewall = new IpBlackListManager();

            //添加IP名单数据结束后执行的代码块
            tmp_firewall.add_ip_control_end += (ec, user_param) =>
            {
                if (callBack != null) { callBack((bool)ec, ip_scopes); }
            };

            //设置参数
            tmp_firewall.call_add_ip_control_async(tmp_server.hids, (uint)ip_type, ip_scopes.ToArray(), null);
        }
        #endregion

        #region 删除IP黑名单
        public void call_delete_ip_black_list_async(List<string> lst_ips, Action<bool> callBack)
        {
            List<IpScopeEx> ip_scopes = new List<IpScopeEx>();
            lst_ips.ForEach(A => {
                // Text becomes an IpScope, then an IpScopeEx, so the deletion works on begin and
                // end numbers instead of on the exact text typed.
                IpScopeEx ip_scope = ConvertEx(ConvertEx(A));
                ip_scopes.Add(ip_scope);
            });

            call_delete_ip_black_list_async(ip_scopes, callBack);
        }

        public void call_delete_ip_black_list_async(List<IpScopeEx> ip_scopes, Action<bool> callBack)
        {
            call_delete_ip_list_async(IPListType.BlackList, ip_scopes, (tmp_result) => {
                // Both the list update and the callback run on the dispatcher, so the callback
                // sees the removed entries already gone.
                Application.Current.Dispatcher.BeginInvoke((Action)(()=> {
                    if (tmp_result == true)
                    {
                        ip_scopes.ForEach((A) => {
                            // Entries are matched by begin and end, so the parsed scopes can
                            // remove list items that are different objects.
                            IpScopeEx ip_scope = IPBlackList.FirstOrDefault(U => U.AddrBegin == A.AddrBegin && U.AddrEnd == A.AddrEnd);
                            if (ip_scope != null) { IPBlackList.Remove(ip_scope); }
                        });
                    }

                    if (callBack != null) { callBack(tmp_result); }
                }));
            });
        }

        public void call_delete_ip_white_list_async(List<string> lst_ips, Action<bool> callBack)
        {
            List<IpScopeEx> ip_scopes = new List<IpScopeEx>();
            lst_ips.ForEach(A => {
                IpScopeEx ip_scope = ConvertEx(ConvertEx(A));
                ip_scopes.Add(ip_scope);
            });

            call_delete_ip_white_list_async(ip_scopes, callBack);
        }

        public void call_delete_ip_white_list_async(List<IpScopeEx> ip_scopes, Action<bool> callBack)
        {
            call_delete_ip_list_async(IPListType.WhiteList, ip_scopes, (tmp_result) => {
                Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                    if (tmp_result == true)
                    {
                        ip_scopes.ForEach((A) => {
                            IpScopeEx ip_scope = IPWhiteList.FirstOrDefault(U => U.AddrBegin == A.AddrBegin && U.AddrEnd == A.AddrEnd);
                            if (ip_scope != null) { IPWhiteList.Remove(ip_scope); }
                        });
                    }

                    if (callBack != null) { callBack(tmp_result); }
                }));
            });
        }

        /// <summary>
        /// Shared delete helper: nulls from the IpScopeEx to IpScope conversion are dropped, and if
        /// nothing is left it reports failure without a remote call.
        /// </summary>
        private void call_delete_ip_list_async(IPListType ip_type, List<IpScopeEx> ip_scopes, Action<bool> callBack)
        {
            List<IpScope> tmp_ip_socpes = ip_scopes.Select(A => ConvertEx(A)).ToList();
            tmp_ip_socpes.RemoveAll(A => A == null);

            if (tmp_ip_socpes.Count == 0)
            {
                if (callBack != null) { callBack(false); }
                return;
            }

            IpBlackListManager tmp_firewall = new IpBlackListManager();

            //删除IP名单数据结束后执行的代码块
            tmp_firewall.del_ip_control_end += (ec, user_param) =>
            {
                if (callBack != null) { callBack((bool)ec); }
            };

            //设置发包参数
            tmp_firewall.call_del_ip_control_async(tmp_server.hids, (uint)ip_type, tmp_ip_socpes.ToArray(), null);
        }
        #endregion

        #region 清除IP黑名单
        /// <summary>
        /// Clears the whole blacklist on the server; the local collection is emptied only when the
        /// server reports success.
        /// </summary>
        public void call_clear_ip_black_list_async(Action<bool> callBack)
        {
            call_clear_ip_list_async(IPListType.BlackList, (tmp_result)=> {

                Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                    if (tmp_result == true)
                    {
                        IPBlackList.Clear();
                    }

                    if (callBack != null) { callBack(tmp_result); }
                }));
            });
        }

        public void call_clear_ip_white_list_async(Action<bool> callBack)
        {
            call_clear_ip_list_async(IPListType.WhiteList, (tmp_result) => {

                Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                    if (tmp_result == true)
                    {
                        IPWhiteList.Clear();
                    }

                    if (callBack != null) { callBack(tmp_result); }
                }));
            });
        }

        /// <summary>
        /// Needs no address data; the list type alone picks which remote list is cleared.
        /// </summary>
        private void call_clear_ip_list_async(IPListType ip_type, Action<bool> callBack)
        {
            IpBlackListManager tmp_firewall = new IpBlackListManager();

            //清除IP名单数据结束后执行的代码块
            tmp_firewall.clear_ip_control_end += (ec, user_param) =>
            {
                if (callBack != null) { callBack((bool)ec); }
            };

            tmp_firewall.call_clear_ip_control_async(tmp_server.hids, (uint)ip_type, null);
        }
        #endregion

        #region 转换IP格式
        /// <summary>
        /// Builds the display string from the numeric bounds through
        /// PublicResource.ConvertIntToString. Only AddrBegin, AddrEnd and the text are set, and
        /// TimeOut is not copied.
        /// </summary>
        private IpScopeEx ConvertEx(IpScope tmp_ipscope)
        {
            string tmp_ip_address = PublicResource.ConvertIntToString(Convert.ToInt64(tmp_ipscope.AddrBegin));
            // Only a range with different bounds shows both ends joined by "-"; a single address
            // shows one value.
            if (tmp_ipscope.AddrBegin != tmp_ipscope.AddrEnd)
            {
                tmp_ip_address = tmp_ip_address + "-" + PublicResource.ConvertIntToString(Convert.ToInt64(tmp_ipscope.AddrEnd));
            }

            return new IpScopeEx
            {
                AddrBegin = tmp_ipscope.AddrBegin,
                AddrEnd = tmp_ipscope.AddrEnd,
                IPAddress = tmp_ip_address
            };
        }

        /// <summary>
        /// Reverse mapping used before sending to the server; TimeOut is copied here, and a null
        /// input gives null, which the delete helper then removes.
        /// </summary>
        private IpScope ConvertEx(IpScopeEx tmp_ipscope)
        {
            if (tmp_ipscope == null) { return null; }
            return new IpScope
            {
                AddrBegin = tmp_ipscope.AddrBegin,
                AddrEnd = tmp_ipscope.AddrEnd,
                TimeOut = tmp_ipscope.TimeOut
            };
        }

        private IpScope ConvertEx(string ip_address)
        {
            string[] tmp_address_array = ip_address.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = tmp_address_array.Length - 1; i >= 0; i--)
            {
                List<string> tmp_address_item = tmp_address_array[i].Split('.').ToList();
                for (int j = tmp_address_item.Count - 1; j >= 0; j--)
                {
                    if (tmp_address_item[j].Length > 2 && tmp_address_item[j].Substring(0, 2) == "00")
                    {
                        tmp_address_item[j] = tmp_address_item[j].Substring(2);
                    }
                    // Runs after the "00" check, so "001" first becomes "1", while the length test
                    // keeps a lone "0" intact.
                    if (tmp_address_item[j].Length > 1 && tmp_address_item[j].Substring(0, 1) == "0")
                    {
                        tmp_address_item[j] = tmp_address_item[j].Substring(1);
                    }
                }
                tmp_address_array[i] = string.Join(".", tmp_address_item);
            }

            IpScope tmp_ipscope = new IpScope();

            tmp_ipscope.AddrBegin = System.Convert.ToUInt32(PublicResource.ConvertIPToInt(tmp_address_array[0]));
            // With no second part, the scope covers one address, so begin and end are equal.
            if (tmp_address_array.Length <= 1)
            {
                tmp_ipscope.AddrEnd = tmp_ipscope.AddrBegin;
            }
            else
            {
                tmp_ipscope.AddrEnd = System.Convert.ToUInt32(PublicResource.ConvertIPToInt(tmp_address_array[1]));
            }

            return tmp_ipscope;
        }
        #endregion
    }
}
