using Civic.AppInterface;
using Civic.CivicAPIs;
using Civic.StaffUI;
using Civic.CivicUI;
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Stream = System.IO.Stream;
using System.IO;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Civic.Contractor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contractor_WorkTask : ContentPage
    {
        AppAPIHandler appAPI = new AppAPIHandler();
        string _WorkID = string.Empty;
        /// <summary>
        /// Builds the page from the payload, which is also the binding context; the initial
        /// WorkTaskStatus decides which sections and which state button are shown.
        /// </summary>
        public Contractor_WorkTask(ContreactorPayload obj)
        {
            InitializeComponent();
            BindingContext = obj;
                        
            // StartDate year 1 (DateTime.MinValue) or 1900 both mean "no scheduled start yet"; in
            // that case the picker and text fall back to the requested start date, and the text
            // stays empty if that is unset too.
            if (obj.StartDate.Year == 1 || obj.StartDate.Year == 1900)
            {
                // With no usable requested date the picker defaults to yesterday, e.g. on 10 Mar
                // it shows 09 Mar, but the text box is left blank so Accept will not send a
                // scheduled start.
                dp_EstimatedStart.Date = obj.RequestedStartDate.Date == null || obj.RequestedStartDate.Date.Year == 1 || obj.RequestedStartDate.Date.Year == 1900 ?
                                                DateTime.Now.AddDays(-1) : obj.RequestedStartDate.Date;
                txt_EstimatedStart.Text = obj.RequestedStartDate.Date != null && obj.RequestedStartDate.Date.Year > 1 && obj.RequestedStartDate.Date.Year != 1900 ? obj.RequestedStartDate.Date.ToString("dd MMM, yyyy") : "";
            }

            // Same fallback as the start date: year 1 or 1900 counts as unset, and the requested
            // completion date is used instead.
            if (obj.EndDate.Year == 1 || obj.EndDate.Year == 1900)
            {
                dp_EstimatedEnd.Date = obj.RequestedCompletionDate == null || obj.RequestedCompletionDate.Year == 1 || obj.RequestedCompletionDate.Year == 1900 ? 
                                                DateTime.Now.AddDays(-1) : obj.RequestedCompletionDate.Date;
                txt_EstimatedEnd.Text = obj.RequestedCompletionDate != null && obj.RequestedCompletionDate.Year > 1 && obj.RequestedCompletionDate.Year != 1900 ? obj.RequestedCompletionDate.Date.ToString("dd MMM, yyyy") : "";
            }

            // Kept separately so OnAppearing and the status, accept and decline handlers can reach
            // the record id after construction.
            _WorkID = obj.WorkID;
            var tap = new TapGestureRecognizer();
            st_Call.GestureRecognizers.Add(tap);
            tap.Tapped += (e, s) => { DependencyService.Get<ICall>().callTo(lbl_Call.Text); };
            ToolbarItem toolbarItem = new ToolbarItem() { Icon = "img_Add.png" };
            ToolbarItems.Add(toolbarItem);

            // The status button's colour doubles as its state: green means the next press starts
            // the job, red means it completes it. Btn_WorkStatus_Clicked relies on these exact
            // colours.
            if (obj.WorkTaskStatus == (int)WorkTaskStatus.Submitted)
            {
                btn_WorkStatus.Text = "Start Job"; btn_WorkStatus.BackgroundColor = Color.Green;
            }
            else if (obj.WorkTaskStatus == (int)WorkTaskStatus.InProgress)
            {
                btn_WorkStatus.Text = "Job Completed"; btn_WorkStatus.BackgroundColor = Color.Red;
            }
            else
            {
                btn_WorkStatus.IsVisible = false;
            }

            // The comparison is ordinal, so every status numbered at or above Completed also shows
            // after-task images, notes and site access.
            if (obj.WorkTaskStatus >= (int)WorkTaskStatus.Completed)
            {
                stk_AfterTaskImages.IsVisible = true;
                stk_NotesAndEquip.IsVisible = true;
                lbl_SiteAccess1.IsVisible = true; 
                lbl_SiteAccess2.IsVisible = true;
            }

            // Accept and Decline are offered only while the task is Assigned.
            if (obj.WorkTaskStatus == (int)WorkTaskStatus.Assigned)
                stk_TaskAcceptance.IsVisible = true;

            btn_PickImg.Clicked += async delegate { if (obj.WorkID != null) { await Navigation.PushAsync(new Staff_UploadImage(obj.WorkID, "rsa_whs_operationaltask", "*AfterTaskImage*")); } };

            btn_Before.Clicked += async delegate { if (obj.WorkID != null) { await Navigation.PushAsync(new Staff_UploadImage(obj.WorkID, "rsa_whs_operationaltask", "*BeforeTaskImage*")); } };

            // A new child task is parented to this task when it has a non-empty id, otherwise to
            // this task's own parent; if both are empty the parent id passed on is an empty
            // string.
            toolbarItem.Clicked+= async (e, s) => { 
                string parentID = string.Empty;
                if (!string.IsNullOrEmpty(obj.WorkID) && obj.WorkID != Guid.Empty.ToString())
                { parentID = obj.WorkID; }
                else if (obj.ParentID != Guid.Empty)
                { parentID = obj.ParentID.ToString(); };
                await Navigation.PushAsync(new Contractor_AddWorkTask(obj.PropertyID, obj.Property, parentID));
            };

            btn_AddEquip.Clicked += async delegate {
                await Navigation.PushAsync(new Contractor_EquipProvided(obj));
            };

            // On Android the device GPS setting is checked first; if it is off the user is asked
            // to enable it and no coordinates are read on that press, so a second press is needed.
            btn_gps.Clicked += async delegate
            {
                try
                {
                    lbl_gps.Text = "getting gps";
                    // The status text is cleared straight after being set, so the "getting gps"
                    // message never stays visible.
                    lbl_gps.Text = "";
                    if (Device.RuntimePlatform == "Android")
                    {
                        if (!DependencyService.Get<GetGPS>().GPSSetting())
                        {
                            var result = await DisplayAlert("Message", "Enable GPS", "OK", "Cancel");
                            if (result)
                            {
                                DependencyService.Get<IEnableGPS>().EnableGps();
                            }
                        }
                        else
                        {
                            GetGPSCoordinates(obj);
                        }
                    }
                    else
                    {
                        GetGPSCoordinates(obj);
                    }
                }
                catch (Exception)
                {
                }
            };

            // Save appears once notes become non-empty and is hidden again only after a successful
            // save; clearing the text does not hide it.
            txt_completionNotes.TextChanged += (e, s) => { if (!string.IsNullOrEmpty(txt_completionNotes.Text)) { btn_Save.IsVisible = true; } };

            btn_Save.Clicked += async (e, s) =>
             {
                 try
                 {
                     // Whitespace-only notes are ignored, so Save can stay visible without sending
                     // anything.
                     if (!string.IsNullOrWhiteSpace(txt_completionNotes.Text))
                     {
                         CRM_Entities updateObj = new CRM_Entities();
                         CRMReference modBy = new CRMReference(), modon = new CRMReference();
                         modBy.id = BaseAPIs._UserID;
                         modBy.RelatedEntityName = "user";
                         modon.id = BaseAPIs._UserID;
                         modon.RelatedEntityName = "contact";

                         // Guid.Parse throws if WorkID is null or malformed; the catch below takes it.
                         updateObj.RecordId = Guid.Parse(obj.WorkID);
                         updateObj.EntityLogicalName = "rsa_whs_operationaltask";
                         updateObj.createdby = BaseAPIs._UserID;
                         updateObj.UserType = "contact";
                         updateObj.fields = new Dictionary<string, CRMField>
                            {
                                {"rsa_whs_notesoncompletingtask", new CRMField(txt_completionNotes.Text,BaseAPIs.LookUpdataType.String.ToString()) },
                                {"modifiedby", new CRMField(null,BaseAPIs.LookUpdataType.Guid.ToString(),modBy) },
                                {"modifiedon", new CRMField(DateTime.Now,BaseAPIs.LookUpdataType.DateTime.ToString()) }
                            };

                         loader.IsVisible = true;
                         SubmitResponse updateResponse = await appAPI.UpdateServiceReq(this, updateObj);
                         loader.IsVisible = false;

                         // A StatusCode of 0 is treated as success; on any other code Save stays
                         // visible and no message is shown.
                         if (updateResponse.StatusCode == 0)
                         {
                             btn_Save.IsVisible = false;
                             DependencyService.Get<IToast>().Msg("Task Updated");
                         }
                     }
                 }
                 catch (Exception)
                 {
                     loader.IsVisible = false;
                 }
             };

            ib_dp1.Clicked += (e, s) =>
            {
                dp_EstimatedStart.Focus();

                // When there is no requested start date, opening the picker resets it to
                // yesterday.
                if (obj.RequestedStartDate == DateTime.MinValue)
                {
                    dp_EstimatedStart.Date = DateTime.Now.AddDays(-1);
                }
            };

            dp_EstimatedStart.DateSelected += (e, s) => { txt_EstimatedStart.Text = dp_EstimatedStart.Date.ToString("dd MMM, yyyy"); };

            ib_dt1.Clicked += (e, s) => { tp_EstimatedStart.Focus(); };

            tp_EstimatedStart.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    // The time is added to today's date only so it can be formatted with the
                    // picker's own format, e.g. 14:30 becomes "02:30 PM".
                    txt_EstimatedStartTime.Text = DateTime.Today.Add(tp_EstimatedStart.Time).ToString(tp_EstimatedStart.Format);
                }
            };

            ib_dp2.Clicked += (e, s) =>
            {
                dp_EstimatedEnd.Focus();

                if (obj.RequestedCompletionDate == DateTime.MinValue)
                {
                    dp_EstimatedEnd.Date = DateTime.Now.AddDays(-1);
                }
            };

            dp_EstimatedEnd.DateSelected += (e, s) => { txt_EstimatedEnd.Text = dp_EstimatedEnd.Date.ToString("dd MMM, yyyy"); };

            ib_tp2.Clicked += (e, s) => { tp_EstimatedEnd.Focus(); };

            tp_EstimatedEnd.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    txt_EstimatedEndTime.Text = DateTime.Today.Add(tp_EstimatedEnd.Time).ToString(tp_EstimatedEnd.Format);
                }
            };


        }

        /// <summary>
        /// Asks for location permission if needed, then writes the current latitude and longitude
        /// to the task record. Declared async void, so callers cannot await it and any failure is
        /// caught here.
        /// </summary>
        async void GetGPSCoordinates(ContreactorPayload data)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    // On platforms that report a rationale is needed, the explanation is shown
                    // before the system prompt.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        await DisplayAlert("Need Location", "Access location", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    // If the request result has no entry for Location, the earlier status stays
                    // and nothing is written.
                    if (results.ContainsKey(Permission.Location))
                        status = results[Permission.Location];
                }

                if (status == PermissionStatus.Granted)
                {
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                    if (location != null)
                    {
                        // The button text changes before the save is attempted, so it reads "Check
                        // Out" even when the update fails.
                        btn_gps.Text = "Check Out";
                        Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                        CRM_Entities updateObj = new CRM_Entities();
                        CRMReference refBy = new CRMReference();
                        refBy.id = BaseAPIs._UserID;
                        refBy.RelatedEntityName = "contact";

                        updateObj.RecordId = Guid.Parse(data.WorkID);
                        updateObj.EntityLogicalName = "rsa_whs_operationaltask";
                        updateObj.createdby = BaseAPIs._UserID;
                        updateObj.UserType = "contact";
                        updateObj.fields = new Dictionary<string, CRMField>
                        {
                            {"new_latitude", new CRMField(location.Latitude,"decimal") },
                            {"new_longitude", new CRMField(location.Longitude,"decimal") }
                        };

                        loader.IsVisible = true;
                        SubmitResponse updateResponse = await appAPI.UpdateServiceReq(this, updateObj);
                        loader.IsVisible = false;

                        if (updateResponse.StatusCode == 0)
                        {
                            DependencyService.Get<IToast>().Msg("Done");
                        }
                        else
                        {
                            await DisplayAlert("Error", "Please try again", "OK");
                        }
                    }
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (PermissionException)
            {
            }
            catch (Exception)
            {
                loader.IsVisible = false;
            }
        }

        /// <summary>
        /// Loads before and after images for the record, decoding each FileName as base64. The
        /// counter i runs across both lists, so names stay unique: 2 after images get "0","1" and
        /// the first before image gets "2".
        /// </summary>
        async Task GetUploadImageDataAll(string id)
        {
            try
            {
                List<PictureData> AfterPictures = new List<PictureData>(), BeforePictures = new List<PictureData>();
                AnimationLoader.IsVisible = true;
                ImageListbyUserID images = await appAPI.GetNotesImagebyCat(this, id, "rsa_whs_operationaltask");
                AnimationLoader.IsVisible = false;
                int i = 0;

                if (images != null)
                {
                    // Each list gets 100 units per image as its height request, matching
                    // RowHeight, e.g. 4 images request 400 even though 3 columns fit per row.
                    stack_AfterTask.HeightRequest = images.AfterImage.Count * 100;
                    stack_AfterTask.IsVisible = true;

                    stack_img.HeightRequest = images.BeforeImage.Count * 100;
                    stack_img.IsVisible = true;

                    foreach (AfterImage afterImage in images.AfterImage)
                    {
                        byte[] imageBytes = Convert.FromBase64String(afterImage.FileName);
                        AfterPictures.Add(new PictureData
                        {
                            Name = (i++).ToString(),
                            ImageBytes = imageBytes
                        });
                    }

                    foreach (BeforeImage beforeImage in images.BeforeImage)
                    {
                        byte[] imageBytes = Convert.FromBase64String(beforeImage.FileName);
                        BeforePictures.Add(new PictureData
                        {
                            Name = (i++).ToString(),
                            ImageBytes = imageBytes
                        });
                    }
                }

                // A null response still binds two empty lists, clearing any images shown before.
                imglistAfter.FlowItemsSource = AfterPictures;
                imglistBefore.FlowItemsSource = BeforePictures;
            }
            catch (Exception)
            {
                AnimationLoader.IsVisible = false;
            }
        }

        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PictureData selected = (PictureData)e.Item;
            await PopupNavigation.Instance.PushAsync(new ImageViewer(selected));
        }

        /// <summary>
        /// Images are reloaded every time the page appears, so photos added on the upload page show
        /// on return.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (!string.IsNullOrEmpty(_WorkID))
                {
                    await GetUploadImageDataAll(_WorkID);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The next status is chosen by the button colour: green sends InProgress with the actual
        /// start time, otherwise Completed with the actual completion time. Success then moves the
        /// button from green to red, or hides it after completion.
        /// </summary>
        async void Btn_WorkStatus_Clicked(object sender, EventArgs e)
        {
            try
            {
                var btn = (Button)sender;

                CRM_Entities updateObj = new CRM_Entities();
                CRMReference refBy = new CRMReference();
                refBy.id = BaseAPIs._UserID;
                refBy.RelatedEntityName = "contact";
                updateObj.RecordId = Guid.Parse(_WorkID);
                updateObj.EntityLogicalName = "rsa_whs_operationaltask";
                updateObj.createdby = BaseAPIs._UserID;
                updateObj.UserType = "contact";
                updateObj.fields = new Dictionary<string, CRMField>
                {
                    { "ixnonex_work_task_status", new CRMField(btn.BackgroundColor == Color.Green ? (int)WorkTaskStatus.InProgress : (int)WorkTaskStatus.Completed,BaseAPIs.LookUpdataType.OptionSet.ToString()) },
                    { btn.BackgroundColor == Color.Green ?  "rsa_whs_actualstartdateandtime" : "rsa_whs_actualcompletiondateandtime" , new CRMField(DateTime.Now,BaseAPIs.LookUpdataType.DateTime.ToString()) }
                };

                loader2.IsVisible = true;
                SubmitResponse updateResponse = await appAPI.UpdateServiceReq(this, updateObj);
                loader2.IsVisible = false;

                if (updateResponse.StatusCode == 0)
                {
                    if (btn.BackgroundColor == Color.Green)
                    {
                        btn_WorkStatus.Text = "Job Completed";
                        btn_WorkStatus.BackgroundColor = Color.Red;
                        stk_AfterTaskImages.IsVisible = true;
                        stk_NotesAndEquip.IsVisible = true;
                        lbl_SiteAccess1.IsVisible = true;
                        lbl_SiteAccess2.IsVisible = true;
                        DependencyService.Get<IToast>().Msg("Job Started");
                    }
                    else if (btn.BackgroundColor == Color.Red)
                    {
                        btn_WorkStatus.IsVisible = false;
                        DependencyService.Get<IToast>().Msg("Job Completed");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Please try again", "OK");
                }
            }
            catch (Exception) { loader2.IsVisible = false; }
        }
        /// <summary>
        /// Decline asks for confirmation first; only the status is changed, and on success the
        /// accept and decline buttons are hidden.
        /// </summary>
        async void Btn_Decline_Clicked(object sender, EventArgs e)
        {
            try
            {
                var response = await DisplayAlert("Warning", "Are you sure to decline this work task?", "Yes", "No");

                if (response)
                {
                    CRM_Entities updateObj = new CRM_Entities();
                    CRMReference refBy = new CRMReference();
                    refBy.id = BaseAPIs._UserID;
                    refBy.RelatedEntityName = "contact";
                    updateObj.RecordId = Guid.Parse(_WorkID);
                    updateObj.EntityLogicalName = "rsa_whs_operationaltask";
                    updateObj.createdby = BaseAPIs._UserID;
                    updateObj.UserType = "contact";
                    updateObj.fields = new Dictionary<string, CRMField>
                    {
                        { "ixnonex_work_task_status", new CRMField((int)WorkTaskStatus.ContractorDecline,BaseAPIs.LookUpdataType.OptionSet.ToString()) }
                    };

                    loader.IsVisible = true;
                    SubmitResponse updateResponse = await appAPI.UpdateServiceReq(this, updateObj);
                    loader.IsVisible = false;

                    if (updateResponse.StatusCode == 0)
                    {
                        stk_TaskAcceptance.IsVisible = false;
                        DependencyService.Get<IToast>().Msg("Work Task Declined");
                    }
                    else
                    {
                        await DisplayAlert("Error", "Please try again", "OK");
                    }
                }
            }
            catch (Exception) { loader.IsVisible = false; }
        }

        /// <summary>
        /// Accept sets the status to Submitted and records the acceptance. Scheduled dates are sent
        /// only when their text box holds a date, combining picker date and time and converting
        /// from local time to UTC.
        /// </summary>
        async void Btn_Accept_Clicked(object sender, EventArgs e)
        {
            try
            {
                CRM_Entities updateObj = new CRM_Entities();
                CRMReference refBy = new CRMReference();
                updateObj.fields = new Dictionary<string, CRMField>();

                refBy.id = BaseAPIs._UserID;
                refBy.RelatedEntityName = "contact";
                updateObj.RecordId = Guid.Parse(_WorkID);
                updateObj.EntityLogicalName = "rsa_whs_operationaltask";
                updateObj.createdby = BaseAPIs._UserID;
                updateObj.UserType = "contact";

                updateObj.fields.Add("ixnonex_work_task_status", new CRMField((int)WorkTaskStatus.Submitted, BaseAPIs.LookUpdataType.OptionSet.ToString()));
                updateObj.fields.Add("ixnonex_processed_by", new CRMField((int)Approver.Accepted, BaseAPIs.LookUpdataType.OptionSet.ToString()));
                if (!string.IsNullOrEmpty(txt_EstimatedStart.Text))
                    updateObj.fields.Add("rsa_whs_scheduledstartdateandtime", new CRMField(dp_EstimatedStart.Date.Add(tp_EstimatedStart.Time).ToUniversalTime(), BaseAPIs.LookUpdataType.DateTime.ToString()));
                if (!string.IsNullOrEmpty(txt_EstimatedEnd.Text))
                    updateObj.fields.Add("rsa_whs_scheduledcompletiondateandtime", new CRMField(dp_EstimatedEnd.Date.Add(tp_EstimatedEnd.Time).ToUniversalTime(), BaseAPIs.LookUpdataType.DateTime.ToString()));

                loader.IsVisible = true;
                SubmitResponse updateResponse = await appAPI.UpdateServiceReq(this, updateObj);
                loader.IsVisible = false;

                if (updateResponse.StatusCode == 0)
                {
                    btn_WorkStatus.Text = "Start Job";
                    btn_WorkStatus.BackgroundColor = Color.Green;
                    stk_AfterTaskImages.IsVisible = true;
                    stk_NotesAndEquip.IsVisible = true;
                    btn_WorkStatus.IsVisible = true;
                    lbl_SiteAccess1.IsVisible = true;
                    lbl_SiteAccess2.IsVisible = true;
                    stk_TaskAcceptance.IsVisible = false;
                    DependencyService.Get<IToast>().Msg("Work Task Accepted");
                }
                else
                {
                    await DisplayAlert("Error", "Please try again", "OK");
                }
            }
            catch (Exception) { loader.IsVisible = false; }
        }

        /// <summary>
        /// The entries only display values; focus is dropped at once so the keyboard never opens
        /// and the pickers are reached through the icon buttons.
        /// </summary>
        void Txt_Focused(object sender, FocusEventArgs e) { ((Entry)sender).Unfocus(); }

    }

}
