// Stand-in for the agent RPC library's login to one server (JRpc.LoginBase): it accepts only the
// user and password of "account" in agent-data.json; any address names a server of the stand-in.
// No network. Not the real library; see README.md (stubs/).
using Newtonsoft.Json.Linq;

namespace JRpc.LoginBase
{
    public delegate void login_fails(uint reason);
    public delegate void login_success();

    public partial class LoginBase
    {
        public event login_fails event_login_fails;
        public event login_success event_login_success;

        public bool init_frame()
        {
            return true;
        }

        /// <summary>Signs in to the server named by session ("tcp:host[:port]"); answers through the events.</summary>
        public void start_login(string session, string user, string pwd, string pwdAgain)
        {
            Agent.Reply(() =>
            {
                ECR ecr = Check(Agent.Template["account"], session, user, pwd);
                if (ecr)
                    event_login_success?.Invoke();
                else
                    event_login_fails?.Invoke(ecr.Code);
            });
        }

        public void release()
        {
        }

        internal static ECR Check(JToken account, string address, string user, string pwd)
        {
            if (string.IsNullOrEmpty(address))
                return ec.E_INVALID_ARG;
            if (user != (string)account["user"] || pwd != (string)account["password"])
                return ec.T_M_BASE.M_USER_LOGIN.C_USER_LOGIN_I.e.ERROR_LOGIN;
            return ECR.OK;
        }
    }
}
