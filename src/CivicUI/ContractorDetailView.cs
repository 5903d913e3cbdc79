/*
 * Builds a read-only page from one ContractorWorkList item, stacking its picture, its title in
 * bold, its date and its urgency with padding.
 */
using Xamarin.Forms;

namespace Civic.CivicUI
{
    /// <summary>
    /// Details of one row of Home's list.
    /// </summary>
    public class ContractorDetailView : ContentPage
    {
        public ContractorDetailView(ContractorWorkList item)
        {
            Title = item.Title;
            // The date shows the day, the abbreviated month and a four-digit year, with the month
            // name in the current culture.
            Content = new StackLayout
            {
                Padding = 20,
                Children =
                {
                    new Image { Source = item.ImgSource },
                    new Label { Text = item.Title, FontAttributes = FontAttributes.Bold },
                    new Label { Text = item.Datetime.ToString("dd MMM yyyy") },
                    new Label { Text = "Urgency: " + item.Urgency }
                }
            };
        }
    }
}
