// Stand-in for the agent RPC library's file upload (JRpc.FileTransferSeal): a local file sent to
// the agent is kept as the document under the remote path, like a small-data write
// (JRpc.DataTransfer). Not the real library; see README.md (stubs/).
using System.IO;

namespace JRpc.FileTransferSeal
{
    public partial class FileTransferSeal
    {
        public ECR call_upload_file(string[] hids, string local_path, string remote_path, bool wait = true, object user_param = null)
        {
            if (!File.Exists(local_path))
                return ec.E_NOT_FOUND;
            return JRpc.DataTransfer.DataTransfer.Store(hids, remote_path, File.ReadAllBytes(local_path));
        }
    }
}
