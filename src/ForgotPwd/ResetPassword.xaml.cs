/*
 * Runs a three-step password recovery on one page by swapping Content among three stacks: email
 * entry, one-time-password entry, then new password. Each step Base64-encodes its inputs as UTF-8,
 * shows its own loader while awaiting an AppAPIHandler call, and moves forward only when the
 * result has StatusCode 0 and payload true. The email entry is state shared by the steps: the OTP
 * and reset steps read txtMailID.Text again, so the steps must run in order. A final result with a
 * non-empty UserName is handed to Login.SuccessLoginCall.
 */
using Civic.AppInterface;
using Civic.CivicAPIs;
using Civic.CivicUI;
using System;
using Xamarin.Forms;

namespace Civic.ForgotPwd
{
    public class ResetPassword : ContentPage
    {
        /// <summary>
        /// Initialized before the constructor body runs, so all three click handlers share this one
        /// instance.
        /// </summary>
        AppAPIHandler API = new AppAPIHandler();
        public ResetPassword()
        {
            Title = "Reset Password";

            // One loader for each stack; each is placed in its own layout and shown only during
            // that step's request.
            ActivityIndicator loader1 = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Red,
                IsRunning = true,
                IsVisible = false
            };
            ActivityIndicator loader2 = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Red,
                IsRunning = true,
                IsVisible = false
            };
            ActivityIndicator loader3 = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Red,
                IsRunning = true,
                IsVisible = false
            };

            var lblMailID = new Label
            {
                Text = "Enter Your Registered E-mail ID",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            var txtMailID = new Entry
            {
                Placeholder = "Enter E-Mail ID",
                Keyboard = Keyboard.Email,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var btnSend = new Button { Text = "Send", HorizontalOptions = LayoutOptions.FillAndExpand };
            var stkForgotPassword = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Children = { lblMailID, txtMailID, btnSend, loader1 }
            };
            // Built while txtMailID is still empty, so this text ends without an address; the Send
            // handler rewrites it with the typed address before showing this step.
            var lblOTP = new Label
            {
                Text = "Please enter the One Time Password that has been sent to your email " + txtMailID.Text,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            // MaxLength caps input at four characters; the handler checks only that the text is
            // not empty.
            var txtOTP = new Entry
            {
                Placeholder = "- - - -",
                MaxLength = 4,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var btnNext = new Button { Text = "Next", HorizontalOptions = LayoutOptions.FillAndExpand };
            var stkValidateOTP = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Children = { lblOTP, txtOTP, btnNext, loader2 }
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
            var stkNewPassword = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 20,
                Children = { lblNewPassword, txt_Password, txt_ConfirmPassword, btnResetPassword, loader3 }
            };
            // The page opens on the email step; the other two stacks are reached only through the
            // handlers below.
            Content = stkForgotPassword;

            //Request OTP with mail ID
            btnSend.Clicked += async (object e, EventArgs s) =>
            {
                try
                {
                    // An empty address makes the tap do nothing, with no message.
                    if (!string.IsNullOrEmpty(txtMailID.Text))
                    {
                        string encodedtext = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txtMailID.Text));
                        loader1.IsVisible = true;
                        ResetPwdObj objResult = await API.ForgotPwdAPI(this, encodedtext);
                        loader1.IsVisible = false;
                        // A non-zero status shows an alert; status 0 with payload false leaves the
                        // page on the email step with no message.
                        if (objResult.StatusCode == 0)
                        {
                            if (objResult.payload)
                            {
                                // Rebuilt here because the text set at construction read the entry
                                // before anything was typed.
                                lblOTP.Text = "Please enter the One Time Password that has been sent to your email " + txtMailID.Text;
                                Content = stkValidateOTP;
                            }
                        }
                        else
                        {
                            await DisplayAlert("Error", "Please check Email address and try again.", "OK");
                        }
                    }
                }
                catch (Exception)
                {
                    // Failures here only hide the spinner; no alert is shown.
                    loader1.IsVisible = false;
                }
            };
            //Validate OTP
            btnNext.Clicked += async (object e, EventArgs s) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(txtOTP.Text))
                    {
                        // Example: an OTP of "1234" encodes to "MTIzNA==".
                        string OTP = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txtOTP.Text));
                        // The email stack is no longer shown at this point, so this is the address
                        // that was submitted in step one.
                        string mailID = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txtMailID.Text));
                        loader2.IsVisible = true;
                        ResetPwdObj objResult = await API.ValidateOTPAPI(this, mailID, OTP);
                        loader2.IsVisible = false;
                        if (objResult.StatusCode == 0)
                        {
                            if (objResult.payload)
                            {
                                // Shown only when the server both answers with status 0 and
                                // confirms the code through payload.
                                Content = stkNewPassword;
                            }
                        }
                        else
                        {
                            await DisplayAlert("Error", "Invalid OTP. Try again.", "OK");
                        }
                    }
                }
                catch (Exception)
                {
                    loader2.IsVisible = false;
                }
            };
            //Reset Password
            btnResetPassword.Clicked += async (object e, EventArgs s) =>
            {
                try
                {
                    // Unlike the other handlers' checks, a failed check here gives no feedback at
                    // all.
                    if (!string.IsNullOrEmpty(txt_Password.Text) && !string.IsNullOrEmpty(txt_ConfirmPassword.Text) && txt_ConfirmPassword.Text == txt_Password.Text)
                    {
                        // The email address serves as the user identifier for ResetPwdAPI, encoded
                        // the same way as in the first two steps.
                        string encodedUserID = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txtMailID.Text));
                        string encodedtext = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txt_Password.Text));
                        loader3.IsVisible = true;
                        LoginData objResult = await API.ResetPwdAPI(this, encodedUserID, encodedtext);
                        loader3.IsVisible = false;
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
                }
                catch (Exception)
                {
                    // The alert is awaited before the spinner is hidden, as on the reset page that
                    // takes a user ID.
                    await DisplayAlert("Error", "Something went wrong. Please Try again.", "OK");
                    loader3.IsVisible = false;
                }
            };
        }


    }
}
