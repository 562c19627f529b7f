// Stand-in for the agent RPC library's alert log (JRpc.QueryLog): the alerts the agent has not yet
// shown ("alerts" in agent-data.json); each query hands them out once. Kept per server.
// Not the real library; see README.md (stubs/).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.QueryLog
{
    /// <summary>An alert to show: its kind (the function's alert name), time and text.</summary>
    public partial class WarningWindow
    {
        public string type { get; set; }
        public string time { get; set; }
        public string desc { get; set; }
    }

    public partial class QueryLog
    {
        public event Action<WarningWindow[], ECR, object> show_warning_window;
        public event Action<ECR, object> show_warning_window_end;

        /// <summary>Hands out the pending alerts and clears them.</summary>
        public void call_show_warning_window_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                WarningWindow[] alerts;
                lock (Agent.Sync)
                {
                    JArray pending = Agent.Section<JArray>(hids, "alerts");
                    alerts = pending.Select(A => A.ToObject<WarningWindow>()).ToArray();
                    pending.RemoveAll();
                }
                show_warning_window?.Invoke(alerts, ECR.OK, user_param);
                show_warning_window_end?.Invoke(ECR.OK, user_param);
            });
        }
    }
}
