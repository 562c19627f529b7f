// Stand-in for the agent RPC library's IP black list service (JRpc.IpBlackListManager), the part
// that anti-CC (RenteVan.Web.Collapsar) calls: the IPs the agent has blocked for a while, kept per server
// ("ip_temp_blacklist" in agent-data.json). Not the real library; see README.md (stubs/).
using System;
using Newtonsoft.Json.Linq;

namespace JRpc.IpBlackListManager
{
    public partial class IpBlackListManager
    {
        public event Action<ECR, object> clear_ip_temp_blacklist_end;

        /// <summary>Frees every IP the agent has blocked for a while on the server.</summary>
        public void call_clear_ip_temp_blacklist_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                lock (Agent.Sync)
                {
                    Agent.Section<JArray>(hids, "ip_temp_blacklist").RemoveAll();
                }
                clear_ip_temp_blacklist_end?.Invoke(ECR.OK, user_param);
            });
        }
    }
}
