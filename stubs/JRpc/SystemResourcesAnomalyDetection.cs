// Stand-in for the agent's system resource monitoring (JRpc.SystemResourcesAnomalyDetection), the
// part the system monitor pages (RenteVan.MonitorSystem) call: the monitoring switch and the CPU, memory, network and
// disk alarm configs, kept per server as set ("system_monitor" in agent-data.json; the host's disks
// come from there too). A config never set answers E_NOT_FOUND. Not the real agent; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.SystemResourcesAnomalyDetection
{
    /// <summary>CPU alarm config: usage above max_used (%) for duration seconds raises an alarm.</summary>
    public class CpuAlarmConfig
    {
        public uint alarm_interval { get; set; }
        public uint alarm_method { get; set; }
        public uint duration { get; set; }
        public uint max_used { get; set; }
        public bool power { get; set; }
        public uint sampling_interval { get; set; }
    }

    /// <summary>Memory alarm config, as the CPU one.</summary>
    public class MemAlarmConfig
    {
        public uint alarm_interval { get; set; }
        public uint alarm_method { get; set; }
        public uint duration { get; set; }
        public uint max_used { get; set; }
        public bool power { get; set; }
        public uint sampling_interval { get; set; }
    }

    /// <summary>Network alarm config: flow above up/down_threshold for duration seconds.</summary>
    public class NetAlarmConfig
    {
        public uint alarm_interval { get; set; }
        public uint alarm_method { get; set; }
        public uint duration { get; set; }
        public uint up_threshold { get; set; }
        public uint down_threshold { get; set; }
        public bool power { get; set; }
        public uint sampling_interval { get; set; }
    }

    /// <summary>A disk of the host and its current use.</summary>
    public class DiskViewDataInfo
    {
        public string device_id { get; set; }
        public ulong total_size { get; set; }
        public uint used_percent { get; set; }
    }

    /// <summary>A disk's alarm config: use above threshold (%) raises an alarm.</summary>
    public class DiskAlarmConfig
    {
        public string device_id { get; set; }
        public uint threshold { get; set; }
        public bool power { get; set; }
        public uint alarm_method { get; set; }
    }

    public partial class SystemResourcesAnomalyDetection
    {
        public event Action<ECR, object> set_system_monitor_power_end;

        public ECR call_get_system_monitor_power(string[] hids, ref bool power, bool sync = true)
        {
            lock (Agent.Sync)
            {
                power = (bool?)Monitor(hids)["power"] ?? false;
            }
            return ECR.OK;
        }

        public void call_set_system_monitor_power_async(string[] hids, bool power, object user_param = null)
        {
            Agent.Reply(() =>
            {
                lock (Agent.Sync)
                {
                    Monitor(hids)["power"] = power;
                }
                set_system_monitor_power_end?.Invoke(ECR.OK, user_param);
            });
        }

        public ECR call_get_cpu_conf_info(string[] hids, ref CpuAlarmConfig conf, bool sync = true, object user_param = null)
        {
            return GetConf(hids, "cpu_conf", ref conf);
        }

        public ECR call_set_cpu_conf_info(string[] hids, CpuAlarmConfig conf, bool sync = true, object user_param = null)
        {
            return SetConf(hids, "cpu_conf", conf);
        }

        public ECR call_get_mem_conf_info(string[] hids, ref MemAlarmConfig conf, bool sync = true, object user_param = null)
        {
            return GetConf(hids, "mem_conf", ref conf);
        }

        public ECR call_set_mem_conf_info(string[] hids, MemAlarmConfig conf, bool sync = true, object user_param = null)
        {
            return SetConf(hids, "mem_conf", conf);
        }

        public ECR call_get_net_conf_info(string[] hids, ref NetAlarmConfig conf, bool sync = true, object user_param = null)
        {
            return GetConf(hids, "net_conf", ref conf);
        }

        public ECR call_set_net_conf_info(string[] hids, NetAlarmConfig conf, bool sync = true, object user_param = null)
        {
            return SetConf(hids, "net_conf", conf);
        }

        /// <summary>Fills disks with the host's disks.</summary>
        public ECR call_get_cur_disk_state(string[] hids, List<DiskViewDataInfo> disks, bool sync = true)
        {
            lock (Agent.Sync)
            {
                disks.AddRange(List(hids, "disks").Select(A => A.ToObject<DiskViewDataInfo>()));
            }
            return ECR.OK;
        }

        /// <summary>Fills confs with the disk configs set so far.</summary>
        public ECR call_get_disk_conf_info(string[] hids, List<DiskAlarmConfig> confs, bool sync = true)
        {
            lock (Agent.Sync)
            {
                confs.AddRange(List(hids, "disk_conf").Select(A => A.ToObject<DiskAlarmConfig>()));
            }
            return ECR.OK;
        }

        /// <summary>Sets the config of one of the host's disks (by device_id).</summary>
        public ECR call_set_disk_conf_info(string[] hids, DiskAlarmConfig conf, bool sync = true)
        {
            lock (Agent.Sync)
            {
                if (conf == null || !List(hids, "disks").Any(A => (string)A["device_id"] == conf.device_id))
                {
                    return ec.E_NOT_FOUND;
                }
                JArray confs = List(hids, "disk_conf");
                JToken old = confs.FirstOrDefault(A => (string)A["device_id"] == conf.device_id);
                if (old != null)
                {
                    old.Remove();
                }
                confs.Add(JObject.FromObject(conf));
            }
            return ECR.OK;
        }

        private static JObject Monitor(string[] hids)
        {
            return Agent.Section<JObject>(hids, "system_monitor");
        }

        private static JArray List(string[] hids, string name)
        {
            JObject monitor = Monitor(hids);
            if (!(monitor[name] is JArray))
            {
                monitor[name] = new JArray();
            }
            return (JArray)monitor[name];
        }

        private static ECR GetConf<T>(string[] hids, string name, ref T conf)
        {
            lock (Agent.Sync)
            {
                JObject stored = Monitor(hids)[name] as JObject;
                if (stored == null)
                {
                    return ec.E_NOT_FOUND;
                }
                conf = stored.ToObject<T>();
            }
            return ECR.OK;
        }

        private static ECR SetConf<T>(string[] hids, string name, T conf)
        {
            if (conf == null)
            {
                return ec.E_INVALID_ARG;
            }
            lock (Agent.Sync)
            {
                Monitor(hids)[name] = JObject.FromObject(conf);
            }
            return ECR.OK;
        }
    }
}
