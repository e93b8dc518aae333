/*
 * Fills the home screen from a local database with two panels: today's dining-hall menu for the
 * current meal session and, for each bus schedule, the next departure on every route. The
 * constructor starts both panel loads without awaiting them, then registers the push-notification
 * token. The bus panel rebuilds the grouped collection bound to the list view, while the mess
 * panel appends labels to a layout. Switches hide or empty each panel, and the refresh button
 * rebuilds whichever panels are switched on.
 */
using Google.Apis.Gmail.v1;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zero
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Bound to the list view by the bus panel; each group is one schedule holding one row per
        /// route.
        /// </summary>
        ObservableCollection<ObusGroup> grouped;

        public HomePage()
        {
            InitializeComponent();

            init_screen();

            //Tokens for notifications
           try
           {
                 // Any failure while reading or sending the token is swallowed, so the page still
                 // opens.
                 TokenInit();
            }
            catch(Exception e)
            {

            }
        }

    

        async void init_screen()
        {
           populate_mess_panel();

           populate_bus_panel();
        }

        private async void populate_bus_panel()
        {
            try
            {



                DateTime now1 = DateTime.Now;
                // Encodes the current time as a number, e.g. 9:05 becomes "09.05" and then 9.05,
                // so later departures compare as larger values when each stored Time uses the same
                // form.
                var fromt = float.Parse(now1.Hour.ToString("D2") + "." + now1.Minute.ToString("D2"), CultureInfo.InvariantCulture);
                notebus.IsVisible = false;
                List<Obus> b = await getBus();

                grouped = new ObservableCollection<ObusGroup>();
                foreach (string scname in b.Select(x => x.Schedule).Distinct().ToList())
                {
                    var g = new ObusGroup { LongName = scname, ShortName = scname };
                    // Keeps only routes with a departure strictly after now, so the lookup below
                    // finds a row for each of them.
                    var routes = b.Where(x => x.Schedule == scname && float.Parse(x.Time, CultureInfo.InvariantCulture) > fromt).Select(x => x.Route).Distinct().ToList();
                    if (routes.Count > 0)
                    {
                        foreach (string roname in routes)
                        {
                            // Earliest departure at or after now for this route, sorted on the
                            // same numeric time form.
                            var first = b.Where(t => t.Schedule == scname && t.Route == roname && float.Parse(t.Time, CultureInfo.InvariantCulture) >= fromt).OrderBy(t => float.Parse(t.Time, CultureInfo.InvariantCulture)).FirstOrDefault();
                            g.Add(first);

                        }

                    }
                    else
                    {
                        // Placeholder row when no route has a later departure, so the schedule
                        // group still shows a row.
                        var n2 = new Obus { Route = "No Transport", Time = "Available" };
                        g.Add(n2);
                    }


                    grouped.Add(g);
                }


                // A new collection is assigned on every load, so refreshing replaces rows rather
                // than appending them.
                homelistview.ItemsSource = grouped;
            }
            catch(Exception e)
            {
                // Reached on any database error or on a Time value that does not parse as a
                // number.
                notebus.Text = "Something went wrong try updating bus schedule then refresh here..";
                notebus.IsVisible = true;
            }
        }


        async Task<List<Obus>> getBus()
        {
            SqlDba db = new SqlDba();
            return await db.GetItemsAsync<Obus>();

        }

        private async void populate_mess_panel()
        {
            try
            {

                notemess.IsVisible = false;
              var main_list =   await GetMess();
              foreach(var x in main_list.Select(x=>x.DiningHall).Distinct())
                {
                    // Only the first menu entry per dining hall is shown; four labels per hall are
                    // appended after any already in the panel.
                    Omess your = main_list.Where(y => y.DiningHall == x).FirstOrDefault();
                    Label l1 = new Label() { Text = "Today's " + getSession() + " in " + x , FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
                    Label l2 = new Label() { Text = your.Items, HorizontalTextAlignment = TextAlignment.Center };
                    Label l3 = new Label() { Text = "Extras", HorizontalTextAlignment = TextAlignment.Center};
                    Label l4 = new Label() { Text = your.Extras, HorizontalTextAlignment = TextAlignment.Center };
                    mess_panel.Children.Add(l1);
                    mess_panel.Children.Add(l2);
                    mess_panel.Children.Add(l3);
                    mess_panel.Children.Add(l4);
                }
            }
            catch(Exception e)
            {
                notemess.Text = "Something went wrong try updating mess menu and then refresh here";
                notemess.IsVisible = true;

            }
        }

        string getSession()
        {
            var now = DateTime.Now;
            string session = "";
            // Every hour 0–23 falls into one branch: 0–10 and 23 give Breakfast, 11–15 Lunch,
            // 16–18 Snacks, 19–22 Dinner; for example 23:30 gives Breakfast.
            if (now.Hour <= 10 && now.Hour >= 0)
            {
                session = "Breakfast";
            }
            else if (now.Hour == 23)
            {
                session = "Breakfast";
            }
            else if (now.Hour <= 15 && now.Hour > 10)
            {
                session = "Lunch";
            }
            else if (now.Hour > 15 && now.Hour < 19)
            {
                session = "Snacks";
            }
            else if (now.Hour >= 19 && now.Hour < 23)
            {
                session = "Dinner";
            }
            return session;
        }
        async Task<List<Omess>> GetMess()
        {

            var now = DateTime.Now;
            // Day names such as "Monday" from DayOfWeek must match the stored Day text exactly, as
            // must the session name.
            string day = now.DayOfWeek.ToString();
            string session = getSession();
            SqlDba db = new SqlDba();
            return (await db.GetItemsAsync<Omess>()).Where(x => x.Day == day && x.Session == session).ToList();

        }

        void TokenInit()
        {

            tokenSync tx = new tokenSync();
            // A token equal to "none" is never stored or sent by either branch below.
            string token = DependencyService.Get<INativeData>().GetFCMToken();
           
            //first install
            if (Application.Current.Properties.ContainsKey("fcm_token"))
            {
                //check if token has refreshed
                if ((Application.Current.Properties["fcm_token"] as string) != token & token!="none")
                {
                    // The new token is saved only when it is sent, so one that changed while the
                    // device was offline is sent at a later launch.
                    if (INetworkStatus.IsConnected())
                    {
                        Application.Current.Properties["fcm_token"] = token;
                        tx.sendToken();
                    }
                }

            }
            else
            {
                // With no saved token yet, the current one is saved and sent once it is not "none"
                // and the device is online.
                if (token!="none")
                {
                    if (INetworkStatus.IsConnected())
                    {
                        Application.Current.Properties["fcm_token"] = token;
                        tx.sendToken();
                    }

                }
            }


        }

        

        private void show_bus_Toggled(object sender, ToggledEventArgs e)
        {
            if(((Switch)sender).IsToggled)
            {
                populate_bus_panel();
            }
            else
            {
                // Clearing the bound collection empties the list; grouped stays null until the
                // first bus load assigns it.
                grouped?.Clear();
            }
        }

        private void show_mess_Toggled(object sender, ToggledEventArgs e)
        {

            if(((Switch)sender).IsToggled)
            {
                mess_panel.IsVisible = true;
            }
            else
            {
                mess_panel.IsVisible = false;
            }
        }

        private void Refresh_Clicked(object sender, EventArgs e)
        {
            if(show_bus.IsToggled)
            {
                populate_bus_panel();
            }
            if (show_mess.IsToggled)
            {
                // The mess loader appends labels, so old ones are removed first to avoid
                // duplicates; the bus list needs no clearing because its collection is replaced.
                mess_panel.Children.Clear();
                populate_mess_panel();
            }
        }

        private async void cms_Clicked(object sender, EventArgs e)
        {
            // Wrapping the page in a NavigationPage gives the modal its own navigation bar.
            await Navigation.PushModalAsync(new NavigationPage(new CMSNewPage(null)));
        }
    }
}
