// Stand-in for the agent RPC library's FTP anti-crack service on Linux hosts
// (JRpc.FtpPreventCrackingManager), called by RenteVan.LoginRestrict: the switch and the FTP ports it watches, kept
// per server ("ftp_prevent_cracking" in agent-data.json). Not the real library; see README.md (stubs/).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.FtpPreventCrackingManager
{
    public delegate void start_ftp_prevent_cracking_end_delegate(ECR ec, object user_param);
    public delegate void stop_ftp_prevent_cracking_end_delegate(ECR ec, object user_param);

    public partial class FtpPreventCrackingManager
    {
        public event start_ftp_prevent_cracking_end_delegate start_ftp_prevent_cracking_end;
        public event stop_ftp_prevent_cracking_end_delegate stop_ftp_prevent_cracking_end;

        static JObject State(string[] hids)
        {
            return Agent.Section<JObject>(hids, "ftp_prevent_cracking");
        }

        /// <summary>status: 0 off, 1 on.</summary>
        public ECR call_get_ftp_prevent_cracking_status(string[] hids, ref uint status, bool wait = true)
        {
            lock (Agent.Sync)
            {
                status = (uint)State(hids)["status"];
            }
            return ECR.OK;
        }

        /// <summary>Appends the watched ports to ports.</summary>
        public ECR call_get_ftp_listen_ports(string[] hids, List<ushort> ports, bool wait = true)
        {
            lock (Agent.Sync)
            {
                ports.AddRange(State(hids)["ports"].Select(A => (ushort)A));
            }
            return ECR.OK;
        }

        /// <summary>Replaces the watched ports with ports.</summary>
        public ECR call_set_ftp_listen_ports(string[] hids, ushort[] ports, bool wait = true)
        {
            lock (Agent.Sync)
            {
                State(hids)["ports"] = new JArray(ports.Select(A => (int)A));
            }
            return ECR.OK;
        }

        public void call_start_ftp_prevent_cracking_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() => start_ftp_prevent_cracking_end?.Invoke(Status(hids, 1), user_param));
        }

        public void call_stop_ftp_prevent_cracking_async(string[] hids, object user_param = null)
        {
            Agent.Reply(() => stop_ftp_prevent_cracking_end?.Invoke(Status(hids, 0), user_param));
        }

        static ECR Status(string[] hids, uint status)
        {
            lock (Agent.Sync)
            {
                State(hids)["status"] = status;
            }
            return ECR.OK;
        }
    }
}
