// Stand-in for the agent RPC library's data-transfer service (JRpc.DataTransfer): small documents
// written to and read from the agent, kept per server under "documents" (path -> XML text; the
// shipped ones come from agent-data.json). Not the real library; see README.md (stubs/).
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace JRpc.DataTransfer
{
    public partial class DataTransfer
    {
        /// <summary>Writes a document (bytes in the encoding its XML declaration names, else UTF-8) under path.</summary>
        public ECR call_fast_small_data_transfer_write(string[] hids, string path, byte[] data, bool wait = true, object user_param = null)
        {
            return Store(hids, path, data);
        }

        /// <summary>Reads the document under path, encoded as its XML declaration names (else UTF-8); E_NOT_FOUND when there is none.</summary>
        public ECR call_fast_small_data_transfer_read(string[] hids, string path, out byte[] data, bool wait = true, object user_param = null)
        {
            string text;
            data = null;
            lock (Agent.Sync)
            {
                text = (string)Agent.Section<JObject>(hids, "documents")[path ?? ""];
            }
            if (text == null)
                return ec.E_NOT_FOUND;
            data = DeclaredEncoding(text).GetBytes(text);
            return ECR.OK;
        }

        /// <summary>Tells the web filter its configuration under path changed; E_NOT_FOUND when the agent has no such document.</summary>
        public ECR call_notify_web_filter_conf_change(string[] hids, string path, bool wait = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                return Agent.Section<JObject>(hids, "documents")[path ?? ""] != null ? ECR.OK : ec.E_NOT_FOUND;
            }
        }

        internal static ECR Store(string[] hids, string path, byte[] data)
        {
            if (string.IsNullOrEmpty(path) || data == null)
                return ec.E_INVALID_ARG;
            string text = DeclaredEncoding(Encoding.ASCII.GetString(data, 0, System.Math.Min(data.Length, 200))).GetString(data);
            lock (Agent.Sync)
            {
                Agent.Section<JObject>(hids, "documents")[path] = text.TrimStart('\uFEFF');
            }
            return ECR.OK;
        }

        static Encoding DeclaredEncoding(string head)
        {
            Match m = Regex.Match(head, "^\\W*<\\?xml[^>]*encoding=[\"']([^\"']+)[\"']");
            try
            {
                return m.Success ? Encoding.GetEncoding(m.Groups[1].Value) : Encoding.UTF8;
            }
            catch (System.ArgumentException)
            {
                return Encoding.UTF8;
            }
        }
    }
}
