// Stand-in for the Google services the campus app calls (a sign-in service is not rebuilt): a
// loopback HTTP server for Google sign-in (authorize, token, user info). Users come from
// data/users.json beside it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GoogleServices
{
    public class GoogleServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;
        private readonly ConcurrentDictionary<string, string> codes = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        /// <summary>Everything posted to the server, by path, in order.</summary>
        public readonly ConcurrentQueue<(string Path, string Body)> Posted = new ConcurrentQueue<(string, string)>();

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
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Log(request.HttpMethod + " " + request.Url.PathAndQuery + (body.Length > 0 && body.Length < 2000 ? " " + body : ""));
            try
            {
                var (status, text, location) = Route(request, body);
                response.StatusCode = status;
                if (location != null)
                    response.RedirectLocation = location;
                var bytes = Encoding.UTF8.GetBytes(text ?? "");
                response.ContentType = text != null && (text.StartsWith("{") || text.StartsWith("[")) ? "application/json" : "text/plain";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                Log("error: " + ex.Message);
            }
            response.Close();
        }

        private (int, string, string) Route(HttpListenerRequest request, string body)
        {
            var path = request.Url.AbsolutePath;
            switch (path)
            {
                case "/o/oauth2/auth":
                    return Authorize(request.QueryString);
                case "/oauth2/v4/token":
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
            if (email == null || User(email) == null)
                return (302, "", redirect + "?error=access_denied");
            var code = Guid.NewGuid().ToString("N");
            codes[code] = email;
            return (302, "", redirect + "?code=" + code);
        }

        private (int, string, string) Token(Dictionary<string, string> form)
        {
            form.TryGetValue("grant_type", out var grant);
            if (grant == "authorization_code" && form.TryGetValue("code", out var code) && codes.TryRemove(code, out var email))
                return (200, NewToken(email), null);
            return (400, "{\"error\":\"invalid_grant\"}", null);
        }

        private string NewToken(string email)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = email;
            return new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 }.ToString(Formatting.None);
        }

        private JObject User(string email) =>
            Read("users.json").Children<JObject>().FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));

        private JArray Read(string file) => JArray.Parse(File.ReadAllText(Path.Combine(dataFolder, file)));

        private static Dictionary<string, string> Form(string body) =>
            body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
    }
}
