// Stand-in for Xamarin.Auth (not served here): the OAuth2 code flow, signed requests and the
// device's account store (accounts are kept for the life of the process, by service id). The
// system browser is not rebuilt: OAuthLoginPresenter.Browser, set by the platform head, opens the
// authorize URL and answers with the redirect URL the sign-in lands on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
    /// <summary>
    /// Mimics Xamarin.Auth's OAuth2 code flow. The authenticator builds the authorize URL, and the
    /// presenter's Browser delegate answers with the redirect URL. OnPageLoading then exchanges the
    /// code for a token and raises Completed or Error with an Account that holds the token fields.
    /// OAuth2Request sends calls with that account's access token as a Bearer header, and
    /// AccountStore keeps accounts by service id.
    /// </summary>
    public class Account
    {
        public Account() : this(null, null) { }

        [JsonConstructor]
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; }
    }

    public class AccountStore
    {
        /// <summary>The device's key store: a file the platform head names, or none to keep accounts in memory.</summary>
        public static string File;

        private static readonly object gate = new object();
        private static Dictionary<string, List<Account>> memory = new Dictionary<string, List<Account>>();

        public static AccountStore Create() => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (gate)
                return Load().TryGetValue(serviceId, out var list) ? list.ToList() : new List<Account>();
        }

        public void Save(Account account, string serviceId)
        {
            lock (gate)
            {
                var accounts = Load();
                if (!accounts.TryGetValue(serviceId, out var list))
                    accounts[serviceId] = list = new List<Account>();
                list.RemoveAll(a => a.Username == account.Username);
                list.Add(account);
                Store(accounts);
            }
        }

        public void Delete(Account account, string serviceId)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));
            lock (gate)
            {
                var accounts = Load();
                if (accounts.TryGetValue(serviceId, out var list))
                    list.RemoveAll(a => a.Username == account.Username && a.Properties.SequenceEqual(account.Properties));
                Store(accounts);
            }
        }

        /// <summary>
        /// Unlike Xamarin.Auth, which keeps accounts in the platform's secure key store, this stub
        /// holds them in memory or writes them to File as plain, unencrypted JSON.
        /// </summary>
        private static Dictionary<string, List<Account>> Load()
        {
            if (File == null)
                return memory;
            return System.IO.File.Exists(File)
                ? JsonConvert.DeserializeObject<Dictionary<string, List<Account>>>(System.IO.File.ReadAllText(File))
                : new Dictionary<string, List<Account>>();
        }

        private static void Store(Dictionary<string, List<Account>> accounts)
        {
            if (File == null)
                memory = accounts;
            else
                System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(accounts));
        }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }

        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message, Exception exception = null)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }
    }

    public class OAuth2Authenticator
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly string clientId;
        private readonly string clientSecret;
        private readonly string scope;
        private readonly Uri authorizeUrl;
        private readonly Uri redirectUrl;
        private readonly Uri accessTokenUrl;

        /// <summary>
        /// getUsernameAsync and isUsingNativeUI are ignored here, so Account.Username stays null
        /// after sign-in, whereas Xamarin.Auth fills it in from getUsernameAsync.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl,
            Uri redirectUrl, Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null,
            bool isUsingNativeUI = false)
        {
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.scope = scope;
            this.authorizeUrl = authorizeUrl;
            this.redirectUrl = redirectUrl;
            this.accessTokenUrl = accessTokenUrl;
        }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public Uri GetInitialUrl()
        {
            return new Uri(authorizeUrl + (authorizeUrl.Query.Length > 0 ? "&" : "?") +
                           "client_id=" + Uri.EscapeDataString(clientId ?? "") +
                           "&redirect_uri=" + Uri.EscapeDataString(redirectUrl.ToString()) +
                           "&response_type=code&scope=" + Uri.EscapeDataString(scope ?? ""));
        }

        /// <summary>The browser landed on <paramref name="url"/>; null means the user closed it.</summary>
        public async Task OnPageLoading(Uri url)
        {
            var query = url == null ? new Dictionary<string, string>() : ParseQuery(url.Query);
            if (url == null)
            {
                Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
                return;
            }
            if (query.TryGetValue("error", out var error) || !query.TryGetValue("code", out var code))
            {
                Error?.Invoke(this, new AuthenticatorErrorEventArgs(error ?? "No authorization code"));
                return;
            }

            try
            {
                var form = new Dictionary<string, string>
                {
                    { "grant_type", "authorization_code" }, { "code", code },
                    { "client_id", clientId ?? "" }, { "redirect_uri", redirectUrl.ToString() },
                };
                if (clientSecret != null)
                    form["client_secret"] = clientSecret;
                var response = await http.PostAsync(accessTokenUrl, new FormUrlEncodedContent(form));
                var text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    Error?.Invoke(this, new AuthenticatorErrorEventArgs(text));
                    return;
                }
                var token = JsonConvert.DeserializeObject<Dictionary<string, object>>(text);
                var account = new Account(null, token.ToDictionary(p => p.Key, p => Convert.ToString(p.Value)));
                Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, new AuthenticatorErrorEventArgs(ex.Message, ex));
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            return query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
        }
    }

    public class OAuth2Request
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly string method;
        private readonly Uri url;
        private readonly IDictionary<string, string> parameters;
        private readonly Account account;

        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            this.method = method;
            this.url = url;
            this.parameters = parameters;
            this.account = account;
        }

        public async Task<Response> GetResponseAsync()
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (parameters != null)
                request.Content = new FormUrlEncodedContent(parameters);
            if (account != null && account.Properties.TryGetValue("access_token", out var token))
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var response = await http.SendAsync(request);
            return new Response(response);
        }
    }

    public class Response
    {
        private readonly HttpResponseMessage message;

        public Response(HttpResponseMessage message)
        {
            this.message = message;
        }

        public int StatusCode => (int)message.StatusCode;

        public Task<string> GetResponseTextAsync() => message.Content.ReadAsStringAsync();
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>The system browser: opens the URL and answers with where the sign-in redirects.</summary>
        public static Func<Uri, Task<Uri>> Browser;

        public async void Login(OAuth2Authenticator authenticator)
        {
            // With no Browser set, this stub reports the sign-in as cancelled, whereas
            // Xamarin.Auth would show a login page.
            if (Browser == null)
            {
                await authenticator.OnPageLoading(null);
                return;
            }
            await authenticator.OnPageLoading(await Browser(authenticator.GetInitialUrl()));
        }
}
}
