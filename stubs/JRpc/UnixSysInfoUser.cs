// Stand-in for the agent RPC library's Unix account service (JRpc.UnixSysInfoUser): the host's
// users ("sys_users"/"unix" in agent-data.json). Not the real library; see README.md (stubs/).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.UnixSysInfoUser
{
    /// <summary>A Unix account (passwd entry).</summary>
    public partial class UnixSysUserData
    {
        public uint pw_uid { get; set; }
        public string pw_name { get; set; }
        public string pw_shell { get; set; }
    }

    public partial class UnixSysInfoUser
    {
        /// <summary>Appends the host's accounts to users; root (uid 0) only when needUidZero.</summary>
        public ECR call_get_users_info(string[] hids, List<UnixSysUserData> users, bool needUidZero, bool wait = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                users.AddRange(Agent.Section<JObject>(hids, "sys_users")["unix"].Select(A => A.ToObject<UnixSysUserData>())
                    .Where(A => needUidZero || A.pw_uid != 0));
            }
            return ECR.OK;
        }
    }
}
