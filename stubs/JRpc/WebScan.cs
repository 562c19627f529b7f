// Stand-in for the agent RPC library's web file scan (JRpc.WebScan): the host's web files and what
// a scan finds in them ("web_scan" in agent-data.json; scan_result 1 web shell, 2 trojan, 3 risk,
// 4 safe). A scan hands out one finding at a time and can be stopped; its progress and the score
// the client sets are kept per server ("web_scan_state"). Not the real library; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.WebScan
{
    /// <summary>One scanned web file (scan_result: 4 safe, otherwise a finding).</summary>
    public partial class WebScanResult2
    {
        public uint scan_result { get; set; }
    }

    public delegate void get_scan_status_delegate(bool is_scaning, string time, uint preview_count, uint cur_count, uint abnormal_count, ECR ec, object user_param);
    public delegate void get_scan_status_end_delegate(ECR ec, object user_param);
    public delegate void get_last_scan_score_delegate(uint score, ECR ec, object user_param);
    public delegate void get_last_scan_score_end_delegate(ECR ec, object user_param);
    public delegate void preview_start_scan_delegate(uint file_count, ECR ec, object user_param);
    public delegate void preview_start_scan_end_delegate(ECR ec, object user_param);
    public delegate void start_scan2_delegate(WebScanResult2[] results, ECR ec, object user_param);
    public delegate void start_scan2_end_delegate(ECR ec, object user_param);
    public delegate void set_scan_result_end_delegate(ECR ec, object user_param);
    public delegate void finish_scan_end_delegate(ECR ec, object user_param);

    public partial class WebScan
    {
        /// <summary>Pause between two findings of a running scan, in milliseconds.</summary>
        internal const int ItemPause = 500;

        public event get_scan_status_delegate get_scan_status;
        public event get_scan_status_end_delegate get_scan_status_end;
        public event get_last_scan_score_delegate get_last_scan_score;
        public event get_last_scan_score_end_delegate get_last_scan_score_end;
        public event preview_start_scan_delegate preview_start_scan;
        public event preview_start_scan_end_delegate preview_start_scan_end;
        public event start_scan2_delegate start_scan2;
        public event start_scan2_end_delegate start_scan2_end;
        public event set_scan_result_end_delegate set_scan_result_end;
        public event finish_scan_end_delegate finish_scan_end;

        public void call_get_scan_status_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                JObject s = State(hids, null);
                get_scan_status?.Invoke((bool?)s["scanning"] ?? false, (string)s["time"] ?? "", (uint?)s["preview"] ?? 0,
                    (uint?)s["cur"] ?? 0, (uint?)s["abnormal"] ?? 0, ECR.OK, user_param);
                get_scan_status_end?.Invoke(ECR.OK, user_param);
            });
        }

        public void call_get_last_scan_score_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                get_last_scan_score?.Invoke((uint?)State(hids, null)["score"] ?? 0, ECR.OK, user_param);
                get_last_scan_score_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>Answers how many files a scan will look at.</summary>
        public void call_preview_start_scan_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                preview_start_scan?.Invoke((uint)Findings(hids).Length, ECR.OK, user_param);
                preview_start_scan_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>Scans the web files, one finding per start_scan2 event, until done or finished by call_finish_scan_async.</summary>
        public void call_start_scan2_async(string[] hids, object user_param = null)
        {
            Agent.Paced(StartScan2(hids, user_param));
        }

        IEnumerable<int> StartScan2(string[] hids, object user_param)
        {
            WebScanResult2[] all = Findings(hids);
            State(hids, s =>
            {
                s["scanning"] = true;
                s["cancel"] = false;
                s["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                s["preview"] = all.Length;
                s["cur"] = 0;
                s["abnormal"] = 0;
            });
            foreach (WebScanResult2 item in all)
            {
                yield return ItemPause;
                if ((bool)State(hids, null)["cancel"])
                    break;
                State(hids, s =>
                {
                    s["cur"] = (uint)s["cur"] + 1;
                    s["abnormal"] = (uint)s["abnormal"] + (item.scan_result != 4 ? 1u : 0u);
                });
                start_scan2?.Invoke(new[] { item }, ECR.OK, user_param);
            }
            State(hids, s => s["scanning"] = false);
            start_scan2_end?.Invoke(ECR.OK, user_param);
        }

        /// <summary>Stores the score the client worked out for the last scan (0xFFFFFFFF: interrupted).</summary>
        public void call_set_scan_result_async(string[] hids, uint score, uint total_count, uint unsafe_count, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = (score <= 100 || score == uint.MaxValue) && unsafe_count <= total_count ? ECR.OK : ec.E_INVALID_ARG;
                if (ecr)
                    State(hids, s => s["score"] = score);
                set_scan_result_end?.Invoke(ecr, user_param);
            });
        }

        /// <summary>Stops a running scan.</summary>
        public void call_finish_scan_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                State(hids, s => s["cancel"] = true);
                finish_scan_end?.Invoke(ECR.OK, user_param);
            });
        }

        static WebScanResult2[] Findings(string[] hids)
        {
            lock (Agent.Sync)
            {
                return Agent.Server(hids)["web_scan"].Select(A => A.ToObject<WebScanResult2>()).ToArray();
            }
        }

        // Applies change (if any) to the scan state and returns a copy of it.
        static JObject State(string[] hids, Action<JObject> change)
        {
            lock (Agent.Sync)
            {
                JObject s = Agent.Section<JObject>(hids, "web_scan_state");
                change?.Invoke(s);
                return (JObject)s.DeepClone();
            }
        }
    }
}
