/*
 * Tabbed page for one TaskInspection: takes its title from obj.Title and adds two tabs in this
 * order, a details page built from obj and an inspection page built from its WorkTaskId.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.CivicAPIs;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_WorkTaskInspection : TabbedPage
    {
        public Staff_WorkTaskInspection(TaskInspection obj)
        {
            InitializeComponent();
            Title = obj.Title;

            Children.Add(new Staff_WorkTaskDetails(obj));
            Children.Add(new Staff_Inspection(obj.WorkTaskId));
        }
    }
}
