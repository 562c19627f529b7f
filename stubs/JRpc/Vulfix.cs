// Stand-in for the agent RPC library's patch service (JRpc.Vulfix), called by RenteVan.Optimization.SystemLeak: the server's
// missing, installed, ignored, replaced and shielded (expired) patches, kept per server
// ("vulfix" in agent-data.json), and its engine state. Scan, ignore and repair act on them; a
// patch with no download address fails to download. Not the real library; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.Vulfix
{
    public delegate void scanVul_end_delegate(ECR ec, object user_param);
    public delegate void getSysVuls_delegate(SysVul[] sysVuls, ECR ec, object user_param);
    public delegate void getSysVuls_end_delegate(ECR ec, object user_param);
    public delegate void getInstalledVuls_delegate(InstalledVul[] installedVuls, ECR ec, object user_param);
    public delegate void getInstalledVuls_end_delegate(ECR ec, object user_param);
    public delegate void getIgnoredVuls_delegate(SysVul[] sysVuls, ECR ec, object user_param);
    public delegate void getIgnoredVuls_end_delegate(ECR ec, object user_param);
    public delegate void getReplacedVuls_delegate(ReplacedVul[] replacedVuls, ECR ec, object user_param);
    public delegate void getReplacedVuls_end_delegate(ECR ec, object user_param);
    public delegate void getExpiredVuls_delegate(SysVul[] sysVuls, ECR ec, object user_param);
    public delegate void getExpiredVuls_end_delegate(ECR ec, object user_param);
    public delegate void ignoreVuls_end_delegate(ECR ec, object user_param);
    public delegate void repairVuls_delegate(ProcessState state, ECR ec, object user_param);
    public delegate void repairVuls_end_delegate(ECR ec, object user_param);
    public delegate void getCurrentState_delegate(EngineState state, uint[] repairedVuls, uint[] repairedVulsState, uint reserve, string reserve1, ECR ec, object user_param);
    public delegate void getCurrentState_end_delegate(ECR ec, object user_param);

    /// <summary>A patch the server lacks (or has ignored or shielded); properties, as the views bind them.</summary>
    public class SysVul
    {
        public uint nID { get; set; }
        public string strName { get; set; }
        public string strDescription { get; set; }
        public string strPubdate { get; set; }
        public uint nPatchSize { get; set; }
        public int nWarnLevel { get; set; }
        public string strWebPage { get; set; }
        public string strDownUrl { get; set; }
    }

    public class InstalledVul
    {
        public uint nID { get; set; }
        public string strName { get; set; }
        public string strWebPage { get; set; }
        public string strInstallDate { get; set; }
    }

    /// <summary>A patch superseded by another (nKBID2).</summary>
    public class ReplacedVul
    {
        public uint nKBID { get; set; }
        public uint nKBID2 { get; set; }
        public string strPubdate { get; set; }
    }

    /// <summary>Progress of one patch's repair.</summary>
    public class ProcessState
    {
        public uint kbid;
        public uint statusType;
        public ulong param1;
    }

    public class EngineState
    {
        public uint engineState;
    }

    public partial class Vulfix
    {
        // engine states and repair steps, as the agent numbers them
        const uint NoRunning = 0, ScanningEnd = 1, RepairingEnd = 3, IgnoringEnd = 5;
        const uint DownloadBegin = 3, DownloadProcess = 4, DownloadEnd = 5, DownloadError = 6, InstallBegin = 7, InstallEnd = 9;

        public event scanVul_end_delegate scanVul_end;
        public event getSysVuls_delegate getSysVuls;
        public event getSysVuls_end_delegate getSysVuls_end;
        public event getInstalledVuls_delegate getInstalledVuls;
        public event getInstalledVuls_end_delegate getInstalledVuls_end;
        public event getIgnoredVuls_delegate getIgnoredVuls;
        public event getIgnoredVuls_end_delegate getIgnoredVuls_end;
        public event getReplacedVuls_delegate getReplacedVuls;
        public event getReplacedVuls_end_delegate getReplacedVuls_end;
        public event getExpiredVuls_delegate getExpiredVuls;
        public event getExpiredVuls_end_delegate getExpiredVuls_end;
        public event ignoreVuls_end_delegate ignoreVuls_end;
        public event repairVuls_delegate repairVuls;
        public event repairVuls_end_delegate repairVuls_end;
        public event getCurrentState_delegate getCurrentState;
        public event getCurrentState_end_delegate getCurrentState_end;

        /// <summary>Scans the server; the lists then hold what it found.</summary>
        public void call_scanVul_async(string[] hids, object user_param = null)
        {
            Agent.Paced(ScanVul(hids, user_param));
        }

        IEnumerable<int> ScanVul(string[] hids, object user_param)
        {
            yield return 500;
            lock (Agent.Sync)
            {
                State(hids)["engine"] = ScanningEnd;
            }
            scanVul_end?.Invoke(ECR.OK, user_param);
        }

        public void call_getSysVuls_async(string[] hids, object user_param = null)
        {
            Query<SysVul[]>(hids, "missing", (v, ec) => getSysVuls?.Invoke(v, ec, user_param), ec => getSysVuls_end?.Invoke(ec, user_param));
        }

        public void call_getInstalledVuls_async(string[] hids, object user_param = null)
        {
            Query<InstalledVul[]>(hids, "installed", (v, ec) => getInstalledVuls?.Invoke(v, ec, user_param), ec => getInstalledVuls_end?.Invoke(ec, user_param));
        }

        public void call_getIgnoredVuls_async(string[] hids, object user_param = null)
        {
            Query<SysVul[]>(hids, "ignored", (v, ec) => getIgnoredVuls?.Invoke(v, ec, user_param), ec => getIgnoredVuls_end?.Invoke(ec, user_param));
        }

        public void call_getReplacedVuls_async(string[] hids, object user_param = null)
        {
            Query<ReplacedVul[]>(hids, "replaced", (v, ec) => getReplacedVuls?.Invoke(v, ec, user_param), ec => getReplacedVuls_end?.Invoke(ec, user_param));
        }

        public void call_getExpiredVuls_async(string[] hids, object user_param = null)
        {
            Query<SysVul[]>(hids, "expired", (v, ec) => getExpiredVuls?.Invoke(v, ec, user_param), ec => getExpiredVuls_end?.Invoke(ec, user_param));
        }

        /// <summary>Ignores missing patches (true) or takes ignored ones back (false). Fails when none moved.</summary>
        public void call_ignoreVuls_async(string[] hids, uint[] ids, bool ignore, object user_param = null)
        {
            Agent.Reply(() =>
            {
                int moved;
                lock (Agent.Sync)
                {
                    moved = Move(hids, ignore ? "missing" : "ignored", ignore ? "ignored" : "missing", ids);
                    State(hids)["engine"] = IgnoringEnd;
                }
                ignoreVuls_end?.Invoke(moved > 0 ? new ECR(ECR.OK) : ec.E_NOT_FOUND, user_param);
            });
        }

        /// <summary>Downloads and installs the missing patches of ids, reporting each step.</summary>
        public void call_repairVuls_async(string[] hids, uint[] ids, uint[] ids2, object user_param = null)
        {
            Agent.Paced(RepairVuls(hids, ids, user_param));
        }

        IEnumerable<int> RepairVuls(string[] hids, uint[] ids, object user_param)
        {
            ECR result = ec.E_NOT_FOUND;
            foreach (uint id in ids ?? new uint[0])
            {
                JObject vul;
                lock (Agent.Sync)
                {
                    vul = List(hids, "missing").OfType<JObject>().FirstOrDefault(v => (uint)v["nID"] == id);
                }
                if (vul == null)
                    continue;
                ulong size = (ulong)vul["nPatchSize"];
                yield return StepPause;
                Step(hids, id, DownloadBegin, 0, user_param);
                if (string.IsNullOrEmpty((string)vul["strDownUrl"]))
                {
                    yield return StepPause;
                    Step(hids, id, DownloadError, 0, user_param);
                    result = ec.E_FAILED;
                    continue;
                }
                yield return StepPause;
                Step(hids, id, DownloadProcess, size / 2, user_param);
                yield return StepPause;
                Step(hids, id, DownloadEnd, size, user_param);
                yield return StepPause;
                Step(hids, id, InstallBegin, 0, user_param);
                lock (Agent.Sync)
                {
                    Move(hids, "missing", null, new[] { id });
                    List(hids, "installed").Add(new JObject { ["nID"] = id, ["strName"] = vul["strName"], ["strWebPage"] = vul["strWebPage"], ["strInstallDate"] = DateTime.Now.ToString("yyyy-MM-dd") });
                    State(hids)["engine"] = RepairingEnd;
                }
                yield return StepPause;
                Step(hids, id, InstallEnd, 0, user_param);
                if (result.Code != ec.E_FAILED.Code)
                    result = ECR.OK;
            }
            repairVuls_end?.Invoke(result, user_param);
        }

        /// <summary>The engine state, with the patches repaired and their last step.</summary>
        public void call_getCurrentState_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                EngineState state;
                uint[] repaired, steps;
                lock (Agent.Sync)
                {
                    JObject s = State(hids);
                    state = new EngineState { engineState = (uint?)s["engine"] ?? NoRunning };
                    JObject done = s["repaired"] as JObject ?? new JObject();
                    repaired = done.Properties().Select(p => uint.Parse(p.Name)).ToArray();
                    steps = done.Properties().Select(p => (uint)p.Value).ToArray();
                }
                getCurrentState?.Invoke(state, repaired, steps, 0, null, ECR.OK, user_param);
                getCurrentState_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>The moment each step takes, as a download or install would.</summary>
        const int StepPause = 200;

        /// <summary>Records and reports one step.</summary>
        void Step(string[] hids, uint id, uint step, ulong param1, object user_param)
        {
            lock (Agent.Sync)
            {
                JObject s = State(hids);
                if (!(s["repaired"] is JObject))
                    s["repaired"] = new JObject();
                s["repaired"][id.ToString()] = step;
            }
            repairVuls?.Invoke(new ProcessState { kbid = id, statusType = step, param1 = param1 }, ECR.OK, user_param);
        }

        static JObject State(string[] hids)
        {
            return Agent.Section<JObject>(hids, "vulfix");
        }

        static JArray List(string[] hids, string name)
        {
            JObject state = State(hids);
            if (!(state[name] is JArray))
                state[name] = new JArray();
            return (JArray)state[name];
        }

        /// <summary>Moves the patches of ids from one list to another (none: drops them); returns how many.</summary>
        static int Move(string[] hids, string from, string to, uint[] ids)
        {
            List<JToken> found = List(hids, from).Where(v => ids != null && ids.Contains((uint)v["nID"])).ToList();
            foreach (JToken v in found)
            {
                v.Remove();
                if (to != null)
                    List(hids, to).Add(v);
            }
            return found.Count;
        }

        static void Query<T>(string[] hids, string name, Action<T, ECR> data, Action<ECR> end)
        {
            Agent.Reply(() =>
            {
                T items;
                lock (Agent.Sync)
                {
                    items = List(hids, name).ToObject<T>();
                }
                data(items, ECR.OK);
                end(ECR.OK);
            });
        }
    }
}
