/*
 * XAML-backed content page for the About entry, built from its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.CivicUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();
        }
    }
}
