/*
 * Contractor page for quoting on a service request. The constructor binds the quote detail, wires
 * the call, file-pick and submit handlers, and starts loading the request's images. Submit sends
 * the typed values as a CRM record update. Only when that update returns a zero status does it
 * upload the picked file as a note on the returned entity. The picker and the upload share the
 * fileData field, and the submit and upload steps share the loader overlay.
 */
using Civic.AppInterface;
using Civic.CivicAPIs;
using Civic.CivicUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System.Net.Http;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using DLToolkit.Forms.Controls;

namespace Civic.Contractor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Contractor_SerReqQuote : ContentPage
	{
        AppAPIHandler appAPI = new AppAPIHandler();
        /// <summary>
        /// Starts as an empty FileData whose DataArray stays null until a file is picked, so
        /// UploadPdfQuotes sends nothing without a pick.
        /// </summary>
        FileData fileData = new FileData();
        public Contractor_SerReqQuote (ServiceRequestQuoteDetail obj)
		{
			InitializeComponent ();
            // ServiceID on this object is the record id for both the image fetch and the quote
            // update.
            BindingContext = obj;

            dp_Start.Date = DateTime.Now;
            dp_Completion.Date = DateTime.Now;

            //call
            var ph = new TapGestureRecognizer();
            st_Call.GestureRecognizers.Add(ph);
            // Passes whatever text lbl_Call currently shows to the platform ICall service.
            ph.Tapped += (s, e) => {
                DependencyService.Get<ICall>().callTo(lbl_Call.Text);
            };
            //call
            GetUploadedImgData(obj.ServiceID.ToString());
            btn_doc.Clicked += async (s, e) => {
                try
                {
                    var picked = await CrossFilePicker.Current.PickFile();
                    // A cancelled pick returns null, which leaves any earlier selection in place.
                    if (picked != null)
                    {
                        fileData = picked;
                        lbl_filename.Text = fileData.FileName;
                    }
                }
                catch (Exception ex)
                {

                }
            };
            btn_Submit.Clicked += async (s, e) => {
                try
                {
                    // Field values go out as the raw entry text, each tagged with its CRM type
                    // name, and the completion date comes from dp_Completion.
                    var formValues = new CRM_Entities
                    {
                        RecordId = obj.ServiceID,
                        EntityLogicalName = "ixnonex_service_request_quote",
                        createdby = BaseAPIs._UserID,
                        UserType = "contact",
                        fields = new Dictionary<string, CRMField>()
                        {
                            {"ixnonex_comments_from_contractor", new CRMField(txt_Comments.Text,"String") },
                            {"ixnonex_quantity_units_daily_hourly", new CRMField(txt_Quantity.Text,"decimal") },
                            {"ixnonex_rate_daily_hourly", new CRMField(txt_Rate.Text,"Money") },
                            {"ixnonex_ex_gst_cost", new CRMField(txt_totalEx.Text,"Money") },
                            {"ixnonex_inc_gst_cost", new CRMField(txt_Totalinc.Text,"Money") },
                            {"ixnonex_contractor_can_complete_by_date_and_time", new CRMField(dp_Completion.Date,"DateTime") },

                        }
                    }; 
                    loader.IsVisible = true;
                    SubmitResponse response = await appAPI.UpdateServiceReq(this, formValues);
                    // A zero StatusCode counts as success and is the only path that uploads the
                    // file.
                    if (response.StatusCode != 0)
                    {
                        btn_Submit.IsEnabled = true;
                    }
                    else
                    {
                        DependencyService.Get<IToast>().Msg("Service request quotes updated");
                        // Runs after the update because the note is attached to the EntityId the
                        // update returned.
                        await UploadPdfQuotes(response.EntityId);
                        // UploadPdfQuotes also toggles the loader, so it is hidden again here once
                        // the upload finishes.
                        loader.IsVisible = false;
                    }
                }
                catch (Exception)
                {
                    loader.IsVisible = false;
                }
            };
        }

        async void GetUploadedImgData(string id)
        {
            try
            {
                List<PictureData> pictures = new List<PictureData>();
                AnimationLoader.IsVisible = true;
                // The fetched list also sizes the image area. For example, 7 images give (7 + 2) /
                // 3 = 3 rows, or 300, and a null payload gives 0.
                NodeImageList images = await appAPI.GetNodeImage(this, id);
                // Sized from the fetched images, 100 per row of three.
                stack_image.HeightRequest = ((images.payload?.Count ?? 0) + 2) / 3 * 100;
                AnimationLoader.IsVisible = false;
                if (images.payload != null)
                {
                    int count = 0;
                    foreach (var obj in images.payload)
                    {
                        // Each item's filename field is decoded as Base64 image bytes, and
                        // thumbnails are named by their index: "0", "1", and so on.
                        byte[] _imagebytes = Convert.FromBase64String(obj.filename);
                        pictures.Add(new PictureData() { Name = (count++).ToString(), ImageBytes = _imagebytes });
                    }
                    imglist.FlowItemsSource = pictures;
                }
            }
            catch (Exception)
            {
                AnimationLoader.IsVisible = false;
            }
        }

        async Task UploadPdfQuotes(string id)
        {
            // With no picked file this returns at once, with no request and no loader change.
            var file = fileData.DataArray;
            if (file != null) {
                var content = new MultipartFormDataContent();
                var client = new HttpClient();
                client.BaseAddress = new Uri(BaseAPIs.BaseURL);
                var fileContent = new ByteArrayContent(file);
                fileContent.Headers.ContentDisposition =
                    new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
                    {
                        FileName = fileData.FileName,
                    };
                content.Add(fileContent);

                loader.IsVisible = true;

                // Only the file name is escaped. The entity id goes in as given, and the MIME type
                // is fixed as application/pdf whatever file was picked.
                string uploadURL = "CreateNote?subject=PropertyServiceReqImage&entityId=" + id +
                    "&filename=" + Uri.EscapeDataString(fileData.FileName ?? "") + "&EntityName=ixnonex_service_request_quote&mimetype=application/pdf";
                var responses = await client.PostAsync(uploadURL, content);
                loader.IsVisible = false;
                // A failed upload shows no message.
                if (responses.IsSuccessStatusCode)
                {
                    DependencyService.Get<IToast>().Msg("Quotes Uploaded");
                    
                }
            }
        }

        private async void ImageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (PictureData)e.Item;
            // Opens the tapped thumbnail's PictureData in an animated popup viewer.
            await PopupNavigation.Instance.PushAsync(new ImageViewer(item), true);
        }

    }
}
