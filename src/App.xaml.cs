using System.Linq;
using Civic.AppDatabase;
using Civic.CivicUI;
using DLToolkit.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        static DB_Queries database;

        /// <summary>
        /// The settings table that holds the signed-in session; opened on first use, after the
        /// platform has registered ISQLite.
        /// </summary>
        public static DB_Queries Database => database ?? (database = new DB_Queries());

        public App()
        {
            InitializeComponent();
            FlowListView.Init();
            // No stored session opens the sign-in page; otherwise the stored role's menu.
            var session = Database.GetItem().LastOrDefault();
            MainPage = session == null ? (Page)new Login() : new CivicMasterPage(session.PickerValue);
        }
    }
}
