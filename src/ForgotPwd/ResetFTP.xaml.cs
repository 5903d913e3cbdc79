/*
 * Shows a page where the user sets a new password for the user ID passed to the constructor. A tap
 * on the button checks that both password entries are filled and equal, then Base64-encodes the
 * user ID and the password as UTF-8 and sends them through AppAPIHandler.ResetFTPURL. A result
 * with a non-empty UserName goes to Login.SuccessLoginCall; otherwise an alert asks the user to
 * retry. The loader is shown only while the request is awaited.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.CivicUI;
using Civic.CivicAPIs;
using Civic.AppInterface;

namespace Civic.ForgotPwd
{
    public class ResetFTP : ContentPage
    {
        public ResetFTP(string _UserID)
        {
            Title = "Reset Password";

            // Starts hidden with IsRunning already true, so making it visible is enough to show
            // the spinner during the request.
            ActivityIndicator loader = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Red,
                IsRunning = true,
                IsVisible = false
            };

            var lblNewPassword = new Label
            {
                Text = "Please Enter New Password",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            var txt_Password = new Entry
            {
                Placeholder = "Enter New Password",
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var txt_ConfirmPassword = new Entry
            {
                Placeholder = "Confirm Password",
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var btnResetPassword = new Button { Text = "Reset Password", HorizontalOptions = LayoutOptions.FillAndExpand };
            // Only these four views make up the page.
            var stkNewPassword = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Children = { txt_Password, txt_ConfirmPassword, btnResetPassword, loader }
            };
            Content = stkNewPassword;

            // Created once per page and captured by the click handler, so every tap reuses this
            // instance.
            AppAPIHandler API = new AppAPIHandler();

            btnResetPassword.Clicked += async (object e, EventArgs s) =>
            {
                try
                {
                    // An empty field and a mismatch both end in the same "Password not match."
                    // toast.
                    if (!string.IsNullOrEmpty(txt_Password.Text) && !string.IsNullOrEmpty(txt_ConfirmPassword.Text))
                    {
                        if (txt_ConfirmPassword.Text == txt_Password.Text)
                        {
                            // Example: a user ID of "ab" gives the bytes 0x61 0x62, which encode
                            // to "YWI=".
                            string encodedUserID = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_UserID));
                            string encodedtext = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txt_Password.Text));
                            loader.IsVisible = true;
                            LoginData objResult = await API.ResetFTPURL(this, encodedUserID, encodedtext);
                            // Hidden again only on the normal path; if the await throws, the catch
                            // block hides it.
                            loader.IsVisible = false;
                            if (!string.IsNullOrEmpty(objResult.UserName))
                            {
                                Login login = new Login();
                                login.SuccessLoginCall(objResult);
                            }
                            else
                            {
                                await DisplayAlert("Error", "Please try again.", "OK");
                            }
                        }
                        else
                        {
                            DependencyService.Get<IToast>().Msg("Password not match.");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IToast>().Msg("Password not match.");
                    }
                }
                catch (Exception)
                {
                    // The alert is awaited first, so the spinner stays visible until the user
                    // dismisses it.
                    await DisplayAlert("Error", "Something went wrong. Please Try again.", "OK");
                    loader.IsVisible = false;
                }
            };
        }
    }
}
