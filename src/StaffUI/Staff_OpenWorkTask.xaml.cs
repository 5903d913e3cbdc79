/*
 * Loads a staff user's work task into an edit form and saves the edited fields back as an update
 * of that task record. The constructor binds the task, fills the fixed option pickers and starts a
 * load chain (categories, then properties, then contacts). Selecting a property loads its features
 * and assets, and selecting a category loads its subcategories; each selection is then matched
 * against the task's stored values. Each picker's selected index maps back into the matching
 * response field (TaskList, propList, tenantlist and so on), so those fields must still hold the
 * list the picker was filled from when Save runs. Save builds a field dictionary and sends it as
 * an update, and OnAppearing reloads the before and after image galleries each time the page
 * shows.
 */
using Civic.AppInterface;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_OpenWorkTask : ContentPage
    {
        /// <summary>
        /// Category response whose payload[0].Task items line up one to one with pkr_taskCat.Items,
        /// so the picker index reads the category key back out.
        /// </summary>
        CivicAPIs.WorkTaskCatInfo TaskList = new CivicAPIs.WorkTaskCatInfo();
        CivicAPIs.AppAPIHandler appAPI = new CivicAPIs.AppAPIHandler();
        /// <summary>
        /// Property response; payload[i] is item i of pkr_property, and its propID drives the
        /// feature and asset loads.
        /// </summary>
        CivicAPIs.PropertyListInfo propList = new CivicAPIs.PropertyListInfo();
        /// <summary>
        /// Contact response; payload[0].Tenantlist[i] is item i of pkr_reqContact.
        /// </summary>
        CivicAPIs.GetTenantobj tenantlist = new CivicAPIs.GetTenantobj();
        CivicAPIs.AssetEquipInfo relatedAsset = new CivicAPIs.AssetEquipInfo();
        /// <summary>
        /// Feature response; picker item 0 is "&lt;Blank&gt;", so payload[i] sits at picker index i
        /// + 1.
        /// </summary>
        CivicAPIs.PropfeatureObj propfeatList = new CivicAPIs.PropfeatureObj();
        /// <summary>
        /// Replaced on each category selection, so Save reads the subcategory key from the list
        /// that is currently shown.
        /// </summary>
        CivicAPIs.TaskSubCatObj subCatObj = new CivicAPIs.TaskSubCatObj();
        CivicAPIs.StaffUserTask _obj;

        public Staff_OpenWorkTask(CivicAPIs.StaffUserTask obj)
        {
            InitializeComponent();
            // Lets the XAML bindings read the task's own properties directly.
            BindingContext = obj;
            Title = obj.WorkTaskID;
            _obj = obj;


            var pickerOptions = new CivicAPIs.PkrUrgencyandReqList();
            pkr_Quality.ItemsSource = pickerOptions.QtyValue;
            pkr_priority.ItemsSource = pickerOptions.UrValue;
            // Looks up the task's priority key and selects the option at the same position; with
            // no match the picker stays at -1, and if several keys match, the last one wins.
            for (int i = 0; i < pickerOptions.UrValue.Count; i++)
            {
                if (pickerOptions.Urkey[i] == obj.Priority)
                {
                    pkr_priority.SelectedIndex = i;
                }
            }
            pkr_Status.ItemsSource = pickerOptions.ServiceStatusValue;

            for (int i = 0; i < pickerOptions.ServiceStatusKey.Count; i++)
            {
                if (pickerOptions.ServiceStatusKey[i] == obj.WorkTaskStatus)
                {
                    pkr_Status.SelectedIndex = i;
                }
            }

            // Started without being awaited: it runs to its first await, and once the API call
            // completes asynchronously the constructor has already attached the handlers below, so
            // the selections the chain makes fire them.
            GetTaskCategory();
            pkr_property.SelectedIndexChanged += async (object e, EventArgs s) =>
             {
                 try
                 {
                     if (pkr_property.SelectedIndex >= 0)
                     {
                         // Feature and asset loads run in turn, both keyed by the propID of the
                         // property at the selected index.
                         await GetPropertyFeaturebyPropID(propList.payload[pkr_property.SelectedIndex].propID);
                         await GetAssetListByPropID(propList.payload[pkr_property.SelectedIndex].propID);

                     }
                 }
                 catch (Exception)
                 {

                 }
             };

            pkr_taskCat.SelectedIndexChanged += async (object e, EventArgs s) =>
            {
                try
                {
                    if (pkr_taskCat.SelectedIndex >= 0)
                    {
                        // Cleared before the call so subcategories of the previous category never
                        // stay in the list.
                        pkr_taskSubCat.Items.Clear();
                        loader.IsVisible = true;
                        subCatObj = await appAPI.GetTaskSubCategory(this, TaskList.payload[0].Task[pkr_taskCat.SelectedIndex].Key);
                        loader.IsVisible = false;
                        if (subCatObj.payload[0].Task != null)
                        {
                            foreach (CivicAPIs.TaskSubCatInfo x in subCatObj.payload[0].Task)
                            {
                                pkr_taskSubCat.Items.Add(x.Value);
                            }

                            for (int i = 0; i < subCatObj.payload[0].Task.Count; i++)
                            {
                                // Keys are compared as strings with the task's stored subcategory;
                                // with no match nothing is selected, and Save then refuses to
                                // proceed.
                                if (subCatObj.payload[0].Task[i].Key == _obj.SubTaskCategory)
                                {
                                    pkr_taskSubCat.SelectedIndex = i;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure, such as a null payload, only hides the loader and leaves the
                    // subcategory list empty.
                    loader.IsVisible = false;
                }

            };

            if (!string.IsNullOrEmpty(_obj.ActualCompletionDate))
            {
                // The quality picker is shown only for tasks that already have an actual
                // completion date.
                stak_Qty.IsVisible = true;
            }

            pkr_Quality.SelectedIndexChanged += (object e, EventArgs s) =>
            {
                // The reason section is shown only for one specific quality key and hidden for
                // every other choice.
                if (pickerOptions.QtyKey[pkr_Quality.SelectedIndex] == 810120001)
                {
                    stack_Reason.IsVisible = true;
                }
                else
                {
                    stack_Reason.IsVisible = false;
                }
            };

            btn_AfterTaskImages.Clicked += async (object e, EventArgs s) =>
            {
                // The upload page gets the task id, the entity name and a pattern that keeps
                // after-task images apart from before-task ones; without a WorkID the button does
                // nothing.
                if (obj.WorkID != null)
                    await Navigation.PushAsync(new Staff_UploadImage(obj.WorkID, "rsa_whs_operationaltask", "*AfterTaskImage*"));
            };
            btn_BeforeImages.Clicked += async (object e, EventArgs s) =>
            {
                if (obj.WorkID != null)
                    await Navigation.PushAsync(new Staff_UploadImage(obj.WorkID, "rsa_whs_operationaltask", "*BeforeTaskImage*"));
            };
            btn_Save.Clicked += async (object e, EventArgs s) =>
            {
                try
                {
                    // Category, subcategory, title, priority and property are required; the index
                    // checks inside repeat these and guard the optional pickers.
                    if (pkr_taskCat.SelectedIndex >= 0 && pkr_taskSubCat.SelectedIndex >= 0 && !string.IsNullOrEmpty(txt_title.Text) && pkr_priority.SelectedIndex >= 0 && pkr_property.SelectedIndex >= 0)
                    {
                        CivicAPIs.CRM_Entities cRM_Entities = new CivicAPIs.CRM_Entities();
                        var taskcat = new CivicAPIs.CRMReference();
                        var prop = new CivicAPIs.CRMReference();
                        var propfeat = new CivicAPIs.CRMReference();
                        var reqCont = new CivicAPIs.CRMReference();
                        var relatedAssetRef = new CivicAPIs.CRMReference();
                        var tasksubcat = new CivicAPIs.CRMReference();
                        // Each Add uses a distinct key, so the Dictionary never throws for a
                        // duplicate within one save.
                        cRM_Entities.fields = new Dictionary<string, CivicAPIs.CRMField>();
                        if (pkr_taskCat.SelectedIndex >= 0)
                        {
                            // Category keys are already Guids, while subcategory, property,
                            // contact and asset ids are strings parsed with Guid.Parse; a string
                            // that is not a GUID throws and lands in the catch.
                            taskcat.id = TaskList.payload[0].Task[pkr_taskCat.SelectedIndex].Key;
                            taskcat.RelatedEntityName = "rsa_whs_taskcategory";
                            cRM_Entities.fields.Add("rsa_whs_taskcategory", new CivicAPIs.CRMField(null, "Guid", taskcat));
                        }
                        if (pkr_taskSubCat.SelectedIndex >= 0)
                        {
                            tasksubcat.id = Guid.Parse(subCatObj.payload[0].Task[pkr_taskSubCat.SelectedIndex].Key);
                            tasksubcat.RelatedEntityName = "rsa_whs_tasksubcategory";
                            cRM_Entities.fields.Add("rsa_whs_tasksubcategory", new CivicAPIs.CRMField(null, "Guid", tasksubcat));
                        }
                        if (pkr_property.SelectedIndex >= 0)
                        {
                            prop.id = Guid.Parse(propList.payload[pkr_property.SelectedIndex].propID);
                            prop.RelatedEntityName = "ixnonex_building";
                            cRM_Entities.fields.Add("ixnonex_building", new CivicAPIs.CRMField(null, "Guid", prop));
                        }
                        // Index 0 is the "<Blank>" entry, so a real feature starts at 1 and maps
                        // to payload index minus 1; choosing picker item 3, for example, reads
                        // payload[2].
                        if (pkr_propfeature.SelectedIndex > 0)
                        {
                            propfeat.id = Guid.Parse(propfeatList.payload[pkr_propfeature.SelectedIndex - 1].PropfeatureID);
                            propfeat.RelatedEntityName = "ixnonex_profile_property_characteristic";
                            cRM_Entities.fields.Add("ixnonex_property_feature", new CivicAPIs.CRMField(null, "Guid", propfeat));
                        }
                        else
                        {
                            // With no feature chosen the key is still sent, with type "null" and
                            // no value, instead of being left out.
                            cRM_Entities.fields.Add("ixnonex_property_feature", new CivicAPIs.CRMField(null, "null", null));
                        }

                        if (pkr_reqContact.SelectedIndex >= 0)
                        {
                            reqCont.id = Guid.Parse(tenantlist.payload[0].Tenantlist[pkr_reqContact.SelectedIndex].Key);
                            reqCont.RelatedEntityName = "contact";
                            cRM_Entities.fields.Add("ixnonex_requesting_contact", new CivicAPIs.CRMField(null, "Guid", reqCont));
                        }

                        if (pkr_relAsset.SelectedIndex >= 0)
                        {
                            relatedAssetRef.id = Guid.Parse(relatedAsset.payload[pkr_relAsset.SelectedIndex].AssetID);
                            relatedAssetRef.RelatedEntityName = "rsa_asset";
                            cRM_Entities.fields.Add("ixnonex_related_asset", new CivicAPIs.CRMField(null, "Guid", relatedAssetRef));
                        }

                        cRM_Entities.EntityLogicalName = "rsa_whs_operationaltask";
                        cRM_Entities.createdby = CivicAPIs.BaseAPIs._UserID;
                        cRM_Entities.UserType = "systemuser";
                        // RecordId carries the existing task id, which makes this an update of
                        // that record rather than a new one.
                        cRM_Entities.RecordId = Guid.Parse(_obj.WorkID);
                        cRM_Entities.fields.Add("rsa_whs_name", new CivicAPIs.CRMField(txt_title.Text, "String", null));
                        cRM_Entities.fields.Add("rsa_whs_description", new CivicAPIs.CRMField(txt_description.Text, "String", null));
                        if (pkr_priority.SelectedIndex >= 0)
                            cRM_Entities.fields.Add("ixnonex_urgency", new CivicAPIs.CRMField(pickerOptions.Urkey[pkr_priority.SelectedIndex], "OptionSet", null));
                        if (pkr_Status.SelectedIndex >= 0)
                            cRM_Entities.fields.Add("ixnonex_work_task_status", new CivicAPIs.CRMField(pickerOptions.ServiceStatusKey[pkr_Status.SelectedIndex], "OptionSet", null));

                        // Quality is sent only for indexes above 0, so the first option is never
                        // sent.
                        if (pkr_Quality.SelectedIndex > 0)
                        {
                            cRM_Entities.fields.Add("ixnonex_quality_of_work", new CivicAPIs.CRMField(pickerOptions.QtyKey[pkr_Quality.SelectedIndex], "OptionSet", null));
                        }

                        // Reason and personal notes are added only when they have text, so empty
                        // boxes leave those fields out of the update.
                        if (!string.IsNullOrEmpty(txt_Reason.Text))
                        {
                            cRM_Entities.fields.Add("ixnonex_reason", new CivicAPIs.CRMField(txt_Reason.Text, "String", null));
                        }

                        if (!string.IsNullOrEmpty(txt_personalNotes.Text))
                        {
                            cRM_Entities.fields.Add("ixnonex_personal_notes", new CivicAPIs.CRMField(txt_personalNotes.Text, "String", null));
                        }
                        loader.IsVisible = true;
                        var res = await appAPI.UpdateServiceReq(this, cRM_Entities);
                        loader.IsVisible = false;
                        // StatusCode 0 counts as success: a toast is shown and the stack returns
                        // to its root page; any other code keeps the user here to try again.
                        if (res.StatusCode == 0)
                        {
                            DependencyService.Get<IToast>().Msg("Work task Updated");
                            await Navigation.PopToRootAsync();
                        }
                        else
                        {
                            await DisplayAlert("Error", "Try again", "OK");
                        }

                    }

                    else
                    {
                        DependencyService.Get<IToast>().Msg("Fill all required informations");
                    }
                }
                catch (Exception)
                {
                    // Any exception, including a failed Guid.Parse, ends the save quietly with the
                    // loader hidden.
                    loader.IsVisible = false;
                }

            };
        }

        private async System.Threading.Tasks.Task GetUploadedImgData(string id)
        {
            List<CivicAPIs.PictureData> pictures = new List<CivicAPIs.PictureData>();
            AnimationLoader.IsVisible = true;
            CivicAPIs.NodeImageList imgList = await appAPI.GetNodeImage(this, id);
            AnimationLoader.IsVisible = false;
            if (imgList.payload != null)
            {
                int i = 0;
                byte[] array;
                foreach (CivicAPIs.ImgPayload item in imgList.payload)
                {
                    // Each payload's filename field holds the image itself as base64, decoded into
                    // bytes for display.
                    array = Convert.FromBase64String(item.filename);
                    pictures.Add(new CivicAPIs.PictureData
                    {
                        Name = (i++).ToString(),
                        ImageBytes = array
                    });
                }
                imgBefore.FlowItemsSource = pictures;
            }
        }
        private async System.Threading.Tasks.Task GetUploadImageDataAll(string id)
        {
            // Both galleries are rebuilt from one response that splits images into after and
            // before lists.
            List<CivicAPIs.PictureData> AfterPictures = new List<CivicAPIs.PictureData>();
            List<CivicAPIs.PictureData> BeforePictures = new List<CivicAPIs.PictureData>();
            AnimationLoader.IsVisible = true;
            CivicAPIs.ImageListbyUserID imgList = await appAPI.GetNotesImagebyCat(this, id, "rsa_whs_operationaltask");
            AnimationLoader.IsVisible = false;
            // One counter numbers both lists, so before images continue after the after images;
            // with 2 after and 3 before, the names are 0, 1, then 2, 3, 4.
            int i = 0;
            if (imgList != null)
            {
                // Each row of 3 images gets 100 units of height, as the list puts 3 images in each
                // 100-high row. With 3 images the container asks for 100.
                st_After.HeightRequest = ((imgList.AfterImage.Count + 2) / 3 * 100);
                // Integer division rounds up to whole rows: 4 images give (4 + 2) / 3 = 2 rows, so
                // 200; 0 images give 0.
                st_Before.HeightRequest = ((imgList.BeforeImage.Count + 2) / 3 * 100);
                st_After.IsVisible = true;
                st_Before.IsVisible = true;
                byte[] array;
                foreach (CivicAPIs.AfterImage item in imgList.AfterImage)
                {
                    array = Convert.FromBase64String(item.FileName);
                    AfterPictures.Add(new CivicAPIs.PictureData
                    {
                        Name = (i++).ToString(),
                        ImageBytes = array
                    });
                }
                foreach (CivicAPIs.BeforeImage item in imgList.BeforeImage)
                {
                    array = Convert.FromBase64String(item.FileName);
                    BeforePictures.Add(new CivicAPIs.PictureData
                    {
                        Name = (i++).ToString(),
                        ImageBytes = array
                    });
                }
            }
            // When the response is null, both galleries are given empty lists, clearing any
            // earlier images.
            imgAfter.FlowItemsSource = AfterPictures;
            imgBefore.FlowItemsSource = BeforePictures;
        }
        private async System.Threading.Tasks.Task GetNotesTextData(string workID, string entityName)
        {
            loader.IsVisible = true;
            var notesobj = await appAPI.GetNotesText(this, Guid.Parse(workID), entityName);
            loader.IsVisible = false;
            // On StatusCode 0 the first payload entry's FileName text fills the reason box.
            if (notesobj.StatusCode == 0)
            {
                txt_Reason.Text = notesobj.payload[0].FileName;
            }
        }

        private async System.Threading.Tasks.Task GetTaskCategory()
        {
            try
            {
                loader.IsVisible = true;
                TaskList = await appAPI.GetTaskCategory(this, CivicAPIs.BaseAPIs._UserID);
                loader.IsVisible = false;
                // A null payload throws here and ends the chain in the catch; a null Task list
                // only skips the category items and still loads properties.
                if (TaskList.payload[0].Task != null)
                {
                    foreach (CivicAPIs.WorkTaskCategoriesList x in TaskList.payload[0].Task)
                    {
                        pkr_taskCat.Items.Add(x.Value);
                    }
                    for (int i = 0; i < TaskList.payload[0].Task.Count; i++)
                    {
                        // Category keys are compared as Guids. A task with no category, or one that
                        // is not a GUID, selects none, and the load chain goes on.
                        if (Guid.TryParse(_obj.TaskCategory, out Guid taskCategory) && TaskList.payload[0].Task[i].Key == taskCategory)
                        {
                            pkr_taskCat.SelectedIndex = i;
                        }
                    }
                }
                // Properties load only after categories, and contacts only after properties, so
                // one failure stops every later step.
                await GetPropertyList();
            }
            catch (Exception)
            {
                loader.IsVisible = false;
            }
        }

        private async System.Threading.Tasks.Task GetPropertyList()
        {
            try
            {
                pkr_property.Items.Clear();
                loader.IsVisible = true;
                propList = await appAPI.GetPropertyListbyStaff(this, CivicAPIs.BaseAPIs._UserID);
                loader.IsVisible = false;
                if (propList.payload != null)
                {
                    foreach (CivicAPIs.PropertyListPayload x in propList.payload)
                    {
                        pkr_property.Items.Add(x.PropName);
                    }

                    for (int i = 0; i < propList.payload.Count; i++)
                    {
                        // The property is matched by display name, not id, against the task's
                        // Property value.
                        if (propList.payload[i].PropName == _obj.Property)
                        {
                            pkr_property.SelectedIndex = i;
                        }
                    }
                }
                // Reached even when the property payload is null, so contacts still load.
                await GetTenantbyOwnerID();
            }
            catch (Exception)
            {
                loader.IsVisible = false;
            }
        }

        private async System.Threading.Tasks.Task GetTenantbyOwnerID()
        {
            try
            {
                loader.IsVisible = true;
                tenantlist = await appAPI.GetTenantbyOwnerID(this, CivicAPIs.BaseAPIs._UserID);
                loader.IsVisible = false;
                // Contacts come from payload[0].Tenantlist, keyed by the signed-in user's id.
                if (tenantlist.payload[0].Tenantlist != null)
                {
                    foreach (CivicAPIs.TenantList x in tenantlist.payload[0].Tenantlist)
                    {
                        pkr_reqContact.Items.Add(x.Value);
                    }
                    for (int i = 0; i < tenantlist.payload[0].Tenantlist.Count; i++)
                    {
                        // A match selects the contact whose key equals the task's
                        // RequestingContact; with none the picker stays empty and Save omits the
                        // field.
                        if (tenantlist.payload[0].Tenantlist[i].Key == _obj.RequestingContact)
                        {
                            pkr_reqContact.SelectedIndex = i;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private async System.Threading.Tasks.Task GetAssetListByPropID(string propID)
        {
            try
            {
                loader.IsVisible = true;
                // Assets are fetched for the property id passed in, which comes from the current
                // property selection.
                relatedAsset = await appAPI.GetAssetListbyPropID(this, propID);
                loader.IsVisible = false;
                // Cleared once the list arrives, so a second property selection replaces the assets
                // instead of appending to them, and the items match relatedAsset.payload.
                pkr_relAsset.Items.Clear();
                if (relatedAsset.payload != null)
                {
                    foreach (CivicAPIs.AssetEquipObj x in relatedAsset.payload)
                    {
                        pkr_relAsset.Items.Add(x.Title);
                    }

                    for (int i = 0; i < relatedAsset.payload.Count; i++)
                    {
                        // The asset is matched by its Title against the task's stored asset name.
                        if (relatedAsset.payload[i].Title == _obj.Assest)
                        {
                            pkr_relAsset.SelectedIndex = i;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private async System.Threading.Tasks.Task GetPropertyFeaturebyPropID(string iD)
        {
            try
            {
                // Cleared before the call so features of an earlier property never remain;
                // "<Blank>" is added after the response arrives.
                pkr_propfeature.Items.Clear();
                loader.IsVisible = true;
                propfeatList = await appAPI.GetPropfeaturebyPropID(this, Guid.Parse(iD));
                pkr_propfeature.Items.Add("<Blank>");
                loader.IsVisible = false;

                if (propfeatList.payload != null)
                {
                    foreach (CivicAPIs.PropfeaturePayload x in propfeatList.payload)
                    {
                        pkr_propfeature.Items.Add(x.PropCharacteristic);
                    }

                    for (int i = 0; i < propfeatList.payload.Count; i++)
                    {
                        if (propfeatList.payload[i].PropCharacteristic == _obj.PropertyFeature)
                        {
                            // Offset by one for the "<Blank>" entry; the payload item at 0 becomes
                            // picker index 1.
                            pkr_propfeature.SelectedIndex = i + 1;
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }
        public async System.Threading.Tasks.Task SaveDescToNotes(string entityID, string entityName)
        {
            HttpClient client = new HttpClient();
            // The notes text is escaped and sent as an empty string when null; the entity id and
            // name go into the query as they are given.
            var uri = new Uri(CivicAPIs.BaseAPIs.BaseURL + "SubmitNoteDescription" + "?description=" + Uri.EscapeDataString(txt_personalNotes.Text ?? "") + "&entityId=" + entityID + "&EntityName=" + entityName);
            var response = await client.GetAsync(uri);
            // The loader is hidden whatever the result; only a success status shows the toast and
            // returns to the root page.
            loader.IsVisible = false;
            if (response.IsSuccessStatusCode)
            {
                DependencyService.Get<IToast>().Msg("Work task Updated");
                await Navigation.PopToRootAsync();
            }
        }

        async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var data = (CivicAPIs.PictureData)e.Item;
            // Opens the tapped picture in a popup image viewer, animated.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new CivicUI.ImageViewer(data), true);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so the page shows at once and the galleries fill when the call returns;
            // it runs on each appearance, such as after coming back from an upload page.
            GetUploadImageDataAll(_obj.WorkID);
        }
    }
}
