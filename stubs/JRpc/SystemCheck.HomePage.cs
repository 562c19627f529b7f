// Stand-in for the agent RPC library's system check (JRpc.SystemCheck), the part the home page (RenteVan.HomePage)
// calls: the last result, and ignoring (per server "system_check_ignore"), un-ignoring and fixing
// the items of "system_check". Not the real library; see README.md (stubs/).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.SystemCheck
{
    public partial class SystemCheckResult
    {
        public string reserve2 { get; set; }
        /// <summary>Set by the client when fixing: the clone-account way it chose.</summary>
        public string reserve3 { get; set; }
    }

    public static class E_SYSTEMCHECKRESULT_TYPE
    {
        /// <summary>A clone of an administrator account.</summary>
        public const uint CLONE = 102;
    }

    public delegate void get_last_check_result_delegate(SystemCheckResult[] results, ECR ec, object user_param);
    public delegate void get_last_check_result_end_delegate(ECR ec, object user_param);
    public delegate void ls_ignore_delegate(SystemCheckResult[] items, ECR ec, object user_param);
    public delegate void ls_ignore_end_delegate(ECR ec, object user_param);
    public delegate void ignore_end_delegate(ECR ec, object user_param);
    public delegate void cancel_ignore_end_delegate(ECR ec, object user_param);
    public delegate void fix_items_delegate(SystemCheckResult[] items, ECR ec, object user_param);
    public delegate void fix_items_end_delegate(ECR ec, object user_param);

    public partial class SystemCheck
    {
        public event get_last_check_result_delegate get_last_check_result;
        public event get_last_check_result_end_delegate get_last_check_result_end;
        public event ls_ignore_delegate ls_ignore;
        public event ls_ignore_end_delegate ls_ignore_end;
        public event ignore_end_delegate ignore_end;
        public event cancel_ignore_end_delegate cancel_ignore_end;
        public event fix_items_delegate fix_items;
        public event fix_items_end_delegate fix_items_end;

        public void call_get_last_check_result_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                get_last_check_result?.Invoke(Items(hids), ECR.OK, user_param);
                get_last_check_result_end?.Invoke(ECR.OK, user_param);
            });
        }

        public void call_ls_ignore_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() =>
            {
                SystemCheckResult[] items;
                lock (Agent.Sync)
                {
                    items = Agent.Section<JArray>(hids, "system_check_ignore").Select(A => A.ToObject<SystemCheckResult>()).ToArray();
                }
                ls_ignore?.Invoke(items, ECR.OK, user_param);
                ls_ignore_end?.Invoke(ECR.OK, user_param);
            });
        }

        /// <summary>Ignores the items: later checks leave them out.</summary>
        public void call_ignore_async(string[] hids, SystemCheckResult[] items, object user_param = null)
        {
            Agent.Reply(() => ignore_end?.Invoke(Move(hids, items, "system_check", "system_check_ignore"), user_param));
        }

        public void call_cancel_ignore_async(string[] hids, SystemCheckResult[] items, object user_param = null)
        {
            Agent.Reply(() => cancel_ignore_end?.Invoke(Move(hids, items, "system_check_ignore", "system_check"), user_param));
        }

        /// <summary>Fixes the items: they are no longer anomalies.</summary>
        public void call_fix_items_async(string[] hids, SystemCheckResult[] items, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ec.E_INVALID_ARG;
                if (items != null && items.Length > 0)
                {
                    lock (Agent.Sync)
                    {
                        JToken[] found = items.Select(A => Find(Agent.Section<JArray>(hids, "system_check"), A)).ToArray();
                        ecr = found.Contains(null) ? ec.E_NOT_FOUND : ECR.OK;
                        if (ecr)
                            found.ToList().ForEach(A => A["is_anomaly"] = false);
                    }
                }
                if (ecr)
                    fix_items?.Invoke(items, ecr, user_param);
                fix_items_end?.Invoke(ecr, user_param);
            });
        }

        /// <summary>An item is known by its kind, name and subject (reserve1).</summary>
        static JToken Find(JArray list, SystemCheckResult item)
        {
            return item == null ? null : list.FirstOrDefault(A => (uint)A["check_type"] == item.check_type && (string)A["name"] == item.name
                && ((string)A["reserve1"] ?? "") == (item.reserve1 ?? ""));
        }

        static ECR Move(string[] hids, SystemCheckResult[] items, string from, string to)
        {
            if (items == null || items.Length == 0)
                return ec.E_INVALID_ARG;
            lock (Agent.Sync)
            {
                JArray source = Agent.Section<JArray>(hids, from);
                JToken[] found = items.Select(A => Find(source, A)).ToArray();
                if (found.Contains(null))
                    return ec.E_NOT_FOUND;
                foreach (JToken item in found.Distinct())
                {
                    item.Remove();
                    Agent.Section<JArray>(hids, to).Add(item);
                }
            }
            return ECR.OK;
        }
    }
}
