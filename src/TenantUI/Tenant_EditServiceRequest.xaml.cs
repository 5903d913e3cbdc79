/*
 * Shows one service request on a tabbed page where the tenant can change its timing flexibility,
 * open its update history and view its uploaded images. The constructor binds the request, wires
 * the toolbar and buttons, and preselects the flexibility picker. Each time the page appears, it
 * reloads the history and then the images for the id kept in servreqID. Save writes a single
 * option-set field back to the request record, showing the loader while the call runs.
 */
using Civic.AppInterface;
using Civic.CivicAPIs;
using Civic.CivicUI;
using Civic.Control;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.TenantUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tenant_EditServiceRequest : TabbedPage
    {
        AppAPIHandler appAPI = new AppAPIHandler();
        /// <summary>
        /// Set from the request in the constructor and read on every appearance to reload history
        /// and images.
        /// </summary>
        string servreqID = string.Empty;
        public Tenant_EditServiceRequest(ReqList list, bool IsCompleted)
        {
            InitializeComponent();
            servreqID = list.ID;
            // A completed request shows the rating area, hides the image upload button and locks
            // the flexibility picker.
            stack_rating.IsVisible = IsCompleted;
            btn_img.IsVisible = !IsCompleted;
            pkr_flex.IsEnabled = !IsCompleted;

            var btn_update = new ToolbarItem();
            btn_update.Icon = "ic_comments";

            ToolbarItems.Add(btn_update);
            btn_update.Clicked += async (e, s) =>
            {
                await Navigation.PushAsync(new Tenant_UpdateServiceRequest(list));
            };
            BindingContext = list;
            PkrUrgencyandReqList pkr = new PkrUrgencyandReqList();
            pkr_flex.ItemsSource = pkr.flxValue;
            // Save appears only while the selection differs from list.flexValue, so picking the
            // original value again hides it.
            pkr_flex.SelectedIndexChanged += (e, s) => 
            {
                if (list.flexValue != pkr_flex.SelectedItem.ToString())
                {
                    btn_Save.IsVisible = true;
                }
                else
                {
                    btn_Save.IsVisible = false;
                }
            };
            btn_img.Clicked += async (e, s) => 
            {
                await Navigation.PushAsync(new Tenant_UploadImage(list.ID, "ixnonex_building_service_request", "*AfterTaskImage*"));
            };
            // Maps the stored flexibility code to picker index 0 to 3. Any other code leaves the
            // picker unselected. Because the handler above is already attached, setting
            // SelectedIndex here also runs the Save visibility check.
            try
            {
                if (list.TimeFlexibility == 810120000)
                {
                    pkr_flex.SelectedIndex = 0;
                }
                else if (list.TimeFlexibility == 810120001)
                {
                    pkr_flex.SelectedIndex = 1;
                }
                else if (list.TimeFlexibility == 810120002)
                {
                    pkr_flex.SelectedIndex = 2;
                }
                else if (list.TimeFlexibility == 810120003)
                {
                    pkr_flex.SelectedIndex = 3;
                }
            }
            catch (Exception) { }
            btn_Save.Clicked += async (e, s) =>
            {
                try
                {
                    // Disabling stops repeat submits while the call runs. The button is re-enabled
                    // only on a nonzero status or an exception, so after a successful save it
                    // stays disabled.
                    btn_Save.IsEnabled = false;
                    CRM_Entities entity = new CRM_Entities();
                    CRMReference reference = new CRMReference();
                    reference.id = BaseAPIs._UserID;
                    reference.RelatedEntityName = "contact";

                    entity.RecordId = Guid.Parse(list.ID);
                    entity.EntityLogicalName = "ixnonex_building_service_request";
                    entity.createdby = BaseAPIs._UserID;
                    entity.UserType = "contact";
                    // The picker's selected position also indexes pkr.flxKey, so index 2 sends
                    // flxKey[2] as the option-set value.
                    entity.fields = new Dictionary<string, CRMField>()
                    {
                        {"ixnonex_timing_flexibility", new CRMField(pkr.flxKey[pkr_flex.SelectedIndex],nameof(CRMField.baseType.OptionSet)) }
                    };

                    loader.IsVisible = true;
                    var result = await appAPI.UpdateServiceReq(this, entity);
                    // A StatusCode of 0 counts as success and shows a toast. Any other value only
                    // re-enables Save.
                    if (result.StatusCode != 0)
                    {
                        btn_Save.IsEnabled = true;
                    }
                    else
                    {
                        DependencyService.Get<IToast>().Msg("Timing flexibility updated");
                        
                    }
                    loader.IsVisible = false;
                }
                catch (Exception) 
                {
                    loader.IsVisible = false;
                    btn_Save.IsEnabled = true;
                }
            };
        }
        /// <summary>
        /// Fetches the update entries for the request and lists them newest UpdateDateTime first. A
        /// null payload leaves the current list unchanged.
        /// </summary>
        async Task GetUpdatedList(string id)
        {
            loader.IsVisible = true;
            UpdateServiceReq list = await appAPI.GetPropSerReqList(this, Guid.Parse(id));
            loader.IsVisible = false;
            if (list.payload != null)
            {
                UpdatedListView.ItemsSource = list.payload.OrderByDescending(s => s.UpdateDateTime);
            }
        }
        private void OnRatingChanged(object sender, float e)
        {
            customRatingBar.Rating = e;
        }
        async Task GetUploadedImgData(string id) 
        {
            List<PictureData> pictures = new List<PictureData>();
            AnimationLoader.IsVisible = true;
            NodeImageList list = await appAPI.GetNodeImage(this, id);
            AnimationLoader.IsVisible = false;
            if (list.payload != null)
            {
                // Reserves 100 units of height per image, so three images request 300.
                stack_img.HeightRequest = list.payload.Count * 100;
                stack_img.IsVisible = true;
                int count = 0;
                foreach (var item in list.payload)
                {
                    // Each item's filename field is decoded from base64 into the image bytes. The
                    // pictures are named by position as "0", "1", "2" and so on.
                    var stringtoByte = Convert.FromBase64String(item.filename);
                    pictures.Add(new PictureData()
                    {
                        Name = (count++).ToString(),
                        ImageBytes = stringtoByte
                    });
                }
                imglist.FlowItemsSource = pictures;
            }
        }
        void UpdateList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Payload update = (Payload)e.Item;
            // The tapped item is cast to Payload, so the list's items must be the update entries
            // set in GetUpdatedList.
            Navigation.PushAsync(new Tenant_UpdateDetails(update));
        }
        async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PictureData picture = (PictureData)e.Item;
            // Shows the tapped picture in an animated popup viewer.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ImageViewer(picture), true);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            initOnAppearing();
        }
        /// <summary>
        /// Loads the history first and the images second, each with its own loader indicator.
        /// </summary>
        async Task initOnAppearing() 
        {
            await GetUpdatedList(servreqID);
            await GetUploadedImgData(servreqID);
        }
    }
}
