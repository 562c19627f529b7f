// Stand-in for the agent's web server monitoring (JRpc.WebServerMonitor and its async part
// WebServerMonitorImpl), the part the web monitor pages (RenteVan.MonitorWeb) call: the host's IIS application
// pools and Nginx status ("web_monitor" in agent-data.json; the Nginx figures go round a series on
// each poll) and their alarm configs, kept per server as set. Not the real agent; see README.md (stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JRpc.WebServerMonitor
{
    /// <summary>Nginx status: open connections and requests per second.</summary>
    public class MonitorNginxView
    {
        public uint connections { get; set; }
        public uint request_per { get; set; }
    }

    /// <summary>Nginx alarm config.</summary>
    public class MonitorNginxConf
    {
        public bool power { get; set; }
        public uint alarm_method { get; set; }
        public uint max_connections { get; set; }
        public uint max_request_per { get; set; }
    }

    /// <summary>An IIS application pool and its CPU and memory use (%).</summary>
    public class MonitorIISPoolView
    {
        public string name { get; set; }
        public uint cpu_usage { get; set; }
        public uint mem_usage { get; set; }
    }

    /// <summary>An IIS application pool's alarm config.</summary>
    public class MonitorIISPoolConf
    {
        public string name { get; set; }
        public bool power { get; set; }
        public uint alarm_method { get; set; }
        public uint max_cpu_usage { get; set; }
        public uint max_mem_usage { get; set; }
    }

    public partial class WebServerMonitor : RenteVan.MonitorSite.JRpc.WebSiteMonitor.WebServerMonitorImpl
    {
        /// <summary>The next Nginx status sample.</summary>
        public ECR call_get_nginx_sites_status(string[] hids, ref MonitorNginxView view, bool sync = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                JObject nginx = Monitor(hids)["nginx"] as JObject;
                if (nginx == null)
                {
                    return ec.E_NOT_FOUND;
                }
                int pos = (int?)nginx["pos"] ?? 0;
                JArray connections = (JArray)nginx["connections"], requests = (JArray)nginx["request_per"];
                view = new MonitorNginxView
                {
                    connections = (uint)connections[pos % connections.Count],
                    request_per = (uint)requests[pos % requests.Count]
                };
                nginx["pos"] = pos + 1;
            }
            return ECR.OK;
        }

        public ECR call_get_nginx_alram_conf(string[] hids, ref MonitorNginxConf conf, bool sync = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                JObject stored = Monitor(hids)["nginx_conf"] as JObject;
                if (stored == null)
                {
                    return ec.E_NOT_FOUND;
                }
                conf = stored.ToObject<MonitorNginxConf>();
            }
            return ECR.OK;
        }

        /// <summary>Fills pools with the host's application pools.</summary>
        public ECR call_get_iis_pools_status(string[] hids, List<MonitorIISPoolView> pools, bool sync = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                pools.AddRange(List(hids, "iis_pools").Select(A => A.ToObject<MonitorIISPoolView>()));
            }
            return ECR.OK;
        }

        /// <summary>Fills confs with the pool configs set so far.</summary>
        public ECR call_get_iis_pools_alram_conf(string[] hids, List<MonitorIISPoolConf> confs, bool sync = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                confs.AddRange(List(hids, "iis_pool_conf").Select(A => A.ToObject<MonitorIISPoolConf>()));
            }
            return ECR.OK;
        }

        /// <summary>Sets the config of one of the host's pools (by name).</summary>
        public ECR call_set_iis_pool_alram_conf(string[] hids, MonitorIISPoolConf conf, bool sync = true, object user_param = null)
        {
            lock (Agent.Sync)
            {
                if (conf == null || !List(hids, "iis_pools").Any(A => (string)A["name"] == conf.name))
                {
                    return ec.E_NOT_FOUND;
                }
                JArray confs = List(hids, "iis_pool_conf");
                JToken old = confs.FirstOrDefault(A => (string)A["name"] == conf.name);
                if (old != null)
                {
                    old.Remove();
                }
                confs.Add(JObject.FromObject(conf));
            }
            return ECR.OK;
        }

        internal static JObject Monitor(string[] hids)
        {
            return Agent.Section<JObject>(hids, "web_monitor");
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
    }
}

namespace RenteVan.MonitorSite.JRpc.WebSiteMonitor
{
    using global::JRpc;
    using global::JRpc.WebServerMonitor;

    /// <summary>The asynchronous calls of the web server monitoring service.</summary>
    public class WebServerMonitorImpl
    {
        public event Action<ECR, object> set_nginx_alram_conf_end;

        public void call_set_nginx_alram_conf_async(string[] hids, MonitorNginxConf conf, object user_param = null)
        {
            Agent.Reply(() =>
            {
                ECR ecr = ec.E_INVALID_ARG;
                if (conf != null)
                {
                    lock (Agent.Sync)
                    {
                        global::JRpc.WebServerMonitor.WebServerMonitor.Monitor(hids)["nginx_conf"] = JObject.FromObject(conf);
                    }
                    ecr = ECR.OK;
                }
                set_nginx_alram_conf_end?.Invoke(ecr, user_param);
            });
        }
    }
}
