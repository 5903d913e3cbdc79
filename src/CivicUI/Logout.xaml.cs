/*
 * On construction, clears stored table data, then shows the login page modally.
 */
using Civic.AppDatabase;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.CivicUI
{
    public class Logout : ContentPage
    {
        public Logout()
        {
            App.Database.DeleteTableData();
            Navigation.PushModalAsync(new Login());
        }
    }
}
