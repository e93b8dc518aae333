/*
 * Drives the app as its head starts it, through an AppSession that shows the current screen as
 * text and takes commands such as "tap N", "menu", "select" and "answer". Each test checks the
 * screen text and also what sign-in leaves behind in Application.Current.Properties and the
 * account store. Every test opens its own session in a using block and disposes it at the end.
 */
using Xamarin.Forms;
using Xunit;
using zero;

namespace Zero.Tests
{
    /// <summary>Start, sign-in, the menu shell and navigation, through App as the head starts it.</summary>
    public class AppSignInTests
    {
        [Fact]
        public void Start_ShowsLoginWithoutAStoredUserType_AndTheMenuWithOne()
        {
            using (var app = new AppSession())
            {
                // Nothing has been stored yet, so start opens the login screen.
                Assert.StartsWith("== Login ==", app.Screen);
                app.SignIn("asha@ixlabex.ac.in");
                // Sign-in has now stored a user type, so the restart opens MasterPage and not the
                // login screen.
                app.Restart();
                Assert.IsType<MasterPage>(Application.Current.MainPage);
                Assert.Contains("Directory", app.Do("menu"));
            }
        }

        [Fact]
        public void SignIn_DomainUser_GetsTheUserMenu()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                var menu = app.Do("menu");
                // The expected text has rows 0 to 5 in the first menu section and Logout in
                // section 2. Carriage returns are stripped so the check holds on any line ending.
                Assert.Contains("0: Home\n  1: Bus Schedule\n  2: Mess\n  3: Directory\n  4: CMS\n  5: Contact\n[2] (Logout)", menu.Replace("\r", ""));
                Assert.Equal("yes", Application.Current.Properties["user_loggedin"]);
                Assert.Contains("asha@ixlabex.ac.in", (string)Application.Current.Properties["user_info"]);
                // A successful sign-in leaves exactly one account saved under Constants.AppName.
                Assert.Single(Xamarin.Auth.AccountStore.Create().FindAccountsForService(Constants.AppName));
            }
        }

        /// <summary>
        /// The first address is outside the accepted domain. The second is inside it and is still
        /// refused.
        /// </summary>
        [Theory]
        [InlineData("ravi@gmail.com")]
        [InlineData("new@ixlabex.ac.in")]
        public void SignIn_OutsideTheDomainOrUnverified_IsRefused(string email)
        {
            using (var app = new AppSession())
            {
                Assert.Contains("?? Invalid Account", app.SignIn(email));
                // Dismissing the alert goes back to login and stores no user type.
                Assert.StartsWith("== Login ==", app.Do("answer Dismiss"));
                Assert.False(Application.Current.Properties.ContainsKey("user_type"));
            }
        }

        [Fact]
        public void SignIn_Cancelled_StaysOnLogin()
        {
            using (var app = new AppSession())
            {
                // The address "cancel" stands for a cancelled sign-in, which shows no "??" alert.
                Assert.StartsWith("== Login ==", app.SignIn("cancel"));
                Assert.DoesNotContain("??", app.Screen);
            }
        }

        [Fact]
        public void Guest_GetsTheMenuWithoutDirectory_AndTheLoginButton()
        {
            using (var app = new AppSession())
            {
                // Number looks up the row that shows a label, so the test doesn't depend on row
                // positions.
                app.Do("tap " + app.Number("Continue as Guest"));
                var menu = app.Do("menu");
                Assert.DoesNotContain("Directory", menu);
                Assert.Contains("(Login)", menu);
                Assert.Equal("guest", Application.Current.Properties["user_type"]);
                Assert.StartsWith("== Login ==", app.Do("tap " + app.Number("(Login)")));
            }
        }

        [Fact]
        public void Logout_ReturnsToLogin_AndForgetsTheAccount()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                app.Do("menu");
                Assert.StartsWith("== Login ==", app.Do("tap " + app.Number("(Logout)")));
                // Logout keeps the "user_type" key but sets it to null, so the indexer returns
                // null here and does not throw. The saved account is removed.
                Assert.Null(Application.Current.Properties["user_type"]);
                Assert.Empty(Xamarin.Auth.AccountStore.Create().FindAccountsForService(Constants.AppName));
            }
        }

        [Fact]
        public void Menu_PushesEachPage_AndHomePopsToRoot()
        {
            using (var app = new AppSession())
            {
                app.SignIn("asha@ixlabex.ac.in");
                var detail = (NavigationPage)((MasterPage)Application.Current.MainPage).Detail;
                var pages = new[] { typeof(BusPage), typeof(MessPage), typeof(PeopleListPage), typeof(CMSPage), typeof(ContactPage) };
                // Each "select 1 row" pushes one page. After five pushes the stack holds HomePage
                // plus five pages, 6 in all.
                for (var row = 1; row <= pages.Length; row++)
                {
                    app.Do("menu", "select 1 " + row);
                    Assert.IsType(pages[row - 1], detail.CurrentPage);
                }
                Assert.Equal(6, detail.Navigation.NavigationStack.Count);
                // Row 0 (Home) pops back to the root, leaving only HomePage on the stack.
                app.Do("menu", "select 1 0");
                Assert.IsType<HomePage>(Assert.Single(detail.Navigation.NavigationStack));
            }
        }
    }
}
