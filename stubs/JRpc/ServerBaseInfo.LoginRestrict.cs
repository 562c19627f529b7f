// Stand-in for the agent RPC library's host information service (JRpc.ServerBaseInfo), the call
// the login restriction (RenteVan.LoginRestrict) makes: a restart after the remote desktop port changed.
// Not the real library; see README.md (stubs/).
namespace JRpc.ServerBaseInfo
{
    public partial class ServerBaseInfo
    {
        /// <summary>Restarts the host without waiting; restart_computer_end follows.</summary>
        public void call_restart_computer_async(string[] hids, bool is_force, object user_param = null)
        {
            call_restart_computer(hids, is_force, false, user_param);
        }
    }
}
