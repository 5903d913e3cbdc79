/*
 * Shows one existing building service request to staff for editing and saves the changes through
 * AppAPIHandler. The constructor binds the request, starts loading its uploaded images and its
 * property's features, fills the flexibility picker and wires the Upload and Save buttons. Feature
 * loading fills the feature picker, preselects the request's current feature, then looks up the
 * signed-in user's contact, whose ID Save needs. Save checks the form, builds a CRM_Entities
 * update keyed by the request ID and leaves the page on success. The feature list and contact ID
 * sit in fields shared by the loaders and Save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Civic.AppInterface;
using Civic.CivicAPIs;
using Civic.CivicUI;
using DLToolkit.Forms.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_PropertyWorkTaskDetails : ContentPage
    {
        private AppAPIHandler appAPI = new AppAPIHandler();
        /// <summary>
        /// Filled by GetPropertyFeaturebyPropID; Save maps the feature picker's index back into its
        /// payload, so the two must stay in the same order.
        /// </summary>
        private PropfeatureObj propfeatList = new PropfeatureObj();
        private string ContactID = String.Empty;
        /// <summary>
        /// Holds the response of the last update call; a StatusCode of 0 counts as success.
        /// </summary>
        private SubmitResponse res = new SubmitResponse();
        private PropertyListInfo propList = new PropertyListInfo();
        private string propertyfeature = String.Empty;

        public Staff_PropertyWorkTaskDetails(ReqList list)
        {
            InitializeComponent();
            // The request object becomes the binding source for the page's bindings.
            this.BindingContext = list;

            GetUploadedImgData(list.ID);
            GetPropertyFeaturebyPropID(list.PropertyID);
            // GetPropertyFeaturebyPropID reads this field only after its first await, by which
            // point this assignment has run.
            propertyfeature = list.PropertyFeature;
            PkrUrgencyandReqList pkr = new PkrUrgencyandReqList();
            // pkr is kept by the Save handler, which reads flxKey at the same index as the
            // selected flxValue.
            pkr_flex.ItemsSource = pkr.flxValue;



            // Only these four codes map to picker positions 0 to 3; any other value leaves no
            // selection, so Save then asks the user to pick one.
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

            // Opens the upload page for this request's record; with no ID the tap does nothing.
            btn_Upload.Clicked += async (e, s) =>
            {
                if (list.ID != null)
                {
                    await Navigation.PushAsync(new Staff_UploadImage(list.ID, "ixnonex_building_service_request", "*AfterTaskImage*"));
                }
                return;

            };

            // Checks run in order: title, flexibility, then description, and the first failure
            // shows a toast and stops before anything is sent.
            btn_Submit.Clicked += async (e, s) =>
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
                    // The button stays disabled while saving and is re-enabled on every failure
                    // path, so the update cannot be sent twice at once.
                    btn_Submit.IsEnabled = false;
                    CRM_Entities entities = new CRM_Entities();
                    CRMReference property = new CRMReference();
                    CRMReference requesting_contact = new CRMReference();
                    CRMReference Property_feature = new CRMReference();

                    entities.fields = new Dictionary<string, CRMField>();
                    // ContactID is set only at the end of GetPropertyFeaturebyPropID. If Save is
                    // tapped before that, or the lookup failed, it is fetched again here; without
                    // one the save stops with a message.
                    if (string.IsNullOrEmpty(ContactID))
                        await GetContactbyUserID();
                    if (string.IsNullOrEmpty(ContactID))
                    {
                        btn_Submit.IsEnabled = true;
                        await DisplayAlert("Error", "Something went wrong. Try again", "OK");
                        return;
                    }
                    requesting_contact.id = System.Guid.Parse(ContactID);
                    requesting_contact.RelatedEntityName = "contact";
                    entities.fields.Add("ixnonex_requesting_contact", new CRMField(null, "Guid", requesting_contact));

                    // A request may have been created with no property; it then sends none.
                    if (!string.IsNullOrEmpty(list.PropertyID))
                    {
                        property.id = System.Guid.Parse(list.PropertyID);
                        property.RelatedEntityName = "dynamicproperty";
                        entities.fields.Add("ixnonex_building", new CRMField(null, "Guid", property));
                    }

                    // Index 0 is the "<Blank>" entry, so payload items sit one position higher in
                    // the picker. Selecting "<Blank>" leaves ixnonex_property_feature out of the
                    // update, so the stored value is not cleared.
                    if (pkr_propfeature.SelectedIndex > 0)
                    {
                        Property_feature.id = System.Guid.Parse(propfeatList.payload[pkr_propfeature.SelectedIndex - 1].PropfeatureID);
                        Property_feature.RelatedEntityName = "ixnonex_profile_property_characteristic";
                        entities.fields.Add("ixnonex_property_feature", new CRMField(null, "Guid", Property_feature));
                    }


                    entities.EntityLogicalName = "ixnonex_building_service_request";
                    entities.createdby = BaseAPIs._UserID;
                    entities.UserType = "systemuser";
                    // RecordId makes this an update of the existing request rather than a new
                    // record.
                    entities.RecordId = System.Guid.Parse(list.ID);
                    entities.fields.Add("ixnonex_name", new CRMField(txt_ReqTitle.Text, "String", null));
                    // The requested date is reset to the device's local time on every save.
                    entities.fields.Add("ixnonex_date_requested", new CRMField(DateTime.Now, "DateTime", null));
                    // The option set value comes from flxKey at the selected index, for example
                    // index 2 sends flxKey[2].
                    entities.fields.Add("ixnonex_timing_flexibility", new CRMField(pkr.flxKey[pkr_flex.SelectedIndex], "OptionSet", null));
                    entities.fields.Add("ixnonex_requestdetails", new CRMField(txt_desc.Text, "String", null));
                    loader.IsVisible = true;
                    // The loader covers the call; it is hidden again before the status is checked.
                    res = await appAPI.UpdateServiceReq(this, entities);
                    loader.IsVisible = false;
                    if (res.StatusCode != 0)
                    {
                        btn_Submit.IsEnabled = true;
                        await DisplayAlert("Error", "Something went wrong. Try again", "OK");
                        return;
                    }

                    DependencyService.Get<IToast>().Msg("Property Service Request Updated");

                    // Leaving the page happens only after a zero status code.
                    await Navigation.PopAsync();
                }
                catch (Exception)
                {
                    // Any exception in the handler hides the loader and re-enables Save without
                    // showing a message.
                    loader.IsVisible = false;
                    btn_Submit.IsEnabled = true;
                }
            };
        }
        /// <summary>
        /// This takes the first contact returned for the signed-in user. An empty payload or a
        /// failed call is swallowed, and ContactID stays empty until Save fetches it again.
        /// </summary>
        private async Task GetContactbyUserID()
        {
            try
            {
                loader.IsVisible = true;
                var result = await appAPI.GetConatcIDbyUserID(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                ContactID = result.payload[0].ContactID;
            }
            catch (Exception) { loader.IsVisible = false; }
        }
        /// <summary>
        /// Fetches the request's images and shows them in a three-column grid; with a null payload
        /// the grid stays hidden.
        /// </summary>
        private async Task GetUploadedImgData(string id)
        {
            List<PictureData> pictures = new List<PictureData>();
            AnimationLoader.IsVisible = true;
            var result = await appAPI.GetNodeImage(this, id);
            AnimationLoader.IsVisible = false;
            if (result.payload != null)
            {
                // This sizes the container at 100 per row of three images, as the grid shows three
                // per row of height 100. For example, 6 images reserve 200 for their 2 rows.
                ack_img.HeightRequest = (result.payload.Count + 2) / 3 * 100;
                ack_img.IsVisible = true;
                int i = 0;
                foreach (ImgPayload item in result.payload)
                {
                    // Each item's filename field is decoded as Base64 into the image bytes.
                    byte[] bytes = Convert.FromBase64String(item.filename);
                    pictures.Add(new PictureData
                    {
                        Name = i++.ToString(),
                        ImageBytes = bytes
                    });
                }

                imglist.FlowItemsSource = pictures;
            }
        }

        /// <summary>
        /// Tapping a picture opens it in a popup ImageViewer, with animation.
        /// </summary>
        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (PictureData)e.Item;

            await PopupNavigation.Instance.PushAsync(new ImageViewer(item), true);
        }
        

        /// <summary>
        /// Rebuilds the feature picker as "&lt;Blank&gt;" followed by each feature's
        /// PropCharacteristic in payload order, so payload item i appears at picker index i + 1.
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
                foreach (PropfeaturePayload feature in propfeatList.payload)
                {
                    pkr_propfeature.Items.Add(feature.PropCharacteristic);
                }

                // The loop does not stop at a match, so when several features share the request's
                // name the last one is selected; with no match the picker keeps no selection.
                for (int i = 0; i < propfeatList.payload.Count; i++)
                {
                    if (propfeatList.payload[i].PropCharacteristic == propertyfeature)
                    {
                        pkr_propfeature.SelectedIndex = i + 1;
                    }
                }
            }


            // Run last, so ContactID is set only once the features have loaded.
            await GetContactbyUserID();
        }
    }
}
