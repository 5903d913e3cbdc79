// Tests of the sign-in jobs (S2–S5) through the pages against the server stand-in.
using Civic.CivicUI;
using Civic.StaffUI;
using Xamarin.Forms;
using Xunit;

namespace Civic.Tests
{
    public class SignInTests
    {
        [Fact]
        public void Staff_SignsIn_ToStaffMenu()
        {
            using var s = Session.Start("staff@civic.test", "staff123");
            Assert.IsType<CivicMasterPage>(s.Phone.App.MainPage);
            Assert.IsType<StaffHome>(s.Phone.CurrentPage is TabbedPage ? s.Phone.CurrentPage : s.Phone.CurrentPage.Parent);
        }
    }
}
