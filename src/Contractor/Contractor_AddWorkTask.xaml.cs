/*
 * Lets a contractor add a follow-on work task, linked to an existing parent task, for one
 * property. The constructor starts two load chains without awaiting them: the asset list followed
 * by autopopulated data, and the property features followed by site manager and maintenance info.
 * These chains fill the pickers as their results arrive. Submit checks the mandatory inputs,
 * builds a CRM_Entities whose field dictionary is keyed by logical field names, sends it with
 * NewServiceReq and keeps the reply in `res`. From then on, `res.EntityId` drives the image upload
 * button and the reload of uploaded images in OnAppearing.
 */
using System;
using System.Collections.Generic;
using Civic.CivicAPIs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.Contractor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contractor_AddWorkTask : ContentPage
    {
        /// <summary>
        /// Filled by GetAssetEquip; its payload order is the asset picker's row order, which submit
        /// relies on to turn a picker index into an AssetID.
        /// </summary>
        AssetEquipInfo assets = new AssetEquipInfo();
        AppAPIHandler appAPI = new AppAPIHandler();
        /// <summary>
        /// Filled by GetRoomFacilitySpace.
        /// </summary>
        AssetRootObject RFSList = new AssetRootObject();
        /// <summary>
        /// The feature picker carries an extra leading "&lt;Blank&gt;" row, so picker index n
        /// matches payload[n-1].
        /// </summary>
        PropfeatureObj propfeatList = new PropfeatureObj();
        /// <summary>
        /// Starts as an empty response so btn_Img and OnAppearing can read EntityId before any
        /// submit; it is replaced by the NewServiceReq result.
        /// </summary>
        SubmitResponse res = new SubmitResponse();
        AutoPopulateMainResSitemgrInfo MainResSitemgrInfo = new AutoPopulateMainResSitemgrInfo();
        ContractorAutopopulateObj AutoData = new ContractorAutopopulateObj();
        /// <summary>
        /// propID must be GUID text, since it is parsed with Guid.Parse here and at submit; workID
        /// identifies the parent task the new task hangs under.
        /// </summary>
        public Contractor_AddWorkTask(string propID, string propName, string workID)
        {
            InitializeComponent();
            PkrUrgencyandReqList data = new PkrUrgencyandReqList();
            this.BindingContext = new PkrUrgencyandReqList();
            lbl_Property.Text = propName;

            // Neither load is awaited, so the constructor returns at once and the pickers fill
            // later.
            GetAssetEquip(propID);
            GetPropertyFeaturebyPropID(propID);

            btn_Done.Clicked += async (sender, e)
                =>
            {
                await Navigation.PopToRootAsync();
            };
            btn_Img.Clicked += async (sender, e)
                =>
            {
                // EntityId is null until a submit has returned one, so the upload page can only
                // open for a task that was already created.
                if (res.EntityId != null)
                {
                    await Navigation.PushAsync(new StaffUI.Staff_UploadImage(res.EntityId, "rsa_whs_operationaltask", "*BeforeTaskImage*"));
                }
            };
            btn_Submit.Clicked += async (sender, e)
                =>
            {
                try
                {
                    // Only title, description and a timing flexibility choice are mandatory; the
                    // asset and the feature may be left unselected.
                    if (!string.IsNullOrEmpty(txt_Title.Text) &&
                    !string.IsNullOrEmpty(txt_desc.Text) &&
                    pkr_timingflex.SelectedIndex >= 0)
                    {
                        CRM_Entities crm = new CRM_Entities();
                        CRMReference building = new CRMReference();
                        CRMReference asset = new CRMReference();
                        CRMReference propfeat = new CRMReference();
                        CRMReference workTask = new CRMReference();

                        crm.fields = new Dictionary<string, CRMField>();
                        crm.fields = new Dictionary<string, CRMField>();
                        // Guid.Parse throws on text that is not a GUID; the catch below then only
                        // hides the loader.
                        building.id = Guid.Parse(propID);
                        building.RelatedEntityName = "rsabuild_building";
                        crm.fields.Add("rsabuild_building", new CRMField(null, "Guid", building));
                        workTask.id = Guid.Parse(workID);
                        workTask.RelatedEntityName = "rsa_whs_operationaltask";
                        if (pkr_Asset.SelectedIndex >= 0)
                        {
                            // The asset picker has no blank row, so its index lines up directly
                            // with assets.payload; this relies on the picker being filled from
                            // assets.payload in the same order.
                            asset.id = Guid.Parse(assets.payload[pkr_Asset.SelectedIndex].AssetID);
                            asset.RelatedEntityName = "rsa_asset";
                            crm.fields.Add("rsabuild_related_asset", new CRMField(null, "Guid", asset));
                        }
                        // Index 0 is the "<Blank>" row, so only values above 0 mean a real
                        // feature; for example, SelectedIndex 2 reads payload[1].
                        if (pkr_propfeature.SelectedIndex > 0)
                        {
                            propfeat.id = Guid.Parse(propfeatList.payload[pkr_propfeature.SelectedIndex - 1].PropfeatureID);
                            propfeat.RelatedEntityName = "rsabuild_profile_property_characteristic";
                            crm.fields.Add("rsabuild_property_feature", new CRMField(null, "Guid", propfeat));
                        }
                        else
                        {
                            // With blank or no selection, the feature field is still sent, but
                            // with type "null" and no value.
                            crm.fields.Add("rsabuild_property_feature", new CRMField(null, "null", null));
                        }
                        
                        crm.EntityLogicalName = "rsa_whs_operationaltask";
                        crm.createdby = BaseAPIs._UserID;
                        crm.UserType = "contact";
                        crm.fields.Add("rsa_whs_name", new CRMField(txt_Title.Text, "String", null));
                        crm.fields.Add("rsa_whs_description", new CRMField(txt_desc.Text, "String", null));
                        // flxKey turns the picker index into the option-set key that is stored.
                        crm.fields.Add("rsabuild_timing_flexibility", new CRMField(data.flxKey[pkr_timingflex.SelectedIndex], "OptionSet", null));
                        crm.fields.Add("rsabuild_urgency", new CRMField(data.Urkey[pkr_timingflex.SelectedIndex], "OptionSet", null));
                        crm.fields.Add("rsabuild_requested_start_date", new CRMField(dp_Start.Date, "DateTime", null));
                        crm.fields.Add("rsabuild_requested_completion_by_date_and_time", new CRMField(dp_Completion.Date, "DateTime", null));
                        crm.fields.Add("rsabuild_estimated_cost", new CRMField(txt_estCost.Text, "Money", null));
                        crm.fields.Add("rsabuild_work_task_status", new CRMField(810120006, "OptionSet", null));
                        // Links the new task to its parent through workID.
                        crm.fields.Add("rsa_whs_parentoperationstask", new CRMField(null, "Guid", workTask));

                        // The loader stays visible for the whole request; if the request throws,
                        // the catch hides it.
                        loader.IsVisible = true;
                        res = await appAPI.NewServiceReq(this, crm);
                        loader.IsVisible = false;

                        // StatusCode 0 counts as success; hiding btn_Submit keeps the same task
                        // from being created twice, and st_Img opens the image section.
                        if (res.StatusCode == 0)
                        {
                            DependencyService.Get<AppInterface.IToast>().Msg("Additional Work task created");
                            st_Img.IsVisible = true;
                            btn_Submit.IsVisible = false;
                        }
                        else
                        {
                            await DisplayAlert("Error", "Try again", "OK");
                        }
                    }
                    else
                    {
                        DependencyService.Get<AppInterface.IToast>().Msg("Please fill all mandatory data");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from parsing, payload lookup or the request ends here without
                    // a message to the user.
                    loader.IsVisible = false;
                }

            };

          
        }

        /// <summary>
        /// Runs at the end of GetAssetEquip and stores its result in AutoData.
        /// </summary>
        async System.Threading.Tasks.Task GetAutoPopulatedData(string propID)
        {
            loader.IsVisible = true;
            AutoData = await appAPI.GetAutopopulatedDataID(this, propID);
            loader.IsVisible = false;
        }
        async System.Threading.Tasks.Task GetRoomFacilitySpace(string id)
        {
            loader.IsVisible = true;
            RFSList = await appAPI.GetRoomSpacebyPropID(this, id);
            loader.IsVisible = false;

            // Only the first payload entry is read, and each Value in its AssetEquip becomes a
            // pkr_RFS row.
            if (RFSList.payload[0].AssetEquip != null)
            {
                foreach (var item in RFSList.payload[0].AssetEquip)
                {
                    pkr_RFS.Items.Add(item.Value);
                }
            }
        }

        async System.Threading.Tasks.Task GetPropertyFeaturebyPropID(string iD)
        {
            // Clearing the picker first and then adding "<Blank>" keeps the one-row offset that
            // submit expects.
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

            // Chained after the features load, so the site manager and maintenance info arrive
            // after the feature picker is filled.
            await GetSiteMgrandMaintenance(iD);
        }

        async System.Threading.Tasks.Task GetSiteMgrandMaintenance(string iD)
        {
            loader.IsVisible = true;
            MainResSitemgrInfo = await appAPI.GetSiteMgrandMaintenance(this, iD);
            loader.IsVisible = false;
        }
        async System.Threading.Tasks.Task GetAssetEquip(string id)
        {
            try
            {
                loader.IsVisible = true;
                assets = await appAPI.GetAssetListbyPropID(this, id);
                loader.IsVisible = false;

                // Rows are added in payload order with no blank row, matching the direct index
                // lookup at submit.
                foreach (var item in assets.payload)
                {
                    pkr_Asset.Items.Add(item.Title);
                }

                // Runs only after the asset list loads; a failure in either call is caught below.
                await GetAutoPopulatedData(id);
            }
            catch (Exception ex)
            {
                loader.IsVisible = false;
            }

        }

        async System.Threading.Tasks.Task GetUploadedImgData(string id)
        {
            List<PictureData> ImageFromSource = new List<PictureData>();
            AnimationLoader.IsVisible = true;
            var res = await appAPI.GetNotesImagebyCat(this, id, "rsa_whs_operationaltask");
            AnimationLoader.IsVisible = false;

            if (res != null)
            {
                // Gives each image 100 units of height, so three BeforeImage entries make 300.
                stack_img.HeightRequest = (res.BeforeImage.Count * 100);
                stack_img.IsVisible = true;
                int i = 0;
                foreach (var item in res.BeforeImage)
                {
                    // FileName holds base64 text, which is decoded here into the image bytes.
                    byte[] b = Convert.FromBase64String(item.FileName);

                    // Names are sequential indexes such as "0", "1" and "2".
                    ImageFromSource.Add(new PictureData { Name = (i++).ToString(), ImageBytes = b });
                }

                imglist.FlowItemsSource = ImageFromSource;
            }
        }

        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PictureData data = (PictureData)e.Item;
            // Shows the tapped picture in a popup viewer, with animation enabled.
            await PopupNavigation.Instance.PushAsync(new CivicUI.ImageViewer(data), true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs every time the page appears, including on return from the upload page, so
            // newly uploaded images show up once a task exists.
            if (!string.IsNullOrEmpty(res.EntityId))
            {
                GetUploadedImgData(res.EntityId);
            }
           
        }
    }
}
