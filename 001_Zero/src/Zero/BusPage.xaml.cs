/*
 * Shows a bus timetable from Obus rows kept in a local SQL table, filtered by schedule, route, via
 * and a time window. The constructor wires picker, time, button and list events, and loads data
 * only when the bussyncstatus property exists; otherwise it shows a caution. SetDefaults loads
 * every row into busMasterList and fills the schedule picker. Its selection cascades through
 * scheduleList_Changed into the route and via pickers, and each picker or time change reruns
 * picker_Changed. picker_Changed compares times as HH.mm floats and splits the window in two when
 * it crosses midnight; Bus_Update_Clicked refills the table from a remote source and reloads.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zero
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusPage : ContentPage
    {
        /// <summary>
        /// In-memory copy of every timetable row, filled by SetDefaults and read by both filter
        /// handlers; it starts empty, so handlers fired before loading find nothing.
        /// </summary>
        List<Obus> busMasterList = new List<Obus>();
        public BusPage()
        {
            InitializeComponent();
            schedule_list.SelectedIndexChanged += scheduleList_Changed;
            route_list.SelectedIndexChanged += picker_Changed;
            via_list.SelectedIndexChanged += picker_Changed;
            // PropertyChanged fires for any property of the time pickers, not only Time, so the
            // filter reruns on each such change.
            from_time.PropertyChanged += picker_Changed;
            to_time.PropertyChanged += picker_Changed;
            button_search.Clicked += picker_Changed;
            bus_list_view.ItemTapped += Bus_CMS_Clicked;

            // Until a sync has stored this key, only the caution is shown and the pickers stay
            // empty.
            if (!Application.Current.Properties.ContainsKey("bussyncstatus"))
                caution.IsVisible = true;
            else
		    {
                SetDefaults();
            }
        }

        /// <summary>
        /// This is async void and callers do not await it, so the picker cascade it starts runs on
        /// its own after the rows load.
        /// </summary>
        async void SetDefaults()
        {
            try
            {
                // The default window runs from 15 minutes before now to 60 minutes after, e.g. at
                // 10:20 it is 10:05 to 11:20; at 00:05 it becomes 23:50 to 01:05, which
                // picker_Changed treats as crossing midnight.
                DateTime datetime = DateTime.Now;
                DateTime datemin15 = datetime.AddMinutes(-15);
                DateTime datepls60 = datetime.AddMinutes(60);
                from_time.Time = new TimeSpan(datemin15.Hour, datemin15.Minute, datemin15.Second);
                to_time.Time = new TimeSpan(datepls60.Hour, datepls60.Minute, datepls60.Second);

                busMasterList = await new SqlDba().GetItemsAsync<Obus>();
                // Distinct keeps the first-seen order of schedule names, and setting index 0 next
                // fires scheduleList_Changed.
                List<string> schedulelist = busMasterList.Select(x => x.Schedule).Distinct().ToList();
                schedule_list.ItemsSource = schedulelist;
                schedule_list.SelectedIndex = 0;
                
            }
            catch(Exception e)
            {
                // Any failure while setting times or loading rows ends here with only an alert;
                // the pickers keep whatever they already had.
                await DisplayAlert("Error", "Something went wrong please update schedule and try again or report it to us",
                                                                    "Dismiss");
            }
        }

        private void scheduleList_Changed(object sender, EventArgs e)
        {
            try
            {
                // With no selection SelectedItem is null, so ToString throws and the empty catch
                // leaves the route and via pickers unchanged.
                string sname = schedule_list.SelectedItem.ToString();
                List<string> vialist = busMasterList.Where(x => x.Schedule == sname)
                                                    .Select(x => x.Via).Distinct().ToList();
                List<string> routelist = busMasterList.Where(x => x.Schedule == sname)
                                                    .Select(x => x.Route).Distinct().ToList();
                // The route picker is replaced only when the schedule has routes, otherwise it
                // keeps the previous schedule's routes; setting SelectedIndex fires
                // picker_Changed.
                if (routelist.Count != 0)
                {
                    route_list.ItemsSource = routelist;
                    route_list.SelectedIndex = 0;
                }
                if (vialist.Count != 0)
                {
                    via_list.ItemsSource = vialist;
                    via_list.SelectedIndex = 0;
                }
                else
		        {
                    // A single blank entry stands in when there is no via, so picker_Changed takes
                    // a branch that does not filter on Via.
                    List<string> viali = new List<string>();
                    viali.Add("");
                    via_list.ItemsSource = viali;
                    via_list.SelectedIndex = 0;
                }
                
            }
            catch (Exception)
            {
                //Preventing crash in case index not found
            }
        }

        private void picker_Changed(object sender, EventArgs e)
        {
            try
            {
                // A SelectedIndex of -1 leaves the matching name blank, and the filters then match
                // only rows whose field is blank.
                int sindex = schedule_list.SelectedIndex;
                int rindex = route_list.SelectedIndex;
                int vindex = via_list.SelectedIndex;
                string sindexname = "";
                string vindexname = "";
                string rindexname = "";
                if(sindex != -1)
                    sindexname = schedule_list.SelectedItem.ToString();
                if (rindex != -1)
                    rindexname = route_list.SelectedItem.ToString();
                if (vindex != -1)
                    vindexname = via_list.SelectedItem.ToString();

                //for time range
                string sfrom = (from_time.Time.Hours).ToString("D2") + "." + (from_time.Time.Minutes).ToString("D2");
                // D2 padding keeps the minutes two digits, so 07.05 parses as 7.05 and sorts below
                // 07.45; without it, 7.5 would read as half past.
                string sto = (to_time.Time.Hours).ToString("D2") + "." + (to_time.Time.Minutes).ToString("D2");

                // The bounds are widened by 30 minutes, so 07.45 to 09.00 accepts 07.15 to 09.30.
                float lower = Widen(sfrom, -30), upper = Widen(sto, 30);
                IEnumerable<Obus> output = busMasterList;
                string condition2 = "No";
                // A window whose start is not before its end is taken to cross midnight, e.g.
                // 23.30 to 00.45 gives 23.3 >= 0.45; equal times such as 10.00 to 10.00 also
                // split, keeping 9.30 to 23.59 and 0 to 10.30.
                if (float.Parse(sfrom, CultureInfo.InvariantCulture) >= float.Parse(sto, CultureInfo.InvariantCulture))
                    condition2 = "Yes";
                
                // The two plain branches filter one range from lower to upper; the via branch also
                // requires Via to match the picked via.
                if (vindexname != "" && condition2 == "No")
                {
                    output = busMasterList.Where(x => x.Schedule == sindexname &&
                                                                             x.Route == rindexname &&
                                                                             x.Via == vindexname &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) >= lower &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) <= upper)
                                                                            .OrderBy(x => float.Parse(x.Time, CultureInfo.InvariantCulture));
                }
                else if(vindexname == "" && condition2 == "No")
		        {
                    output = busMasterList.Where(x => x.Schedule == sindexname &&
                                                                             x.Route == rindexname &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) >= lower &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) <= upper)
                                                                            .OrderBy(x => float.Parse(x.Time, CultureInfo.InvariantCulture));
                }
                else if (vindexname != "" && condition2 == "Yes")
                {
                    // This is the part of the window before midnight: from minus 30 minutes up to 23.59.
                    // For 23.30 to 00.45 it keeps 23.00 to 23.59.
                    IOrderedEnumerable<Obus> listpart1 = busMasterList.Where(x => x.Schedule == sindexname &&
                                                                             x.Route == rindexname &&
                                                                             x.Via == vindexname &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) >= lower &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) <= 23.59)
                                                                            .OrderBy(x => float.Parse(x.Time, CultureInfo.InvariantCulture));

                    // This is the part after midnight: from 0 up to to plus 30 minutes. For 23.30 to
                    // 00.45 it keeps 0 to 1.15.
                    IEnumerable<Obus> listpart2 = busMasterList.Where(x => x.Schedule == sindexname &&
                                                                             x.Route == rindexname &&
                                                                             x.Via == vindexname &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) >= 0 &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) <= upper)
                                                                            .OrderBy(x => float.Parse(x.Time, CultureInfo.InvariantCulture));

                    // Union keeps the before-midnight rows first and then the after-midnight rows,
                    // each part in time order, and drops rows that default equality treats as
                    // repeats.
                    output = listpart1.Union(listpart2);
                }
                else if (vindexname == "" && condition2 == "Yes")
                {

                    IOrderedEnumerable<Obus> listpart1 = busMasterList.Where(x => x.Schedule == sindexname &&
                                                                             x.Route == rindexname &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) >= lower &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) <= 23.59)
                                                                            .OrderBy(x => float.Parse(x.Time, CultureInfo.InvariantCulture));

                    IEnumerable<Obus> listpart2 = busMasterList.Where(x => x.Schedule == sindexname &&
                                                                             x.Route == rindexname &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) >= 0 &&
                                                                             float.Parse(x.Time, CultureInfo.InvariantCulture) <= upper)
                                                                            .OrderBy(x => float.Parse(x.Time, CultureInfo.InvariantCulture));

                    output = listpart1.Union(listpart2);
                }
                // Where and OrderBy are deferred, so the parsing and filtering run when the list
                // view reads this source.
                bus_list_view.ItemsSource = output;
            }
            catch(Exception)
            {
                //Preventing crash in case index not found ie if schedule picked from master list is not available in route list
            }
        }

        /// <summary>Moves an "HH.mm" time by minutes, within the same day, as the same float.</summary>
        static float Widen(string hhmm, int minutes)
        {
            var parts = hhmm.Split('.');
            // The total is clamped to one day rather than wrapped, e.g. "00.10" with -30 gives
            // -20, clamped to 0, so 0.00; "23.50" with +30 gives 1460, clamped to 1439, so 23.59.
            var total = Math.Max(0, Math.Min(23 * 60 + 59, int.Parse(parts[0]) * 60 + int.Parse(parts[1]) + minutes));
            // Rebuilding the "HH.mm" text before parsing puts the result on the same float scale
            // as the from and to times.
            return float.Parse((total / 60).ToString("D2") + "." + (total % 60).ToString("D2"), CultureInfo.InvariantCulture);
        }

        async private void Bus_Update_Clicked(object sender, EventArgs e)
        {
            try
            {
                // When offline only an alert is shown, and the stored table and flag are left as
                // they are.
                if (INetworkStatus.IsConnected())
                {
                    act_indicator.IsVisible = true;
                    RemoteData remote = new RemoteData();
                    var buslist = await remote.GetData<Obus>(Constants.bus_url);

                    SqlDba database = new SqlDba();
                    // Any exception from dropping the table is swallowed, so the refresh still
                    // goes on to create the table and insert the fetched rows.
                    try { await database.DeleteTable<Obus>(); }
                    catch (Exception) { }

                    database.CreateTable<Obus>();
                    await database.InsertAllAsync<Obus>(buslist);
                    act_indicator.IsVisible = false;
                    // The constructor checks this key, so once it is set later visits load data
                    // instead of showing the caution.
                    Application.Current.Properties["bussyncstatus"] = 1;
                    caution.IsVisible = false;
                    // SetDefaults is not awaited, so this handler returns while the reload and
                    // picker cascade still run.
                    SetDefaults(); //set all default
                }
                else
                {
                    await DisplayAlert("Internet?", "Check your internet connection and try again!!", "Dismiss");
                }
            }
            catch (Exception j)
            {
                // The indicator is hidden here too because the success path hides it only after
                // the insert finishes.
                act_indicator.IsVisible = false;
                await DisplayAlert("Error:", "Something went wrong.. try again or report to us (B00)", "Dismiss");
            }
        }
        /// <summary>
        /// The page opened is the same whichever row was tapped, since the tapped item is not
        /// passed on; PushModalAsync is not awaited.
        /// </summary>
        private void Bus_CMS_Clicked(object sender, EventArgs e)
        {
            //Routes to complaint/feedback page
            Navigation.PushModalAsync(new NavigationPage(new CMSNewPage(CMScat.Category[2])));
        }
    }
}
