/*
 * Xamarin.Forms page whose content comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.CivicUI 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewBuildingServiceRequest : ContentPage
	{
		public NewBuildingServiceRequest ()
		{
			// Creates the XAML-declared controls before the page is used.
			InitializeComponent ();
		}
	}  
}
