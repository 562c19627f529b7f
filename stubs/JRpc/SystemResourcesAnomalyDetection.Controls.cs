// Stand-in for the agent's current-usage queries (JRpc.SystemResourcesAnomalyDetection) that the
// charts of RenteVan.Controls poll: each call answers the server's next sample from the
// "controls"/"usage" series of agent-data.json, going round. Not the real agent; see README.md (stubs/).
using Newtonsoft.Json.Linq;

namespace JRpc.SystemResourcesAnomalyDetection
{
    public partial class SystemResourcesAnomalyDetection
    {
        /// <summary>CPU usage in percent.</summary>
        public ECR call_get_cur_cpu_usage(string[] hids, ref uint usage, bool sync = true)
        {
            return NextSample(hids, "cpu", ref usage);
        }

        /// <summary>Memory usage in percent.</summary>
        public ECR call_get_cur_mem_usage(string[] hids, ref uint usage, bool sync = true)
        {
            return NextSample(hids, "mem", ref usage);
        }

        /// <summary>Network flow in KB/s, sent and received.</summary>
        public ECR call_get_cur_net_flow(string[] hids, ref uint send, ref uint receive, bool sync = true)
        {
            ECR result = NextSample(hids, "net_send", ref send);
            return result ? NextSample(hids, "net_recv", ref receive) : result;
        }

        private static ECR NextSample(string[] hids, string name, ref uint value)
        {
            lock (Agent.Sync)
            {
                JObject usage = Agent.Section<JObject>(hids, "controls")["usage"] as JObject;
                JArray samples = usage?[name] as JArray;
                if (samples == null || samples.Count == 0)
                {
                    return ec.E_NOT_FOUND;
                }
                // Each series keeps its own position per server.
                int pos = (int?)usage[name + "_pos"] ?? 0;
                value = (uint)samples[pos % samples.Count];
                usage[name + "_pos"] = (pos + 1) % samples.Count;
            }
            return ECR.OK;
        }
    }
}
