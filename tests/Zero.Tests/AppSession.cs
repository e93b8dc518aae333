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

        public AppSession()
        {
            Server = new GoogleServer { Log = _ => { } }.Start();
            App = Head.Start(Server.Url, Folder);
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

        public void Restart()
        {
            App.SendSleep();
            Head.Settle();
            App = Head.Start(Server.Url, Folder);
        }

        public void Dispose() => Server.Dispose();
    }
}
