/*
 * Shows one picture's bytes scaled to fit on a black background as a popup, and removes the top
 * popup from the shared popup stack when the image is tapped.
 */
using System.IO;
using Civic.CivicAPIs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Civic.CivicUI
{
    /// <summary>
    /// Popup that shows one picture full size; a tap closes it.
    /// </summary>
    public class ImageViewer : PopupPage
    {
        public ImageViewer(PictureData picture)
        {
            var image = new Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromStream(() => new MemoryStream(picture.ImageBytes)) };
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) => await PopupNavigation.Instance.PopAsync();
            // The recognizer sits on the image only, so a tap on the black padding leaves the
            // popup open.
            image.GestureRecognizers.Add(tap);
            Title = picture.Name;
            Content = new StackLayout { Padding = 20, BackgroundColor = Color.Black, Children = { image } };
        }
    }
}
