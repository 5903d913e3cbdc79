/*
 * When the request-quotes button is clicked, the page pops the navigation stack back to its root
 * page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_SelectContractor : ContentPage
    {
        public Staff_SelectContractor()
        {
            InitializeComponent();

            btn_ReqQuotes.Clicked += async (s, e) =>
            {
                await Navigation.PopToRootAsync();
            };
        }
    }
}
