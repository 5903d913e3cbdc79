// Tests of the start (no stored session, stored session) and of a sign-in with no server, through the phone stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Civic.AppDatabase;
using Civic.CivicUI;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Civic.Tests
{
    using Civic.Phone;

    /// <summary>
    /// Each test builds its own Phone on its own data folder and an address where no server
    /// answers, so only local state decides the first page.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// A new empty folder per phone, so no stored session exists unless a test saves one.
        /// </summary>
        static string NewDataDir() => Directory.CreateTempSubdirectory("civic-test-").FullName;

        /// <summary>A loopback URL on which nothing listens.</summary>
        static string ClosedApi()
        {
            // Port 0 lets the system choose a free port. Stopping the listener releases it, so
            // connections to it are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/api/";
        }

        [Fact]
        public void NoStoredSession_ShowsLogin()
        {
            using var phone = new Phone(dataDir: NewDataDir(), apiUrl: ClosedApi());
            // Start returns the first screen as text, which the checks below search.
            string screen = phone.Start();
            Assert.IsType<Login>(phone.CurrentPage);
            Assert.Contains("txt_UName: Entry \"\" placeholder \"User Name\"", screen);
            Assert.Contains("txt_pwd: Entry \"\" placeholder \"Password\"", screen);
            Assert.Contains("btn_login: Button \"Login\"", screen);
            Assert.Contains("btn_ForgotPwd: Button \"Forgot Password\"", screen);
        }

        [Fact]
        public void StoredStaffSession_ShowsStaffMenuAfterRestart()
        {
            string dir = NewDataDir(), api = ClosedApi();
            // The first phone saves the settings row through App.Database and is disposed before a
            // second phone opens the same folder, as a restart would.
            using (var first = new Phone(dataDir: dir, apiUrl: api))
            {
                first.Start();
                // UserType "Staff" is what selects the staff menu on the next start.
                App.Database.SaveItem(new tbl_Settings { USER_ID = Guid.NewGuid(), USER_NAME = "staff", UserType = "Staff", PickerValue = 2 });
            }
            using var phone = new Phone(dataDir: dir, apiUrl: api);
            phone.Start();
            Assert.IsType<CivicMasterPage>(phone.App.MainPage);
            Assert.Equal(new[] { "Home", "Asset List", "Property List", "Inspection", "About", "Help", "Logout" }, phone.Drawer);
        }

        [Fact]
        public void Login_WithNoServer_ShowsErrorAndEnablesLoginAgain()
        {
            using var phone = new Phone(dataDir: NewDataDir(), apiUrl: ClosedApi());
            phone.Start();
            phone.Execute("type txt_UName a@b");
            phone.Execute("type txt_pwd x");
            phone.Execute("tap btn_login");
            // Two alerts follow each other. The login button stays disabled while the first is
            // open and is enabled again only after the last one is closed.
            Assert.Equal("Error", phone.Alerts.Single().Title);     // the API client's own alert
            Assert.False(phone.Find<Button>("btn_login").IsEnabled);
            phone.Execute("alert OK");
            Assert.Equal("Someting went wrong", phone.Alerts.Single().Title);
            phone.Execute("alert OK");
            Assert.Empty(phone.Alerts);
            Assert.True(phone.Find<Button>("btn_login").IsEnabled);
            Assert.IsType<Login>(phone.CurrentPage);
        }
    }
}
