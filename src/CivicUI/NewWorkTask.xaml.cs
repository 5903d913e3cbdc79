/*
 * Xamarin.Forms page whose constructor only builds its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.CivicUI 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewWorkTask : ContentPage
	{
		public NewWorkTask ()
		{
			InitializeComponent ();
		}
	}  
}
