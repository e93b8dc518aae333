// Stand-in for the Google services the campus app calls (a sign-in service is not rebuilt): a
// loopback HTTP server for Google sign-in (authorize, token, user info), the seven Apps Script
// web apps and Drive v3 uploads by a service account. What it serves lives in data/*.json beside
// it; what is posted is kept in Posted and logged.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GoogleServices
{
    /// <summary>
    /// Serves Google sign-in, token, user-info, Apps Script and Drive upload requests on a loopback
    /// HTTP listener, routing each request by its path and answering from JSON files in the data
    /// folder. Sign-in codes and access tokens are kept only in memory for the life of the server.
    /// Posted bodies are kept in Posted, and uploaded files in Drive, so they can be inspected
    /// afterwards.
    /// </summary>
    public class GoogleServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;
        private readonly ConcurrentDictionary<string, string> codes = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        /// <summary>Everything posted to the server, by path, in order.</summary>
        public readonly ConcurrentQueue<(string Path, string Body)> Posted = new ConcurrentQueue<(string, string)>();

        /// <summary>Files uploaded to Drive, by id: (name, parents, bytes).</summary>
        public readonly ConcurrentDictionary<string, (string Metadata, byte[] Content)> Drive = new ConcurrentDictionary<string, (string, byte[])>();

        private readonly ConcurrentDictionary<string, string> uploads = new ConcurrentDictionary<string, string>();
        private int references;

        public GoogleServer(int port = 0, string dataFolder = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.dataFolder = dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data");
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
        }

        public string Url { get; }

        public Action<string> Log = Console.WriteLine;

        public GoogleServer Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
            return this;
        }

        public void Dispose() => listener.Close();

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var bytes = new MemoryStream();
            request.InputStream.CopyTo(bytes);
            var content = bytes.ToArray();
            var body = Encoding.UTF8.GetString(content);
            var shown = body.Length > 0 && !request.Url.AbsolutePath.StartsWith("/upload/") ? " " + body : "";
            Log(request.HttpMethod + " " + request.Url.PathAndQuery + shown);
            try
            {
                var (status, text, location) = Route(request, body, content);
                response.StatusCode = status;
                if (location != null)
                    response.RedirectLocation = location;
                var reply = Encoding.UTF8.GetBytes(text ?? "");
                response.ContentType = text != null && (text.StartsWith("{") || text.StartsWith("[")) ? "application/json" : "text/plain";
                response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                Log("error: " + ex.Message);
            }
            response.Close();
        }

        private (int, string, string) Route(HttpListenerRequest request, string body, byte[] content)
        {
            var path = request.Url.AbsolutePath;
            if (path.StartsWith("/macros/s/") && path.EndsWith("/exec"))
                return Script(path.Split('/')[3], request.HttpMethod, body);
            if (path == "/upload/drive/v3/files")
                return Upload(request, body, content);
            switch (path)
            {
                case "/o/oauth2/auth":
                    return Authorize(request.QueryString);
                case "/oauth2/v4/token":
                case "/token":
                    return Token(Form(body));
                case "/oauth2/v2/userinfo":
                    var bearer = (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
                    return tokens.TryGetValue(bearer, out var email) ? (200, User(email).ToString(Formatting.None), null) : (401, "unauthorized", null);
            }
            return (404, "not found", null);
        }

        /// <summary>The browser's sign-in page: the account named by login_hint signs in and is redirected with a code.</summary>
        private (int, string, string) Authorize(System.Collections.Specialized.NameValueCollection query)
        {
            var redirect = query["redirect_uri"];
            var email = query["login_hint"];
            if (redirect == null || query["response_type"] != "code")
                return (400, "invalid_request", null);
            // Unlike Google's sign-in page, no password or consent is asked here: any login_hint
            // listed in users.json signs in at once.
            if (email == null || User(email) == null)
                return (302, "", redirect + "?error=access_denied");
            var code = Guid.NewGuid().ToString("N");
            codes[code] = email;
            return (302, "", redirect + "?code=" + code);
        }

        private (int, string, string) Token(Dictionary<string, string> form)
        {
            // Unlike Google, neither grant checks a client id, client secret or redirect URI. A
            // JWT assertion is taken on its iss claim alone, with no signature check.
            form.TryGetValue("grant_type", out var grant);
            if (grant == "authorization_code" && form.TryGetValue("code", out var code) && codes.TryRemove(code, out var email))
                return (200, NewToken(email), null);
            // A service account's signed JWT: its claims name the account.
            if (grant == "urn:ietf:params:oauth:grant-type:jwt-bearer" && form.TryGetValue("assertion", out var jwt) && jwt.Split('.').Length == 3)
                return (200, NewToken((string)JObject.Parse(Base64Url(jwt.Split('.')[1]))["iss"]), null);
            return (400, "{\"error\":\"invalid_grant\"}", null);
        }

        private string NewToken(string email)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = email;
            // Tokens here stay valid for the life of the server, even though expires_in says 3600
            // seconds, whereas Google stops accepting them once they expire.
            return new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 }.ToString(Formatting.None);
        }

        /// <summary>An Apps Script web app: GET serves its data file, POST is kept (cms answers with the new reference number).</summary>
        private (int, string, string) Script(string name, string method, string body)
        {
            if (method == "GET")
            {
                var file = name == "cms" ? "cmsemailids.json" : name + ".json";
                return File.Exists(Path.Combine(dataFolder, file)) ? (200, Read(file).ToString(Formatting.None), null) : (404, "not found", null);
            }
            Posted.Enqueue((name, body));
            if (name == "cms")
                return (200, "CMS" + Interlocked.Increment(ref references).ToString("D4"), null);
            return (200, "ok", null);
        }

        /// <summary>Drive's resumable upload: the first POST opens a session, the PUT to it stores the file.</summary>
        private (int, string, string) Upload(HttpListenerRequest request, string body, byte[] content)
        {
            var bearer = (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
            if (!tokens.ContainsKey(bearer))
                return (401, "{\"error\":\"unauthorized\"}", null);
            var session = request.QueryString["upload_id"];
            if (session == null)
            {
                session = Guid.NewGuid().ToString("N");
                uploads[session] = body;
                return (200, "", Url + "/upload/drive/v3/files?uploadType=resumable&upload_id=" + session);
            }
            if (!uploads.TryRemove(session, out var metadata))
                return (404, "no such upload", null);
            // Ids here are drive-1, drive-2 and so on, numbered from the current count, unlike
            // Drive's opaque file ids.
            var id = "drive-" + (Drive.Count + 1);
            Drive[id] = (metadata, content);
            return (200, new JObject { ["id"] = id }.ToString(Formatting.None), null);
        }

        private static string Base64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            return Encoding.UTF8.GetString(Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=')));
        }

        private JObject User(string email) =>
            Read("users.json").Children<JObject>().FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));

        private JArray Read(string file) => JArray.Parse(File.ReadAllText(Path.Combine(dataFolder, file)));

        private static Dictionary<string, string> Form(string body) =>
            body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
    }
}
