/*
 * Builds the app's navigation drawer and routes its actions. The constructor wires the drawer's
 * list and buttons, then fills the menu by flag: "user" gets the Directory entry and a Logout
 * button, while "guest" gets a second Login button instead. Choosing a menu item pushes a new
 * instance of its page type onto the Detail navigation stack, or pops to the first page for Home,
 * then closes the drawer. Logout removes the stored account, resets the login properties and
 * broadcasts the launch-login message, which is all the Login button sends. Any other flag matches
 * neither branch, so no items are assigned here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Auth;

namespace zero
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterPage : MasterDetailPage
	{
		public MasterPage(string flag)
		{
			InitializeComponent();

            masterPage.ListView.ItemSelected += OnItemSelected;
            masterPage.Logout_Button.Clicked += Logout_Clicked;
            masterPage.Login_Button_Second.Clicked += Login_Button_Second_Clicked;

            // On UWP the drawer opens as an overlay over the detail page.
            if (Device.RuntimePlatform == Device.UWP) MasterBehavior = MasterBehavior.Popover;

		    var homePage = initMenuItem("Home", "", typeof(HomePage));
		    var busPage = initMenuItem("Bus Schedule", "", typeof(BusPage));
		    var messPage = initMenuItem("Mess", "", typeof(MessPage));
            var contactPage = initMenuItem("Contact", "", typeof(ContactPage));
            var peopleListPage = initMenuItem("Directory", "", typeof(PeopleListPage));
		    var CMSPage = initMenuItem("CMS", "", typeof(zero.CMSPage));


		    // The comparison is exact and case-sensitive.
		    if (flag == "user")
		    {
		        var items = new List<PageItem>
		        {
		           homePage,
		           busPage,
		           messPage,
                   peopleListPage,
		           CMSPage,
                   contactPage,
		        };
		        masterPage.ListView.ItemsSource = items;
		        masterPage.Logout_Button.IsVisible = true;
		        masterPage.Login_Button_Second.IsVisible = false;
            }
		    else if(flag == "guest")
		    {
                var items = new List<PageItem>
                {
                    homePage,
                    busPage,
                    messPage,
                    CMSPage,
                    contactPage,
                };
                masterPage.ListView.ItemsSource = items;
                masterPage.Logout_Button.IsVisible = false;
                masterPage.Login_Button_Second.IsVisible = true;
            }
        }
        void Login_Button_Second_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<object>(this, App.EVENT_LAUNCH_LOGIN_PAGE);
        }
        void Logout_Clicked(object sender, EventArgs e)
        {
            try
            {
                
                AccountStore store = AccountStore.Create();
                // Only the first account found for the service is deleted.
                Account accountToDelete = store.FindAccountsForService(Constants.AppName).FirstOrDefault();
                store.Delete(accountToDelete, Constants.AppName);

                // The user is marked as logged out, and user_type is cleared so later reads get
                // null.
                Application.Current.Properties["user_loggedin"] = "no";

                Application.Current.Properties["user_type"] = null;

                MessagingCenter.Send<object>(this, App.EVENT_LAUNCH_LOGIN_PAGE);
            }
            catch (Exception)
            {
                // A failure in any step above lands here, and the launch-login message is not
                // sent.
                DisplayAlert("Error", "Something went wrong.. try or report to us (M00)", "Dismiss");
            }
        }

        PageItem initMenuItem(string title, string icon, Type targetType)
        {

            return new PageItem
            {
                Title = title,
                IconSource = icon,
                TargetType = targetType
            };
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as PageItem;
            if (item != null)
            {
                if (item.TargetType != typeof(HomePage))
                {
                    // The target type needs a public parameterless constructor for this call to
                    // succeed.
                    Page page = (Page)Activator.CreateInstance(item.TargetType);
                    Detail.Navigation.PushAsync(page);
                }
                else
                {
                    // Home is never instantiated; the Detail stack goes back to its first page
                    // instead.
                    Detail.Navigation.PopToRootAsync(); // poping back to first page
                }
                // Clearing the selection lets the same item be picked again. It raises
                // ItemSelected with a null item, which the check above ignores.
                masterPage.ListView.SelectedItem = null;
                IsPresented = false;
            }
        }
	}
}
