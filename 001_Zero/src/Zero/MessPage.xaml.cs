/*
 * Shows a mess menu kept in a local database, filtered by three pickers for day, session and
 * dining hall. The constructor wires all three pickers to one filter handler and loads data only
 * once a sync flag exists; otherwise it shows a caution. SetDefaults reads every row into a cached
 * list, fills the pickers from its distinct values and preselects today, the first hall and a
 * session chosen by the clock. Each of those selections re-runs the filter over the cache. The
 * update handler downloads the menu, replaces the table, sets the sync flag and calls SetDefaults
 * again.
 */
using System;
using System.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;

namespace zero
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessPage : ContentPage
    {
        /// <summary>
        /// In-memory copy of the whole table; the filter only ever queries this list, never the
        /// database.
        /// </summary>
        List<Omess> messMasterList = new List<Omess>();
        public MessPage()
        {
            InitializeComponent();
            // All three pickers share one handler, so each SelectedIndex set in SetDefaults
            // refilters, and the last one set decides what is shown.
            mess_day.SelectedIndexChanged += new EventHandler(picker_Changed);
            mess_session.SelectedIndexChanged += new EventHandler(picker_Changed);
            mess_hall.SelectedIndexChanged += new EventHandler(picker_Changed);
            mess_list_view.ItemTapped += new EventHandler<ItemTappedEventArgs>(this.Mess_CMS_Clicked);
            // The flag is written by the update handler after a successful download, so its
            // absence means nothing has been stored yet.
            if (!Application.Current.Properties.ContainsKey("messsyncstatus"))
            {
                caution.IsVisible = true;
            }
            else
            {
                // SetDefaults is async void and is not awaited here; its own catch reports any
                // failure.
                SetDefaults();
            }
        }
        private async void SetDefaults()
        {
            try
            {
                var dt = DateTime.Now;
                // Gives English day names such as "Monday"; if no stored Day equals it, IndexOf
                // returns -1 and no day is selected.
                var today = dt.DayOfWeek.ToString();
                messMasterList = await new SqlDba().GetItemsAsync<Omess>();
                var d = (from x in messMasterList select x.Day).Distinct().ToList();
                mess_day.ItemsSource = d;
                mess_day.SelectedIndex = d.IndexOf(today);
                var s = (from x in messMasterList select x.Session).Distinct().ToList();
                // Sentinel entry that makes the filter drop the session condition.
                s.Add("All Sessions");
                mess_session.ItemsSource = s;
                var h = (from x in messMasterList select x.DiningHall).Distinct().ToList();
                mess_hall.ItemsSource = h;
                mess_hall.SelectedIndex = 0;
                // Hours 1–10 pick Breakfast, 11–15 Lunch, 16–19 Snacks, 20–22 Dinner, and 23 or 0
                // All Sessions; for example, at 14:30 the hour is 14, so Lunch is chosen.
                if (dt.Hour <= 10 && dt.Hour > 0)
                    mess_session.SelectedIndex = s.IndexOf("Breakfast");
                else if (dt.Hour <= 15 && dt.Hour > 10)
                    mess_session.SelectedIndex = s.IndexOf("Lunch");
                else if (dt.Hour > 15 && dt.Hour <= 19)
                    mess_session.SelectedIndex = s.IndexOf("Snacks");
                else if (dt.Hour > 19 && dt.Hour <= 22)
                    mess_session.SelectedIndex = s.IndexOf("Dinner");
                else
                    mess_session.SelectedIndex = s.IndexOf("All Sessions");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Something went wrong please update menu and try again or report to us (M01)", "Dismiss");
            }
        }
        void picker_Changed(object sender, System.EventArgs e)
        {
            try
            {
                int d = mess_day.SelectedIndex;
                int h = mess_hall.SelectedIndex;
                int s = mess_session.SelectedIndex;
                string sindexname = "";
                string dindexname = "";
                string hindexname = "";
                // An index of -1 means no selection, so SelectedItem is not read and the name
                // stays empty.
                if (s != -1)
                {
                    sindexname = mess_session.SelectedItem.ToString();
                }
                if (d != -1)
                {
                    dindexname = mess_day.SelectedItem.ToString();
                }
                if (h != -1)
                {
                    hindexname = mess_hall.SelectedItem.ToString();
                }

                IEnumerable<Omess> mess_search = messMasterList;
                if (sindexname != "All Sessions")
                {
                    mess_search = from x in messMasterList where x.Day == dindexname & x.Session == sindexname & x.DiningHall == hindexname select x;
                }
                else if (sindexname == "All Sessions")
                {
                    mess_search = from x in messMasterList where x.Day == dindexname & x.DiningHall == hindexname select x;
                }
                mess_list_view.ItemsSource = mess_search;
            }
            catch (Exception)
            {
                DisplayAlert("Error", "Something went wrong please try again or report to us (M03)", "Dismiss");
            }
        }
        async void Mess_Update_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                if (INetworkStatus.IsConnected())
                {
                    act_indicator.IsVisible = true;
                    RemoteData remote = new RemoteData();
                    // Fetch happens before the table is touched, so a failed download leaves the
                    // stored menu intact.
                    var messlist = await remote.GetData<Omess>(Constants.mess_url);
                    SqlDba database = new SqlDba();
                    // Any failure while dropping the table is ignored so the create and insert
                    // still run.
                    try
                    {
                        await database.DeleteTable<Omess>();
                    }
                    catch (Exception)
                    {
                    }
                    database.CreateTable<Omess>();
                    await database.InsertAllAsync<Omess>(messlist);
                    caution.IsVisible = false;
                    act_indicator.IsVisible = false;
                    // Reached only after the insert completes; if anything above throws, the flag
                    // and caution stay as they were.
                    Application.Current.Properties["messsyncstatus"] = 1;
                    // Reloads the cache and pickers from the freshly written table.
                    SetDefaults();
                }
                else
                {
                    await DisplayAlert("Internet?", "Check your internet connection and try again!!", "Dismiss");
                }
            }
            catch (Exception)
            {
                // The spinner must be hidden here as well, because an exception skips the hide
                // above.
                act_indicator.IsVisible = false;
                await DisplayAlert("Error", "Something went wrong please try again or report to us (M00)", "Dismiss");
            }
        }
        /// <summary>
        /// This is wired to both the toolbar item and a tapped row, and it always opens the first
        /// feedback category whatever item was tapped.
        /// </summary>
        void Mess_CMS_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new CMSNewPage(CMScat.Category[0])));
        }
    }

}
