/*
 * Builds the staff home screen as a tabbed page with two child tabs and a toolbar "New" button.
 * Tapping the button shows an action sheet, and the chosen entry decides which creation page is
 * pushed onto the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffHome : TabbedPage
    {
        public StaffHome()
        {
            InitializeComponent();

            ToolbarItem newButton = new ToolbarItem()
            {
                Text = "New"
            };

            ToolbarItems.Add(newButton);

            newButton.Clicked += async (e, s) =>
            {
                // The sheet returns the tapped label, so the case strings below must match these
                // entries exactly.
                var action = await DisplayActionSheet(null, "Cancel", null,
                new string[]
                {
                    "New Work Task",
                    "New Property Service Request",
                });

                switch (action)
                {
                    case "New Work Task":
                        await Navigation.PushAsync(new Staff_NewWorkTask(string.Empty));
                        break;

                    case "New Property Service Request":
                        await Navigation.PushAsync(new Staff_PropertyServiceReq());
                        break;

                    // Cancel, or any other result, pushes nothing.
                    default:
                        break;
                }
            };

            // Tabs appear in insertion order: property service requests first, then work tasks.
            Children.Add(new Staff_HomePropServiceReq());
            Children.Add(new Staff_HomeWorktask());
        }
    }
}
