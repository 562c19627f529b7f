// Stand-in for the agent RPC library's protection-zone service (JRpc.AsveSecModelControl), the part
// RenteVan.Protect calls: the protection mode switch ("asve_mode", 0 = on) and a synchronous
// set of the protection level, kept per server. Not the real library; see README.md (stubs/).
using Newtonsoft.Json.Linq;

namespace JRpc.AsveSecModelControl
{
    public partial class AsveSecModelControl
    {
        public ECR call_query_asve_mode(string[] hids, ref uint mode, bool wait = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                mode = (uint?)Agent.Section<JObject>(hids, "asve_mode")["mode"] ?? 0;
            }
            return ECR.OK;
        }

        public ECR call_set_asve_mode(string[] hids, uint mode, bool wait = true, object user_param = null)
        {
            if (mode > 1)
                return ec.E_INVALID_ARG;
            lock (Agent.Sync)
            {
                Agent.Section<JObject>(hids, "asve_mode")["mode"] = mode;
            }
            return ECR.OK;
        }

        /// <summary>Sets the protection level (not 0), which get_rentevan_protect_level then answers.</summary>
        public ECR call_set_rentevan_protect_level(string[] hids, uint level, uint level_type, bool is_save, object user_param = null)
        {
            if (level == 0)
                return ec.E_INVALID_ARG;
            lock (Agent.Sync)
            {
                Agent.Section<JObject>(hids, "protect_level")["level"] = level;
            }
            return ECR.OK;
        }
    }
}
