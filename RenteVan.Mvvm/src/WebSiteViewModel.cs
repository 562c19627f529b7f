/*
 * Keeps one cached view model per machine id that lists the web sites found on that machine and
 * answers lookups against that list. The static CreateInstance overloads resolve a MachineInfo
 * through CommonResource. They reuse a cached instance with the same machine id or build a new
 * one, and construction starts a background load at once. A load clears CacheWebSites and asks
 * ServerFilterViewModel which web servers are present. For each one it calls a WebServerManager
 * RPC, maps the entries to WebSiteInfo and adds them. Lookups lock CacheWebSites and match by
 * name, path or host, while Reload refreshes an instance and Remove disposes and drops cached
 * instances.
 */
using GalaSoft.MvvmLight;
using JRpc.WebServerManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RenteVan.Mvvm
{
    public class WebSiteViewModel : YSViewModelBase
    {
        /// <summary>
        /// Shared by every caller in the process; CreateInstance searches it by machine id before
        /// adding, so repeated calls with the same id return the same object.
        /// </summary>
        private static List<WebSiteViewModel> CacheInstance;

        //当前加载状态 0：加载完 1：正在加载
        private int state = 0;

        /// <summary>
        /// Set only when the constructor receives a valid server and stays null otherwise; it is
        /// the key searched in CacheInstance and is copied into ServerKey on each WebSiteInfo.
        /// </summary>
        public string machineId { get; private set; }

        /// <summary>
        /// Written by the per-server fetch methods on a background thread and read by the lookup
        /// methods, both locking on this list object; Dispose sets it to null and each fetch method
        /// recreates it when null.
        /// </summary>
        public List<WebSiteInfo> CacheWebSites { get; private set; }

        /// <summary>
        /// The list is created before the validity check, so a rejected server still yields an
        /// empty non-null list; with a valid server the first load starts without being awaited, so
        /// the list may still be empty when CreateInstance returns.
        /// </summary>
        private WebSiteViewModel(MachineInfo tmp_server)
        {
            if (CacheWebSites == null)
            {
                CacheWebSites = new List<WebSiteInfo>();
            }

            if (tmp_server == null || string.IsNullOrEmpty(tmp_server.newMachineId) || tmp_server.hids == null)
                return;

            machineId = tmp_server.newMachineId;
            AsyncGetWebSites();
        }

        public static WebSiteViewModel CreateInstance()
        {
            // Uses the machine currently held in CommonResource.ServerKey.
            return CreateInstance(CommonResource.ServerKey);
        }

        public static WebSiteViewModel CreateInstance(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
            {
                return null;
            }

            // A null MachineInfo here makes the next overload return null.
            MachineInfo tmp_server = CommonResource.GetServer(machineId);

            return CreateInstance(tmp_server);
        }

        public static WebSiteViewModel CreateInstance(MachineInfo tmp_server)
        {
            // Same validity test as the constructor; null means no instance is created or cached.
            if (tmp_server == null || string.IsNullOrEmpty(tmp_server.newMachineId) || tmp_server.hids == null)
            {
                return null;
            }

            if (CacheInstance == null)
            {
                CacheInstance = new List<WebSiteViewModel>();
            }

            // Exact, case-sensitive id match; a new instance is cached right after construction,
            // while its first load may still be running.
            var result = CacheInstance.Where(A => A.machineId == tmp_server.newMachineId).FirstOrDefault();
            if (result == null)
            {
                result = new WebSiteViewModel(tmp_server);
                CacheInstance.Add(result);
            }

            return result;
        }

        /// <summary>
        /// 是否已加载完毕（不处于异步加载中）
        /// </summary>
        public bool IsGetSitesAsync()
        {
            // True when no load is in progress, that is when state is anything other than 1.
            return state != 1;
        }
        
        public void AsyncGetWebSites(Action callBack = null)
        {
            // A load is already running: the callback fires at once on the caller's thread, before
            // that load finishes, and no second load is started.
            if (state == 1)
            {
                callBack?.Invoke();
                return;
            }

            // Set before the worker starts so that a call made meanwhile sees the load as running.
            state = 1;
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += (d, e) =>
            {
                // Loads of one instance run one at a time under this object's lock; the callback
                // runs inside the lock after state is reset, so it sees the finished list and
                // IsGetSitesAsync returns true.
                lock (this)
                {
                    try
                    {
                        GetWebSites();
                    }
                    finally
                    {
                        // Reset in finally so an exception from GetWebSites does not leave the
                        // instance marked as loading; such an exception skips the callback.
                        state = 0;
                    }

                    callBack?.Invoke();
                }
            };

            // Returns immediately; DoWork runs on a thread-pool thread.
            work.RunWorkerAsync();
        }

        private void GetWebSites()
        {
            if (CacheWebSites == null)
            {
                CacheWebSites = new List<WebSiteInfo>();
            }

            // The whole cache is emptied first, so lookups made during a load see a partial list
            // that grows as each server type is added.
            lock (CacheWebSites)
            {
                CacheWebSites.Clear();
            }

            // The server is looked up again by id, so each load uses the current MachineInfo
            // rather than the one passed at construction.
            MachineInfo tmp_server = CommonResource.GetServer(machineId);
            if (tmp_server == null || tmp_server.hids == null)
                return;

            // A non-empty version string for a server type enables its fetch; IIS also requires a
            // Windows server.
            var checkModel = ServerFilterViewModel.CreateInstance(machineId);
            if (checkModel == null)
                return;

            //IIS
            if (!string.IsNullOrEmpty(checkModel.IISVersion) && tmp_server.ServerOS == OSType.ePLANTFORM_WINDOWS)
                GetIISWebSites(tmp_server);

            //Apache
            if (!string.IsNullOrEmpty(checkModel.ApacheVersion))
                GetApacheWebSites(tmp_server);

            //Nginx
            if (!string.IsNullOrEmpty(checkModel.NginxVersion))
                GetNginxWebSites(tmp_server);

            //Tengine
            if (!string.IsNullOrEmpty(checkModel.TengineVersion))
                GetTengineWebSites(tmp_server);

            state = 0;
        }

        /// <summary>
        /// Replaces only the IIS entries, so it can be called on its own to refresh IIS without
        /// touching other server types.
        /// </summary>
        public void GetIISWebSites(MachineInfo server)
        {
            if (CacheWebSites == null)
            {
                CacheWebSites = new List<WebSiteInfo>();
            }

            //网站信息
            List<RpcIIsWebSite> iisWebSiteList;

            lock (CacheWebSites)
            {
                CacheWebSites.RemoveAll(U => U.WebType == WebSiteType.IIS);
            }
            iisWebSiteList = new List<RpcIIsWebSite>();
            WebServerManager webManager = new WebServerManager();
            // The RPC fills the list passed in; an empty result leaves the cache with no IIS
            // entries.
            webManager.call_enum_iis_server_website(server.hids, iisWebSiteList, true);
            if (iisWebSiteList == null || iisWebSiteList.Count == 0)
                return;

            iisWebSiteList.ToList().ForEach(A =>
            {
                WebSiteInfo webInfo = new WebSiteInfo()
                {
                    ServerKey = machineId,
                    SiteName = A.host,
                    Host = A.host,
                    IP = A.ip,
                    Port = A.port,
                    Path = A.physical_path,
                    WebType = WebSiteType.IIS,
                    State = A.state,
                };
                // Fallback names: an entry without a host gets Host "ip:port", e.g. IP x and port
                // 8080 give "x:8080", and an empty SiteName then takes that Host.
                if (string.IsNullOrEmpty(webInfo.Host))
                {
                    webInfo.Host = string.Format("{0}:{1}", webInfo.IP, webInfo.Port);
                }
                if (string.IsNullOrEmpty(webInfo.SiteName))
                {
                    webInfo.SiteName = webInfo.Host;
                }

                lock (CacheWebSites)
                {
                    // An entry is skipped when its server key, site name and path all equal those
                    // of a cached one; the comparison is case-sensitive, so entries that differ
                    // only in case are both kept.
                    if (CacheWebSites.FirstOrDefault(U => U.ServerKey == webInfo.ServerKey && U.SiteName == webInfo.SiteName && U.Path == webInfo.Path) == null)
                    {
                        CacheWebSites.Add(webInfo);
                    }
                }
            });
        }

        /// <summary>
        /// Same steps as GetIISWebSites for Apache virtual hosts, with the document root as Path
        /// and no State set; GetWebSites applies no Windows check here.
        /// </summary>
        public void GetApacheWebSites(MachineInfo server)
        {
            if (CacheWebSites == null)
            {
                CacheWebSites = new List<WebSiteInfo>();
            }

            //网站信息
            List<RpcApacheVirtualHost> iisWebSiteList;

            lock (CacheWebSites)
            {
                CacheWebSites.RemoveAll(U => U.WebType == WebSiteType.Apache);
            }
            iisWebSiteList = new List<RpcApacheVirtualHost>();
            WebServerManager webManager = new WebServerManager();
            webManager.call_enum_apache_virtual_host(server.hids, iisWebSiteList, true);
            if (iisWebSiteList == null || iisWebSiteList.Count == 0)
                return;

            iisWebSiteList.ForEach(A =>
            {
                WebSiteInfo webInfo = new WebSiteInfo()
                {
                    ServerKey = machineId,
                    SiteName = A.host,
                    IP = A.ip,
                    Host = A.host,
                    Port = A.port,
                    Path = A.document,
                    WebType = WebSiteType.Apache
                };
                if (string.IsNullOrEmpty(webInfo.Host))
                {
                    webInfo.Host = string.Format("{0}:{1}", webInfo.IP, webInfo.Port);
                }
                if (string.IsNullOrEmpty(webInfo.SiteName))
                {
                    webInfo.SiteName = webInfo.Host;
                }

                lock (CacheWebSites)
                {
                    if (CacheWebSites.FirstOrDefault(U => U.ServerKey == webInfo.ServerKey && U.SiteName == webInfo.SiteName && U.Path == webInfo.Path) == null)
                    {
                        CacheWebSites.Add(webInfo);
                    }
                }
            });
        }

        /// <summary>
        /// Nginx and Tengine fetches reuse the RpcApacheVirtualHost shape and map it exactly as the
        /// Apache method does, differing only in the RPC called and the WebType removed and
        /// assigned.
        /// </summary>
        public void GetNginxWebSites(MachineInfo server)
        {
            if (CacheWebSites == null)
            {
                CacheWebSites = new List<WebSiteInfo>();
            }

            //网站信息
            List<RpcApacheVirtualHost> iisWebSiteList;

            lock (CacheWebSites)
            {
                CacheWebSites.RemoveAll(U => U.WebType == WebSiteType.Nginx);
            }
            iisWebSiteList = new List<RpcApacheVirtualHost>();
            WebServerManager webManager = new WebServerManager();
            webManager.call_enum_nginx_virtual_host(server.hids, iisWebSiteList, true);
            if (iisWebSiteList == null || iisWebSiteList.Count == 0)
                return;

            iisWebSiteList.ForEach(A =>
            {
                WebSiteInfo webInfo = new WebSiteInfo()
                {
                    ServerKey = machineId,
                    SiteName = A.host,
                    IP = A.ip,
                    Host = A.host,
                    Port = A.port,
                    Path = A.document,
                    WebType = WebSiteType.Nginx
                };
                if (string.IsNullOrEmpty(webInfo.Host))
                {
                    webInfo.Host = string.Format("{0}:{1}", webInfo.IP, webInfo.Port);
                }
                if (string.IsNullOrEmpty(webInfo.SiteName))
                {
                    webInfo.SiteName = webInfo.Host;
                }

                lock (CacheWebSites)
                {
                    if (CacheWebSites.FirstOrDefault(U => U.ServerKey == webInfo.ServerKey && U.SiteName == webInfo.SiteName && U.Path == webInfo.Path) == null)
                    {
                        CacheWebSites.Add(webInfo);
                    }
                }
            });
        }

        /// <summary>
        /// Tengine counterpart of GetNginxWebSites.
        /// </summary>
        public void GetTengineWebSites(MachineInfo server)
        {
            if (CacheWebSites == null)
            {
                CacheWebSites = new List<WebSiteInfo>();
            }

            //网站信息
            List<RpcApacheVirtualHost> iisWebSiteList;

            lock (CacheWebSites)
            {
                CacheWebSites.RemoveAll(U => U.WebType == WebSiteType.Tengine);
            }
            iisWebSiteList = new List<RpcApacheVirtualHost>();
            WebServerManager webManager = new WebServerManager();
            webManager.call_enum_tengine_virtual_host(server.hids, iisWebSiteList, true);
            if (iisWebSiteList == null || iisWebSiteList.Count == 0)
                return;

            iisWebSiteList.ForEach(A =>
            {
                WebSiteInfo webInfo = new WebSiteInfo()
                {
                    ServerKey = machineId,
                    SiteName = A.host,
                    IP = A.ip,
                    Host = A.host,
                    Port = A.port,
                    Path = A.document,
                    WebType = WebSiteType.Tengine
                };
                if (string.IsNullOrEmpty(webInfo.Host))
                {
                    webInfo.Host = string.Format("{0}:{1}", webInfo.IP, webInfo.Port);
                }
                if (string.IsNullOrEmpty(webInfo.SiteName))
                {
                    webInfo.SiteName = webInfo.Host;
                }

                lock (CacheWebSites)
                {
                    if (CacheWebSites.FirstOrDefault(U => U.ServerKey == webInfo.ServerKey && U.SiteName == webInfo.SiteName && U.Path == webInfo.Path) == null)
                    {
                        CacheWebSites.Add(webInfo);
                    }
                }
            });
        }

        public WebSiteInfo GetWebSiteByName(string siteName)
        {
            // Returns null without locking when the cache is null or empty or the name is empty.
            if (CacheWebSites == null || CacheWebSites.Count == 0 || string.IsNullOrEmpty(siteName))
            {
                return null;
            }
            // Four rules are tried in order and the first hit wins: case-insensitive site name,
            // exact path, the longest cached path contained in the argument, then host; entries
            // with a blank Path are skipped by both path rules.
            lock (CacheWebSites)
            {
                //匹配网站名称相同的
                var result = CacheWebSites.Where(A => A.SiteName.ToLower() == siteName.ToLower()).FirstOrDefault();
                if (result != null)
                    return result;

                //匹配路径完全相同的
                result = CacheWebSites.Where(A => !string.IsNullOrEmpty(A.Path.Trim()) && siteName.ToLower() == A.Path.ToLower()).FirstOrDefault();
                // Contains is a plain substring test. With cached paths c:\www and c:\www\blog,
                // the argument c:\www\blog\index.php contains both, and c:\www\blog wins as the
                // longer path (11 characters against 6).
                if (result == null)
                {
                    //匹配路径是包含的，取最长的
                    result = CacheWebSites.Where(A => !string.IsNullOrEmpty(A.Path.Trim()) && siteName.ToLower().Contains(A.Path.ToLower())).OrderByDescending(A => A.Path.Length).FirstOrDefault();
                }

                if (result == null)
                {
                    //匹配网站域名相同的
                    result = CacheWebSites.Where(A => A.Host.ToLower() == siteName.ToLower()).FirstOrDefault();
                }

                return result;
            }
        }

        /// <summary>
        /// Same rules as GetWebSiteByName without the site-name step, so an argument equal only to
        /// a site's name is not matched.
        /// </summary>
        public WebSiteInfo GetWebSiteByPath(string path)
        {
            if (CacheWebSites == null || CacheWebSites.Count == 0 || string.IsNullOrEmpty(path))
            {
                return null;
            }

            lock (CacheWebSites)
            {
                //匹配路径完全相同的
                var result = CacheWebSites.Where(A => !string.IsNullOrEmpty(A.Path.Trim()) && path.ToLower() == A.Path.ToLower()).FirstOrDefault();
                if (result == null)
                {
                    //匹配路径是包含的，取最长的
                    result = CacheWebSites.Where(A => !string.IsNullOrEmpty(A.Path.Trim()) && path.ToLower().Contains(A.Path.ToLower())).OrderByDescending(A => A.Path.Length).FirstOrDefault();
                }

                if (result == null)
                {
                    //匹配网站域名相同的
                    result = CacheWebSites.Where(A => A.Host.ToLower() == path.ToLower()).FirstOrDefault();
                }

                return result;
            }
        }

        public WebSiteInfo GetWebSite(string siteName, string path)
        {
            if (string.IsNullOrEmpty(siteName) || string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (CacheWebSites == null || CacheWebSites.Count == 0)
            {
                return null;
            }

            // Needs a case-insensitive name match plus a path that equals or contains the cached
            // path; unlike the other lookups it takes the first such entry, not the one with the
            // longest path.
            lock (CacheWebSites)
            {
                //匹配网站名称相同且路径相同或包含的
                var result = CacheWebSites.Where(A => A.SiteName.ToLower() == siteName.ToLower() && (A.Path.ToLower() == path.ToLower() || path.ToLower().Contains(A.Path.ToLower()))).FirstOrDefault();
                return result;
            }
        }
        

        /// <summary>
        /// An existing instance is refreshed in place and returned before its load finishes. An
        /// unknown id goes through CreateInstance, whose constructor starts the first load. Null
        /// comes back for an empty id or one that does not resolve to a valid server.
        /// </summary>
        public static WebSiteViewModel Reload(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
            {
                return null;
            }

            WebSiteViewModel getInstance = null;
            if (CacheInstance != null && CacheInstance.Count > 0)
            {
                getInstance = CacheInstance.Where(A => A.machineId == machineId).FirstOrDefault();
            }

            if (getInstance != null)
            {
                getInstance.AsyncGetWebSites();
            }
            else
            {
                getInstance = CreateInstance(machineId);
            }

            return getInstance;
        }

        /// <summary>
        /// With no id, every cached instance is disposed and the static list emptied; otherwise
        /// only the first instance whose id is empty or equals the argument is disposed and
        /// removed.
        /// </summary>
        public static void Remove(string machineId = "")
        {
            if (CacheInstance == null || CacheInstance.Count == 0)
                return;

            if (string.IsNullOrEmpty(machineId))
            {
                for (int i = CacheInstance.Count - 1; i >= 0; i--)
                {
                    CacheInstance[i].Dispose();
                    CacheInstance[i] = null;
                }
                CacheInstance.Clear();
                return;
            }

            var instance = CacheInstance.Where(A => string.IsNullOrEmpty(A.machineId) || A.machineId == machineId).FirstOrDefault();
            if (instance == null)
                return;

            instance.Dispose();
            CacheInstance.Remove(instance);
        }

        /// <summary>
        /// Drops the site list; a fetch that runs on this instance afterwards recreates it as a new
        /// empty list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (CacheWebSites != null)
            {
                CacheWebSites.Clear();
                CacheWebSites = null;
            }
            base.Dispose(disposing);
        }
    }
}
