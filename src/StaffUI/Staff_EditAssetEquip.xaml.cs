/*
 * Lets staff edit an existing asset record. The constructor starts loading the lookup lists
 * (categories, manufacturers, properties, suppliers) and the notes, copies the asset's own values
 * into the form, and wires the handlers. Each picker gets a "<Blank>" entry at index 0 followed by
 * the items of a fetched list kept in a field, so picker index i maps to list item i - 1, and the
 * loaders preselect the asset's stored value the same way. Choosing a category, subcategory or
 * property fires a handler that fetches the dependent list, cascading down to subcategory type and
 * property feature. Submit builds a CRM_Entities update from the form, sends it, then saves the
 * notes text through a second request when there is any. Images are reloaded each time the page
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Civic.CivicAPIs;
using Civic.CivicUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.AppInterface;
using System.Net.Http;
using Plugin.Media;
using System.IO;
using Plugin.Media.Abstractions;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_EditAssetEquip : ContentPage
    {
        ImageSource _imageSource;
        IMedia _mediaPicker;
        Stream stream;
        /// <summary>
        /// The asset being edited; the list loaders compare its stored IDs with fetched keys to
        /// preselect pickers, and OnAppearing reads its AssetID to load images.
        /// </summary>
        AssetListInfo obj;
        AppAPIHandler appAPI = new AppAPIHandler();
        /// <summary>
        /// Last fetched category response; Submit and the category handler read
        /// payload[0].AssetEquip[SelectedIndex - 1], so it must match pkr_AssetCat's current items.
        /// </summary>
        AssetRootObject assetCategories = new AssetRootObject();
        /// <summary>
        /// Subcategories for the chosen category, replaced each time pkr_AssetCat changes;
        /// pkr_AssetSub's items are built from it in the same order.
        /// </summary>
        AssetRootObject subCat = new AssetRootObject();
        /// <summary>
        /// Subcategory types for the chosen subcategory, replaced each time pkr_AssetSub changes
        /// and read by Submit for pkr_AssetType.
        /// </summary>
        AssetRootObject subType = new AssetRootObject();
        PropertyListInfo propList = new PropertyListInfo();
        PropfeatureObj propfeature = new PropfeatureObj();
        /// <summary>
        /// One list feeds both the manufacturer and the maintenance-responsibility pickers, so one
        /// payload index serves either.
        /// </summary>
        ManufactureObj ManufactureList = new ManufactureObj();
        /// <summary>
        /// Result of the last update; its EntityId is the record the notes text is attached to.
        /// </summary>
        SubmitResponse info = new SubmitResponse();
        SupplierInfo supplierList = new SupplierInfo();
        TenantListInfo ownerList = new TenantListInfo();
        /// <summary>
        /// The loaders are started but not awaited, so each runs up to its first network call and
        /// the constructor goes on wiring handlers and filling fields from data while the lists are
        /// fetched.
        /// </summary>
        public Staff_EditAssetEquip(AssetListInfo data)
        {
            InitializeComponent();
            this.Title = data.AssetRegNo;
            // GetAssetEquip loads manufacturers after categories, and GetPropertyList loads
            // suppliers after properties, so four lists arrive from these two calls.
            GetAssetEquip();
            GetPropertyList();
         
            // Fills the notes box with the text already stored for this asset.
            GetNotesTextbyID(data.AssetID, "rsa_asset");
            // Tapping the calendar image focuses dp_Expire, which opens its date dialog.
            var imgTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            img_DatePicker.GestureRecognizers.Add(imgTap);
            imgTap.Tapped += (s, e) =>
            {
                dp_Expire.Focus();
            };
            dp_Expire.DateSelected += (e, s) =>
            {
                // Submit reads the warranty date from this label, not from dp_Expire.Date, so the
                // label must be written in the same dd-MM-yyyy form that Submit parses.
                lbl_DateExpire.Text = dp_Expire.Date.ToString("dd-MM-yyyy");
            };

            btn_PickImg.Clicked += async (e, s) =>
            {
                // Passes the asset ID, the entity name and a tag string to the upload page; when
                // it is popped, OnAppearing reloads the image list.
                await Navigation.PushAsync(new Staff_UploadImage(data.AssetID.ToString(), "rsa_asset", "*AfterTaskImage*"));
                
            };

            // The owner picker is shown, filled with the tenants, only while the asset is marked as
            // tenant-owned.
            sw_Owned.Toggled += async (e, s) =>
            {
                // The tenant list is awaited first, so the section is only shown once its picker
                // is filled.
                if(sw_Owned.IsToggled == true)
                {
                    await GetAssetOwnerList();
                    stack_AssetOwner.IsVisible = true;
                }
                else
                {
                    stack_AssetOwner.IsVisible = false;
                    pkr_AssetOwner.Items.Clear();
                }
            };

            btn_Submit.Clicked += async (e, s) =>
            {
                // Any exception, including Guid.Parse on a malformed key, lands in the catch,
                // which only hides the loader and re-enables Submit, showing no message.
                try
                {
                    CRM_Entities crmEntities = new CRM_Entities();
                    CRMReference AssetCatID = new CRMReference();
                    CRMReference AssetSubID = new CRMReference();
                    CRMReference AssetCatTypeID = new CRMReference();
                    CRMReference PropertyID = new CRMReference();
                    CRMReference PropFeature = new CRMReference();
                    CRMReference Manu = new CRMReference();
                    CRMReference MainRes = new CRMReference();
                    CRMReference AssetOwner = new CRMReference();
                    CRMReference Supplier = new CRMReference();
                    CRMReference OwnerDetail = new CRMReference();
                    // Each field key is added once; Dictionary.Add throws on a duplicate key,
                    // which would end in the catch.
                    crmEntities.fields = new Dictionary<string, CRMField>();
                  

                    // Index 0 is "<Blank>" and -1 means nothing chosen; both send the field with
                    // type "null" to clear the lookup. Index i > 0 maps to payload item i - 1,
                    // e.g. index 3 takes the third category.
                    if (pkr_AssetCat.SelectedIndex > 0)
                    {
                        AssetCatID.id = Guid.Parse(assetCategories.payload[0].AssetEquip[pkr_AssetCat.SelectedIndex - 1].Key);
                        AssetCatID.RelatedEntityName = "rsabuild_asset_category1";
                        crmEntities.fields.Add("rsabuild_asset_category", new CRMField(null, "Guid", AssetCatID));
                    }
                    else
                    {
                        crmEntities.fields.Add("rsabuild_asset_category", new CRMField(null, "null", null));
                    }

                    if (pkr_AssetSub.SelectedIndex > 0)
                    {
                        AssetSubID.id = Guid.Parse(subCat.payload[0].AssetEquip[pkr_AssetSub.SelectedIndex - 1].Key);
                        AssetSubID.RelatedEntityName = "rsabuild_asset_subcategory";
                        crmEntities.fields.Add("rsabuild_asset_subcategory", new CRMField(null, "Guid", AssetSubID));
                    }
                    else
                    {
                        crmEntities.fields.Add("rsabuild_asset_subcategory", new CRMField(null, "null", null));
                    }

                    if (pkr_AssetType.SelectedIndex > 0)
                    {
                        AssetCatTypeID.id = Guid.Parse(subType.payload[0].AssetEquip[pkr_AssetType.SelectedIndex - 1].Key);
                        AssetCatTypeID.RelatedEntityName = "rsabuild_asset_subcategory_type";
                        crmEntities.fields.Add("rsabuild_asset_subcategory_type", new CRMField(null, "Guid", AssetCatTypeID));
                    }
                    else
                    {
                        crmEntities.fields.Add("rsabuild_asset_subcategory_type", new CRMField(null, "null", null));
                    }

                    if (pkr_prop.SelectedIndex > 0)
                    {
                        PropertyID.id = Guid.Parse(propList.payload[pkr_prop.SelectedIndex - 1].propID);
                        PropertyID.RelatedEntityName = "rsabuild_building";
                        crmEntities.fields.Add("rsabuild_building", new CRMField(null, "Guid", PropertyID));
                    }
                    else
                    {
                        crmEntities.fields.Add("rsabuild_building", new CRMField(null, "null", null));
                    }

                    if (dp_propFeature.SelectedIndex > 0)
                    {
                        PropFeature.id = Guid.Parse(propfeature.payload[dp_propFeature.SelectedIndex - 1].PropfeatureID);
                        PropFeature.RelatedEntityName = "rsabuild_profile_property_characteristic";
                        crmEntities.fields.Add("rsabuild_property_feature", new CRMField(null, "Guid", PropFeature));
                    }
                    else
                    {
                        crmEntities.fields.Add("rsabuild_property_feature", new CRMField(null, "null", null));
                    }

                    if (pkr_Manufacture.SelectedIndex > 0)
                    {
                        // AccountID is assigned as-is, without Guid.Parse, unlike the string keys
                        // of the other lists.
                        Manu.id = ManufactureList.payload[pkr_Manufacture.SelectedIndex - 1].AccountID;
                        Manu.RelatedEntityName = "account";
                        crmEntities.fields.Add("rsandis_manufacturer", new CRMField(null, "Guid", Manu));
                    }
                    else
                    {
                        crmEntities.fields.Add("rsandis_manufacturer", new CRMField(null, "null", null));
                    }

                    // Uses ManufactureList because both pickers were filled from it in the same
                    // order. With no else branch, a blank choice sends no field for it, unlike
                    // most other lookups.
                    if (pkr_MainResponse.SelectedIndex > 0)
                    {
                        MainRes.id = ManufactureList.payload[pkr_MainResponse.SelectedIndex - 1].AccountID;
                        MainRes.RelatedEntityName = "account";
                        crmEntities.fields.Add("rsabuild_maintenance_responsibility", new CRMField(null, "Guid", MainRes));
                    }

                    if (pkr_AssetOwner.SelectedIndex > 0)
                    {
                        AssetOwner.id = Guid.Parse(ownerList.payload[0].Tenantlist[pkr_AssetOwner.SelectedIndex - 1].Key);
                        AssetOwner.RelatedEntityName = "contact";
                        crmEntities.fields.Add("rsabuild_owner_contact", new CRMField(null, "Guid", AssetOwner));
                    }
                    // The stored owner is not shown on this page, so it is cleared only when the
                    // owner picker is open with "<Blank>" or nothing picked.
                    else if (sw_Owned.IsToggled)
                    {
                        crmEntities.fields.Add("rsabuild_owner_contact", new CRMField(null, "null", null));
                    }

                    if (pkr_Supplier.SelectedIndex > 0)
                    {
                        Supplier.id = Guid.Parse(supplierList.payload[0].SuppList[pkr_Supplier.SelectedIndex - 1].Key);
                        Supplier.RelatedEntityName = "account";
                        crmEntities.fields.Add("rsabuild_assetequipsupplier", new CRMField(null, "Guid", Supplier));
                    }
                    else
                    {
                        crmEntities.fields.Add("rsabuild_assetequipsupplier", new CRMField(null, "null", null));
                    }

                    // The record's ownerid is set to the signed-in user, who is also recorded as
                    // createdby.
                    OwnerDetail.id = Civic.CivicAPIs.BaseAPIs._UserID;
                    OwnerDetail.RelatedEntityName = "systemuser";
                    // RecordId selects the existing asset to update rather than creating one.
                    crmEntities.RecordId = data.AssetID;
                    crmEntities.EntityLogicalName = "rsa_asset";
                    crmEntities.createdby = Civic.CivicAPIs.BaseAPIs._UserID;
                    crmEntities.UserType = "systemuser";

                   // Switch on maps to option value 866760000 and off to 866760001; the
                   // constructor reads the stored values back using the same pair.
                   var selectedIsClean = sw_IsClean.IsToggled == true ? 866760000 : 866760001;
                   var selectedIsWorking = sw_IsWorking.IsToggled == true ? 866760000 : 866760001;
                    var selectedIsUndamaged = sw_IsUndamaged.IsToggled == true ? 866760000 : 866760001;
                    crmEntities.fields.Add("rsa_name", new CRMField(txt_title.Text, "String", null));
                    crmEntities.fields.Add("rsabuild_assetequipmentdescription", new CRMField(txt_desc.Text, "String", null));
                    crmEntities.fields.Add("rsandis_cost_centre", new CRMField(txt_Cost.Text, "String", null));
                    crmEntities.fields.Add("rsandis_model", new CRMField(txt_Model.Text, "String", null));
                    crmEntities.fields.Add("rsandis_asset_serial_number", new CRMField(txt_SerialNo.Text, "String", null));
                    // The label stays empty when no warranty date was stored and none was picked;
                    // then no warranty field is sent at all.
                    if (!string.IsNullOrEmpty(lbl_DateExpire.Text))
                    {
                        crmEntities.fields.Add("rsabuild_warrantyexpires", new CRMField((DateTime.ParseExact(lbl_DateExpire.Text, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture)), "DateTime", null));
                    }
                    crmEntities.fields.Add("ownerid", new CRMField(null, "Guid", OwnerDetail));
                    crmEntities.fields.Add("rsabuild_clean", new CRMField(selectedIsClean, "OptionSet", null));
                    crmEntities.fields.Add("rsabuild_working", new CRMField(selectedIsWorking, "OptionSet", null));
                    crmEntities.fields.Add("rsabuild_undamaged", new CRMField(selectedIsUndamaged, "OptionSet", null));

                    // Disabled before the call so a second tap cannot send the update twice while
                    // it runs.
                    btn_Submit.IsEnabled = false;
                    loader.IsVisible = true;
                    info = await appAPI.UpdateServiceReq(this, crmEntities);
                    loader.IsVisible = false;
                    // StatusCode 0 is treated as success; anything else shows the retry alert and
                    // re-enables Submit.
                    if (info.StatusCode == 0)
                    {
                        if (!string.IsNullOrEmpty(txt_Notes.Text))
                        {
                            // SaveDescToNotes shows the success toast or the error alert itself,
                            // so this branch adds no message of its own.
                            await SaveDescToNotes(info.EntityId, "rsa_asset");
                        }
                        else
                        {
                            btn_Submit.IsVisible = false;
                            DependencyService.Get<IToast>().Msg("Asset Record Updated");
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
                    btn_Submit.IsEnabled = true;
                }
            };

            // The text fields are filled from the asset here, while the lookup lists may still be
            // loading.
            obj = data;
            txt_title.Text = obj.AssetName;
            txt_desc.Text = obj.Description;
            txt_Cost.Text = obj.CostCenter;
            txt_Model.Text = obj.Assetmodel;
            txt_SerialNo.Text = obj.AssetSerialNumber;
            // Only the value 866760000 turns a switch on; any other stored value leaves it off.
            sw_IsClean.IsToggled = obj.Clean == 866760000 ? true : false;
            sw_IsWorking.IsToggled = obj.IsWorking == 866760000 ? true : false;
            sw_IsUndamaged.IsToggled = obj.IsDamaged == 866760000 ? true : false;
            // The default DateTime value marks that no warranty date is stored; then the label
            // stays empty and the picker keeps its own date.
            if (obj.WarrantyExpires != DateTime.Parse("01/01/0001 00:00:00"))
            {
                dp_Expire.Date = obj.WarrantyExpires;
                lbl_DateExpire.Text = obj.WarrantyExpires.ToString("dd-MM-yyyy");
            }


            // Fires when the category handler preselects the stored subcategory as well as on a
            // user choice. It loads that subcategory's types and preselects the stored type. Index
            // 0 or -1 does nothing, leaving the type list as it was.
            pkr_AssetSub.SelectedIndexChanged += async (e, s) =>
            {
                if (pkr_AssetSub.SelectedIndex > 0)
                {
                    try
                    {
                        // Cleared before the fetch so types of the previous subcategory are not
                        // mixed with the new ones.
                        pkr_AssetType.Items.Clear();
                        loader.IsVisible = true;
                        subType = await appAPI.GetAssetCatByEqupSubCat(this, subCat.payload[0].AssetEquip[pkr_AssetSub.SelectedIndex - 1].Key);
                        loader.IsVisible = false;
                        // A null list leaves the type picker empty and its state unchanged.
                        if (subType.payload[0].AssetEquip != null)
                        {
                            pkr_AssetType.IsEnabled = true;
                            pkr_AssetType.Items.Add("<Blank>");
                            foreach (var value in subType.payload[0].AssetEquip)
                            {
                                pkr_AssetType.Items.Add(value.Value);
                            }
                            for (int i = 0; i < subType.payload[0].AssetEquip.Count; i++)
                            {
                                if (subType.payload[0].AssetEquip[i].Key == obj.AssetSubCategoryType.ToString())
                                {
                                    pkr_AssetType.SelectedIndex = i + 1;
                                }
                            }
                        }


                    }
                    catch (Exception)
                    {

                    }
                }
            };
            // Fires when GetAssetEquip preselects the stored category, starting the cascade:
            // subcategories load, the stored subcategory is selected, and that in turn loads the
            // types.
            pkr_AssetCat.SelectedIndexChanged += async (e, s) =>
            {
                if (pkr_AssetCat.SelectedIndex > 0)
                {
                    try
                    {
                        // Both are cleared because the types belong to the old subcategory and
                        // would no longer match subType.
                        pkr_AssetSub.Items.Clear();
                        pkr_AssetType.Items.Clear();
                        loader.IsVisible = true;
                        subCat = await appAPI.GetAssetEquipSubCat(this, assetCategories.payload[0].AssetEquip[pkr_AssetCat.SelectedIndex - 1].Key);
                        loader.IsVisible = false;
                        if (subCat.payload[0].AssetEquip != null)
                        {
                            pkr_AssetSub.IsEnabled = true;
                            pkr_AssetSub.Items.Add("<Blank>");
                            foreach (var value in subCat.payload[0].AssetEquip)
                            {
                                pkr_AssetSub.Items.Add(value.Value);
                            }
                            for (int i = 0; i < subCat.payload[0].AssetEquip.Count; i++)
                            {
                                if (subCat.payload[0].AssetEquip[i].Key == obj.AssetSubCategory.ToString())
                                {
                                    pkr_AssetSub.SelectedIndex = i + 1;
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }
                }
            };
            // Fires when GetPropertyList preselects the stored property or the user picks one, and
            // loads that property's features, preselecting the stored feature.
            pkr_prop.SelectedIndexChanged += async (e, s) =>
            {
                if (pkr_prop.SelectedIndex > 0)
                {
                    try
                    {
                        dp_propFeature.Items.Clear();
                        loader.IsVisible = true;
                        propfeature = await appAPI.GetPropfeaturebyPropID(this, Guid.Parse(propList.payload[pkr_prop.SelectedIndex - 1].propID));
                        // The loader is hidden at the end whether or not features came back; an
                        // exception leaves it showing.
                        if(propfeature.payload != null)
                        {
                            dp_propFeature.Items.Add("<Blank>");
                            foreach (PropfeaturePayload feature in propfeature.payload)
                            {

                                dp_propFeature.Items.Add(feature.PropCharacteristic);
                            }
                            for (int i = 0; i < propfeature.payload.Count; i++)
                            {
                                if (propfeature.payload[i].PropfeatureID == obj.PropertyFeature.ToString())
                                {
                                    dp_propFeature.SelectedIndex = i + 1;
                                }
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
        /// Loads the notes for the record; each payload entry's FileName overwrites the box, so the
        /// last entry's text is what appears. Errors are ignored and the box keeps its text.
        /// </summary>
        private async Task GetNotesTextbyID(Guid assetID,string entityname)
        {
            try
            {
                loader.IsVisible = true;
                var text = await appAPI.GetNotesText(this, assetID, entityname);
                loader.IsVisible = false;
                if (text.StatusCode == 0)
                {
                    foreach (var asset in text.payload)
                    {
                      txt_Notes.Text = asset.FileName;
                    }
                }
             
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Keeps the tenant list in ownerList, where Submit reads the chosen owner's key.
        /// </summary>
        private async Task GetAssetOwnerList()
        {
            try
            {
                pkr_AssetOwner.Items.Clear();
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
                loader.IsVisible = false;
            }
        }
        /// <summary>
        /// Opens the tapped picture in an ImageViewer popup, pushed with animation.
        /// </summary>
        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (PictureData)e.Item;
            ImageViewer viewer = new ImageViewer(item);
            await PopupNavigation.Instance.PushAsync(viewer, true);


        }
        /// <summary>
        /// Each payload entry's filename field carries base64 image data, decoded to bytes. Entries
        /// are named by a running index "0", "1", and so on. For n images the stack is given 100 *
        /// n units of height, e.g. three images get 300.
        /// </summary>
        private async Task GetUploadedImgData(string id)
        {
            List<PictureData> pictures = new List<PictureData>();
            AnimationLoader.IsVisible = true;
            var receievdImg = await appAPI.GetNodeImagebyAssetID(this, id);
            AnimationLoader.IsVisible = false;
            if (receievdImg.payload != null)
            {
                stack_img.HeightRequest = receievdImg.payload.Count * 100;
                stack_img.IsVisible = true;
                int i = 0;
                foreach (var asset in receievdImg.payload)
                {
                    byte[] file = Convert.FromBase64String(asset.filename);
                    pictures.Add(new PictureData { Name = (i++).ToString(), ImageBytes = file });


                }
                imglist.FlowItemsSource = pictures;
            }
            else
            {
                // A null payload hides the list; OnAppearing sets it visible again before the next
                // load.
                imglist.IsVisible = false;
            }
        }
        /// <summary>
        /// Sends the notes text as a GET query to SubmitNoteDescription. The description is
        /// URL-escaped, with null sent as empty, while the id and entity name are appended as
        /// given. It is called only from Submit after a successful update and ends that flow:
        /// success hides Submit and shows a toast, failure alerts and re-enables it. Exceptions
        /// from GetAsync reach Submit's catch.
        /// </summary>
        public async Task SaveDescToNotes(string entityID, string entityName)
        {
            HttpClient client = new HttpClient();
            Uri NotesSave = new Uri(BaseAPIs.BaseURL + "SubmitNoteDescription?description=" + Uri.EscapeDataString(txt_Notes.Text ?? string.Empty) + "&entityId=" + entityID + "&EntityName=" + entityName);
            var result = await client.GetAsync(NotesSave);
            loader.IsVisible = false;
            if (result.IsSuccessStatusCode)
            {
                btn_Submit.IsVisible = false;
                DependencyService.Get<IToast>().Msg("Asset Record Updated");
            }
            else
            {
                await DisplayAlert("Error", "Please try again", "OK");
                btn_Submit.IsEnabled = true;
            }

        }
        /// <summary>
        /// Loads the categories for the signed-in user and preselects the stored one, then loads
        /// manufacturers. Because GetManufactureList is awaited inside this try, an exception in
        /// the category step skips the manufacturer load as well.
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
                    foreach (var value in assetCategories.payload[0].AssetEquip)
                    {
                        pkr_AssetCat.Items.Add(value.Value);
                    }
                    for (int i = 0; i < assetCategories.payload[0].AssetEquip.Count; i++)
                    {
                        // Setting SelectedIndex fires the category handler, which fetches the
                        // subcategories.
                        if (assetCategories.payload[0].AssetEquip[i].Key == obj.AssetCategory.ToString())
                        {
                            pkr_AssetCat.SelectedIndex = i + 1;
                        }
                    }
                }
              
                await GetManufactureList();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Has no try of its own, so its exceptions end silently in GetAssetEquip's catch. Both
        /// pickers get identical items, so an index in either maps to the same payload entry.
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
                foreach (var value in ManufactureList.payload)
                {
                    pkr_Manufacture.Items.Add(value.Name);
                    pkr_MainResponse.Items.Add(value.Name);
                }
                for (int i = 0; i < ManufactureList.payload.Count; i++)
                {
                    // AccountID is compared directly with the stored manufacturer and
                    // responsibility IDs, with no string conversion.
                    if (ManufactureList.payload[i].AccountID == obj.Manufacturer)
                    {
                        pkr_Manufacture.SelectedIndex = i + 1;
                    }
                    if (ManufactureList.payload[i].AccountID == obj.MainResponsibility)
                    {
                        pkr_MainResponse.SelectedIndex = i + 1;
                    }
                }
            }
        }
        /// <summary>
        /// Loads the properties for the signed-in user, preselects the stored one, then loads
        /// suppliers in the same try.
        /// </summary>
        private async Task GetPropertyList()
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
                    foreach (PropertyListPayload item in propList.payload)
                    {
                        pkr_prop.Items.Add(item.PropName);
                    }
                    for (int i = 0; i < propList.payload.Count; i++)
                    {
                        if (propList.payload[i].propID == obj.Property.ToString())
                        {
                            // Setting SelectedIndex fires the property handler, which loads that
                            // property's features.
                            pkr_prop.SelectedIndex = i + 1;
                        }
                    }
                }
                await GetSupplierList();

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Unlike the other loaders it passes no user ID. Its exceptions end silently in
        /// GetPropertyList's catch.
        /// </summary>
        private async Task GetSupplierList()
        {
            
            loader.IsVisible = true;
            supplierList = await appAPI.GetSupplierList(this);
            loader.IsVisible = false;
            pkr_Supplier.Items.Clear();
            if (supplierList.payload[0].SuppList != null)
            {
                pkr_Supplier.Items.Add("<Blank>");
                foreach (var value in supplierList.payload[0].SuppList)
                {
                    pkr_Supplier.Items.Add(value.Value);
                }
            }
            // Preselects the stored supplier, at picker index i + 1 past the "<Blank>" entry.
            for (int i = 0; i < supplierList.payload[0].SuppList.Count; i++)
            {
                if (supplierList.payload[0].SuppList[i].Key == obj.SupplierID.ToString())
                {
                    pkr_Supplier.SelectedIndex = i + 1;
                }
            }
        }
        /// <summary>
        /// Runs on first show and again whenever the page returns to view, e.g. after
        /// Staff_UploadImage is popped, so newly uploaded images appear.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
           
                imglist.IsVisible = true;
                // Not awaited, so OnAppearing returns before the images arrive.
                GetUploadedImgData(obj.AssetID.ToString());
          
        }
    }

}
