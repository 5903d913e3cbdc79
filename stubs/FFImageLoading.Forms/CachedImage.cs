// Stand-in for the Xamarin.FFImageLoading.Forms package (not served here): only the members Civic calls.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    // An ordinary Image (bindable Source and Aspect come from it) plus the flag Civic sets.
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }
    }
}
