/*
 * Shows a fixed page of usage hints under the title Help; it loads no data, holds no state and has
 * nothing to tap.
 */
using Xamarin.Forms;

namespace Civic.CivicUI
{
    /// <summary>
    /// The drawer's Help entry.
    /// </summary>
    public class Help : ContentPage
    {
        public Help()
        {
            Title = "Help";
            Content = new StackLayout
            {
                Padding = 20,
                Children =
                {
                    new Label { Text = "Open the menu to reach your pages. Tap a row to open it, and use Upload to add pictures." }
                }
            };
        }
    }
}
