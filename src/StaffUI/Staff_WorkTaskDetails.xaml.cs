/*
 * Shows one work task's details: it selects the urgency picker entry matching the task, loads the
 * task's before and after images, and saves the personal notes back as an update to the task
 * record. The constructor binds the page to the task, starts the image load without awaiting it
 * and wires the save button. Tapping an image opens it in a popup viewer.
 */
namespace Civic.StaffUI
{
    using Civic.AppInterface;
    using Civic.CivicAPIs;
    using Civic.CivicUI;
    using Rg.Plugins.Popup.Services;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_WorkTaskDetails : ContentPage
    {
        private AssetEquipInfo relatedAsset = new AssetEquipInfo();
        private AppAPIHandler appAPI = new AppAPIHandler();
        private GetTenantobj tenantlist = new GetTenantobj();
        /// <summary>
        /// The task passed in; the picker loop reads its Urgency and the save handler reads its
        /// WorkTaskId.
        /// </summary>
        private TaskInspection _obj;
        private PropertyListInfo propList = new PropertyListInfo();
        private PropfeatureObj propfeatList = new PropfeatureObj();
        private TaskSubCatObj subCatObj = new TaskSubCatObj();
        private WorkTaskCatInfo TaskList = new WorkTaskCatInfo();

        public Staff_WorkTaskDetails(TaskInspection obj)
        {
            this.InitializeComponent();
            this.BindingContext = obj;
            this._obj = obj;
            PkrUrgencyandReqList list = new PkrUrgencyandReqList();
            try
            {
                this.pkr_priority.ItemsSource = list.UrValue;
                // Urkey and UrValue are used as parallel lists, so a matching key at index i
                // selects the display value at the same i. If no key matches, nothing is selected;
                // if several match, the last one wins. Any exception here is swallowed.
                for (int i = 0; i < list.UrValue.Count; i++)
                {
                    if (list.Urkey[i] == this._obj.Urgency)
                    {
                        this.pkr_priority.SelectedIndex = i;
                    }
                }
            }
            catch (Exception)
            {
            }
            // This call is not awaited, so the constructor returns while the images are still
            // loading.
            this.GetUploadedImgData(obj.WorkTaskId);
            this.btn_Save.Clicked += async delegate (object e, EventArgs s) {
                CRM_Entities entities = new CRM_Entities {
                    fields = new Dictionary<string, CRMField>(),
                    EntityLogicalName = "rsa_whs_operationaltask",
                    createdby = BaseAPIs._UserID,
                    UserType = "systemuser"
                };
                // Guid.Parse throws if WorkTaskId is not a GUID, and that happens before the
                // loader is shown.
                entities.RecordId = Guid.Parse(this._obj.WorkTaskId);
                // Only the personal notes field is sent, so the update carries no other task
                // fields.
                entities.fields.Add("ixnonex_personal_notes", new CRMField(this.txt_personalNotes.Text, "String", null));
                this.loader.IsVisible = true;
                SubmitResponse response = await appAPI.UpdateServiceReq(this, entities);
                this.loader.IsVisible = false;
                // A status code of 0 counts as success; any other value shows a retry alert and
                // keeps the page open.
                if (response.StatusCode == 0)
                {
                    DependencyService.Get<IToast>(DependencyFetchTarget.GlobalInstance).Msg("Work task Updated");
                    await this.Navigation.PopToRootAsync();
                }
                else
                {
                    await this.DisplayAlert("Error", "Try again", "OK");
                }
            };
        }

        private async Task GetUploadedImgData(string id)
        {
            List<PictureData> AfterPictures = new List<PictureData>();
            List<PictureData> BeforePictures = new List<PictureData>();
            this.AnimationLoader.IsVisible = true;
            ImageListbyUserID images = await this.appAPI.GetNotesImagebyCat(this, id, "rsa_whs_operationaltask");
            this.AnimationLoader.IsVisible = false;
            // One counter is shared by both loops, so before images continue the numbering after
            // the after images: with 2 after and 3 before images, the names are 0 and 1, then 2, 3
            // and 4.
            int pictureIndex = 0;
            if (images != null)
            {
                // Each image is given 100 units of height in its stack.
                this.st_After.HeightRequest = images.AfterImage.Count * 100;
                this.stack_img.HeightRequest = images.BeforeImage.Count * 100;
                this.st_After.IsVisible = true;
                this.stack_img.IsVisible = true;
                foreach (AfterImage image in images.AfterImage)
                {
                    // FileName holds base64 image content, which is decoded here into raw bytes.
                    byte[] imageBytes = Convert.FromBase64String(image.FileName);
                    AfterPictures.Add(new PictureData { 
                        Name = (pictureIndex++).ToString(),
                        ImageBytes = imageBytes
                    });
                }
                foreach (BeforeImage image in images.BeforeImage)
                {
                    byte[] imageBytes = Convert.FromBase64String(image.FileName);
                    BeforePictures.Add(new PictureData { 
                        Name = (pictureIndex++).ToString(),
                        ImageBytes = imageBytes
                    });
                }
            }
            // Both sources are set even when the result is null, and both lists are then empty.
            this.imgAfter.FlowItemsSource = AfterPictures;
            this.imglist.FlowItemsSource = BeforePictures;
        }

        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast assumes every tapped item is a PictureData.
            PictureData item = (PictureData) e.Item;
            await PopupNavigation.Instance.PushAsync(new ImageViewer(item), true);
        }
    }
}
