// Stand-in for the cloud center behind JWCF.JWebClient: the client API (/client/<APIType>) for
// each cloud account's machine groups and machines, kept in memory for the process (initial data:
// "cloud_center" in agent-data.json). A machine's session is its agent-server key; it is online
// unless marked offline or restarting (RpcTestCall), and the signed-in cloud login hears each change.
// Not the real service; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using JRpc;
using Newtonsoft.Json.Linq;

namespace JWCF
{
    internal static class CloudCenter
    {
        static JObject state;
        // user -> current access token; user -> the login's online/offline report and last states
        static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        static readonly Dictionary<string, Action<string, bool>> watchers = new Dictionary<string, Action<string, bool>>();
        static readonly Dictionary<string, bool> lastOnline = new Dictionary<string, bool>();
        static Timer watch;

        static JObject State
        {
            get { return state ?? (state = (JObject)Agent.Template["cloud_center"].DeepClone()); }
        }

        /// <summary>A cloud login issued this token; changes of its machines go to report.</summary>
        internal static void SignIn(string user, string token, Action<string, bool> report)
        {
            lock (Agent.Sync)
            {
                tokens[user] = token;
                watchers[user] = report;
                foreach (JObject m in Machines(Account(user)))
                    lastOnline[(string)m["session"]] = Online(m);
                if (watch == null)
                    watch = new Timer(_ => Watch(), null, 1000, 1000);
            }
        }

        static void Watch()
        {
            var changes = new List<Tuple<Action<string, bool>, string, bool>>();
            lock (Agent.Sync)
            {
                foreach (var w in watchers)
                    foreach (JObject m in Machines(Account(w.Key)))
                    {
                        string session = (string)m["session"];
                        bool online = Online(m), last;
                        if (lastOnline.TryGetValue(session, out last) && last == online)
                            continue;
                        lastOnline[session] = online;
                        changes.Add(Tuple.Create(w.Value, session, online));
                    }
            }
            changes.ForEach(A => A.Item1(A.Item2, A.Item3));
        }

        /// <summary>Answers one POST: the HttpsResult JSON, or null for an unknown address.</summary>
        internal static string Post(string url, string body)
        {
            string api = url.Substring(url.LastIndexOf('/') + 1);
            JObject req;
            try
            {
                string message = body.StartsWith("message=") ? body.Substring("message=".Length) : body;
                req = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(message))));
            }
            catch (Exception)
            {
                return Error("1", "请求格式错误");
            }
            lock (Agent.Sync)
            {
                string user = tokens.FirstOrDefault(A => A.Value == (string)req["token"]).Key;
                if (user == null)
                    return Error("10", "登录已失效，请重新登录");
                JObject account = Account(user);
                switch (api)
                {
                    case "machinegroupandmachine_list": return Ok(List(account));
                    case "machinegroup_insert": return GroupInsert(account, (string)req["name"]);
                    case "machinegroup_update": return GroupUpdate(account, (string)req["id"], (string)req["name"]);
                    case "machinegroup_delete": return GroupDelete(account, ((string)req["ids"]).Split(','));
                    case "account_haspermission": return HasPermission(account, (string)req["func"]);
                    case "machine_register": return Register(account, (string)req["machineId"], (string)req["machineName"], (string)req["groupId"]);
                    case "machine_updatename": return UpdateName(account, (string)req["newMachineId"], (string)req["name"]);
                    case "machine_delete": return Delete(account, ((string)req["ids"]).Split(','));
                    case "machine_move": return Move(account, ((string)req["mcids"]).Split(','), (string)req["groupid"]);
                    case "user_wlallcount": return Ok(account["attacks"]);
                }
            }
            return null;
        }

        static JObject Account(string user)
        {
            JObject accounts = (JObject)State["accounts"];
            JObject account = accounts[user] as JObject;
            if (account == null)
            {
                account = new JObject { ["permissions"] = new JArray(), ["machine_limit"] = 0, ["attacks"] = new JObject { ["allcount"] = 0, ["count"] = 0 },
                    ["groups"] = new JArray(new JObject { ["id"] = "-1", ["name"] = "默认分组", ["machines"] = new JArray() }) };
                accounts[user] = account;
            }
            return account;
        }

        static IEnumerable<JObject> Groups(JObject account) => account["groups"].Cast<JObject>();

        static IEnumerable<JObject> Machines(JObject account) => Groups(account).SelectMany(A => A["machines"].Cast<JObject>()).ToList();

        static JObject Group(JObject account, string id) => Groups(account).FirstOrDefault(A => (string)A["id"] == id);

        static JObject Machine(JObject account, string id) => Machines(account).FirstOrDefault(A => (string)A["newMachineId"] == id);

        static bool Online(JObject machine)
        {
            string session = (string)machine["session"];
            return (bool)machine["online"] && JRpc.RpcTest.RpcTestCall.is_server_online(new[] { "cloud", session }, session, false);
        }

        /// <summary>A machine as the client reads it (MachineInfo's fields).</summary>
        static JObject Info(JObject machine)
        {
            JObject info = (JObject)machine.DeepClone();
            info.Remove("online");
            info["onlineStatus"] = Online(machine) ? 1 : 0;
            return info;
        }

        static JArray List(JObject account)
        {
            return new JArray(Groups(account).Select(A => new JObject
            {
                ["id"] = A["id"],
                ["name"] = A["name"],
                ["promotionMachineList"] = new JArray(A["machines"].Cast<JObject>().Select(Info))
            }));
        }

        static string GroupInsert(JObject account, string name)
        {
            if (string.IsNullOrEmpty(name) || Groups(account).Any(A => (string)A["name"] == name))
                return Error("21", "组名已存在");
            int id = Groups(account).Max(A => (int)A["id"]) + 1;
            ((JArray)account["groups"]).Add(new JObject { ["id"] = id.ToString(), ["name"] = name, ["machines"] = new JArray() });
            return Ok(new JObject { ["id"] = id });
        }

        static string GroupUpdate(JObject account, string id, string name)
        {
            JObject group = Group(account, id);
            if (group == null)
                return Error("22", "分组不存在");
            if (Groups(account).Any(A => A != group && (string)A["name"] == name))
                return Error("21", "组名已存在");
            group["name"] = name;
            return Ok(null);
        }

        static string GroupDelete(JObject account, string[] ids)
        {
            List<JObject> groups = ids.Select(A => Group(account, A)).ToList();
            if (groups.Any(A => A == null || (string)A["id"] == "-1"))
                return Error("22", "分组不存在或不能删除");
            if (groups.Any(A => A["machines"].HasValues))
                return Error("23", "分组下存在服务器，请先移出或删除");
            groups.ForEach(A => A.Remove());
            return Ok(null);
        }

        static string HasPermission(JObject account, string func)
        {
            if (!account["permissions"].Values<string>().Contains(func))
                return Error("27", "当前账户没有此操作的权限");
            if (func != "machine_register")
                return Ok(null);
            int count = Machines(account).Count(), limit = (int)account["machine_limit"];
            if (count >= limit)
                return Error("27", string.Format("当前账户最多管理{0}台服务器，已达上限", limit));
            if (count + 1 == limit)
                return Error("28", "", string.Format("添加后将达到账户可管理的服务器上限（{0}台），是否继续添加？", limit));
            return Ok(null);
        }

        static string Register(JObject account, string machineId, string name, string groupId)
        {
            JObject group = Group(account, groupId);
            if (group == null)
                return Error("22", "分组不存在");
            if (Machines(account).Count() >= (int)account["machine_limit"])
                return Error("27", "当前账户可管理的服务器已达上限");
            JArray relay = (JArray)State["relay_agents"];
            JObject machine = relay.Cast<JObject>().FirstOrDefault(A => (string)A["newMachineId"] == machineId);
            if (machine == null)
                return Error("24", "未找到该服务器，请确认服务器已安装代理端并连接云中心");
            machine.Remove();
            machine["name"] = name;
            ((JArray)group["machines"]).Add(machine);
            lastOnline[(string)machine["session"]] = Online(machine);
            return Ok(new JArray(Info(machine)));
        }

        static string UpdateName(JObject account, string machineId, string name)
        {
            JObject machine = Machine(account, machineId);
            if (machine == null)
                return Error("25", "未找到该服务器");
            if (machine.Parent.Any(A => A != machine && (string)A["name"] == name))
                return Error("26", "同一分组下的服务器别名不能重复");
            machine["name"] = name;
            return Ok(null);
        }

        static string Delete(JObject account, string[] ids)
        {
            List<JObject> machines = ids.Select(A => Machine(account, A)).ToList();
            if (machines.Any(A => A == null))
                return Error("25", "未找到该服务器");
            foreach (JObject machine in machines)
            {
                machine.Remove();
                machine.Remove("name");
                ((JArray)State["relay_agents"]).Add(machine);
            }
            return Ok(null);
        }

        static string Move(JObject account, string[] ids, string groupId)
        {
            JObject group = Group(account, groupId);
            List<JObject> machines = ids.Select(A => Machine(account, A)).ToList();
            if (group == null || machines.Any(A => A == null))
                return Error("25", "未找到该服务器或分组");
            foreach (JObject machine in machines)
            {
                machine.Remove();
                ((JArray)group["machines"]).Add(machine);
            }
            return Ok(null);
        }

        static string Ok(JToken data)
        {
            return new JObject { ["errorcode"] = "0", ["errormeg"] = "", ["extramsg"] = "", ["data"] = data }.ToString();
        }

        static string Error(string code, string message, string extra = "")
        {
            return new JObject { ["errorcode"] = code, ["errormeg"] = message, ["extramsg"] = extra }.ToString();
        }
    }
}
