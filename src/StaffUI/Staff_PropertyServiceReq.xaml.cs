/*
 * Lets a staff user file a property service request and then attach images to it. On construction
 * the page starts loading the staff member's properties and then their contact id, without waiting
 * for either. Choosing a property loads its features into a second picker. Submit checks the
 * inputs, builds a CRM entity from the pickers and text fields, and stores the response in res.
 * The stored EntityId then drives the Upload button and the image reload each time the page
 * appears again.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Civic.AppInterface;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using Civic.CivicAPIs;
using Xamarin.Forms;
using Lottie.Forms;
using Civic.CivicComponents;
using DLToolkit.Forms.Controls;
using Rg.Plugins.Popup.Services;
using Civic.CivicUI;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_PropertyServiceReq : ContentPage
    {

        /// <summary>
        /// Each picker's items are added in the same order as the payload they come from, so a
        /// selected index maps straight to a payload entry.
        /// </summary>
        AppAPIHandler appAPI = new AppAPIHandler();
        PropertyList prop = new PropertyList();
        List<Optionsetlist> UrgencyList = new List<Optionsetlist>();

        /// <summary>
        /// Holds the latest submit result. Its EntityId tells the Upload button and OnAppearing
        /// whether a request exists to attach or show images for.
        /// </summary>
        SubmitResponse res = new SubmitResponse();
        /// <summary>
        /// Matches pkr_propfeature shifted by one, because that picker's first item is the
        /// "&lt;Blank&gt;" entry.
        /// </summary>
        PropfeatureObj propfeatList = new PropfeatureObj();
        /// <summary>
        /// Matches pkr_prop index for index.
        /// </summary>
        PropertyListInfo propList = new PropertyListInfo();
        string ContactID = string.Empty;
        public Staff_PropertyServiceReq()
        {
            InitializeComponent();

            // flxKey on this instance is indexed by pkr_flex.SelectedIndex at submit time, so its
            // order must match the items the flexibility picker shows.
            PkrUrgencyandReqList pkrUrgencyandReq = new PkrUrgencyandReqList();
            BindingContext = new PkrUrgencyandReqList();
            // Not awaited, so the page shows at once while the property list and contact id load
            // in the background.
            GetPropertyList();
            btn_Done.Clicked += async (e, s) =>
            {
                await Navigation.PopAsync();
            };

            btn_Upload.Clicked += async (e, s) =>
            {
                // Upload only acts once a submit response has set EntityId, so images always
                // attach to a request that was created.
                if (res.EntityId != null)
                {
                    await Navigation.PushAsync(new Staff_UploadImage(res.EntityId, "ixnonex_building_service_request", "*AfterTaskImage*"));
                }
            };

            btn_Submit.Clicked += async (sender, e) =>
            {
                try
                {
                    // Checks run in order: title, then flexibility, then description. The first
                    // one that fails shows a toast and stops. Property and feature are optional.
                    if (string.IsNullOrWhiteSpace(txt_ReqTitle.Text))
                    {
                        DependencyService.Get<IToast>().Msg("Please enter title");
                        return;
                    }

                    else if (pkr_flex.SelectedIndex < 0)
                    {
                        DependencyService.Get<IToast>().Msg("Please select Service Flexibility");
                        return;
                    }
                    else if (string.IsNullOrWhiteSpace(txt_desc.Text))
                    {
                        DependencyService.Get<IToast>().Msg("Please fill service description");
                        return;
                    }
                    else
                    {
                        // Disabled before the first await so a second tap cannot send a duplicate
                        // request while this one is in flight. Every failure path turns it back
                        // on.
                        btn_Submit.IsEnabled = false;
                        CRM_Entities Entity = new CRM_Entities();
                        CRMReference CRMRefProperty = new CRMReference();

                        CRMReference CRMRefContact = new CRMReference();
                        CRMReference CRMRefPropFeature = new CRMReference();
                        CRMReference CRMRefpropResponsibility = new CRMReference();

                        Entity.fields = new Dictionary<string, CRMField>();
                        // ContactID is filled asynchronously by GetContactbyUserID. If that lookup
                        // failed or has not finished, it is still empty and is fetched again here;
                        // without one the submit stops with a message.
                        if (string.IsNullOrEmpty(ContactID))
                            await GetContactbyUserID();
                        if (string.IsNullOrEmpty(ContactID))
                        {
                            btn_Submit.IsEnabled = true;
                            await DisplayAlert("Error", "Something went wrong. Try again", "OK");
                            return;
                        }
                        // Guid.Parse throws on a malformed id, and the outer catch then re-enables
                        // the button.
                        CRMRefContact.id = Guid.Parse(ContactID);
                        CRMRefContact.RelatedEntityName = "contact";
                        Entity.fields.Add("ixnonex_requesting_contact", new CRMField(null, "Guid", CRMRefContact));

                        if (pkr_prop.SelectedIndex >= 0)
                        {
                            // pkr_prop items were added in payload order, so the selected index
                            // reads the matching propID.
                            CRMRefProperty.id = Guid.Parse(propList.payload[pkr_prop.SelectedIndex].propID);
                            CRMRefProperty.RelatedEntityName = "dynamicproperty";
                            Entity.fields.Add("ixnonex_building", new CRMField(null, "Guid", CRMRefProperty));
                        }

                        // Index 0 is the "<Blank>" placeholder, meaning no feature, so only a
                        // later index adds the field. For example, SelectedIndex 2 reads
                        // payload[1].
                        if (pkr_propfeature.SelectedIndex > 0)
                        {
                            CRMRefPropFeature.id = Guid.Parse(propfeatList.payload[pkr_propfeature.SelectedIndex - 1].PropfeatureID);
                            CRMRefPropFeature.RelatedEntityName = "ixnonex_profile_property_characteristic";
                            Entity.fields.Add("ixnonex_property_feature", new CRMField(null, "Guid", CRMRefPropFeature));
                        }
                        Entity.EntityLogicalName = "ixnonex_building_service_request";
                        // The request is recorded as created by the signed-in user, typed as a
                        // system user rather than a contact.
                        Entity.createdby = BaseAPIs._UserID;
                        Entity.UserType = "systemuser";
                        Entity.fields.Add("ixnonex_name", new CRMField(txt_ReqTitle.Text, "String", null));
                        // Uses the device's local time at the moment of submit.
                        Entity.fields.Add("ixnonex_date_requested", new CRMField(DateTime.Now, "DateTime", null));
                        Entity.fields.Add("ixnonex_timing_flexibility", new CRMField(pkrUrgencyandReq.flxKey[pkr_flex.SelectedIndex], "OptionSet", null));
                        Entity.fields.Add("ixnonex_requestdetails", new CRMField(txt_desc.Text, "String", null));
                        loader.IsVisible = true;
                        res = await appAPI.NewServiceReq(this, Entity);
                        loader.IsVisible = false;
                        // Only StatusCode 0 counts as success. Any other value allows a retry.
                        if (res.StatusCode != 0)
                        {
                            btn_Submit.IsEnabled = true;
                            await DisplayAlert("Error", "Something went wrong. Try again", "OK");
                            return;
                        }
                        else
                        {
                            // On success the Submit button stays disabled and is hidden, so the
                            // same request cannot be sent again, and the Done/Upload panel is
                            // shown instead.
                            stack_Done.IsVisible = true;
                            btn_Submit.IsVisible = false;
                            DependencyService.Get<IToast>().Msg("New Property Service Request created");
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    // A network error has already been shown by appAPI. The loader is hidden and
                    // the button re-enabled so the user can retry.
                    loader.IsVisible = false;
                    btn_Submit.IsEnabled = true;
                }
            };

            pkr_prop.SelectedIndexChanged += async (e, s) =>
            {
                try
                {
                    // Guards against index -1, which means no selection, so the payload is never
                    // read at a negative index.
                    if (pkr_prop.SelectedIndex >= 0)
                    {
                        // Any exception from the feature load, including a bad property id, lands
                        // in the catch below, which hides the loader that the feature load left
                        // visible.
                        await GetPropertyFeaturebyPropID(propList.payload[pkr_prop.SelectedIndex].propID);
                    }
                }
                catch (Exception)
                {
                    loader.IsVisible = false;
                }
            };
        }

        private async Task GetPropertyList()
        {
            try
            {
                pkr_prop.Items.Clear();
                loader.IsVisible = true;
                // Replaces propList so later index lookups use this payload. A null payload leaves
                // the picker empty.
                propList = await appAPI.GetPropertyListbyStaff(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                if (propList.payload != null)
                {
                    foreach (var item in propList.payload)
                    {
                        pkr_prop.Items.Add(item.PropName);
                    }
                    
                }
                // The contact lookup runs only after the property list call succeeds. If that call
                // throws, ContactID stays empty until Submit fetches it.
                await GetContactbyUserID();
            }
            catch (Exception)
            {
                loader.IsVisible = false;
                return;
            }
        }

        private async Task GetContactbyUserID()
        {
            try
            {
                loader.IsVisible = true;
                ContactbyUserIDInfo result = await appAPI.GetConatcIDbyUserID(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                // This throws if the payload is null or empty, and the catch leaves ContactID
                // empty.
                ContactID = result.payload[0].ContactID;
            }
            catch (Exception)
            {
                loader.IsVisible = false;
                return;
            }
        }

        /// <summary>
        /// Rebuilds the feature picker for one property, always putting "&lt;Blank&gt;" first.
        /// Guid.Parse and API failures are not caught here and go to the caller.
        /// </summary>
        private async Task GetPropertyFeaturebyPropID(string iD)
        {
            pkr_propfeature.Items.Clear();
            loader.IsVisible = true;
            pkr_propfeature.Items.Add("<Blank>");
            propfeatList = await appAPI.GetPropfeaturebyPropID(this, Guid.Parse(iD));
            loader.IsVisible = false;
            if (propfeatList.payload != null)
            {
                foreach (var item in propfeatList.payload)
                {
                    pkr_propfeature.Items.Add(item.PropCharacteristic);
                }
            }
        }

        /// <summary>
        /// Fetches the images stored for a request and shows them as a grid. This is async void, so
        /// the caller does not wait for it, and an exception here is not caught on this page.
        /// </summary>
        private async void GetUploadedImgData(string id)
        {
            List<PictureData> pictures = new List<PictureData>();
            
            AnimationLoader.IsVisible = true;
            NodeImageList result = await appAPI.GetNodeImage(this, id);
            AnimationLoader.IsVisible = false;

            if (result.payload != null)
            {
                int i = 0;
                foreach (var item in result.payload)
                {
                    // Each entry's filename value is decoded as Base64 image bytes. A value that
                    // is not valid Base64 makes Convert throw.
                    var imageBytes = Convert.FromBase64String(item.filename);

                    // Pictures are named by their position, "0", "1", and so on, in payload order.
                    pictures.Add(new PictureData
                    {
                        Name = (i++).ToString(),
                        ImageBytes = imageBytes
                    });
                }

                imglist.FlowItemsSource = pictures;
            }
            else
            {
                // With no payload the grid is hidden, undoing the IsVisible set in OnAppearing.
                imglist.IsVisible = false;
            }
        }

        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The grid's items are the PictureData objects built in GetUploadedImgData, so the
            // cast matches what was bound.
            var pict = (PictureData)e.Item;
                await PopupNavigation.Instance.PushAsync(new ImageViewer(pict));
            
        }


        /// <summary>
        /// Also runs when the user comes back from Staff_UploadImage, which refreshes the grid with
        /// any images just uploaded for the created request.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (res.EntityId != null)
            {
                imglist.IsVisible = true;
                GetUploadedImgData(res.EntityId);
            }
        }
    }
}
