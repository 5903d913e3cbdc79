/*
 * Contractor details page whose Save and Exit button pops this page off the navigation stack,
 * returning to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_ContractorDetails : ContentPage
    {
        public Staff_ContractorDetails()
        {
            InitializeComponent();

            btn_SaveExit.Clicked += async (e, s) =>
             {
                 // For back button behaviour
                 await Navigation.PopAsync();
             };
        }
    }
}
