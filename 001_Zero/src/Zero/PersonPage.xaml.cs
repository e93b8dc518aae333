/*
 * Shows one Operson's details: the constructor loads the compiled XAML, then fills its labels from
 * that object's fields.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zero
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonPage : ContentPage
    {
        public PersonPage(Operson x)         
        {
            InitializeComponent();
            FacultyName.Text = x.Name;
            // Unlike Name, these fields are appended to each label's existing XAML text.
            FacultyRoom.Text += x.Officelocation;
            FacultyDept.Text += x.Dept;
            FacultyEmail.Text += x.Email;
            FacultyHours.Text += x.Officehours;
            FacultyMobile.Text += x.Mobile;
            FacultyTelephone.Text += x.Telephone;
            FacultyInfo.Text += x.Otherinfo;
        }
    }
}
