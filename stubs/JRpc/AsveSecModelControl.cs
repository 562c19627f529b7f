// Stand-in for the agent RPC library's protection-zone service (JRpc.AsveSecModelControl), the part
// the shared library (RenteVan.Mvvm) calls: the host's protected zones ("zones" in agent-data.json) and the
// protection level ("protect_level"), kept per server. Not the real library; see README.md (stubs/).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.AsveSecModelControl
{
    /// <summary>A protected zone (a drive the protection driver watches).</summary>
    public partial class ZoneInfo
    {
        public string name { get; set; }
        public string path { get; set; }
    }

    public partial class AsveSecModelControl
    {
        public event Action<ZoneInfo[], ECR, object> query_all_zones;
        public event Action<ECR, object> query_all_zones_end;
        public event Action<uint, ECR, object> get_rentevan_protect_level;
        public event Action<ECR, object> get_rentevan_protect_level_end;
        public event Action<ECR, object> set_rentevan_protect_level_end;

        public void call_query_all_zones_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ZoneInfo[] zones;
                lock (Agent.Sync)
                {
                    zones = Agent.Section<JArray>(hids, "zones").Select(A => A.ToObject<ZoneInfo>()).ToArray();
                }
                query_all_zones?.Invoke(zones, ECR.OK, user_param);
                query_all_zones_end?.Invoke(ECR.OK, user_param);
            });
        }

        public void call_get_rentevan_protect_level_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                uint level;
                lock (Agent.Sync)
                {
                    level = (uint?)Agent.Section<JObject>(hids, "protect_level")["level"] ?? 0;
                }
                get_rentevan_protect_level?.Invoke(level, ECR.OK, user_param);
                get_rentevan_protect_level_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>Sets the protection level (not 0), which get_rentevan_protect_level then answers.</summary>
        public void call_set_rentevan_protect_level_async(string[] hids, uint level, uint level_type, bool is_save, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ec.E_INVALID_ARG;
                if (level != 0)
                {
                    lock (Agent.Sync)
                    {
                        Agent.Section<JObject>(hids, "protect_level")["level"] = level;
                    }
                    ecr = ECR.OK;
                }
                set_rentevan_protect_level_end?.Invoke(ecr, user_param);
            });
        }
    }
}
