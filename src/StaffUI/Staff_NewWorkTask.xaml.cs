/*
 * Builds a new operational task from a staff form and submits it as one record. The constructor
 * starts loading task categories, then requesting contacts, and in parallel the staff member's
 * properties, then wires the picker and button handlers. Choosing a property loads its features,
 * assets and site manager/maintenance lookup into fields that the create handler reads later. The
 * create handler maps each picker's selected index back into the payload that filled that picker,
 * so item order and payload order must stay the same. The response it keeps gives its entity id to
 * the image upload button and to the image reload in OnAppearing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Civic.AppInterface;
using Civic.CivicAPIs;
using Civic.CivicUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    //Staff_NewWorkTask.xaml - work task creation UI
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_NewWorkTask : ContentPage
    {
        /// <summary>
        /// Filled by GetRoomFacilitySpace, whose entries are appended to pkr_RFS.
        /// </summary>
        AssetRootObject RFInfo = new AssetRootObject();
        AppAPIHandler appAPI = new AppAPIHandler();
        PropertyListInfo propList = new PropertyListInfo();
        /// <summary>
        /// pkr_RFS holds "&lt;Blank&gt;" at index 0 ahead of these features, so feature n sits at
        /// picker index n + 1.
        /// </summary>
        PropfeatureObj propfeatList = new PropfeatureObj();
        AssetEquipInfo relatedAsset = new AssetEquipInfo();
        /// <summary>
        /// Category picker items are added in payload[0].Task order, so the picker index is also
        /// the index into that list.
        /// </summary>
        WorkTaskCatInfo TaskList = new WorkTaskCatInfo();
        GetTenantobj tenantlist = new GetTenantobj();
        TaskSubCatObj subCatObj = new TaskSubCatObj();
        /// <summary>
        /// Starts with no EntityId; after a create it carries the new record's id for image upload
        /// and reload.
        /// </summary>
        SubmitResponse res = new SubmitResponse();
        /// <summary>
        /// Replaced on every property selection and read only when the task is submitted.
        /// </summary>
        AutoPopulateMainResSitemgrInfo MainResSitemgrInfo = new AutoPopulateMainResSitemgrInfo();

        public Staff_NewWorkTask(string propID)
        {
            InitializeComponent();
            // The binding context gets its own instance; this one is kept for the Urkey and flxKey
            // arrays read at submit.
            PkrUrgencyandReqList pickerOptions = new PkrUrgencyandReqList();
            this.BindingContext = new PkrUrgencyandReqList();
            // Neither call is awaited, so the constructor returns while categories, contacts and
            // properties load, each method toggling the loader itself.
            GetTaskCategory();
            GetPropertyList(propID);
            // A property passed in is preselected by GetPropertyList; locking the picker keeps the
            // task on that property.
            if (!string.IsNullOrEmpty(propID))
            {
                pkr_Prop.IsEnabled = false;
            }

            // The subcategory list depends on the category: it is cleared first, hidden for
            // "Inspection", and otherwise fetched by the category's key.
            pkr_category.SelectedIndexChanged += async (e, s) =>
            {
                try
                {
                    pkr_Subcategory.Items.Clear();
                    // SelectedIndex is -1 when nothing is chosen, so the payload is only indexed
                    // for a real selection.
                    if (pkr_category.SelectedIndex >= 0)
                    {
                        if (TaskList.payload[0].Task[pkr_category.SelectedIndex].Value != "Inspection")
                        {
                            lbl_TaskSubCategory.IsVisible = true;
                            pkr_Subcategory.IsVisible = true;
                            loader.IsVisible = true;
                            subCatObj = await appAPI.GetTaskSubCategory(this, TaskList.payload[0].Task[pkr_category.SelectedIndex].Key);
                            loader.IsVisible = false;
                            // Subcategory picker items follow payload[0].Task order, which the
                            // submit handler relies on when it reads the key back.
                            if (subCatObj.payload[0].Task != null)
                            {
                                foreach (TaskSubCatInfo dat in subCatObj.payload[0].Task)
                                {
                                    pkr_Subcategory.Items.Add(dat.Value);
                                }
                            }
                        }
                        else
                        {
                            lbl_TaskSubCategory.IsVisible = false;
                            pkr_Subcategory.IsVisible = false;
                        }
                    }
                }
                catch (Exception)
                {
                    // A failed fetch leaves the subcategory picker empty and only hides the
                    // loader.
                    loader.IsVisible = false;
                }
            };
            btn_Done.Clicked += async (e, s) =>
            {
                await Navigation.PopAsync();
            };
            btn_Upload.Clicked += async (e, s) =>
            {
                // EntityId is only set after a successful create, so uploading is possible only
                // once the task exists.
                if (res.EntityId != null)
                {
                    await Navigation.PushAsync(new Staff_UploadImage(res.EntityId, "rsa_whs_operationaltask", "*BeforeTaskImage*"));
                }
            };

            btn_CreateNew.Clicked += async (e, s) =>
            {
                // A subcategory is required only while its label is visible, that is, when the
                // category is not "Inspection". Property feature, requesting contact and related
                // asset stay optional.
                if (pkr_category.SelectedIndex >= 0 && (lbl_TaskSubCategory.IsVisible == true ? pkr_Subcategory.SelectedIndex >= 0 : true) && !string.IsNullOrEmpty(txt_Title.Text)
                   && !string.IsNullOrEmpty(txt_desc.Text) && pkr_Prop.SelectedIndex >= 0 && pkr_priority.SelectedIndex >= 0)
                {
                    try
                    {
                        CRM_Entities body = new CRM_Entities();

                        CRMReference taskCategory = new CRMReference();
                        CRMReference prop = new CRMReference();
                        CRMReference pfs = new CRMReference();
                        CRMReference reqCont = new CRMReference();
                        CRMReference relAsset = new CRMReference();
                        CRMReference taskSubCategory = new CRMReference();

                        CRMReference maintenanceResp = new CRMReference();
                        CRMReference primaryOnSite = new CRMReference();
                        //prepare field data
                        body.fields = new Dictionary<string, CRMField>();
                        // These ids come from the site manager lookup done when a property is
                        // chosen. Each field is sent only when the lookup has a row and its id is
                        // present.
                        if (MainResSitemgrInfo.payload?.Count > 0 && !string.IsNullOrEmpty(MainResSitemgrInfo.payload[0].MaintenanceId))
                        {
                            maintenanceResp.id = Guid.Parse(MainResSitemgrInfo.payload[0].MaintenanceId);
                            maintenanceResp.RelatedEntityName = "account";
                            body.fields.Add("rsabuild_maintenanceresponsibility", new CRMField(null, "Guid", maintenanceResp));
                        }
                        if (MainResSitemgrInfo.payload?.Count > 0 && !string.IsNullOrEmpty(MainResSitemgrInfo.payload[0].SiteManagerID))
                        {
                            primaryOnSite.id = Guid.Parse(MainResSitemgrInfo.payload[0].SiteManagerID);
                            primaryOnSite.RelatedEntityName = "contact";
                            body.fields.Add("rsa_person_responsible", new CRMField(null, "Guid", primaryOnSite));
                            body.fields.Add("rsabuild_primary_onsite_contact", new CRMField(null, "Guid", primaryOnSite));
                        }
                     
                        // Already guaranteed by the validation above; the key is assigned as it
                        // is, while the ids below go through Guid.Parse.
                        if (pkr_category.SelectedIndex >= 0)
                        {
                            taskCategory.id = TaskList.payload[0].Task[pkr_category.SelectedIndex].Key;
                            taskCategory.RelatedEntityName = "rsa_whs_taskcategory";
                            body.fields.Add("rsa_whs_taskcategory", new CRMField(null, "Guid", taskCategory));                           
                        }
                        // A hidden subcategory picker may still hold an old selection, so
                        // visibility is checked before its index is used.
                        if (pkr_Subcategory.IsVisible == true)
                        {
                            if (pkr_Subcategory.SelectedIndex >= 0)
                            {
                                taskSubCategory.id = Guid.Parse(subCatObj.payload[0].Task[pkr_Subcategory.SelectedIndex].Key);
                                taskSubCategory.RelatedEntityName = "rsa_whs_tasksubcategory";
                                body.fields.Add("rsa_whs_tasksubcategory", new CRMField(null, "Guid", taskSubCategory));
                            }
                        }
                        if (pkr_Prop.SelectedIndex >= 0)
                        {
                            prop.id = Guid.Parse(propList.payload[pkr_Prop.SelectedIndex].propID);
                            prop.RelatedEntityName = "rsabuild_building";
                            body.fields.Add("rsabuild_building", new CRMField(null, "Guid", prop));
                        }
                        // Index 0 is "<Blank>", so choosing it sends no feature. For example,
                        // picker index 2 reads payload[1].
                        if (pkr_RFS.SelectedIndex > 0)
                        {
                            pfs.id = Guid.Parse(propfeatList.payload[pkr_RFS.SelectedIndex - 1].PropfeatureID);
                            pfs.RelatedEntityName = "rsabuild_profile_property_characteristic";
                            body.fields.Add("rsabuild_property_feature", new CRMField(null, "Guid", pfs));
                        }
                        if (pkr_reqContact.SelectedIndex >= 0)
                        {
                            // Requesting contacts come from payload[0].Tenantlist, loaded in the
                            // same order as the picker items.
                            reqCont.id = Guid.Parse(tenantlist.payload[0].Tenantlist[pkr_reqContact.SelectedIndex].Key);
                            reqCont.RelatedEntityName = "contact";
                            body.fields.Add("rsabuild_requesting_contact", new CRMField(null, "Guid", reqCont));
                        }
                        if (pkr_RelAsset.SelectedIndex >= 0)
                        {
                            relAsset.id = Guid.Parse(relatedAsset.payload[pkr_RelAsset.SelectedIndex].AssetID);
                            relAsset.RelatedEntityName = "rsa_asset";
                            body.fields.Add("rsabuild_related_asset", new CRMField(null, "Guid", relAsset));
                        }

                        body.EntityLogicalName = "rsa_whs_operationaltask";
                        // The record is attributed to the logged-in staff user, whose id is also
                        // used for every list lookup on this page.
                        body.createdby = BaseAPIs._UserID;
                        body.UserType = "systemuser";
                        body.fields.Add("rsa_whs_name", new CRMField(txt_Title.Text, "String", null));
                        body.fields.Add("rsa_whs_description", new CRMField(txt_desc.Text, "String", null));
                        if (pkr_priority.SelectedIndex >= 0)
                        {
                            // One priority choice sets two option sets from parallel arrays. For
                            // example, index 1 sends Urkey[1] as urgency and flxKey[1] as timing
                            // flexibility.
                            body.fields.Add("rsabuild_urgency", new CRMField(pickerOptions.Urkey[pkr_priority.SelectedIndex], "OptionSet", null));
                            body.fields.Add("rsabuild_timing_flexibility", new CRMField(pickerOptions.flxKey[pkr_priority.SelectedIndex], "OptionSet", null));
                        }
                        // Notes are optional and are sent as whatever the field holds.
                        body.fields.Add("rsabuild_personal_notes", new CRMField(txt_Notes.Text, "String", null));
                        loader.IsVisible = true;
                        res = await appAPI.NewServiceReq(this, body);
                        loader.IsVisible = false;
                        // A StatusCode of 0 is treated as success; any other value leaves the form
                        // in place so it can be sent again.
                        if (res.StatusCode == 0)
                        {
                            // Hiding the create button stops a second submit of the same task;
                            // stack_done then offers the follow-up actions.
                            btn_CreateNew.IsVisible = false;
                            DependencyService.Get<IToast>().Msg("Work task created");
                            stack_done.IsVisible = true;
                        }
                        else
                        {
                            await DisplayAlert("Error", "Try again", "OK");
                        }

                    }
                    catch (Exception)
                    {
                        // Failures such as a Guid.Parse FormatException or a failed request only
                        // hide the loader and show no message.
                        loader.IsVisible = false;
                    }
                }
                else
                {
                    DependencyService.Get<IToast>().Msg("Please fill all mandatory fields");
                }

            };
            // Selecting a property reloads its features, then its assets, then the site manager
            // lookup, one after another. Setting the index from GetPropertyList fires this handler
            // too, so a preselected property loads the same way.
            pkr_Prop.SelectedIndexChanged += async (e, s) =>
            {
                try
                {
                    if (pkr_Prop.SelectedIndex >= 0)
                    {
                        await GetPropertyFeaturebyPropID(propList.payload[pkr_Prop.SelectedIndex].propID);
                        await GetAssetListByPropID(propList.payload[pkr_Prop.SelectedIndex].propID);
                        await GetSiteMgrandMaintenance(propList.payload[pkr_Prop.SelectedIndex].propID);
                    }
                }
                catch (Exception)
                {
                    loader.IsVisible = false;
                }
            };


        }

        /// <summary>
        /// The result replaces the previous property's lookup; the submit handler reads its
        /// MaintenanceId and SiteManagerID.
        /// </summary>
        async Task GetSiteMgrandMaintenance(string propID)
        {
            loader.IsVisible = true;
            MainResSitemgrInfo = await appAPI.GetSiteMgrandMaintenance(this, propID);
            loader.IsVisible = false;
        }
        /// <summary>
        /// Properties are listed for the current user in payload order. If an id was passed in, the
        /// first matching entry is selected; with no match nothing is selected and the user must
        /// choose.
        /// </summary>
        async Task GetPropertyList(string propID)
        {
            loader.IsVisible = true;
            propList = await appAPI.GetPropertyListbyStaff(this, BaseAPIs._UserID);
            loader.IsVisible = false;
            if (propList.payload != null)
            {
                foreach (var dt in propList.payload)
                {
                    pkr_Prop.Items.Add(dt.PropName);
                }
                if (!string.IsNullOrEmpty(propID))
                {
                    for (int i = 0; i < propList.payload.Count; i++)
                    {
                        if (propList.payload[i].propID == propID)
                        {
                            pkr_Prop.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// On status 0 the entries from payload[0].AssetEquip are appended to pkr_RFS and the
        /// picker is enabled; existing items are kept.
        /// </summary>
        async Task GetRoomFacilitySpace(string id)
        {
            loader.IsVisible = true;
            RFInfo = await appAPI.GetRoomSpacebyPropID(this, id);
            loader.IsVisible = false;
            if (RFInfo.StatusCode == 0)
            {
                pkr_RFS.IsEnabled = true;
                foreach (var dat in RFInfo.payload[0].AssetEquip)
                {
                    pkr_RFS.Items.Add(dat.Value);

                }
            }

        }
        /// <summary>
        /// Clearing first means a change of property replaces the list, and "&lt;Blank&gt;" is
        /// re-added at index 0 to stand for no feature. Guid.Parse throws on an id that is not a
        /// GUID, which the caller's catch absorbs.
        /// </summary>
        async Task GetPropertyFeaturebyPropID(string iD)
        {
            pkr_RFS.Items.Clear();
            loader.IsVisible = true;
            pkr_RFS.Items.Add("<Blank>");
            propfeatList = await appAPI.GetPropfeaturebyPropID(this,Guid.Parse(iD));
            loader.IsVisible = false;
            if (propfeatList.payload != null)
            {
                foreach (var dat in propfeatList.payload)
                {
                    pkr_RFS.Items.Add(dat.PropCharacteristic);
                }
            }
        }
        /// <summary>
        /// After categories are added in payload order, tenants are loaded in sequence, so both
        /// pickers fill during the one constructor call.
        /// </summary>
        async Task GetTaskCategory()
        {
            loader.IsVisible = true;
            TaskList = await appAPI.GetTaskCategory(this, BaseAPIs._UserID);
            loader.IsVisible = false;
            if (TaskList.payload[0].Task != null)
            {
                foreach (var dat in TaskList.payload[0].Task)
                {
                    pkr_category.Items.Add(dat.Value);

                }
            }
            await GetTenantbyOwnerID();
        }
        /// <summary>
        /// Requesting contacts are looked up with the current user's id as the owner id.
        /// </summary>
        async Task GetTenantbyOwnerID()
        {
            loader.IsVisible = true;
            tenantlist = await appAPI.GetTenantbyOwnerID(this, BaseAPIs._UserID);
            loader.IsVisible = false;
            if (tenantlist.payload[0].Tenantlist != null)
            {
                foreach (var dat in tenantlist.payload[0].Tenantlist)
                {
                    pkr_reqContact.Items.Add(dat.Value);

                }
            }
        }
        /// <summary>
        /// Cleared first so switching properties replaces the asset list instead of appending to
        /// it.
        /// </summary>
        async Task GetAssetListByPropID(string propID)
        {
            pkr_RelAsset.Items.Clear();
            loader.IsVisible = true;
            relatedAsset = await appAPI.GetAssetListbyPropID(this, propID);
            loader.IsVisible = false;
            if (relatedAsset.payload != null)
            {
                foreach (var dat in relatedAsset.payload)
                {
                    pkr_RelAsset.Items.Add(dat.Title);

                }
            }
        }

        /// <summary>
        /// Sends the notes text as description, plus the entity id and name, as escaped query
        /// parameters of a GET request; null values become empty strings. On a success status it
        /// shows the same completion state as the create handler.
        /// </summary>
        public async Task SaveDescToNotes(string entityID, string entityName)
        {
            
            var client = new HttpClient();
            var uri = new Uri(BaseAPIs.BaseURL + "SubmitNoteDescription" + "?description=" + Uri.EscapeDataString(txt_Notes.Text ?? "") + "&entityId=" + Uri.EscapeDataString(entityID ?? "") + "&EntityName=" + Uri.EscapeDataString(entityName ?? "") + "");
            var response = await client.GetAsync(uri);
            // The loader is hidden once a response arrives, whatever its status.
            loader.IsVisible = false;
            if (response.IsSuccessStatusCode)
            {
                btn_CreateNew.IsVisible = false;
                DependencyService.Get<IToast>().Msg("Work task created");
                stack_done.IsVisible = true;
            }
        }
        /// <summary>
        /// Each tapped item is a PictureData built in GetUploadedImgData and is shown full size in
        /// a popup.
        /// </summary>
        async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PictureData imgdata = (PictureData)e.Item;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ImageViewer(imgdata), true);
        }

        /// <summary>
        /// Fetches the task's images and shows them in imglist. Each FileName is decoded from
        /// base64 into image bytes, and items are named "0", "1", "2" in order.
        /// </summary>
        async Task GetUploadedImgData(string id)
        {
            List<PictureData> BeforePictures = new List<PictureData>();
            AnimationLoader.IsVisible = true;
            ImageListbyUserID response = await appAPI.GetNotesImagebyCat(this, id, "rsa_whs_operationaltask");
            AnimationLoader.IsVisible = false;
            int i = 0;

            if (response != null)
            {
                // Reserves 100 units per row of 3 images. For example, 7 images gives a height of 300.
                stack_img.HeightRequest = (response.BeforeImage.Count + 2) / 3 * 100;
                stack_img.IsVisible = true;
                foreach (BeforeImage dt in response.BeforeImage)
                {
                    byte[] imageBytes = Convert.FromBase64String(dt.FileName);
                    BeforePictures.Add(new PictureData { ImageBytes = imageBytes, Name = i++.ToString() });

                }
            }
            // When the response is null the list is empty, so any earlier images are cleared.
            imglist.FlowItemsSource = BeforePictures;
        }

        /// <summary>
        /// Returning from the upload page brings this page back, so the task's images are reloaded
        /// whenever a task has been created; the reload is started without waiting.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(res.EntityId != null)
            {
                GetUploadedImgData(res.EntityId);

            }
        }
    }
}
