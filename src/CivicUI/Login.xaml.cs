/*
 * Sign-in page that sends the typed user name and password, each Base64-encoded from UTF-8, to
 * AppAPIHandler.UserLogin and routes by the reply. A disabled account goes to ResetFTP. A reply
 * with a user name stores the session in BaseAPIs statics and a tbl_Settings row, then replaces
 * the main page with CivicMasterPage. The picker entries added in the constructor must exist
 * before SuccessLoginCall sets SelectedIndex.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Civic.AppDatabase;
using Civic.CivicAPIs;
using Civic.ForgotPwd;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.CivicUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
            // Entry order matters: SuccessLoginCall maps Tenant to 0, Contractor to 1 and anything
            // else to 2, and that index is passed to CivicMasterPage and saved as PickerValue.
            pkr.Items.Add("Tenant");
            pkr.Items.Add("Contractor");
            pkr.Items.Add("Staff");
            btn_login.Clicked += async (e, s) =>
            {
                await GoForLogin();
            };
            btn_ForgotPwd.Clicked += (e, s) =>
            {
                Application.Current.MainPage = new NavigationPage(new ResetPassword()) { BarBackgroundColor = Color.FromHex("#1775d1") };
            };
        }
        async Task GoForLogin()
        {
            try
            {
                // An empty name or password does nothing, with no alert shown.
                if (!string.IsNullOrEmpty(txt_UName.Text) && !string.IsNullOrEmpty(txt_pwd.Text))
                {
                    // Disabled while the call runs so a second tap cannot start another login; it
                    // is re-enabled only on the failure paths.
                    btn_login.IsEnabled = false;
                    string user_name = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txt_UName.Text));
                    string pwd = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txt_pwd.Text));
                    AppAPIHandler appAPIHandler = new AppAPIHandler();
                    loader.IsVisible = true;
                    LoginData login = await appAPIHandler.UserLogin(this, user_name, pwd);
                    loader.IsVisible = false;
                    // A null reply throws here and ends in the catch block's alert.
                    if (login.IsDisabled == true)
                    {
                        // Passes the typed name, not its Base64 form.
                        Application.Current.MainPage = new NavigationPage(new ResetFTP(txt_UName.Text)) { BarBackgroundColor = Color.FromHex("#1775d1") };
                    }
                    else if (!string.IsNullOrEmpty(login.UserName))
                    {
                        SuccessLoginCall(login);
                    }
                    else
                    {
                        // Neither disabled nor named: only the button is restored, with no message
                        // from this page.
                        btn_login.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception may arrive while the loader is showing and the button is disabled,
                // so both are reset.
                loader.IsVisible = false;
                btn_login.IsEnabled = true;
                await DisplayAlert("Someting went wrong", "Please try again", "OK");
            }
        }
        public void SuccessLoginCall(LoginData login)
        {
            BaseAPIs._UserID = login.UserId;
            BaseAPIs._UserName = login.UserName;
            BaseAPIs.secret = login.Token;
            BaseAPIs._UserType = login.UserType;
            // Contains matches substrings, so any type string holding "Tenant" maps to 0;
            // unmatched types, Staff included, map to 2.
            if (login.UserType.Contains("Tenant"))
            {
                pkr.SelectedIndex = 0;
            }
            else if (login.UserType.Contains("Contractor"))
            {
                pkr.SelectedIndex = 1;
            }
            else
            {
                pkr.SelectedIndex = 2;
            }
            LoginSuccess(login);
            // After the branches above the index is always 0 to 2, so this check passes.
            if (pkr.SelectedIndex >= 0)
                Application.Current.MainPage = new CivicMasterPage(pkr.SelectedIndex);
        }
        /// <summary>
        /// Runs before the main page is replaced, saving the token and chosen picker index through
        /// App.Database.
        /// </summary>
        void LoginSuccess(LoginData login)
        {
            tbl_Settings tbl_Settings = new tbl_Settings();
            tbl_Settings.USER_ID = login.UserId;
            tbl_Settings.USER_NAME = login.UserName;
            tbl_Settings.UserType = login.UserType;
            tbl_Settings.Token = login.Token;
            tbl_Settings.PickerValue = pkr.SelectedIndex;
            App.Database.SaveItem(tbl_Settings);
        }

        /// <summary>
        /// The Return key in the password field starts the same login as the button.
        /// </summary>
        private async void Txt_pwd_Completed(object sender, EventArgs e)
        {
            await GoForLogin();
        }

        private void Txt_UName_Completed(object sender, EventArgs e)
        {
            // The Return key in the name field moves to the password field.
            txt_pwd.Focus();
        }
    }
}
