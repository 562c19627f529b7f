// Stand-in for the agent RPC library's Windows account service (JRpc.WinSysInfoUser): the host's
// users ("sys_users"/"windows" in agent-data.json). Not the real library; see README.md (stubs/).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.WinSysInfoUser
{
    /// <summary>A Windows account.</summary>
    public partial class WinSysUserInfo
    {
        public string uid { get; set; }
        public string uname { get; set; }
        public string desc { get; set; }
    }

    public partial class WinSysInfoUser
    {
        /// <summary>Appends the host's accounts to users.</summary>
        public ECR call_get_all_user_info(string[] hids, List<WinSysUserInfo> users, bool wait = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                users.AddRange(Agent.Section<JObject>(hids, "sys_users")["windows"].Select(A => A.ToObject<WinSysUserInfo>()));
            }
            return ECR.OK;
        }
    }
}
