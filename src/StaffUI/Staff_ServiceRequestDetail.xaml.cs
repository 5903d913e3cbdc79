/*
 * Page whose submit button pushes a contractor selection page onto the current navigation stack.
 */
using System;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Staff_ServiceRequestDetail : ContentPage
	{
		public Staff_ServiceRequestDetail ()
		{
			InitializeComponent ();

			
			// The handler is attached after InitializeComponent because btn_Submit is only
			// assigned when the XAML loads.
			btn_Submit.Clicked += async (e, s) =>
			{
			

				await Navigation.PushAsync(new Staff_SelectContractor());
			};
		}
	}
}
