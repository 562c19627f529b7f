// Stand-in for the agent RPC library's protection-zone service (JRpc.AsveSecModelControl), the
// part that upload protection (RenteVan.Web.Fileup) and anti-tamper (RenteVan.Web.AntiTamper) call: zone switches and their rules,
// kept per server. Not the real library; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.AsveSecModelControl
{
    /// <summary>An upload-protection rule: a directory and the extensions refused under it.</summary>
    public class WebAntiFileUpInfo
    {
        public string path;
        public string[] filt_ext;
    }

    /// <summary>An anti-tamper rule: a protected path, what may still happen there, and exclusions.</summary>
    public class WebAntiTamperInfoEx
    {
        public bool is_allow_create;
        public bool is_allow_delete;
        public string protect_path;
        public string[] except_path;
    }

    public partial class AsveSecModelControl
    {
        public event Action<ECR, object> set_zone_enabled_end;
        public event Action<ECR, object> set_anti_fileup_rule_end;
        public event Action<ECR, object> del_anti_fileup_rule_end;
        public event Action<ECR, object> add_anti_tamper_rule2_end;
        public event Action<ECR, object> del_anti_tamper_rule_end;

        /// <summary>Reads a zone's switch (zone 3 upload protection, 4 anti-tamper).</summary>
        public ECR call_query_zone_enable(string[] hids, uint zone, ref bool enabled, bool wait = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                enabled = (bool?)Agent.Section<JObject>(hids, "web_zone_enabled")[zone.ToString()] ?? false;
            }
            return ECR.OK;
        }

        /// <summary>Sets a zone's switch; refused while the host has no protected zones (driver not set up).</summary>
        public void call_set_zone_enabled_async(string[] hids, uint zone, bool enabled, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ec.E_FAILED;
                lock (Agent.Sync)
                {
                    if (Agent.Section<JArray>(hids, "zones").Count > 0)
                    {
                        Agent.Section<JObject>(hids, "web_zone_enabled")[zone.ToString()] = enabled;
                        ecr = ECR.OK;
                    }
                }
                set_zone_enabled_end?.Invoke(ecr, user_param);
            });
        }

        public ECR call_query_all_anti_fileup_info(string[] hids, List<WebAntiFileUpInfo> infos, bool wait = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                infos.AddRange(Agent.Section<JArray>(hids, "web_anti_fileup").Select(A => A.ToObject<WebAntiFileUpInfo>()));
            }
            return ECR.OK;
        }

        /// <summary>Adds the rule, or replaces the one on the same path.</summary>
        public void call_set_anti_fileup_rule_async(string[] hids, WebAntiFileUpInfo info, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ECR.OK;
                lock (Agent.Sync)
                {
                    if (info == null || string.IsNullOrEmpty(info.path) || info.filt_ext == null || info.filt_ext.Length == 0)
                        ecr = ec.E_INVALID_ARG;
                    else
                        Put(Agent.Section<JArray>(hids, "web_anti_fileup"), "path", info.path, JObject.FromObject(info));
                }
                set_anti_fileup_rule_end?.Invoke(ecr, user_param);
            });
        }

        public void call_del_anti_fileup_rule_async(string[] hids, string path, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr;
                lock (Agent.Sync)
                {
                    ecr = Remove(Agent.Section<JArray>(hids, "web_anti_fileup"), "path", path) ? ECR.OK : ec.E_NOT_FOUND;
                }
                del_anti_fileup_rule_end?.Invoke(ecr, user_param);
            });
        }

        /// <summary>Fills rules; a server without the anti-tamper extension refuses with ERR_SERVER_INH_EXT.</summary>
        public ECR call_get_anti_tamper_rules2(string[] hids, List<WebAntiTamperInfoEx> rules, bool wait = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                if (!TamperExt(hids))
                    return ec.T_FWSERVER.M_RPC_S_AGENT.C_RPC_PACK_IMPL.e.ERR_SERVER_INH_EXT;
                rules.AddRange(Agent.Section<JArray>(hids, "web_anti_tamper").Select(A => A.ToObject<WebAntiTamperInfoEx>()));
            }
            return ECR.OK;
        }

        /// <summary>Adds the rule, or replaces the one with the same protect_path (how edits are sent).</summary>
        public void call_add_anti_tamper_rule2_async(string[] hids, WebAntiTamperInfoEx rule, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ECR.OK;
                lock (Agent.Sync)
                {
                    if (!TamperExt(hids))
                        ecr = ec.T_FWSERVER.M_RPC_S_AGENT.C_RPC_PACK_IMPL.e.ERR_SERVER_INH_EXT;
                    else if (rule == null || string.IsNullOrEmpty(rule.protect_path))
                        ecr = ec.E_INVALID_ARG;
                    else
                        Put(Agent.Section<JArray>(hids, "web_anti_tamper"), "protect_path", rule.protect_path, JObject.FromObject(rule));
                }
                add_anti_tamper_rule2_end?.Invoke(ecr, user_param);
            });
        }

        /// <summary>Deletes the rule on path; "*" deletes every rule.</summary>
        public void call_del_anti_tamper_rule_async(string[] hids, string path, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ECR.OK;
                lock (Agent.Sync)
                {
                    JArray rules = Agent.Section<JArray>(hids, "web_anti_tamper");
                    if (!TamperExt(hids))
                        ecr = ec.T_FWSERVER.M_RPC_S_AGENT.C_RPC_PACK_IMPL.e.ERR_SERVER_INH_EXT;
                    else if (path == "*")
                        rules.Clear();
                    else if (!Remove(rules, "protect_path", path))
                        ecr = ec.E_NOT_FOUND;
                }
                del_anti_tamper_rule_end?.Invoke(ecr, user_param);
            });
        }

        // Whether the host has the anti-tamper extension (from agent-data.json).
        static bool TamperExt(string[] hids)
        {
            return (bool?)Agent.Server(hids)["web_anti_tamper_ext"] ?? false;
        }

        static void Put(JArray list, string key, string value, JObject item)
        {
            Remove(list, key, value);
            list.Add(item);
        }

        static bool Remove(JArray list, string key, string value)
        {
            var found = list.Where(A => string.Equals((string)A[key], value, StringComparison.OrdinalIgnoreCase)).ToList();
            found.ForEach(A => A.Remove());
            return found.Count > 0;
        }
    }
}
