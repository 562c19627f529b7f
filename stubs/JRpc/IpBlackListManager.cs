// Stand-in for the agent RPC library's IP black/white list service (JRpc.IpBlackListManager): the
// host's lists ("ip_control" in agent-data.json: "black" and "white" address ranges, and whether
// the black-list driver is installed), kept per server; add, delete and clear change them.
// Not the real library; see README.md (stubs/).
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace JRpc.IpBlackListManager
{
    /// <summary>An address range (IPv4 as numbers, a.b.c.d = a*2^24+b*2^16+c*2^8+d) and its timeout.</summary>
    public partial class IpScope
    {
        public uint AddrBegin { get; set; }
        public uint AddrEnd { get; set; }
        public uint TimeOut { get; set; }
    }

    public partial class IpBlackListManager
    {
        public event Action<ECR, object> query_ip_persis_blacklist_end;
        public event Action<IpScope[], ECR, object> query_ip_control;
        public event Action<ECR, object> query_ip_control_end;
        public event Action<ECR, object> add_ip_control_end;
        public event Action<ECR, object> del_ip_control_end;
        public event Action<ECR, object> clear_ip_control_end;

        /// <summary>Answers whether the black-list driver is installed (E_NO_DRIVE when not).</summary>
        public void call_query_ip_persis_blacklist_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                bool driver;
                lock (Agent.Sync)
                {
                    driver = (bool?)Agent.Section<JObject>(hids, "ip_control")["driver"] ?? false;
                }
                query_ip_persis_blacklist_end?.Invoke(driver ? ECR.OK : ec.T_M_SERVER_AGENT.M_IP_BLACKLIST_MANAGER.I_IP_BLACKLIST_MANAGER.E_NO_DRIVE, user_param);
            });
        }

        /// <summary>Answers the list of type (0 black, 1 white).</summary>
        public void call_query_ip_control_async(string[] hids, uint type, object user_param = null)
        {
            Agent.Reply(() =>
            {
                IpScope[] scopes = null;
                ECR ecr = Change(hids, type, list => scopes = list.Select(ToScope).ToArray());
                if (ecr)
                    query_ip_control?.Invoke(scopes, ecr, user_param);
                query_ip_control_end?.Invoke(ecr, user_param);
            });
        }

        /// <summary>Adds the ranges not yet in the list; a range ending before it begins is refused.</summary>
        public void call_add_ip_control_async(string[] hids, uint type, IpScope[] scopes, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = scopes == null || scopes.Any(A => A == null || A.AddrBegin > A.AddrEnd) ? ec.E_INVALID_ARG
                    : Change(hids, type, list =>
                    {
                        foreach (IpScope scope in scopes)
                            if (!list.Any(A => Same(A, scope)))
                                list.Add(ToJson(scope));
                    });
                add_ip_control_end?.Invoke(ecr, user_param);
            });
        }

        /// <summary>Deletes the ranges given; E_NOT_FOUND when none of them is in the list.</summary>
        public void call_del_ip_control_async(string[] hids, uint type, IpScope[] scopes, object user_param = null)
        {
            Agent.Reply(() =>
            {
                int removed = 0;
                ECR ecr = Change(hids, type, list =>
                {
                    foreach (JToken item in list.Where(A => scopes != null && scopes.Any(B => B != null && Same(A, B))).ToList())
                    {
                        item.Remove();
                        removed++;
                    }
                });
                if (ecr && removed == 0)
                    ecr = ec.E_NOT_FOUND;
                del_ip_control_end?.Invoke(ecr, user_param);
            });
        }

        public void call_clear_ip_control_async(string[] hids, uint type, object user_param = null)
        {
            Agent.Reply(() =>
            {
                clear_ip_control_end?.Invoke(Change(hids, type, list => list.RemoveAll()), user_param);
            });
        }

        // Runs change on the list of type (0 black, 1 white) under the lock; E_INVALID_ARG for another type.
        static ECR Change(string[] hids, uint type, Action<JArray> change)
        {
            if (type > 1)
                return ec.E_INVALID_ARG;
            lock (Agent.Sync)
            {
                JObject lists = Agent.Section<JObject>(hids, "ip_control");
                string name = type == 0 ? "black" : "white";
                if (!(lists[name] is JArray))
                    lists[name] = new JArray();
                change((JArray)lists[name]);
            }
            return ECR.OK;
        }

        static bool Same(JToken item, IpScope scope)
        {
            IpScope known = ToScope(item);
            return known.AddrBegin == scope.AddrBegin && known.AddrEnd == scope.AddrEnd;
        }

        static IpScope ToScope(JToken item)
        {
            return new IpScope { AddrBegin = ToNumber((string)item["begin"]), AddrEnd = ToNumber((string)item["end"]), TimeOut = (uint?)item["timeout"] ?? 0 };
        }

        static JObject ToJson(IpScope scope)
        {
            return new JObject { ["begin"] = ToText(scope.AddrBegin), ["end"] = ToText(scope.AddrEnd), ["timeout"] = scope.TimeOut };
        }

        static uint ToNumber(string ip)
        {
            return IPAddress.Parse(ip).GetAddressBytes().Aggregate(0u, (sum, b) => sum * 256 + b);
        }

        static string ToText(uint ip)
        {
            return new IPAddress(new[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip }).ToString();
        }
    }
}
