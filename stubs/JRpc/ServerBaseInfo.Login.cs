// Stand-in for the agent RPC library's host information service (JRpc.ServerBaseInfo), the calls
// the login (RenteVan.Login) makes: the host's machine id (made once per server and kept) and its OS type
// ("host" in agent-data.json: os_type, or Linux (1) for an address listed in linux_addresses). Not the real library; see README.md (stubs/).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.ServerBaseInfo
{
    public partial class ServerBaseInfo
    {
        public ECR call_get_machine_id(string[] hids, ref string machine_id)
        {
            lock (Agent.Sync)
            {
                JObject host = Agent.Section<JObject>(hids, "host");
                if (host["machine_id"] == null)
                {
                    host["machine_id"] = Guid.NewGuid().ToString("N");
                }
                machine_id = (string)host["machine_id"];
            }
            return ECR.OK;
        }

        public ECR call_get_os_type(string[] hids, ref uint os_type)
        {
            lock (Agent.Sync)
            {
                os_type = IsLinux(hids) ? 1u : (uint)Agent.Section<JObject>(hids, "host")["os_type"];
            }
            return ECR.OK;
        }

        /// <summary>Whether the host's address is listed in host.linux_addresses. Callers lock Agent.Sync.</summary>
        internal static bool IsLinux(string[] hids)
        {
            string address = Agent.Key(hids).Replace("tcp:", "").Split(':')[0];
            return Agent.Section<JObject>(hids, "host")["linux_addresses"].Values<string>().Contains(address);
        }
    }
}
