// Stand-in for the agent RPC library's channel test (JRpc.RpcTest): whether a server answers. A
// server of the stand-in is online except for a few seconds after ServerBaseInfo restarts it.
// Not the real library; see README.md (stubs/).
using System;

namespace JRpc.RpcTest
{
    public static partial class RpcTestCall
    {
        public static bool is_server_online(string[] hids, string session, bool is_reset_cloud_state)
        {
            if (hids == null || hids.Length == 0)
                return false;
            lock (Agent.Sync)
            {
                DateTime? restart = (DateTime?)Agent.Server(hids)["restart_until"];
                return restart == null || restart < DateTime.UtcNow;
            }
        }
    }
}
