// Stand-in for the app's Android head: sets up the headless platform, registers the platform
// services, points the app's settings at the given server and creates the App.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using zero;

namespace FormsHost
{
    /// <summary>Something the screen waits on: an alert, an action sheet, the sign-in browser or a picker.</summary>
    public class Prompt
    {
        /// <summary>
        /// Drives the app without a screen. Start installs a MainLoop as the synchronization
        /// context, so the app's continuations run only while Settle pumps it. Start also routes
        /// every alert, action sheet and sign-in browser into the Prompts queue through Ask.
        /// Settle's callback marks each shown page platform-enabled and reports whether a prompt is
        /// pending. Answer resolves the oldest prompt first, mapping the text to a listed choice
        /// regardless of case or passing it through unchanged, then settles again. An alert reports
        /// true only when the answer equals its Accept choice.
        /// </summary>
        public string Text;
        public string[] Choices;
        public TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public static class Head
    {
        public static MainLoop Loop;
        public static App App;
        public static readonly List<Prompt> Prompts = new List<Prompt>();
        public static readonly List<string> Log = new List<string>();

        public static App Start(string server, string dataFolder = null, string pushToken = null)
        {
            Loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(Loop);
            lock (Prompts)
                Prompts.Clear();
            Device.PlatformServices = new HeadlessPlatformServices(Loop);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            DependencyService.Register<IFileHelper, FileHelper>();
            DependencyService.Register<INativeData, NativeData>();
            DependencyService.Register<IMediaPicker, MediaPicker>();
            DependencyService.Register<IGenerateThumbnail, GenerateThumbnail>();
            DependencyService.Register<ICMSUploader, CMSUploaderService>();
            if (dataFolder != null)
                FileHelper.Folder = dataFolder;
            Xamarin.Auth.AccountStore.File = new FileHelper().GetLocalFilePath("accounts.json");
            if (pushToken != null)
                NativeData.Token = pushToken;
            PointAt(server.TrimEnd('/'));

            MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Head), Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(typeof(Head), Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<UploadProgress>(typeof(Head), "UploadProgress");
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Head), Page.AlertSignalName, async (page, alert) =>
            {
                var choices = alert.Accept == null ? new[] { alert.Cancel } : new[] { alert.Accept, alert.Cancel };
                alert.SetResult(await Ask(alert.Title + ": " + alert.Message, choices) == alert.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Head), Page.ActionSheetSignalName, async (page, sheet) =>
                sheet.SetResult(await Ask(sheet.Title, new[] { sheet.Cancel, sheet.Destruction }.Concat(sheet.Buttons).Where(b => b != null).ToArray())));
            MessagingCenter.Subscribe<UploadProgress>(typeof(Head), "UploadProgress", p => Say("upload: " + p.Title + ": " + p.Message));

            // The system browser of the sign-in: the account is named on the text screen.
            Xamarin.Auth.Presenters.OAuthLoginPresenter.Browser = async url =>
            {
                var account = await Ask("Google sign-in: answer with the account's e-mail, or cancel", null);
                if (account == "cancel")
                    return null;
                using (var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }))
                    return (await client.GetAsync(url + "&login_hint=" + Uri.EscapeDataString(account))).Headers.Location;
            };

            // One app a process: the one before stops listening.
            if (App != null)
                foreach (var name in new[] { App.EVENT_LAUNCH_LOGIN_PAGE, App.EVENT_LAUNCH_MAIN_PAGE, App.EVENT_LAUNCH_GUEST_MAIN_PAGE })
                    MessagingCenter.Unsubscribe<object>(App, name);
            App = new App();
            App.SendStart();
            Settle();
            return App;
        }

        /// <summary>Points every address the app calls at the loopback stand-in.</summary>
        public static void PointAt(string server)
        {
            Constants.AndroidClientId = Constants.Android_ClientID = "zero-local-client";
            Constants.AndroidRedirectUrl = "com.zero.local:/oauth2redirect";
            Constants.AuthorizeUrl = Constants.Android_AuthorizationUri = server + "/o/oauth2/auth";
            Constants.AccessTokenUrl = Constants.Android_AccessTokenUri = server + "/oauth2/v4/token";
            Constants.UserInfoUrl = server + "/oauth2/v2/userinfo";
            Constants.bus_url = server + "/macros/s/bus/exec";
            Constants.mess_url = server + "/macros/s/mess/exec?mode=new";
            Constants.people_url = server + "/macros/s/people/exec";
            Constants.contact_url = server + "/macros/s/contact/exec";
            Constants.rid_url = server + "/macros/s/rid/exec";
            Constants.cms_url = Constants.cmsemailids_url = server + "/macros/s/cms/exec";
            Constants.drive_url = server + "/drive/v3/";
            Constants.token_url = server + "/token";
            Constants.cms_root = "cms-root";
            Constants.GServiceAccountEmail = "cms-uploader@zero-local.iam.gserviceaccount.com";
            using (var key = System.Security.Cryptography.RSA.Create(2048))
                Constants.GPrivateKey = key.ExportPkcs8PrivateKeyPem();
        }

        public static Task<string> Ask(string text, string[] choices)
        {
            var prompt = new Prompt { Text = text, Choices = choices };
            lock (Prompts)
                Prompts.Add(prompt);
            return prompt.Answer.Task;
        }

        public static void Say(string line)
        {
            lock (Log)
                Log.Add(line);
        }

        public static Prompt Pending
        {
            get { lock (Prompts) return Prompts.FirstOrDefault(); }
        }

        public static void Answer(string text)
        {
            Prompt prompt;
            lock (Prompts)
            {
                prompt = Prompts.FirstOrDefault();
                if (prompt == null)
                    throw new InvalidOperationException("nothing to answer");
                Prompts.Remove(prompt);
            }
            prompt.Answer.SetResult(prompt.Choices == null ? text :
                prompt.Choices.FirstOrDefault(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase)) ?? text);
            Settle();
        }

        /// <summary>Lets the app run until it is idle or waits on a prompt; pages shown get their platform.</summary>
        public static void Settle(double seconds = 10)
        {
            Loop.Pump(() =>
            {
                foreach (var page in Screen.Pages())
                    page.IsPlatformEnabled = true;
                return Pending != null;
            }, TimeSpan.FromSeconds(seconds));
        }
    }
}
