/*
 * Collects a contact message and posts it to the contact URL through RemoteData. The constructor
 * fills in the email field from the stored user_info when user_loggedin is "yes". The send handler
 * builds an Ocontact from the message, email, subject and any saved fcm_token. On success it pops
 * the page; otherwise it shows an error alert.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Newtonsoft.Json;
using SQLite;

namespace zero
{
	public class Ocontact
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		public string Email { get; set; }
		public string Mobile { get; set; }
		public string Name { get; set; }
		public string Message { get; set; }
		public string Subject { get; set; }
		public string Date { get; set; }
		public List<string> Attachments { get; set; }
		public string FcmId { get; set; }
	}
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ContactPage : ContentPage
	{
		public ContactPage ()
		{
			InitializeComponent ();
			// Any failure while reading or deserializing the stored user leaves the email field
			// unchanged.
			try{
				if( Application.Current.Properties.ContainsKey("user_info") == true && 
					Application.Current.Properties.ContainsKey("user_loggedin") == true &&
					(Application.Current.Properties["user_loggedin"] as string) == "yes" ){
					User u = JsonConvert.DeserializeObject<User>((Application.Current.Properties["user_info"] as string));
					this.email.Text = u.Email;
				}
			}
			catch{
				
			}
		}

		public async void Contact_Message_Send_Clicked (object sender, EventArgs e)
		{
 

			// Null and empty messages are rejected before anything is sent, but text made only of
			// spaces passes.
			if (message.Text == null || message.Text == "") {
				await DisplayAlert ("Empty Message!", "Message field empty", "Dismiss");
				return;
			}
			this.act_indicator.IsVisible = true;
			Ocontact c = new Ocontact ();
			c.Message = message.Text;
			c.Email = email.Text;
			c.Subject = subject.Text;
			// FcmId stays null when no fcm_token has been stored.
			if(Application.Current.Properties.ContainsKey("fcm_token") == true){
				c.FcmId = (Application.Current.Properties["fcm_token"] as string);
			}

			RemoteData r = new RemoteData ();
			// Both branches hide the indicator before awaiting navigation or the alert.
			if (await r.SendData (c, Constants.contact_url)) {
				this.act_indicator.IsVisible = false;
				await Navigation.PopAsync ();
			} else {
				this.act_indicator.IsVisible = false;
				await DisplayAlert ("Error!", "Something went wrong please try again or report to us (C00).", "Dismiss");
			}




		}
		
		
	}
}
