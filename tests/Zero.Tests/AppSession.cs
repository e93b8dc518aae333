using System;
using System.IO;
using System.Linq;
using FormsHost;
using GoogleServices;
using Xunit;
using zero;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zero.Tests
{
    /// <summary>The app as its head starts it, against the loopback Google services, in a fresh data folder.</summary>
    public sealed class AppSession : IDisposable
    {
        public readonly GoogleServer Server;
        public readonly string Folder = Directory.CreateTempSubdirectory("zero-app").FullName;
        public App App;

        public readonly string Data = Directory.CreateTempSubdirectory("zero-data").FullName;

        /// <summary>Starts the app; <paramref name="data"/> replaces some of the server's data files (name, JSON).</summary>
        public AppSession(params (string File, string Json)[] data)
        {
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
                File.Copy(file, Path.Combine(Data, Path.GetFileName(file)));
            foreach (var (file, json) in data)
                File.WriteAllText(Path.Combine(Data, file), json);
            Server = new GoogleServer(0, Data) { Log = _ => { } }.Start();
            App = Head.Start(Server.Url, Folder, "token-1");
        }

        public string Screen => FormsHost.Screen.Render();

        /// <summary>Carries out each command, as typed at the text screen, and returns the screen after the last.</summary>
        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                FormsHost.Screen.Render();
                var error = FormsHost.Screen.Execute(command);
                Assert.True(error == null, command + ": " + error);
            }
            return Screen;
        }

        /// <summary>The number the screen gives the line that contains <paramref name="text"/>.</summary>
        public int Number(string text)
        {
            var line = Screen.Split('\n').First(l => l.Contains(text) && l.StartsWith("["));
            return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
        }

        public string SignIn(string email) => Do("tap " + Number("Sign in with Google"), "answer " + email);

        public void Restart(string pushToken = null)
        {
            App.SendSleep();
            Head.Settle();
            App = Head.Start(Server.Url, Folder, pushToken);
        }

        /// <summary>Opens a page from the menu by its row.</summary>
        public string Open(string item)
        {
            var menu = Do("menu");
            var row = menu.Split('\n').First(l => l.TrimEnd().EndsWith(": " + item)).Trim();
            return Do("select 1 " + row.Substring(0, row.IndexOf(':')));
        }

        public string[] PostedTo(string script) => Server.Posted.Where(p => p.Path == script).Select(p => p.Body).ToArray();

        public void Dispose() => Server.Dispose();
    }
}
