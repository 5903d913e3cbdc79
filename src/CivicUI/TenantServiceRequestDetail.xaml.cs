/*
 * Displays a single ReqList item by building the page's compiled XAML controls and then binding
 * them to that item.
 */
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Civic.CivicAPIs;

namespace Civic.CivicUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TenantServiceRequestDetail : ContentPage
    {
        public TenantServiceRequestDetail(ReqList item)
        {
            InitializeComponent();
            // Child elements inherit this context, so the XAML bindings read their values from the
            // item.
            BindingContext = item;
        }
    }
}
