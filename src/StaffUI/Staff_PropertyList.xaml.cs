/*
 * Lists the properties assigned to the signed-in staff user and opens a tabbed information page
 * for the tapped one. The constructor starts the fetch without awaiting it, so the page appears at
 * once with the loader shown until data arrives.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Civic.CivicAPIs;
using Civic.CivicAPIs.DataObject;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_PropertyList : ContentPage
    {
        public Staff_PropertyList()
        {
            InitializeComponent();
            GetPropertyList();
        }

        /// <summary>
        /// Async void, so callers cannot await it; on a failure the catch hides the loader and the
        /// list stays empty.
        /// </summary>
        private async void GetPropertyList()
        {
            try
            {
                var _appAPI = new AppAPIHandler();
                loader.IsVisible = true;
                PropertyListInfo result = await _appAPI.GetPropertyListbyStaff(this, BaseAPIs._UserID);

                loader.IsVisible = false;
                // A null payload leaves the list's items source unchanged, but the loader is
                // already hidden.
                if (result.payload != null)
                {
                    propListView.ItemsSource = result.payload;
                }
            }
            catch (Exception)
            { loader.IsVisible = false; }
        }

        private void PropList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast works because the items source is set from the payload items above.
            PropertyListPayload obj = (PropertyListPayload)e.Item;

            Navigation.PushAsync(new Staff_PropertyInformation(obj));
        }
    }
}
