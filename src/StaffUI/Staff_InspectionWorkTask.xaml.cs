/*
 * A staff page fetches the current user's inspection work tasks when it is constructed, shows a
 * loader during the fetch, lists the tasks by scheduled start date, and opens a detail page for a
 * tapped task. A separate option set pairs two integer keys with Yes and No labels by position.
 */
using Civic.CivicAPIs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    public class InspectionOptionSet
    {
        /// <summary>
        /// Each get builds a new list, and the entry at index 0 pairs with Yes in Value, index 1
        /// with No.
        /// </summary>
        public List<int> Key
        {
            get
            {
                return new List<int>(new int[2] { 810120000, 810120001 });
            }
        }

        public List<string> Value
        {
            get
            {
                return new List<string>(new string[2] { "Yes", "No" });
            }
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_InspectionWorkTask : ContentPage
    {
        AppAPIHandler appAPI = new AppAPIHandler();

        public Staff_InspectionWorkTask()
        {
            InitializeComponent();
            // Called without await, so the constructor returns while the fetch continues on its
            // own.
            GetWorkTaskInspection();
        }

        async Task GetWorkTaskInspection()
        {
            WorktaskInspectionObj tasks = new WorktaskInspectionObj();
            loader.IsVisible = true;
            tasks = await appAPI.GetInspectionWorkTask(this, BaseAPIs._UserID);

            loader.IsVisible = false;

            // A null payload leaves ItemsSource as it was.
            if (tasks.payload != null)
            {
                // The sort is ascending, and equal start dates keep their payload order because
                // OrderBy is stable.
                WorkTaskListView.ItemsSource = tasks.payload.OrderBy(s => s.ScheduleStartDate);
            }
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var task = (TaskInspection)e.Item;
            Navigation.PushAsync(new Staff_WorkTaskInspection(task));
        }
    }
}
