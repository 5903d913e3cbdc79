/*
 * Lets staff attach one photo, taken with the camera or picked from the gallery, to an entity and
 * post it to the API's CreateNote endpoint. The two picking methods ask for the needed permission,
 * show a preview and store the image stream in a shared field. The submit handler then reads that
 * field, so an image must be picked before submitting. After a successful upload the page hides
 * its submit and pick buttons, and failed uploads re-enable submit for a retry.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Civic.CivicAPIs;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_UploadImage : ContentPage
    {
        /// <summary>
        /// Set to a stream-backed source when an image is picked and cleared at the start of each
        /// pick; the preview itself is loaded from the file path instead.
        /// </summary>
        private ImageSource _imageSource;
        private IMedia _mediaPicker;
        /// <summary>
        /// Image data kept between a pick and the upload; it is replaced on each successful pick
        /// and stays null until one succeeds.
        /// </summary>
        System.IO.Stream stream;

        /// <summary>
        /// The three arguments are captured by the submit handler and sent as query parameters, so
        /// they are fixed for the life of the page.
        /// </summary>
        public Staff_UploadImage(string entityId, string EntityName, string NoteText)
        {
            InitializeComponent();


            #region  Back Button Function
            btn_back.Clicked += async (e, s) =>
            {
                await Navigation.PopAsync();
            };
            #endregion
            #region  Submit Button Function
            btn_Submit.Clicked += async (e, s) =>
            {
                try
                {
                    // Disabled before any await so a second tap can't start a parallel upload;
                    // each failure path turns it back on.
                    btn_Submit.IsEnabled = false;
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    // Rewinding lets a retry after a failed upload send the whole image again
                    // rather than nothing. If no image was picked, stream is null and this throws,
                    // so the catch below shows the generic error.
                    stream.Position = 0;
                    stream.CopyTo(ms);

                    byte[] imagebyteArr = ms.ToArray();

                    MultipartFormDataContent multiContent = new MultipartFormDataContent();
                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(BaseAPIs.BaseURL);
                    ByteArrayContent byteArrayContent = new ByteArrayContent(imagebyteArr);
                    // The body part carries only a file name built from the local time, for
                    // example "Asset" plus "05032024023015123" plus ".png" for 2:30:15.123 PM,
                    // because "hh" is the 12-hour clock.
                    byteArrayContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = "Asset" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".png",

                    };
                    multiContent.Add(byteArrayContent);

                    loader.IsVisible = true;

                    // Each caller value is escaped, with null sent as empty; an entityId of "a b"
                    // goes out as "a%20b". The mimetype is always image/png, whatever format the
                    // picked file is in.
                    string getURI = @"CreateNote?subject=PropertyServiceReqUpdateImage&entityId=" + Uri.EscapeDataString(entityId ?? string.Empty) + "&filename=Image" + DateTime.Now.ToString("ddMMyyyyhhmmssfff") + ".png&EntityName=" + Uri.EscapeDataString(EntityName ?? string.Empty) + "&mimetype=image/png&notetext=" + Uri.EscapeDataString(NoteText ?? string.Empty);
                    var response = await client.PostAsync(getURI, multiContent);
                    loader.IsVisible = false;
                    // Only the status code is checked; the response body is not read.
                    if (response.IsSuccessStatusCode)
                    {
                        // Hiding both buttons stops the same image being attached again from this
                        // page.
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
                catch (Exception ex)
                {
                    loader.IsVisible = false;
                    await DisplayAlert("Error", "Something went wrong", "OK");
                    btn_Submit.IsEnabled = true;
                }


            };
            #endregion
            #region Attachment pick
            btn_PickImg.Clicked += async (object sender, EventArgs e) =>
            {
                // Submit is re-enabled as soon as the pick button is tapped, even if the user then
                // cancels.
                btn_Submit.IsEnabled = true;

                // The sheet returns the text of the tapped button, so Cancel or dismissing the
                // sheet matches neither branch and changes nothing.
                var action = await DisplayActionSheet(null, "Cancel", null, "Photo Library", "Take Photo");
                if (action == "Photo Library")
                {
                    // Code to display photo library
                    await SelectPicture();
                }
                else if (action == "Take Photo")
                {
                    // code to display camera functionality
                    await TakePicture();
                }
            };

            #endregion

        }


        /// <summary>
        /// Sets up the media plugin once and then returns early on later calls. Callers don't await
        /// it because it is async void.
        /// </summary>
        async void Setup()
        {


            if (_mediaPicker != null)
                return;
            await CrossMedia.Current.Initialize();
            _mediaPicker = CrossMedia.Current;
        }
        /// <summary>
        /// Keeps the current camera permission if it is already granted, and otherwise asks for it
        /// once. The photo is taken only if the final status is Granted.
        /// </summary>
        async Task TakePicture()
        {
            Setup();
            _imageSource = null; img_Pick.IsVisible = false;
            try
            {

                //Camera permission
                var cameraPermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                // Left empty on purpose: with permission already granted, the request below is
                // skipped.
                if (cameraPermission == PermissionStatus.Granted)
                {

                }
                else
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await DisplayAlert("Need Camera", "Access camera", "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Camera))
                        cameraPermission = results[Permission.Camera];
                }


                if (cameraPermission == PermissionStatus.Granted)
                {
                    // Initializes the plugin again here, awaited this time, before the shared
                    // picker is used.
                    await CrossMedia.Current.Initialize();
                    var file = await _mediaPicker.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "Civic",
                        SaveToAlbum = true,
                        DefaultCamera = CameraDevice.Rear,
                        CompressionQuality = 92,
                    });
                    // The preview reads the photo's file on disk, which outlives the disposed
                    // MediaFile, separate from the stream kept for upload.
                    _imageSource = ImageSource.FromStream(() => { return file.GetStream(); });
                    if (_imageSource != null)
                    {
                        img_Pick.Source =
                     ImageSource.FromFile(file.Path);
                        // The upload stream is opened before the MediaFile is disposed.
                        stream = file.GetStream();

                        file.Dispose();
                        img_Pick.IsVisible = true; stackImage.IsVisible = true;

                    }


                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed, so a failed capture just leaves the preview hidden and the
                // previous stream unchanged.
                ex.ToString();
            }
        }

        /// <summary>
        /// Follows the same permission flow as TakePicture, but uses the Storage permission and the
        /// gallery picker.
        /// </summary>
        async Task SelectPicture()
        {
            Setup();
            _imageSource = null; img_Pick.IsVisible = false;
            try
            {

                //Photo Gallery Permissions
                var storagePermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (storagePermission == PermissionStatus.Granted)
                {

                }
                else
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert("Need location", "Access Storage", "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Storage))
                        storagePermission = results[Permission.Storage];
                }

                if (storagePermission == PermissionStatus.Granted)
                {
                    var photo = await _mediaPicker.PickPhotoAsync(new PickMediaOptions
                    { CompressionQuality = 92 });
                    // If the picker returns no photo, the exception surfaces on photo.Path below
                    // and the empty catch swallows it.
                    _imageSource = ImageSource.FromStream(() => { return photo.GetStream(); });
                    if (_imageSource != null)
                    {
                        img_Pick.Source =
                    ImageSource.FromFile(photo.Path);
                        stream = photo.GetStream();
                        // As in TakePicture, the preview uses the file path and the upload uses
                        // the stream opened just before disposal.
                        photo.Dispose();
                        img_Pick.IsVisible = true;
                        stackImage.IsVisible = true;

                    }
                }
            }
            catch (Exception ex)
            {

            }

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
