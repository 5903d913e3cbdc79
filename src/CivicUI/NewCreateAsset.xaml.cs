/*
 * Xamarin.Forms page with no logic beyond loading its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.CivicUI 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewCreateAsset : ContentPage
	{
		public NewCreateAsset ()
		{
			InitializeComponent ();
		}
	}  
}
