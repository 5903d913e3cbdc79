/*
 * Loads the user's service requests from the API and lists only those whose status equals one
 * fixed code. The load runs each time the page appears and on pull-to-refresh, with a loader shown
 * around the API call. A null payload shows an alert instead of changing the list.
 */
using Civic.CivicAPIs;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.TenantUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tenant_UpdateServiceRequestList : ContentPage
    {
        /// <summary>
        /// One API client serves every list load on this page.
        /// </summary>
        AppAPIHandler appAPI = new AppAPIHandler();
        public Tenant_UpdateServiceRequestList()
        {
            InitializeComponent();
            ItemsListView.RefreshCommand = new Command(() => //pulling to refresh
            {
                ItemsListView.IsRefreshing = true;
                GetServiceReqList();
                ItemsListView.IsRefreshing = false;
            });
        }
       

        private async void GetServiceReqList()
        {//Get the list of service request from API
            try
            {
                loader.IsVisible = true;
                // The page itself is passed along with the static user ID.
                var reqListData = await appAPI.ServiceRequestList(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                if (reqListData.payload != null)
                {
                    // An empty filtered result gives an empty list, not the alert.
                    ItemsListView.ItemsSource = reqListData.payload.Where(s => s.ServiceStatus == 810120000);
                }
                else
                {
                    await DisplayAlert("", "No service request found", "OK");
                }
            }
            catch(Exception ex)
            {
                // Hides the loader when the call throws, so it is not left visible.
                loader.IsVisible = false;
            }
        }
        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {//On Item tap function
            var res = e.Item as ReqList;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on each appearance, so returning to the page refreshes the list.
            GetServiceReqList();
        }
    }
}
