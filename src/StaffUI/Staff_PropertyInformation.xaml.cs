/*
 * Shows one property as a tabbed page titled with its name; the details tab gets the whole
 * payload, while the work-task and asset tabs get only its ID.
 */
using Civic.CivicAPIs;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_PropertyInformation : Xamarin.Forms.TabbedPage
    {
        public Staff_PropertyInformation(PropertyListPayload obj)
        {
            InitializeComponent();

            this.Title = obj.PropName;
            this.Children.Add(new Staff_PropertyDetails(obj));
            this.Children.Add(new Staff_PropertyWorkTask(obj.propID));
            this.Children.Add(new Staff_PropertyAsset(obj.propID));
        }
    }
}
