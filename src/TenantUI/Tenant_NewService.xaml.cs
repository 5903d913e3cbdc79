/*
 * Builds a page where a tenant files a building service request against their property and then
 * attaches images to it. The constructor starts an unawaited load of the tenant's property and its
 * features, fills the form pickers, and wires the Done, Upload and Submit buttons. Submit checks
 * the form, builds a field dictionary for the request record and sends it; a success response's
 * EntityId is kept in res. Upload and OnAppearing then use res.EntityId to push the upload page
 * and, on return, reload that record's images into a tappable grid.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.AppInterface;
using Civic.CivicAPIs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using DLToolkit.Forms.Controls;
using Civic.CivicUI;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace Civic.TenantUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tenant_NewService : ContentPage
    {
        /// <summary>
        /// Shared state: prop is filled by the property load and read by Submit for the building
        /// id; propfeatList backs the feature picker and is indexed at submit; res links Submit,
        /// Upload and OnAppearing.
        /// </summary>
        AppAPIHandler appAPI = new AppAPIHandler();
        PropertyList prop = new PropertyList();
        List<Optionsetlist> UrgencyList = new List<Optionsetlist>();
        SubmitResponse res = new SubmitResponse();
        PropfeatureObj propfeatList = new PropfeatureObj();
        public Tenant_NewService()
        {
            InitializeComponent();
            // Runs as async void and is not awaited, so the page shows and Submit can be clicked
            // before prop and propfeatList are filled.
            GetTenantPropertyName();
            // flxKey on this instance maps the flexibility picker's selected index to the option
            // key sent at submit, so the picker's items must be in the same order as flxKey.
            var vm = new PkrUrgencyandReqList();
            BindingContext = new PkrUrgencyandReqList();
            btn_Done.Clicked += async (e, s) =>
            {
                await Navigation.PopAsync();
            };
            btn_Upload.Clicked += async (e, s) =>
            {
                // Uses the EntityId from the last submit response; this button only becomes
                // visible after a successful submit.
                await Navigation.PushAsync(new Tenant_UploadImage(res.EntityId, "rsabuild_building_service_request", "*AfterTaskImage*"));
            };
            btn_Submit.Clicked += async (sender, e) =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(txt_ReqTitle.Text))
                    {
                        DependencyService.Get<IToast>().Msg("Please enter title");
                        return;
                    }
                    if (pkr_flex.SelectedIndex < 0)
                    {
                        DependencyService.Get<IToast>().Msg("Please select Service Flexibility");
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(txt_desc.Text))
                    {
                        DependencyService.Get<IToast>().Msg("Please fill service description");
                        return;
                    }

                    // Disabled before the request goes out so repeated taps can't send duplicates;
                    // it is re-enabled only on a non-zero status or an exception.
                    btn_Submit.IsEnabled = false;

                    var post = new CRM_Entities();
                    var Building = new CRMReference();
                    var Contact = new CRMReference();
                    var linkedEntity = new CRMReference();

                    post.fields = new Dictionary<string, CRMField>();
                    // prop.ID comes from GetTenantPropertyName; Guid.Parse throws if it is not a
                    // GUID, and the catch below re-enables Submit.
                    Building.id = System.Guid.Parse(prop.ID);
                    Building.RelatedEntityName = "dynamicproperty";
                    if (pkr_propfeature.SelectedIndex > 0)
                    {
                        // The feature picker's index 0 is the "<Blank>" entry, so picker indexes
                        // are one ahead of payload indexes: SelectedIndex 2 reads payload[1].
                        linkedEntity.id = System.Guid.Parse(propfeatList.payload[pkr_propfeature.SelectedIndex - 1].PropfeatureID);
                        linkedEntity.RelatedEntityName = "rsabuild_profile_property_characteristic";
                        post.fields.Add("rsabuild_property_feature", new CRMField(null, "Guid", linkedEntity));
                    }
                    else
                    {
                        // When "<Blank>" or nothing is picked, the field is still sent, with a
                        // null value and type "null".
                        post.fields.Add("rsabuild_property_feature", new CRMField(null, "null", null));
                    }

                    Contact.RelatedEntityName = "contact";
                    // The requesting contact and createdby both use the signed-in user's id.
                    Contact.id = BaseAPIs._UserID;
                    post.EntityLogicalName = "rsabuild_building_service_request";
                    post.createdby = BaseAPIs._UserID;
                    post.UserType = "contact";
                    post.fields.Add("rsabuild_requesting_contact", new CRMField(null, "Guid", Contact));
                    post.fields.Add("rsabuild_name", new CRMField(txt_ReqTitle.Text, "string", null));
                    // DateTime.Now is the device's local time at the moment of submission.
                    post.fields.Add("rsabuild_date_requested", new CRMField(DateTime.Now, "DateTime", null));
                    post.fields.Add("rsabuild_timing_flexibility", new CRMField(vm.flxKey[pkr_flex.SelectedIndex], "OptionSet", null));
                    post.fields.Add("rsabuild_building", new CRMField(null, "Guid", Building));
                    post.fields.Add("rsabuild_requestdetails", new CRMField(txt_desc.Text, "String", null));

                    loader.IsVisible = true;
                    // res is replaced by the response; a StatusCode of 0 counts as success and
                    // anything else leaves the form open for another try.
                    res = await appAPI.NewServiceReq(this, post);
                    if (res.StatusCode != 0)
                        btn_Submit.IsEnabled = true;
                    else
                        DependencyService.Get<IToast>().Msg("New service request created");

                    loader.IsVisible = false;
                    // The Done and Upload buttons replace Submit only once the request is created;
                    // Upload then relies on res.EntityId.
                    if (res.StatusCode == 0)
                    {
                        stack_Done.IsVisible = true;
                        btn_Submit.IsVisible = false;
                    }
                }
                catch (Exception)
                {
                    loader.IsVisible = false;
                    btn_Submit.IsEnabled = true;
                }
            };
        }

        /// <summary>
        /// Loads the tenant's property, shows its name, lists its room spaces and then loads its
        /// features; any exception only hides the loader.
        /// </summary>
        private async void GetTenantPropertyName()
        {
            try
            {
                loader.IsVisible = true;
                prop = await appAPI.GetPropertyAndRoomSpace(this, BaseAPIs._UserID);
                loader.IsVisible = false;

                // With no room spaces the label, space picker and feature picker stay empty,
                // though prop still holds the response and Submit parses its ID.
                if (prop.roomspace.Count > 0)
                {
                    lbl_prop.Text = prop.PropertyName;
                    foreach (var v in prop.roomspace)
                    {
                        pkr_space.Items.Add(v.Value);
                    }
                    // Exceptions from the feature load, including a failed Guid.Parse of the id,
                    // propagate here and are caught by the handler below.
                    await GetPropertyFeaturebyPropID(prop.ID);
                }
            }
            catch (Exception)
            {
                loader.IsVisible = false;
            }
        }

        /// <summary>
        /// Rebuilds the feature picker with "&lt;Blank&gt;" first and then one entry per payload
        /// item in payload order, which is the order Submit relies on when indexing.
        /// </summary>
        private async Task GetPropertyFeaturebyPropID(string iD)
        {
            pkr_propfeature.Items.Clear();
            loader.IsVisible = true;
            pkr_propfeature.Items.Add("<Blank>");
            propfeatList = await appAPI.GetPropfeaturebyPropID(this, System.Guid.Parse(iD));
            loader.IsVisible = false;
            if (propfeatList.payload != null)
            {
                foreach (var v in propfeatList.payload)
                {
                    pkr_propfeature.Items.Add(v.PropCharacteristic);
                }
            }
        }

        private async void GetUrgencyList()
        {
            loader.IsVisible = true;
            var responses = await appAPI.GenericGet(this, "rsabuild_request_urgency", "rsabuild_building_service_request", "OptionSet");
            loader.IsVisible = false;
            if (responses.optionsetlist != null)
            {
                UrgencyList = responses.optionsetlist;
                foreach (var v in UrgencyList)
                {
                    pkr_flex.Items.Add(v.Value);
                }
                pkr_flex.IsEnabled = true;
            }
        }

        async void GetGPSCoordinates()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        await DisplayAlert("Need Location", "Access location", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    if (results.ContainsKey(Permission.Location))
                        status = results[Permission.Location];

                }
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));

                    if (location != null)
                    {
                        Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                    }
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
            }
            catch (PermissionException)
            {
                // Handle permission exception
            }
            catch (Exception)
            {
                // Unable to get location
            }
        }

        private async void GetUploadedImgData(string id)
        {
            try
            {
                List<PictureData> pictures = new List<PictureData>();
                AnimationLoader.IsVisible = true;
                var data = await appAPI.GetNodeImage(this, id);
                AnimationLoader.IsVisible = false;
                if (data.payload != null)
                {
                    // Reserves 100 units of height per image, so three images give a 300-unit
                    // grid.
                    stack_img.HeightRequest = data.payload.Count * 100;
                    stack_img.IsVisible = true;
                    int count = 0;
                    foreach (var v in data.payload)
                    {
                        // Each item's filename field is decoded as Base64 image bytes; a string
                        // that is not valid Base64 throws, and the catch below then hides the
                        // loader without assigning any images.
                        var imgbytes = Convert.FromBase64String(v.filename);
                        // Post-increment numbers the pictures "0", "1", "2" and so on, in payload
                        // order.
                        pictures.Add(new PictureData { Name = count++.ToString(), ImageBytes = imgbytes });
                    }
                    // The grid's items are PictureData objects, which is what ImageList_ItemTapped
                    // casts each tapped item to.
                    imglist.FlowItemsSource = pictures; //list of objects
                }
                else
                {
                    imglist.IsVisible = false;
                }
            }
            catch (Exception)
            {
                AnimationLoader.IsVisible = false;
            }
        }

        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var picture = (PictureData)e.Item;
            // Opens the tapped picture in a popup viewer with animation.
            await PopupNavigation.Instance.PushAsync(new ImageViewer(picture), true);

        }

        /// <summary>
        /// OnAppearing also fires when the upload page is popped, so images added there are fetched
        /// again each time the page comes back into view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only a request that has received an EntityId has images to show; before that the
            // grid keeps its initial visibility.
            if (res.EntityId != null)
            {
                imglist.IsVisible = true;
                GetUploadedImgData(res.EntityId);
            }
        }
    }
}
