/*
 * Shows one inspection item at a time from a list and lets staff edit it, stepping through the
 * list with Next and Previous. The constructor binds the page to the chosen item and wires every
 * handler; each move calls SetUpdateData, which fills the pickers and date from the current item
 * and then loads its images through GetUploadedImgData. Save builds a CRM update from the
 * controls, sends it, and then reloads the work task's list with GetInspectionList. CurrentIndex
 * is shared by all handlers and must stay within the list's bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.AppInterface;
using Rg.Plugins.Popup.Services;
using Civic.CivicUI;
using Civic.CivicAPIs;


namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_InspectionDetails : ContentPage
    {
        /// <summary>
        /// Position of the shown item in info; only Next and Prev change it, while Save, Upload and
        /// SetUpdateData read it.
        /// </summary>
        private int CurrentIndex;
        AppAPIHandler appAPI = new AppAPIHandler();
        /// <summary>
        /// Picker position i stands for Key[i], so each picker's ItemsSource must list its values
        /// in the same order as its keys.
        /// </summary>
        InspectionOptionSet optionSet = new InspectionOptionSet();
        PkrUrgencyandReqList list = new PkrUrgencyandReqList();
        public Staff_InspectionDetails(List<InspectionInfo> info, int IndexOfList, int TotalCount,string WorkTaskID)
        {
            InitializeComponent();

            CurrentIndex = IndexOfList;
            BindingContext = info[CurrentIndex];
            // Started without awaiting, so an exception in the first fill, such as from image
            // decoding, is not observed.
            _ = SetUpdateData(info);
            // The minimum is applied only on focus, so an item's earlier stored date still shows
            // until the picker is opened.
            dp_TargetDate.Focused += (e, s) => {
                dp_TargetDate.MinimumDate = DateTime.Now;
            };

            btn_Next.Clicked += async (e, s) => {
                try
                {
                    // Bounded by TotalCount rather than info.Count; with TotalCount 5, index 4 is
                    // the last reachable item and Next then does nothing.
                    if (CurrentIndex < TotalCount - 1)
                    {
                        CurrentIndex += 1;
                        // The binding changes first, so bound fields show the new item while the
                        // pickers and images are still being refilled.
                        BindingContext = info[CurrentIndex];
                        await SetUpdateData(info);
                    }
                }
                catch (Exception)
                {

                }

            };

            //Prev Button is clicked
            btn_Prev.Clicked += async (e, s) => {
                try
                {
                    // At index 0 Previous does nothing.
                    if (CurrentIndex > 0)
                    {
                        CurrentIndex -= 1;
                        BindingContext = info[CurrentIndex];
                        await SetUpdateData(info);
                    }
                }
                catch (Exception)
                {

                }

            };

            //Button to upload image
            btn_UploadImg.Clicked += async (e, s) => {
                // Uses the index at tap time, so images attach to the item currently on screen.
                await Navigation.PushAsync(new Staff_UploadImage(info[CurrentIndex].InspectionID, "ixnonex_inspection_item", "*BeforeTaskImage*"));
            };

            //Save Button
            btn_Save.Clicked += async (e, s) => {
                try
                {
                    // Disabling Next and Prev keeps CurrentIndex fixed, so RecordId and the
                    // refresh below refer to the item being saved.
                    this.btn_Save.IsEnabled = false;
                    this.btn_Next.IsEnabled = false;
                    this.btn_Prev.IsEnabled = false;
                   

                    CRM_Entities saveObj = new CRM_Entities();
                    saveObj.fields = new Dictionary<string, CRMField>();
                    saveObj.fields.Add("ixnonex_name", new CRMField(txt_title.Text, "String"));
                    // SelectedIndex is -1 when nothing is chosen, and then the field is left out
                    // of the update. SetUpdateData always gives the four condition pickers index 0
                    // or higher, so those four are always sent.
                    if (pkr_Area.SelectedIndex >= 0) { saveObj.fields.Add("ixnonex_area_for_property_condition_report", new CRMField(list.AreaKey[pkr_Area.SelectedIndex], "OptionSet")); }
                    if (pkr_Clean.SelectedIndex >= 0) { saveObj.fields.Add("ixnonex_clean", new CRMField(optionSet.Key[pkr_Clean.SelectedIndex], "OptionSet")); }
                    if (pkr_Undamaged.SelectedIndex >= 0) {   saveObj.fields.Add("ixnonex_undamaged", new CRMField(optionSet.Key[pkr_Undamaged.SelectedIndex], "OptionSet"));  }
                    if (pkr_Working.SelectedIndex >= 0){ saveObj.fields.Add("ixnonex_working", new CRMField(optionSet.Key[pkr_Working.SelectedIndex], "OptionSet"));  }
                    if (pkr_Maintenance.SelectedIndex >= 0){ saveObj.fields.Add("ixnonex_maintenance", new CRMField(optionSet.Key[pkr_Maintenance.SelectedIndex], "OptionSet"));  }
                    // Empty notes are left out of the update, so clearing the box sends nothing
                    // for this field.
                    if (!string.IsNullOrEmpty(txt_Notes.Text)) { saveObj.fields.Add("ixnonex_inspection_comment", new CRMField(txt_Notes.Text, "String")); }
                    // The target date is always sent: the item's stored date unless the user picked another.
                    saveObj.fields.Add("ixnonex_target_date", new CRMField(dp_TargetDate.Date, "DateTime"));

                    saveObj.EntityLogicalName = "ixnonex_inspection_item";
                    saveObj.createdby = BaseAPIs._UserID;
                    saveObj.UserType = "systemuser";
                    // Throws on a malformed InspectionID; the catch below re-enables the buttons
                    // and hides the loader, with no message shown.
                    saveObj.RecordId = Guid.Parse(info[CurrentIndex].InspectionID);

                    loader.IsVisible = true;
                    {
                        SubmitResponse response = await appAPI.UpdateServiceReq(this,saveObj);
                        loader.IsVisible = false;
                        // StatusCode 0 is treated as success; any other code shows a retry alert.
                        if (response.StatusCode == 0)
                        {
                            this.btn_Save.IsEnabled = true;
                            this.btn_Next.IsEnabled = true;
                            this.btn_Prev.IsEnabled = true;
                            DependencyService.Get<IToast>().Msg("Inspection Updated");
                           // The on-screen controls are not refilled; the reloaded list matters
                           // only when the user navigates to another item.
                           List<InspectionInfo> _info = await GetInspectionList(WorkTaskID);
                            if(_info != null)
                            {
                                // info is captured by every handler in the constructor, so this
                                // assignment gives Next, Prev, Upload and later saves the new
                                // list. A null reload keeps the old list.
                                info = _info;
                            }
                        }
                        else
                        {this.btn_Save.IsEnabled = true;
                            this.btn_Next.IsEnabled = true;
                            this.btn_Prev.IsEnabled = true;
                            await DisplayAlert("Error", "Try again", "OK");
                        }
                    }
                }
                catch (Exception)
                {
                    loader.IsVisible = false;
                    this.btn_Save.IsEnabled = true;
                    this.btn_Next.IsEnabled = true;
                    this.btn_Prev.IsEnabled = true;
                }
            };


        }
        //**********Get Details from inspection list******
        async Task<List<InspectionInfo>> GetInspectionList(string workTaskId)
        {
            // Stays null when the payload is null, so the method returns null and the caller keeps
            // its current list.
            IEnumerable<InspectionInfo> listItm = null;
            loader.IsVisible = true;
            InspectionObj data = await appAPI.GetInspectionList(this, workTaskId);
            loader.IsVisible = false;
            if (data.payload != null)
            {
                // Items are sorted by OrderItem and then numbered 0, 1, 2… in that order through
                // IndexofList.
                listItm = data.payload.OrderBy(s => s.OrderItem);
                int count = 0;
                foreach (var item in listItm)
                {
                    item.IndexofList = count++;
                }
            }
            return listItm?.ToList();
        }


        //******************To Update Data************
        private async Task SetUpdateData(List<InspectionInfo> info)
        {
            //Updating Picker Source
            pkr_Clean.ItemsSource = optionSet.Value;
            // All four condition pickers share one value list and one key list.
            pkr_Working.ItemsSource = optionSet.Value;
            pkr_Undamaged.ItemsSource = optionSet.Value;
            pkr_Maintenance.ItemsSource = optionSet.Value;
            //Default to the first option if not have value
            pkr_Clean.SelectedIndex = 0;
            pkr_Undamaged.SelectedIndex = 0;
            pkr_Working.SelectedIndex = 0;
            pkr_Maintenance.SelectedIndex = 0;
         
            //Updating Area Data
          

            pkr_Area.ItemsSource = list.AreaValue;
            // AreaValue is a new list on each read, so setting ItemsSource clears the previous
            // selection: an item whose Area matches no key shows no area.
            for (int i = 0; i < list.AreaKey.Count; i++)
            {
                // There is no break, so with duplicate keys the last matching position wins.
                if (list.AreaKey[i] == info[CurrentIndex].Area)
                {
                    pkr_Area.SelectedIndex = i;
                }
            }

            // Same key lookup as Area, repeated for each of the four condition fields.
            for (int i = 0; i < optionSet.Key.Count; i++)
            {
                if (optionSet.Key[i] == info[CurrentIndex].Clean)
                {
                    pkr_Clean.SelectedIndex = i;
                }
            }
            for (int i = 0; i < optionSet.Key.Count; i++)
            {
                if (optionSet.Key[i] == info[CurrentIndex].Working)
                {
                    pkr_Working.SelectedIndex = i;
                }
            }
            for (int i = 0; i < optionSet.Key.Count; i++)
            {
                if (optionSet.Key[i] == info[CurrentIndex].Undamaged)
                {
                    pkr_Undamaged.SelectedIndex = i;
                }
            }
            for (int i = 0; i < optionSet.Key.Count; i++)
            {
                if (optionSet.Key[i] == info[CurrentIndex].Maintance)
                {
                    pkr_Maintenance.SelectedIndex = i;
                }
            }
            
            // An item with no target date shows today, the picker's own default.
            dp_TargetDate.Date = info[CurrentIndex].TargetDate == default(DateTime) ? DateTime.Today : info[CurrentIndex].TargetDate;

            // Awaited last, so images load only after all fields are set.
            await GetUploadedImgData(info[CurrentIndex].InspectionID);

        }

        async Task GetUploadedImgData(string id)
        {
            List<PictureData> pictures = new List<PictureData>();
            // This separate loader covers only the image fetch, while the page loader covers saves
            // and list reloads.
            AnimationLoader.IsVisible = true;
            NodeImageList data = await appAPI.GetNodeImage(this, id);
            AnimationLoader.IsVisible = false;
            if (data.payload != null)
            {
                stack_img.IsVisible = true;
                // One 100-unit row (RowHeight) per 3 images, the column count: 6 images give 200.
                stack_img.HeightRequest = (data.payload.Count + 2) / 3 * 100;
                int count = 0;
                foreach (var item in data.payload)
                {
                    // The filename field carries the image as base64 text; invalid text throws
                    // FormatException, which reaches the Next and Prev catch blocks.
                    byte[] imageBytes = Convert.FromBase64String(item.filename);
                    // Name is the image's position as text, for example "0", "1", "2".
                    pictures.Add(new PictureData { Name = "" + count++, ImageBytes = imageBytes });
                }
            }
            // Set even when the payload is null, so the previous item's images do not stay.
            imglist.FlowItemsSource = pictures;
        }


        /// <summary>
        /// An async void event handler, so exceptions from the popup push are not caught here.
        /// </summary>
        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PictureData item = (PictureData)e.Item;

            // Opens the tapped picture in an animated popup over the page.
            await PopupNavigation.Instance.PushAsync(new ImageViewer(item), true);


        }

    }
}
