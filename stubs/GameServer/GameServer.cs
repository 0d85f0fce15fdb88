// Stand-in for the game's servers (authPE.php, index.php, translations, hosted files): a small in-memory HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

public partial class GameServer {
    /// <summary>One request as it arrived: path, command (field "c"; null for a GET), every field, and whether its sig matched.</summary>
    public class Request {
        public string Path;
        public string Command;
        public Dictionary<string, string> Fields;
        public bool SignatureOk;
    }

    public int Port { get; private set; }
    public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
    /// <summary>The game's Resources folder (typeData.json, stringuistics.&lt;lang&gt;.json), or null.</summary>
    public string ResourcesDir { get; private set; }
    /// <summary>Type tables served by TypesGetCachable: table -> {"data": {id: row}, "hash": ...}.</summary>
    public JsonObject Types = new JsonObject();
    /// <summary>Object definitions sent as ObjDef: object -> {row set: [key columns]}.</summary>
    public JsonObject Defs = new JsonObject();
    /// <summary>Files the server hosts (URL path -> bytes, e.g. "/images/a.png"); a GET of one answers with its bytes.</summary>
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public bool Verbose;

    private HttpListener _listener;
    private readonly object _lock = new object();
    private readonly List<Request> _received = new List<Request>();

    public static GameServer Start(int port = 0, string resourcesDir = null) {
        GameServer server = new GameServer();
        server.ResourcesDir = resourcesDir ?? FindResources();
        server.LoadTypes();
        for (int attempt = 0; ; attempt++) {
            int p = port != 0 ? port : FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
            try {
                listener.Start();
                server._listener = listener;
                server.Port = p;
                break;
            } catch (HttpListenerException) {
                listener.Close();
                if (port != 0 || attempt >= 5) throw;
            }
        }
        new Thread(server.loop) { IsBackground = true, Name = "GameServer" }.Start();
        return server;
    }

    public void Stop() {
        try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
    }

    /// <summary>A copy of every request received so far, oldest first.</summary>
    public List<Request> Received {
        get { lock (_lock) return new List<Request>(_received); }
    }

    public static void Main(string[] args) {
        int port = 0;
        string dir = null;
        foreach (string a in args) {
            int p;
            if (int.TryParse(a, out p)) port = p;
            else dir = a;
        }
        GameServer server = Start(port, dir);
        server.Verbose = true;
        Console.WriteLine("GameServer listening on " + server.BaseUrl);
        Console.WriteLine("GameServer resources: " + (server.ResourcesDir ?? "(none found)"));
        Thread.Sleep(Timeout.Infinite);
    }

    private static int FreePort() {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>The first src/Resources found above the current folder or the program's folder, else a Resources folder beside the program.</summary>
    private static string FindResources() {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }) {
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent) {
                string candidate = Path.Combine(d.FullName, "src", "Resources");
                if (Directory.Exists(candidate)) return candidate;
            }
        }
        string beside = Path.Combine(AppContext.BaseDirectory, "Resources");
        return Directory.Exists(beside) ? beside : null;
    }

    private void LoadTypes() {
        string file = ResourcesDir == null ? null : Path.Combine(ResourcesDir, "typeData.json");
        if (file == null || !File.Exists(file)) return;
        JsonObject root = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
        Types = root?["type"]?.DeepClone() as JsonObject ?? new JsonObject();
        Defs = root?["defs"]?.DeepClone() as JsonObject ?? new JsonObject();
        foreach (KeyValuePair<string, JsonNode> t in Types.ToList()) {
            if (t.Value is JsonObject table && table["hash"] == null)
                table["hash"] = Md5((table["data"] ?? new JsonObject()).ToJsonString());
        }
    }

    private void loop() {
        while (true) {
            HttpListenerContext ctx;
            try { ctx = _listener.GetContext(); } catch (Exception) { return; }
            try {
                handle(ctx);
            } catch (Exception ex) {
                Console.WriteLine("GameServer: " + ex);
                try { ctx.Response.Abort(); } catch (Exception) { }
            }
        }
    }

    private void handle(HttpListenerContext ctx) {
        string path = ctx.Request.Url.AbsolutePath;
        Dictionary<string, string> fields = ReadFields(ctx.Request);
        JsonObject reply;
        int status = 200;
        byte[] file = null;
        lock (_lock) {
            if (ctx.Request.HttpMethod == "GET" && Files.TryGetValue(path, out file)) {
                _received.Add(new Request { Path = path, Fields = fields, SignatureOk = true });
                reply = null;
            } else if (path.EndsWith("/authPE.php") || path.EndsWith("/index.php")) {
                string sig;
                bool sigOk = fields.TryGetValue("sig", out sig) && SigMatches(fields, sig);
                string command;
                fields.TryGetValue("c", out command);
                _received.Add(new Request { Path = path, Command = command ?? string.Empty, Fields = fields, SignatureOk = sigOk });
                if (!sigOk) reply = Fail("bad signature");
                else if (path.EndsWith("/authPE.php")) reply = SignIn(fields);
                else reply = Command(command ?? string.Empty, fields);
            } else if (ctx.Request.HttpMethod == "GET" && path.Contains("/json/")) {
                _received.Add(new Request { Path = path, Fields = fields, SignatureOk = true });
                reply = Translations(path);
            } else {
                status = 404;
                reply = Fail("not found");
            }
        }
        if (file != null) {
            ctx.Response.ContentLength64 = file.Length;
            ctx.Response.OutputStream.Write(file, 0, file.Length);
            ctx.Response.Close();
            return;
        }
        if (Verbose) Console.WriteLine("GameServer: " + path + " " + (fields.ContainsKey("c") ? fields["c"] : "") + " -> code " + reply["code"]);
        byte[] body = Encoding.UTF8.GetBytes(reply.ToJsonString());
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }

    /// <summary>Query fields, then the POSTed form (url-encoded or multipart).</summary>
    private static Dictionary<string, string> ReadFields(HttpListenerRequest req) {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        foreach (string k in req.QueryString.AllKeys) {
            if (k != null) fields[k] = req.QueryString[k];
        }
        if (!req.HasEntityBody) return fields;
        string body;
        using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
        string type = req.ContentType ?? string.Empty;
        Match boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
        if (type.StartsWith("multipart/form-data") && boundary.Success) {
            foreach (string part in body.Split("--" + boundary.Groups[1].Value)) {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0) continue;
                Match name = Regex.Match(part.Substring(0, split), "\\bname=\"?([^\";\r\n]+)\"?");
                if (!name.Success) continue;
                string value = part.Substring(split + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                fields[name.Groups[1].Value] = value;
            }
        } else {
            var form = HttpUtility.ParseQueryString(body);
            foreach (string k in form.AllKeys) {
                if (k != null) fields[k] = form[k];
            }
        }
        return fields;
    }

    /// <summary>
    /// The client's signature (ServerRequest.makeSig): every field but sig, keys sorted, key+value joined, then
    /// the first 8 hex digits of MD5("int" + MD5(joined + "string")). The client sorts with the default string
    /// comparer; an ordinal sort is accepted too, so a client under another culture setting still matches.
    /// </summary>
    public static string MakeSig(Dictionary<string, string> fields, bool ordinal = false) {
        List<string> keys = fields.Keys.Where(k => k != "sig").ToList();
        if (ordinal) keys.Sort(StringComparer.Ordinal);
        else keys.Sort();
        StringBuilder joined = new StringBuilder();
        foreach (string key in keys) joined.Append(key).Append(fields[key]);
        return Md5("int" + Md5(joined + "string")).Substring(0, 8);
    }

    private static bool SigMatches(Dictionary<string, string> fields, string sig) {
        return sig == MakeSig(fields) || sig == MakeSig(fields, true);
    }

    public static string Md5(string s) {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
    }

    private static long Now() {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    private static JsonObject Reply(int code) {
        return new JsonObject { ["time"] = Now(), ["code"] = code };
    }

    /// <summary>A failure as the client reads one: HTTP 200 (so the caller's callback runs) with a code other than 1.</summary>
    private static JsonObject Fail(string error) {
        JsonObject reply = Reply(0);
        reply["error"] = error;
        return reply;
    }

    /// <summary>GET &lt;url&gt;/&lt;lang&gt;/json/&lt;hash&gt;: the language's strings when the client's hash differs, else no new_hash_code.</summary>
    private JsonObject Translations(string path) {
        string[] parts = path.Split('/');
        int j = Array.LastIndexOf(parts, "json");
        string lang = j > 0 ? parts[j - 1] : string.Empty;
        if (!Regex.IsMatch(lang, "^[A-Za-z_-]+$")) return Fail("bad language");
        string clientHash = j + 1 < parts.Length ? Uri.UnescapeDataString(parts[j + 1]) : string.Empty;

        JsonObject data = new JsonObject();
        string file = ResourcesDir == null ? null : Path.Combine(ResourcesDir, "stringuistics." + lang + ".json");
        if (file != null && File.Exists(file)) {
            JsonObject root = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
            data = root?["actual_data"]?.DeepClone() as JsonObject ?? new JsonObject();
        }
        string hash = Md5(data.ToJsonString());
        JsonObject reply = Reply(1);
        if (clientHash != hash) {
            reply["new_hash_code"] = hash;
            reply["actual_data"] = data;
        }
        return reply;
    }

    private static JsonNode DecodePayload(Dictionary<string, string> f) {
        string payload;
        if (!f.TryGetValue("payload", out payload) || string.IsNullOrEmpty(payload)) return null;
        try {
            return JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        } catch (Exception) {
            return null;
        }
    }

    private static int Int(Dictionary<string, string> f, string key) {
        string s;
        int v;
        return f.TryGetValue(key, out s) && int.TryParse(s, out v) ? v : 0;
    }

    private static string Str(Dictionary<string, string> f, string key) {
        string s;
        return f.TryGetValue(key, out s) ? s : string.Empty;
    }

    private static long Num(JsonNode n) {
        long l;
        double d;
        string s;
        JsonValue v = n as JsonValue;
        if (v == null) return 0;
        if (v.TryGetValue(out l)) return l;
        if (v.TryGetValue(out d)) return (long)d;
        if (v.TryGetValue(out s) && long.TryParse(s, out l)) return l;
        return 0;
    }
}
