/*
 * Loads one property's work tasks from the web API as the page is created and fills the list,
 * showing a loader while the request runs.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.CivicAPIs;
namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_PropertyWorkTask : ContentPage
    {
        /// <summary>
        /// The work tasks of one property, newest first.
        /// </summary>
        public Staff_PropertyWorkTask(string PropID)
        {
            InitializeComponent();
            // This call is not awaited, so the constructor returns at once and the list fills in
            // when the reply arrives.
            GetWorkTaskByPropID(PropID);
        }
        private async void GetWorkTaskByPropID(string propID)
        {
            try
            {
                loader.IsVisible = true;
                WorkTaskbyPropIDInfo result = await new AppAPIHandler().GetWorkTaskbyPropID(this, propID);
                loader.IsVisible = false;
                // A null payload leaves the list's items source as it was.
                if (result.payload != null)
                {
                    WorkTaskListView.ItemsSource = result.payload.OrderByDescending(s => s.CreatedOn);
                }
            }
            catch (Exception)
            {
                // Call has already shown the failure in an alert; this only hides the loader.
                loader.IsVisible = false;
            }
        }
    }
}
