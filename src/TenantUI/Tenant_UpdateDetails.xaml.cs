/*
 * Shows a tenant update request by binding the given payload to the page, then fetching that
 * request's images. Each image comes back as base64 text in its filename field, is decoded to
 * bytes, and is added to a grid; tapping one opens it in a popup viewer.
 */
using System;
using System.Collections.Generic;
using Civic.CivicAPIs;
using Civic.CivicUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.TenantUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tenant_UpdateDetails : ContentPage
    {
        public Tenant_UpdateDetails(Payload data)
        {
            InitializeComponent();
            BindingContext = data;
            // This call is not awaited, so the page appears first and the images fill in when the
            // fetch completes.
            GetUploadedImgData(data.UpdateRequestID);
        }
        AppAPIHandler appAPI = new AppAPIHandler();
        private async void GetUploadedImgData(string id)
        {
            List<PictureData> pictures = new List<PictureData>();
            AnimationLoader.IsVisible = true;
            NodeImageList img = await appAPI.GetUpdateNode(this, id);
            AnimationLoader.IsVisible = false;
            if(img.payload != null)
                {
                // Images are named by position: "0", "1", "2", and so on.
                int count = 0;
                foreach (ImgPayload item in img.payload)
                {
                    // FromBase64String throws FormatException if the text is not valid base64.
                    Byte[] imgBytes = System.Convert.FromBase64String(item.filename);
                    pictures.Add(new PictureData
                    {
                        Name = (count++).ToString(),
                        ImageBytes = imgBytes
                    });
                }
                // If the payload is null, no items source is set here.
                imglist.FlowItemsSource = pictures;

            }
        }
        private async void UpdateImage_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            PictureData imageTapped = (PictureData)e.Item;
            await PopupNavigation.Instance.PushAsync(new ImageViewer(imageTapped));

        }
    }
}
