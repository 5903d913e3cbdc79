/*
 * Tenant screen with tabs that loads the user's service requests, splits them by status code into
 * a pending list and a completed list, and opens an edit page for a tapped item. GetServiceReqList
 * does the loading; it runs each time the page appears and on pull-to-refresh of either list, and
 * the add button opens a new-request page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Civic.CivicAPIs;

namespace Civic.TenantUI {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TenantHome : TabbedPage {
		CivicAPIs.AppAPIHandler appAPI = new CivicAPIs.AppAPIHandler ();
		public TenantHome ()
		{
			InitializeComponent ();

			var addButton = new ToolbarItem {
				Icon = "img_Add.png"
			};
			this.ToolbarItems.Add (addButton);

			addButton.Clicked += async(s, e) => 
			{
				await Navigation.PushAsync (new Tenant_NewService ());
			};

			PendingList.RefreshCommand = new Command(() => {
				PendingList.IsRefreshing = true;
				this.GetServiceReqList();
				PendingList.IsRefreshing = false;
			});

			CompletedList.RefreshCommand = new Command (() => {
				CompletedList.IsRefreshing = true;
				GetServiceReqList();
				CompletedList.IsRefreshing = false;
			});
		}

		async void GetServiceReqList()
		{
			try
			{
				loader.IsVisible = true;
				// The loader shows until the call returns, and the catch hides it again. After an
				// exception, both lists keep their earlier items.
				ServiceReqList InfoList = await appAPI.ServiceRequestList(this, BaseAPIs._UserID);
				loader.IsVisible = false;
				if (InfoList.payload != null) {
					// Each status code in one of these two sets of four sends a request to that
					// list. A code in neither set appears in no list.
					var pending = InfoList.payload.Where(s => s.ServiceStatus == 810120000 || s.ServiceStatus == 810120001 || s.ServiceStatus == 810120002 || s.ServiceStatus == 810120003);
					var completed = InfoList.payload.Where(s => s.ServiceStatus == 810120004 || s.ServiceStatus == 810120005 || s.ServiceStatus == 810120006 || s.ServiceStatus == 810120007);
					PendingList.ItemsSource = pending.OrderByDescending(s => s.DateRequested);
					CompletedList.ItemsSource = completed.OrderByDescending(s => s.DateRequested);
				} else {
					await DisplayAlert ("", "No service request found", "OK");
				}
			}
			catch (Exception)
			{
				loader.IsVisible = false;
			}
		}

		void Handle_CompletedList (object sender, ItemTappedEventArgs e)
		{
			ReqList tappedItem = (ReqList)e.Item;
			// Tapped items from the completed list pass true, and items from the pending list pass
			// false.
			Navigation.PushAsync (new Tenant_EditServiceRequest (tappedItem, true));
		}

		void Handle_ItemTapped (object sender, Xamarin.Forms.ItemTappedEventArgs e) {
			ReqList tappedItem = (ReqList)e.Item;
			Navigation.PushAsync (new Tenant_EditServiceRequest (tappedItem, false));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			this.GetServiceReqList();
		}
	}
}
