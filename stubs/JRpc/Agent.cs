// Stand-in for the protection agent on the managed server: it keeps each server's state in
// memory for the process. What the host owns (its items, sites, users, ...) comes from
// agent-data.json, copied per server on first use; calls change that copy. Not the real agent;
// see README.md (stubs/).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace JRpc
{
    public static class Agent
    {
        static readonly object sync = new object();
        static readonly Dictionary<string, JObject> servers = new Dictionary<string, JObject>();
        static JObject template;

        /// <summary>The lock that every stand-in call holds while it reads or changes a server's state.</summary>
        public static object Sync => sync;

        /// <summary>The key of the server a call addresses: the first hid, as the client builds it.</summary>
        public static string Key(string[] hids)
        {
            if (hids == null || hids.Length == 0 || string.IsNullOrEmpty(hids[0]))
                throw new ArgumentException("no server address");
            return hids[hids.Length > 1 ? 1 : 0];
        }

        /// <summary>The server's state (a copy of agent-data.json made on first use). Callers lock Sync.</summary>
        public static JObject Server(string[] hids)
        {
            lock (sync)
            {
                string key = Key(hids);
                JObject state;
                if (!servers.TryGetValue(key, out state))
                {
                    state = (JObject)Template.DeepClone();
                    servers[key] = state;
                }
                return state;
            }
        }

        /// <summary>A section of the server's state, created empty when missing.</summary>
        public static T Section<T>(string[] hids, string name) where T : JToken, new()
        {
            lock (sync)
            {
                JObject state = Server(hids);
                T token = state[name] as T;
                if (token == null)
                {
                    token = new T();
                    state[name] = token;
                }
                return token;
            }
        }

        /// <summary>The data file as shipped (read-only use).</summary>
        public static JObject Template
        {
            get
            {
                lock (sync)
                {
                    if (template == null)
                    {
                        using (Stream stream = typeof(Agent).Assembly.GetManifestResourceStream("agent-data.json"))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            template = JObject.Parse(reader.ReadToEnd());
                        }
                    }
                    return template;
                }
            }
        }

        /// <summary>Forgets every server's state (a new agent process).</summary>
        public static void Reset()
        {
            lock (sync)
            {
                servers.Clear();
            }
        }

        static readonly BlockingCollection<Action> replies = new BlockingCollection<Action>();

        static Agent()
        {
            new Thread(() =>
            {
                foreach (Action answer in replies.GetConsumingEnumerable())
                {
                    try
                    {
                        answer();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("reply handler failed: " + ex);
                    }
                }
            }) { IsBackground = true, Name = "agent replies" }.Start();
        }

        /// <summary>
        /// Answers on the reply thread, one answer at a time in the order they come, as the RPC
        /// library hands over what arrives from the network; the answer locks Sync itself. An
        /// exception thrown by a client's handler is logged, as that thread would, and does not
        /// end the process.
        /// </summary>
        public static void Reply(Action answer)
        {
            replies.Add(answer);
        }

        /// <summary>
        /// Runs a long job (a scan, a repair) on the reply thread a piece at a time: each number
        /// the job yields is a pause in milliseconds, waited off that thread so that other answers
        /// are not held up meanwhile.
        /// </summary>
        public static void Paced(IEnumerable<int> job)
        {
            IEnumerator<int> pieces = job.GetEnumerator();
            Action next = null;
            next = () =>
            {
                if (pieces.MoveNext())
                    Task.Delay(pieces.Current).ContinueWith(_ => Reply(next));
            };
            Reply(next);
        }
    }
}
