/*
 * Shows locally stored CMS records in a list and sends the user to pages that create or review
 * them. CMSPage reads every CMSDB row from the SQLite store through SqlDba into listview, once
 * when the page is built and again from the toolbar refresh. Tapping a row passes that CMSDB
 * object to a modal review page. The other classes are plain data shapes for records, visuals,
 * remote items and email contacts.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Connectivity;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Collections.Generic;
using SQLite;

namespace zero
{
	public class Ocms
	{
		public string FcmToken { set; get; }
		public string Email { set; get; }
		public string Category { set; get; }
		public string SubCategory { set; get; }
		public string Subject { set; get; }
		public string Message { set; get; }
		public List<string> Images { set; get; }
		public List<string> Videos { set; get; }
		public List<bool> Scopes { get; set; }
		public string Version { set; get; }
		public string ServerId { set; get; }
		public Dictionary<string, string> image_uploadids { set; get; }
		public Dictionary<string, string> video_uploadids { set; get; }

		public bool Emailsent { set; get; }
		public DateTime SentOn { set; get; }
		public DateTime CreatedOn { set; get; }
		public int parseid { set; get; }

		public Ocms ()
		{
		}
	}

	public class visuals
	{
		public string image { set; get; }
		public string video { set; get; }
		public int id { set; get; }
		public string type { set; get; }

		public ImageSource imagesource { set; get; }
		public visuals ()
		{
		}
	}

	public class CMSDB
	{
		/// <summary>
		/// ID is the SQLite primary key, generated on insert because of AutoIncrement.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int ID { set; get; }
		public string ServerId { set; get; }
		/// <summary>
		/// Unlike the Ocms class, this is held as a single string so SQLite can store it in one
		/// column.
		/// </summary>
		public string Ocms { set; get; }
		public bool uploaded { set; get; }

		public bool EmailSent { set; get; }
		public DateTime SentOn { set; get; }
		public DateTime CreatedOn { set; get; }

		public CMSDB ()
		{
		}
	}

	public class remoteCMS
	{
		[PrimaryKey, AutoIncrement]
		public int ID { set; get; }

		public string Public { set; get; }
		public string Status { set; get; }
		public string Sender { set; get; }

		public string msg { set; get; }
		public string Action { set; get; }

		public remoteCMS ()
		{
		}
	}
	public class cmsemailids
	{
		[PrimaryKey, AutoIncrement]
		public int ID { set; get; }
		public string email { set; get; }

		public string designation { set; get; }
		public string Dcat { set; get; }
		public string Mcat { set; get; }
		public string Scat { set; get; }

		public string version{ set; get; }

		public cmsemailids ()
		{
		}
	}

	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CMSPage : ContentPage
	{
		List<Ocms> cmslist;
		/// <summary>
		/// After each successful load this is the same list object bound to listview.ItemsSource.
		/// </summary>
		List<CMSDB> cmsdblist;

		public CMSPage()
		{
			InitializeComponent ();

			cmslist = new List<Ocms> ();
			cmsdblist = new List<CMSDB> ();
            // The load is started but not awaited, so the page appears first and the rows fill in
            // when the query finishes.
            readcmsdb();

		}

		void CMS_New_Clicked(object sender, EventArgs e){
			// The new page is wrapped in a NavigationPage so the modal gets its own navigation
			// bar.
			Navigation.PushModalAsync (new NavigationPage(new CMSNewPage(null)));
		}

		async Task readcmsdb(){
			try{
				// If the query throws, neither cmsdblist nor ItemsSource is reassigned, so the
				// list keeps whatever it showed before.
				cmsdblist = await (new SqlDba()).GetItemsAsync<CMSDB>();
				listview.ItemsSource = cmsdblist;
			}
			catch(Exception h){
			}
		}
		void cms_ItemTapped(object sender, ItemTappedEventArgs e){
			// The cast holds because ItemsSource is only ever set to the CMSDB list.
			CMSDB co = (CMSDB)e.Item;
			Navigation.PushModalAsync (new NavigationPage (new CMSNewReviewPage(null, co)));

		}
		async void ToolbarItem_Clicked (object sender, EventArgs e){
            // The indicator stays visible only while the awaited reload runs.
            activity.IsVisible = true;
            await readcmsdb();
            activity.IsVisible = false;
        }
    }


}
