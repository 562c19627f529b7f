// Stand-in for the agent RPC library's system check (JRpc.SystemCheck): the host's check items and
// their findings ("system_check" in agent-data.json). A check hands out one item at a time and can
// be stopped (per server, "system_check_state"). Not the real library; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.SystemCheck
{
    /// <summary>One checked item: its kind (check_type), name, whether it is an anomaly, and details.</summary>
    public partial class SystemCheckResult
    {
        public uint check_type { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public bool is_anomaly { get; set; }
        public string reserve1 { get; set; }
    }

    public delegate void preview_system_check_delegate(uint item_count, ECR ec, object user_param);
    public delegate void preview_system_check_end_delegate(ECR ec, object user_param);
    public delegate void start_system_check_delegate(SystemCheckResult[] results, ECR ec, object user_param);
    public delegate void start_system_check_end_delegate(ECR ec, object user_param);
    public delegate void finish_system_check_end_delegate(ECR ec, object user_param);

    public partial class SystemCheck
    {
        public event preview_system_check_delegate preview_system_check;
        public event preview_system_check_end_delegate preview_system_check_end;
        public event start_system_check_delegate start_system_check;
        public event start_system_check_end_delegate start_system_check_end;
        public event finish_system_check_end_delegate finish_system_check_end;

        /// <summary>Answers how many items a check will look at.</summary>
        public void call_preview_system_check_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                preview_system_check?.Invoke((uint)Items(hids).Length, ECR.OK, user_param);
                preview_system_check_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>Checks the items, one per start_system_check event, until done or finished by call_finish_system_check_async.</summary>
        public void call_start_system_check_async(string[] hids, object user_param = null)
        {
            Agent.Paced(StartSystemCheck(hids, user_param));
        }

        IEnumerable<int> StartSystemCheck(string[] hids, object user_param)
        {
            SetCancel(hids, false);
            foreach (SystemCheckResult item in Items(hids))
            {
                yield return JRpc.WebScan.WebScan.ItemPause;
                lock (Agent.Sync)
                {
                    if ((bool)Agent.Section<JObject>(hids, "system_check_state")["cancel"])
                        break;
                }
                start_system_check?.Invoke(new[] { item }, ECR.OK, user_param);
            }
            start_system_check_end?.Invoke(ECR.OK, user_param);
        }

        /// <summary>Stops a running check.</summary>
        public void call_finish_system_check_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                SetCancel(hids, true);
                finish_system_check_end?.Invoke(ECR.OK, user_param);
            });
        }

        static void SetCancel(string[] hids, bool cancel)
        {
            lock (Agent.Sync)
            {
                Agent.Section<JObject>(hids, "system_check_state")["cancel"] = cancel;
            }
        }

        static SystemCheckResult[] Items(string[] hids)
        {
            lock (Agent.Sync)
            {
                return Agent.Server(hids)["system_check"].Select(A => A.ToObject<SystemCheckResult>()).ToArray();
            }
        }
    }
}
