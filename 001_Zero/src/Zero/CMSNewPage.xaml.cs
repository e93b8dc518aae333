/*
 * A Xamarin.Forms page for composing a report: the user picks a category and subcategory, types a
 * subject and message, sets scope switches and attaches images or videos from storage. Attachments
 * go into visuallist, which is bound to the list view, and each one gets the current value of
 * count as its id. cmsobject is filled only when Review_Clicked passes validation, and is then
 * handed to CMSNewReviewPage. The constructor enables the scope switches from the stored user type
 * before the user can interact.
 */
using System;
using System.Net.Http;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json;


namespace zero
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CMSNewPage : ContentPage
    {
        /// <summary>
        /// Created once per page, so each review press rebuilds its collections but reuses the same
        /// instance.
        /// </summary>
        Ocms cmsobject;
        /// <summary>
        /// Next attachment id; it only grows and is never decremented on removal, so ids stay
        /// unique but are not contiguous.
        /// </summary>
        int count;
        /// <summary>
        /// Bound to file_list_view in the constructor, so adding or removing here updates the UI
        /// directly.
        /// </summary>
        ObservableCollection<visuals> visuallist;
        public CMSNewPage(string cat)
        {
            InitializeComponent();
            cmsobject = new Ocms();                 //object to be sent to server
            visuallist = new ObservableCollection<visuals>();
            file_list_view.ItemsSource = visuallist;   //attach list view with all images/videos
            init_switch();
            // Items must be assigned before SelectedIndex is set below, otherwise there is nothing
            // to select.
            cms_main_category.ItemsSource = CMScat.Category;
            if(cat!=null)
            {
                // Setting the index fires cms_main_category_SelectedIndexChanged, which fills the
                // subcategory picker; a name not in the list gives IndexOf -1, which leaves the
                // picker unselected.
                cms_main_category.SelectedIndex = CMScat.Category.IndexOf(cat);
            }
        }

        void cms_main_category_SelectedIndexChanged(Object sender, EventArgs e)
        {
            Picker p = (Picker)sender;
            // The subcategory list is looked up by the selected category's name, e.g. index 2 maps
            // to Category[2], whose entry in SubCategory becomes the second picker's items.
            cms_sub_category.ItemsSource = CMScat.SubCategory[CMScat.Category[p.SelectedIndex]];
        }

        void init_switch()
        {
            // Only the value "user" enables all six scope switches; a missing key, any other value
            // or a non-string value (which "as" turns into null) enables student_rep alone and
            // leaves the rest as declared in XAML.
            if (Application.Current.Properties.ContainsKey("user_type") )
            {
                    string s = Application.Current.Properties["user_type"] as String ;
                    if (s == "user")             //allow all scopes
                    {
                        student_rep.IsEnabled   = true;
                        staff_rep.IsEnabled     = true; 
                        hostel_rep.IsEnabled    = true;
                        faculty_rep.IsEnabled   = true;
                        warden_rep.IsEnabled    = true;
                        students_all.IsEnabled  = true;
                    }
                    else if (s == "guest")       //allow student_only
                    {
                        student_rep.IsEnabled = true;
                    }
                    else                        //default allow student_only
                    {
                        student_rep.IsEnabled = true;
                    }
            }
            else                                //default allow student_only
            {
                student_rep.IsEnabled = true;
            }
        }

        async void Take_pic_Clicked(System.Object sender, System.EventArgs e)
        {
                await DisplayAlert("Disabled", "Disabled during initial stage.. will be activated soon. Use Add Pic instead.", "Dismiss");
        }

        async void Take_vid_Clicked(System.Object sender, System.EventArgs e)
        {
            await DisplayAlert("Disabled", "Disabled during initial stage.. will be activated soon. Use Add Vid instead.", "Dismiss");
        }

        async void Add_pic_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                //check for permission
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // If the request result lacks a Storage entry, status keeps the value from the
                // check above.
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }

                //if have permission get media and add it to the list
                if (status == PermissionStatus.Granted)
                {
                    // The path string is stored both as the file path and, through ImageSource's
                    // implicit string conversion, as the preview shown in the list.
                    IMediaPicker _camera = DependencyService.Get<IMediaPicker>();
                    string image = await _camera.GetImagePathAsync();

                    visuallist.Add(new visuals
                    {
                        type = "image",
                        image = image,
                        imagesource = image,
                        id = count
                    });
                    count++;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Storage Permission Denied", "Can not continue, try again.", "OK");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Oops", "Something went wrong.. try again or report to us", "Dismiss");
            }
        }


        async void Add_vid_Clicked(System.Object sender, System.EventArgs e)
        {
            
            try
            {
                //check for permission
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }

                //if have permission get media and add it to the list
                if (status == PermissionStatus.Granted)
                {
                    IMediaPicker _camera = DependencyService.Get<IMediaPicker>();

                    string video = await _camera.GetVideoPathAsync();
                    // Videos need a generated thumbnail because the path itself cannot be shown as
                    // an image.
                    ImageSource thumb = DependencyService.Get<IGenerateThumbnail>().GetThumbnail(video);
                    visuallist.Add(new visuals
                    {
                        imagesource = thumb,
                        video = video,
                        type = "video",
                        id = count
                    });
                    count++;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Storage Permission Denied", "Can not continue, try again.", "OK");
                }
            }
            catch(Exception)
            {
                await DisplayAlert("Oops", "Something went wrong.. try again or report to us", "Dismiss");
            }

        }

        /// <summary>
        /// Wraps the same thumbnail service Add_vid_Clicked calls inline.
        /// </summary>
        ImageSource MakeThumb(string filepath)
        {
            return DependencyService.Get<IGenerateThumbnail>().GetThumbnail(filepath);
        }



        void Review_Clicked(System.Object sender, System.EventArgs e)
        {
            if ((!string.IsNullOrWhiteSpace(subject.Text))&&(!string.IsNullOrWhiteSpace(message.Text)))
            {
                //Create list of iamges and videos
                cmsobject.image_uploadids = new Dictionary<string, string>(); //initialize all IDs to nulls
                cmsobject.video_uploadids = new Dictionary<string, string>();

                cmsobject.Images = new List<string>();
                cmsobject.Videos = new List<string>();

                foreach (var v in visuallist)
                {
                    if (v.type == "image")
                    {
                        cmsobject.Images.Add(v.image);
                        // Keyed by path, so the same file attached twice appears twice in Images
                        // but only once here.
                        cmsobject.image_uploadids[v.image] = null;
                    }
                    if(v.type == "video")
                    {
                        cmsobject.Videos.Add(v.video);
                        cmsobject.video_uploadids[v.video] = null; 
                    }
                }

                //update rest of cmobject
                //update category
                if(cms_main_category.SelectedIndex > -1)
                {
                    cmsobject.Category = CMScat.Category[cms_main_category.SelectedIndex];
                    if(cms_sub_category.SelectedIndex > -1)
                    {
                        cmsobject.SubCategory = CMScat.SubCategory[CMScat.Category[cms_main_category.SelectedIndex]][cms_sub_category.SelectedIndex];
                    }else
                    {
                        cmsobject.SubCategory = "none";
                    }
                }
                else
                {
                    cmsobject.Category = "none";
                    cmsobject.SubCategory = "none";
                }

                //update subject and message
                cmsobject.Subject = subject.Text;
                cmsobject.Message = message.Text;

                //update version - WHICH VERSION OF STUDENT APP IS BEING USED TO REPORT
                cmsobject.Version = Constants.cms_version;

                //update scopes from the switches:
                cmsobject.Scopes = new List<bool>();
                // Order is fixed at six entries, index 0 student_rep through index 5 students_all,
                // so the receiver reads scopes by position.
                cmsobject.Scopes.Add(student_rep.IsToggled);
                cmsobject.Scopes.Add(staff_rep.IsToggled);
                cmsobject.Scopes.Add(hostel_rep.IsToggled);
                cmsobject.Scopes.Add(faculty_rep.IsToggled);
                cmsobject.Scopes.Add(warden_rep.IsToggled);
                cmsobject.Scopes.Add(students_all.IsToggled);

                //Update Email information(Additional in new version)
                try
                {
                    // A missing "user_info" key throws from the indexer and a null or malformed
                    // string fails in deserialization; each case falls back to "none".
                    User temp = JsonConvert.DeserializeObject<User>(Application.Current.Properties["user_info"] as string);
                    cmsobject.Email = temp.Email;
                }
                catch (Exception)
                {
                    cmsobject.Email = "none";
                    System.Console.WriteLine("t0 : user detail access error");
                }

                //Get other details
                try
                {
                    // A missing native implementation yields null, making this call throw and fall
                    // back to "none".
                    cmsobject.FcmToken = DependencyService.Get<INativeData>().GetFCMToken();
                }
                catch (Exception)
                {
                    cmsobject.FcmToken = "none";
                }

                // Not awaited; the shared cmsobject instance is passed, so the review page sees
                // the same object this page fills.
                Navigation.PushAsync(new CMSNewReviewPage(cmsobject, null));
            }
            else
            {
                DisplayAlert("Error", "Subject or Message is empty please provide text", "Dismiss");
            }
            
        }

        void file_list_view_ItemSelected(System.Object sender, System.EventArgs e)
        {
            // The sender is a button inside a list row whose CommandParameter carries that row's
            // item, and Remove matches it by reference.
            visuals temp = (visuals)((Button)sender).CommandParameter; //uses command paramter
            visuallist.Remove(temp);
        }
    }
}
