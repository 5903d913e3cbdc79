/*
 * Contractor invoices page that only loads its XAML layout, with no logic in code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.Contractor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
  
    public partial class Contractor_Invices : ContentPage
    {

        public Contractor_Invices()
        {
            InitializeComponent();
          
        }
    }
   
}
