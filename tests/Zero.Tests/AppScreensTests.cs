/*
 * Drives every screen of the app through an AppSession, which answers commands such as "tap n",
 * "type n text", "pick n value", "select n row", "answer", "back" and "menu" with the text of the
 * screen that follows. Tests seed the services' JSON files, sign in or continue as guest, then
 * check screen text, Application properties, posted bodies and the rows in the app's SQLite
 * database. Compose fills the complaint form the same way every time and returns the review page,
 * and Stored reads the complaints table directly. Uploads run in the background, so tests wait on
 * CMSUploaderService.Running before checking what was sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FormsHost;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using Xunit;
using zero;

namespace Zero.Tests
{
    /// <summary>Every screen of the app against the loopback Google services, through App as the head starts it.</summary>
    public class AppScreensTests
    {
        /// <summary>
        /// The English day name from DayOfWeek, such as "Monday", used as the seeded menu's Day so
        /// it matches the current day.
        /// </summary>
        private static string Today => DateTime.Now.DayOfWeek.ToString();

        [Fact]
        public void Home_ShowsNextDeparturesTodaysMenuAndNoTransport_AfterUpdateAndRefresh()
        {
            var sessions = new[] { "Breakfast", "Lunch", "Snacks", "Dinner" };
            // Two North departures a minute apart, a South one at 00.00 and a Night-schedule one.
            // Home is expected to list North's 23.58 but never 23.59 or South.
            var bus = new[]
            {
                new Obus { Schedule = "Day", Route = "North", Time = "23.59", Busno = "N2", Via = "" },
                new Obus { Schedule = "Day", Route = "North", Time = "23.58", Busno = "N1", Via = "" },
                new Obus { Schedule = "Day", Route = "South", Time = "00.00", Busno = "S1", Via = "" },
                new Obus { Schedule = "Night", Route = "East", Time = "00.00", Busno = "E1", Via = "" },
            };
            var mess = sessions.Select(s => new Omess { Day = Today, Session = s, Items = "Items-" + s, Extras = "x", DiningHall = "North Hall" });
            using (var app = new AppSession(("bus.json", JsonConvert.SerializeObject(bus)), ("mess.json", JsonConvert.SerializeObject(mess))))
            {
                var home = app.Do("tap " + app.Number("Continue as Guest"));
                // Before any update the home page asks for a bus schedule update.
                Assert.Contains("Something went wrong try updating bus schedule", home);

                // Each screen's first button fetches its data; home is refreshed afterwards to
                // show what was stored.
                app.Open("Bus Schedule");
                app.Do("tap 1");
                app.Open("Mess");
                app.Do("tap 1");
                app.Open("Home");
                home = app.Do("tap " + app.Number("toolbar: Refresh"));

                var lines = home.Replace("\r", "").Split('\n').ToList();
                // The meal is read from the "Today's ..." line, so the check works whatever the
                // hour of the run.
                var session = lines.First(l => l.StartsWith("Today's ")).Split(' ')[1];
                Assert.Equal("Items-" + session, lines[lines.IndexOf("Today's " + session + " in North Hall") + 1]);
                // The current time as hhmm, so 14:05 gives 1405. From 23:58 on, the 23.58
                // departure has passed and that check is skipped.
                if (DateTime.Now.Hour * 100 + DateTime.Now.Minute < 2358)
                    Assert.Contains("North | 23.58", home);
                Assert.DoesNotContain("23.59", home);
                Assert.DoesNotContain("South", home);
                Assert.Contains("No Transport | Available", home);
                Assert.Contains("  -- Day\n", home.Replace("\r", ""));
            }
        }

        [Fact]
        public void Home_RegistersThePushToken_OnlyWhenItChanges()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                // Each Restart hands the app a new token, and each change is posted once with the
                // signed-in email.
                app.Restart("token-1");
                app.Restart("token-2");
                var posted = app.PostedTo("rid").Select(JsonConvert.DeserializeObject<regId>).ToList();
                Assert.Equal(new[] { ("token-1", "asha@ixlabex.ac.in"), ("token-2", "asha@ixlabex.ac.in") },
                    posted.Select(r => (r.Token, r.Email)));
                // The last token is kept in the "fcm_token" property, so an unchanged token is not
                // posted again.
                Assert.Equal("token-2", Application.Current.Properties["fcm_token"]);
            }
        }

        [Fact]
        public void Bus_UpdateStoresTheSchedule_AndFiltersByPickersAndTimeWindow()
        {
            // A culture whose decimal separator is a comma and whose group separator is a period.
            var culture = CultureInfo.CurrentCulture;
            // Changed for this test only and restored in finally, since the setter changes the
            // current thread's culture and later tests would inherit it.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var app = new AppSession())
                {
                    app.Do("tap " + app.Number("Continue as Guest"));
                    Assert.Contains("Update bus schedule before searching", app.Open("Bus Schedule"));
                    app.Do("tap 1", "pick 3 Weekday", "pick 4 Campus to City", "pick 5 Gate 1");
                    // The update sets bussyncstatus to 1.
                    Assert.Equal(1, Application.Current.Properties["bussyncstatus"]);

                    // 07:40 to 08:00 reaches back 30 minutes across the hour, to 07.10.
                    var screen = app.Do("type 6 07:40", "type 7 08:00");
                    Assert.Contains("0: 07.10 | B1 | Gate 1\n  1: 08.30 | B2 | Gate 1\n", screen.Replace("\r", ""));
                    Assert.DoesNotContain("06.40", screen);

                    // A window that crosses midnight, where 00.20 is listed after 23.40.
                    screen = app.Do("type 6 23:30", "type 7 00:45");
                    Assert.EndsWith("0: 23.40 | B3 | Gate 1\n  1: 00.20 | B3 | Gate 1\n", screen.Replace("\r", ""));

                    // The other direction with its own stop, in a daytime window.
                    screen = app.Do("pick 4 City to Campus", "pick 5 Market", "type 6 17:00", "type 7 19:00");
                    Assert.Contains("0: 18.00 | B4 | Market", screen);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Mess_UpdateAndPickDaySessionHall()
        {
            // Two halls times two sessions gives four rows, each with Items set to its hall and
            // session.
            var mess = new[] { "North Hall", "South Hall" }.SelectMany(h => new[] { "Breakfast", "Lunch" }
                .Select(s => new Omess { Day = Today, Session = s, Items = h + " " + s, Extras = "x", DiningHall = h }));
            using (var app = new AppSession(("mess.json", JsonConvert.SerializeObject(mess))))
            {
                app.Do("tap " + app.Number("Continue as Guest"));
                app.Open("Mess");
                app.Do("tap 1");
                Assert.Equal(1, Application.Current.Properties["messsyncstatus"]);

                // Day, session and hall together narrow the list to one row.
                var screen = app.Do("pick 3 " + Today, "pick 4 Lunch", "pick 5 South Hall");
                Assert.Contains("0: Lunch | South Hall Lunch", screen);
                Assert.DoesNotContain("South Hall Breakfast", screen);

                // "All Sessions" drops the session filter while the hall filter still applies.
                screen = app.Do("pick 4 All Sessions");
                Assert.Contains("South Hall Breakfast", screen);
                Assert.Contains("South Hall Lunch", screen);
                Assert.DoesNotContain("North Hall Lunch", screen);

                // A row opens the feedback page each time it is tapped, and a picker's change opens none.
                Assert.Contains("(Add Pic)", app.Do("select 6 0"));
                // "back" leaves the feedback page, and a second tap on the same row opens it
                // again.
                Assert.Contains("(Add Pic)", app.Do("back", "select 6 0"));
                Assert.DoesNotContain("(Add Pic)", app.Do("back", "pick 4 Lunch"));
            }
        }

        [Fact]
        public void Directory_UpdateSearchAndOpenAPerson()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                // The directory is empty until its first update.
                Assert.Contains("Update to view the list", app.Open("Directory"));
                Assert.Contains("1: Arjun Das", app.Do("tap 1"));
                // Typing in the search field filters the list by name.
                var screen = app.Do("type 2 meera");
                Assert.DoesNotContain("Arjun", screen);
                // Selecting row 0 opens that person's details page.
                screen = app.Do("select 3 0");
                Assert.Contains("Email: meera@ixlabex.ac.in", screen);
                Assert.Contains("Office Hours: Mon 10-12", screen);
            }
        }

        [Fact]
        public void Contact_PrefillsTheEmail_SendsAndCloses()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                // The email entry is prefilled from the signed-in account.
                Assert.Contains("entry Email address: asha@ixlabex.ac.in", app.Open("Contact"));
                var screen = app.Do("type 3 Lights", "type 4 The lights are out", "tap 1");
                // After a send the contact page closes, leaving the Welcome screen.
                Assert.StartsWith("== Welcome ==", screen);
                var sent = JsonConvert.DeserializeObject<Ocontact>(Assert.Single(app.PostedTo("contact")));
                // The posted body carries all four fields, including the push token.
                Assert.Equal(("asha@ixlabex.ac.in", "Lights", "The lights are out", "token-1"), (sent.Email, sent.Subject, sent.Message, sent.FcmId));
            }
        }

        /// <summary>
        /// Opens CMS and taps 1 for a new complaint, then fills the fields with Mess and Food
        /// Shortage. Any extra commands run next. With a picture, its path answers the file prompt
        /// for both the image and the video slot. The final "tap 1" moves to the review page, whose
        /// text is returned.
        /// </summary>
        internal static string Compose(AppSession app, string picture, params string[] more)
        {
            app.Open("CMS");
            app.Do("tap 1", "type 2 Cold food", "type 3 Dinner was cold", "pick 4 Mess", "pick 5 Food Shortage");
            app.Do(more);
            if (picture != null)
            {
                app.Do("tap " + app.Number("(Add Pic)"), "answer " + picture);
                app.Do("tap " + app.Number("(Add Vid)"), "answer " + picture);
            }
            return app.Do("tap 1");
        }

        /// <summary>
        /// Opens the app's database file in the session folder and reads every stored complaint.
        /// </summary>
        private static List<CMSDB> Stored(AppSession app) =>
            new SQLiteConnection(Path.Combine(app.Folder, Constants.DB_NAME), true).Table<CMSDB>().ToList();

        [Fact]
        public void Compose_CategoriesScopesAndMedia_LeadToReview()
        {
            var picture = Path.Combine(Directory.CreateTempSubdirectory().FullName, "pic.jpg");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
            using (var app = new AppSession())
            {
                app.Do("tap " + app.Number("Continue as Guest"));
                app.Open("CMS");
                // The Transport category replaces the subcategory list.
                var screen = app.Do("tap 1", "pick 4 Transport");
                Assert.Contains("picker Sub Category:  {Staff behaviour | Schedulue | Saftey | Timeliness | Other}", screen);
                Assert.Contains("Student Incharge\n[11] switch on\n", screen.Replace("\r", ""));
                // Occurrences are counted as split parts minus one; five scope switches are
                // disabled for Transport.
                Assert.Equal(5, screen.Split("switch off disabled").Length - 1);
                app.Do("back");

                var review = Compose(app, picture);
                Assert.Contains("== CMSNewReviewPage ==", review);
                // The picked file shows as an image of its path, and the video slot shows a stream
                // thumbnail.
                Assert.Contains("0: [image " + picture + "]\n  1: [image StreamImageSource]", review.Replace("\r", ""));

                // A picked row's Delete button ([7], on the picture's row) takes it off the list.
                var compose = app.Do("back", "tap 7");
                // Only the video row is left after the delete.
                Assert.Contains("0: [image StreamImageSource] | [7] (Delete) | video\n[8] (Take Pic)", compose.Replace("\r", ""));
                // A guest has no sender.
                Assert.Contains("Your message will be sent from:\nnone", review.Replace("\r", ""));
            }
        }

        [Fact]
        public void Review_ListsRecipientsWithoutALeadingSeparator_AndSendOneSendsOnlyThatOne()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                // Stored as uploaded but not emailed before Compose runs, so "Send One" must leave
                // it alone.
                var earlier = new Ocms { Subject = "Earlier", Message = "m", Category = "Other", SubCategory = "Other", Images = new List<string>(), Videos = new List<string>(), Scopes = new List<bool> { true }, Version = "1" };
                var db = new SQLiteConnection(Path.Combine(app.Folder, Constants.DB_NAME), true);
                db.CreateTable<CMSDB>();
                db.Insert(new CMSDB { Ocms = JsonConvert.SerializeObject(earlier), uploaded = true, CreatedOn = DateTime.Now });

                var review = Compose(app, null);
                Assert.Contains("Your message will be sent to:\nmess.office@ixlabex.ac.in, students.rep@ixlabex.ac.in, dean.office@ixlabex.ac.in\n", review.Replace("\r", ""));

                app.Do("tap 1", "answer Send One");
                // Wait returns true only if the upload work finished within 20 seconds.
                Assert.True(CMSUploaderService.Running.Wait(TimeSpan.FromSeconds(20)));
                // The post wraps the stored CMSDB row as JSON in remoteCMS.msg, so it is
                // deserialized twice.
                var sent = JsonConvert.DeserializeObject<CMSDB>(JsonConvert.DeserializeObject<remoteCMS>(Assert.Single(app.PostedTo("cms"))).msg);
                Assert.Contains("Cold food", sent.Ocms);
                // Rows are read in insertion order: the earlier one is still unsent and the new
                // one is sent.
                Assert.Equal(new[] { false, true }, Stored(app).Select(r => r.EmailSent));

                // The stored unsent one is sent again from the complaints list.
                app.Open("CMS");
                // The complaint already sent is listed under its server id CMS0001.
                var list = app.Do("tap 2");
                Assert.Contains("CMS0001", list);
                // Selects row 1 when CMS0001 appears before the first "0: " in the list text, else
                // row 0, then sends that one.
                app.Do("select 3 " + (list.IndexOf("CMS0001") < list.IndexOf("0: ") ? 1 : 0), "tap 1", "answer Send One");
                Assert.True(CMSUploaderService.Running.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(2, app.PostedTo("cms").Length);
                // After the second send every stored row is marked as emailed.
                Assert.All(Stored(app), r => Assert.True(r.EmailSent));
            }
        }

        [Fact]
        public void Review_Delete_RemovesAStoredComplaint()
        {
            using (var app = new AppSession())
            {
                app.Do("tap " + app.Number("Continue as Guest"));
                Compose(app, null);
                // "Send all" stores and uploads the complaint, so it is in the table before the
                // delete.
                app.Do("tap 1", "answer Send all");
                Assert.True(CMSUploaderService.Running.Wait(TimeSpan.FromSeconds(20)));
                app.Open("CMS");
                app.Do("tap 2", "select 3 0");
                // The toolbar's Delete removes the selected stored complaint from the table.
                app.Do("tap " + app.Number("toolbar: Delete"));
                Assert.Empty(Stored(app));
            }
        }

        [Fact]
        public void Upload_SendsEachFileToDrive_SavesTheIds_ThenPostsTheComplaint()
        {
            var picture = Path.Combine(Directory.CreateTempSubdirectory().FullName, "pic.jpg");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                Compose(app, picture);
                var screens = app.Do("tap 1", "answer Send all");
                Assert.True(CMSUploaderService.Running.Wait(TimeSpan.FromSeconds(30)));

                // The same file was picked as both image and video, so two files reach Drive with
                // ids drive-1 and drive-2.
                Assert.Equal(new[] { "drive-1", "drive-2" }, app.Server.Drive.Keys.OrderBy(k => k));
                Assert.All(app.Server.Drive.Values, f => Assert.Equal(new byte[] { 1, 2, 3 }, f.Content));
                var row = Assert.Single(Stored(app));
                var ocms = JsonConvert.DeserializeObject<Ocms>(row.Ocms);
                // The Drive ids are saved into the complaint's image and video id maps before it
                // is posted.
                Assert.Equal(new[] { "drive-1", "drive-2" }, ocms.image_uploadids.Values.Concat(ocms.video_uploadids.Values).OrderBy(k => k));
                Assert.True(row.uploaded && row.EmailSent);
                // The server id returned for the post is kept on the row.
                Assert.Equal("CMS0001", row.ServerId);
                // Appended so status messages shown after the last command are searched too.
                screens += app.Screen;
                Assert.Contains("! upload: Finished: Your complaint has been registered successfully.", screens);
                Assert.Contains("! upload: In Progress: Uploading image 1/1 Finished", screens);
                Assert.Contains("! upload: In Progress: Uploading video 1/1 finished", screens);

                // A file deleted after it was picked is skipped, and the complaint still goes.
                Compose(app, picture);
                // Deleted after picking but before sending.
                File.Delete(picture);
                app.Do("tap 1", "answer Send all");
                Assert.True(CMSUploaderService.Running.Wait(TimeSpan.FromSeconds(30)));
                // Both complaints were posted, the second without its files.
                Assert.Equal(2, app.PostedTo("cms").Length);
            }
        }
    
        [Fact]
        public void Upload_WaitsWhileOffline_AndSendsOnceOnline()
        {
            var bin = AppContext.BaseDirectory;
            // Runs the offline upload script under unshare -n, in a new network namespace, and
            // collects what it prints.
            var start = new System.Diagnostics.ProcessStartInfo("unshare", "-n bash offline-upload.sh GoogleServices.dll FormsHost.dll "
                + Directory.CreateTempSubdirectory("zero-offline").FullName + " 8099")
            {
                WorkingDirectory = bin,
                RedirectStandardOutput = true,
            };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                // The upload must report a pause for lack of network.
                var paused = output.IndexOf("! upload: Paused.: No network connection");
                Assert.True(paused >= 0, output);
                // The success message must come after the pause.
                Assert.True(output.IndexOf("! upload: Finished: Your complaint has been registered successfully.") > paused, output);
            }
        }
    }
}
