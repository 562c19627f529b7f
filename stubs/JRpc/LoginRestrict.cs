// Stand-in for the agent RPC library's login restriction service (JRpc.LoginRestrict), called by
// RenteVan.LoginRestrict: the master switch, the remote desktop (or SSH) port, the crack alert, the login notify and
// the per-user rules, kept per server ("login_restrict" in agent-data.json). What a call sets, the
// matching query returns. Not the real library; see README.md (stubs/).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.LoginRestrict
{
    public delegate void open_user_restrict_end_delegate(ECR ec, object user_param);
    public delegate void close_user_restrict_end_delegate(ECR ec, object user_param);
    public delegate void set_user_restrict_v2_end_delegate(ECR ec, object user_param);
    public delegate void del_user_restrict_end_delegate(ECR ec, object user_param);
    public delegate void set_remote_desktop_port_end_delegate(ECR ec, object user_param);
    public delegate void set_remote_desktop_crack_param_end_delegate(ECR ec, object user_param);
    public delegate void set_login_restrict_power_end_delegate(ECR ec, object user_param);

    /// <summary>One user's rule: IPv4 begin/end pairs, time quads (sh, sm, eh, em) and PC names.</summary>
    public class UserRestrictInfo_V2
    {
        public string uid;
        public string uname;
        public bool is_restrict;
        public bool treatment;
        public uint alarm_method;
        public uint extend_auth;
        public uint[] uips;
        public uint[] utimespans;
        public string[] pc_names;
    }

    public partial class LoginRestrict
    {
        public event open_user_restrict_end_delegate open_user_restrict_end;
        public event close_user_restrict_end_delegate close_user_restrict_end;
        public event set_user_restrict_v2_end_delegate set_user_restrict_v2_end;
        public event del_user_restrict_end_delegate del_user_restrict_end;
        public event set_remote_desktop_port_end_delegate set_remote_desktop_port_end;
        public event set_remote_desktop_crack_param_end_delegate set_remote_desktop_crack_param_end;
        public event set_login_restrict_power_end_delegate set_login_restrict_power_end;

        static JObject State(string[] hids)
        {
            return Agent.Section<JObject>(hids, "login_restrict");
        }

        static JArray Rules(string[] hids)
        {
            JObject state = State(hids);
            if (!(state["rules"] is JArray))
                state["rules"] = new JArray();
            return (JArray)state["rules"];
        }

        static JToken Rule(string[] hids, string uid)
        {
            return Rules(hids).FirstOrDefault(A => (string)A["uid"] == uid);
        }

        static ECR Get<T>(string[] hids, string name, ref T value)
        {
            lock (Agent.Sync)
            {
                value = State(hids)[name].ToObject<T>();
            }
            return ECR.OK;
        }

        static ECR Set(string[] hids, string name, JToken value)
        {
            lock (Agent.Sync)
            {
                State(hids)[name] = value;
            }
            return ECR.OK;
        }

        public ECR call_get_login_restrict_power(string[] hids, ref bool power, bool wait = true)
        {
            return Get(hids, "power", ref power);
        }

        public ECR call_get_remote_desktop_port(string[] hids, ref uint port, bool wait = true)
        {
            return Get(hids, "remote_port", ref port);
        }

        public ECR call_get_remote_desktop_crack_param(string[] hids, ref bool alert, bool wait = true)
        {
            return Get(hids, "crack_alert", ref alert);
        }

        /// <summary>Appends the server's rules to rules.</summary>
        public ECR call_get_all_restrict_infos_v2(string[] hids, List<UserRestrictInfo_V2> rules, bool wait = true)
        {
            lock (Agent.Sync)
            {
                rules.AddRange(Rules(hids).Select(A => A.ToObject<UserRestrictInfo_V2>()));
            }
            return ECR.OK;
        }

        /// <summary>Sets the login notify; every rule's alarm method gains or loses the dialog bit (0x04).</summary>
        public ECR call_set_remote_desktop_user_login_notify(string[] hids, bool notify, bool wait = true)
        {
            lock (Agent.Sync)
            {
                State(hids)["login_notify"] = notify;
                foreach (JToken rule in Rules(hids))
                {
                    uint method = (uint)rule["alarm_method"];
                    rule["alarm_method"] = notify ? method | 0x04 : method & ~0x04u;
                }
            }
            return ECR.OK;
        }

        public ECR call_set_remote_desktop_crack_param(string[] hids, bool alert, bool wait = true)
        {
            return Set(hids, "crack_alert", alert);
        }

        public void call_open_user_restrict_async(string[] hids, string uid, object user_param = null)
        {
            Agent.Reply(() => open_user_restrict_end?.Invoke(Restrict(hids, uid, true), user_param));
        }

        public void call_close_user_restrict_async(string[] hids, string uid, object user_param = null)
        {
            Agent.Reply(() => close_user_restrict_end?.Invoke(Restrict(hids, uid, false), user_param));
        }

        /// <summary>Adds the user's rule, or replaces the rule the user already has.</summary>
        public void call_set_user_restrict_v2_async(string[] hids, string uid, UserRestrictInfo_V2 rule, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ec = ECR.OK;
                lock (Agent.Sync)
                {
                    if (string.IsNullOrEmpty(uid) || rule == null)
                    {
                        ec = global::ec.E_INVALID_ARG;
                    }
                    else
                    {
                        JObject item = JObject.FromObject(rule);
                        item["uid"] = uid;
                        JToken old = Rule(hids, uid);
                        if (old != null)
                            old.Replace(item);
                        else
                            Rules(hids).Add(item);
                    }
                }
                set_user_restrict_v2_end?.Invoke(ec, user_param);
            });
        }

        public void call_del_user_restrict_async(string[] hids, string uid, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ec = ECR.OK;
                lock (Agent.Sync)
                {
                    JToken old = Rule(hids, uid);
                    if (old == null)
                        ec = global::ec.E_NOT_FOUND;
                    else
                        old.Remove();
                }
                del_user_restrict_end?.Invoke(ec, user_param);
            });
        }

        /// <summary>Sets the remote desktop (SSH) port; 0 or above 65535 is refused.</summary>
        public void call_set_remote_desktop_port_async(string[] hids, uint port, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ec = port == 0 || port > 65535 ? global::ec.E_INVALID_ARG : Set(hids, "remote_port", port);
                set_remote_desktop_port_end?.Invoke(ec, user_param);
            });
        }

        public void call_set_remote_desktop_crack_param_async(string[] hids, bool alert, object user_param = null)
        {
            Agent.Reply(() => set_remote_desktop_crack_param_end?.Invoke(Set(hids, "crack_alert", alert), user_param));
        }

        public void call_set_login_restrict_power_async(string[] hids, bool power, object user_param = null)
        {
            Agent.Reply(() => set_login_restrict_power_end?.Invoke(Set(hids, "power", power), user_param));
        }

        static ECR Restrict(string[] hids, string uid, bool on)
        {
            lock (Agent.Sync)
            {
                JToken rule = Rule(hids, uid);
                if (rule == null)
                    return global::ec.E_NOT_FOUND;
                rule["is_restrict"] = on;
            }
            return ECR.OK;
        }
    }
}
