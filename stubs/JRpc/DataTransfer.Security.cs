// Stand-in for the agent RPC library's data-transfer service (JRpc.DataTransfer), the part web
// security (RenteVan.Web.Security) calls: putting a configuration document back to the one the agent shipped with.
// The documents are kept per server under "documents" (path -> XML text). Not the real library;
// see README.md (stubs/).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.DataTransfer
{
    public partial class DataTransfer
    {
        public event Action<ECR, object> restore_default_config_end;

        /// <summary>Restores the shipped document whose path ends with the file name given.</summary>
        public void call_restore_default_config_async(string[] hids, string file, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ec.E_NOT_FOUND;
                lock (Agent.Sync)
                {
                    JObject shipped = Agent.Template["documents"] as JObject;
                    JProperty doc = shipped == null || string.IsNullOrEmpty(file) ? null
                        : shipped.Properties().FirstOrDefault(A => A.Name == file || A.Name.EndsWith("/" + file));
                    if (doc != null)
                    {
                        Agent.Section<JObject>(hids, "documents")[doc.Name] = doc.Value.DeepClone();
                        ecr = ECR.OK;
                    }
                }
                restore_default_config_end?.Invoke(ecr, user_param);
            });
        }
    }
}
