/*
 * Shows the signed-in staff member's work tasks and opens detail or quote pages when items are
 * tapped. Each time the page appears it reloads the list from the API, showing a loader while the
 * request runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Civic.CivicAPIs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_HomeWorktask : ContentPage
    {
        private AppAPIHandler appAPI = new AppAPIHandler();
        
        public Staff_HomeWorktask()
        {
            InitializeComponent();
        }

        private async Task GetWorkTaskList()
        {
            loader1.IsVisible = true;
            StaffWorkTaskResponse response = await appAPI.GetWorkTaskStaff(this, BaseAPIs._UserID);

            loader1.IsVisible = false;
            // A null payload leaves the list as it was.
            if (response.payload != null)
            {
                // Newest start date first.
                WorkTaskListView.ItemsSource = response.payload.OrderByDescending(s => s.StartDate);
            }
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Cast assumes every list item is a StaffUserTask.
            StaffUserTask worktasks = (StaffUserTask)e.Item;
            // Send User to User Work Task
            await Navigation.PushAsync(new Staff_OpenWorkTask(worktasks));

        }

        /// <summary>
        /// The tapped item is not used.
        /// </summary>
        private async void Quote_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Send User to User Quote
            await Navigation.PushAsync(new Staff_RequestedQuotes());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so the page shows before the data arrives; returning from a pushed page
            // reloads the list.
            GetWorkTaskList();
        }
    }
}
