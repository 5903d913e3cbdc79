/*
 * Records a new equipment asset for a property as a contractor, then lets the user attach and view
 * images of it. On construction the page loads the asset category list and the property features,
 * and picking a category or subcategory fetches the next level of choices. On submit the picker
 * selections and text fields become a CRM_Entities record, which is sent through NewServiceReq.
 * The response is kept in res, and its EntityId enables image upload and, each time the page
 * appears, reloading the uploaded images. Each AssetRootObject field backs one picker, and a
 * picker's index is used directly as a position in that list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;


using Civic.CivicAPIs;
using Plugin.Media.Abstractions;
using Civic.AppInterface;
using Lottie.Forms;
using Civic.CivicUI;

namespace Civic.Contractor

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contractor_EquipProvided : ContentPage
    {
        /// <summary>
        /// One handler serves every request; each call passes this page as its first argument.
        /// </summary>
        readonly AppAPIHandler appAPI = new AppAPIHandler();
        /// <summary>
        /// The picker and its list are filled in the same order, so if only one of them were
        /// changed, a selection would map to the wrong Key.
        /// </summary>
        AssetRootObject assetCategories = new AssetRootObject();
        AssetRootObject subCat = new AssetRootObject();
        AssetRootObject subType = new AssetRootObject();
        AssetRootObject RFInfo = new AssetRootObject();
        PropfeatureObj propfeatList = new PropfeatureObj();
        /// <summary>
        /// Holds the response of the last submit; the upload button and OnAppearing act only when
        /// its EntityId is not null.
        /// </summary>
        SubmitResponse res = new SubmitResponse();

        /// <summary>
        /// obj supplies PropertyID for the feature lookup and building reference, Property for the
        /// heading, and WorkID as the record id on submit.
        /// </summary>
        public Contractor_EquipProvided(ContreactorPayload obj)
        {
            InitializeComponent();
            // Neither load is awaited, so the constructor returns while both requests run and the
            // pickers fill in as replies arrive; both also switch the same loader.
            GetAssetEquip();
            GetPropertyFeaturebyPropID(obj.PropertyID);
            lbl_prop.Text = obj.Property;
            btn_done.Clicked += async (e, s) => {
                await Navigation.PopAsync();
            };

            // Tapping the calendar image focuses dp_Expire, which opens its date dialog.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            img_DatePicker.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer.Tapped += (s, e) => {
                dp_Expire.Focus();
            };
            // Writes the picked date as "dd-MM-yyyy", the format the submit handler tries first.
            dp_Expire.DateSelected += (e, s) => {
                lbl_DateExpire.Text = dp_Expire.Date.ToString("dd-MM-yyyy");
            };
            btn_PickImg.Clicked += async (sender, e) =>
            {
                // Before a successful submit there is no entity to attach images to, so the click
                // does nothing; afterwards the upload page gets the new entity id and the
                // "rsa_asset" entity name.
                if(res.EntityId!= null)
                {
                    await Navigation.PushAsync(new StaffUI.Staff_UploadImage(res.EntityId, "rsa_asset", "*AfterTaskImage*"));
                }
                
            };
            btn_Submit.Clicked += async (e, s) => {
                // Only category, title and description are required; subcategory, subtype,
                // feature, model, serial, expiry and cost may be left empty.
                if (pkr_AssetCat.SelectedIndex >= 0 && !string.IsNullOrEmpty(txt_title.Text) && !string.IsNullOrEmpty(txt_desc.Text))
                {
                    
                    CRM_Entities crm = new CRM_Entities();
                    crm.fields = new Dictionary<string, CRMField>();
                    CRMReference buildingRef = new CRMReference();
                    CRMReference propfeatRef = new CRMReference();
                    CRMReference categoryRef = new CRMReference();
                    CRMReference subCatRef = new CRMReference();
                    CRMReference subTypeRef = new CRMReference();
                    if (pkr_AssetCat.SelectedIndex >= 0)
                    {
                        // assetCategories is the field holding the category list; the picker
                        // items were filled in the same order as that list, so the index selects
                        // the matching Key.
                        categoryRef.id = Guid.Parse(this.assetCategories.payload[0].AssetEquip[pkr_AssetCat.SelectedIndex].Key);
                        categoryRef.RelatedEntityName = "rsabuild_asset_category1";
                        crm.fields.Add("rsabuild_asset_category", new CRMField(null, "Guid", categoryRef));
                    }
                    // Subcategory and subtype are added only when chosen, so an unchosen level is
                    // left out of the record entirely.
                    if (pkr_AssetSub.SelectedIndex >= 0)
                    {
                        subCatRef.id = Guid.Parse(subCat.payload[0].AssetEquip[pkr_AssetSub.SelectedIndex].Key);
                        subCatRef.RelatedEntityName = "rsabuild_asset_subcategory";
                        crm.fields.Add("rsabuild_asset_subcategory", new CRMField(null, "Guid", subCatRef));
                    }
                    if (pkr_AssetSubType.SelectedIndex >= 0)
                    {
                        subTypeRef.id = Guid.Parse(subType.payload[0].AssetEquip[pkr_AssetSubType.SelectedIndex].Key);
                        subTypeRef.RelatedEntityName = "rsabuild_asset_subcategory_type";
                        crm.fields.Add("rsabuild_asset_subcategory_type", new CRMField(null, "Guid", subTypeRef));
                    }
                    // Guid.Parse throws if PropertyID is not a GUID.
                    buildingRef.id = Guid.Parse(obj.PropertyID);
                    buildingRef.RelatedEntityName = "rsabuild_building";

                    // Index 0 is the "<Blank>" entry placed first by GetPropertyFeaturebyPropID,
                    // so index n maps to payload[n - 1]; e.g. index 2 selects payload[1].
                    if (pkr_propfeature.SelectedIndex > 0)
                    {
                        propfeatRef.id = Guid.Parse(propfeatList.payload[pkr_propfeature.SelectedIndex - 1].PropfeatureID);
                        propfeatRef.RelatedEntityName = "rsabuild_profile_property_characteristic";
                        crm.fields.Add("rsabuild_property_feature", new CRMField(null, "Guid", propfeatRef));
                    }
                    else
                    {
                        // Blank or no feature still sends the field, typed "null" with no
                        // reference, instead of leaving it out.
                        crm.fields.Add("rsabuild_property_feature", new CRMField(null, "null", null));
                    }

                    // RecordId is the work item from obj, while EntityLogicalName names the asset
                    // entity being created.
                    crm.RecordId = Guid.Parse(obj.WorkID);
                    crm.EntityLogicalName = "rsa_asset";
                    crm.createdby = BaseAPIs._UserID;
                    crm.UserType = "contact";
                    crm.fields.Add("rsabuild_building", new CRMField(null, "Guid", buildingRef));

                    // Title and description are known to be non-empty; model and serial number are
                    // sent as typed, possibly null or empty.
                    crm.fields.Add("rsa_name", new CRMField(txt_title.Text, "String", null));
                    crm.fields.Add("rsabuild_assetequipmentdescription", new CRMField(txt_desc.Text, "String", null));
                    crm.fields.Add("rsandis_model", new CRMField(txt_model.Text, "String", null));
                    crm.fields.Add("rsandis_asset_serial_number", new CRMField(txt_SerialNo.Text, "String", null));
                    if (!string.IsNullOrEmpty(lbl_DateExpire.Text))
                    {
                        DateTime expires;
                        // lbl_DateExpire is an editable Entry, so its text may not be in the
                        // "dd-MM-yyyy" form the date picker writes; that case falls back to a
                        // culture-dependent parse, and text that is not a date stops the submit.
                        if (!DateTime.TryParseExact(lbl_DateExpire.Text, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out expires)
                            && !DateTime.TryParse(lbl_DateExpire.Text, out expires))
                        {
                            DependencyService.Get<IToast>().Msg("Please enter a valid expiry date");
                            return;
                        }
                        crm.fields.Add("rsabuild_warrantyexpires", new CRMField(expires, "DateTime", null));
                    }
                    // Cost is sent as raw text typed "Money"; no number check is made here.
                    crm.fields.Add("rsandis_purchase_cost", new CRMField(txt_Cost.Text, "Money", null));
                    loader.IsVisible = true;
                    // A thrown request error hides the loader and returns without a message,
                    // leaving res as it was.
                    try
                    {
                        res = await appAPI.NewServiceReq(this, crm);
                    }
                    catch (Exception)
                    {
                        loader.IsVisible = false;
                        return;
                    }
                    loader.IsVisible = false;
                    // Status 0 counts as success: the submit button is hidden, so the form cannot
                    // be sent again, and the done/upload area is shown.
                    if (res.StatusCode == 0)
                    {
                        btn_Submit.IsVisible = false;
                        DependencyService.Get<IToast>().Msg("New Eqip Added");
                        stack_done.IsVisible = true;
                    }
                    else
                    {
                        await DisplayAlert("Error", "Try again", "OK");
                    }

                }
                else
                {
                    DependencyService.Get<IToast>().Msg("Please fill all mandatory fields");
                }
            };
                      
            // Any exception here, including an index of -1 or a null payload, hides the loader
            // and leaves the subcategory picker empty.
            pkr_AssetCat.SelectedIndexChanged += async (e, s) => {
                try
                {
                    // Old subcategory choices are cleared before the request, so a failed or empty
                    // reply leaves the picker with no items.
                    pkr_AssetSub.Items.Clear();
                    loader.IsVisible = true;
                    subCat = await appAPI.GetAssetEquipSubCat(this, assetCategories.payload[0].AssetEquip[pkr_AssetCat.SelectedIndex].Key);
                    loader.IsVisible = false;
                    // A null list leaves the picker empty and its IsEnabled unchanged.
                    if (subCat.payload[0].AssetEquip != null)
                    {
                        pkr_AssetSub.IsEnabled = true;
                        foreach (var item in subCat.payload[0].AssetEquip)
                        {
                            pkr_AssetSub.Items.Add(item.Value);
                        }
                    }

                }
                catch (Exception)
                {
                    loader.IsVisible = false;
                }

            };
            // Same pattern one level down: the chosen subcategory's Key fetches the subtypes, and
            // any exception just hides the loader.
            pkr_AssetSub.SelectedIndexChanged += async (e, s) => {
                try
                {
                    pkr_AssetSubType.Items.Clear();
                    loader.IsVisible = true;
                    subType = await appAPI.GetAssetCatByEqupSubCat(this, subCat.payload[0].AssetEquip[pkr_AssetSub.SelectedIndex].Key);
                    loader.IsVisible = false;
                    if (subType.payload[0].AssetEquip != null)
                    {
                        pkr_AssetSubType.IsEnabled = true;
                        foreach (var item in subType.payload[0].AssetEquip)
                        {
                            pkr_AssetSubType.Items.Add(item.Value);
                        }
                    }

                }
                catch (Exception)
                {
                    loader.IsVisible = false;
                }

            };
        }
        /// <summary>
        /// Each tapped item is a PictureData built by GetUploadedImgData, shown in a popup viewer.
        /// </summary>
        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PictureData picture = (PictureData)e.Item;
            await PopupNavigation.Instance.PushAsync(new ImageViewer(picture));
        }
        /// <summary>
        /// Fetches the images stored for an asset id and shows them in the flow list. There is no
        /// catch here, so a failed request or bad data ends the method with AnimationLoader still
        /// visible.
        /// </summary>
        private async Task GetUploadedImgData(string id)
        {
            
            List<PictureData> pictures = new List<PictureData>();
            AnimationLoader.IsVisible = true;
            NodeImageList imgLists = await appAPI.GetNodeImagebyAssetID(this, id);
            AnimationLoader.IsVisible = false;
            if (imgLists.payload != null)
            {
                // The list is sized as 100 per row of three images, so 6 images ask for 200.
                stack_img.HeightRequest = (imgLists.payload.Count + 2) / 3 * 100;
                stack_img.IsVisible = true;
                int i = 0;
                foreach (var item in imgLists.payload)
                {
                    // Each item's filename holds base64 image data; invalid base64 makes Convert
                    // throw.
                    byte[] datastream = Convert.FromBase64String(item.filename);
                    // Pictures are named by position, "0", "1", and so on.
                    pictures.Add(new PictureData() {Name = i++.ToString(), ImageBytes = datastream });

                }
                imglist.FlowItemsSource = pictures;
            }
            else
            {
                imglist.IsVisible = false;
            }
        }
        /// <summary>
        /// Loads the top-level categories for the current user id and adds their Values to
        /// pkr_AssetCat in list order, the order the submit and category handlers use for index
        /// lookup.
        /// </summary>
        private async Task GetAssetEquip()
        {
            try
            {
                loader.IsVisible = true;
                assetCategories = await appAPI.GetAssetbyEqupID(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                // A failed request or missing payload falls to the catch, leaving the category
                // picker empty and disabled.
                if (assetCategories.payload[0].AssetEquip != null)
                {
                    pkr_AssetCat.IsEnabled = true;
                    foreach (var item in assetCategories.payload[0].AssetEquip)
                    {
                        pkr_AssetCat.Items.Add(item.Value);
                    }
                }
            }
            catch (Exception)
            {
                loader.IsVisible = false;
            }
        }
        /// <summary>
        /// Loads room, facility and space choices for a property id into pkr_RFS, following the
        /// same list-then-picker pattern; exceptions are not caught here.
        /// </summary>
        private async Task GetRoomFacilitySpace(string id)
        {
            loader.IsVisible = true;
            RFInfo = await appAPI.GetRoomSpacebyPropID(this, id);
            loader.IsVisible = false;
            if (RFInfo.payload[0].AssetEquip != null)
            {
                pkr_RFS.IsEnabled = true;
                foreach (var item in RFInfo.payload[0].AssetEquip)
                {
                    pkr_RFS.Items.Add(item.Value);
                }
            }
        }
        /// <summary>
        /// Fills the feature picker with "&lt;Blank&gt;" followed by one entry per feature, in
        /// payload order, which the submit handler offsets by one.
        /// </summary>
        private async Task GetPropertyFeaturebyPropID(string iD)
        {
            pkr_propfeature.Items.Clear();
            loader.IsVisible = true;
            pkr_propfeature.Items.Add("<Blank>");
            // Throws if PropertyID is not a valid GUID or the request fails; the picker then holds
            // only "<Blank>".
            try
            {
                propfeatList = await appAPI.GetPropfeaturebyPropID(this, Guid.Parse(iD));
            }
            catch (Exception)
            {
                loader.IsVisible = false;
                return;
            }
            loader.IsVisible = false;
            // A null payload leaves only "<Blank>", so the submit can only send the null feature
            // field.
            if(propfeatList.payload != null)
            {
                foreach (var item in propfeatList.payload)
                {
                    pkr_propfeature.Items.Add(item.PropCharacteristic);
                }
            }
           
        }

        /// <summary>
        /// Also runs when the user comes back from the upload page, so images added there are
        /// loaded once a submitted entity exists.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(res.EntityId!= null)
            {
                imglist.IsVisible = true;
                // Not awaited, so an exception from the image load does not reach this method.
                GetUploadedImgData(res.EntityId);
            }
        }
    }
 
}
