/*
 * Builds the navigation drawer and first detail page for one of three user roles, picked by the
 * integer given to the constructor: 0 for tenant, 1 for contractor, any other value for staff.
 * Every role gets About, Help and Logout after its own entries. Tapping an entry creates a fresh
 * page of that entry's type, wraps it in a navigation page and closes the drawer. Each time the
 * page appears it reads stored sessions from the app database and either swaps in Login when there
 * are none or copies the session fields into the static API settings.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.CivicUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CivicMasterPage : MasterDetailPage
    {
        /// <summary>
        /// The order of items in this list is the order shown in the drawer.
        /// </summary>
        public List<MasterPageItem> menuList { get; set; }
        /// <summary>
        /// Any ViewIndex other than 0 or 1, negatives included, falls through to the staff branch.
        /// </summary>
        public CivicMasterPage(int ViewIndex)
        {
            InitializeComponent();
            menuList = new List<MasterPageItem>();

            // Adding menu items to menuList
            var _mst_Cont_Home = new MasterPageItem() { Title = "Home", Icon = "ic_home.png", TargetType = typeof(Contractor.Contractor_Home) };
            var _mst_Tenant_Home = new MasterPageItem() { Title = "Home", Icon = "ic_home.png", TargetType = typeof(TenantUI.TenantHome) };

            var _mst_Home = new MasterPageItem() { Title = "Home", Icon = "ic_home.png", TargetType = typeof(StaffUI.StaffHome)};
            var _mst_plist = new MasterPageItem() { Title = "Property List", Icon = "ic_propl.png", TargetType = typeof(StaffUI.Staff_PropertyList) };
            var _mst_asset = new MasterPageItem() { Title = "Asset List", Icon = "ic_asset.png", TargetType = typeof(StaffUI.Staff_AssetEquipList) };
            var _mst_work = new MasterPageItem() { Title = "Inspection", Icon = "ic_Inspec.png", TargetType = typeof(StaffUI.Staff_InspectionWorkTask) };

            var _mst_about = new MasterPageItem() { Title = "About", Icon = "ic_about.png", TargetType = typeof(About) };
            var _mst_help = new MasterPageItem() { Title = "Help", Icon = "ic_help.png", TargetType = typeof(Help) };
            var _mst_logout = new MasterPageItem() { Title = "Logout", Icon = "ic_logout.png", TargetType = typeof(Logout) };

            if (ViewIndex == 0)
            {
                menuList.Add(_mst_Tenant_Home);
            }else if (ViewIndex == 1)
            {
                menuList.Add(_mst_Cont_Home);
            }
            else
            {
                // The staff drawer shows Home, Asset List, Property List, Inspection, which is not
                // the order the items are declared in.
                menuList.Add(_mst_Home);
                menuList.Add(_mst_asset);
                menuList.Add(_mst_plist);

                menuList.Add(_mst_work);
            }           
            // The shared entries are added last so they sit below the role entries for every role.
            menuList.Add(_mst_about);
            menuList.Add(_mst_help);
            menuList.Add(_mst_logout);

            // Setting our list to be ItemSource for ListView in CivicMasterPage.xaml
            navigationDrawerList.ItemsSource = menuList;

            // Initial navigation, this can be used for our home page
            if (ViewIndex == 0)
            {
                // The starting detail page is the same page as the role's Home entry, with the
                // same bar colour used on menu selection.
                Detail = new NavigationPage(new TenantUI.TenantHome())
                {
                    BarBackgroundColor = Xamarin.Forms.Color.FromHex("#1775d1")
                };
            }
            else if (ViewIndex == 1)
            {
                Detail = new NavigationPage(new Contractor.Contractor_Home())
                {
                    BarBackgroundColor = Xamarin.Forms.Color.FromHex("#1775d1")
                };
            }
            else
            {
                Detail = new NavigationPage(new StaffUI.StaffHome())
                {
                    BarBackgroundColor = Xamarin.Forms.Color.FromHex("#1775d1")
                };
            }
        }

        private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (MasterPageItem)e.SelectedItem;
            Type page = item.TargetType;

            // A new instance is made on every tap, so the previously shown page's state is not
            // kept.
            Detail = new NavigationPage((Page)Activator.CreateInstance(page))
            {
                BarBackgroundColor = Xamarin.Forms.Color.FromHex("#1775d1")
            };
            // Hides the drawer so the chosen page is visible.
            this.IsPresented = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var sessions = App.Database.GetItem();
            // The sessions are walked once here to count them and again below to read them.
            int count = 0;
            foreach (var item in sessions)
            {
                count += 1;
            }
            if(count == 0)
            {
                // With no stored session the whole master page is replaced by the Login page.
                App.Current.MainPage = new Login();
            }
            else
            {
                // If several sessions are stored, each one overwrites the static values, so the
                // last one enumerated wins.
                foreach(var item in sessions)
                {
                    CivicAPIs.BaseAPIs._UserID = item.USER_ID;
                    CivicAPIs.BaseAPIs._UserName = item.USER_NAME;
                    CivicAPIs.BaseAPIs.secret = item.Token;
                    CivicAPIs.BaseAPIs._UserType = item.UserType;
                }
            }
        }
    }

    
}
