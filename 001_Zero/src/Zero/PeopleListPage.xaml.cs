/*
 * Shows a searchable list of people read from a local database through SqlDba, and lets the user
 * refresh that database from a remote source. The constructor wires the search and tap handlers,
 * then either shows a caution element when the "peoplesyncstatus" application property is missing
 * or loads the list. The update button downloads people, replaces the table, sets that property
 * and reloads the list. Search filters the in-memory master list by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zero
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeopleListPage : ContentPage
    {
        /// <summary>
        /// Holds the full set loaded by PopulateList. Search always filters from this list, so
        /// until a load finishes a search shows nothing.
        /// </summary>
        List<Operson> peopleMasterList = new List<Operson>();


        public PeopleListPage()
        {

            InitializeComponent();


            people_search_bar.TextChanged += People_search_bar_TextChanged;
            people_list_view.ItemTapped += People_list_view_ItemTapped;

            // Only a successful update sets this property, so until then the caution is shown and
            // no load is attempted.
            if (!Application.Current.Properties.ContainsKey("peoplesyncstatus")) { caution.IsVisible = true; }
            else PopulateList();

        }

        private void People_list_view_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Operson Temp = (Operson)e.Item;

                 Navigation.PushModalAsync(new NavigationPage(new PersonPage(Temp)));
            }
            catch (Exception)
            { DisplayAlert("Error", "Something went wrong please try again or report to us (P02)", "Dismiss"); }
        }

        private void People_search_bar_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Null text becomes empty, and every name contains the empty string, so clearing
                // the bar restores the full list. For example, "an" matches both "Dan" and "Anna",
                // because both sides are lowercased.
                string keyword = (people_search_bar.Text ?? string.Empty).ToLower();

                var filtered = peopleMasterList.Where(Operson => Operson.Name.ToLower().Contains(keyword));

                people_list_view.ItemsSource = filtered;
            }
            catch (Exception)
            { }

        }

       /// <summary>
       /// The constructor and the update handler both call this without awaiting, so the list fills
       /// later. Exceptions are caught here because they cannot reach the callers.
       /// </summary>
       private async void PopulateList()
        {
            try
            {
                SqlDba database = new SqlDba();
                peopleMasterList = await database.GetItemsAsync<Operson>();

                people_list_view.ItemsSource = peopleMasterList;
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", "Something went wrong please try again or report to us (P00)", "Dismiss");
            }
        }

        private async void People_Update_Clicked(object sender, EventArgs e)
        {
            try
            {

                if (INetworkStatus.IsConnected())
                {
                    act_indicator.IsVisible = true;


                    RemoteData service = new RemoteData();

                    //peopla data
                    var peoplelist = await service.GetData<Operson>(Constants.people_url);
                    SqlDba database = new SqlDba();
                    // A failed delete is ignored, so the table is recreated and refilled either
                    // way.
                    try { await database.DeleteTable<Operson>(); } catch (Exception) { }
                    database.CreateTable<Operson>();
                    await database.InsertAllAsync(peoplelist);


                    act_indicator.IsVisible = false;

                    // Lets later page instances load the list directly instead of showing the
                    // caution.
                    Application.Current.Properties["peoplesyncstatus"] = 1;
                    caution.IsVisible = false;

                    PopulateList();
                }
                else
                {
                    await DisplayAlert("Internet?", "Check your internet connection and try again!!", "Dismiss");
                }
            }
            catch (Exception)
            {
                // Hides the spinner when any step fails, including the download or the insert.
                act_indicator.IsVisible = false;

                await DisplayAlert("Error:", "Something went wrong.. try again or report to us (B00)", "Dismiss");
            }
        }

    
    }
}
