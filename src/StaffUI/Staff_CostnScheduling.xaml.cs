/*
 * Builds a staff page whose save button, when tapped, pushes a new contractor selection page onto
 * the navigation stack.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_CostnScheduling : ContentPage
    {
        public Staff_CostnScheduling()
        {
            InitializeComponent();
            
            

            // Must follow InitializeComponent, which assigns this XAML-named button.
            btn_SaveSelectCont.Clicked += async (e, s) =>
            {
                await Navigation.PushAsync(new Staff_SelectContractor());
            };
        }
    }
}
