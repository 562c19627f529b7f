// Stand-in for the agent RPC library's host information service (JRpc.ServerBaseInfo): which web
// servers the host has ("web_servers" in agent-data.json), its base information ("base_info") and
// a restart. Kept per server. Not the real library; see README.md (stubs/).
using System;
using Newtonsoft.Json.Linq;

namespace JRpc.ServerBaseInfo
{
    public partial class ServerBaseInfo
    {
        public event Action<bool, ECR, object> is_server_installed_iis;
        public event Action<ECR, object> is_server_installed_iis_end;
        public event Action<bool, ECR, object> is_server_installed_apache;
        public event Action<ECR, object> is_server_installed_apache_end;
        public event Action<bool, ECR, object> is_server_installed_nginx;
        public event Action<ECR, object> is_server_installed_nginx_end;
        public event Action<bool, ECR, object> is_server_installed_tengine;
        public event Action<ECR, object> is_server_installed_tengine_end;
        public event Action<bool, string, ECR, object> is_server_installed_other;
        public event Action<ECR, object> is_server_installed_other_end;
        public event Action<string[], string, string, string, long, ECR, object> get_system_base_info;
        public event Action<ECR, object> get_system_base_info_end;
        public event Action<ECR, object> restart_computer_end;

        public void call_is_server_installed_iis_async(string[] hids, object user_param = null)
        {
            Installed(hids, "iis", (b, e, u) => is_server_installed_iis?.Invoke(b, e, u), (e, u) => is_server_installed_iis_end?.Invoke(e, u), user_param);
        }

        public void call_is_server_installed_apache_async(string[] hids, object user_param = null)
        {
            Installed(hids, "apache", (b, e, u) => is_server_installed_apache?.Invoke(b, e, u), (e, u) => is_server_installed_apache_end?.Invoke(e, u), user_param);
        }

        public void call_is_server_installed_nginx_async(string[] hids, object user_param = null)
        {
            Installed(hids, "nginx", (b, e, u) => is_server_installed_nginx?.Invoke(b, e, u), (e, u) => is_server_installed_nginx_end?.Invoke(e, u), user_param);
        }

        public void call_is_server_installed_tengine_async(string[] hids, object user_param = null)
        {
            Installed(hids, "tengine", (b, e, u) => is_server_installed_tengine?.Invoke(b, e, u), (e, u) => is_server_installed_tengine_end?.Invoke(e, u), user_param);
        }

        /// <summary>Answers whether another web server is installed, and its name.</summary>
        public void call_is_server_installed_other_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                bool installed;
                string name;
                lock (Agent.Sync)
                {
                    JObject server = JRpc.WebServerManager.WebServerManager.Server(hids, "other");
                    installed = (bool)server["installed"];
                    name = installed ? (string)server["name"] : "";
                }
                is_server_installed_other?.Invoke(installed, name, ECR.OK, user_param);
                is_server_installed_other_end?.Invoke(ECR.OK, user_param);
            });
        }

        public void call_get_system_base_info_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                JObject info;
                lock (Agent.Sync)
                {
                    info = (JObject)Agent.Server(hids)["base_info"].DeepClone();
                }
                get_system_base_info?.Invoke(info["ips"].ToObject<string[]>(), (string)info["cpu"], (string)info["system_name"],
                    (string)info["os_version"], (long)info["memory"], ECR.OK, user_param);
                get_system_base_info_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>Restarts the host: it is offline for a few seconds (RpcTestCall.is_server_online).
        /// With wait false the call returns at once and restart_computer_end follows.</summary>
        public ECR call_restart_computer(string[] hids, bool is_force, bool wait, object user_param = null)
        {
            lock (Agent.Sync)
            {
                Agent.Server(hids)["restart_until"] = DateTime.UtcNow.AddSeconds(10);
            }
            if (!wait)
                Agent.Reply(() => restart_computer_end?.Invoke(ECR.OK, user_param));
            return ECR.OK;
        }

        static void Installed(string[] hids, string name, Action<bool, ECR, object> answer, Action<ECR, object> end, object user_param)
        {
            Agent.Reply(() =>
            {
                bool installed;
                lock (Agent.Sync)
                {
                    installed = (bool)JRpc.WebServerManager.WebServerManager.Server(hids, name)["installed"];
                }
                answer(installed, ECR.OK, user_param);
                end(ECR.OK, user_param);
            });
        }
    }
}
