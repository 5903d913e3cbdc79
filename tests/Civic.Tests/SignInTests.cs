// Tests of the sign-in jobs (sign-in, locked account, forgot password, drawer and logout) through the pages against the server stand-in, and of the server's reset rules.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Civic.AppDatabase;
using Civic.CivicAPIs;
using Civic.CivicUI;
using Civic.Contractor;
using Civic.ForgotPwd;
using Civic.StaffUI;
using Civic.TenantUI;
using Xamarin.Forms;
using Xunit;

namespace Civic.Tests
{
    /// <summary>
    /// Each test starts its own Session, with a fresh server and a new phone data directory, so
    /// stored records and the phone's session table begin from the seed data.
    /// </summary>
    public class SignInTests
    {
        /// <summary>Every command in turn (Session.Do runs only the last one).</summary>
        /// <summary>The page shown, or the tabbed page that holds it.</summary>
        static Page Shown(Session s) => s.Phone.CurrentPage.Parent is TabbedPage t ? t : s.Phone.CurrentPage;
        /// <summary>
        /// Single throws if no stored record, or more than one, has this username, so a wrong seed
        /// fails loudly instead of reading another user. The lock matches Session.Read.
        /// </summary>
        static Server.Rec User(Session s, string name) { lock (s.Store) return s.Store.Records.Values.Single(r => r.S("username") == name); }
        /// <summary>
        /// C# locks are re-entrant, so calling User while already holding the Store lock is fine.
        /// The value is null for an account that has never set a password, as the locked-account
        /// test checks.
        /// </summary>
        static string Password(Session s, string name) { lock (s.Store) return User(s, name).S("password"); }

        [Fact]
        public void SignIn_OpensEachRolesMenu_WrongPasswordStaysOnLogin()
        {
            // Signing in with a wrong password must leave the phone on Login with the button
            // enabled again, no alert, and no session row stored.
            using var s = Session.Start("tenant@civic.test", "wrong");
            Assert.IsType<Login>(s.Phone.CurrentPage);
            Assert.True(s.Phone.Find<Button>("btn_login").IsEnabled);
            Assert.Empty(s.Phone.Alerts);
            Assert.Empty(App.Database.GetItem());
            // Order matters: the loop index i is compared with the stored PickerValue, so tenant
            // must be 0, contractor 1 and staff 2.
            var roles = new (string user, Type home, string drawer)[] {
                ("tenant", typeof(TenantHome), "Home|About|Help|Logout"),
                ("contractor", typeof(Contractor_Home), "Home|About|Help|Logout"),
                ("staff", typeof(StaffHome), "Home|Asset List|Property List|Inspection|About|Help|Logout") };
            for (int i = 0; i < roles.Length; i++)
            {
                s.SignIn(roles[i].user + "@civic.test", roles[i].user + "123");
                Assert.IsType(roles[i].home, Shown(s));
                Assert.Equal(roles[i].drawer, string.Join("|", s.Phone.Drawer));
                var row = App.Database.GetItem().Single();     // the stored session: the server's user id and the role index
                Assert.Equal((User(s, roles[i].user + "@civic.test").Id, i), (row.USER_ID, row.PickerValue));
                // The stored session and the API client's static user id must agree after sign-in.
                Assert.Equal(row.USER_ID, BaseAPIs._UserID);
                // Logout empties the stored session, so the Single on the next pass sees only the
                // new sign-in.
                s.Phone.Execute("tap Logout");
            }
            Assert.Empty(s.Phone.Errors);
        }

        [Fact]
        public void Login_WithAnEmptyField_SendsNothing()
        {
            // Nothing listens on port 1: a request would end in the API client's "Error" alert.
            using var phone = new Civic.Phone.Phone(dataDir: Directory.CreateTempSubdirectory("civic-test-").FullName, apiUrl: "http://127.0.0.1:1/api/");
            // A bare Phone with no Session: no server is needed, because the check is that no
            // request is made.
            phone.Start();
            // Each pair leaves one field empty. The fields are set directly on the entries rather
            // than typed.
            foreach (var (user, pwd) in new[] { ("a@b", ""), ("", "x") })
            {
                phone.Find<Entry>("txt_UName").Text = user;
                phone.Find<Entry>("txt_pwd").Text = pwd;
                phone.Execute("tap btn_login");
                // Staying on Login with no alert and an enabled button shows the empty field
                // stopped the call before it reached the dead port.
                Assert.IsType<Login>(phone.CurrentPage);
                Assert.Empty(phone.Alerts);
                Assert.True(phone.Find<Button>("btn_login").IsEnabled);
            }
        }

        [Fact]
        public void LockedAccount_SetsItsPassword_AndIsSignedIn()
        {
            // With any password, this seeded account lands on ResetFTP, where it must set its own
            // password.
            using var s = Session.Start("new@civic.test", "any");
            Assert.IsType<ResetFTP>(s.Phone.CurrentPage);
            // A mismatched confirmation is refused on the phone with a toast, and the stored
            // password stays null.
            s.Do("type \"Enter New Password\" first1", "type \"Confirm Password\" other", "tap \"Reset Password\"");
            Assert.Equal("Password not match.", s.Phone.Toasts.Single());
            Assert.Null(Password(s, "new@civic.test"));
            // Only the confirmation is retyped. The new-password field still holds first1 from the
            // step before.
            s.Do("type \"Confirm Password\" first1", "tap \"Reset Password\"");
            Assert.IsType<TenantHome>(Shown(s));
            Assert.Equal("first1", Password(s, "new@civic.test"));
            // The account is no longer disabled, and signing in again with first1 goes straight to
            // TenantHome rather than ResetFTP.
            Assert.False(User(s, "new@civic.test").B("isdisabled"));
            s.Phone.Execute("tap Logout");
            s.SignIn("new@civic.test", "first1");
            Assert.IsType<TenantHome>(Shown(s));
        }

        [Fact]
        public void ForgotPassword_WrongCodeRefused_RightCodeThenNewPasswordSignsIn()
        {
            using var s = Session.Start();
            // Sending the address makes the server keep a code for it in Otps, which the lines
            // below read straight from the Store.
            s.Do("tap btn_ForgotPwd", "type \"Enter E-Mail ID\" contractor@civic.test", "tap Send");
            string code;
            lock (s.Store) code = s.Store.Otps["contractor@civic.test"].Code;
            // Picks a code sure to differ from the real one: 1111 if the real code is 0000,
            // otherwise 0000.
            s.Do("type \"- - - -\" " + (code == "0000" ? "1111" : "0000"), "tap Next");
            Assert.Equal("Invalid OTP. Try again.", s.Phone.Alerts.Single().Message);
            // After the invalid-code alert is dismissed, the real code is typed into the same
            // field, then the new password is entered twice.
            s.Do("alert OK", "type \"- - - -\" " + code, "tap Next", "type \"Enter New Password\" new1", "type \"Confirm Password\" new1", "tap \"Reset Password\"");
            // A successful reset signs the contractor straight in.
            Assert.IsType<Contractor_Home>(Shown(s));
            Assert.Equal("new1", Password(s, "contractor@civic.test"));
            s.Phone.Execute("tap Logout");
            s.SignIn("contractor@civic.test", "new1");
            Assert.IsType<Contractor_Home>(Shown(s));
        }

        [Fact]
        public void Drawer_AboutHelpHomeLogout_ThenANewStartShowsLogin()
        {
            using var s = Session.Start("staff@civic.test", "staff123");
            s.Phone.Execute("tap About");
            Assert.IsType<About>(s.Phone.CurrentPage);
            s.Phone.Execute("tap Help");
            Assert.IsType<Help>(s.Phone.CurrentPage);
            s.Phone.Execute("tap Home");
            Assert.IsType<StaffHome>(Shown(s));
            s.Phone.Execute("tap Logout");
            Assert.IsType<Login>(s.Phone.CurrentPage);
            Assert.Empty(App.Database.GetItem());
            // The data directory comes from the SQLite connection's path, so a second phone can
            // start on the same stored data once this one is disposed.
            string dir = Path.GetDirectoryName(DependencyService.Get<ISQLite>().GetConnection().DatabasePath);
            s.Phone.Dispose();
            using var again = new Civic.Phone.Phone(dataDir: dir, apiUrl: s.Server.Urls.First() + "/api/");
            again.Start();
            // With the session row removed by Logout, a new start on the same data shows Login
            // rather than a home page.
            Assert.IsType<Login>(again.CurrentPage);
        }

        [Fact]
        public void Server_RefusesResetWithoutValidatedCode_AndFirstPasswordOfAnOpenAccount()
        {
            using var s = Session.Start();
            // Query values go out Base64-encoded, then URL-escaped. For example, B("x1") gives
            // "eDE=", sent as "eDE%3D".
            string B(string t) => Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(t)));
            // Calls the server directly, without the phone. Task.Run keeps the blocking wait off
            // the calling context.
            string Get(string q) => Task.Run(() => new HttpClient().GetStringAsync(s.Server.Urls.First() + "/api/" + q)).Result;
            // Asking for a code succeeds. Yet neither reset below returns a user: one lacks a
            // validated code, and the other targets an account that is not locked.
            Assert.Contains("\"payload\":true", Get("ForgotPwdAPI?email=" + B("tenant@civic.test")));
            Assert.DoesNotContain("UserName", Get($"ResetPwdAPI?email={B("tenant@civic.test")}&password={B("x1")}"));
            Assert.DoesNotContain("UserName", Get($"ResetFTPURL?userName={B("tenant@civic.test")}&password={B("x1")}"));
            // The seeded password is unchanged, so neither refused reset wrote anything.
            Assert.Equal("tenant123", Password(s, "tenant@civic.test"));
        }
    }
}
