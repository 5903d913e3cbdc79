/*
 * Lists the current user's assets, newest first, fetching them from the API each time the page
 * appears. Tapping a row opens its edit page, and the toolbar add icon opens an empty new-asset
 * page. The loader stays up during the fetch and is hidden whether the call succeeds or throws.
 */
using System;
using Civic.CivicAPIs;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_AssetEquipList : ContentPage
    {
        public Staff_AssetEquipList()
        {
            InitializeComponent();

            ToolbarItem btnAdd = new ToolbarItem()
            {
                Icon = "img_Add.png"
            };

            this.ToolbarItems.Add(btnAdd);

            btnAdd.Clicked += async (e, s) =>
            {
                await Navigation.PushAsync(new Staff_NewAssetEquip(string.Empty));
            };
        }

        /// <summary>
        /// Being async void, it can be started from OnAppearing without awaiting, so it catches its
        /// own exceptions.
        /// </summary>
        private async void GetAssetEquipList()
        {
            try
            {
                AppAPIHandler Handler = new AppAPIHandler();
                loader.IsVisible = true;
                var assetList =  await Handler.GetAssetList(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                // Only StatusCode 0 replaces the ItemsSource; any other code keeps the previous
                // list.
                if (assetList.StatusCode == 0)
                {
                    proplistview.ItemsSource = from x in assetList.payload
                                               orderby x.createdOn descending
                                               select x;
                }
            }
            catch (Exception)
            {
                loader.IsVisible = false;
            }
        }

        private async void propItem_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listItem = e.Item as AssetListInfo;

            await Navigation.PushAsync(new Staff_EditAssetEquip(listItem));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Refetching on every appearance lets changes made on pushed pages show after
            // navigating back.
            GetAssetEquipList();
        }
    }
}
