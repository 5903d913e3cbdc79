/*
 * Shows a property's details by binding the given payload to the page, then shows or hides contact
 * sections depending on which contact strings are set. Tapping the call area dials the displayed
 * number through a platform service, or shows a toast when there is none.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.AppInterface;
using Civic.CivicAPIs;


namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_PropertyDetails : ContentPage
    {
        public Staff_PropertyDetails(CivicAPIs.PropertyListPayload obj)
        {
            // This must run before the element references below, which it sets up.
            InitializeComponent();
            this.BindingContext = obj;

            // Each visibility is changed only in one direction, so the other state keeps whatever
            // the XAML sets.
            if (!string.IsNullOrEmpty(obj.MobileNumber))
            {
                this.stack_contact.IsVisible = true;
            }

            if (string.IsNullOrEmpty(obj.MainatanceContact))
            {
                this.stk_MainCont.IsVisible = false;
            }

            if (string.IsNullOrEmpty(obj.OwnerContact))
            {
                this.stack_owner.IsVisible = false;
            }



            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            this.st_Call.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Reads the label text at tap time, so it dials whatever the label shows then.
                if(!string.IsNullOrEmpty(lbl_Call.Text) )
                {
                    DependencyService.Get<ICall>().callTo(lbl_Call.Text);
                }
                else
                {
                    DependencyService.Get<IToast>().Msg("No contact number found");
                }
            };
        }
    }
}
