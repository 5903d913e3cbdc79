/*
 * Lets a tenant attach one photo to a record named by a guid and entity name, then posts it with a
 * note to the CreateNote endpoint. The pick button offers the photo library or the camera.
 * SelectPicture and TakePicture each await Setup for the shared media picker, check or request a
 * permission, and on success keep the photo's stream in the stream field and show a preview. The
 * submit handler later rewinds that stream, buffers it into a byte array and sends it as a
 * multipart attachment. After a successful upload both the pick and submit buttons are hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.CivicAPIs;
using Newtonsoft.Json;
using System.Linq;

namespace Civic.TenantUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tenant_UploadImage : ContentPage
    {
        /// <summary>
        /// Set from each picked file, but the preview is bound through ImageSource.FromFile and
        /// never through this field.
        /// </summary>
        ImageSource _imageSource;
        /// <summary>
        /// Cached by Setup; null until the first pick or capture.
        /// </summary>
        IMedia _mediaPicker;
        /// <summary>
        /// Holds the photo from the latest successful pick or capture and is read by the submit
        /// handler. A new photo replaces it, while a cancelled pick leaves it unchanged.
        /// </summary>
        Stream stream;
        /// <summary>
        /// guid and EntityName go into the CreateNote query to name the target record; NoteText is
        /// sent as the notetext query value.
        /// </summary>
        public Tenant_UploadImage(string guid, string EntityName, string NoteText)
        {
            InitializeComponent();

            btn_back.Clicked +=async delegate (object e, EventArgs s) {
                await Navigation.PopAsync();

            };

            //Submit Button
            btn_Submit.Clicked += async delegate (object e, EventArgs s) {
                try
                {

                    // Disabled for the whole request so a second tap cannot post the same image
                    // again; the failure paths below re-enable it.
                    btn_Submit.IsEnabled = false;
                    MemoryStream streamMemory = new MemoryStream();
                    // CopyTo leaves the source at its end, so rewinding lets a retry after a
                    // failed submit copy the whole image again.
                    if (stream.CanSeek)
                        stream.Position = 0;
                    stream.CopyTo(streamMemory);
                    byte[] data = streamMemory.ToArray();
                    MultipartFormDataContent content = new MultipartFormDataContent();
                    HttpClient clients = new HttpClient();
                    clients.BaseAddress = new Uri(BaseAPIs.BaseURL);
                    var fileContent = new ByteArrayContent(data);
                    // The part is an attachment named from local time: day, month, year, 12-hour
                    // hour, minutes, seconds and milliseconds, followed by .png.
                    fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = "Image" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".png",
                    };
                    
                    content.Add(fileContent);
                    loader.IsVisible = true;
                    // The server takes the metadata from the query string: subject, entity id,
                    // file name, entity name, mime type and note text. NoteText goes through
                    // Uri.EscapeDataString, and a null note is sent as an empty value.
                    string ImageUploadAPI = "CreateNote?subject=PropertyServiceReqImage&entityId=" + guid + "&filename=Image" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".png&EntityName=" + EntityName + "&mimetype=image/png&notetext=" + Uri.EscapeDataString(NoteText ?? "");
                    var response = await clients.PostAsync(ImageUploadAPI, content);
                    loader.IsVisible = false;
                 
                    // On success the pick and submit buttons are hidden, so the page allows one
                    // upload and the user leaves with the back button.
                    if (response.IsSuccessStatusCode)
                    {

                        btn_Submit.IsVisible = false;
                        btn_PickImg.IsVisible = false;
                        await DisplayAlert("Message", "Image Uploaded Successfully", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Error", "Try again", "OK");
                        btn_Submit.IsEnabled = true;
                    }
                }
                catch(Exception ex)
                {
                    // Any exception, including a network error, hides the loader and re-enables
                    // submit, so the user can retry with the same stream.
                    loader.IsVisible = false;
                    await DisplayAlert("Error", "Something went wrong", "OK");
                    btn_Submit.IsEnabled = true;
                }
            };


            btn_PickImg.Clicked += async delegate (object sender, EventArgs e)
            {
                // Submit is re-enabled as soon as the picker opens, even if the user then cancels.
                btn_Submit.IsEnabled = true;
                // The result is compared literally with the button labels. Cancel or a dismissed
                // sheet matches neither branch, so nothing happens.
                string s = await DisplayActionSheet(null, "Cancel", null, "Photo Library", "Take Photo");

                if (s == "Photo Library")
                {
                    await SelectPicture();
                }
                else if (s == "Take Photo")
                {
                    await TakePicture();
                }
            };

        }

        /// <summary>
        /// Creates the media picker once; callers await it before TakePhotoAsync or PickPhotoAsync
        /// reads _mediaPicker.
        /// </summary>
        async Task Setup()
        {
            if (_mediaPicker != null)
                return;

            await CrossMedia.Current.Initialize();

            _mediaPicker = CrossMedia.Current;
        }

        async Task TakePicture()
        {
            await Setup();
            // The preview stays hidden while permission and capture run; the branches below show
            // it again when a photo exists.
            _imageSource = null;
            img_Pick.IsVisible = false;

            try
            {
                var cameraPermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (cameraPermission != PermissionStatus.Granted && cameraPermission != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await DisplayAlert("Need Camera", "Access camera", "OK");
                    }

                    // If the result has no camera entry, the earlier status remains and no capture
                    // happens.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                    if (results.ContainsKey(Permission.Camera))
                    {
                        cameraPermission = results[Permission.Camera];
                    }
                }

                if (cameraPermission == PermissionStatus.Granted)
                {
                    await CrossMedia.Current.Initialize();

                    var file = await _mediaPicker.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                    {
                        Directory = "Civic",
                        SaveToAlbum = true,
                        DefaultCamera = CameraDevice.Rear,
                        CompressionQuality = 92,
                    });

                    // The preview reads the photo's file on disk, which outlives the MediaFile
                    // disposed below; a cancelled capture (no file) keeps the earlier picture.
                    _imageSource = ImageSource.FromStream(() => file.GetStream());
                    // After a cancelled capture, the preview is shown again only when an earlier
                    // pick left a stream.
                    if (file != null)
                    {
                        img_Pick.Source = ImageSource.FromFile(file.Path);
                        // The stream is taken before Dispose because submit reads it later; the
                        // preview uses the file path instead.
                        stream = file.GetStream();
                        file.Dispose();
                        img_Pick.IsVisible = true;
                        stackImage.IsVisible = true;
                    }
                    else
                        img_Pick.IsVisible = stream != null;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Works like TakePicture but asks for Storage permission and opens the gallery. Exceptions
        /// are swallowed, so a failure leaves the preview hidden and stream unchanged.
        /// </summary>
        async Task SelectPicture()
        {
            await Setup();
            _imageSource = null;
            img_Pick.IsVisible = false;

            try
            {
                var readImagePermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (readImagePermission != PermissionStatus.Granted && readImagePermission != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert("Need location", "Access Storage", "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                    if (results.ContainsKey(Permission.Storage))
                    {
                        readImagePermission = results[Permission.Storage];
                    }

                }

                if (readImagePermission == PermissionStatus.Granted)
                {
                    // If the user cancels the picker, file is null: stream, the preview and the
                    // visible buttons keep their earlier state.
                    var file = await _mediaPicker.PickPhotoAsync(new PickMediaOptions
                    {
                        CompressionQuality = 92,
                    });
                    _imageSource = ImageSource.FromStream(() => file.GetStream());
                    if (file != null)
                    {
                        img_Pick.Source = ImageSource.FromFile(file.Path);
                        stream = file.GetStream();
                        file.Dispose();
                        img_Pick.IsVisible = true;
                        stackImage.IsVisible = true;
                    }
                    else
                        img_Pick.IsVisible = stream != null;

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only calls the base, so nothing is reloaded when the page appears again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
