// Stand-in for the agent RPC library's system optimisation service (JRpc.Optimize_Option), called
// by RenteVan.Optimization: the server's optimisation items of three kinds (other = settings, service, reg), each
// with its state optimize_operate (0 open, 1 optimised, 2 ignored, 3 normal), kept per server
// ("optimize" in agent-data.json). Optimise, ignore and restore change that state.
// Not the real library; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.Optimize_Option
{
    public delegate void get_optimize_num_delegate(UInt32 optimize_num, ECR ec, object user_param);
    public delegate void get_optimize_num_end_delegate(ECR ec, object user_param);
    public delegate void ls_other_delegate(SystemOptimize_Item[] so, ECR ec, object user_param);
    public delegate void ls_other_end_delegate(ECR ec, object user_param);
    public delegate void ls_service_delegate(SystemOptimize_Item[] so, ECR ec, object user_param);
    public delegate void ls_service_end_delegate(ECR ec, object user_param);
    public delegate void ls_reg_delegate(SystemOptimize_Item[] so, ECR ec, object user_param);
    public delegate void ls_reg_end_delegate(ECR ec, object user_param);
    public delegate void optimize_other_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void optimize_other_end_delegate(ECR ec, object user_param);
    public delegate void optimize_service_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void optimize_service_end_delegate(ECR ec, object user_param);
    public delegate void optimize_reg_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void optimize_reg_end_delegate(ECR ec, object user_param);
    public delegate void ignore_other_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void ignore_other_end_delegate(ECR ec, object user_param);
    public delegate void ignore_service_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void ignore_service_end_delegate(ECR ec, object user_param);
    public delegate void ignore_reg_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void ignore_reg_end_delegate(ECR ec, object user_param);
    public delegate void restore_other_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void restore_other_end_delegate(ECR ec, object user_param);
    public delegate void restore_service_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void restore_service_end_delegate(ECR ec, object user_param);
    public delegate void restore_reg_delegate(UInt32[] oids, ECR ec, object user_param);
    public delegate void restore_reg_end_delegate(ECR ec, object user_param);

    /// <summary>One optimisation item as the agent lists it.</summary>
    public class SystemOptimize_Item
    {
        public UInt32 id;
        public string name;
        public string desc;
        public UInt32 optimize_operate;
    }

    public partial class Optimize_Option
    {
        const uint Open = 0, Optimised = 1, Ignored = 2;

        public event get_optimize_num_delegate get_optimize_num;
        public event get_optimize_num_end_delegate get_optimize_num_end;
        public event ls_other_delegate ls_other;
        public event ls_other_end_delegate ls_other_end;
        public event ls_service_delegate ls_service;
        public event ls_service_end_delegate ls_service_end;
        public event ls_reg_delegate ls_reg;
        public event ls_reg_end_delegate ls_reg_end;
        public event optimize_other_delegate optimize_other;
        public event optimize_other_end_delegate optimize_other_end;
        public event optimize_service_delegate optimize_service;
        public event optimize_service_end_delegate optimize_service_end;
        public event optimize_reg_delegate optimize_reg;
        public event optimize_reg_end_delegate optimize_reg_end;
        public event ignore_other_delegate ignore_other;
        public event ignore_other_end_delegate ignore_other_end;
        public event ignore_service_delegate ignore_service;
        public event ignore_service_end_delegate ignore_service_end;
        public event ignore_reg_delegate ignore_reg;
        public event ignore_reg_end_delegate ignore_reg_end;
        public event restore_other_delegate restore_other;
        public event restore_other_end_delegate restore_other_end;
        public event restore_service_delegate restore_service;
        public event restore_service_end_delegate restore_service_end;
        public event restore_reg_delegate restore_reg;
        public event restore_reg_end_delegate restore_reg_end;

        /// <summary>The number of items of all three kinds.</summary>
        public void call_get_optimize_num_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                uint num;
                lock (Agent.Sync)
                {
                    num = (uint)new[] { "other", "service", "reg" }.Sum(k => Kind(hids, k).Count);
                }
                get_optimize_num?.Invoke(num, ECR.OK, user_param);
                get_optimize_num_end?.Invoke(ECR.OK, user_param);
            });
        }

        public void call_ls_other_async(string[] hids, object user_param = null)
        {
            List(hids, "other", (so, ec) => ls_other?.Invoke(so, ec, user_param), ec => ls_other_end?.Invoke(ec, user_param));
        }

        public void call_ls_service_async(string[] hids, object user_param = null)
        {
            List(hids, "service", (so, ec) => ls_service?.Invoke(so, ec, user_param), ec => ls_service_end?.Invoke(ec, user_param));
        }

        public void call_ls_reg_async(string[] hids, object user_param = null)
        {
            List(hids, "reg", (so, ec) => ls_reg?.Invoke(so, ec, user_param), ec => ls_reg_end?.Invoke(ec, user_param));
        }

        /// <summary>Optimises the open items among ids; the event gives the ids optimised.</summary>
        public void call_optimize_other_async(string[] hids, UInt32[] ids, object user_param = null)
        {
            Change(hids, "other", ids, Open, Optimised, null, (o, ec) => optimize_other?.Invoke(o, ec, user_param), ec => optimize_other_end?.Invoke(ec, user_param));
        }

        public void call_optimize_service_async(string[] hids, UInt32[] ids, object user_param = null)
        {
            Change(hids, "service", ids, Open, Optimised, null, (o, ec) => optimize_service?.Invoke(o, ec, user_param), ec => optimize_service_end?.Invoke(ec, user_param));
        }

        public void call_optimize_reg_async(string[] hids, UInt32[] ids, object user_param = null)
        {
            Change(hids, "reg", ids, Open, Optimised, null, (o, ec) => optimize_reg?.Invoke(o, ec, user_param), ec => optimize_reg_end?.Invoke(ec, user_param));
        }

        /// <summary>Ignores (true) open items or takes ignored ones back (false); the event gives the ids ignored afterwards.</summary>
        public void call_ignore_other_async(string[] hids, UInt32[] ids, bool ignore, object user_param = null)
        {
            Change(hids, "other", ids, ignore ? Open : Ignored, ignore ? Ignored : Open, Ignored, (o, ec) => ignore_other?.Invoke(o, ec, user_param), ec => ignore_other_end?.Invoke(ec, user_param));
        }

        public void call_ignore_service_async(string[] hids, UInt32[] ids, bool ignore, object user_param = null)
        {
            Change(hids, "service", ids, ignore ? Open : Ignored, ignore ? Ignored : Open, Ignored, (o, ec) => ignore_service?.Invoke(o, ec, user_param), ec => ignore_service_end?.Invoke(ec, user_param));
        }

        public void call_ignore_reg_async(string[] hids, UInt32[] ids, bool ignore, object user_param = null)
        {
            Change(hids, "reg", ids, ignore ? Open : Ignored, ignore ? Ignored : Open, Ignored, (o, ec) => ignore_reg?.Invoke(o, ec, user_param), ec => ignore_reg_end?.Invoke(ec, user_param));
        }

        /// <summary>Undoes the optimisation of ids; the event gives the ids restored.</summary>
        public void call_restore_other_async(string[] hids, UInt32[] ids, object user_param = null)
        {
            Change(hids, "other", ids, Optimised, Open, null, (o, ec) => restore_other?.Invoke(o, ec, user_param), ec => restore_other_end?.Invoke(ec, user_param));
        }

        public void call_restore_service_async(string[] hids, UInt32[] ids, object user_param = null)
        {
            Change(hids, "service", ids, Optimised, Open, null, (o, ec) => restore_service?.Invoke(o, ec, user_param), ec => restore_service_end?.Invoke(ec, user_param));
        }

        public void call_restore_reg_async(string[] hids, UInt32[] ids, object user_param = null)
        {
            Change(hids, "reg", ids, Optimised, Open, null, (o, ec) => restore_reg?.Invoke(o, ec, user_param), ec => restore_reg_end?.Invoke(ec, user_param));
        }

        static JArray Kind(string[] hids, string kind)
        {
            JObject state = Agent.Section<JObject>(hids, "optimize");
            JArray items = state[kind] as JArray;
            if (items == null)
            {
                items = new JArray();
                state[kind] = items;
            }
            return items;
        }

        static void List(string[] hids, string kind, Action<SystemOptimize_Item[], ECR> data, Action<ECR> end)
        {
            Agent.Reply(() =>
            {
                SystemOptimize_Item[] so;
                lock (Agent.Sync)
                {
                    so = Kind(hids, kind).ToObject<SystemOptimize_Item[]>();
                }
                data(so, ECR.OK);
                end(ECR.OK);
            });
        }

        /// <summary>
        /// Moves the items of ids that are in state 'from' to state 'to'. The event gives the ids
        /// moved, or with 'report' every id in that state afterwards. Fails when none moved.
        /// </summary>
        static void Change(string[] hids, string kind, UInt32[] ids, uint from, uint to, uint? report, Action<UInt32[], ECR> data, Action<ECR> end)
        {
            Agent.Reply(() =>
            {
                List<uint> moved = new List<uint>();
                uint[] inState;
                lock (Agent.Sync)
                {
                    foreach (JObject item in Kind(hids, kind))
                    {
                        uint id = (uint)item["id"];
                        if (ids != null && ids.Contains(id) && (uint)item["optimize_operate"] == from)
                        {
                            item["optimize_operate"] = to;
                            moved.Add(id);
                        }
                    }
                    inState = Kind(hids, kind).Where(i => (uint)i["optimize_operate"] == report).Select(i => (uint)i["id"]).ToArray();
                }
                ECR result = moved.Count > 0 ? new ECR(ECR.OK) : ec.E_NOT_FOUND;
                data(report.HasValue ? inState : moved.ToArray(), result);
                end(result);
            });
        }
    }
}
