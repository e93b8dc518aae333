/*
 * Runs the sign-in screen. A login tap starts an OAuth2 flow with client settings chosen by
 * platform. The completion handler then fetches the user's profile and accepts only a verified
 * address of the core domain. It saves the account and the app properties, then asks App through
 * MessagingCenter to show the main page. A guest tap skips OAuth and asks for the guest main page
 * instead.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zero
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : ContentPage
	{
		public Login()
		{
			InitializeComponent();
		}

		void Login_Clicked(object sender, EventArgs e)
		{
			string clientId = Constants.AndroidClientId;
			string redirectUri = Constants.AndroidRedirectUrl;
			// Only iOS overrides the Android values, so every other platform runs with the Android
			// client id and redirect.
			if (Device.RuntimePlatform == Device.iOS)
			{
				clientId = Constants.iOSClientId;
				redirectUri = Constants.iOSRedirectUrl;
			}

			// No client secret is passed, and the last argument asks Xamarin.Auth for its native
			// browser UI rather than an embedded web view.
			var authenticator = new OAuth2Authenticator(clientId, null, Constants.Scope, new Uri(Constants.AuthorizeUrl),
				new Uri(redirectUri), new Uri(Constants.AccessTokenUrl), null, true);
			authenticator.Completed += OnAuthCompleted;
			authenticator.Error += OnAuthError;

			// Held in the shared AuthenticationState for as long as the browser flow runs.
			AuthenticationState.Authenticator = authenticator;
			// The spinner is hidden again by whichever of OnAuthCompleted or OnAuthError fires.
			act_indicator.IsVisible = true;
			new Xamarin.Auth.Presenters.OAuthLoginPresenter().Login(authenticator);
		}

		void Guest_Clicked(object sender, EventArgs e)
		{
			// Guest mode drops any stored profile and does not set user_loggedin.
			Application.Current.Properties["user_type"] = "guest";
			Application.Current.Properties.Remove("user_info");
			MessagingCenter.Send<object>(this, App.EVENT_LAUNCH_GUEST_MAIN_PAGE);
		}

		async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
		{
			var authenticator = sender as OAuth2Authenticator;
			// Every tap builds a new authenticator, so the handlers come off this one as soon as
			// it reports, in the error path as well.
			authenticator.Completed -= OnAuthCompleted;
			authenticator.Error -= OnAuthError;
			act_indicator.IsVisible = false;
			// A cancelled or failed sign-in ends here without a message.
			if (!e.IsAuthenticated)
				return;

			try
			{
				// The request carries the token of the account from the finished flow.
				var request = new OAuth2Request("GET", new Uri(Constants.UserInfoUrl), null, e.Account);
				var response = await request.GetResponseAsync();
				string userJson = await response.GetResponseTextAsync();
				User user = JsonConvert.DeserializeObject<User>(userJson);

				// Only a verified address of the core domain signs in as a user.
				if (user == null || !user.VerifiedEmail || user.Email == null ||
					!user.Email.EndsWith("@" + Constants.coreDomain, StringComparison.OrdinalIgnoreCase))
				{
					await DisplayAlert("Invalid Account", "Sign in with your verified " + Constants.coreDomain + " account.", "Dismiss");
					return;
				}

				// The account and properties are written only after the domain check passes, so a
				// rejected account leaves nothing stored.
				AccountStore.Create().Save(e.Account, Constants.AppName);
				Application.Current.Properties["user_info"] = userJson;
				Application.Current.Properties["user_type"] = "user";
				Application.Current.Properties["user_loggedin"] = "yes";
				MessagingCenter.Send<object>(this, App.EVENT_LAUNCH_MAIN_PAGE);
			}
			catch (Exception)
			{
				// A failure in the profile request, in reading the response or in the JSON parse
				// lands here.
				await DisplayAlert("Error", "Something went wrong.. try or report to us (L00)", "Dismiss");
			}
		}

		async void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
		{
			var authenticator = sender as OAuth2Authenticator;
			authenticator.Completed -= OnAuthCompleted;
			authenticator.Error -= OnAuthError;
			act_indicator.IsVisible = false;
			await DisplayAlert("Authentication error", e.Message, "Dismiss");
		}
	}
}
