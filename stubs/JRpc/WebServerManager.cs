// Stand-in for the agent RPC library's web server manager (JRpc.WebServerManager): the host's IIS,
// Apache, Nginx, Tengine and other web server ("web_servers" in agent-data.json: installed,
// version, whether the protection module is in, web sites), kept per server. Installing or
// uninstalling the module and restarting a server change that state.
// Not the real library; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.WebServerManager
{
    /// <summary>An IIS web site.</summary>
    public partial class RpcIIsWebSite
    {
        public string host { get; set; }
        public string ip { get; set; }
        public string port { get; set; }
        public string physical_path { get; set; }
        public string state { get; set; }
    }

    /// <summary>An Apache, Nginx or Tengine virtual host.</summary>
    public partial class RpcApacheVirtualHost
    {
        public string host { get; set; }
        public string ip { get; set; }
        public string port { get; set; }
        public string document { get; set; }
    }

    public partial class WebServerManager
    {
        public event Action<string, ECR, object> get_iis_version, get_apache_version, get_nginx_version, get_tengine_version;
        public event Action<ECR, object> get_iis_version_end, get_apache_version_end, get_nginx_version_end, get_tengine_version_end;
        public event Action<bool, ECR, object> is_iis_filter_install, is_apache_filter_install, is_nginx_filter_install, is_tengine_filter_install, is_other_filter_install;
        public event Action<ECR, object> is_iis_filter_install_end, is_apache_filter_install_end, is_nginx_filter_install_end, is_tengine_filter_install_end, is_other_filter_install_end;
        public event Action<ECR, object> install_iis_module_end, install_apache_module_end, install_nginx_module_end, install_tengine_module_end, install_other_module_end;
        public event Action<ECR, object> uinstall_iis_module_end, uninstall_apache_module_end, uninstall_nginx_module_end, uninstall_tengine_module_end, uninstall_other_module_end;
        public event Action<ECR, object> restart_iis_server_end, restart_apache_server_end, restart_nginx_server_end, restart_tengine_server_end, restart_other_server_end;
        public event Action<bool, ECR, object> reload_nginx_plugin;
        public event Action<ECR, object> reload_nginx_plugin_end;

        public void call_get_iis_version_async(string[] hids, object user_param = null) { Version(hids, "iis", get_iis_version, get_iis_version_end, user_param); }
        public void call_get_apache_version_async(string[] hids, object user_param = null) { Version(hids, "apache", get_apache_version, get_apache_version_end, user_param); }
        public void call_get_nginx_version_async(string[] hids, object user_param = null) { Version(hids, "nginx", get_nginx_version, get_nginx_version_end, user_param); }
        public void call_get_tengine_version_async(string[] hids, object user_param = null) { Version(hids, "tengine", get_tengine_version, get_tengine_version_end, user_param); }

        public void call_is_iis_filter_install_async(string[] hids, object user_param = null) { Filter(hids, "iis", is_iis_filter_install, is_iis_filter_install_end, user_param); }
        public void call_is_apache_filter_install_async(string[] hids, object user_param = null) { Filter(hids, "apache", is_apache_filter_install, is_apache_filter_install_end, user_param); }
        public void call_is_nginx_filter_install_async(string[] hids, object user_param = null) { Filter(hids, "nginx", is_nginx_filter_install, is_nginx_filter_install_end, user_param); }
        public void call_is_tengine_filter_install_async(string[] hids, object user_param = null) { Filter(hids, "tengine", is_tengine_filter_install, is_tengine_filter_install_end, user_param); }
        public void call_is_other_filter_install_async(string[] hids, object user_param = null) { Filter(hids, "other", is_other_filter_install, is_other_filter_install_end, user_param); }

        public void call_install_iis_module_async(string[] hids, object user_param = null) { Change(hids, "iis", A => A["filter"] = true, install_iis_module_end, user_param); }
        public void call_install_apache_module_async(string[] hids, object user_param = null) { Change(hids, "apache", A => A["filter"] = true, install_apache_module_end, user_param); }
        public void call_install_nginx_module_async(string[] hids, object user_param = null) { Change(hids, "nginx", A => A["filter"] = true, install_nginx_module_end, user_param); }
        public void call_install_tengine_module_async(string[] hids, object user_param = null) { Change(hids, "tengine", A => A["filter"] = true, install_tengine_module_end, user_param); }
        public void call_install_other_module_async(string[] hids, object user_param = null) { Change(hids, "other", A => A["filter"] = true, install_other_module_end, user_param); }

        public void call_uinstall_iis_module_async(string[] hids, object user_param = null) { Change(hids, "iis", A => A["filter"] = false, uinstall_iis_module_end, user_param); }
        public void call_uninstall_apache_module_async(string[] hids, object user_param = null) { Change(hids, "apache", A => A["filter"] = false, uninstall_apache_module_end, user_param); }
        public void call_uninstall_nginx_module_async(string[] hids, object user_param = null) { Change(hids, "nginx", A => A["filter"] = false, uninstall_nginx_module_end, user_param); }
        public void call_uninstall_tengine_module_async(string[] hids, object user_param = null) { Change(hids, "tengine", A => A["filter"] = false, uninstall_tengine_module_end, user_param); }
        public void call_uninstall_other_module_async(string[] hids, object user_param = null) { Change(hids, "other", A => A["filter"] = false, uninstall_other_module_end, user_param); }

        // A restart starts every site of that server.
        public void call_restart_iis_server_async(string[] hids, object user_param = null) { Change(hids, "iis", Restart, restart_iis_server_end, user_param); }
        public void call_restart_apache_server_async(string[] hids, object user_param = null) { Change(hids, "apache", Restart, restart_apache_server_end, user_param); }
        public void call_restart_nginx_server_async(string[] hids, object user_param = null) { Change(hids, "nginx", Restart, restart_nginx_server_end, user_param); }
        public void call_restart_tengine_server_async(string[] hids, object user_param = null) { Change(hids, "tengine", Restart, restart_tengine_server_end, user_param); }
        public void call_restart_other_server_async(string[] hids, object user_param = null) { Change(hids, "other", Restart, restart_other_server_end, user_param); }

        /// <summary>Reloads the protection module into Nginx: succeeds when it is installed there.</summary>
        public void call_reload_nginx_plugin_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                bool done = false;
                ECR ecr;
                lock (Agent.Sync)
                {
                    JObject server = Server(hids, "nginx");
                    ecr = (bool)server["installed"] ? ECR.OK : ec.E_NOT_FOUND;
                    if (ecr)
                        done = (bool)server["filter"];
                }
                reload_nginx_plugin?.Invoke(done, ecr, user_param);
                reload_nginx_plugin_end?.Invoke(ecr, user_param);
            });
        }

        public ECR call_enum_iis_server_website(string[] hids, List<RpcIIsWebSite> sites, bool wait = true, object user_param = null) { return Sites(hids, "iis", sites); }
        public ECR call_enum_apache_virtual_host(string[] hids, List<RpcApacheVirtualHost> hosts, bool wait = true, object user_param = null) { return Sites(hids, "apache", hosts); }
        public ECR call_enum_nginx_virtual_host(string[] hids, List<RpcApacheVirtualHost> hosts, bool wait = true, object user_param = null) { return Sites(hids, "nginx", hosts); }
        public ECR call_enum_tengine_virtual_host(string[] hids, List<RpcApacheVirtualHost> hosts, bool wait = true, object user_param = null) { return Sites(hids, "tengine", hosts); }

        /// <summary>The state of one web server of the host ("iis", "apache", "nginx", "tengine", "other"); a Linux host has no IIS. Callers lock Agent.Sync.</summary>
        internal static JObject Server(string[] hids, string name)
        {
            JObject server = (JObject)Agent.Section<JObject>(hids, "web_servers")[name];
            if (name == "iis" && JRpc.ServerBaseInfo.ServerBaseInfo.IsLinux(hids))
            {
                server["installed"] = false;
                server["version"] = "";
            }
            return server;
        }

        static void Restart(JObject server)
        {
            foreach (JToken site in server["sites"] ?? new JArray())
                if (site["state"] != null)
                    site["state"] = "started";
        }

        static void Version(string[] hids, string name, Action<string, ECR, object> answer, Action<ECR, object> end, object user_param)
        {
            Agent.Reply(() =>
            {
                string version = "";
                lock (Agent.Sync)
                {
                    JObject server = Server(hids, name);
                    if ((bool)server["installed"])
                        version = (string)server["version"];
                }
                ECR ecr = version != "" ? ECR.OK : ec.E_NOT_FOUND;
                answer?.Invoke(version, ecr, user_param);
                end?.Invoke(ecr, user_param);
            });
        }

        static void Filter(string[] hids, string name, Action<bool, ECR, object> answer, Action<ECR, object> end, object user_param)
        {
            Agent.Reply(() =>
            {
                bool installed;
                lock (Agent.Sync)
                {
                    JObject server = Server(hids, name);
                    installed = (bool)server["installed"] && (bool)server["filter"];
                }
                answer?.Invoke(installed, ECR.OK, user_param);
                end?.Invoke(ECR.OK, user_param);
            });
        }

        // Applies change to an installed web server; a server the host lacks answers E_NOT_FOUND.
        static void Change(string[] hids, string name, Action<JObject> change, Action<ECR, object> end, object user_param)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ec.E_NOT_FOUND;
                lock (Agent.Sync)
                {
                    JObject server = Server(hids, name);
                    if ((bool)server["installed"])
                    {
                        change(server);
                        ecr = ECR.OK;
                    }
                }
                end?.Invoke(ecr, user_param);
            });
        }

        static ECR Sites<T>(string[] hids, string name, List<T> sites)
        {
            lock (Agent.Sync)
            {
                JObject server = Server(hids, name);
                if (!(bool)server["installed"])
                    return ec.E_NOT_FOUND;
                sites.AddRange(server["sites"].Select(A => A.ToObject<T>()));
            }
            return ECR.OK;
        }
    }
}
