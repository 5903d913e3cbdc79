/*
 * Shows one property's assets in a list, newest first, fetched once when the page is built. A
 * "New" toolbar button opens a page to add an asset for the same property, and tapping a row opens
 * that asset for editing.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.CivicAPIs;
namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_PropertyAsset : ContentPage
    {
        public Staff_PropertyAsset(string PropID)
        {
            InitializeComponent();
            _PropID = PropID;
            var toolbarItem = new ToolbarItem
            {
                Text = "New",
            };
            this.ToolbarItems.Add(toolbarItem);
            toolbarItem.Clicked += async (e, s) =>
            {
                await Navigation.PushAsync(new Staff_NewAssetEquip(PropID));
            };
            // The fetch is not awaited, so the page is returned at once and the list fills in when
            // the call completes.
            GetAssetListByPropID(_PropID);
        }
        private string _PropID = string.Empty;
        private async void GetAssetListByPropID(string propID)
        {
            try
            {
                var api = new AppAPIHandler();
                loader.IsVisible = true;
                AssetListObj result = await api.GetAssetDetailListbyPropertyID(this, propID);
                loader.IsVisible = false;
                // With no payload, the list keeps whatever items it already had.
                if (result.payload != null)
                {
                    AssetListView.ItemsSource = result.payload.OrderByDescending(s => s.createdOn);
                }
            }
            catch (Exception)
            {
                // Hides the loader on failure too, so it never stays spinning.
                loader.IsVisible = false;
            }
        }

        private async void propItem_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var asset = (AssetListInfo)e.Item;
            await Navigation.PushAsync(new Staff_EditAssetEquip(asset));
        }
    }
}
