/*
 * Each time the page appears, it fetches the current user's property service requests, shows a
 * loader while waiting, and lists them newest first; tapping one opens its details page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Linq;
using Civic.CivicAPIs;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_HomePropServiceReq : ContentPage
    {
        public Staff_HomePropServiceReq()
        {
            InitializeComponent();
        }

        async Task GetPropertyServiceRequest()
        {
            AppAPIHandler handler = new AppAPIHandler();
            loader.IsVisible = true;
            ServiceReqList res =await handler.GetPropSerReq(this,BaseAPIs._UserID);
            loader.IsVisible = false;
            // On a null payload the list keeps whatever ItemsSource it already had.
            if(res.payload != null)
            {
                PropSerListView.ItemsSource = res.payload.OrderByDescending(s => s.DateRequested);
            }
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast assumes every item in the list is a ReqList.
            var item = (ReqList)e.Item;
            await Navigation.PushAsync(new Staff_PropertyWorkTaskDetails(item));

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so coming back from a details page reloads the list.
            // It is not awaited, so OnAppearing returns before loading finishes.
            GetPropertyServiceRequest();
        }
    }
}
