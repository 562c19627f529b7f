// Stand-in for the agent's file-browsing service (JRpc.FileManager) that the folder pickers of
// RenteVan.Controls call: the server's disks and the entries of a folder, read from the
// "controls" key of agent-data.json (disks, dirs: folder path -> entries). Not the real agent;
// see README.md (stubs/).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace JRpc.FileManager
{
    /// <summary>A disk, folder or file on the server.</summary>
    public class RpcFileInfo
    {
        public string name { get; set; }
        public string path { get; set; }
        public bool is_dir { get; set; }
    }

    public partial class FileManager
    {
        /// <summary>Fills disks with the server's disks (their root folders).</summary>
        public ECR call_enum_disk(string[] hids, List<RpcFileInfo> disks, bool sync = true)
        {
            lock (Agent.Sync)
            {
                foreach (JToken disk in Agent.Section<JObject>(hids, "controls")["disks"] ?? new JArray())
                {
                    disks.Add(new RpcFileInfo { name = (string)disk, path = (string)disk, is_dir = true });
                }
            }
            return ECR.OK;
        }

        /// <summary>Fills files with the folders (and, when show_file, the files) in path; E_NOT_FOUND when the folder is unknown.</summary>
        public ECR call_enum_dir(string[] hids, string path, bool show_file, List<RpcFileInfo> files, bool sync = true)
        {
            lock (Agent.Sync)
            {
                JArray entries = Agent.Section<JObject>(hids, "controls")["dirs"]?[path] as JArray;
                if (entries == null)
                {
                    return ec.E_NOT_FOUND;
                }
                string sep = path.Contains("/") ? "/" : "\\";
                foreach (JToken entry in entries)
                {
                    bool isDir = (bool)entry["dir"];
                    if (!isDir && !show_file)
                    {
                        continue;
                    }
                    string name = (string)entry["name"];
                    files.Add(new RpcFileInfo { name = name, path = path.TrimEnd('/', '\\') + sep + name, is_dir = isDir });
                }
            }
            return ECR.OK;
        }
    }
}
