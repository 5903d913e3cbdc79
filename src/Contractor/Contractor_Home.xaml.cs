/*
 * Shows the signed-in contractor's work tasks, fetched for BaseAPIs._UserID each time the page
 * appears and sorted by status, then by assign date. Tapping a task or a quote row pushes the
 * matching detail page with the tapped item.
 */
using Civic.CivicAPIs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.Contractor
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
  
    public partial class Contractor_Home : ContentPage
    {
        AppAPIHandler appAPI = new AppAPIHandler();
        List<ReqList> payload = new List<ReqList>();
        public Contractor_Home()
        {
            InitializeComponent();


        }
      

 
        private async Task GetServiceReqList()
        {
            try
            {
                // The loader is hidden again on both success and exception, so it does not stay on
                // screen after a failed fetch.
                loader.IsVisible = true;
                ContractorObj workList = await appAPI.GetContractorWorkList(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                // When payload is null, the list keeps whatever items it showed before.
                if (workList.payload != null)
                {

                    //populate list with items
                    worktasklist.ItemsSource = workList.payload.OrderBy(s => s.WorkTaskStatus).ThenBy(s => s.ListAssignDate);
                }
            }
            catch (Exception exc) { loader.IsVisible = false; }

        }

        private void WorkTask_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ContreactorPayload selectedItem = (ContreactorPayload)e.Item;
            Navigation.PushAsync(new Contractor_WorkTask(selectedItem));
        }
        
        private void Quotes_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ServiceRequestQuoteDetail selectedItem = (ServiceRequestQuoteDetail)e.Item;
            Navigation.PushAsync(new Contractor_SerReqQuote(selectedItem));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so coming back from a detail page reloads and re-sorts the
            // list.
            await GetServiceReqList();
        }
    }
}
