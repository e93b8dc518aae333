/*
 * Chooses the app's first root page from a saved "user_type" property, then swaps the root page
 * whenever one of three MessagingCenter events arrives. A stored type string opens MasterPage with
 * that type; a missing key or a non-string value opens Login inside a NavigationPage.
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
namespace zero
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static string EVENT_LAUNCH_LOGIN_PAGE = "EVENT_LAUNCH_LOGIN_PAGE";
        public static string EVENT_LAUNCH_MAIN_PAGE = "EVENT_LAUNCH_MAIN_PAGE";
        public static string EVENT_LAUNCH_GUEST_MAIN_PAGE = "EVENT_LAUNCH_GUEST_MAIN_PAGE";
        public App ()
		{
			InitializeComponent();
		    if (Current.Properties.ContainsKey("user_type"))
		    {
		        // The "as" cast gives null for a non-string value, so the next check sends that
		        // case to login too.
		        var type = Current.Properties["user_type"] as string;

		        if (type == null)
		        {
		            MainPage = new NavigationPage(new Login());
		        }
		        else
		        {
		            MainPage = new MasterPage(type);
                }
            }
		    else
		    {
		        MainPage = new NavigationPage(new Login());
		    }

            // Any sender publishing these names replaces MainPage outright, discarding the current
            // navigation stack.
            MessagingCenter.Subscribe<Object>(this, EVENT_LAUNCH_LOGIN_PAGE, SetLoginPageAsRootPage);
            MessagingCenter.Subscribe<Object>(this, EVENT_LAUNCH_MAIN_PAGE, SetMainPageAsRootPage);
            MessagingCenter.Subscribe<Object>(this, EVENT_LAUNCH_GUEST_MAIN_PAGE, SetMainPageAsRootPageGuest);

		}

        private void SetLoginPageAsRootPage(Object sender)
        {
            MainPage = new NavigationPage(new Login());
        }

        private void SetMainPageAsRootPage(Object sender)
        {
            // Fixed type strings are used here, not the stored "user_type".
            MainPage = new MasterPage("user");
        }

        private void SetMainPageAsRootPageGuest(Object sender)
        {
            MainPage = new MasterPage("guest");
        }

        protected override void OnStart()
		{
			// Handle when your app starts
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume()
		{
			// Handle when your app resumes
		}
	}
}
