/*
 * Shows a message record for review and lets the user queue it for sending, starting from either a
 * saved CMSDB row or an in-memory Ocms object. The constructor picks the path. A row already sent
 * fills the fields from its stored JSON and shows its sent time and server id. Any other input
 * ends up in initscreen, which fills the fields and resolves recipient addresses through
 * getcmsscopes. Send_Clicked either starts the uploader for an unsent saved row, or first inserts
 * a new row and then starts it; either way it passes one id or -1 and closes the modal.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Xamarin.Auth;
using Plugin.Connectivity;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;
using System.Linq;

using Plugin.Permissions.Abstractions;



namespace zero
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CMSNewReviewPage : ContentPage
    {
        Ocms co;
        CMSDB cmsDBo;
        public CMSNewReviewPage(Ocms cmsobject,CMSDB cmsdb)
        {
            InitializeComponent();
            // The saved row wins when both arguments are given; when both are null neither init
            // method runs and co stays null.
            if (cmsdb != null)
            {
                cmsDBo = cmsdb;
                initscreen_later();
            }
            else if(cmsobject!=null)
            {
                cmsDBo = null;
                co = cmsobject;
                initscreen();
            }
        }
        void initscreen_later()
        {
            // Sent rows skip the remote recipient lookup; the emails and fromemail labels are
            // reused to show the sent time and the reference number.
            if (cmsDBo.EmailSent )
            {
                note.IsVisible = false;
                msgnote1.Text = "Message sent on";
                emails.Text = cmsDBo.SentOn.ToString();
                msgnote2.Text = "Reference Number";
                fromemail.Text = cmsDBo.ServerId;
                co=Newtonsoft.Json.JsonConvert.DeserializeObject<Ocms>(cmsDBo.Ocms);
                category.Text = co.Category;
                subcategory.Text = co.SubCategory;
                subject.Text = co.Subject;
                message.Text = co.Message;
                List<ImageSource> attach = new List<ImageSource>();
                // Images become file sources and videos become thumbnails from the platform
                // service, with all images listed before all videos.
                foreach(string x in co.Images)
                {
                    attach.Add(ImageSource.FromFile(x));
                }
                foreach(string x in co.Videos)
                {
                    attach.Add(DependencyService.Get<IGenerateThumbnail>().GetThumbnail(x));
                }
                
                listview.ItemsSource = attach;
                return;
            }
            else
            {
                co = Newtonsoft.Json.JsonConvert.DeserializeObject<Ocms>(cmsDBo.Ocms);
                initscreen();
            }
        }
        /// <summary>
        /// Passes the row the page was opened with to the database delete and closes the page; any
        /// exception shows a generic alert instead.
        /// </summary>
        void deleteitem(object sender, EventArgs e)
        {
            try
            {
                var database = new SqlDba();
                database.DelteItem(cmsDBo);
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Something went wrong please try again", "Dismiss");
            }
        }
        /// <summary>
        /// Being async void, this runs until its first await and then returns, so the text fields
        /// appear at once while emails shows the placeholder until the lookup finishes.
        /// </summary>
        async void initscreen()
        {
            category.Text = co.Category;
            subcategory.Text = co.SubCategory;
            subject.Text = co.Subject;
            message.Text = co.Message;
            emails.Text = "getting details....";
            

            // A failed lookup returns null, which leaves the emails label empty after the warning.
            emails.Text = await getcmsscopes(co.Scopes, co.Version);
            fromemail.Text = co.Email;
            List<ImageSource> attach = new List<ImageSource>();

            foreach (string x in co.Images)
            {
                attach.Add(ImageSource.FromFile(x));
            }
            foreach (string x in co.Videos)
            {
                attach.Add(DependencyService.Get<IGenerateThumbnail>().GetThumbnail(x));
            }

            listview.ItemsSource = attach;
        }

        /// <summary>
        /// A remote entry matches when its version equals the given version and each of Dcat, Mcat
        /// and Scat equals this message's index or "999". Dcat is checked against the index i of
        /// each true flag in cmsscopes. Mcat is the position of co.Category in CMScat.Category, and
        /// Scat is the position of co.SubCategory in that category's list. A "none" category or
        /// subcategory accepts only "999" at that level. Example: flags [false, true] and a
        /// category at position 2 select entries with Dcat "1" or "999" and Mcat "2" or "999".
        /// </summary>
        async Task<string> getcmsscopes(List<bool> cmsscopes,string version)
        {
            try
            {
                var remote = new RemoteData();
                var recipients = await remote.GetData<cmsemailids>(Constants.cmsemailids_url);
                var t = "";
                if(co.Category!="none")
                {
                    if (co.SubCategory != "none")
                    {
                        for (int i = 0; i < cmsscopes.Count; i++)
                        {
                            if (cmsscopes[i] == true)
                            {
                                foreach (string c in recipients.Where(x => x.version == version
                                 && (x.Dcat == i.ToString() || x.Dcat == "999")
                                  && (x.Mcat == CMScat.Category.IndexOf(co.Category).ToString() || x.Mcat == "999")
                                   && (x.Scat == CMScat.SubCategory[co.Category].IndexOf(co.SubCategory).ToString() || x.Scat == "999")).Select(x => x.email))
                                {
                                    // Each address is prefixed with ", "; the leading one and the
                                    // repeats of an address matched by several scopes are dropped on
                                    // return.
                                    t = t + ", " + c;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < cmsscopes.Count; i++)
                        {
                            if (cmsscopes[i] == true)
                            {
                                foreach (string c in recipients.Where(x => x.version == version
                                 && (x.Dcat == i.ToString() || x.Dcat == "999")
                                  && (x.Mcat == CMScat.Category.IndexOf(co.Category).ToString() || x.Mcat == "999")
                                   && (x.Scat == "999")).Select(x => x.email))
                                {
                                    t = t + ", " + c;
                                }
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < cmsscopes.Count; i++)
                    {
                        if (cmsscopes[i] == true)
                        {
                            foreach (string c in recipients.Where(x => x.version == version
                             && (x.Dcat == i.ToString() || x.Dcat == "999")
                              && (x.Mcat == "999")
                               && (x.Scat == "999")).Select(x => x.email))
                            {
                                t = t + ", " + c;
                            }
                        }
                    }
                }

                // Example: t = ", a, b, a" splits into a, b, a, Distinct keeps a, b, and the
                // result is "a, b"; with no matches the result is an empty string.
                return string.Join(", ", t.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).Distinct());
            }
            catch (Exception)
            {
                await DisplayAlert("Warning", "Something went wrong in fetching email address", "proceed");
            }
            // Reached only after an exception in the lookup.
            return null;
        }

        /// <summary>
        /// Queues the message and closes the page. The confirm dialog decides whether the uploader
        /// gets this row's id or -1 for all pending messages.
        /// </summary>
        async void Send_Clicked(object sender, EventArgs e)
        {
            try
            {
                if(cmsDBo!=null)
                {
                    if (!cmsDBo.EmailSent)
                    {
                        // DisplayAlert returns true for the first button, "Send One".
                        if (await DisplayAlert("Confirm", "You want us to send this message only or send all pending messages!", "Send One", "Send all"))
                        {
                            DependencyService.Get<ICMSUploader>().Start(cmsDBo.ID);
                        }
                        else
                        {
                            DependencyService.Get<ICMSUploader>().Start(-1);
                        }
                        // For a saved row already marked sent, none of this runs and the page
                        // stays open.
                        await Navigation.PopModalAsync();
                    }
                }
                else if(cmsDBo==null)
                {
                    // The timestamp is set on co before serializing, so the stored JSON and the
                    // CreatedOn column carry the same value.
                    co.CreatedOn = DateTime.Now;
                    CMSDB cmsD = new CMSDB();
                    cmsD.Ocms = Newtonsoft.Json.JsonConvert.SerializeObject(co);
                    cmsD.CreatedOn = co.CreatedOn;
                    // A message with no images and no videos is marked uploaded from the start.
                    if(co.Images.Count==0 &&co.Videos.Count==0)
                    {
                        cmsD.uploaded = true;
                    }
                    var dba = new SqlDba();
                    try {
                        // Exceptions from table creation are swallowed, so the insert below runs
                        // either way.
                        dba.CreateTable<CMSDB>();
                    } catch (Exception ex)
                    { }
                    // Insert sets the new row's id, which is passed to the uploader as the
                    // single-message id; -1 asks it to process every pending message.
                    dba.Insert(cmsD);
                    if (await DisplayAlert("Confirm", "You want us to send this message only or send all pending messages!", "Send One", "Send all"))
                    {
                        DependencyService.Get<ICMSUploader>().Start(cmsD.ID);
                    }
                    else
                    {
                        DependencyService.Get<ICMSUploader>().Start(-1);
                    }
                    await Navigation.PopModalAsync();
                }
                
            }
            catch (Exception ex)
            {
                // Logs the exception message to the console before showing the generic alert.
                Console.WriteLine("t01q " + ex.Message);
                await DisplayAlert("Error", "Something went wrong please try again", "Dismiss");
            }
        }
    }
}
