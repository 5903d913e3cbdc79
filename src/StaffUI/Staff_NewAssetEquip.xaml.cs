/*
 * Builds the staff page for creating an asset record. It fills several pickers from service calls,
 * collects the choices and switch states into a field dictionary, and submits them as a new
 * "rsa_asset" entity. The lists held in fields are shared between the loaders that fill the
 * pickers and the Submit handler, which maps picker positions back into those lists. The asset
 * picker cascades: category loads subcategories, which load types, and choosing a property loads
 * its features. After a successful create, the returned entity id enables image upload, and
 * OnAppearing refreshes the uploaded images.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Civic.AppInterface;
using Civic.CivicAPIs;
using Civic.CivicUI;
using DLToolkit.Forms.Controls;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_NewAssetEquip : ContentPage
    {
        #region initialise
        /// <summary>
        /// Each list below starts empty and is replaced by a service response. Every picker filled
        /// from one of them gets a "&lt;Blank&gt;" entry at position 0, so picker index N maps to
        /// list item N-1.
        /// </summary>
        AppAPIHandler appAPI = new AppAPIHandler();
        AssetRootObject assetCategories = new AssetRootObject();
        AssetRootObject subCat = new AssetRootObject();
        AssetRootObject subType = new AssetRootObject();
        PropertyListInfo propList = new PropertyListInfo();
        PropfeatureObj propfeature = new PropfeatureObj();
        ManufactureObj ManufactureList = new ManufactureObj();
        SubmitResponse info = new SubmitResponse();
        SupplierInfo supplierList = new SupplierInfo();
        TenantListInfo ownerList = new TenantListInfo();
        /// <summary>
        /// Starts the category and property loads without awaiting them, so the constructor returns
        /// before any picker is filled. Each chain then loads a second list: manufacturers after
        /// categories, and suppliers after properties. propID, when it matches a loaded property,
        /// preselects that property.
        /// </summary>
        public Staff_NewAssetEquip(string propID)
        {
            InitializeComponent();
            GetAssetEquip();
            GetPropertyList(propID);

            // Tapping the calendar image focuses dp_Expire, which brings up its date dialog.
            var dps = new TapGestureRecognizer();
            dps.NumberOfTapsRequired = 1;
            img_DatePicker.GestureRecognizers.Add(dps);
            dps.Tapped += (s, e) =>
            {
                dp_Expire.Focus();
            };
            // The label keeps the chosen date as text in "dd-MM-yyyy" form, and Submit parses that
            // exact format back.
            dp_Expire.DateSelected += (e, s) =>
            {
                lbl_DateExpire.Text = dp_Expire.Date.ToString("dd-MM-yyyy");
            };

            btn_PickImg.Clicked += async (object sender, EventArgs e) =>
            {
                // Image upload needs the id of a created asset, so the button does nothing until a
                // submit has returned an EntityId.
                if (info.EntityId != null)
                {
                    await Navigation.PushAsync(new Staff_UploadImage(info.EntityId, "rsa_asset", "*BeforeTaskImage*"));

                }
            };

            // Turning the switch on fetches tenants and shows the owner picker. Turning it off
            // hides the picker and clears it.
            sw_Owned.Toggled += async (e, s) =>
            {
                if (sw_Owned.IsToggled)
                {
                    await GetAssetOwnerList();
                    stack_AssetOwner.IsVisible = true;
                }
                else
                {
                    stack_AssetOwner.IsVisible = false;
                    // GetAssetOwnerList appends without clearing, so this clear stops a second
                    // toggle-on from listing the tenants twice.
                    pkr_AssetOwner.Items.Clear();
                }
            };

            btn_Submit.Clicked += async (e, s) =>
            {
                try
                {

                    var _entities = new CRM_Entities();
                    var assetCategory = new CRMReference();
                    var assetSubCategory = new CRMReference();
                    var assetType = new CRMReference();
                    var property = new CRMReference();
                    var propertyFeature = new CRMReference();
                    var manufacturer = new CRMReference();
                    var assetOwner = new CRMReference();
                    var supplier = new CRMReference();
                    var recordOwner = new CRMReference();
                    var maintenanceResponsibility = new CRMReference();

                    // Each key below is added exactly once. Dictionary.Add throws on a duplicate
                    // key, which would land in the catch block.
                    _entities.fields = new Dictionary<string, CRMField>();

                    // A picker left at index 0 ("<Blank>") or unselected (-1) adds no field, so
                    // that reference is omitted from the record. For example, index 3 selects
                    // AssetEquip[2].
                    if (pkr_AssetCat.SelectedIndex > 0)
                    {
                        // Guid.Parse throws FormatException on a malformed key. The exception is
                        // caught below, and no request is sent.
                        assetCategory.id = System.Guid.Parse(assetCategories.payload[0].AssetEquip[pkr_AssetCat.SelectedIndex - 1].Key);
                        assetCategory.RelatedEntityName = "rsabuild_asset_category1";
                        _entities.fields.Add("rsabuild_asset_category", new CRMField(null, "Guid", assetCategory));
                    }

                    if (pkr_AssetSub.SelectedIndex > 0)
                    {
                        assetSubCategory.id = System.Guid.Parse(subCat.payload[0].AssetEquip[pkr_AssetSub.SelectedIndex - 1].Key);
                        assetSubCategory.RelatedEntityName = "rsabuild_asset_subcategory";
                        _entities.fields.Add("rsabuild_asset_subcategory", new CRMField(null, "Guid", assetSubCategory));
                    }
                    if (pkr_AssetType.SelectedIndex > 0)
                    {
                        assetType.id = System.Guid.Parse(subType.payload[0].AssetEquip[pkr_AssetType.SelectedIndex - 1].Key);
                        assetType.RelatedEntityName = "rsabuild_asset_subcategory_type";
                        _entities.fields.Add("rsabuild_asset_subcategory_type", new CRMField(null, "Guid", assetType));
                    }
                    if (pkr_prop.SelectedIndex > 0)
                    {
                        property.id = System.Guid.Parse(propList.payload[pkr_prop.SelectedIndex - 1].propID);
                        property.RelatedEntityName = "rsabuild_building";
                        _entities.fields.Add("rsabuild_building", new CRMField(null, "Guid", property));
                    }
                    if (dp_propFeature.SelectedIndex > 0)
                    {
                        propertyFeature.id = System.Guid.Parse(propfeature.payload[dp_propFeature.SelectedIndex - 1].PropfeatureID);
                        propertyFeature.RelatedEntityName = "rsabuild_profile_property_characteristic";
                        _entities.fields.Add("rsabuild_property_feature", new CRMField(null, "Guid", propertyFeature));
                    }
                    if (pkr_Manufacture.SelectedIndex > 0)
                    {
                        // AccountID is assigned without parsing, unlike the string keys of the
                        // other lists.
                        manufacturer.id = ManufactureList.payload[pkr_Manufacture.SelectedIndex - 1].AccountID;
                        manufacturer.RelatedEntityName = "account";
                        _entities.fields.Add("rsandis_manufacturer", new CRMField(null, "Guid", manufacturer));
                    }
                    if (pkr_MainResponse.SelectedIndex > 0)
                    {
                        // The maintenance picker was filled from the manufacturer list, so its
                        // positions also index ManufactureList.payload.
                        maintenanceResponsibility.id = ManufactureList.payload[pkr_MainResponse.SelectedIndex - 1].AccountID;
                        maintenanceResponsibility.RelatedEntityName = "account";
                        _entities.fields.Add("rsabuild_maintenance_responsibility", new CRMField(null, "Guid", maintenanceResponsibility));
                    }
                    if (pkr_AssetOwner.SelectedIndex > 0)
                    {
                        // Positions in this picker come from the tenant list filled by
                        // GetAssetOwnerList.
                        assetOwner.id = System.Guid.Parse(ownerList.payload[0].Tenantlist[pkr_AssetOwner.SelectedIndex - 1].Key);
                        assetOwner.RelatedEntityName = "contact";
                        _entities.fields.Add("rsabuild_owner_contact", new CRMField(null, "Guid", assetOwner));
                    }

                    if (pkr_Supplier.SelectedIndex > 0)
                    {
                        supplier.id = System.Guid.Parse(supplierList.payload[0].SuppList[pkr_Supplier.SelectedIndex - 1].Key);
                        supplier.RelatedEntityName = "account";
                        _entities.fields.Add("rsabuild_assetequipsupplier", new CRMField(null, "Guid", supplier));
                    }

                    // The record owner is the signed-in staff user from BaseAPIs._UserID, sent as
                    // a systemuser reference.
                    recordOwner.id = BaseAPIs._UserID;
                    recordOwner.RelatedEntityName = "systemuser";

                    _entities.EntityLogicalName = "rsa_asset";
                    _entities.createdby = BaseAPIs._UserID;
                    _entities.UserType = "systemuser";

                    // Each switch maps to one of two option-set values: the first when toggled on,
                    // the second when off.
                    int isClean = sw_IsClean.IsToggled ? 866760000 : 866760001;
                    int isWorking = sw_IsWorking.IsToggled ? 866760000 : 866760001;
                    int isUndamaged = sw_IsUndamaged.IsToggled ? 866760000 : 866760001;
                    int isOwned = sw_Owned.IsToggled ? 866760000 : 866760001;

                    // Text entries are sent as they are, and an empty entry is sent as an empty or
                    // null string value.
                    _entities.fields.Add("rsa_name", new CRMField(txt_title.Text, "String", null));
                    _entities.fields.Add("rsabuild_assetequipmentdescription", new CRMField(txt_desc.Text, "String", null));
                    _entities.fields.Add("rsandis_cost_centre", new CRMField(txt_Cost.Text, "String", null));
                    _entities.fields.Add("rsandis_model", new CRMField(txt_Model.Text, "String", null));
                    _entities.fields.Add("rsandis_asset_serial_number", new CRMField(txt_SerialNo.Text, "String", null));

                    // The warranty date is sent only when the entry has text, read back in the
                    // "dd-MM-yyyy" form the picker handler writes it in.
                    if (!string.IsNullOrEmpty(lbl_DateExpire.Text))
                    {
                        // ParseExact with InvariantCulture throws if the label text is not in
                        // "dd-MM-yyyy" form. The picker handler always writes it in that form.
                        _entities.fields.Add("rsabuild_warrantyexpires", new CRMField(DateTime.ParseExact(lbl_DateExpire.Text, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture), "DateTime", null));
                    }
                    _entities.fields.Add("ownerid", new CRMField(null, "Guid", recordOwner));
                    _entities.fields.Add("rsabuild_owned_by_a_tenant", new CRMField(isOwned, "OptionSet", null));
                    _entities.fields.Add("rsabuild_clean", new CRMField(isClean, "OptionSet", null));
                    _entities.fields.Add("rsabuild_working", new CRMField(isWorking, "OptionSet", null));
                    _entities.fields.Add("rsabuild_undamaged", new CRMField(isUndamaged, "OptionSet", null));

                    // The button is disabled before the await so a second tap cannot create a
                    // duplicate record. It is enabled again on a non-zero status or an exception
                    // before the record is created.
                    btn_Submit.IsEnabled = false;
                    loader.IsVisible = true;

                    // The result replaces info, so EntityId becomes the created record's id on
                    // success and is later read by the image button and OnAppearing.
                    info = await appAPI.NewServiceReq(this, _entities);

                    loader.IsVisible = false;
                    // When there are notes, the success UI is shown by SaveDescToNotes once the
                    // note call answers. Without notes it is shown right away.
                    if (info.StatusCode == 0)
                    {
                        if (!string.IsNullOrEmpty(txt_Notes.Text))
                        {
                            await SaveDescToNotes(info.EntityId, "rsa_asset");
                        }

                        else
                        {
                            btn_Submit.IsVisible = false;
                            DependencyService.Get<IToast>().Msg("New Asset Added");
                            stack_done.IsVisible = true;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Error", "Please try again", "OK");
                        btn_Submit.IsEnabled = true;
                    }
                }
                catch (Exception)
                {
                    loader.IsVisible = false;
                    // If the exception is thrown after creation, for example inside
                    // SaveDescToNotes, EntityId is set and the button stays disabled. This
                    // prevents a second record from being created.
                    btn_Submit.IsEnabled = info.EntityId == null;
                }

            };

            // Done returns to the previous page.
            btn_done.Clicked += async (e, s) =>
            {
                await Navigation.PopAsync();
            };

            // Choosing "<Blank>" (index 0) does nothing, so the type list keeps whatever it
            // already holds.
            pkr_AssetSub.SelectedIndexChanged += async (e, s) =>
            {
                if (pkr_AssetSub.SelectedIndex > 0)
                {
                    try
                    {
                        pkr_AssetType.Items.Clear();
                        loader.IsVisible = true;
                        // Types are requested by the key of the chosen subcategory, using the same
                        // minus-one offset for the blank entry.
                        subType = await appAPI.GetAssetCatByEqupSubCat(this,
                                    subCat.payload[0].AssetEquip[pkr_AssetSub.SelectedIndex - 1].Key);
                        loader.IsVisible = false;
                        // Reading payload[0] throws if payload is null or empty. The empty catch
                        // then swallows the error, and the type picker stays cleared.
                        if (subType.payload[0].AssetEquip != null)
                        {
                            pkr_AssetType.IsEnabled = true;
                            pkr_AssetType.Items.Add("<Blank>");
                            foreach (var item in subType.payload[0].AssetEquip)
                            {

                                pkr_AssetType.Items.Add(item.Value);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            };

            // Selecting index 1 in GetAssetEquip fires this handler once during loading, so
            // subcategories for the first category load without any tap.
            pkr_AssetCat.SelectedIndexChanged += async (e, s) =>
            {
                if (pkr_AssetCat.SelectedIndex > 0)
                {
                    try
                    {
                        // Changing the top level reloads the second level and empties the third,
                        // which fills again once a new second-level item is chosen.
                        pkr_AssetSub.Items.Clear();
                        pkr_AssetType.Items.Clear();
                        loader.IsVisible = true;
                        // The call awaits while the user can still interact. The response replaces
                        // subCat, which Submit and the subcategory handler index into.
                        subCat = await appAPI.GetAssetEquipSubCat(this,
                                  assetCategories.payload[0].AssetEquip[pkr_AssetCat.SelectedIndex - 1].Key);

                        loader.IsVisible = false;
                        if (subCat.payload[0].AssetEquip != null)
                        {
                            pkr_AssetSub.IsEnabled = true;
                            pkr_AssetSub.Items.Add("<Blank>");
                            foreach (var item in subCat.payload[0].AssetEquip)
                            {
                                pkr_AssetSub.Items.Add(item.Value);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            };

            // This also fires when GetPropertyList preselects the property passed to the
            // constructor, which loads its features automatically.
            pkr_prop.SelectedIndexChanged += async (e, s) =>
            {
                if (pkr_prop.SelectedIndex > 0)
                {
                    try
                    {
                        dp_propFeature.Items.Clear();
                        loader.IsVisible = true;
                        // The feature list is a flat payload, indexed directly, unlike the
                        // category lists that sit under payload[0].
                        propfeature = await appAPI.GetPropfeaturebyPropID(this,
                                      System.Guid.Parse(propList.payload[pkr_prop.SelectedIndex - 1].propID));

                        // When there are no features, the picker stays empty, and Submit skips the
                        // feature field because the index cannot exceed 0.
                        if (propfeature.payload != null)
                        {
                            dp_propFeature.Items.Add("<Blank>");
                            foreach (var feature in propfeature.payload)
                            {
                                dp_propFeature.Items.Add(feature.PropCharacteristic);
                            }
                        }

                        loader.IsVisible = false;
                    }
                    catch (Exception)
                    {

                    }
                }
            };
        }


        /// <summary>
        /// Keeps the tenant list in ownerList, where Submit reads the chosen owner's key.
        /// </summary>
        private async Task GetAssetOwnerList()
        {
            // The loader is hidden before the list is checked. If payload[0] is missing, the
            // exception is swallowed and the owner picker stays empty.
            try
            {
                loader.IsVisible = true;
                ownerList = await appAPI.GetTenantList(this);
                loader.IsVisible = false;
                if (ownerList.payload[0].Tenantlist != null)
                {
                    pkr_AssetOwner.Items.Add("<Blank>");
                    foreach (var item in ownerList.payload[0].Tenantlist)
                    {

                        pkr_AssetOwner.Items.Add(item.Value);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Opens the tapped image full-size in a popup, using the PictureData that was bound to the
        /// tapped cell.
        /// </summary>
        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var image = (PictureData)e.Item;
            await PopupNavigation.Instance.PushAsync(new ImageViewer(image));
        }

        /// <summary>
        /// Fetches the images stored for an asset id and binds them to the flow list. The item's
        /// filename field is decoded as base64 image bytes, and each image is named by its running
        /// position "0", "1", and so on. The container height grows by 100 per image: three images
        /// give 300.
        /// </summary>
        private async Task GetUploadedImgData(string id)
        {
            var dataList = new List<PictureData>();

            AnimationLoader.IsVisible = true;
            var images = await appAPI.GetNodeImagebyAssetID(this, id);
            AnimationLoader.IsVisible = false;
            if (images.payload != null)
            {
                stack_img.HeightRequest = images.payload.Count * 100;
                stack_img.IsVisible = true;
                int i = 0;
                foreach (var item in images.payload)
                {

                    // FromBase64String throws FormatException on non-base64 text. This method has
                    // no catch, so the exception ends the image load.
                    byte[] imageAsBytes = Convert.FromBase64String(item.filename);
                    dataList.Add(new PictureData() { Name = (i++).ToString(), ImageBytes = imageAsBytes });
                }

                imglist.FlowItemsSource = dataList;
            }
            else
            {
                imglist.IsVisible = false;
            }
        }

        /// <summary>
        /// Fills the property picker with the staff user's properties. It optionally preselects
        /// propID, then loads suppliers in the same try, so a supplier failure is swallowed here as
        /// well.
        /// </summary>
        private async Task GetPropertyList(string propID)
        {
            try
            {
                pkr_prop.Items.Clear();
                loader.IsVisible = true;
                propList = await appAPI.GetPropertyListbyStaff(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                if (propList.payload != null)
                {
                    pkr_prop.Items.Add("<Blank>");
                    foreach (var item in propList.payload)
                    {
                        pkr_prop.Items.Add(item.PropName);
                    }
                    if (!string.IsNullOrEmpty(propID))
                    {
                        // A list position i maps to picker index i+1 because of the blank entry.
                        // For example, a match at i=0 selects index 1. Setting the index fires the
                        // property handler.
                        for (int i = 0; i < propList.payload.Count; i++)
                        {
                            if (propList.payload[i].propID == propID)
                            {
                                pkr_prop.SelectedIndex = i + 1;
                                break;
                            }
                        }
                    }
                }
                // Suppliers load only after the property request finishes, even when the property
                // payload is null.
                await GetSupplierList();
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// This method has no catch of its own. An empty payload or a failed call throws into the
        /// caller's catch, and the supplier picker then stays cleared.
        /// </summary>
        private async Task GetSupplierList()
        {
            loader.IsVisible = true;
            supplierList = await appAPI.GetSupplierList(this);
            loader.IsVisible = false;
            pkr_Supplier.Items.Clear();
            if(supplierList.payload[0].SuppList!=null)
            {
                pkr_Supplier.Items.Add("<Blank>");
                foreach (var item in supplierList.payload[0].SuppList)
                {
                    pkr_Supplier.Items.Add(item.Value);
                }
            }
        }

        /// <summary>
        /// Loads the top-level categories and selects the first real one at index 1, which cascades
        /// to the subcategory load. It then loads manufacturers.
        /// </summary>
        private async Task GetAssetEquip()
        {
            try
            {
                pkr_AssetCat.Items.Clear();
                loader.IsVisible = true;
                assetCategories = await appAPI.GetAssetCatStaff(this, BaseAPIs._UserID);
                loader.IsVisible = false;
                if (assetCategories.payload[0].AssetEquip != null)
                {
                    pkr_AssetCat.IsEnabled = true;

                    pkr_AssetCat.Items.Add("<Blank>");

                    foreach (var item in assetCategories.payload[0].AssetEquip)
                    {
                        pkr_AssetCat.Items.Add(item.Value);
                    }
                    pkr_AssetCat.SelectedIndex = 1;
                }

                await GetManufactureList();
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Fills the manufacturer and maintenance-responsibility pickers from one list, so both
        /// pickers share positions. The maintenance picker defaults to the entry whose name matches
        /// a fixed string.
        /// </summary>
        private async Task GetManufactureList()
        {
            pkr_Manufacture.Items.Clear();

            loader.IsVisible = true;
            ManufactureList = await appAPI.GetManufactureList(this, BaseAPIs._UserID);
            loader.IsVisible = false;
            if (ManufactureList.payload != null)
            {
                pkr_Manufacture.Items.Add("<Blank>");
                pkr_MainResponse.Items.Add("<Blank>");
                foreach (var item in ManufactureList.payload)
                {
                    pkr_Manufacture.Items.Add(item.Name);
                    pkr_MainResponse.Items.Add(item.Name);
                }
                // The loop does not break, so when several entries share the name, the last match
                // is the one selected.
                for (int i = 0; i < ManufactureList.payload.Count; i++)
                {
                    if (ManufactureList.payload[i].Name == "Civic Disability Services")
                    {
                        pkr_MainResponse.SelectedIndex = i + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Sends txt_Notes as a note on the new entity through a GET query string. The note text is
        /// escaped, but the id and entity name are passed as given. On a non-success status the
        /// asset is still shown as added, with a message that the notes were not saved.
        /// </summary>
        public async Task SaveDescToNotes(string entityID, string entityName)
        {
            // A new HttpClient is created for each call and is not reused elsewhere in this page.
            var client = new HttpClient();
            var uri = new Uri
             (BaseAPIs.BaseURL + "SubmitNoteDescription?description="
              + Uri.EscapeDataString(txt_Notes.Text ?? string.Empty) + "&entityId=" + entityID + "&EntityName=" + entityName);
            // The GET result is judged only by its status code. Exceptions from the request
            // propagate to the Submit handler's catch.
            var response = await client.GetAsync(uri);

            // The loader was already hidden by Submit, so this line keeps it hidden on either
            // branch.
            loader.IsVisible = false;
            if (response.IsSuccessStatusCode)
            {
                btn_Submit.IsVisible = false;
                DependencyService.Get<IToast>().Msg("New Asset Added");
                stack_done.IsVisible = true;
            }
            else
            {
                await DisplayAlert("Error", "New Asset Added, but the notes were not saved", "OK");
                btn_Submit.IsVisible = false;
                stack_done.IsVisible = true;
            }
        }
        #endregion
        /// <summary>
        /// Runs again when the page returns from Staff_UploadImage. When an asset exists, it
        /// reloads its images so new uploads appear.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (info.EntityId != null)
            {
                imglist.IsVisible = true;
                // The task is not awaited, so OnAppearing returns before the images load, and an
                // exception inside is not observed here.
                GetUploadedImgData(info.EntityId);
            }
        }
    }
}
