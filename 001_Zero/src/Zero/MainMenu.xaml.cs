/*
 * Xamarin.Forms page whose list view and two buttons come from its XAML and are exposed as
 * read-only properties for other code.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;
using zero;

namespace zero {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMenu : ContentPage {
		public ListView ListView { get { return listView; } }

		public Button Logout_Button { get { return logout_button; } }

		public Button Login_Button_Second { get { return login_button_second; } }

		public MainMenu() {
			// Builds the page from the compiled XAML and assigns the control fields that the
			// properties return.
			InitializeComponent();
		}
	}
}
