// Stand-in for the agent RPC library's cloud-account login (JRpc.LoginCloudBase): it accepts only
// the user and password of "cloud_account" in agent-data.json and answers as the cloud center
// would (a JSON result naming the relay of "cloud_relay" and a new access token, which the cloud
// API stand-in JWCF.CloudCenter then accepts); it hears its machines go on and off line. No network.
// Not the real library; see README.md (stubs/).
using System;
using Newtonsoft.Json.Linq;

namespace JRpc.LoginCloudBase
{
    public delegate void login_cloud_success(string login_result, string login_port);
    public delegate void login_cloud_fails(ECR reason, string reason_str);
    public delegate void login_cloud_disconnect(ECR reason);
    public delegate void server_online(object session_id);
    public delegate void server_offline(object session_id);

    public partial class LoginCloudBase
    {
        // Time (unix seconds) of the last accepted sign-in, reported as lastLoginTime by the next one.
        static string lastLoginTime = "";

        public event login_cloud_success event_login_cloud_success;
        public event login_cloud_fails event_login_cloud_fails;
        public event login_cloud_disconnect event_login_cloud_disconnect;
        public event server_online event_server_online;
        public event server_offline event_server_offline;

        public bool init_frame()
        {
            return true;
        }

        public void start_login_cloud(string user, string pwd, string verify_code)
        {
            Agent.Reply(() =>
            {
                JObject relay = (JObject)Agent.Template["cloud_relay"];
                ECR ecr = JRpc.LoginBase.LoginBase.Check(Agent.Template["cloud_account"], (string)relay["ip"], user, pwd);
                if (!ecr)
                {
                    event_login_cloud_fails?.Invoke(ecr, "");
                    return;
                }
                string result;
                lock (Agent.Sync)
                {
                    var data = new JObject
                    {
                        ["userid"] = user,
                        ["accessToken"] = Guid.NewGuid().ToString("N"),
                        ["ip"] = relay["ip"],
                        ["lastLoginIp"] = "",
                        ["lastLoginTime"] = lastLoginTime
                    };
                    result = new JObject { ["errorcode"] = "0", ["errormeg"] = "", ["extramsg"] = "", ["data"] = data }.ToString();
                    lastLoginTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                    JWCF.CloudCenter.SignIn(user, (string)data["accessToken"], (session, online) =>
                    {
                        if (online) event_server_online?.Invoke(session);
                        else event_server_offline?.Invoke(session);
                    });
                }
                event_login_cloud_success?.Invoke(result, (string)relay["port"]);
            });
        }

        public void logout_cloud()
        {
        }
    }
}
