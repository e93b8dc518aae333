/*
 * Checks rules the app's screens rest on, using AppSession and AppScreensTests.Compose: recipients
 * appear once each in first-found order, and a guest who comes in after logout sends as "none".
 * The last test checks that a push token received without network is posted once the network
 * returns. It runs a shell script under unshare -n, which starts it in a new network namespace,
 * and reads what the script prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Zero.Tests
{
    /// <summary>The rules the app's screens rest on: who a complaint goes to and comes from, and when the push token is registered.</summary>
    public class AppRulesTests
    {
        [Fact]
        public void Recipients_EachAddressOnce_InTheOrderFirstFound()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                var review = AppScreensTests.Compose(app, null, "toggle 12"); // Staff Incharge beside the students
                Assert.Contains("Your message will be sent to:\nmess.office@ixlabex.ac.in, students.rep@ixlabex.ac.in, dean.office@ixlabex.ac.in\n",
                    review.Replace("\r", ""));
            }
        }

        [Fact]
        public void Guest_AfterALogout_SendsAsNoOne()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                // Opens the menu so its Logout entry can be found by label and tapped.
                app.Do("menu");
                app.Do("tap " + app.Number("(Logout)"));
                app.Do("tap " + app.Number("Continue as Guest"));
                // The review page's sender line reads "none" for a guest.
                Assert.Contains("Your message will be sent from:\nnone", AppScreensTests.Compose(app, null).Replace("\r", ""));
            }
        }

        [Fact]
        public void PushToken_GotWhileOffline_IsRegisteredOnceOnline()
        {
            var start = new ProcessStartInfo("unshare", "-n bash offline-token.sh GoogleServices.dll FormsHost.dll "
                + Directory.CreateTempSubdirectory("zero-offline").FullName + " 8098 offline-token")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                // ReadToEnd returns only once the script closes its output, so the whole log is in
                // hand before the exit check.
                var output = process.StandardOutput.ReadToEnd();
                // WaitForExit bounds the wait at 60 seconds, and a timeout fails the test.
                Assert.True(process.WaitForExit(60000));
                // The output must show the token posted in the JSON body.
                Assert.Contains("POST /macros/s/rid/exec {\"Token\":\"offline-token\"", output);
            }
        }
    }
}
