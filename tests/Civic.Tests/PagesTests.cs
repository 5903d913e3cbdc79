// The pages that nothing in the app opens still build and open when constructed.
using System;
using Civic.CivicAPIs;
using Xamarin.Forms;
using Xunit;

namespace Civic.Tests
{
    public class PagesTests
    {
        [Fact]
        public void UnreachablePages_OpenWhenConstructed()
        {
            using var s = Session.Start();
            // Factories rather than pages, so each constructor runs only when its factory is
            // called inside the phone's Do call below, one page at a time.
            Func<Page>[] pages =
            {
                () => new CivicUI.Home(), () => new CivicUI.NewBuildingServiceRequest(), () => new CivicUI.NewCreateAsset(),
                () => new CivicUI.NewWorkTask(), () => new CivicUI.TenantServiceRequestDetail(new ReqList()),
                () => new TenantUI.Tenant_UpdateServiceRequestList(), () => new Contractor.Contractor_Invices(),
                () => new StaffUI.Staff_RequestedQuotes(), () => new StaffUI.Staff_SelectContractor(),
                () => new StaffUI.Staff_ServiceReqQuotes(), () => new StaffUI.Staff_ServiceRequestDetail(),
                () => new StaffUI.Staff_CostnScheduling(), () => new StaffUI.Staff_ContractorDetails(),
            };
            foreach (var create in pages)
            {
                // Setting a new NavigationPage as MainPage replaces the page the previous pass
                // showed. Screen then shows it, and Errors is checked after each page, so a
                // failure points at the page just opened.
                s.Phone.Do(() => s.Phone.App.MainPage = new NavigationPage(create()));
                s.Phone.Screen();
                Assert.Empty(s.Phone.Errors);
            }
        }
    }
}
