// Stand-in for the agent RPC library's web file scan (JRpc.WebScan), the part the home page (RenteVan.HomePage)
// calls: the last result, and ignoring, fixing (quarantine), restoring and deleting findings of
// "web_scan", kept per server in "web_scan_ignore" and "web_scan_fixed"; trusted link domains in
// "web_white_domains". A file named "0xfff" stands for all files. Not the real library; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JRpc.WebScan
{
    public partial class WebScanResult2
    {
        [JsonConverter(typeof(FileNameConverter))]
        public byte[] file_name { get; set; }
        public string desc { get; set; }
        /// <summary>What was found (for a trojan link: the link).</summary>
        public string type { get; set; }
    }

    /// <summary>A file the client names: type is the kind of finding (1 web shell, 2 trojan link, 3 risk).</summary>
    public class WebScanFileInfo2
    {
        [JsonConverter(typeof(FileNameConverter))]
        public byte[] file_name { get; set; }
        public uint type { get; set; }
    }

    /// <summary>File names are UTF-8 bytes; the data file holds them as text.</summary>
    public class FileNameConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return objectType == typeof(byte[]); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : Encoding.UTF8.GetBytes((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(Encoding.UTF8.GetString((byte[])value));
        }
    }

    public delegate void get_last_scan_result2_delegate(uint score, WebScanResult2[] ws, string time, uint total_item, uint normal_item, ECR ec, object user_param);
    public delegate void get_last_scan_result2_end_delegate(ECR ec, object user_param);
    public delegate void ls_ignore2_delegate(WebScanFileInfo2[] items, ECR ec, object user_param);
    public delegate void ls_ignore2_end_delegate(ECR ec, object user_param);
    public delegate void ls_fixed2_delegate(WebScanFileInfo2[] items, ECR ec, object user_param);
    public delegate void ls_fixed2_end_delegate(ECR ec, object user_param);
    public delegate void fix_items2_delegate(WebScanFileInfo2[] items, ECR ec, object user_param);
    public delegate void fix_items2_end_delegate(ECR ec, object user_param);
    public delegate void ignore2_end_delegate(ECR ec, object user_param);
    public delegate void cancel_ignore2_end_delegate(ECR ec, object user_param);
    public delegate void restore2_end_delegate(ECR ec, object user_param);
    public delegate void del_backup_item2_end_delegate(ECR ec, object user_param);
    public delegate void add_white_domain_end_delegate(ECR ec, object user_param);

    public partial class WebScan
    {
        /// <summary>Score answered when no result was ever stored (not inspected).</summary>
        const uint NoScore = 0xFFFFFFFE;

        public event get_last_scan_result2_delegate get_last_scan_result2;
        public event get_last_scan_result2_end_delegate get_last_scan_result2_end;
        public event ls_ignore2_delegate ls_ignore2;
        public event ls_ignore2_end_delegate ls_ignore2_end;
        public event ls_fixed2_delegate ls_fixed2;
        public event ls_fixed2_end_delegate ls_fixed2_end;
        public event fix_items2_delegate fix_items2;
        public event fix_items2_end_delegate fix_items2_end;
        public event ignore2_end_delegate ignore2_end;
        public event cancel_ignore2_end_delegate cancel_ignore2_end;
        public event restore2_end_delegate restore2_end;
        public event del_backup_item2_end_delegate del_backup_item2_end;
        public event add_white_domain_end_delegate add_white_domain_end;

        /// <summary>The stored score, time and count of the last scan with the findings still open.</summary>
        public void call_get_last_scan_result2_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                JObject s = State(hids, null);
                WebScanResult2[] all = Findings(hids);
                WebScanResult2[] found = all.Where(A => A.scan_result != 4).ToArray();
                uint total;
                lock (Agent.Sync)
                {
                    total = (uint)(all.Length + Agent.Server(hids)["system_check"].Count());
                }
                get_last_scan_result2?.Invoke((uint?)s["score"] ?? NoScore, found, (string)s["time"] ?? "", total, total - (uint)found.Length, ECR.OK, user_param);
                get_last_scan_result2_end?.Invoke(ECR.OK, user_param);
            });
        }

        public void call_ls_ignore2_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ls_ignore2?.Invoke(Files(hids, "web_scan_ignore"), ECR.OK, user_param);
                ls_ignore2_end?.Invoke(ECR.OK, user_param);
            });
        }

        public void call_ls_fixed2_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ls_fixed2?.Invoke(Files(hids, "web_scan_fixed"), ECR.OK, user_param);
                ls_fixed2_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>Quarantines the files: they leave the findings for the fixed (backup) list.</summary>
        public void call_fix_items2_async(string[] hids, WebScanFileInfo2[] files, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = Move(hids, files, "web_scan", "web_scan_fixed");
                WebScanFileInfo2[] done = ecr ? files : new WebScanFileInfo2[0];
                fix_items2?.Invoke(done, ecr, user_param);
                fix_items2_end?.Invoke(ecr, user_param);
            });
        }

        /// <summary>Ignores the findings: later scans leave them out.</summary>
        public void call_ignore2_async(string[] hids, WebScanFileInfo2[] files, object user_param = null)
        {
            Agent.Reply(() => ignore2_end?.Invoke(Move(hids, files, "web_scan", "web_scan_ignore"), user_param));
        }

        public void call_cancel_ignore2_async(string[] hids, WebScanFileInfo2[] files, object user_param = null)
        {
            Agent.Reply(() => cancel_ignore2_end?.Invoke(Move(hids, files, "web_scan_ignore", "web_scan"), user_param));
        }

        /// <summary>Puts quarantined files back: scans find them again.</summary>
        public void call_restore2_async(string[] hids, WebScanFileInfo2[] files, object user_param = null)
        {
            Agent.Reply(() => restore2_end?.Invoke(Move(hids, files, "web_scan_fixed", "web_scan"), user_param));
        }

        /// <summary>Deletes quarantined backups for good.</summary>
        public void call_del_backup_item2_async(string[] hids, WebScanFileInfo2[] files, object user_param = null)
        {
            Agent.Reply(() => del_backup_item2_end?.Invoke(Move(hids, files, "web_scan_fixed", null), user_param));
        }

        /// <summary>Trusts link domains: trojan-link findings to them are dropped. With wait false the answer comes as add_white_domain_end.</summary>
        public ECR call_add_white_domain(string[] hids, string[] domains, bool wait = true, object user_param = null)
        {
            ECR ecr = domains == null || domains.Length == 0 || domains.Any(string.IsNullOrEmpty) ? ec.E_INVALID_ARG : ECR.OK;
            if (ecr)
            {
                lock (Agent.Sync)
                {
                    JArray white = Agent.Section<JArray>(hids, "web_white_domains");
                    JArray found = (JArray)Agent.Server(hids)["web_scan"];
                    foreach (string domain in domains)
                    {
                        white.Add(domain);
                        found.Where(A => (uint)A["scan_result"] == 2 && ((string)A["type"] ?? "").IndexOf(domain, StringComparison.OrdinalIgnoreCase) >= 0)
                            .ToList().ForEach(A => A.Remove());
                    }
                }
            }
            if (!wait)
                Agent.Reply(() => add_white_domain_end?.Invoke(ecr, user_param));
            return ecr;
        }

        static WebScanFileInfo2[] Files(string[] hids, string list)
        {
            lock (Agent.Sync)
            {
                return Agent.Section<JArray>(hids, list).Select(A => A.ToObject<WebScanResult2>())
                    .Select(A => new WebScanFileInfo2 { file_name = A.file_name, type = A.scan_result }).ToArray();
            }
        }

        /// <summary>Moves the named files (all for "0xfff") from one list to another (null: drops them); E_NOT_FOUND when one is not there.</summary>
        static ECR Move(string[] hids, WebScanFileInfo2[] files, string from, string to)
        {
            if (files == null || files.Length == 0 || files.Any(A => A == null || A.file_name == null))
                return ec.E_INVALID_ARG;
            lock (Agent.Sync)
            {
                JArray source = Agent.Section<JArray>(hids, from);
                List<JToken> moved = new List<JToken>();
                foreach (WebScanFileInfo2 file in files)
                {
                    string name = Encoding.UTF8.GetString(file.file_name);
                    List<JToken> match = source.Where(A => name == "0xfff" || string.Equals((string)A["file_name"], name, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (match.Count == 0 && name != "0xfff")
                        return ec.E_NOT_FOUND;
                    moved.AddRange(match.Except(moved));
                }
                moved.ForEach(A => A.Remove());
                if (to != null)
                    moved.ForEach(A => Agent.Section<JArray>(hids, to).Add(A));
            }
            return ECR.OK;
        }
    }
}
