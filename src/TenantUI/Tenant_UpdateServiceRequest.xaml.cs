/*
 * Lets a tenant post a titled update to an existing building service request and then attach one
 * photo to it. The constructor wires three buttons: Submit creates the update record through
 * AppAPIHandler.NewServiceReq, and on success hands the returned EntityId to UploadImage. The
 * picture methods fill the shared stream field that UploadImage reads, so a photo has to be chosen
 * before Submit for it to be sent with the update. Submit's own text acts as the page state:
 * "Submit" sends, and "Done" closes the page. Try again re-runs the upload with the response
 * captured from the last submit.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Civic.AppInterface;
using Civic.CivicAPIs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.TenantUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tenant_UpdateServiceRequest : ContentPage
    {
        /// <summary>
        /// Both pickers set this and then only test it for null; the preview itself is loaded from
        /// the file path.
        /// </summary>
        ImageSource _imageSource;
        /// <summary>
        /// Stays null until Setup first runs, then holds CrossMedia.Current.
        /// </summary>
        IMedia _mediaPicker;
        /// <summary>
        /// Image data kept between picking and uploading. A null value means no photo, and on a
        /// successful submit that skips the upload and re-enables the button at once.
        /// </summary>
        Stream stream;

        public Tenant_UpdateServiceRequest(ReqList list)
        {
            InitializeComponent();
            // Captured by all three handlers. Submit replaces it with the server response, and Try
            // again reads EntityId from whatever response Submit stored last.
            SubmitResponse info = new SubmitResponse();
            AppAPIHandler appAPI = new AppAPIHandler();
            btn_Submit.Clicked += async (e, s) =>
            {
                // The text works as a mode flag. It becomes "Done" before sending and goes back to
                // "Submit" only on failure, so after a successful update the next click pops the
                // page.
                if (btn_Submit.Text == "Submit")
                {
                    if (!string.IsNullOrEmpty(txt_desc.Text) && !string.IsNullOrEmpty(txt_title.Text))
                    {
                        try
                        {
                            // Controls are locked before the request so a second tap cannot send a
                            // duplicate update. Each failure path below unlocks them again.
                            btn_Submit.Text = "Done";
                            btn_Submit.IsEnabled = false;
                            txt_desc.IsEnabled = false;
                            txt_title.IsEnabled = false;

                            //Create service request update entity
                            CRM_Entities MainEntity = new CRM_Entities();
                            CRMReference contactRef = new CRMReference();
                            CRMReference FloorRef = new CRMReference();
                            CRMReference serviceReqRef = new CRMReference();
                            // Links the new update to the parent service request. Guid.Parse
                            // throws when list.ID is not a GUID, and the catch below then unlocks
                            // the fields and restores "Submit".
                            serviceReqRef.id = Guid.Parse(list.ID);
                            serviceReqRef.RelatedEntityName = "ixnonex_building_service_request";

                            contactRef.id = BaseAPIs._UserID;
                            contactRef.RelatedEntityName = "contact";

                            MainEntity.EntityLogicalName = "ixnonex_update_building_service_request";
                            MainEntity.createdby = BaseAPIs._UserID;
                            MainEntity.UserType = "contact";
                            // The update carries four fields: a Guid reference to the parent
                            // request, the title and description as strings, and the local time of
                            // submission.
                            MainEntity.fields = new System.Collections.Generic.Dictionary<string, CRMField>
                            {
                                { "ixnonex_building_service_request",new CRMField(null,"Guid",serviceReqRef)},
                                { "ixnonex_name",new CRMField(txt_title.Text,"String",null)},
                                { "ixnonex_description",new CRMField(txt_desc.Text,"String",null)},
                                {"ixnonex_datetimeofupdate",new CRMField(DateTime.Now,"DateTime",null) }
                            };
                            loader.IsVisible = true;
                            info = await appAPI.NewServiceReq(this, MainEntity);
                            // A StatusCode of 0 is treated as success. Any other value shows an error,
                            // unlocks the fields and restores "Submit", so the tenant can edit and resend.
                            if (info.StatusCode != 0)
                            {
                                await DisplayAlert("Error", "Try again", "OK");
                                txt_desc.IsEnabled = true;
                                txt_title.IsEnabled = true;
                                btn_Submit.Text = "Submit";
                                btn_Submit.IsEnabled = true;
                            }
                            else
                            {
                                // After success the button shows "Done" but stays disabled until
                                // the upload succeeds or no photo was picked. A failed upload
                                // keeps it disabled until Try again succeeds or the image button
                                // is pressed.
                                txt_desc.IsEnabled = false;
                                txt_title.IsEnabled = false;
                                DependencyService.Get<IToast>().Msg("Service request updated");
                                stack_img.IsVisible = true;
                                if (stream != null)
                                {
                                    await UploadImage(info.EntityId, "ixnonex_update_building_service_request", "*AfterTaskImage*");
                                }
                                else
                                {
                                    btn_Submit.IsEnabled = true;
                                }
                            }
                            loader.IsVisible = false;
                        }
                        catch (Exception)
                        {
                            loader.IsVisible = false;
                            txt_desc.IsEnabled = true;
                            txt_title.IsEnabled = true;
                            btn_Submit.Text = "Submit";
                            btn_Submit.IsEnabled = true;
                        }


                    }
                    else
                    {
                        DependencyService.Get<IToast>().Msg("Please enter title and discription");
                    }
                }
                else
                {
                    await Navigation.PopAsync();
                }
            };
            // Submit is enabled as soon as this is tapped, before any choice is made, so a tenant
            // stuck after a failed upload can still reach "Done".
            btn_img.Clicked += async (e, s) =>
            {
                btn_Submit.IsEnabled = true;
                // The sheet returns the label of the tapped button. Cancel, or any other result,
                // matches no action case and does nothing.
                string action = await DisplayActionSheet(null, "Cancel", null, "Photo Library", "Take Photo");
                switch (action)
                {
                    case "Photo Library":
                        await SelectPicture();
                        break;
                    case "Take Photo":
                        await TakePicture();
                        break;
                    case "Cancel":
                        break;
                }
            };
            btn_tryAgain.Clicked += async (e, s) =>
            {
                // Re-sends the stream already held, with the EntityId from the last submit, and
                // uses the same entity name and note text as the first attempt.
                await UploadImage(info.EntityId, "ixnonex_update_building_service_request", "*AfterTaskImage*");
            };
        }

        /// <summary>
        /// Copies the held image into a byte array, posts it as a multipart attachment to the
        /// CreateNote endpoint under BaseURL, and puts the note details in the query string.
        /// Success hides Try again and re-enables Submit. A non-success status or any exception
        /// shows an alert and reveals Try again. If stream is null, CopyTo throws and the catch
        /// handles it.
        /// </summary>
        private async Task UploadImage(string entityId, string EntityName, string NoteText)
        {
            try
            {
                lbl_upload.IsVisible = true;
                MemoryStream ms = new MemoryStream();
                // Rewinding lets a retry send the whole image again. A stream that cannot seek is
                // copied from its current position.
                if (stream.CanSeek)
                    stream.Position = 0;
                stream.CopyTo(ms);
                var fileBytes = ms.ToArray();
                MultipartFormDataContent form = new MultipartFormDataContent();
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(BaseAPIs.BaseURL);
                ByteArrayContent fileData = new ByteArrayContent(fileBytes);
                // The name ends in a timestamp, and hh is a 12-hour field, so 15:05:09.042
                // contributes 030509042, the same as 03:05:09.042.
                fileData.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "PropertyServiceReqUpdate" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".png"
                };
                form.Add(fileData);
                loader.IsVisible = true;
                // DateTime.Now is read a second time here, so this filename's timestamp can differ
                // by a few milliseconds from the one in the attachment header.
                var req = $"CreateNote?subject=PropertyServiceReqUpdateImage&entityId={entityId}&filename=PropertyServiceReq" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + $".png&EntityName={EntityName}&mimetype=image/png&notetext={NoteText}";
                var result = await client.PostAsync(req, form);
                loader.IsVisible = false;
                lbl_upload.IsVisible = false;
                // Only 2xx responses count as success. Any other status leaves the stream in place
                // for Try again.
                if (result.IsSuccessStatusCode)
                {
                    DependencyService.Get<IToast>().Msg("Image Uploaded Successfully");
                    btn_tryAgain.IsVisible = false;
                    btn_Submit.IsEnabled = true;
                }
                else
                {
                    await DisplayAlert("Error", "Try again", "OK");
                    btn_tryAgain.IsVisible = true;
                    lbl_upload.IsVisible = false;
                }
            }
            catch (Exception e)
            {
                // Covers network failures, a bad BaseURL, and a missing stream. Each of them
                // offers Try again.
                await DisplayAlert("Error", "Something went wrong", "OK");
                btn_tryAgain.IsVisible = true;
                lbl_upload.IsVisible = false;
            }
        }



        /// <summary>
        /// The only reason for this method is to create the media picker once. Callers await it
        /// before they read _mediaPicker.
        /// </summary>
        async Task Setup()
        {
            // This early return makes later calls cost nothing, so each picker can call Setup
            // unconditionally.
            if (_mediaPicker != null)
            {
                return;
            }

            await CrossMedia.Current.Initialize();
            _mediaPicker = CrossMedia.Current;
        }

        //Taking picture using camera
        private async Task TakePicture()
        {

            try
            {
                await Setup();
                // The source is cleared first so that a capture which fails leaves no stale source
                // behind.
                _imageSource = null;

                // Checks the status, shows a rationale if the platform asks for one, then requests
                // the permission. Any final status other than Granted ends the method silently.
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (cameraStatus != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await DisplayAlert("Need Camera", "Access camera", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    // If the result map has no camera entry, the earlier non-granted status stands
                    // and no photo is taken.
                    if (results.ContainsKey(Permission.Camera))
                        cameraStatus = results[Permission.Camera];
                }
                if (cameraStatus == PermissionStatus.Granted)
                {
                    // Setup has already initialized the plugin; this second call is harmless.
                    await CrossMedia.Current.Initialize();
                    // The photo is also saved to the device album, uses the rear camera, and is
                    // compressed at quality 92.
                    var file = await _mediaPicker.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Civic", SaveToAlbum = true, DefaultCamera = CameraDevice.Rear, CompressionQuality = 92 });
                    // FromStream returns an object even when file is null. If the capture is
                    // cancelled, file.Path throws, the empty catch swallows it, and stream keeps
                    // any earlier photo.
                    _imageSource = ImageSource.FromStream(() => file.GetStream());
                    if (_imageSource != null)
                    {
                        img_Pick.Source = ImageSource.FromFile(file.Path);
                        // A separate stream is opened for upload before the file is disposed. The
                        // preview reads the photo's file on disk, which outlives the disposed MediaFile.
                        stream = file.GetStream();
                        file.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Works like TakePicture, but checks the storage permission and picks from the library
        /// instead of using the camera.
        /// </summary>
        private async Task SelectPicture()
        {

            try
            {
                await Setup();
                _imageSource = null;

                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (storageStatus != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert("Need location", "Access Storage", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                        storageStatus = results[Permission.Storage];
                }
                if (storageStatus == PermissionStatus.Granted)
                {

                    // A cancelled pick returns null. The file.Path read below then throws into the
                    // empty catch, and the previous stream stays in place.
                    var file = await _mediaPicker.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                    {
                        CompressionQuality = 92
                    });
                    _imageSource = ImageSource.FromStream(() => file.GetStream());
                    if (_imageSource != null)
                    {
                        img_Pick.Source = ImageSource.FromFile(file.Path);
                        // This replaces the stream from any earlier pick, so only the most recent
                        // image is uploaded.
                        stream = file.GetStream();
                        file.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
