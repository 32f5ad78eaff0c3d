// Stand-in for the game's server: an HTTP server on 127.0.0.1 answering the game's command batches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    /// <summary>
    /// Takes POSTs whose form field "commands" (urlencoded or multipart; a raw JSON body or a
    /// ?commands= query works too) holds one command {cmd, id, params} or an array of them, and
    /// answers a JSON array with one entry per command, in the same order, each with "id" and "cmd".
    /// </summary>
    public partial class GameServer
    {
        public string Url { get; private set; }
        public string RequiredVersion;   // null: the version the client sends, so no update is asked
        public int ForceUpdate;
        public PlayerState State;

        readonly string stateFile;
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly JObject catalog = Resource("catalog.json");
        readonly JArray levelList;
        Thread thread;

        GameServer(string stateFolder)
        {
            Directory.CreateDirectory(stateFolder);
            stateFile = Path.Combine(stateFolder, "server_state.json");
            if (File.Exists(stateFile))
                State = JsonConvert.DeserializeObject<PlayerState>(File.ReadAllText(stateFile));
            levelList = (JArray)Resource("levels.json")["levels"];
        }

        public static GameServer Start(string stateFolder, int port = 0)
        {
            var server = new GameServer(stateFolder);
            server.RequiredVersion = Environment.GetEnvironmentVariable("GAME_SERVER_REQUIRED_VERSION");
            int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_FORCE_UPDATE"), out server.ForceUpdate);
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                server.listener.Prefixes.Clear();
                server.listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { server.listener.Start(); server.Url = "http://127.0.0.1:" + p + "/"; break; }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { }
            }
            server.thread = new Thread(server.Loop) { IsBackground = true, Name = "GameServer" };
            server.thread.Start();
            Console.WriteLine("[server] listening on " + server.Url);
            return server;
        }

        public void Stop()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        internal static JObject Resource(string name)
        {
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("GameServer." + name))
            using (var r = new StreamReader(s))
                return JObject.Parse(r.ReadToEnd());
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                string answer;
                try
                {
                    string body;
                    using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                    string commands = Commands(body, ctx.Request.ContentType, ctx.Request.QueryString["commands"]);
                    // A request without commands is the game's country lookup (ip-api's shape): the machine's region.
                    answer = commands.Trim().Length == 0 ? new JObject { ["status"] = "success", ["countryCode"] = RegionInfo.CurrentRegion.TwoLetterISORegionName }.ToString(Formatting.None) : HandleText(commands);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[server] bad request: " + e.Message);
                    answer = new JArray(Error(0, "", "bad request: " + e.Message)).ToString(Formatting.None);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                try
                {
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length); ctx.Response.Close();
                }
                catch (Exception) { } // the server was stopped meanwhile
            }
        }

        /// <summary>The "commands" text out of a form body (urlencoded or multipart), a raw JSON body or the query.</summary>
        static string Commands(string body, string contentType, string query)
        {
            string t = body.TrimStart();
            if (t.StartsWith("[") || t.StartsWith("{")) return t;
            if (contentType != null && contentType.Contains("multipart/form-data"))
            {
                int i = body.IndexOf("name=\"commands\"", StringComparison.Ordinal);
                if (i >= 0)
                {
                    int start = body.IndexOf("\r\n\r\n", i, StringComparison.Ordinal) + 4;
                    int end = body.IndexOf("\r\n--", start, StringComparison.Ordinal);
                    return body.Substring(start, (end < 0 ? body.Length : end) - start);
                }
            }
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == "commands")
                    return WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return query ?? "";
        }

        /// <summary>Handles one batch text and answers the reply text (also usable without HTTP).</summary>
        public string HandleText(string commands)
        {
            lock (gate) return HandleBatch(commands);
        }

        string HandleBatch(string commands)
        {
            JToken root = JToken.Parse(commands);
            JArray batch = root as JArray ?? new JArray(root);
            var reply = new JArray();
            for (int i = 0; i < batch.Count; i++)
            {
                var c = batch[i] as JObject ?? new JObject();
                string cmd = (string)(c["cmd"] ?? c["type"]) ?? "";
                int id = c["id"] != null && c["id"].Type == JTokenType.Integer ? (int)c["id"] : i;
                var p = c["params"] as JObject ?? c["data"] as JObject ?? c;
                JObject entry;
                try { entry = Handle(cmd, p); }
                catch (Exception e) { entry = Error(id, cmd, e.Message); }
                entry = entry ?? Error(id, cmd, "unknown command");
                var head = new JObject { ["id"] = id, ["cmd"] = cmd };
                head.Merge(entry);
                reply.Add(head);
                string ps = string.Join(" ", p.Properties().Where(x => x.Name != "ca_uid" && x.Name != "device" && x.Name != "version" && x.Name != "cmd" && x.Name != "id")
                    .Select(x => x.Name + "=" + x.Value.ToString(Formatting.None)));
                Console.WriteLine("[server] " + cmd + " " + (ps.Length > 160 ? ps.Substring(0, 160) + "..." : ps)
                    + ((bool?)entry["success"] == false ? " -> error: " + entry["error"] : ""));
            }
            if (batch.OfType<JObject>().Any(c => (string)c["cmd"] == "set_gacha"))
                reply.Add(new JObject { ["id"] = reply.Count, ["cmd"] = "gacha_reward", ["success"] = true, ["result"] = lastGacha ?? new JArray() });
            Save();
            return reply.ToString(Formatting.None);
        }

        void Save()
        {
            if (State == null) return;
            string tmp = stateFile + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(State, Formatting.Indented));
            File.Copy(tmp, stateFile, true);
            File.Delete(tmp);
        }

        // ---- helpers ----
        static JObject Ok(object result = null) => new JObject { ["success"] = true, ["result"] = result == null ? new JObject() : JToken.FromObject(result) };
        static JObject Error(int id, string cmd, string why) => new JObject { ["id"] = id, ["cmd"] = cmd, ["success"] = false, ["status_code"] = -1, ["error"] = why };
        static JObject Fail(string why, int code = 1) => new JObject { ["success"] = false, ["status_code"] = code, ["error"] = why };

        static int I(JObject p, string k, int d = 0)
        {
            JToken t = p[k];
            if (t == null) return d;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return (int)(double)t;
            if (t.Type == JTokenType.Boolean) return (bool)t ? 1 : 0;
            return int.TryParse((string)t, out int v) ? v : d;
        }

        static string S(JObject p, string k) => p[k] == null || p[k].Type == JTokenType.Null ? null : p[k].Type == JTokenType.String ? (string)p[k] : p[k].ToString(Formatting.None);

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        static string Today => DateTime.UtcNow.ToString("yyyy-MM-dd");
    }
}
