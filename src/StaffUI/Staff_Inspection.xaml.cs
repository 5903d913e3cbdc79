/*
 * Shows the inspection items of one work task, sorted by OrderItem, and opens a details page for a
 * tapped item. Each time the page appears it fetches the list for the stored task id. A tap passes
 * the sorted list and the item's position in it onward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.CivicAPIs;
using System.Threading.Tasks;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_Inspection : ContentPage
    {
        private AppAPIHandler appAPI = new AppAPIHandler();
        Civic.CivicAPIs.InspectionObj inspections = new CivicAPIs.InspectionObj();
        string _WorkTaskId = string.Empty;
        IEnumerable<Civic.CivicAPIs.InspectionInfo> listItm;

        public Staff_Inspection(string WorkTaskId)
        {
            InitializeComponent();
            _WorkTaskId = WorkTaskId;
		}

        async Task GetInspectionList(string workTaskId)
        {
            loader.IsVisible = true;
            inspections = await appAPI.GetInspectionList(this, workTaskId);
            loader.IsVisible = false;
            // When payload is null, the list view and listItm keep whatever they held before.
            if (inspections.payload != null)
            {
                listItm = inspections.payload.OrderBy(s => s.OrderItem);
                InspectionListView.ItemsSource = listItm;
                // Positions follow the sorted order: items with OrderItem 3, 1, 2 get IndexofList
                // 2, 0, 1.
                var i = 0;
                foreach (var data in listItm)
                {
                    data.IndexofList = i++;
                }
            }
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            Civic.CivicAPIs.InspectionInfo obj = (Civic.CivicAPIs.InspectionInfo)e.Item;
            Navigation.PushAsync(new Staff_InspectionDetails(listItm.ToList(), obj.IndexofList, this.inspections.payload.Count, _WorkTaskId));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_WorkTaskId != null)
            {
                // Runs on every appearance, so coming back from the details page reloads the list.
                GetInspectionList(_WorkTaskId);
            }
        }
    }
}
