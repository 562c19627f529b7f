// Stand-in for the agent RPC library's version service (JRpc.QueryRpcInterface): the agent's
// version and the newest one available ("agent_version" in agent-data.json); an update to the
// newest version makes it current. Kept per server. Not the real library; see README.md (stubs/).
using System;
using Newtonsoft.Json.Linq;

namespace JRpc.QueryRpcInterface
{
    public partial class QueryRpcInterface
    {
        public event Action<string, string, ECR, object> check_update;
        public event Action<ECR, object> check_update_end;
        public event Action<string, ECR, object> get_version;
        public event Action<ECR, object> get_version_end;
        public event Action<ECR, object> start_update_end;

        /// <summary>Answers the current and the newest version.</summary>
        public void call_check_update_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                JObject version = Version(hids);
                check_update?.Invoke((string)version["current"], (string)version["latest"], ECR.OK, user_param);
                check_update_end?.Invoke(ECR.OK, user_param);
            });
        }

        public void call_get_version_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                get_version?.Invoke((string)Version(hids)["current"], ECR.OK, user_param);
                get_version_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>Updates the agent to version, which must be the newest one.</summary>
        public void call_start_update_async(string[] hids, string version, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ec.E_INVALID_ARG;
                lock (Agent.Sync)
                {
                    JObject state = (JObject)Agent.Server(hids)["agent_version"];
                    if (!string.IsNullOrEmpty(version) && version == (string)state["latest"])
                    {
                        state["current"] = version;
                        ecr = ECR.OK;
                    }
                }
                start_update_end?.Invoke(ecr, user_param);
            });
        }

        static JObject Version(string[] hids)
        {
            lock (Agent.Sync)
            {
                return (JObject)Agent.Server(hids)["agent_version"].DeepClone();
            }
        }
    }
}
